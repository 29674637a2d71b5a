/*
 * Describes the global-invoice information of a CFDi: periodicity, month and year codes with their
 * descriptions, all held as strings and written as XML attributes.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public class InformacionGlobal
    {
        [XmlAttribute()]
        [DataMember()]
        public string Periodicidad { get; set; }

        [XmlAttribute()]
        [DataMember()]
        public string DescPeriodicidad { get; set; }

        [DataMember()]
        [XmlAttribute()]
        public string Meses { get; set; }

        [DataMember()]
        [XmlAttribute()]
        public string DescMeses { get; set; }

        /// <summary>
        /// The attribute name keeps the ñ, which XML names allow.
        /// </summary>
        [DataMember()]
        [XmlAttribute()]
        public string Año { get; set; }
    }
}
