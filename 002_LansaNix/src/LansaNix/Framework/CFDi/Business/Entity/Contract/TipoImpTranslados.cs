/*
 * Data-contract enum of three tax kinds, IVA, ISR and IEPS, numbered from zero.
 */
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public enum TipoImpTranslados
    {
        [EnumMember]IVA = 0,
        [EnumMember]ISR = 1,
        [EnumMember]IEPS = 2
    }
}
