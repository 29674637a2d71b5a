using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Data contract enums are sent by member name, so renaming a member breaks existing clients
    /// even if its number stays.
    /// </summary>
    [DataContract]
    public enum TipoComprobante
    {
        [EnumMember]Factura = 0,
        [EnumMember]Nota_Credito = 1,
        [EnumMember]Nota_Debito = 2,
        [EnumMember]Devolucion = 3,
        [EnumMember]Nomina = 4,
        [EnumMember]Pago =5,
        [EnumMember]AplicacionAnticipo=6,
        [EnumMember]Traslado=7
    }
}
