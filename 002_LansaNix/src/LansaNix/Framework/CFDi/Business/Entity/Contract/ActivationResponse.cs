using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Mensaje de respuesta para utilizar los servicios del timbrado
    /// de CFDis. 
    /// </summary>
    [DataContract]
    public sealed class ActivationResponse : OperationResult
    {
        /// <summary>
        /// Order fixes the element order in the data contract. IsRequired makes deserialization
        /// fail when any of these five members is absent.
        /// </summary>
        [DataMember(Order = 0, IsRequired =true)]
        public Byte[] KeyActivation
        {
            get;
            set;
        }
        /// <summary>
        /// Identifiador del certificado Digital aprobado por el SAT
        /// </summary>
        [DataMember(Order = 1,IsRequired = true)]
        public Guid SerialID
        {
            // Being required, a missing value fails deserialization instead of arriving as
            // Guid.Empty.
            get;
            set;
        }

        /// <summary>
        /// Estado actual del certificado Digital
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public string Estatus
        {
            get;
            set;
        }

        /// <summary>
        /// Número de folios aprobados para el timbrado de CFDis, por el
        /// SAT.
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        public long NumeroFolios
        {
            get;
            set;
        }

        /// <summary>
        /// Sucursal en la que se verifica el certificado
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        public string SucursalID
        {
            get;
            set;
        }
    }                
}
