#pragma warning disable 1591

namespace FentaNor.validaSerie {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="validaSerie.IService")]
    public interface IService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/TestConexion", ReplyAction="http://tempuri.org/IService/TestConexionResponse")]
        bool TestConexion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/RestablecerLicencias", ReplyAction="http://tempuri.org/IService/RestablecerLicenciasResponse")]
        bool RestablecerLicencias();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaFabricantes", ReplyAction="http://tempuri.org/IService/DespliegaFabricantesResponse")]
        string DespliegaFabricantes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaTiposCertificados", ReplyAction="http://tempuri.org/IService/DespliegaTiposCertificadosResponse")]
        string DespliegaTiposCertificados();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaEsquemasCertificados", ReplyAction="http://tempuri.org/IService/DespliegaEsquemasCertificadosResponse")]
        string DespliegaEsquemasCertificados();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaProductos", ReplyAction="http://tempuri.org/IService/DespliegaProductosResponse")]
        string DespliegaProductos();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaTiposSalida", ReplyAction="http://tempuri.org/IService/DespliegaTiposSalidaResponse")]
        string DespliegaTiposSalida(string Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaSolicitudes", ReplyAction="http://tempuri.org/IService/DespliegaSolicitudesResponse")]
        string DespliegaSolicitudes(string Certificado);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaCertificados", ReplyAction="http://tempuri.org/IService/DespliegaCertificadosResponse")]
        string DespliegaCertificados(string Opcion, string IDFabricante, string IDTipo, string IDEsquema, string IDProducto, string Fisico, string IDPerfil, string IDUsuario);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaCertificadosPorUsuario", ReplyAction="http://tempuri.org/IService/DespliegaCertificadosPorUsuarioResponse")]
        string DespliegaCertificadosPorUsuario(string IDMayorista);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaCertificadosRelacionUsuario", ReplyAction="http://tempuri.org/IService/DespliegaCertificadosRelacionUsuarioResponse")]
        string DespliegaCertificadosRelacionUsuario(string Usuario);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ActualizarVigenciaCertificados", ReplyAction="http://tempuri.org/IService/ActualizarVigenciaCertificadosResponse")]
        string ActualizarVigenciaCertificados(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaSolicitudSeriesCertificado", ReplyAction="http://tempuri.org/IService/DespliegaSolicitudSeriesCertificadoResponse")]
        string DespliegaSolicitudSeriesCertificado(string IDSolicitud);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaDatosSolicitud", ReplyAction="http://tempuri.org/IService/DespliegaDatosSolicitudResponse")]
        string DespliegaDatosSolicitud(string IDSolicitud);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/RecibirLoteCertificadosPorUsuario", ReplyAction="http://tempuri.org/IService/RecibirLoteCertificadosPorUsuarioResponse")]
        string RecibirLoteCertificadosPorUsuario(string UsuarioRec, string IDPerfil, string IDLote);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidarCertificadoLote", ReplyAction="http://tempuri.org/IService/ValidarCertificadoLoteResponse")]
        bool ValidarCertificadoLote(string Usuario, string UsuarioRec, string IDPerfil, string IDLote, string Certificado);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidarSalidaCertificado", ReplyAction="http://tempuri.org/IService/ValidarSalidaCertificadoResponse")]
        string ValidarSalidaCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaDatosCertificadoSalida", ReplyAction="http://tempuri.org/IService/DespliegaDatosCertificadoSalidaResponse")]
        string DespliegaDatosCertificadoSalida(string Certificado);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaProductosCorte", ReplyAction="http://tempuri.org/IService/DespliegaProductosCorteResponse")]
        string DespliegaProductosCorte(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaConsultaProductosCorte", ReplyAction="http://tempuri.org/IService/DespliegaConsultaProductosCorteResponse")]
        string DespliegaConsultaProductosCorte(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaConsultaCortes", ReplyAction="http://tempuri.org/IService/DespliegaConsultaCortesResponse")]
        string DespliegaConsultaCortes(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/PedidosCertificados", ReplyAction="http://tempuri.org/IService/PedidosCertificadosResponse")]
        string PedidosCertificados(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CertificadosVendidosPorProducto", ReplyAction="http://tempuri.org/IService/CertificadosVendidosPorProductoResponse")]
        string CertificadosVendidosPorProducto(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CertificadosProductosRecientes", ReplyAction="http://tempuri.org/IService/CertificadosProductosRecientesResponse")]
        string CertificadosProductosRecientes(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ObtenerUsuarioCertificado", ReplyAction="http://tempuri.org/IService/ObtenerUsuarioCertificadoResponse")]
        string ObtenerUsuarioCertificado(string Certificado);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SerialesCertificadosConsumos", ReplyAction="http://tempuri.org/IService/SerialesCertificadosConsumosResponse")]
        string SerialesCertificadosConsumos(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/AplicarCorteCertificadosProducto", ReplyAction="http://tempuri.org/IService/AplicarCorteCertificadosProductoResponse")]
        string AplicarCorteCertificadosProducto(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GeneraCertificados", ReplyAction="http://tempuri.org/IService/GeneraCertificadosResponse")]
        string GeneraCertificados(int iNumCertificados, string IDFabricante, string IDUsuario, string IDTipo, string IDEsquema, string IDProducto, string Estatus, string Version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/AsignarCertificados", ReplyAction="http://tempuri.org/IService/AsignarCertificadosResponse")]
        string AsignarCertificados(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CancelarCertificado", ReplyAction="http://tempuri.org/IService/CancelarCertificadoResponse")]
        string CancelarCertificado(string Usuario, string UsuarioMayorista, string Certificado);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Ventas", ReplyAction="http://tempuri.org/IService/VentasResponse")]
        string Ventas(string json, int Cantidad);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CantidadCertificados", ReplyAction="http://tempuri.org/IService/CantidadCertificadosResponse")]
        string CantidadCertificados(string Usuario);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CancelarVenta", ReplyAction="http://tempuri.org/IService/CancelarVentaResponse")]
        string CancelarVenta(string Usuario, string Certificado, string Folio);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaCertificadosTrazabilidadPorUsuario", ReplyAction="http://tempuri.org/IService/DespliegaCertificadosTrazabilidadPorUsuarioResponse")]
        string DespliegaCertificadosTrazabilidadPorUsuario(string Certificado, string IDMayorista);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaLicenciasReactivaciones", ReplyAction="http://tempuri.org/IService/DespliegaLicenciasReactivacionesResponse")]
        string DespliegaLicenciasReactivaciones(string Certificado, string IDUsuario);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/FoliosCertificados", ReplyAction="http://tempuri.org/IService/FoliosCertificadosResponse")]
        string FoliosCertificados(string Usuario);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidarReferencia", ReplyAction="http://tempuri.org/IService/ValidarReferenciaResponse")]
        string ValidarReferencia(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaLicencia", ReplyAction="http://tempuri.org/IService/ValidaLicenciaResponse")]
        string ValidaLicencia(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaLicenciaV2", ReplyAction="http://tempuri.org/IService/ValidaLicenciaV2Response")]
        string ValidaLicenciaV2(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaCertificado", ReplyAction="http://tempuri.org/IService/ValidaCertificadoResponse")]
        string ValidaCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaEstatusCertificado", ReplyAction="http://tempuri.org/IService/ValidaEstatusCertificadoResponse")]
        string ValidaEstatusCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaSerialCarga", ReplyAction="http://tempuri.org/IService/ValidaSerialCargaResponse")]
        string ValidaSerialCarga(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaEstatusSerialCarga", ReplyAction="http://tempuri.org/IService/ValidaEstatusSerialCargaResponse")]
        string ValidaEstatusSerialCarga(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CambiaEstatusSerial", ReplyAction="http://tempuri.org/IService/CambiaEstatusSerialResponse")]
        string CambiaEstatusSerial(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ActualizarIDEmpresa", ReplyAction="http://tempuri.org/IService/ActualizarIDEmpresaResponse")]
        string ActualizarIDEmpresa(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ActualizaVersion", ReplyAction="http://tempuri.org/IService/ActualizaVersionResponse")]
        string ActualizaVersion(int Version, string Certificado);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ReactivarCertificadoLicencia", ReplyAction="http://tempuri.org/IService/ReactivarCertificadoLicenciaResponse")]
        string ReactivarCertificadoLicencia(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/BuscarCertificados", ReplyAction="http://tempuri.org/IService/BuscarCertificadosResponse")]
        string BuscarCertificados(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/BuscarCertificadosParaDescargaEnvioCorreo", ReplyAction="http://tempuri.org/IService/BuscarCertificadosParaDescargaEnvioCorreoResponse")]
        string BuscarCertificadosParaDescargaEnvioCorreo(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/BuscarCertificadosCanje", ReplyAction="http://tempuri.org/IService/BuscarCertificadosCanjeResponse")]
        string BuscarCertificadosCanje(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/AgregarCanjeTrazabilidad", ReplyAction="http://tempuri.org/IService/AgregarCanjeTrazabilidadResponse")]
        string AgregarCanjeTrazabilidad(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SendAjax", ReplyAction="http://tempuri.org/IService/SendAjaxResponse")]
        string SendAjax(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaTiposModulos", ReplyAction="http://tempuri.org/IService/DespliegaTiposModulosResponse")]
        string DespliegaTiposModulos();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaModulosCertificado", ReplyAction="http://tempuri.org/IService/DespliegaModulosCertificadoResponse")]
        string DespliegaModulosCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GeneraActivacionModulo", ReplyAction="http://tempuri.org/IService/GeneraActivacionModuloResponse")]
        string GeneraActivacionModulo(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ActualizaEstatusModuloSerialCertificado", ReplyAction="http://tempuri.org/IService/ActualizaEstatusModuloSerialCertificadoResponse")]
        string ActualizaEstatusModuloSerialCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/EliminaSerialModulo", ReplyAction="http://tempuri.org/IService/EliminaSerialModuloResponse")]
        string EliminaSerialModulo(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaSerial", ReplyAction="http://tempuri.org/IService/ValidaSerialResponse")]
        string ValidaSerial(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaSerialRecepcionEnAlmacen", ReplyAction="http://tempuri.org/IService/ValidaSerialRecepcionEnAlmacenResponse")]
        string ValidaSerialRecepcionEnAlmacen(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ValidaSerialEstatusRecepcionEnAlmacen", ReplyAction="http://tempuri.org/IService/ValidaSerialEstatusRecepcionEnAlmacenResponse")]
        string ValidaSerialEstatusRecepcionEnAlmacen(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/AplicaEsquemaActivaCertificado", ReplyAction="http://tempuri.org/IService/AplicaEsquemaActivaCertificadoResponse")]
        string AplicaEsquemaActivaCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaTrazabilidadCertificadosEsquema", ReplyAction="http://tempuri.org/IService/DespliegaTrazabilidadCertificadosEsquemaResponse")]
        string DespliegaTrazabilidadCertificadosEsquema(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DespliegaCertificadosEsquemaVencimientos", ReplyAction="http://tempuri.org/IService/DespliegaCertificadosEsquemaVencimientosResponse")]
        string DespliegaCertificadosEsquemaVencimientos(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CambiaEsquemaCertificados", ReplyAction="http://tempuri.org/IService/CambiaEsquemaCertificadosResponse")]
        string CambiaEsquemaCertificados(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DescontarSaldoTickets", ReplyAction="http://tempuri.org/IService/DescontarSaldoTicketsResponse")]
        string DescontarSaldoTickets(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ConsultarEsquema", ReplyAction="http://tempuri.org/IService/ConsultarEsquemaResponse")]
        string ConsultarEsquema(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ConsultarEsquemaV2", ReplyAction="http://tempuri.org/IService/ConsultarEsquemaV2Response")]
        string ConsultarEsquemaV2(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/TransferirTickets", ReplyAction="http://tempuri.org/IService/TransferirTicketsResponse")]
        string TransferirTickets(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CancelarEsquema", ReplyAction="http://tempuri.org/IService/CancelarEsquemaResponse")]
        string CancelarEsquema(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/AplicarEscalableCertificado", ReplyAction="http://tempuri.org/IService/AplicarEscalableCertificadoResponse")]
        string AplicarEscalableCertificado(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/RegistraRelCertificadoUsuario", ReplyAction="http://tempuri.org/IService/RegistraRelCertificadoUsuarioResponse")]
        string RegistraRelCertificadoUsuario(string Usuario, string Certificado, string IdProducto);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ConsultarCertificado", ReplyAction="http://tempuri.org/IService/ConsultarCertificadoResponse")]
        string ConsultarCertificado(string Certificado);
    }
}

#pragma warning restore 1591
