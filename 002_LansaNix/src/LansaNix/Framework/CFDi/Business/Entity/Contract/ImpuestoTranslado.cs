/*
 * One transferred tax line with a name, rate, amount and type, all required in the data contract,
 * plus an optional TipoFactor. KnownType registers TipoImpTranslados with DataContractSerializer.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [KnownType(typeof(TipoImpTranslados))]
    [DataContract]
    public class ImpuestoTranslado
    {
        [XmlAttribute]
        [DataMember(IsRequired=true)]
        public string Nombre
        {
            get;
            set;
        }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public decimal Tasa 
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal Importe 
        {
            get;
            set;
        }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public TipoImpTranslados TipoImpuesto 
        { 
            get;
            set; 
        }

        /// <summary>
        /// Optional and a reference type, so unlike the decimals it can be absent; a null
        /// TipoFactor is left out of the XML attributes.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public string TipoFactor { get; set; }
    }
}
