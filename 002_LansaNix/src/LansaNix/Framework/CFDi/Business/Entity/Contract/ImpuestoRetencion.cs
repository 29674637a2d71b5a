/*
 * One withheld tax line with a name, amount and type, all required in the data contract. KnownType
 * registers TipoImpRetenidos with DataContractSerializer for the TipoImpuesto member.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [KnownType(typeof(TipoImpRetenidos))]
    [DataContract]
    public class ImpuestoRetencion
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
        public decimal Importe 
        {
            get; 
            set;
        }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public TipoImpRetenidos TipoImpuesto
        {
            get;
            set;
        }
    }
}
