/*
 * Models one received payment for the payments complement: date, form, currency, exchange rate and
 * amount, the ordering and beneficiary accounts, an optional payment certification, related
 * documents, taxes, totals, and a grouping of retention and transfer lines. The contract and the
 * XML root are both named RecepcionPagos. Simple values go to XML attributes or child elements,
 * and no total is derived from the lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract(Name = "RecepcionPagos")]
    [KnownType(typeof(CertificacionDePago))]
    [KnownType(typeof(DocumentoRelacionadoPago))]
    [KnownType(typeof(Impuestos))]
    [System.Serializable]
    [XmlRoot(ElementName = "RecepcionPagos")]
    public class RecepcionPagos : ComplementoCfdiBase, IComplementoCfdi
    {
        /// <summary>
        /// With no XML attribute, FechaPago is written as a child element holding a full date and
        /// time.
        /// </summary>
        [DataMember]
        public System.DateTime FechaPago { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string FormaPago { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute()]
        public string Moneda { get; set; }

        /// <summary>
        /// Optional in the data contract, but it has no Specified flag, so XmlSerializer always
        /// writes it, as 0 when unset.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute()]
        public decimal TipoDeCambio { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal Monto { get; set; }

        /// <summary>
        /// Each of these string elements is omitted from XML output when null.
        /// </summary>
        [XmlElement]
        [DataMember]
        public string NumeroOperacion { get; set; }

        [XmlElement]
        [DataMember]
        public string RfcEmisorCtaOrdenante { get; set; }

        [XmlElement]
        [DataMember]
        public string NombreBancoOrdenante { get; set; }

        [XmlElement]
        [DataMember]
        public string CuentaOrdenante { get; set; }

        [XmlElement]
        [DataMember]
        public string RfcEmisorCuentaBeneficiario { get; set; }

        [XmlElement]
        [DataMember]
        public string CuentaBeneficiario { get; set; }

        [XmlElement]
        [DataMember(IsRequired = false)]
        public CertificacionDePago CertificacionDePago { get; set; }

        /// <summary>
        /// XmlElement on a list writes each item as its own DocumentoRelacionado element directly
        /// under the parent, with no wrapper. Impuestos below does the same.
        /// </summary>
        [XmlElement]
        [DataMember(IsRequired = true)]
        public List<DocumentoRelacionadoPago> DocumentoRelacionado { get; set; }

        [XmlElement]
        [DataMember(IsRequired = true)]
        public List<Impuestos> Impuestos { get; set; }

        [XmlElement]
        [DataMember(IsRequired = true)]
        public Totales Totales { get; set; }

        [XmlElement]
        [DataMember]
        public TrasladosP ImpuestosP { get; set; }
    }

    /// <summary>
    /// Every total is a decimal attribute with no Specified flag, so all are written, and unset
    /// ones appear as 0. MontoTotalPagos is stored as given rather than summed from Monto.
    /// </summary>
    public class Totales
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalRetencionesIVA { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalRetencionesISR { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalRetencionesIEPS { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosBaseIVA16 { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosImpuestoIVA16 { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosBaseIVA8 { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosImpuestoIVA8 { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosBaseIVA0 { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosImpuestoIVA0 { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalTrasladosBaseIVAExento { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal MontoTotalPagos { get; set; }
    }

    /// <summary>
    /// Both lists use XmlArrayItem without XmlArray, so each becomes a wrapper element named after
    /// its property, containing items of the same name. A null list is omitted.
    /// </summary>
    public class TrasladosP
    {
        [DataMember(IsRequired = false)]
        [XmlArrayItem(Type = typeof(RetencionP), ElementName = "RetencionP")]
        public List<RetencionP> RetencionP { get; set; }

        [DataMember(IsRequired = false)]
        [XmlArrayItem(Type = typeof(TrasladoP), ElementName = "TrasladoP")]
        public List<TrasladoP> TrasladoP { get; set; }
    }

    
}
