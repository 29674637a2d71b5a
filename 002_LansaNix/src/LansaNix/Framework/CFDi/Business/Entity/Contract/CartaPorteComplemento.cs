/*
 * Models the Carta Porte complement as a tree of plain classes. The root holds the list of
 * locations, the goods block with its road-transport data, and the list of transport figures, and
 * each level nests its own address or detail objects. Every leaf value is a string, so quantities,
 * weights, distances and dates pass through as text with no format or range check. Lists tagged
 * XmlElement are written as repeated sibling elements with no wrapper. The data-contract
 * serializer writes members alphabetically, not in declaration order.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Complemento Carta Porte: ubicaciones, mercancías con su autotransporte y figuras del transporte.
    /// </summary>
    [DataContract]
    public class CartaPorteComplemento : ComplementoCfdiBase, IComplementoCfdi
    {
        /// <summary>
        /// XmlSerializer takes the property name as written, so the attribute keeps the mixed-case
        /// name TyPe exactly.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string TyPe { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Version { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TranspInternac { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TotalDistRec { get; set; }

        /// <summary>
        /// Each location becomes its own Ubicaciones element directly under the complement, named
        /// after the property; a null or empty list writes none.
        /// </summary>
        [XmlElement]
        [DataMember]
        public System.Collections.Generic.List<UbicacionTraslado> Ubicaciones { get; set; }

        [XmlElement]
        [DataMember]
        public Mercancias Mercancias { get; set; }

        [XmlElement]
        [DataMember]
        public System.Collections.Generic.List<TiposFigura> FigurasTransporte { get; set; }
    }

    /// <summary>
    /// One location entry. Null string properties are left out of the XML, so only the filled
    /// attributes appear.
    /// </summary>
    [DataContract]
    public class UbicacionTraslado
    {
        [XmlAttribute]
        [DataMember]
        public string TipoEstacion { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoUbicacion { get; set; }

        [XmlAttribute]
        [DataMember]
        public string IdUbicacion { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RFCRemitenteDestinatario { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NombreRemitenteDestinatario { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumRegIdTrib { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ResidenciaFiscal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NombreEstacion { get; set; }

        /// <summary>
        /// Kept as text, so whatever date-time format the caller builds is emitted unchanged.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string FechaHoraSalidaLlegada { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DistanciaRecorrida { get; set; }

        /// <summary>
        /// Typed as the Domicilio class, which differs from DomicilioTiposFigura under
        /// PartesTransporte even though both are written as a Domicilio element.
        /// </summary>
        [XmlElement]
        [DataMember]
        public Domicilio Domicilio { get; set; }
    }

    /// <summary>
    /// Colonia, Localidad, Municipio and Estado each have a Desc companion holding a separate
    /// string; nothing here links a value to its companion.
    /// </summary>
    [DataContract]
    public class Domicilio
    {
        [XmlAttribute]
        [DataMember]
        public string Calle { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumeroExterior { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumeroInterior { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Colonia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Localidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Municipio { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Estado { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Pais { get; set; }

        [XmlAttribute]
        [DataMember]
        public string CodigoPostal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DescColonia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DescLocalidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DescMunicipio { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DescEstado { get; set; }
    }

    /// <summary>
    /// The totals are independent strings; nothing recomputes PesoBrutoTotal or NumTotalMercancia
    /// from the Mercancia list.
    /// </summary>
    [DataContract]
    public class Mercancias
    {
        [XmlAttribute]
        [DataMember]
        public string PesoBrutoTotal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string UnidadPeso { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PesoNetoTotal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumTotalMercancia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string CargoPorTasacion { get; set; }

        /// <summary>
        /// Items are written as repeated Mercancia elements, the same name as both the property and
        /// the item class.
        /// </summary>
        [XmlElement]
        [DataMember]
        public System.Collections.Generic.List<Mercancia> Mercancia { get; set; }

        /// <summary>
        /// The type is spelled Autotrasporte, while the element takes the property's name,
        /// AutoTransporte.
        /// </summary>
        [XmlElement]
        [DataMember]
        public Autotrasporte AutoTransporte { get; set; }
    }

    [DataContract]
    public class Mercancia
    {
        [XmlAttribute]
        [DataMember]
        public string BienesTransp { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ClaveSTCC { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Descripcion { get; set; }

        /// <summary>
        /// Cantidad, PesoEnKg and ValorMercancia are strings, so the decimal separator and
        /// precision are whatever the caller wrote.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Cantidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ClaveUnidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Unidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Dimensiones { get; set; }

        [XmlAttribute]
        [DataMember]
        public string MaterialPeligroso { get; set; }

        [XmlAttribute]
        [DataMember]
        public string CveMaterialPeligroso { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Embalaje { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DescripcionEmbalaje { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PesoEnKg { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ValorMercancia { get; set; }

        /// <summary>
        /// Currency is set per item, independent of the request-level Moneda.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Moneda { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Pedimento { get; set; }
    }

    [DataContract]
    public class Autotrasporte
    {
        [XmlAttribute]
        [DataMember]
        public string PermSCT { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumPermisoSCT { get; set; }

        [XmlElement]
        [DataMember]
        public IdentificacionVehicular IdentificacionVehicular { get; set; }

        /// <summary>
        /// A single Seguros object holds three insurer and policy pairs as separate strings.
        /// </summary>
        [XmlElement]
        [DataMember]
        public Seguros Seguros { get; set; }

        /// <summary>
        /// Trailers are written as repeated Remolques elements, one per list item.
        /// </summary>
        [XmlElement]
        [DataMember]
        public System.Collections.Generic.List<Remolque> Remolques { get; set; }
    }

    [DataContract]
    public class IdentificacionVehicular
    {
        [XmlAttribute]
        [DataMember]
        public string ConfigVehicular { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PlacaVM { get; set; }

        [XmlAttribute]
        [DataMember]
        public string AnioModeloVM { get; set; }
    }

    [DataContract]
    public class Seguros
    {
        [XmlAttribute]
        [DataMember]
        public string AseguraRespCivil { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PolizaRespCivil { get; set; }

        [XmlAttribute]
        [DataMember]
        public string AseguraMedAmbiente { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PolizaMedAmbiente { get; set; }

        [XmlAttribute]
        [DataMember]
        public string AseguraCarga { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PolizaCarga { get; set; }
    }

    [DataContract]
    public class Remolque
    {
        [XmlAttribute]
        [DataMember]
        public string SubTipoRem { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Placa { get; set; }
    }

    /// <summary>
    /// One transport figure; each item of FigurasTransporte is written as a FigurasTransporte
    /// element carrying these attributes.
    /// </summary>
    [DataContract]
    public class TiposFigura
    {
        [XmlAttribute]
        [DataMember]
        public string TipoFigura { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RFCFigura { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumLicencia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NombreFigura { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ResidenciaFiscalFigura { get; set; }

        /// <summary>
        /// A single object, not a list, so a figure carries at most one PartesTransporte.
        /// </summary>
        [XmlElement]
        [DataMember]
        public PartesTransporte PartesTransporte { get; set; }
    }

    [DataContract]
    public class PartesTransporte
    {
        [XmlAttribute]
        [DataMember]
        public string ParteTransporte { get; set; }

        [XmlElement]
        [DataMember]
        public DomicilioTiposFigura Domicilio { get; set; }
    }

    /// <summary>
    /// Shares Domicilio's basic address fields but adds Referencia and has none of the Desc fields.
    /// </summary>
    [DataContract]
    public class DomicilioTiposFigura
    {
        [XmlAttribute]
        [DataMember]
        public string Calle { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumeroExterior { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumeroInterior { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Colonia { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Localidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Municipio { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Estado { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Pais { get; set; }

        [XmlAttribute]
        [DataMember]
        public string CodigoPostal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Referencia { get; set; }
    }
}
