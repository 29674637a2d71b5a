/*
 * Describes a cancellation request. Besides the RFC, UUID list, PFX, password and certificate
 * bytes, it carries a reason code, a reason description and a related UUID as plain strings.
 * Unmarked members serialize as child elements.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;


namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [Serializable]
    [DataContract]
    [XmlRoot(ElementName = "CFDiCancelacionRequest")]
    public class CFDiCancelacionRequest : Request
    {
        [DataMember]
        public string RFC { get; set; }

        [DataMember]
        public List<Guid> UUIDs { get; set; }

        [DataMember]
        public byte[] PFX { get; set; }

        [DataMember]
        public string PasswordPFX { get; set; }

        [DataMember]
        public byte[] CERT { get; set; }

        [DataMember]
        public string MotivoCancelCfdi { get; set; }

        [DataMember]
        public string DescripMotivoCanCfdi { get; set; }

        /// <summary>
        /// Held as a string, unlike the Guid entries in UUIDs, so no format check happens when it
        /// is deserialized.
        /// </summary>
        [DataMember]
        public string UuidMotivCanCfdi { get; set; }
    }
}
