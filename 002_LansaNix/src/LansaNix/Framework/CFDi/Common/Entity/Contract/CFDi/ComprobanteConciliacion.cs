#region Using

using System;
using System.Runtime.Serialization;

#endregion

namespace LansaNix.Framework.CFDi.Common.Entity.Contract.CFDi
{
	/// <summary>
    /// Comprobante Conciliacion
    /// </summary>
	[DataContract]
	public class ComprobanteConciliacion
	{
        /// <summary>
        /// Folio interno del sistema
        /// </summary>
        [DataMember]
        public string FolioInterno { get; set; }

        /// <summary>
        /// Serie del Comprobante
        /// </summary>
        [DataMember]
        public string SerieFisal { get; set; } 

        /// <summary>
        /// Folio Fiscal del Comprobante
        /// </summary>
        [DataMember]
        public string FolioFiscal { get; set; }

        /// <summary>
        /// Sello Digital del Comprobante
        /// </summary>
        [DataMember]
        public string SelloDigital { get; set; }

        /// <summary>
        /// Cadena original del Comprobante
        /// </summary>
        [DataMember]
        public string CadenaOriginal { get; set; }

        /// <summary>
        /// Tipo del Comprobante
        /// </summary>
        [DataMember]
        public int TipoComprobante { get; set; }

        /// <summary>
        /// Estatus del Comprobante
        /// </summary>
        [DataMember]
        public int EstatusFactura { get; set; }

        /// <summary>
        /// Certificado del Comprobante
        /// </summary>
        [DataMember]
        public string CertificadoComprobante { get; set; }
        
        /// <summary>
        /// Folio Fiscal del Comprobante
        /// </summary>
        [DataMember]
        public string UUID { get; set; }

        /// <summary>
        /// Fecha de timbrado del Comprobante
        /// </summary>
        [DataMember]
        public DateTime FechaTimbrado { get; set; }

        /// <summary>
        /// Sello del SAT 
        /// </summary>
        [DataMember]
        public string SelloDigitalSat { get; set; }

        /// <summary>
        /// Certificado del SAT
        /// </summary>
        [DataMember]
        public string CertificadoSat { get; set; } 
	}
}
