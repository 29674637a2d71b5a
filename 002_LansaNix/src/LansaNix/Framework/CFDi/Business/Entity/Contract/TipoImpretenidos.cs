/*
 * Data-contract enum whose order, ISR then IVA, is the reverse of TipoImpTranslados.
 */
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public enum TipoImpRetenidos
    {
        [EnumMember]ISR = 0,
        [EnumMember]IVA = 1
    }
}
