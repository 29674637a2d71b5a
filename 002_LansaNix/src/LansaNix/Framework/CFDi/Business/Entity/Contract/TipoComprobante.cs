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
        [EnumMember]Traslado=7,
        [EnumMember]recibo = 8,
        [EnumMember]reciboHonorarios = 9,
        [EnumMember]_retenciones = 10,

        // Names the builders and the repository write for the kinds above. An alias travels as
        // the member it equals. The repository stores code 7 for the advance note, and WelreTor
        // and the builders read code 7 back as that note, so reciboNomina names that kind.
        factura = Factura,
        ingreso = Factura,
        Ingreso = Factura,
        I = Factura,
        PreFactura = Factura,
        FacturaFacturaGlobal = Factura,
        notaDeCredito = Nota_Credito,
        egreso = Nota_Credito,
        NotaDevolucion = Nota_Credito,
        NotaDevolucionTuS = Nota_Credito,
        FacturaNotaDeCredito = Nota_Credito,
        FacturaGlobalNotaDeCredito = Nota_Credito,
        notaDeCargo = Nota_Debito,
        PrecomprobanteInterno = Nota_Debito,
        FacturaNotaDeCargo = Nota_Debito,
        FacturaGlobalNotaDeCargo = Nota_Debito,
        pago = Pago,
        P = Pago,
        ComplementoPago = Pago,
        ComplementoPagos = Pago,
        reciboNomina = AplicacionAnticipo,
        NotaAnticipo = AplicacionAnticipo,
        FacturaAnticipo = AplicacionAnticipo,
        traslado = Traslado,
        NotaTraslados = Traslado,
        FacturaTraslado = Traslado
    }
}
