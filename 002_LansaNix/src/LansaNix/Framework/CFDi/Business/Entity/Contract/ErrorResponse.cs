/*
 * Error reply with an id attribute and a message element, under an explicit contract namespace.
 * Order puts ErrorID before Mensaje in data contract output.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract(Namespace = "http://services.facturacion.example/cfdi/v1/")]
    public sealed class ErrorResponse : OperationResult
    {
        [DataMember(Order=0)]
        [XmlAttribute]
        public string ErrorID 
        {
            get; 
            set;
        }

        [DataMember(Order=1)]
        [XmlElement]
        public string Mensaje
        {
            get;
            set;
        }

    }
}
