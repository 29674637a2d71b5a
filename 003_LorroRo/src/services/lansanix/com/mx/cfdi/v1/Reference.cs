using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace services.lansanix.com.mx.cfdi.v1
{
    [DataContract(Name = "NominaPercepcionesPercepcion", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public class NominaPercepcionesPercepcion : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string ClaveField;
        private string ConceptoField;
        private decimal ImporteExentoField;
        private decimal ImporteGravadoField;
        private int TipoPercepcionField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember(IsRequired = true)]
        public string Clave
        {
            get { return ClaveField; }
            set { ClaveField = value; }
        }

        [DataMember(IsRequired = true)]
        public string Concepto
        {
            get { return ConceptoField; }
            set { ConceptoField = value; }
        }

        [DataMember(IsRequired = true)]
        public decimal ImporteExento
        {
            get { return ImporteExentoField; }
            set { ImporteExentoField = value; }
        }

        [DataMember(IsRequired = true)]
        public decimal ImporteGravado
        {
            get { return ImporteGravadoField; }
            set { ImporteGravadoField = value; }
        }

        [DataMember(IsRequired = true)]
        public int TipoPercepcion
        {
            get { return TipoPercepcionField; }
            set { TipoPercepcionField = value; }
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "ImpuestosLocalesRetencionesLocales", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class ImpuestosLocalesRetencionesLocales : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string ImpLocRetenidoField;
        private decimal ImporteField;
        private decimal TasadeRetencionField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public string ImpLocRetenido
        {
            get { return ImpLocRetenidoField; }
            set { ImpLocRetenidoField = value; }
        }

        [DataMember]
        public decimal Importe
        {
            get { return ImporteField; }
            set { ImporteField = value; }
        }

        [DataMember]
        public decimal TasadeRetencion
        {
            get { return TasadeRetencionField; }
            set { TasadeRetencionField = value; }
        }
    }

    [DataContract(Name = "ImpuestosLocalesTrasladosLocales", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public class ImpuestosLocalesTrasladosLocales : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string ImpLocTrasladadoField;
        private decimal ImporteField;
        private decimal TasadeTrasladoField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember(IsRequired = true)]
        public string ImpLocTrasladado
        {
            get { return ImpLocTrasladadoField; }
            set { ImpLocTrasladadoField = value; }
        }

        [DataMember(IsRequired = true)]
        public decimal Importe
        {
            get { return ImporteField; }
            set { ImporteField = value; }
        }

        [DataMember(IsRequired = true)]
        public decimal TasadeTraslado
        {
            get { return TasadeTrasladoField; }
            set { TasadeTrasladoField = value; }
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "CertificacionDePago", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class CertificacionDePago : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string CadenaDePagoField;
        private string CertificadoDigitalField;
        private string SelloDePagoField;
        private string TipoCadenaPagoField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public string CadenaDePago
        {
            get { return CadenaDePagoField; }
            set { CadenaDePagoField = value; }
        }

        [DataMember]
        public string CertificadoDigital
        {
            get { return CertificadoDigitalField; }
            set { CertificadoDigitalField = value; }
        }

        [DataMember]
        public string SelloDePago
        {
            get { return SelloDePagoField; }
            set { SelloDePagoField = value; }
        }

        [DataMember]
        public string TipoCadenaPago
        {
            get { return TipoCadenaPagoField; }
            set { TipoCadenaPagoField = value; }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "DocumentoRelacionadoPago", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class DocumentoRelacionadoPago : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string FolioField;
        private Guid IdDocumentoField;
        private decimal ImportePagadoField;
        private decimal ImporteSaldoAnteriorField;
        private decimal ImporteSaldoInsolutoField;
        private string MetodoDePagoField;
        private string MonedaField;
        private int NumeroParcialidadField;
        private string SerieField;
        private decimal TipoCambioField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public string Folio
        {
            get { return FolioField; }
            set { FolioField = value; }
        }

        [DataMember]
        public Guid IdDocumento
        {
            get { return IdDocumentoField; }
            set { IdDocumentoField = value; }
        }

        [DataMember]
        public decimal ImportePagado
        {
            get { return ImportePagadoField; }
            set { ImportePagadoField = value; }
        }

        [DataMember]
        public decimal ImporteSaldoAnterior
        {
            get { return ImporteSaldoAnteriorField; }
            set { ImporteSaldoAnteriorField = value; }
        }

        [DataMember]
        public decimal ImporteSaldoInsoluto
        {
            get { return ImporteSaldoInsolutoField; }
            set { ImporteSaldoInsolutoField = value; }
        }

        [DataMember]
        public string MetodoDePago
        {
            get { return MetodoDePagoField; }
            set { MetodoDePagoField = value; }
        }

        [DataMember]
        public string Moneda
        {
            get { return MonedaField; }
            set { MonedaField = value; }
        }

        [DataMember]
        public int NumeroParcialidad
        {
            get { return NumeroParcialidadField; }
            set { NumeroParcialidadField = value; }
        }

        [DataMember]
        public string Serie
        {
            get { return SerieField; }
            set { SerieField = value; }
        }

        [DataMember]
        public decimal TipoCambio
        {
            get { return TipoCambioField; }
            set { TipoCambioField = value; }
        }
    }

    [DebuggerStepThrough]
    [DataContract(Name = "INEEntidad", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public class INEEntidad : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string AmbitoField;
        private bool AmbitoSpecifiedField;
        private string ClaveEntidadField;
        private INEEntidadContabilidad[] ContabilidadField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public string Ambito
        {
            get { return AmbitoField; }
            set { AmbitoField = value; }
        }

        [DataMember]
        public bool AmbitoSpecified
        {
            get { return AmbitoSpecifiedField; }
            set { AmbitoSpecifiedField = value; }
        }

        [DataMember]
        public string ClaveEntidad
        {
            get { return ClaveEntidadField; }
            set { ClaveEntidadField = value; }
        }

        [DataMember]
        public INEEntidadContabilidad[] Contabilidad
        {
            get { return ContabilidadField; }
            set { ContabilidadField = value; }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "INEEntidadContabilidad", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    [DebuggerStepThrough]
    public class INEEntidadContabilidad : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private int IdContabilidadField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public int IdContabilidad
        {
            get { return IdContabilidadField; }
            set { IdContabilidadField = value; }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "ComprobanteCfdiRelacionadosCfdiRelacionado", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class ComprobanteCfdiRelacionadosCfdiRelacionado : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private string FolioInternoPSField;
        private decimal ImporteField;
        private string UUIDField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public string FolioInternoPS
        {
            get { return FolioInternoPSField; }
            set { FolioInternoPSField = value; }
        }

        [DataMember]
        public decimal Importe
        {
            get { return ImporteField; }
            set { ImporteField = value; }
        }

        [DataMember]
        public string UUID
        {
            get { return UUIDField; }
            set { UUIDField = value; }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "ComprobanteImpuestosRetencion", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class ComprobanteImpuestosRetencion : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private decimal ImporteField;
        private ComprobanteImpuestosRetencionImpuesto ImpuestoField;
        private string NombreField;
        private decimal TasaField;
        private string TipoFactorField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public decimal Importe
        {
            get { return ImporteField; }
            set { ImporteField = value; }
        }

        [DataMember]
        public ComprobanteImpuestosRetencionImpuesto Impuesto
        {
            get { return ImpuestoField; }
            set { ImpuestoField = value; }
        }

        [DataMember(IsRequired = true)]
        public string Nombre
        {
            get { return NombreField; }
            set { NombreField = value; }
        }

        [DataMember]
        public decimal Tasa
        {
            get { return TasaField; }
            set { TasaField = value; }
        }

        [DataMember]
        public string TipoFactor
        {
            get { return TipoFactorField; }
            set { TipoFactorField = value; }
        }
    }

    [DebuggerStepThrough]
    [DataContract(Name = "ComprobanteImpuestosTraslado", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public class ComprobanteImpuestosTraslado : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;
        private decimal ImporteField;
        private ComprobanteImpuestosTrasladoImpuesto ImpuestoField;
        private decimal TasaField;
        private string TipoFactorField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember]
        public decimal Importe
        {
            get { return ImporteField; }
            set { ImporteField = value; }
        }

        [DataMember]
        public ComprobanteImpuestosTrasladoImpuesto Impuesto
        {
            get { return ImpuestoField; }
            set { ImpuestoField = value; }
        }

        [DataMember]
        public decimal Tasa
        {
            get { return TasaField; }
            set { TasaField = value; }
        }

        [DataMember]
        public string TipoFactor
        {
            get { return TipoFactorField; }
            set { TipoFactorField = value; }
        }
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "3.0.0.0")]
public class PSServicioCFDiClient : ClientBase<IPSServicioCFDi>, IPSServicioCFDi
{
    public PSServicioCFDiClient()
    {
    }

    public PSServicioCFDiClient(string endpointConfigurationName)
        : base(endpointConfigurationName)
    {
    }

    public PSServicioCFDiClient(string endpointConfigurationName, string remoteAddress)
        : base(endpointConfigurationName, remoteAddress)
    {
    }

    public PSServicioCFDiClient(string endpointConfigurationName, EndpointAddress remoteAddress)
        : base(endpointConfigurationName, remoteAddress)
    {
    }

    public PSServicioCFDiClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
        : base(binding, remoteAddress)
    {
    }

    public string ValidaCuenta(string strUser, string password, string RFC)
    {
        return Channel.ValidaCuenta(strUser, password, RFC);
    }

    public string ActivarLicencia(out services.lansanix.com.mx.cfdi.v1.OperationResult resultado, string serialNumber, string userName, string passwordEncodedInB64, string RFC, string codigoSucursal, string nombreSucursal, string zonaHoraria)
    {
        return Channel.ActivarLicencia(out resultado, serialNumber, userName, passwordEncodedInB64, RFC, codigoSucursal, nombreSucursal, zonaHoraria);
    }

    public string ConsultarFolios(string userName, string passwordEncodedInB64, string RFC)
    {
        return Channel.ConsultarFolios(userName, passwordEncodedInB64, RFC);
    }

    public string GenerarFactura(string userName, string passwordEnconded, services.lansanix.com.mx.cfdi.v1.CFDiRequestV33 request, string strCertificadoB64, string strLlavePrivadaB64, string strPassLlavePrivB64)
    {
        return Channel.GenerarFactura(userName, passwordEnconded, request, strCertificadoB64, strLlavePrivadaB64, strPassLlavePrivB64);
    }

    public string ConsultarDatosGenerales(string userName, string passwordEnconded, string RFC)
    {
        return Channel.ConsultarDatosGenerales(userName, passwordEnconded, RFC);
    }

    public string ConsultarConsumoHistoricos(string userName, string passwordEnconded, string RFC)
    {
        return Channel.ConsultarConsumoHistoricos(userName, passwordEnconded, RFC);
    }

    public string ConsultarFacturasRangoTiempo(string userName, string passwordEnconded, string RFC, string FechaInicio, string FechaFin, int posicion, int numRegistros)
    {
        return Channel.ConsultarFacturasRangoTiempo(userName, passwordEnconded, RFC, FechaInicio, FechaFin, posicion, numRegistros);
    }

    public string ObtenerCFDi(string userName, string passwordEnconded, string RFC, string UUID)
    {
        return Channel.ObtenerCFDi(userName, passwordEnconded, RFC, UUID);
    }

    public string ConsultarListaFormatos(string userName, string passwordEnconded)
    {
        return Channel.ConsultarListaFormatos(userName, passwordEnconded);
    }

    public byte[] ObtenerPDF(string userName, string passwordEnconded, string RFC, string UUID)
    {
        return Channel.ObtenerPDF(userName, passwordEnconded, RFC, UUID);
    }

    public string FW_ObtenerCFDi(string userName, string password, string RFC, string UUID)
    {
        return Channel.FW_ObtenerCFDi(userName, password, RFC, UUID);
    }

    public byte[] FW_ObtenerPDF(string userName, string password, string RFC, string UUID)
    {
        return Channel.FW_ObtenerPDF(userName, password, RFC, UUID);
    }

    public string CargarFolios(string userName, string passwordEnconded, string uNameMovimiento, string RFCDestino, int Cantidad)
    {
        return Channel.CargarFolios(userName, passwordEnconded, uNameMovimiento, RFCDestino, Cantidad);
    }

    public string TransferirFolios(string userName, string passwordEnconded, string uNameMovimiento, string RFCOrigen, string RFCDestino, int Cantidad)
    {
        return Channel.TransferirFolios(userName, passwordEnconded, uNameMovimiento, RFCOrigen, RFCDestino, Cantidad);
    }

    public string ActualizarEmisor(string userName, string passwordEnconded, string RFC, string Proveedor, string Formato, string Email, string EmailCFDi, int Licencias, string LogoTipoB64, bool CancelacionCFDi, string newPassEncoded, int Estatus)
    {
        return Channel.ActualizarEmisor(userName, passwordEnconded, RFC, Proveedor, Formato, Email, EmailCFDi, Licencias, LogoTipoB64, CancelacionCFDi, newPassEncoded, Estatus);
    }

    public string ConsultarProveedores(string userName, string passwordEnconded)
    {
        return Channel.ConsultarProveedores(userName, passwordEnconded);
    }

    public string ActualizarDatosFiscales(string userName, string passwordEnconded, string RFC, string RazonSocial, string Pais, string Estado, string Municipio, string Ciudad, string CodigoPostal, string Asentamiento, string Calle, string NumExt, string NumInt, string EmailCFDi)
    {
        return Channel.ActualizarDatosFiscales(userName, passwordEnconded, RFC, RazonSocial, Pais, Estado, Municipio, Ciudad, CodigoPostal, Asentamiento, Calle, NumExt, NumInt, EmailCFDi);
    }

    public string ConsultarComprasEmisores(string userName, string passwordEnconded, string RFC)
    {
        return Channel.ConsultarComprasEmisores(userName, passwordEnconded, RFC);
    }

    public string ActualizarEstatusCFDi(string userName, string passwordEnconded, string RFC, string UUID, bool isActive)
    {
        return Channel.ActualizarEstatusCFDi(userName, passwordEnconded, RFC, UUID, isActive);
    }

    public string ConsultarFolioCfdiParaReceptor(string userName, string passwordEnconded, string folioFactura, string rfcReceptor)
    {
        return Channel.ConsultarFolioCfdiParaReceptor(userName, passwordEnconded, folioFactura, rfcReceptor);
    }

    public byte[] GenerarCodigoQR(string strQRCodeInfo)
    {
        return Channel.GenerarCodigoQR(strQRCodeInfo);
    }

    public string FW_ValidarTicket(string userName, string passwordEncoded, string rfc, string folioTicket, string claveGeneracion)
    {
        return Channel.FW_ValidarTicket(userName, passwordEncoded, rfc, folioTicket, claveGeneracion);
    }

    public string FW_ValidarFacturacionFolios(string userName, string password, string rfc, string codigoSucursal, string[] folioTickets)
    {
        return Channel.FW_ValidarFacturacionFolios(userName, password, rfc, codigoSucursal, folioTickets);
    }

    public string FW_ObtenerDatosFactura(string userName, string password, string rfc, string folioTicket, string claveGeneracion)
    {
        return Channel.FW_ObtenerDatosFactura(userName, password, rfc, folioTicket, claveGeneracion);
    }

    public string FW_CompletarDatosFactura(string userName, string password, string rfc, string folioTicket, string rfcReceptor, string emailFactura, string codigoPostal, string usoCfdi, string razonSocial, string calle, string numero, string colonia, string ciudad, string estado, string pais, string claveProdServ, string concepto, string claveUnidad, string claveGeneracion)
    {
        return Channel.FW_CompletarDatosFactura(userName, password, rfc, folioTicket, rfcReceptor, emailFactura, codigoPostal, usoCfdi, razonSocial, calle, numero, colonia, ciudad, estado, pais, claveProdServ, concepto, claveUnidad, claveGeneracion);
    }

    public string FW_FacturarTicket(string userName, string password, string rfc, string folioTicket, string claveGeneracion)
    {
        return Channel.FW_FacturarTicket(userName, password, rfc, folioTicket, claveGeneracion);
    }

    public string FW_ObtenerClaveDescUnidad(string userName, string password, string rfc)
    {
        return Channel.FW_ObtenerClaveDescUnidad(userName, password, rfc);
    }

    public string FW_ObtenerID(string userName, string password, string rfc, string comprobanteIndex)
    {
        return Channel.FW_ObtenerID(userName, password, rfc, comprobanteIndex);
    }

    public string FW_EliminarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
    {
        return Channel.FW_EliminarTicket(userName, password, rfc, codigoSucursal, folioTicket);
    }

    public string FW_EliminarTicketArreglo(string userName, string password, string rfc, string codigoSucursal, string[] folioTicket)
    {
        return Channel.FW_EliminarTicketArreglo(userName, password, rfc, codigoSucursal, folioTicket);
    }

    public string FW_EliminarTickets(string userName, string password, string rfc, string codigoSucursal)
    {
        return Channel.FW_EliminarTickets(userName, password, rfc, codigoSucursal);
    }

    public string FW_MarcarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, int estatus)
    {
        return Channel.FW_MarcarTicket(userName, password, rfc, codigoSucursal, folioTicket, estatus);
    }

    public string FW_MarcarTicketsArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets, int estatus)
    {
        return Channel.FW_MarcarTicketsArreglo(userName, password, rfc, codigoSucursal, arregloTickets, estatus);
    }

    public string FW_GuardarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave)
    {
        return Channel.FW_GuardarTicket(userName, password, rfc, codigoSucursal, folioTicket, comprobanteID, estatus, año, devoluciones, clave);
    }

    public string FW_ObtenerXML(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
    {
        return Channel.FW_ObtenerXML(userName, password, rfc, codigoSucursal, folioTicket);
    }

    public string FW_ObtenerMP(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
    {
        return Channel.FW_ObtenerMP(userName, password, rfc, codigoSucursal, folioTicket);
    }

    public string FW_ObtenerCO(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
    {
        return Channel.FW_ObtenerCO(userName, password, rfc, codigoSucursal, folioTicket);
    }

    public string FW_QuitarVistaPrevia(string userName, string password, string rfc, string comprobanteID)
    {
        return Channel.FW_QuitarVistaPrevia(userName, password, rfc, comprobanteID);
    }

    public string[] FW_ObtenerTicketsPorEstatus(string userName, string password, string rfc, string codigoSucursal, int estatus)
    {
        return Channel.FW_ObtenerTicketsPorEstatus(userName, password, rfc, codigoSucursal, estatus);
    }

    public string[] FW_ObtenerTicketsConEstatus(string userName, string password, string rfc, string codigoSucursal)
    {
        return Channel.FW_ObtenerTicketsConEstatus(userName, password, rfc, codigoSucursal);
    }

    public string[] FW_ObtenerTicketsConEstatusArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets)
    {
        return Channel.FW_ObtenerTicketsConEstatusArreglo(userName, password, rfc, codigoSucursal, arregloTickets);
    }

    public string FW_GuardarEmisor(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno)
    {
        return Channel.FW_GuardarEmisor(userName, password, rfc, userPSE, passPSE, fileCER, fileKEY, passSAT, folioInterno);
    }

    public string FW_GuardarEmisorV2(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno, string concepto, string claveProd)
    {
        return Channel.FW_GuardarEmisorV2(userName, password, rfc, userPSE, passPSE, fileCER, fileKEY, passSAT, folioInterno, concepto, claveProd);
    }

    public string FW_ObtenerSiguienteFolio(string userName, string password, string rfc)
    {
        return Channel.FW_ObtenerSiguienteFolio(userName, password, rfc);
    }

    public string FW_AsignarZonaHoraria(string userName, string password, string rfc, string sucursal, string zonaHoraria)
    {
        return Channel.FW_AsignarZonaHoraria(userName, password, rfc, sucursal, zonaHoraria);
    }
}
