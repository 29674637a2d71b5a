using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// CFDiConciliacionItem
    /// </summary>
    [DataContract]
    public class CFDiConciliacionItem
    {

        /// <summary>
        /// Comprobantes
        /// </summary>
        [DataMember]
        public List<CFDiInfoConciliacion> Comprobantes { get; set; }

        /// <summary>
        /// Folio del comprobante
        /// </summary>
        [DataMember]
        public string Folio { get; set; }

        /// <summary>
        /// Serie del comprobante
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public string Serie { get; set; }
    }

    /// <summary>
    /// CFDiInfoConciliacion
    /// </summary>
    [DataContract]
    public class CFDiInfoConciliacion
    {
        /// <summary>
        /// FolioFiscal
        /// </summary>
        [DataMember]
        public Guid FolioFiscal { get; set; }

        /// <summary>
        /// FechaTimbrado
        /// </summary>
        [DataMember]
        public DateTime FechaTimbrado { get; set; }

        /// <summary>
        /// Estatus
        /// </summary>
        [DataMember]
        public int Estatus { get; set; }
    }
}
