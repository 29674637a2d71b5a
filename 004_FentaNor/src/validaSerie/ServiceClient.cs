/*
 * Client for the IService contract built on WCF's ClientBase. Each method passes its arguments, in
 * the same order, to the channel and returns the service's reply unchanged. Most operations
 * exchange text, and many take a single string named json whose shape the service defines, since
 * nothing here checks it. Calls are synchronous and block until a reply arrives or the binding's
 * timeout passes. Faults, timeouts and communication errors surface as exceptions that this class
 * does not catch. The channel is created on first use, and once it faults, later calls on the same
 * instance fail, so a new client must be created.
 */
namespace FentaNor.validaSerie {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceClient : System.ServiceModel.ClientBase<IService>, IService {
        
        /// <summary>
        /// Uses the endpoint for IService from the application configuration file.
        /// </summary>
        public ServiceClient() {
        }
        
        /// <summary>
        /// Picks the named endpoint element from configuration instead of the default one.
        /// </summary>
        public ServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Keeps the configured binding but replaces its address with this text, which is turned
        /// into an EndpointAddress.
        /// </summary>
        public ServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Needs no configuration file, since both the binding and the address come from the
        /// caller.
        /// </summary>
        public ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// An unreachable service raises an exception here rather than returning false, because
        /// nothing in this class catches errors.
        /// </summary>
        public bool TestConexion() {
            return base.Channel.TestConexion();
        }
        
        /// <summary>
        /// One of the few operations that return a bool instead of text.
        /// </summary>
        public bool RestablecerLicencias() {
            return base.Channel.RestablecerLicencias();
        }
        
        /// <summary>
        /// This and the next three parameterless calls return the service's text as is.
        /// </summary>
        public string DespliegaFabricantes() {
            return base.Channel.DespliegaFabricantes();
        }
        
        public string DespliegaTiposCertificados() {
            return base.Channel.DespliegaTiposCertificados();
        }
        
        public string DespliegaEsquemasCertificados() {
            return base.Channel.DespliegaEsquemasCertificados();
        }
        
        public string DespliegaProductos() {
            return base.Channel.DespliegaProductos();
        }
        
        public string DespliegaTiposSalida(string Id) {
            return base.Channel.DespliegaTiposSalida(Id);
        }
        
        public string DespliegaSolicitudes(string Certificado) {
            return base.Channel.DespliegaSolicitudes(Certificado);
        }
        
        /// <summary>
        /// All eight parameters are strings passed by position, so swapping two of them still
        /// compiles and only the service can notice.
        /// </summary>
        public string DespliegaCertificados(string Opcion, string IDFabricante, string IDTipo, string IDEsquema, string IDProducto, string Fisico, string IDPerfil, string IDUsuario) {
            return base.Channel.DespliegaCertificados(Opcion, IDFabricante, IDTipo, IDEsquema, IDProducto, Fisico, IDPerfil, IDUsuario);
        }
        
        public string DespliegaCertificadosPorUsuario(string IDMayorista) {
            return base.Channel.DespliegaCertificadosPorUsuario(IDMayorista);
        }
        
        public string DespliegaCertificadosRelacionUsuario(string Usuario) {
            return base.Channel.DespliegaCertificadosRelacionUsuario(Usuario);
        }
        
        /// <summary>
        /// The json text goes out unchanged and the reply text comes back unchanged, as in every
        /// json-taking method below.
        /// </summary>
        public string ActualizarVigenciaCertificados(string json) {
            return base.Channel.ActualizarVigenciaCertificados(json);
        }
        
        public string DespliegaSolicitudSeriesCertificado(string IDSolicitud) {
            return base.Channel.DespliegaSolicitudSeriesCertificado(IDSolicitud);
        }
        
        public string DespliegaDatosSolicitud(string IDSolicitud) {
            return base.Channel.DespliegaDatosSolicitud(IDSolicitud);
        }
        
        public string RecibirLoteCertificadosPorUsuario(string UsuarioRec, string IDPerfil, string IDLote) {
            return base.Channel.RecibirLoteCertificadosPorUsuario(UsuarioRec, IDPerfil, IDLote);
        }
        
        /// <summary>
        /// Returns a bool, unlike its neighbours. Its five string arguments keep their declared
        /// order.
        /// </summary>
        public bool ValidarCertificadoLote(string Usuario, string UsuarioRec, string IDPerfil, string IDLote, string Certificado) {
            return base.Channel.ValidarCertificadoLote(Usuario, UsuarioRec, IDPerfil, IDLote, Certificado);
        }
        
