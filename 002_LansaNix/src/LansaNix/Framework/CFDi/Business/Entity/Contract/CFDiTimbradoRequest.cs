/*
 * Carries a seal, an original string and a certificate as text, plus folio, issuer RFC and
 * document id. All members except FolioFactura are required in the data contract. With no XmlRoot,
 * the root element takes the class name.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{   
    /// <summary>
    /// Mensaje de petición para el timbrado de la parte timbrable de un CFDi
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class CFDiTimbradoRequest : Request
    {  
        [XmlAttribute]
        [DataMember(IsRequired=true)]
        public string SelloDigital
        {
            get;
            set;
        }

        /// <summary>
        /// Goes out as an element, while the other values are attributes.
        /// </summary>
        [XmlElement]
        [DataMember(IsRequired = true)]
        public String CadenaOriginal
        {
            get;
            set;
        }

        /// <summary>
        /// Certificado Digital
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public String CertificadoDigital
        {
            get;
            set;
        }

        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public string FolioFactura { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string RfcEmisor { get; set; }

        /// <summary>
        /// The document id is plain text here, not a Guid, so any format passes deserialization.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public String ComprobanteId
        {
            get;
            set;
        }
    }
}
