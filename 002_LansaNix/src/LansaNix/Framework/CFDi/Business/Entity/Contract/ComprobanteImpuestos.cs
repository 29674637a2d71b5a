/*
 * Tax summary holding arrays of withheld and transferred tax lines plus their totals, shaped for
 * XmlSerializer with Retencion and Traslado items. The constructor starts both arrays empty. The
 * two Specified flags decide whether the totals are written as attributes at all.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public class ComprobanteImpuestos
    {
        public ComprobanteImpuestos()
        {
            // Starting with empty arrays lets callers read Length or loop without a null check;
            // only a later null assignment brings null back.
            this.Retenciones = new ComprobanteImpuestosRetencion[0];
            this.Traslados = new ComprobanteImpuestosTraslado[0];
        }

        [XmlArrayItem("Retencion", IsNullable = false, Type = typeof(ComprobanteImpuestosRetencion))]
        [DataMember]
        public ComprobanteImpuestosRetencion[] Retenciones { get; set; }

        [XmlArrayItem("Traslado", IsNullable=false,Type= typeof(ComprobanteImpuestosTraslado))]
        [DataMember]
        public ComprobanteImpuestosTraslado[] Traslados { get; set; }

        [DataMember]
        [XmlAttribute]
        public decimal TotalImpuestosRetenidos { get; set; }

        /// <summary>
        /// XmlSerializer pairs this flag with TotalImpuestosRetenidos by name. While the flag is
        /// false, which is the default, the attribute is omitted even if the total is 25.50. On
        /// reading, the flag is set true when the attribute is present.
        /// </summary>
        [XmlIgnore]
        public bool TotalImpuestosRetenidosSpecified { get; set; }

        [DataMember]
        [XmlAttribute]
        public decimal TotalImpuestosTrasladados { get; set; }

        [XmlIgnore]
        public bool TotalImpuestosTrasladadosSpecified { get; set; }

    }
    [DataContract]
    public class ComprobanteImpuestosRetencion
    {
        [XmlAttribute]
        [DataMember]
        public ComprobanteImpuestosRetencionImpuesto Impuesto { get; set; }
        [DataMember]
        [XmlAttribute]
        public decimal Tasa { get; set; }
        [XmlAttribute]
        [DataMember]
        public decimal Importe { get; set; }
        [DataMember]
        [XmlAttribute]
        public string TipoFactor { get; set; }
        /// <summary>
        /// Nombre is required in the data contract, while the other withholding fields are
        /// optional.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string Nombre { get; set; }
    }

    [DataContract]
    public class ComprobanteImpuestosTraslado
    {
        [XmlAttribute]
        [DataMember]
        public ComprobanteImpuestosTrasladoImpuesto Impuesto { get; set; }
        [XmlAttribute]
        [DataMember]
        public decimal Tasa { get; set; }
        [XmlAttribute]
        [DataMember]
        public decimal Base { get; set; }
        [XmlAttribute]
        [DataMember]
        public decimal Importe { get; set; }
        [XmlAttribute]
        [DataMember]
        public string TipoFactor { get; set; }
    }
}