        public string ValidarSalidaCertificado(string json) {
            return base.Channel.ValidarSalidaCertificado(json);
        }
        
        public string DespliegaDatosCertificadoSalida(string Certificado) {
            return base.Channel.DespliegaDatosCertificadoSalida(Certificado);
        }
        
        public string DespliegaProductosCorte(string json) {
            return base.Channel.DespliegaProductosCorte(json);
        }
        
        public string DespliegaConsultaProductosCorte(string json) {
            return base.Channel.DespliegaConsultaProductosCorte(json);
        }
        
        public string DespliegaConsultaCortes(string json) {
            return base.Channel.DespliegaConsultaCortes(json);
        }
        
        public string PedidosCertificados(string json) {
            return base.Channel.PedidosCertificados(json);
        }
        
        public string CertificadosVendidosPorProducto(string json) {
            return base.Channel.CertificadosVendidosPorProducto(json);
        }
        
        public string CertificadosProductosRecientes(string json) {
            return base.Channel.CertificadosProductosRecientes(json);
        }
        
        public string ObtenerUsuarioCertificado(string Certificado) {
            return base.Channel.ObtenerUsuarioCertificado(Certificado);
        }
        
        public string SerialesCertificadosConsumos(string json) {
            return base.Channel.SerialesCertificadosConsumos(json);
        }
        
        public string AplicarCorteCertificadosProducto(string json) {
            return base.Channel.AplicarCorteCertificadosProducto(json);
        }
        
        /// <summary>
        /// The count travels as an int ahead of seven positional strings.
        /// </summary>
        public string GeneraCertificados(int iNumCertificados, string IDFabricante, string IDUsuario, string IDTipo, string IDEsquema, string IDProducto, string Estatus, string Version) {
            return base.Channel.GeneraCertificados(iNumCertificados, IDFabricante, IDUsuario, IDTipo, IDEsquema, IDProducto, Estatus, Version);
        }
        
        public string AsignarCertificados(string json) {
            return base.Channel.AsignarCertificados(json);
        }
        
        /// <summary>
        /// Three strings in a fixed order: Usuario, UsuarioMayorista, then Certificado.
        /// </summary>
        public string CancelarCertificado(string Usuario, string UsuarioMayorista, string Certificado) {
            return base.Channel.CancelarCertificado(Usuario, UsuarioMayorista, Certificado);
        }
        
        /// <summary>
        /// Sends the json text together with a separate int quantity.
        /// </summary>
        public string Ventas(string json, int Cantidad) {
            return base.Channel.Ventas(json, Cantidad);
        }
        
        public string CantidadCertificados(string Usuario) {
            return base.Channel.CantidadCertificados(Usuario);
        }
        
        /// <summary>
        /// Usuario, Certificado and Folio are passed in that order.
        /// </summary>
        public string CancelarVenta(string Usuario, string Certificado, string Folio) {
            return base.Channel.CancelarVenta(Usuario, Certificado, Folio);
        }
        
        public string DespliegaCertificadosTrazabilidadPorUsuario(string Certificado, string IDMayorista) {
            return base.Channel.DespliegaCertificadosTrazabilidadPorUsuario(Certificado, IDMayorista);
        }
        
        public string DespliegaLicenciasReactivaciones(string Certificado, string IDUsuario) {
            return base.Channel.DespliegaLicenciasReactivaciones(Certificado, IDUsuario);
        }
        
        public string FoliosCertificados(string Usuario) {
            return base.Channel.FoliosCertificados(Usuario);
        }
        
        public string ValidarReferencia(string json) {
            return base.Channel.ValidarReferencia(json);
        }
        
        /// <summary>
        /// ValidaLicencia and ValidaLicenciaV2 call separate operations, and neither falls back to
        /// the other.
        /// </summary>
        public string ValidaLicencia(string json) {
            return base.Channel.ValidaLicencia(json);
        }
        
        public string ValidaLicenciaV2(string json) {
            return base.Channel.ValidaLicenciaV2(json);
        }
        
        public string ValidaCertificado(string json) {
            return base.Channel.ValidaCertificado(json);
        }
        
        public string ValidaEstatusCertificado(string json) {
            return base.Channel.ValidaEstatusCertificado(json);
        }
        
        public string ValidaSerialCarga(string json) {
            return base.Channel.ValidaSerialCarga(json);
        }
        
        public string ValidaEstatusSerialCarga(string json) {
            return base.Channel.ValidaEstatusSerialCarga(json);
        }
        
