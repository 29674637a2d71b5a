/*
 * Describes the CFDI relations of a voucher for both XmlSerializer and DataContractSerializer: one
 * relation type shared by an array of related entries, each identified by UUID with an internal
 * folio and an amount.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Comprobantes relacionados y el tipo de relación que los une.
    /// </summary>
    [DataContract]
    public class ComprobanteCfdiRelacionados
    {
        [XmlAttribute]
        [DataMember]
        public string TipoRelacion { get; set; }

        /// <summary>
        /// With no wrapper element, each entry is written as its own repeated CfdiRelacionado
        /// element directly under the parent.
        /// </summary>
        [XmlElement("CfdiRelacionado")]
        [DataMember]
        public ComprobanteCfdiRelacionadosCfdiRelacionado[] CfdiRelacionado { get; set; }
    }

    [DataContract]
    public class ComprobanteCfdiRelacionadosCfdiRelacionado
    {
        [XmlAttribute]
        [DataMember]
        public string FolioInternoPS { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal Importe { get; set; }

        [XmlAttribute]
        [DataMember]
        public string UUID { get; set; }
    }
}
