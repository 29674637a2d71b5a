using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Marked both for DataContract and binary serialization so the same type works in WCF and with
    /// [Serializable]-based formatters.
    /// </summary>
    [DataContract]
    [System.SerializableAttribute()]
    public sealed class Descuento
    {
        /// <summary>
        /// Motivo por el cuál el emisor otorga un descuento a los bienes o servicios amparados por el CFDI
        /// </summary>
        /// <remarks> Este atributo es information adicionall para el usuario receptor y no tiene repercución para el SAT.</remarks>
        [XmlAttribute()]
        [DataMember()]
        public string MotivoDescuento { get; set; }

        /// <summary>
        /// Total del descuento de la factura
        /// </summary>
        [DataMember()]
        [XmlAttribute()]
        public decimal TotalDescuento { get; set; }
    }
}
