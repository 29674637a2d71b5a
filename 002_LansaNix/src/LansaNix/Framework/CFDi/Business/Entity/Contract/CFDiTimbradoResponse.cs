using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Respuesta del timbrado: el comprobante timbrado, su fecha, el UUID y la versión impresa.
    /// </summary>
    [DataContract]
    public sealed class CFDiTimbradoResponse : OperationResult
    {
        [DataMember]
        public XmlElement Factura { get; set; }

        [DataMember]
        public DateTime FechaFactura { get; set; }

        [DataMember]
        public string UUID { get; set; }

        [DataMember]
        public byte[] VersionImpresa { get; set; }
    }

    /// <summary>
    /// Respuesta de cancelación, de consulta de estatus y de peticiones pendientes: un resultado
    /// por UUID.
    /// </summary>
    [DataContract]
    public sealed class CFDiCancelacionResponse : OperationResult
    {
        [DataMember]
        public List<CFDiCanceladoResult> Results { get; set; }
    }

    [DataContract]
    public sealed class CFDiCanceladoResult
    {
        [DataMember]
        public string UUID { get; set; }

        [DataMember]
        public string MensajeError { get; set; }

        [DataMember]
        public string XmlRespuesta { get; set; }
    }

    /// <summary>
    /// Respuesta de la consulta de reactivación de un ticket.
    /// </summary>
    [DataContract]
    public sealed class ConsultaReactivacionUUIDResponse : OperationResult
    {
        [DataMember]
        public ConsultaReactivacionUUIDResult Results { get; set; }
    }

    [DataContract]
    public sealed class ConsultaReactivacionUUIDResult
    {
        [DataMember]
        public int CodigoError { get; set; }

        [DataMember]
        public string MensajeError { get; set; }

        [DataMember]
        public string TotalFacturar { get; set; }

        [DataMember]
        public string FolioInterno { get; set; }
    }
}
