/*
 * Models a voucher line in three layers for XmlSerializer and DataContractSerializer. Concepto
 * holds quantity, description and amounts, ConceptoV33 adds the SAT product and unit keys, a
 * property account and per-line taxes, and ConceptoV4 adds ObjetoImp, so a V4 line carries every
 * member of the other two. Customs entries and taxes are lists written as wrapped child elements,
 * and the scalar values are attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Partida del comprobante. ConceptoV33 y ConceptoV4 la amplían para cada versión.
    /// </summary>
    [DataContract]
    public class Concepto
    {
        /// <summary>
        /// IsRequired makes DataContractSerializer reject an incoming message that lacks this
        /// member; XmlSerializer ignores it.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public decimal Cantidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Clave { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Unidad { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string Descripcion { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public decimal ValorUnitario { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ValorUnitarioConImpuesto { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public decimal Importe { get; set; }

        /// <summary>
        /// XmlSerializer always writes a decimal attribute that has no matching Specified member,
        /// so a zero discount appears as Descuento="0" rather than being left out.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public decimal Descuento { get; set; }

        /// <summary>
        /// With no XmlArray name, the list is wrapped in an InformacionDeAduana element holding one
        /// InformacionAduanera element per entry; a null list writes no wrapper.
        /// </summary>
        [XmlArrayItem(Type = typeof(InformacionAduanal), ElementName = "InformacionAduanera")]
        [DataMember(IsRequired = false)]
        public List<InformacionAduanal> InformacionDeAduana { get; set; }
    }

    [DataContract]
    public class ConceptoV33 : Concepto
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string ClaveProdServ { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string ClaveDeUnidad { get; set; }

        [XmlElement]
        [DataMember(IsRequired = false)]
        public ComprobanteConceptoCuentaPredial CuentaPredial { get; set; }

        /// <summary>
        /// Written as an Impuestos element with one Impuesto child per ImpuestoConcepto; a null
        /// list writes nothing.
        /// </summary>
        [XmlArrayItem(Type = typeof(ImpuestoConcepto), ElementName = "Impuesto")]
        [DataMember(IsRequired = false)]
        public List<ImpuestoConcepto> Impuestos { get; set; }
    }

    [DataContract]
    public class ConceptoV4 : ConceptoV33
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string ObjetoImp { get; set; }
    }

    /// <summary>
    /// Impuesto trasladado o retenido de una partida.
    /// </summary>
    [DataContract]
    public class ImpuestoConcepto
    {
        [XmlAttribute]
        [DataMember]
        public TipoImpuestos Tipo { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal Base { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ClaveImpuesto { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoFactor { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal Tasa { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal Importe { get; set; }
    }

    [DataContract]
    public class InformacionAduanal
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string NumeroPedimento { get; set; }

        /// <summary>
        /// The xs:date type writes only the day part, so any time held in FechaPedimento is dropped
        /// on output.
        /// </summary>
        [XmlAttribute(DataType = "date")]
        [DataMember]
        public DateTime FechaPedimento { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NombreAduana { get; set; }
    }

    [DataContract]
    public class ComprobanteConceptoCuentaPredial
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string Numero { get; set; }
    }
}
