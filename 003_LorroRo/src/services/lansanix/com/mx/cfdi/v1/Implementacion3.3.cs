namespace services.lansanix.com.mx.cfdi.v1 {
    using LansaNix.Framework.CFDi.Business.Entity.Contract;
    
    
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ActivationResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ErrorResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiExtraResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiTimbradoResponse))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="OperationResult", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class OperationResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationResponse", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class ActivationResponse : OperationResult {
        
        private byte[] KeyActivationField;
        
        private System.Guid SerialIDField;
        
        private string EstatusField;
        
        private long NumeroFoliosField;
        
        private string SucursalIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public byte[] KeyActivation {
            get {
                return this.KeyActivationField;
            }
            set {
                this.KeyActivationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid SerialID {
            get {
                return this.SerialIDField;
            }
            set {
                this.SerialIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public string Estatus {
            get {
                return this.EstatusField;
            }
            set {
                this.EstatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public long NumeroFolios {
            get {
                return this.NumeroFoliosField;
            }
            set {
                this.NumeroFoliosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public string SucursalID {
            get {
                return this.SucursalIDField;
            }
            set {
                this.SucursalIDField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiTimbradoResponse", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiTimbradoResponse : OperationResult {
        
        private System.Xml.XmlElement FacturaField;
        
        private System.DateTime FechaFacturaField;
        
        private string UUIDField;
        
        private byte[] VersionImpresaField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Xml.XmlElement Factura {
            get {
                return this.FacturaField;
            }
            set {
                this.FacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime FechaFactura {
            get {
                return this.FechaFacturaField;
            }
            set {
                this.FechaFacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UUID {
            get {
                return this.UUIDField;
            }
            set {
                this.UUIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] VersionImpresa {
            get {
                return this.VersionImpresaField;
            }
            set {
                this.VersionImpresaField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorResponse", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class ErrorResponse : OperationResult {
        
        private string ErrorIDField;
        
        private string MensajeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorID {
            get {
                return this.ErrorIDField;
            }
            set {
                this.ErrorIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensaje {
            get {
                return this.MensajeField;
            }
            set {
                this.MensajeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiResponse", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiResponse : OperationResult {
        
        private string CadenaOriginalField;
        
        private byte[] DocumentoField;
        
        private string FolioPrefacturaField;
        
        private TipoEmisor TipoDeEmisorField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CadenaOriginal {
            get {
                return this.CadenaOriginalField;
            }
            set {
                this.CadenaOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Documento {
            get {
                return this.DocumentoField;
            }
            set {
                this.DocumentoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FolioPrefactura {
            get {
                return this.FolioPrefacturaField;
            }
            set {
                this.FolioPrefacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TipoEmisor TipoDeEmisor {
            get {
                return this.TipoDeEmisorField;
            }
            set {
                this.TipoDeEmisorField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiExtraResponse", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiExtraResponse : OperationResult {
        
        private string DataField;
        
        private bool EstatusOperacionField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool EstatusOperacion {
            get {
                return this.EstatusOperacionField;
            }
            set {
                this.EstatusOperacionField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiCancelacionNuevoEsquemaRequest", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiCancelacionNuevoEsquemaRequest : Request {
        
        private byte[] CERTField;
        
        private byte[] PFXField;
        
        private string PasswordPFXField;
        
        private string RFCField;
        
        private string[] UUIDRespuestasField;
        
        private System.Guid[] UUIDsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] CERT {
            get {
                return this.CERTField;
            }
            set {
                this.CERTField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] PFX {
            get {
                return this.PFXField;
            }
            set {
                this.PFXField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PasswordPFX {
            get {
                return this.PasswordPFXField;
            }
            set {
                this.PasswordPFXField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RFC {
            get {
                return this.RFCField;
            }
            set {
                this.RFCField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] UUIDRespuestas {
            get {
                return this.UUIDRespuestasField;
            }
            set {
                this.UUIDRespuestasField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid[] UUIDs {
            get {
                return this.UUIDsField;
            }
            set {
                this.UUIDsField = value;
            }
        }
    }
    
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiRequestV33))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiCancelacionNuevoEsquemaRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiTimbradoRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiExtraRequest))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Request", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiRequestV2))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ActivationRequest))]
    public class Request : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }
    
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CFDiRequestV2))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiRequest", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiRequest : Request {
        
        private Concepto[] ConceptosField;
        
        private string CondicionesDePagoField;
        
        private Emisor EmisorField;
        
        private string FolioField;
        
        private FormaPago FormaDePagoField;
        
        private Impuestos ImpuestosField;
        
        private Descuento InformacionDeDescuentoField;
        
        private string MonedaField;
        
        private bool PreComprobanteField;
        
        private Receptor ReceptorField;
        
        private string SerieField;
        
        private decimal SubTotalField;
        
        private decimal TipoDeCambioField;
        
        private TipoComprobante TipoDeComprobanteField;
        
        private decimal TotalFacturarField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Concepto[] Conceptos {
            get {
                return this.ConceptosField;
            }
            set {
                this.ConceptosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CondicionesDePago {
            get {
                return this.CondicionesDePagoField;
            }
            set {
                this.CondicionesDePagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Emisor Emisor {
            get {
                return this.EmisorField;
            }
            set {
                this.EmisorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Folio {
            get {
                return this.FolioField;
            }
            set {
                this.FolioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FormaPago FormaDePago {
            get {
                return this.FormaDePagoField;
            }
            set {
                this.FormaDePagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Impuestos Impuestos {
            get {
                return this.ImpuestosField;
            }
            set {
                this.ImpuestosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Descuento InformacionDeDescuento {
            get {
                return this.InformacionDeDescuentoField;
            }
            set {
                this.InformacionDeDescuentoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Moneda {
            get {
                return this.MonedaField;
            }
            set {
                this.MonedaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool PreComprobante {
            get {
                return this.PreComprobanteField;
            }
            set {
                this.PreComprobanteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Receptor Receptor {
            get {
                return this.ReceptorField;
            }
            set {
                this.ReceptorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Serie {
            get {
                return this.SerieField;
            }
            set {
                this.SerieField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal SubTotal {
            get {
                return this.SubTotalField;
            }
            set {
                this.SubTotalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TipoDeCambio {
            get {
                return this.TipoDeCambioField;
            }
            set {
                this.TipoDeCambioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public TipoComprobante TipoDeComprobante {
            get {
                return this.TipoDeComprobanteField;
            }
            set {
                this.TipoDeComprobanteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal TotalFacturar {
            get {
                return this.TotalFacturarField;
            }
            set {
                this.TotalFacturarField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiRequestV2", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiRequestV2 : CFDiRequest {
        
        private Complemento ComplementoField;
        
        private System.DateTime FechaFolioFiscalOriginalField;
        
        private string FolioFiscalOriginalField;
        
        private string FormaDePagoFacturaField;
        
        private string LugarDeExpedicionField;
        
        private string MetodoDePagoField;
        
        private decimal MontoFolioFiscalOriginalField;
        
        private string[] NotaDeVentasField;
        
        private string NotaFacturaField;
        
        private string NumeroCuentaPagoField;
        
        private string TipoMonedaAbrevField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Complemento Complemento {
            get {
                return this.ComplementoField;
            }
            set {
                this.ComplementoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime FechaFolioFiscalOriginal {
            get {
                return this.FechaFolioFiscalOriginalField;
            }
            set {
                this.FechaFolioFiscalOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FolioFiscalOriginal {
            get {
                return this.FolioFiscalOriginalField;
            }
            set {
                this.FolioFiscalOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string FormaDePagoFactura {
            get {
                return this.FormaDePagoFacturaField;
            }
            set {
                this.FormaDePagoFacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string LugarDeExpedicion {
            get {
                return this.LugarDeExpedicionField;
            }
            set {
                this.LugarDeExpedicionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string MetodoDePago {
            get {
                return this.MetodoDePagoField;
            }
            set {
                this.MetodoDePagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal MontoFolioFiscalOriginal {
            get {
                return this.MontoFolioFiscalOriginalField;
            }
            set {
                this.MontoFolioFiscalOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] NotaDeVentas {
            get {
                return this.NotaDeVentasField;
            }
            set {
                this.NotaDeVentasField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NotaFactura {
            get {
                return this.NotaFacturaField;
            }
            set {
                this.NotaFacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NumeroCuentaPago {
            get {
                return this.NumeroCuentaPagoField;
            }
            set {
                this.NumeroCuentaPagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoMonedaAbrev {
            get {
                return this.TipoMonedaAbrevField;
            }
            set {
                this.TipoMonedaAbrevField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationRequest", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class ActivationRequest : Request {
        
        private string UserNameField;
        
        private byte[] PasswordField;
        
        private string RFCField;
        
        private string SerialKeyField;
        
        private string CodigoSucursalField;
        
        private string NombreSucursalField;
        
        private string ZonaHorariaField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string UserName {
            get {
                return this.UserNameField;
            }
            set {
                this.UserNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public byte[] Password {
            get {
                return this.PasswordField;
            }
            set {
                this.PasswordField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public string RFC {
            get {
                return this.RFCField;
            }
            set {
                this.RFCField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public string SerialKey {
            get {
                return this.SerialKeyField;
            }
            set {
                this.SerialKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public string CodigoSucursal {
            get {
                return this.CodigoSucursalField;
            }
            set {
                this.CodigoSucursalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public string NombreSucursal {
            get {
                return this.NombreSucursalField;
            }
            set {
                this.NombreSucursalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public string ZonaHoraria {
            get {
                return this.ZonaHorariaField;
            }
            set {
                this.ZonaHorariaField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiExtraRequest", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiExtraRequest : Request {
        
        private System.Guid ComprobanteIDField;
        
        private string DataField;
        
        private string FolioComprobanteField;
        
        private string RFCEmisorField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ComprobanteID {
            get {
                return this.ComprobanteIDField;
            }
            set {
                this.ComprobanteIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FolioComprobante {
            get {
                return this.FolioComprobanteField;
            }
            set {
                this.FolioComprobanteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RFCEmisor {
            get {
                return this.RFCEmisorField;
            }
            set {
                this.RFCEmisorField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiTimbradoRequest", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiTimbradoRequest : Request {
        
        private string CadenaOriginalField;
        
        private string CertificadoDigitalField;
        
        private string ComprobanteIdField;
        
        private string FolioFacturaField;
        
        private string RfcEmisorField;
        
        private string SelloDigitalField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string CadenaOriginal {
            get {
                return this.CadenaOriginalField;
            }
            set {
                this.CadenaOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string CertificadoDigital {
            get {
                return this.CertificadoDigitalField;
            }
            set {
                this.CertificadoDigitalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string ComprobanteId {
            get {
                return this.ComprobanteIdField;
            }
            set {
                this.ComprobanteIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FolioFactura {
            get {
                return this.FolioFacturaField;
            }
            set {
                this.FolioFacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string RfcEmisor {
            get {
                return this.RfcEmisorField;
            }
            set {
                this.RfcEmisorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string SelloDigital {
            get {
                return this.SelloDigitalField;
            }
            set {
                this.SelloDigitalField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CFDiRequestV33", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class CFDiRequestV33 : Request {
        
        private ComprobanteCfdiRelacionados CfdiRelacionadosField;
        
        private Complemento ComplementoField;
        
        private ConceptoV33[] ConceptosField;
        
        private string CondicionesDePagoField;
        
        private string ConfirmacionField;
        
        private Emisor EmisorField;
        
        private System.DateTime FechaFolioFiscalOriginalField;
        
        private string FolioField;
        
        private string FolioFiscalOriginalField;
        
        private FormaPago FormaDePagoField;
        
        private string FormaDePagoFacturaField;
        
        private string FormaPagoField;
        
        private ComprobanteImpuestos ImpuestosField;
        
        private Descuento InformacionDeDescuentoField;
        
        private string LugarDeExpedicionField;
        
        private string LugarExpedicionField;
        
        private string MetodoDePagoField;
        
        private c_MetodoPago MetodoPagoField;
        
        private string MonedaField;
        
        private decimal MontoFolioFiscalOriginalField;
        
        private string[] NotaDeVentasField;
        
        private string NotaFacturaField;
        
        private string NumeroCuentaPagoField;
        
        private bool PreComprobanteField;
        
        private ReceptorV3 ReceptorField;
        
        private string ResidenciaFiscalField;
        
        private string SerieField;
        
        private decimal SubTotalField;
        
        private decimal TipoDeCambioField;
        
        private string TipoDeComprobanteField;
        
        private TipoComprobante TipoDeComprobantePSField;
        
        private string TipoMonedaAbrevField;
        
        private decimal TotalFacturarField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ComprobanteCfdiRelacionados CfdiRelacionados {
            get {
                return this.CfdiRelacionadosField;
            }
            set {
                this.CfdiRelacionadosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Complemento Complemento {
            get {
                return this.ComplementoField;
            }
            set {
                this.ComplementoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ConceptoV33[] Conceptos {
            get {
                return this.ConceptosField;
            }
            set {
                this.ConceptosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CondicionesDePago {
            get {
                return this.CondicionesDePagoField;
            }
            set {
                this.CondicionesDePagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Confirmacion {
            get {
                return this.ConfirmacionField;
            }
            set {
                this.ConfirmacionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Emisor Emisor {
            get {
                return this.EmisorField;
            }
            set {
                this.EmisorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime FechaFolioFiscalOriginal {
            get {
                return this.FechaFolioFiscalOriginalField;
            }
            set {
                this.FechaFolioFiscalOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Folio {
            get {
                return this.FolioField;
            }
            set {
                this.FolioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FolioFiscalOriginal {
            get {
                return this.FolioFiscalOriginalField;
            }
            set {
                this.FolioFiscalOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FormaPago FormaDePago {
            get {
                return this.FormaDePagoField;
            }
            set {
                this.FormaDePagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string FormaDePagoFactura {
            get {
                return this.FormaDePagoFacturaField;
            }
            set {
                this.FormaDePagoFacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string FormaPago {
            get {
                return this.FormaPagoField;
            }
            set {
                this.FormaPagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public ComprobanteImpuestos Impuestos {
            get {
                return this.ImpuestosField;
            }
            set {
                this.ImpuestosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Descuento InformacionDeDescuento {
            get {
                return this.InformacionDeDescuentoField;
            }
            set {
                this.InformacionDeDescuentoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string LugarDeExpedicion {
            get {
                return this.LugarDeExpedicionField;
            }
            set {
                this.LugarDeExpedicionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string LugarExpedicion {
            get {
                return this.LugarExpedicionField;
            }
            set {
                this.LugarExpedicionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string MetodoDePago {
            get {
                return this.MetodoDePagoField;
            }
            set {
                this.MetodoDePagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public c_MetodoPago MetodoPago {
            get {
                return this.MetodoPagoField;
            }
            set {
                this.MetodoPagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Moneda {
            get {
                return this.MonedaField;
            }
            set {
                this.MonedaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal MontoFolioFiscalOriginal {
            get {
                return this.MontoFolioFiscalOriginalField;
            }
            set {
                this.MontoFolioFiscalOriginalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] NotaDeVentas {
            get {
                return this.NotaDeVentasField;
            }
            set {
                this.NotaDeVentasField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NotaFactura {
            get {
                return this.NotaFacturaField;
            }
            set {
                this.NotaFacturaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NumeroCuentaPago {
            get {
                return this.NumeroCuentaPagoField;
            }
            set {
                this.NumeroCuentaPagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool PreComprobante {
            get {
                return this.PreComprobanteField;
            }
            set {
                this.PreComprobanteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public ReceptorV3 Receptor {
            get {
                return this.ReceptorField;
            }
            set {
                this.ReceptorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ResidenciaFiscal {
            get {
                return this.ResidenciaFiscalField;
            }
            set {
                this.ResidenciaFiscalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Serie {
            get {
                return this.SerieField;
            }
            set {
                this.SerieField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal SubTotal {
            get {
                return this.SubTotalField;
            }
            set {
                this.SubTotalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TipoDeCambio {
            get {
                return this.TipoDeCambioField;
            }
            set {
                this.TipoDeCambioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string TipoDeComprobante {
            get {
                return this.TipoDeComprobanteField;
            }
            set {
                this.TipoDeComprobanteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public TipoComprobante TipoDeComprobantePS {
            get {
                return this.TipoDeComprobantePSField;
            }
            set {
                this.TipoDeComprobantePSField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoMonedaAbrev {
            get {
                return this.TipoMonedaAbrevField;
            }
            set {
                this.TipoMonedaAbrevField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal TotalFacturar {
            get {
                return this.TotalFacturarField;
            }
            set {
                this.TotalFacturarField = value;
            }
        }
    }
}
