/*
 * Describes one CFDi 4.0 invoice request for two serializers. Data-contract members serve service
 * calls. Under XmlSerializer, scalar values become attributes of the CFDiRequestV4 root and
 * structured parts become child elements. The contract and root names are fixed explicitly, so
 * renaming the class does not change the wire name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Petición de un CFDi 4.0. Tiene la forma de CFDiRequestV3 con el receptor y los conceptos de
    /// la versión 4.0.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CFDiRequestV4")]
    [XmlRoot(ElementName = "CFDiRequestV4")]
    public class CFDiRequestV4 : Request, ICFDiRequest
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string FormaDePagoFactura { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string CondicionesDePago { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string MetodoDePago { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string NumeroCuentaPago { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string LugarDeExpedicion { get; set; }

        /// <summary>
        /// The XML attribute is named tipoMonedaAbrev with a lower-case first letter, unlike the
        /// property name and every other attribute in this class.
        /// </summary>
        [DataMember]
        [XmlAttribute(AttributeName = "tipoMonedaAbrev")]
        public string TipoMonedaAbrev { get; set; }

        [XmlElement]
        [DataMember(IsRequired = false)]
        public string NotaFactura { get; set; }

        /// <summary>
        /// XmlSerializer writes a NotaDeVentas wrapper element with one NotaDeVenta child per
        /// string. Conceptos uses the same pattern, with a Conceptos wrapper and one Concepto child
        /// per item.
        /// </summary>
        [XmlArrayItem(Type = typeof(string), ElementName = "NotaDeVenta")]
        [DataMember(IsRequired = false)]
        public List<string> NotaDeVentas { get; set; }

        /// <summary>
        /// With IsNullable = true, a null Complemento is still written as an element marked
        /// xsi:nil="true". The Impuestos element below is simply left out when null.
        /// </summary>
        [XmlElement(ElementName = "Complemento", IsNullable = true, Type = typeof(Complemento))]
        [DataMember(IsRequired = false)]
        public Complemento Complemento { get; set; }

        [XmlElement]
        [DataMember(IsRequired = true)]
        public ReceptorV4 Receptor { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string Folio { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public bool PreComprobante { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public TipoComprobante TipoDeComprobantePS { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string Serie { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public FormaPago FormaDePago { get; set; }

        [DataMember(IsRequired = false)]
        [XmlElement]
        public Descuento InformacionDeDescuento { get; set; }

        /// <summary>
        /// XmlSerializer always writes value-type attributes such as this decimal, PreComprobante
        /// and TipoDeCambio. An unset TipoDeCambio therefore goes out as 0 instead of being
        /// omitted.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public decimal TotalFacturar { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public decimal SubTotal { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string Moneda { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public decimal TipoDeCambio { get; set; }

        [XmlArrayItem(Type = typeof(ConceptoV4), ElementName = "Concepto")]
        [DataMember]
        public List<ConceptoV4> Conceptos { get; set; }

        [XmlElement]
        [DataMember(IsRequired = true)]
        public Emisor Emisor { get; set; }

        [XmlElement(IsNullable = false, Type = typeof(ComprobanteImpuestos))]
        [DataMember(IsRequired = true)]
        public ComprobanteImpuestos Impuestos { get; set; }

        /// <summary>
        /// FormaPago, MetodoPago, LugarExpedicion and TipoDeComprobante repeat FormaDePagoFactura,
        /// MetodoDePago, LugarDeExpedicion and TipoDeComprobantePS under another name or type. Both
        /// members of each pair are required, and nothing here keeps them consistent.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string FormaPago { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public c_MetodoPago MetodoPago { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string LugarExpedicion { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string TipoDeComprobante { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string Confirmacion { get; set; }

        [XmlElement]
        [DataMember]
        public ComprobanteCfdiRelacionados CfdiRelacionados { get; set; }

        [XmlAttribute]
        [DataMember]
        public string CodigoErrorMsj { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ErrorMsj { get; set; }
    }
}
