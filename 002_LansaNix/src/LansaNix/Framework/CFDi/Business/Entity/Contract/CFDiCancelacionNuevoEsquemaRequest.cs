/*
 * Describes a request to cancel a list of UUIDs issued under an RFC. It carries response strings,
 * certificate bytes and a PFX with its password. Members with no Xml attribute become child
 * elements under XmlSerializer, and byte arrays are written as base64 text.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;


namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [Serializable]
    [DataContract]
    [XmlRoot(ElementName = "CFDiCancelacionNuevoEsquemaRequest")]
    public class CFDiCancelacionNuevoEsquemaRequest : Request
    {
        [DataMember]
        public string RFC { get; set; }

        [DataMember]
        public List<Guid> UUIDs { get; set; }

        [DataMember]
        public List<string> UUIDRespuestas { get; set; }

        [DataMember]
        public byte[] CERT { get; set; }

        [DataMember]
        public byte[] PFX { get; set; }

        [DataMember]
        public string PasswordPFX { get; set; }
    }
}
