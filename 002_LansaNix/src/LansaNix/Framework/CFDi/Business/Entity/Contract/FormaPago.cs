using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Forma de pago del comprobante; viaja por nombre.
    /// </summary>
    [DataContract]
    public enum FormaPago
    {
        [EnumMember]PagoEnUnaSolaExhibicion = 0,
        [EnumMember]PagoEnParcialidades = 1,
        [EnumMember]NA = 2,
        [EnumMember]MetodoPago_No_Identificado = 3,
        [EnumMember]Anticipo = 4,
        [EnumMember]AplicaciondeAnticipo = 5,
        [EnumMember]I = 6,
        [EnumMember]EfectivoUnVeintiduoN = 7
    }

    /// <summary>
    /// Impuesto retenido a nivel comprobante.
    /// </summary>
    [DataContract]
    public enum ComprobanteImpuestosRetencionImpuesto
    {
        [EnumMember] ISR,
        [EnumMember] IVA
    }

    /// <summary>
    /// Impuesto trasladado a nivel comprobante. Los valores son las claves del SAT (001, 002, 003),
    /// así Enum.Parse acepta tanto la clave como el nombre.
    /// </summary>
    [DataContract]
    public enum ComprobanteImpuestosTrasladoImpuesto
    {
        [EnumMember] ISR = 1,
        [EnumMember] IVA = 2,
        [EnumMember] IEPS = 3
    }
}
