/*
 * Holds one local tax withholding, with its name, rate and amount, as XML attributes that
 * DataContractSerializer also requires on input.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public class ImpuestosLocalesRetencionesLocales
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public string ImpLocRetenido { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal TasadeRetencion { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal Importe { get; set; }
    }
}
