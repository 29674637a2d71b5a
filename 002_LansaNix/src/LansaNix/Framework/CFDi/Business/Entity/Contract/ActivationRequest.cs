/*
 * Carries the license activation and folio-query fields. UserName, Password, RFC and SerialKey are
 * required for data-contract deserialization, so a payload lacking one fails; the three branch
 * fields may be absent.
 */
using System;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Petición de activación de licencia y de consulta de folios.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ActivationRequest : Request
    {
        [DataMember(IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Held as raw bytes, unlike the string passwords the COM methods receive.
        /// </summary>
        [DataMember(IsRequired = true)]
        public byte[] Password { get; set; }

        [DataMember(IsRequired = true)]
        public string RFC { get; set; }

        [DataMember(IsRequired = true)]
        public string SerialKey { get; set; }

        [DataMember]
        public string CodigoSucursal { get; set; }

        [DataMember]
        public string NombreSucursal { get; set; }

        [DataMember]
        public string ZonaHoraria { get; set; }
    }
}
