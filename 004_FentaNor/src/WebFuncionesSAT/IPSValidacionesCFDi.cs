/*
 * Declares the WCF service contract that a channel or client proxy is built from, plus the three
 * data contract enums its operations take. Every operation is request-reply and synchronous: a
 * call blocks until the reply arrives, and a transport failure, a timeout or a service fault comes
 * back as an exception, not as a return value. The endpoint in the .config must name the contract
 * by its ConfigurationName, WebFuncionesSAT.IPSValidacionesCFDi, not by the CLR name. The enums
 * carry the Name and namespace that the service's schema uses, so renaming a C# enum does not
 * change what goes on the wire.
 */
namespace FentaNor.WebFuncionesSAT {
    
    
    // The contract of the SAT validations and catalogs service, with the operations of its client
    // PSValidacionesCFDiClient. Nothing in the project calls it.
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WebFuncionesSAT.IPSValidacionesCFDi")]
    public interface IPSValidacionesCFDi {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Lista", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ListaResponse")]
        string Lista(Tablas tabla);
        
        /// <summary>
        /// Parameters travel as child elements named after the C# parameters, here codigo and
        /// tabla. Renaming one changes the message the service receives, even though positional
        /// callers still compile.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Valida", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaResponse")]
        string Valida(string codigo, Tablas tabla);
        
        /// <summary>
        /// A single string goes in and a single string comes back. The service alone decides what
        /// the reply holds, and nothing in this contract checks its format.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaTotalCFDI", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaTotalCFDIResponse")]
        string ValidaTotalCFDI(string tipo);
        
        /// <summary>
        /// The five strings go in the order declared, each under its own parameter name. The
        /// element name añoCurso keeps its ñ, which XML allows, so the service's parameter must be
        /// spelled the same.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaPedimentoCFDI", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaPedimentoCFDIResponse")]
        string ValidaPedimentoCFDI(string patente, string aduana, string validacion, string añoCurso, string consecutivoAduana);
        
        /// <summary>
        /// This is the only int parameter. The value goes as an integer, so a code typed as 07
        /// reaches the service as 7.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaAduanaCFDI", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaAduanaCFDIResponse")]
        string ValidaAduanaCFDI(int aduana);
        
        /// <summary>
        /// DivisionesProdServ and RegresTipoCadenaPago take no arguments, so their request body is
        /// only the empty wrapper element.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/DivisionesProdServ", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/DivisionesProdServResponse")]
        string DivisionesProdServ();
        
        /// <summary>
        /// Like most operations below, SubDivisionesProdServ takes one string id and returns a
        /// string. Calls that differ only in their Action and wrapper name cannot be told apart by
        /// their signature alone.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/SubDivisionesProdServ", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/SubDivisionesProdServResponse")]
        string SubDivisionesProdServ(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ClaveProdServ", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ClaveProdServResponse")]
        string ClaveProdServ(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Divisiones", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/DivisionesResponse")]
        string Divisiones(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Grupos", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/GruposResponse")]
        string Grupos(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Clases", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ClasesResponse")]
        string Clases(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Productos", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ProductosResponse")]
        string Productos(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaClaveProdServ", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaClaveProdServResponse")]
        string ValidaClaveProdServ(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BusquedaCadena", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BusquedaCadenaResponse")]
        string BusquedaCadena(string palabra);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaRegistroPago", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaRegistroPagoResponse")]
        string ValidaRegistroPago(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/RegresTipoCadenaPago", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/RegresTipoCadenaPagoResponse")]
        string RegresTipoCadenaPago();
        
        /// <summary>
        /// ListaImpuestos and ListaImpuestos40 take the same Tablas1 argument. They differ only in
        /// their name and Action, which is all the service has to tell the two requests apart.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ListaImpuestos", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ListaImpuestosResponse")]
        string ListaImpuestos(Tablas1 impuesto);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ListaImpuestos40", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ListaImpuestos40Response")]
        string ListaImpuestos40(Tablas1 impuesto);
        
        /// <summary>
        /// ValidaServidor sends a url and an idUsuario, both as plain strings. No format is
        /// enforced on this side.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaServidor", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaServidorResponse")]
        string ValidaServidor(string url, string idUsuario);
        
        /// <summary>
        /// Busqueda, BusquedaDesc and BuscaDescId take a BusquedaTablas, while Lista and Valida
        /// take Tablas and the tax lists take Tablas1. These are three distinct types despite the
        /// same empty shape, so one cannot be passed where another is expected without a cast.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/Busqueda", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BusquedaResponse")]
        string Busqueda(BusquedaTablas tabla, string dato);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaSubTipoRem", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaSubTipoRemResponse")]
        string BuscaSubTipoRem(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/DescTipoPermiso", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/DescTipoPermisoResponse")]
        string DescTipoPermiso(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BusquedaDesc", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BusquedaDescResponse")]
        string BusquedaDesc(BusquedaTablas tabla, string id);
        
        /// <summary>
        /// eSQL and ValidaClaveProducto are the only operations that return bool. A reply that
        /// cannot be read as a boolean throws while it is deserialized instead of giving false.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/eSQL", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/eSQLResponse")]
        bool eSQL(string cadena);
        
        /// <summary>
        /// GetTabla is the only operation whose reply is a dtDatos rather than a string or a bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/GetTabla", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/GetTablaResponse")]
        dtDatos GetTabla(string sentencia);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/sSQL", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/sSQLResponse")]
        string sSQL(string sentencia);
        
        /// <summary>
        /// BuscaDescId sends its three arguments as elements named tabla, id and dato, in that
        /// order.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaDescId", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaDescIdResponse")]
        string BuscaDescId(BusquedaTablas tabla, string id, string dato);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/ValidaClaveProducto", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/ValidaClaveProductoResponse")]
        bool ValidaClaveProducto(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaPartePorte", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaPartePorteResponse")]
        string BuscaPartePorte(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaFiguraTrans", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaFiguraTransResponse")]
        string BuscaFiguraTrans(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaSCT", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaSCTResponse")]
        string BuscaSCT(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaAutoSAT", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaAutoSATResponse")]
        string BuscaAutoSAT(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/BuscaRemolque", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/BuscaRemolqueResponse")]
        string BuscaRemolque(string id);
        
        /// <summary>
        /// VersionCFDI shares the idUsuario parameter name with ValidaServidor, so each call
        /// carries an element of that name.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/VersionCFDI", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/VersionCFDIResponse")]
        string VersionCFDI(string idUsuario);
        
        /// <summary>
        /// If a new operation leaves out Action, WCF builds the same pattern from the namespace,
        /// the contract name and the operation name. The result matches here because the contract
        /// keeps the default tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPSValidacionesCFDi/CodigoMaterialPeligros", ReplyAction="http://tempuri.org/IPSValidacionesCFDi/CodigoMaterialPeligrosResponse")]
        string CodigoMaterialPeligros(string id);
    }
    
    // The service names its catalogs in this enum; nothing in the project names one, so it declares none.
    [System.Runtime.Serialization.DataContractAttribute(Name="Tablas", Namespace="http://schemas.datacontract.org/2004/07/")]
    public enum Tablas {
    }
    
    // The service names its catalogs in this enum; nothing in the project names one, so it declares none.
    [System.Runtime.Serialization.DataContractAttribute(Name="Tablas1", Namespace="http://schemas.datacontract.org/2004/07/")]
    public enum Tablas1 {
    }
    
    // The service names its catalogs in this enum; nothing in the project names one, so it declares none.
    [System.Runtime.Serialization.DataContractAttribute(Name="BusquedaTablas", Namespace="http://schemas.datacontract.org/2004/07/")]
    public enum BusquedaTablas {
    }
}
