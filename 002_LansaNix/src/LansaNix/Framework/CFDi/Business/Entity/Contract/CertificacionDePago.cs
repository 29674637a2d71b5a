/*
 * Holds the certification data of a received payment (chain type, digital certificate, payment
 * chain and its seal), each written by XmlSerializer as an XML attribute.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    public class CertificacionDePago
    {
        [XmlAttribute()]
        [DataMember()]
        public string TipoCadenaPago { get; set; }

        [XmlAttribute()]
        [DataMember()]
        public string CertificadoDigital { get; set; }

        [XmlAttribute()]
        [DataMember()]
        public string CadenaDePago { get; set; }

        [XmlAttribute()]
        [DataMember()]
        public string SelloDePago { get; set; }
    }
}
