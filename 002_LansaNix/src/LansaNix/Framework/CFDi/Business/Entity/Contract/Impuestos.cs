/*
 * Tax block of CFDiRequest holding transferred and withheld lines as lists, plus their totals. The
 * lists start null. The totals have no Specified flags, so they are always written, as 0 when
 * unset.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [KnownType(typeof(ImpuestoTranslado))]
    [DataContract]
    [KnownType(typeof(ImpuestoRetencion))]
    public sealed class Impuestos
    {
        [XmlAttribute]
        [DataMember(IsRequired=false)]
        public decimal TotalImpuestosRetenidos
        {
            get;
            set;
        }

        [XmlAttribute]
        [DataMember(IsRequired=false)]
        public decimal TotalImpuestosTransladados { get; set; }

        /// <summary>
        /// Items go out as Transladado elements inside a Transladados wrapper.
        /// </summary>
        [DataMember(IsRequired=false)]
        [XmlArrayItem(Type=typeof(ImpuestoTranslado),ElementName="Transladado")]
        public List<ImpuestoTranslado> Transladados { get; set; }

        [DataMember(IsRequired=false)]
        [XmlArrayItem(Type = typeof(ImpuestoRetencion), ElementName = "Retencion")]
        public List<ImpuestoRetencion> Retenciones { get; set; }
    }
}
