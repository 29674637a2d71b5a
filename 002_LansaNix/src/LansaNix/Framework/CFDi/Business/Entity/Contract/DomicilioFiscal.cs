/*
 * Address record whose string parts, from street and numbers to postal code, town, city, state and
 * country, are all XML attributes of the owning element. Emisor uses it for both its fiscal
 * address and its place of issue.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public class DomicilioFiscal
    {
        [XmlAttribute]
        [DataMember]
        public string Calle
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a string, so leading zeros in the postal code survive.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string CodigoPostal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Colonia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Localidad { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Ciudad { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Pais { get; set; }

        [DataMember]
        [XmlAttribute]
        public string NumeroExterior { get; set; }

        [DataMember]
        [XmlAttribute]
        public string NumeroInterior { get; set; }

        [DataMember]
        [XmlAttribute]
        public string EntidadFederativa { get; set; }
    }
}
