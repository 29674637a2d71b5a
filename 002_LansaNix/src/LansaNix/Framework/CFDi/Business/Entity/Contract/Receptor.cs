/*
 * Models the voucher recipient in three layers for XmlSerializer, DataContractSerializer and,
 * through [Serializable], runtime serialization. Receptor holds the RFC, name, email and address,
 * ReceptorV3 adds the CFDI use and foreign residence data, and ReceptorV4 adds the fiscal address
 * and regime, so a V4 recipient carries all of them.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Receptor del comprobante. ReceptorV3 y ReceptorV4 añaden los datos de cada versión.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Receptor
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string RFC { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RazonSocial { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// The address is a nested element rather than an attribute, and a null address writes no
        /// element.
        /// </summary>
        [XmlElement]
        [DataMember]
        public DomicilioFiscal Domicilio { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ReceptorV3 : Receptor
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string UsoCFDi { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PaisResidencia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ClaveTributariaExterior { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ReceptorV4 : ReceptorV3
    {
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string DomicilioFiscalReceptor { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string RegimenFiscalReceptor { get; set; }
    }
}
