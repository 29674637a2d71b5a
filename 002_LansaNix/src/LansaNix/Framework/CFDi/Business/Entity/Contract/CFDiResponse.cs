using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Base result type. Each KnownType lets a derived response be returned where OperationResult
    /// is declared.
    /// </summary>
    [DataContract()]
    [KnownType(typeof(ActivationResponse))]
    [KnownType(typeof(ConsultaReactivacionUUIDResult))]
    [KnownType(typeof(CFDiTimbradoResponse))]
    [KnownType(typeof(CFDiExtraResponse))]
    [KnownType(typeof(CFDiResponse))]
    [KnownType(typeof(ErrorResponse))]
    [KnownType(typeof(CFDiCancelacionResponse))]
    [KnownType(typeof(ConsultaReactivacionUUIDResponse))]
    public class OperationResult
    {
    }

    [DataContract]
    public class CFDiResponse : OperationResult
    {
        /// <summary>
        /// New Code: Include the Original String 
        /// </summary>
        [DataMember]
        [XmlElement()]
        public string CadenaOriginal { get; set; }

        /// <summary>
        /// Prefactura Folio
        /// </summary>
        [DataMember]
        [XmlAttribute()]
        public string FolioPrefactura { get; set; }

        /// <summary>
        /// Document
        /// </summary>
        [DataMember]
        [XmlElement()]
        public byte[] Documento { get; set; }

        /// <summary>
        /// Emisor Type: Emisor may not be the Title Transfer; may be a third party compound to emit CFD for the Transfer Title
        /// </summary>
        [XmlAttribute()]
        [DataMember()]
        public TipoEmisor TipoDeEmisor { get; set; }
    }
}