        public string CambiaEstatusSerial(string json) {
            return base.Channel.CambiaEstatusSerial(json);
        }
        
        public string ActualizarIDEmpresa(string json) {
            return base.Channel.ActualizarIDEmpresa(json);
        }
        
        /// <summary>
        /// The int Version comes before Certificado, which is the reverse of most calls that take
        /// an identifier first.
        /// </summary>
        public string ActualizaVersion(int Version, string Certificado) {
            return base.Channel.ActualizaVersion(Version, Certificado);
        }
        
        public string ReactivarCertificadoLicencia(string json) {
            return base.Channel.ReactivarCertificadoLicencia(json);
        }
        
        public string BuscarCertificados(string json) {
            return base.Channel.BuscarCertificados(json);
        }
        
        public string BuscarCertificadosParaDescargaEnvioCorreo(string json) {
            return base.Channel.BuscarCertificadosParaDescargaEnvioCorreo(json);
        }
        
        public string BuscarCertificadosCanje(string json) {
            return base.Channel.BuscarCertificadosCanje(json);
        }
        
        public string AgregarCanjeTrazabilidad(string json) {
            return base.Channel.AgregarCanjeTrazabilidad(json);
        }
        
        /// <summary>
        /// Passes the json through like the rest. Nothing here depends on the method's name.
        /// </summary>
        public string SendAjax(string json) {
            return base.Channel.SendAjax(json);
        }
        
        public string DespliegaTiposModulos() {
            return base.Channel.DespliegaTiposModulos();
        }
        
        public string DespliegaModulosCertificado(string json) {
            return base.Channel.DespliegaModulosCertificado(json);
        }
        
        public string GeneraActivacionModulo(string json) {
            return base.Channel.GeneraActivacionModulo(json);
        }
        
        public string ActualizaEstatusModuloSerialCertificado(string json) {
            return base.Channel.ActualizaEstatusModuloSerialCertificado(json);
        }
        
        public string EliminaSerialModulo(string json) {
            return base.Channel.EliminaSerialModulo(json);
        }
        
        public string ValidaSerial(string json) {
            return base.Channel.ValidaSerial(json);
        }
        
        public string ValidaSerialRecepcionEnAlmacen(string json) {
            return base.Channel.ValidaSerialRecepcionEnAlmacen(json);
        }
        
        public string ValidaSerialEstatusRecepcionEnAlmacen(string json) {
            return base.Channel.ValidaSerialEstatusRecepcionEnAlmacen(json);
        }
        
        public string AplicaEsquemaActivaCertificado(string json) {
            return base.Channel.AplicaEsquemaActivaCertificado(json);
        }
        
        public string DespliegaTrazabilidadCertificadosEsquema(string json) {
            return base.Channel.DespliegaTrazabilidadCertificadosEsquema(json);
        }
        
        public string DespliegaCertificadosEsquemaVencimientos(string json) {
            return base.Channel.DespliegaCertificadosEsquemaVencimientos(json);
        }
        
        public string CambiaEsquemaCertificados(string json) {
            return base.Channel.CambiaEsquemaCertificados(json);
        }
        
        public string DescontarSaldoTickets(string json) {
            return base.Channel.DescontarSaldoTickets(json);
        }
        
        public string ConsultarEsquema(string json) {
            return base.Channel.ConsultarEsquema(json);
        }
        
        /// <summary>
        /// A separate operation from ConsultarEsquema. Callers choose one explicitly.
        /// </summary>
        public string ConsultarEsquemaV2(string json) {
            return base.Channel.ConsultarEsquemaV2(json);
        }
        
        public string TransferirTickets(string json) {
            return base.Channel.TransferirTickets(json);
        }
        
        public string CancelarEsquema(string json) {
            return base.Channel.CancelarEsquema(json);
        }
        
        public string AplicarEscalableCertificado(string json) {
            return base.Channel.AplicarEscalableCertificado(json);
        }
        
        /// <summary>
        /// Usuario, Certificado and IdProducto are passed positionally in that order.
        /// </summary>
        public string RegistraRelCertificadoUsuario(string Usuario, string Certificado, string IdProducto) {
            return base.Channel.RegistraRelCertificadoUsuario(Usuario, Certificado, IdProducto);
        }
        
        /// <summary>
        /// Takes the certificate text directly rather than wrapped in json.
        /// </summary>
        public string ConsultarCertificado(string Certificado) {
            return base.Channel.ConsultarCertificado(Certificado);
        }
    }
}
