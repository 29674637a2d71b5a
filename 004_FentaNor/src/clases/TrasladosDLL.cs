/*
 * Plain data holders made of auto-properties with no logic: fifteen classes, one of them
 * (clsClases) with no state at all. The rest carry the fields for clsBuscaPedidos, clsSeguros,
 * clsTraslados, clsOrigen, clsDestino, clsDomicilio, clsMercancia, clsVehiculo, clsEnvio,
 * clsRespuesta, clsCOFEPRIS and ArticulosAbuscar, plus Id/Nombre pairs grouped in DatosInicio.
 * clsOrigen and clsDestino each nest a clsDomicilio, and DatosInicio nests three lists of Datos.
 * Every reference-typed member starts null until a caller assigns it. Most members are strings, so
 * values that look numeric or like dates are kept as text and are never checked here.
 */
namespace FentaNor.clases
{
    using System.Collections.Generic;
    /// <summary>
    /// Has only an empty constructor, so creating one sets up nothing.
    /// </summary>
    class clsClases
    {
        public clsClases()//constructor
        {

        }
    }
    /// <summary>
    /// COD_OPE is an int here, as in clsTraslados, while every other member is text.
    /// </summary>
    class clsBuscaPedidos
    {
        public int COD_OPE { get; set; }
        public string RFC_OPE { get; set; }
        public string LIC_OPE { get; set; }
        public string NOM_OPE { get; set; }
        public string RESIDENCIA { get; set; }
        public string CALLE { get; set; }
        public string NUM_EXT { get; set; }
        public string NUM_INT { get; set; }
        public string CP { get; set; }
        public string COLONIA { get; set; }
        public string LOCALIDAD { get; set; }
        public string MUNICIPIO { get; set; }
        public string ESTADO { get; set; }
        public string TIPO_FIGURA { get; set; }
        public string PARTE_TRANSP { get; set; }
    }
    /// <summary>
    /// ID_SEG and TIPO_SEG are integers, but VENCIMIENTO is text, so any date it holds keeps
    /// whatever format the filler used.
    /// </summary>
    class clsSeguros
    {
        public int ID_SEG { get; set; }
        public int TIPO_SEG { get; set; }
        public string ASEGURADORA { get; set; }
        public string POLIZA { get; set; }
        public string VENCIMIENTO { get; set; }
    }
    /// <summary>
    /// The XML_* members are plain strings, so whatever structure they carry stays as unparsed text
    /// until a caller reads it. The amounts use decimal and the status fields use byte.
    /// </summary>
    class clsTraslados
    {
        public string TIPO_DOC { get; set; }
        public string FOLIO { get; set; }
        public string VEHICULO { get; set; }
        public int COD_OPE { get; set; }
        public string XML_ORIGEN { get; set; }
        public string XML_DESTINO { get; set; }
        public decimal DIST_KM { get; set; }
        public string FECH_SAL { get; set; }
        public string FECH_LLEG { get; set; }
        /// <summary>
        /// As a byte, this holds only 0 to 255, and an int value must be cast explicitly before it
        /// is assigned.
        /// </summary>
        public byte STS_CFDI { get; set; }
        public decimal PESOBRUTO { get; set; }
        public string CVE_PESO { get; set; }
        public decimal TOTAL_MERC { get; set; }
        public string XML_SEGUROS { get; set; }
        public string XML_FIGURA { get; set; }
        public string XML_MERC { get; set; }
        public string XML_COFEPRIS { get; set; }
        public string XML_ISTMO { get; set; }
        public decimal CAR_MAX { get; set; }
        public string email { get; set; }
        public byte origenDatos { get; set; }
    }
    class clsOrigen
    {
        public string CODIGO { get; set; }
        public string CATALOGO { get; set; }
        public string IdOrigen { get; set; }
        public string FechaHoraSalida { get; set; }
        public string NombreRemitente { get; set; }
        public string RFCRemitente { get; set; }
        public string Mail { get; set; }
        /// <summary>
        /// Stays null until assigned, so reading Domicilio.Calle on a fresh object throws
        /// NullReferenceException.
        /// </summary>
        public clsDomicilio Domicilio { get; set; }
    }
    class clsDestino
    {
        public string CODIGO { get; set; }
        public string CATALOGO { get; set; }
        public string IdDestino { get; set; }
        public string FechaHoraProgllegada { get; set; }
        public string NombreDestinatario { get; set; }
        public string RFCDestinatario { get; set; }
        public string Mail { get; set; }
        public clsDomicilio Domicilio { get; set; }
    }
    /// <summary>
    /// Colonia, Localidad, Municipio and Estado each have a Desc* partner, while Calle, the
    /// numbers, País, CodigoPostal and Coord do not.
    /// </summary>
    class clsDomicilio
    {
        public string Calle { get; set; }
        public string NumeroExterior { get; set; }
        public string NumeroInterior { get; set; }
        public string Colonia { get; set; }
        public string DescColonia { get; set; }
        public string Localidad { get; set; }
        public string DescLocalidad { get; set; }
        public string Municipio { get; set; }
        public string DescMunicipio { get; set; }
        public string Estado { get; set; }
        public string DescEstado { get; set; }
        public string País { get; set; }
        public string CodigoPostal { get; set; }
        public string Coord { get; set; }
    }
    /// <summary>
    /// Everything is text except the int Ren, so Cantidad and PesoEnKg must be parsed before any
    /// arithmetic.
    /// </summary>
    class clsMercancia
    {
        public string BienesTransp { get; set; }
        public string Descripcion { get; set; }
        public string Cantidad { get; set; }
        public string ClaveUnidad { get; set; }
        public string Unidad { get; set; }
        public string PesoEnKg { get; set; }
        public string Pedimento { get; set; }
        public string RFCImportador { get; set; }
        public int Ren { get; set; }
    }
    class clsVehiculo
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Placas { get; set; }
        public string NoEcono { get; set; }
        public string Modelo { get; set; }
        public string Responsable { get; set; }
        public string Carga { get; set; }
        public string Aseguradora { get; set; }
        public string Poliza { get; set; }
        public string Permiso { get; set; }
        public string Permiso2 { get; set; }
        public string Sat { get; set; }
    }
    class clsEnvio
    {
        public string TipoModulo { get; set; }
        public string SerialActivacion { get; set; }
        public string Serie { get; set; }
        public string IdTraslado { get; set; }
    }
    class clsRespuesta
    {
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public string IdEstatus { get; set; }
        public string DescripcionEstatus { get; set; }
    }
    class clsCOFEPRIS
    {
        /// <summary>
        /// Defaults to false until a caller sets it.
        /// </summary>
        public bool cargado { get; set; }
        public string COD1_ART { get; set; }
        public string COD1_ART_DESC { get; set; }
        public string SECTOR { get; set; }
        public string ING_ACTIVO { get; set; }
        public string NOM_QUIM { get; set; }
        public string SUST_ACT { get; set; }
        public string NOMBRE { get; set; }
        public string FABRICANTE { get; set; }
        public string FORMA { get; set; }
        public string COND { get; set; }
        public string NUM_CAS { get; set; }
        public string IMPORTADOR { get; set; }
        public string REG_COFEPRIS { get; set; }
        public string FABRICANTE_PF { get; set; }
        public string FORMULADOR { get; set; }
        public string MAQUILADOR { get; set; }
        public string USO_AUT { get; set; }
    }
    /// <summary>
    /// Public, unlike most classes here, so it can appear in public signatures such as the lists in
    /// DatosInicio.
    /// </summary>
    public class Datos
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
    }
    /// <summary>
    /// All three lists start null, so a caller has to create each list before adding to it.
    /// </summary>
    public class DatosInicio
    {
        public List<Datos> sectores { get; set; }
        public List<Datos> formas { get; set; }
        public List<Datos> condiciones { get; set; }
    }
    /// <summary>
    /// Caducidad is a string, so nothing here checks that it is a valid date.
    /// </summary>
    public class ArticulosAbuscar
    {
        public string Art { set; get; }
        public string Codigo { set; get; }
        public string Lote { set; get; }
        public string Caducidad { set; get; }
    }
}
