/*
 * Lists the operations the service can be asked to run, each pinned to an explicit number.
 */
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Acción que el servicio ejecuta con la petición; viaja por nombre en OperationHeader.Action.
    /// </summary>
    [DataContract]
    public enum Operacion
    {
        /// <summary>
        /// DataContractSerializer sends these members by name, so renaming one changes the value on
        /// the wire; the explicit numbers keep each name's integer stable if members are reordered.
        /// </summary>
        [EnumMember]RegistrarSerial = 0,
        [EnumMember]ConsultarFolios = 1,
        [EnumMember]GenerarPrefactura = 2,
        [EnumMember]GetFactura = 3,
        [EnumMember]CancelarFactura = 4,
        [EnumMember]ObtenerImpresion = 5,
        [EnumMember]ObtenerImpresionAcuse = 6,
        [EnumMember]ReenviarFactura = 7,
        [EnumMember]ConsultarEstatusComprobante = 8,
        [EnumMember]ConsultarReactivarTicket = 9,
        [EnumMember]CancelarFacturaPeticionesPendientes = 10,
        [EnumMember]CancelarFacturaAceptarRechazar = 11,
        [EnumMember]ConsultaRequestUUIDReactivarTicketGlobal = 12
    }
}
