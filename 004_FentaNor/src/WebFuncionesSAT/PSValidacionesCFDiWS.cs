namespace FentaNor.WebFuncionesSAT {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="dtDatos", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class dtDatos : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Data.DataTable TableField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.DataTable Table {
            get {
                return this.TableField;
            }
            set {
                if ((object.ReferenceEquals(this.TableField, value) != true)) {
                    this.TableField = value;
                    this.RaisePropertyChanged("Table");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PSValidacionesCFDiClient : System.ServiceModel.ClientBase<IPSValidacionesCFDi>, IPSValidacionesCFDi {
        public PSValidacionesCFDiClient() {
        }
        
        public PSValidacionesCFDiClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PSValidacionesCFDiClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PSValidacionesCFDiClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PSValidacionesCFDiClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string Lista(Tablas tabla) {
            return base.Channel.Lista(tabla);
        }
        
        public string Valida(string codigo, Tablas tabla) {
            return base.Channel.Valida(codigo, tabla);
        }
        
        public string ValidaTotalCFDI(string tipo) {
            return base.Channel.ValidaTotalCFDI(tipo);
        }
        
        public string ValidaPedimentoCFDI(string patente, string aduana, string validacion, string añoCurso, string consecutivoAduana) {
            return base.Channel.ValidaPedimentoCFDI(patente, aduana, validacion, añoCurso, consecutivoAduana);
        }
        
        public string ValidaAduanaCFDI(int aduana) {
            return base.Channel.ValidaAduanaCFDI(aduana);
        }
        
        public string DivisionesProdServ() {
            return base.Channel.DivisionesProdServ();
        }
        
        public string SubDivisionesProdServ(string id) {
            return base.Channel.SubDivisionesProdServ(id);
        }
        
        public string ClaveProdServ(string id) {
            return base.Channel.ClaveProdServ(id);
        }
        
        public string Divisiones(string id) {
            return base.Channel.Divisiones(id);
        }
        
        public string Grupos(string id) {
            return base.Channel.Grupos(id);
        }
        
        public string Clases(string id) {
            return base.Channel.Clases(id);
        }
        
        public string Productos(string id) {
            return base.Channel.Productos(id);
        }
        
        public string ValidaClaveProdServ(string id) {
            return base.Channel.ValidaClaveProdServ(id);
        }
        
        public string BusquedaCadena(string palabra) {
            return base.Channel.BusquedaCadena(palabra);
        }
        
        public string ValidaRegistroPago(string id) {
            return base.Channel.ValidaRegistroPago(id);
        }
        
        public string RegresTipoCadenaPago() {
            return base.Channel.RegresTipoCadenaPago();
        }
        
        public string ListaImpuestos(Tablas1 impuesto) {
            return base.Channel.ListaImpuestos(impuesto);
        }
        
        public string ListaImpuestos40(Tablas1 impuesto) {
            return base.Channel.ListaImpuestos40(impuesto);
        }
        
        public string ValidaServidor(string url, string idUsuario) {
            return base.Channel.ValidaServidor(url, idUsuario);
        }
        
        public string Busqueda(BusquedaTablas tabla, string dato) {
            return base.Channel.Busqueda(tabla, dato);
        }
        
        public string BuscaSubTipoRem(string id) {
            return base.Channel.BuscaSubTipoRem(id);
        }
        
        public string DescTipoPermiso(string id) {
            return base.Channel.DescTipoPermiso(id);
        }
        
        public string BusquedaDesc(BusquedaTablas tabla, string id) {
            return base.Channel.BusquedaDesc(tabla, id);
        }
        
        public bool eSQL(string cadena) {
            return base.Channel.eSQL(cadena);
        }
        
        public dtDatos GetTabla(string sentencia) {
            return base.Channel.GetTabla(sentencia);
        }
        
        public string sSQL(string sentencia) {
            return base.Channel.sSQL(sentencia);
        }
        
        public string BuscaDescId(BusquedaTablas tabla, string id, string dato) {
            return base.Channel.BuscaDescId(tabla, id, dato);
        }
        
        public bool ValidaClaveProducto(string id) {
            return base.Channel.ValidaClaveProducto(id);
        }
        
        public string BuscaPartePorte(string id) {
            return base.Channel.BuscaPartePorte(id);
        }
        
        public string BuscaFiguraTrans(string id) {
            return base.Channel.BuscaFiguraTrans(id);
        }
        
        public string BuscaSCT(string id) {
            return base.Channel.BuscaSCT(id);
        }
        
        public string BuscaAutoSAT(string id) {
            return base.Channel.BuscaAutoSAT(id);
        }
        
        public string BuscaRemolque(string id) {
            return base.Channel.BuscaRemolque(id);
        }
        
        public string VersionCFDI(string idUsuario) {
            return base.Channel.VersionCFDI(idUsuario);
        }
        
        public string CodigoMaterialPeligros(string id) {
            return base.Channel.CodigoMaterialPeligros(id);
        }
    }
}
