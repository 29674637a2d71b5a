/*
 * Main request for generating a document. Header values such as folio, series, type, payment
 * terms, currency and totals are XML attributes. Discount, line items, issuer, receiver and taxes
 * are nested elements. XmlSerializer roots the request at a CFDiRequest element. Under
 * DataContractSerializer, every IsRequired member must be present or deserialization fails.
 * CFDiRequestV2 derives from it.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{

    #region REQUEST CLASSES    
    /// <summary>
    /// Mensaje que contiene la información correspondiente para la generación de un CFDn V3
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName= "CFDiRequest")]
    [DataContract]
    public class CFDiRequest : Request, ICFDiRequest
    {
        /// <summary>
        /// Campo de texto que contiene el folio asignado a la execución de una factura. 
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string Folio { get; set; }


        /// <summary>
        /// Si se asigna el valor a TRUE, el CFDn generado corresponderá a un Pre - Comprobante
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public bool PreComprobante 
        {
            get;
            set;
        }        
     
        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public TipoComprobante TipoDeComprobante { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public string Serie { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public FormaPago FormaDePago { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public virtual String CondicionesDePago { get; set; }

        [DataMember(IsRequired = false)]
        [XmlElement]
        public Descuento InformacionDeDescuento { get; set; }

        /// <summary>
        /// Value-type amounts are always emitted. An unset TotalFacturar or SubTotal is written as
        /// 0 rather than omitted, so callers must fill both before serializing.
        /// </summary>
        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal TotalFacturar { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal SubTotal { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public String Moneda { get; set; }

        /// <summary>
        /// Optional in the contract but, being a decimal, still written; an unset exchange rate
        /// appears as 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public decimal TipoDeCambio { get; set; }

        /// <summary>
        /// Each entry becomes a Concepto child of a Conceptos element; two items give one Conceptos
        /// element holding two Concepto children.
        /// </summary>
        [DataMember]
        [XmlArrayItem(Type = typeof(Concepto), ElementName = "Concepto")]
        public virtual List<Concepto> Conceptos
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        [XmlElement]
        public virtual Emisor Emisor 
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        [XmlElement]
        public Receptor Receptor 
        {
            get;
            set;
        }

        /// <summary>
        /// With IsNullable false, a null Impuestos is left out of the XML instead of being written
        /// as a nil element. The data contract still marks it required.
        /// </summary>
        [XmlElement(IsNullable = false, Type = typeof(Impuestos))]
        [DataMember(IsRequired = true)]
        public Impuestos Impuestos 
        {
            get;
            set;
        }
    }

    #endregion REQUEST CLASSES 
}
