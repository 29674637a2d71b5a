using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace LorroRo
{
    public enum PSDataSources
    {
        ConexionGlobal,
        ConexionAsistencia
    }
}

[GeneratedCode("System.ServiceModel", "3.0.0.0")]
[ServiceContract(ConfigurationName="IPSServicioCFDi")]
public interface IPSServicioCFDi
{
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ValidaCuenta", ReplyAction="http://tempuri.org/IPSServicioCFDi/ValidaCuentaResponse")]
    string ValidaCuenta(string strUser, string password, string RFC);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ActivarLicencia", ReplyAction="http://tempuri.org/IPSServicioCFDi/ActivarLicenciaResponse")]
    string ActivarLicencia(out services.lansanix.com.mx.cfdi.v1.OperationResult resultado, string serialNumber, string userName, string passwordEncodedInB64, string RFC, string codigoSucursal, string nombreSucursal, string zonaHoraria);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarFolios", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarFoliosResponse")]
    string ConsultarFolios(string userName, string passwordEncodedInB64, string RFC);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/GenerarFactura", ReplyAction="http://tempuri.org/IPSServicioCFDi/GenerarFacturaResponse")]
    string GenerarFactura(string userName, string passwordEnconded, services.lansanix.com.mx.cfdi.v1.CFDiRequestV33 request, string strCertificadoB64, string strLlavePrivadaB64, string strPassLlavePrivB64);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarDatosGenerales", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarDatosGeneralesResponse")]
    string ConsultarDatosGenerales(string userName, string passwordEnconded, string RFC);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarConsumoHistoricos", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarConsumoHistoricosResponse")]
    string ConsultarConsumoHistoricos(string userName, string passwordEnconded, string RFC);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarFacturasRangoTiempo", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarFacturasRangoTiempoResponse")]
    string ConsultarFacturasRangoTiempo(string userName, string passwordEnconded, string RFC, string FechaInicio, string FechaFin, int posicion, int numRegistros);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ObtenerCFDi", ReplyAction="http://tempuri.org/IPSServicioCFDi/ObtenerCFDiResponse")]
    string ObtenerCFDi(string userName, string passwordEnconded, string RFC, string UUID);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarListaFormatos", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarListaFormatosResponse")]
    string ConsultarListaFormatos(string userName, string passwordEnconded);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ObtenerPDF", ReplyAction="http://tempuri.org/IPSServicioCFDi/ObtenerPDFResponse")]
    byte[] ObtenerPDF(string userName, string passwordEnconded, string RFC, string UUID);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/FW_ObtenerCFDi", ReplyAction="http://tempuri.org/IPSServicioCFDi/FW_ObtenerCFDiResponse")]
    string FW_ObtenerCFDi(string userName, string password, string RFC, string UUID);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/FW_ObtenerPDF", ReplyAction="http://tempuri.org/IPSServicioCFDi/FW_ObtenerPDFResponse")]
    byte[] FW_ObtenerPDF(string userName, string password, string RFC, string UUID);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/CargarFolios", ReplyAction="http://tempuri.org/IPSServicioCFDi/CargarFoliosResponse")]
    string CargarFolios(string userName, string passwordEnconded, string uNameMovimiento, string RFCDestino, int Cantidad);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/TransferirFolios", ReplyAction="http://tempuri.org/IPSServicioCFDi/TransferirFoliosResponse")]
    string TransferirFolios(string userName, string passwordEnconded, string uNameMovimiento, string RFCOrigen, string RFCDestino, int Cantidad);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ActualizarEmisor", ReplyAction="http://tempuri.org/IPSServicioCFDi/ActualizarEmisorResponse")]
    string ActualizarEmisor(string userName, string passwordEnconded, string RFC, string Proveedor, string Formato, string Email, string EmailCFDi, int Licencias, string LogoTipoB64, bool CancelacionCFDi, string newPassEncoded, int Estatus);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarProveedores", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarProveedoresResponse")]
    string ConsultarProveedores(string userName, string passwordEnconded);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ActualizarDatosFiscales", ReplyAction="http://tempuri.org/IPSServicioCFDi/ActualizarDatosFiscalesResponse")]
    string ActualizarDatosFiscales(string userName, string passwordEnconded, string RFC, string RazonSocial, string Pais, string Estado, string Municipio, string Ciudad, string CodigoPostal, string Asentamiento, string Calle, string NumExt, string NumInt, string EmailCFDi);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarComprasEmisores", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarComprasEmisoresResponse")]
    string ConsultarComprasEmisores(string userName, string passwordEnconded, string RFC);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ActualizarEstatusCFDi", ReplyAction="http://tempuri.org/IPSServicioCFDi/ActualizarEstatusCFDiResponse")]
    string ActualizarEstatusCFDi(string userName, string passwordEnconded, string RFC, string UUID, bool isActive);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/ConsultarFolioCfdiParaReceptor", ReplyAction="http://tempuri.org/IPSServicioCFDi/ConsultarFolioCfdiParaReceptorResponse")]
    string ConsultarFolioCfdiParaReceptor(string userName, string passwordEnconded, string folioFactura, string rfcReceptor);
    [OperationContract(Action="http://tempuri.org/IPSServicioCFDi/GenerarCodigoQR", ReplyAction="http://tempuri.org/IPSServicioCFDi/GenerarCodigoQRResponse")]
    byte[] GenerarCodigoQR(string strQRCodeInfo);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ValidarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ValidarTicketResponse")]
    string FW_ValidarTicket(string userName, string passwordEncoded, string rfc, string folioTicket, string claveGeneracion);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ValidarFacturacionFolios", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ValidarFacturacionFoliosResponse")]
    string FW_ValidarFacturacionFolios(string userName, string password, string rfc, string codigoSucursal, string[] folioTickets);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerDatosFactura", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerDatosFacturaResponse")]
    string FW_ObtenerDatosFactura(string userName, string password, string rfc, string folioTicket, string claveGeneracion);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_CompletarDatosFactura", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_CompletarDatosFacturaResponse")]
    string FW_CompletarDatosFactura(string userName, string password, string rfc, string folioTicket, string rfcReceptor, string emailFactura, string codigoPostal, string usoCfdi, string razonSocial, string calle, string numero, string colonia, string ciudad, string estado, string pais, string claveProdServ, string concepto, string claveUnidad, string claveGeneracion);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_FacturarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_FacturarTicketResponse")]
    string FW_FacturarTicket(string userName, string password, string rfc, string folioTicket, string claveGeneracion);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerClaveDescUnidad", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerClaveDescUnidadResponse")]
    string FW_ObtenerClaveDescUnidad(string userName, string password, string rfc);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerID", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerIDResponse")]
    string FW_ObtenerID(string userName, string password, string rfc, string comprobanteIndex);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketResponse")]
    string FW_EliminarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketArreglo", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketArregloResponse")]
    string FW_EliminarTicketArreglo(string userName, string password, string rfc, string codigoSucursal, string[] folioTicket);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTickets", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketsResponse")]
    string FW_EliminarTickets(string userName, string password, string rfc, string codigoSucursal);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicketResponse")]
    string FW_MarcarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, int estatus);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicketsArreglo", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicketsArregloResponse")]
    string FW_MarcarTicketsArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets, int estatus);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_GuardarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_GuardarTicketResponse")]
    string FW_GuardarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerXML", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerXMLResponse")]
    string FW_ObtenerXML(string userName, string password, string rfc, string codigoSucursal, string folioTicket);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerMP", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerMPResponse")]
    string FW_ObtenerMP(string userName, string password, string rfc, string codigoSucursal, string folioTicket);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerCO", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerCOResponse")]
    string FW_ObtenerCO(string userName, string password, string rfc, string codigoSucursal, string folioTicket);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_QuitarVistaPrevia", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_QuitarVistaPreviaResponse")]
    string FW_QuitarVistaPrevia(string userName, string password, string rfc, string comprobanteID);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsPorEstatus", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsPorEstatusResponse")]
    string[] FW_ObtenerTicketsPorEstatus(string userName, string password, string rfc, string codigoSucursal, int estatus);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatus", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatusResponse")]
    string[] FW_ObtenerTicketsConEstatus(string userName, string password, string rfc, string codigoSucursal);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatusArreglo", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatusArregloResponse")]
    string[] FW_ObtenerTicketsConEstatusArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisor", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisorResponse")]
    string FW_GuardarEmisor(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisorV2", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisorV2Response")]
    string FW_GuardarEmisorV2(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno, string concepto, string claveProd);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerSiguienteFolio", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerSiguienteFolioResponse")]
    string FW_ObtenerSiguienteFolio(string userName, string password, string rfc);

    [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_AsignarZonaHoraria", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_AsignarZonaHorariaResponse")]
    string FW_AsignarZonaHoraria(string userName, string password, string rfc, string sucursal, string zonaHoraria);
}

