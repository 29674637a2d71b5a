/*
 * Holds issuer data: name, RFC, certificate bytes, fiscal and issuing addresses, branch and tax
 * regimes. It implements IExtensibleDataObject, so DataContractSerializer stores unrecognised
 * members in ExtensionData and writes them back out when the object is serialized again.
 */
#region USING DIRECTIVES

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

#endregion USING DIRECTIVES

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [Serializable]
    [DataContract(Name = "Emisor")]
    public class Emisor : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [XmlAttribute]
        [DataMember]
        public string RazonSocial { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RFC { get; set; }

        [XmlElement]
        [DataMember]
        public byte[] CertificadoDigital { get; set; }

        [DataMember]
        [XmlElement]
        public DomicilioFiscal DomicilioFiscal { get; set; }

        [DataMember]
        [XmlElement]
        public DomicilioFiscal LugarExpedicion { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Sucursal { get; set; }

        [DataMember]
        [XmlAttribute]
        public string ClaveSucursal { get; set; }

        /// <summary>
        /// Each entry is written as a RegimenessFiscal item. EmitDefaultValue true means a null
        /// list still appears in the data contract output.
        /// </summary>
        [DataMember(IsRequired=false,EmitDefaultValue=true)]
        [XmlArrayItem(Type=typeof(string), ElementName= "RegimenessFiscal")]
        public List<string> RegimenesFiscales { get; set; }


        /// <summary>
        /// Excluded from both serializers, since it only holds the unknown members captured during
        /// deserialization.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }

    }
}
