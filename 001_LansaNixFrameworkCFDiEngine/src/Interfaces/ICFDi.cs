/*
 * Declares the late-bound COM surface through which a client prepares, stamps, cancels, prints,
 * resends and queries CFDi invoices. Every member except GenerarSello takes the user name and
 * encoded password first, and most also take an issuer RFC. Failure comes back in three shapes: a
 * bool with an out OperationResult, a bool or byte array with an out error string, or a returned
 * OperationResult. Because the interface is IDispatch only, clients bind to members by name at run
 * time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LansaNix.Framework.CFDi.Engine.Interfaces
{
    /// <summary>
    /// Interfaz COM de CFDi. COM enlaza las sobrecargas por orden (CancelarFactura,
    /// CancelarFactura_2, ...), así que siguen el orden en que la clase las declara.
    /// </summary>
    [ComVisible(true)]
    [Guid("8a3f6b2e-41c7-4d95-b0e8-7c2a9d1f5e64")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICFDi
    {
        /// <summary>
        /// The four GenerarPrefactura variants share one signature and differ only in the request
        /// contract type, so a client calls the one that matches the request version it built.
        /// </summary>
        bool GenerarPrefactura(CFDiRequest request, string user, string passwordEncoded, out OperationResult resultado);
        bool GenerarPrefacturaV2(CFDiRequestV2 request, string user, string passwordEncoded, out OperationResult resultado);
        bool GenerarPrefacturaV3(CFDiRequestV3 request, string user, string passwordEncoded, out OperationResult resultado);
        bool GenerarPrefacturaV4(CFDiRequestV4 request, string user, string passwordEncoded, out OperationResult resultado);
        /// <summary>
        /// Takes no user credentials, unlike its neighbours. The original chain, certificate,
        /// private key and key password all arrive as strings, and the seal is returned as a
        /// string.
        /// </summary>
        string GenerarSello(string cadenaOriginal, string certificateB64, string privateKeyB64, string passwordPrivateKeyB64);
        bool GenerarFactura(CFDiTimbradoRequest request, string user, string passwordEncoded, out OperationResult resultado);
        bool CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, out string error);
        byte[] GenerarVersionImpresa(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, out string errorReturn);
        byte[] GenerarVersionImpresaAcuse(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, out string errorReturn);
        bool ReenviarFactura(string user, string passwordEncoded, string rfcEmisor, string comprobanteId, string folioFactura, string email);
        /// <summary>
        /// These overloads grow by appending parameters: first the PFX and its password, then the
        /// certificate, then the three cancellation-motive strings. Each one keeps the leading
        /// arguments of the one before it.
        /// </summary>
        OperationResult CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, string passwordPFx, byte[] pfx);
        OperationResult CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, string passwordPFx, byte[] pfx, byte[] cert);
        OperationResult CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, string passwordPFx, byte[] pfx, byte[] cert, string MotivoCancelCfdi, string DescripMotivoCanCfd, string UuidMotivCanCfdi);
        OperationResult ConsultarEstatusComprobante(string user, string passwordEncoded, string rfcemisor, string comprobanteId, byte[] certificado, byte[] archivoKey, string contrasenya);
        OperationResult ConsultaReactivacionUUID(string user, string passwordEncoded, string rfcemisor, string UUID, byte[] certificado, byte[] archivoKey, string contrasenya);
        OperationResult ConsultarPeticionesPendientes(string user, string passwordEncoded, string rfcemisor);
        /// <summary>
        /// UUIDs and answers arrive as two separate lists rather than as pairs.
        /// </summary>
        OperationResult ResponderSolicitudCancelacion(string user, string passwordEncoded, string rfcEmisor, List<Guid> uuids, List<string> respuestas, byte[] cer, byte[] pfx, string passwordPFx);
        OperationResult ConsultaRequestUUIDReactivarTicketGlobal(string user, string passwordEncoded, string rfcemisor, string UUID, byte[] certificado, byte[] archivoKey, string contrasenya);
    }
}
