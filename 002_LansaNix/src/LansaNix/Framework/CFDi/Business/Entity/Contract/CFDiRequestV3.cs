using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// The wire name is CFDiRequestV33 for both data contract and XML, so renaming the class
    /// changes neither. DataContractSerializer rejects a message missing any IsRequired = true
    /// member. XmlSerializer always writes value-type attributes such as FechaFolioFiscalOriginal,
    /// MontoFolioFiscalOriginal and TipoDeCambio, as DateTime.MinValue or 0 when unset.
    /// TipoMonedaAbrev is written as the attribute tipoMonedaAbrev. Conceptos becomes a Conceptos
    /// element with Concepto items, and NotaDeVentas holds NotaDeVenta items. A null Complemento is
    /// written with xsi:nil, while a null Impuestos is omitted. FormaDePagoFactura, FormaDePago and
    /// FormaPago, MetodoDePago and MetodoPago, and LugarDeExpedicion and LugarExpedicion are
    /// independent members, and setting one never fills another.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CFDiRequestV33")]
    [XmlRoot(ElementName = "CFDiRequestV33")]
    public class CFDiRequestV3 : Request, ICFDiRequest
    {
        #region propiedades de Comprobante
        /// <summary>
        /// Atributo requerido para indicar la forma en la que se realiza el pago. Si no se tiene la información, se debe registrar el catálogo de c_FormaPago.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string FormaDePagoFactura { get; set; }
        /// <summary>
        /// Atributo condicional para expresar las condiciones comerciales aplicables para el pago del comprobante fiscal digital por Internet.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public string CondicionesDePago { get; set; }
        /// <summary>
        /// Atributo requerido para expresar el método de pago de los bienes o servicios amparados por el comprobante.
        /// Si no se tiene la información, se debe registrar el catálogo de c_MetodoPago
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string MetodoDePago { get; set; }
        /// <summary>
        /// Atributo condicional para incorporar los cuatro últimos dígitos del número de cuenta con la que se realizó el pago.
        /// Es requerido cuando se tenga el dato, es decir, no aplica en el caso de ventas de contado o cuando el pago se realiza con cheques o con dinero electrónico, entre otros casos.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public string NumeroCuentaPago { get; set; }
        /// <summary>
        /// Atributo condicional para registrar el folio fiscal del CFDI original que se relaciona.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public string FolioFiscalOriginal { get; set; }
        /// <summary>
        /// Atributo condicional para registrar la fecha aaaa-mm-dd, la cual debe corresponder a la especificada en el CFDI que se relaciona.
        /// Es requerido cuando se registró un cfdi y existe un documento relacionado
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public DateTime FechaFolioFiscalOriginal { get; set; }
        /// <summary>
        /// Atributo condicional para registrar el importe total
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public Decimal MontoFolioFiscalOriginal { get; set; }
        /// <summary>
        /// Atributo requerido para señalar el lugar de expedición del comprobante (domicilio de la matriz o de la sucursal),
        /// por medio del código postal.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string LugarDeExpedicion { get; set; }
        /// <summary>
        /// Atributo para expresar la clave abreviada de la moneda utilizada en los montos del comprobante fiscal digital por Internet.
        /// </summary>
        [DataMember]
        [XmlAttribute(AttributeName = "tipoMonedaAbrev")]
        public string TipoMonedaAbrev { get; set; }
        /// <summary>
        /// Atributo opcional para especificar información de tipo nota.
        /// </summary>
        [XmlElement]
        [DataMember(IsRequired = false)]
        public string NotaFactura { get; set; }
        /// <summary>
        /// Atributo opcional para registrar el número de pedido, factura correspondiente.
        /// </summary>
        [XmlArrayItem(Type = typeof(string), ElementName = "NotaDeVenta")]
        [DataMember(IsRequired = false)]
        public List<string> NotaDeVentas { get; set; }
        /// <summary>
        /// Complementos
        /// </summary>
        [XmlElement(ElementName = "Complemento", IsNullable = true, Type = typeof(Complemento))]
        [DataMember(IsRequired = false)]
        public Complemento Complemento { get; set; }
        /// <summary>
        /// Atributo requerido para el receptor del comprobante
        /// </summary>
        [XmlElement]
        [DataMember(IsRequired = true)]
        public ReceptorV3 Receptor { get; set; }
        /// <summary>
        /// Atributo para expresar el folio del comprobante.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string Folio { get; set; }
        /// <summary>
        /// Indica si la factura es pre-comprobante o completa
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public bool PreComprobante { get; set; }
        /// <summary>
        /// Atributo requerido para expresar el tipo de comprobante
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public TipoComprobante TipoDeComprobantePS { get; set; }
        /// <summary>
        /// Atributo opcional para precisar la serie a la que corresponde el comprobante.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string Serie { get; set; }
        /// <summary>
        /// Atributo condicional para precisar la clave de la forma de pago de los bienes o servicios amparados.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public FormaPago FormaDePago { get; set; }
        /// <summary>
        /// Atributo opcional para la descripción de renglones 
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlElement]
        public Descuento InformacionDeDescuento { get; set; }
        /// <summary>
        /// Atributo requerido para expresar el total factura sin incluir descuentos aplicados, pero incluyendo impuestos en la factura
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public Decimal TotalFacturar { get; set; }
        /// <summary>
        /// Atributo requerido para representar la suma de los importes de los conceptos antes de descuentos e impuestos, sin considerar el import
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public Decimal SubTotal { get; set; }
        /// <summary>
        /// Atributo requerido para expresar las claves de la moneda utilizada para expresar los montos del comprobante fiscal digital por Internet.
        /// Cuando se usa moneda nacional o el documento no tenga partidas en otra moneda deberá registrar MXN o XXX, en caso de tener registros en otra moneda se registra la moneda en la que se realizó la operación
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string Moneda { get; set; }
        /// <summary>
        /// Atributo condicional para precisar el tipo de cambio conforme con la moneda usada. Es requerido cuando la clave de moneda es distinta de MXN y XXX.
        /// El valor debe reflejar el número de pesos mexicanos que equivalen a una unidad de la divisa señalada en el atributo moneda
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public Decimal TipoDeCambio { get; set; }
        #endregion

         /// <summary>
        /// Conceptos
        /// </summary>
        [XmlArrayItem(Type = typeof(ConceptoV33), ElementName = "Concepto")]
        [DataMember]
        public virtual List<ConceptoV33> Conceptos { get; set; }
        /// <summary>
        /// Nodo requerido para expresar los datos del emisor del comprobante fiscal digital por Internet.
        /// </summary>
        [XmlElement]
        [DataMember(IsRequired = true)]
        public virtual Emisor Emisor { get; set; }
        /// <summary>
        /// Nodo requerido para recibir los impuestos aplicables.
        /// </summary>
        [XmlElement(IsNullable = false, Type = typeof(ComprobanteImpuestos))]
        [DataMember(IsRequired = true)]
        public ComprobanteImpuestos Impuestos { get; set; }
        /// <summary>
        /// Atributo requerido para expresar la forma de pago de los bienes o servicios amparados por el comprobante.
        /// Catalogo c_FormaPago
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string FormaPago { get; set; }
        /// <summary>
        /// Metodo de pago Catalogo c_MetodoPago
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public c_MetodoPago MetodoPago { get; set; }
        /// <summary>
        /// Atributo requerido para señalar el lugar de expedición del comprobante (domicilio de la matriz o de la sucursal),
        /// por medio del código postal.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string LugarExpedicion { get; set; }
        /// <summary>
        /// Atributo requerido para expresar la clave del efecto del comprobante fiscal para el contribuyente emisor.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string TipoDeComprobante { get; set; }
        /// <summary>
        /// Atributo opcional para registrar la clave de confirmación del comprobante.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string Confirmacion { get; set; }
        /// <summary>
        /// Nodo condicional para precisar la información de los comprobantes relacionados (Monto, uuid, tipo documento)
        /// </summary>
        [XmlElement]
        [DataMember]
        public ComprobanteCfdiRelacionados CfdiRelacionados { get; set; }
        /// <summary>
        /// Atributo condicional enriquecimiento que indica la residencia fiscal en caso de ser extranjero
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string ResidenciaFiscal { get; set; }        
       /// <summary>
        /// Atributo condicional enriquecimiento para saber el codigo de error
       /// </summary>
        [XmlAttribute]
        [DataMember]
        public string CodigoErrorMsj { get; set; }
        /// <summary>
        /// Atributo condicional enriquecimiento para saber si existio error 
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string ErrorMsj { get; set; }
    }
}
