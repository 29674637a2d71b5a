/*
 * Holds a single UUID as text and serializes under a ConsultaReactivacionUUIDRequest root element.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [Serializable]    
    [DataContract]
    [XmlRoot(ElementName = "ConsultaReactivacionUUIDRequest")]
    public class ConsultaReactivacionUUIDRequest:Request
    {
        [DataMember]
        public string UUID { get; set; }
    }
}
