/*
 * Two emitter kinds numbered from 1, so a default zero matches neither.
 */
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public enum TipoEmisor
    {
        [EnumMember]PAC = 1,
        [EnumMember]TIMBRADO = 2
    }
}