namespace services.lansanix.com.mx.cfdi.v1
{
    [DataContract(Name="ComprobanteImpuestosRetencionImpuesto", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum ComprobanteImpuestosRetencionImpuesto
    {
        [EnumMember] ISR,
        [EnumMember] IVA
    }

    [DataContract(Name="ComprobanteImpuestosTrasladoImpuesto", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum ComprobanteImpuestosTrasladoImpuesto
    {
        [EnumMember(Value = "001")] _001 = 1,
        [EnumMember(Value = "002")] _002 = 2,
        [EnumMember(Value = "003")] _003 = 3
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name="FormaPago", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public enum FormaPago
    {
        [EnumMember] Contado,
        [EnumMember] Credito
    }

    [DataContract(Name="TipoComprobante", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum TipoComprobante
    {
        [EnumMember] Factura,
        [EnumMember] Nota_Credito,
        [EnumMember] Nota_Debito,
        [EnumMember] Devolucion,
        [EnumMember] Nomina,
        [EnumMember] Pago,
        [EnumMember] AplicacionAnticipo
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name="TipoEmisor", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public enum TipoEmisor
    {
        [EnumMember] PAC = 1,
        [EnumMember] TIMBRADO = 2
    }

    [DataContract(Name="TipoImpRetenidos", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum TipoImpRetenidos
    {
        [EnumMember] ISR,
        [EnumMember] IVA
    }

    [DataContract(Name="TipoImpTranslados", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum TipoImpTranslados
    {
        [EnumMember] IVA,
        [EnumMember] ISR,
        [EnumMember] IEPS
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name="TipoImpuestos", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public enum TipoImpuestos
    {
        [EnumMember] Retenciones,
        [EnumMember] Transladados
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name="c_MetodoPago", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public enum c_MetodoPago
    {
        [EnumMember] PUE,
        [EnumMember] PPD
    }
}

namespace LorroRo
{
    public interface IRepository
    {
        LorroRo.Models.ParametrosGenerales GetEmpresaParametrosGenerales();
        bool GuardarFacturaElectronica(LorroRo.Models.SaveFacturaRequest request);
        void GuardaEntblFEPendientes(string strFacturaFolio, string strTipoDocto, string strEmails, string error);
        void ActualizaFacturaElectronicaTimbre(string timbreUUID, string fechaTimbrado, string selloSat, string certificadoSat, string folioInterno);
        LorroRo.Models.Credenciales ObtenerCredenciales();
        LorroRo.Models.Empresa ObtenerEmpresa();
        string ObtenerUUIDFactura(string folioInterno);
        string ObtenerUUIDFactura(string folioInterno, string tipoDeComprobante);
        DataTable FillRecordSet(string sql);
        T ExecuteScalar<T>(string sql);
        int ExecuteNonQery(string sql, PSDataSources dataSource, params object[] valores);

        string ConnectionString { get; }
        DbProviderFactory Provider { get; }

        bool GuardaEnTblFacturaElectronicaDesdeBroker(string strXml, string strCadenaOriginal, TipoComprobante tipoComp, string folioInterno);
        void EliminarFacturaPendiente(string folioFactura);
        bool ActualizaEnTblRecibosEncDesdeBroker(CFDiTimbradoResponse opRes, string strCadenaOriginal, string IDPersona, string periodo, string folioFactura);
        string ObtenerRFCEmpresa();
        string ObtenerNombreSucursal(string codigoSucursal);
        int EsImpuestoIntegrado(int claveImpto);
    }

    internal interface ICFDiBuilder
    {
        bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta);
        bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglozarIEPS);
        bool GenerarNomina(string strPersona, string strPeriodo, string strEmails);
    }

    internal interface ICFDiBuilderV2 : ICFDiBuilder
    {
    }

    internal interface ICFDiBuilderV3 : ICFDiBuilder
    {
    }

    internal interface ICFDiValidatorV2 : ICFDiValidator
    {
        bool Execute(CFDiRequestV2 request);
    }

    internal interface ICFDiValidatorV3 : ICFDiValidator
    {
        bool Execute(CFDiRequestV3 request);
        bool Execute(CFDiRequestV3 request, bool validarTotales);
    }

    internal interface ICFDiValidatorV4 : ICFDiValidator
    {
        bool Execute(CFDiRequestV4 request);
        bool Execute(CFDiRequestV4 request, bool validarTotales);
    }
}
