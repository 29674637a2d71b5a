using System.Runtime.Serialization;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Renaming Transladados changes the wire value and breaks deserialization on the other side.
    /// </summary>
    [DataContract]
    public enum TipoImpuestos
    {
        [EnumMember]Retenciones =0,
        [EnumMember]Transladados = 1,
        // Names the builders write; each travels as the member it equals.
        Retencion = Retenciones,
        Traslado = Transladados,
        Trasladados = Transladados
    }
}
