/*
 * Builds CFDI 3.3 request objects for CFDiBuilderV3, mainly the advance-application document
 * produced by GeneraAnticipo_PACIFIC. That method first checks whether the folio is itself an
 * advance. It then sets folio, pre-receipt flag, receipt type, series, payment form and payment
 * method through the small Definir/Asignar helpers, and fills amounts, expedition place, emitter,
 * receptor, one concept and one VAT transfer from Repository queries. Each folio is put into its
 * SQL text by string concatenation after doubling its single quotes. SerializarRequest turns any
 * request object into an XmlDocument, and GeneraTrasladosPrueba_PACIFIC fills a request with fixed
 * sample values.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    /// <summary>
    /// Modificaciones para CFDi versión 3.3
    /// </summary>
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Serializa la solicitud del CFDi en un documento XML
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private XmlDocument SerializarRequest(object request)
        {
            XmlDocument result = new XmlDocument();
            // The serializer is built from the runtime type of the request, so any request
            // class can be passed in. Any exception is passed on to the caller.
            XmlSerializer serializer = new XmlSerializer(request.GetType());
            // The XML is written into an in-memory string first and parsed afterwards. XmlWriter
            // buffers its output, so Flush and Close must run before sb.ToString(); reading
            // earlier could give an incomplete document that LoadXml would reject.
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            serializer.Serialize(writer, request);
            writer.Flush();
            writer.Close();
            result.LoadXml(sb.ToString());

            return result;
        }

        /// <summary>
        /// Genera el objeto de solicitud CFDi 3.3
        /// </summary>
        /// <returns></returns>
        public CFDiRequestV3 GeneraTrasladosPrueba_PACIFIC()
        {
            // Every emitter and address field below is set to an empty string. The sample transfer
            // data further down uses fixed literal values only, so the method reads no input and
            // has no side effects.
            var cfdiRequestV3 = new CFDiRequestV3();
            #region Emisor

            //Datos del Emisor
            Emisor emisor = new Emisor();
            emisor.RazonSocial = "";
            emisor.RFC = "";
            emisor.Sucursal = "";                
            emisor.ClaveSucursal = "";

            //Domicilio Fiscal
            DomicilioFiscal domicilioEmisor = new DomicilioFiscal();
            domicilioEmisor.Calle = "";
            domicilioEmisor.CodigoPostal = "";
            domicilioEmisor.Colonia = "";
            domicilioEmisor.Localidad = "";
            domicilioEmisor.Ciudad = "";
            domicilioEmisor.Pais = "";
            domicilioEmisor.NumeroExterior = "";
            domicilioEmisor.NumeroInterior = "";
            domicilioEmisor.EntidadFederativa = "";

            emisor.DomicilioFiscal = domicilioEmisor;

            DomicilioFiscal domicilioLugExpide = new DomicilioFiscal();
            domicilioLugExpide.Calle = "";
            domicilioLugExpide.CodigoPostal = "";
            domicilioLugExpide.Colonia = "";
            domicilioLugExpide.Localidad = "";
            domicilioLugExpide.Ciudad = "";
            domicilioLugExpide.Pais = "";
            domicilioLugExpide.NumeroExterior = "";
            domicilioLugExpide.NumeroInterior = "";
            domicilioLugExpide.EntidadFederativa = "";
            emisor.LugarExpedicion = domicilioLugExpide;

            cfdiRequestV3.Emisor = emisor;
            #endregion

            #region CartaPorte 
            // The transfer complement's header fields are all strings, including the version and
            // the travelled distance, so no numeric check is made on them here.
            CartaPorteComplemento cartaporte7 = new CartaPorteComplemento();

            cartaporte7.TyPe = "CartaPorte";
            cartaporte7.Version = "2.0";
            cartaporte7.TranspInternac = "No";
            cartaporte7.TotalDistRec = "0.01";

            #region UbicacionTraslado (Origen y Destino)

            // Entries are added to this list in order, so the origin always comes before the
            // destination.
            List<UbicacionTraslado> ubicacionesTraslado = new List<UbicacionTraslado>();

            UbicacionTraslado ubicacionOrigen = new UbicacionTraslado();

            ubicacionOrigen.TipoEstacion = "01";
            ubicacionOrigen.TipoUbicacion = "Origen";
            ubicacionOrigen.RFCRemitenteDestinatario = "XAXX010101000";

            // Departure and arrival times are kept as plain strings in the yyyy-MM-ddTHH:mm:ss
            // shape, with no time zone offset.
            ubicacionOrigen.FechaHoraSalidaLlegada = "2021-11-03T06:15:23";
            ubicacionOrigen.NombreRemitenteDestinatario = "REMITENTE PRUEBA";
            ubicacionOrigen.NombreEstacion = "Kino Estacion";
            ubicacionOrigen.DistanciaRecorrida = "500";

            Domicilio direccionOrigen = new Domicilio();
            direccionOrigen.Calle = "100 CALLE EJEMPLO";
            direccionOrigen.Colonia = "0552";
            direccionOrigen.Estado = "SON";
            direccionOrigen.Localidad = "07";
            direccionOrigen.Municipio = "030";
            direccionOrigen.CodigoPostal = "";
            direccionOrigen.NumeroExterior = "123";
            direccionOrigen.NumeroInterior = "123";
            direccionOrigen.Pais = "MEX";
            ubicacionOrigen.Domicilio = direccionOrigen;

            ubicacionesTraslado.Add(ubicacionOrigen);

            UbicacionTraslado ubicacionDestino = new UbicacionTraslado();

            ubicacionDestino.TipoEstacion = "02";
            ubicacionDestino.TipoUbicacion = "Destino";
            ubicacionDestino.RFCRemitenteDestinatario = "XAXX010101000";
            ubicacionDestino.FechaHoraSalidaLlegada = "2021-11-03T06:15:23";

            ubicacionDestino.NombreRemitenteDestinatario = "Destinatario Prueba";
            ubicacionDestino.NombreEstacion = "Las Coloradas";
            // Only the destination carries a foreign tax registration number and fiscal residence;
            // the origin leaves both fields unset.
            ubicacionDestino.NumRegIdTrib = "000000000";
            ubicacionDestino.ResidenciaFiscal = "USA";

            ubicacionDestino.NombreEstacion = "Las Coloradas";
            ubicacionDestino.DistanciaRecorrida = "500";

            Domicilio direccionDestino = new Domicilio();
            direccionDestino.Calle = "100 CALLE EJEMPLO";
            direccionDestino.Colonia = "0552";
            direccionDestino.Estado = "SON";
            direccionDestino.Localidad = "07";
            direccionDestino.Municipio = "030";
            direccionDestino.CodigoPostal = "";
            direccionDestino.NumeroExterior = "123";
            direccionDestino.NumeroInterior = "123";
            direccionDestino.Pais = "MEX";
            ubicacionOrigen.Domicilio = direccionDestino;

            ubicacionesTraslado.Add(ubicacionDestino);

            cartaporte7.Ubicaciones = ubicacionesTraslado;

            #endregion

            #region Mercancias
            // Totals, weights and the weight unit code are stored as strings exactly as written,
            // with no conversion or cross-check against the goods below.
            List<Mercancias> mercancias = new List<Mercancias>();

            Mercancias mrcncs = new Mercancias();

            mrcncs.CargoPorTasacion = "2100.00";
            mrcncs.NumTotalMercancia = "1";
            mrcncs.PesoBrutoTotal = "1200";
            mrcncs.PesoNetoTotal = "1500";
            mrcncs.UnidadPeso = "X44";


            Mercancia mrcncs_MercanC = new Mercancia();
            mrcncs_MercanC.BienesTransp = "11101606";
            mrcncs_MercanC.ClaveSTCC = "012210";
            mrcncs_MercanC.Descripcion = "Transporte de Perros y Manzanas de Kino Coloradas";
            mrcncs_MercanC.Cantidad = "10";
            mrcncs_MercanC.ClaveUnidad = "CMT";
            mrcncs_MercanC.Dimensiones = "30/40/30 cm";
            mrcncs_MercanC.MaterialPeligroso = "Si";
            mrcncs_MercanC.CveMaterialPeligroso = "M0078";
            mrcncs_MercanC.Embalaje = "4A";
            mrcncs_MercanC.DescripcionEmbalaje = "Cajas de acero masiso";
            mrcncs_MercanC.PesoEnKg = "700";
            mrcncs_MercanC.ValorMercancia = "100000";
            mrcncs_MercanC.Moneda = "MXN";


            // The road-transport part groups the permit, one vehicle identification, the insurance
            // data and a list that holds a single trailer.
            Autotrasporte autotransporte = new Autotrasporte();
            autotransporte.PermSCT = "TPAF01";
            autotransporte.NumPermisoSCT = "4654465465454564";

            IdentificacionVehicular id_vehicular = new IdentificacionVehicular();
            id_vehicular.ConfigVehicular = "T3S3";
            id_vehicular.PlacaVM = "VK123L"; // Guia
            id_vehicular.AnioModeloVM = "2015";
            autotransporte.IdentificacionVehicular = id_vehicular;

            Seguros seguro = new Seguros();

            seguro.AseguraRespCivil = "PFG Seguros";
            seguro.PolizaRespCivil = "154647";
            seguro.AseguraMedAmbiente = "Olimpo";
            seguro.PolizaMedAmbiente = "987423";

            autotransporte.Seguros = seguro;


            List<Remolque> listRemolques = new List<Remolque>();

            Remolque remolque = new Remolque();
            remolque.SubTipoRem = "CTR018";
            remolque.Placa = "RM0934R";

            listRemolques.Add(remolque);

            autotransporte.Remolques = listRemolques;

            List<ComplementoCfdiBase> complementos = new List<ComplementoCfdiBase>();

            Complemento valories = new Complemento();

            #endregion
            #endregion                                               

            return cfdiRequestV3;
        }

        /// <summary>
        /// Define el número del folio
        /// </summary>
        /// <param name="cfdi"></param>
        /// <param name="tipoDocumento"></param>
        /// <param name="folio"></param>
        private void DefinirNumeroDelFolio(CFDiRequestV3 cfdi, string tipoDocumento, string folio, short manejarIgual)
        {
            // Hands off straight to AsignarNumeroDelFolio. The folio rule there depends only on
            // manejarIgual and the folio text.
            this.AsignarNumeroDelFolio(cfdi, folio, manejarIgual);
        }

        private void AsignarNumeroDelFolio(CFDiRequestV3 cfdi, string folio, short manejarIgual)
        {
            // When manejarIgual is 0, the folio is stored exactly as given. Any other value stores
            // whatever Utils.ObtieneParteNumericaEnFolio returns for it. The inner assignment in
            // the first branch writes the same value the outer one then writes.
            cfdi.Folio = (manejarIgual == 0) ? cfdi.Folio = folio : Utils.ObtieneParteNumericaEnFolio(folio);
        }

        /// <summary>
        /// Define si se trata de un pre-comprobante
        /// </summary>
        /// <param name="cfdi"></param>
        private void DefinirPrecomprobante(CFDiRequestV3 cfdi)
        {
            // Sets the pre-receipt flag to true unconditionally. GeneraAnticipo_PACIFIC calls this
            // before it sets the receipt type.
            cfdi.PreComprobante = true;
        }

        /// <summary>
        /// Define el tipo de pre-comprobante
        /// </summary>
        /// <param name="cfdi"></param>
        /// <param name="tipoDocumento"></param>
        private void DefinirTipoPrecomprobante(CFDiRequestV3 cfdi, string tipoDocumento)
        {
            // Maps a document code to a SAT letter and an internal TipoComprobante. Codes 1 and 7
            // both give Factura but with "I" and "A", and codes 2 and 8 give the same pair. Any
            // other value, null included, matches no case and leaves both fields unchanged.
            switch (tipoDocumento)
            {
                case "1":
                    AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.Factura);
                    break;
                case "2":
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaDevolucion);
                    break;
                case "3":
                    AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.PreFactura);
                    break;
                case "4":
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaDevolucionTuS);
                    break;
                case "5":
                    AsignarTipoPrecomprobante(cfdi, "N", TipoComprobante.PrecomprobanteInterno);
                    break;
                case "6":
                    AsignarTipoPrecomprobante(cfdi, "P", TipoComprobante.ComplementoPago);
                    break;
                case "7":
                    AsignarTipoPrecomprobante(cfdi, "A", TipoComprobante.Factura);
                    break;
                case "8":
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaDevolucion);
                    break;
                case "9":
                    AsignarTipoPrecomprobante(cfdi, "T", TipoComprobante.NotaTraslados);
                    break;
            }
        }

        private void AsignarTipoPrecomprobante(CFDiRequestV3 cfdi, string tipoSAT, TipoComprobante tipoPacific)
        {
            // The SAT letter and the internal enum are stored side by side, and every caller sets
            // them together through this method.
            cfdi.TipoDeComprobante = tipoSAT;
            cfdi.TipoDeComprobantePS = tipoPacific;
        }

        /// <summary>
        /// Define la serie de la factura
        /// </summary>
        /// <param name="cfdi"></param>
        /// <param name="folio"></param>
        /// <param name="serie"></param>
        private void DefinirSerie(CFDiRequestV3 cfdi, string folio, string serie)
        {
            // Folio must not be null, because .Length is read first. An empty folio takes the
            // given serie without a query. Otherwise the series comes from tblFacturasEnc.COD_CON
            // for that folio.
            if (folio.Length.Equals(0)) cfdi.Serie = serie;
            else
            {
                string consulta = "SELECT COD_CON FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folio.Replace("'", "''") + "'";
                var strSerieAnt = Repository.ExecuteScalar<string>(consulta);
                // Normalises the looked-up series. "FACT" becomes "unica", an empty string becomes
                // "unica" on the next line, and any other value such as "B" is kept as it is.
                cfdi.Serie = strSerieAnt == "FACT" ? "unica" : strSerieAnt;
                cfdi.Serie = cfdi.Serie == "" ? "unica" : cfdi.Serie;
            }
        }

        /// <summary>
        /// Asigna la forma de pago al Json
        /// </summary>
        /// <param name="cfdi"></param>
        /// <param name="formaPagoSAT"></param>
        /// <param name="formaPagoPacific"></param>
        private void AsignarFormaDePago(CFDiRequestV3 cfdi, string formaPagoSAT, FormaPago formaPagoPacific)
        {
            // Stores the SAT payment-form code and the internal FormaPago value as a pair on the
            // request.
            cfdi.FormaPago = formaPagoSAT;
            cfdi.FormaDePago = formaPagoPacific;
        }

        /// <summary>
        /// Asigna el método de pago al Json
        /// </summary>
        /// <param name="cfdi"></param>
        /// <param name="metodoPagoSAT"></param>
        /// <param name="metodoPagoPacific"></param>
        private void AsignarMetodoDePago(CFDiRequestV3 cfdi, c_MetodoPago metodoPagoSAT,
                                         string metodoPagoPacific)
        {
            // Here the SAT side is the c_MetodoPago enum and the internal side is a string, which
            // is the reverse of the payment-form pair.
            cfdi.MetodoPago = metodoPagoSAT;
            cfdi.MetodoDePago = metodoPagoPacific;
        }

        /// <summary>
        /// Revisa si es un folio de anticipo
        /// </summary>
        /// <param name="folio"></param>
        /// <returns></returns>
        private bool RevisarSiEsFolioAnticipo(string folio)
        {
            // Counts this folio's charge/credit headers whose concept has CFDI_PAGO = 2. A count
            // of 0 gives false and any positive count gives true.
            string consulta = "SELECT COUNT(*) FROM tblEncCargosAbonos AS CA " +
                "INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON " +
                "WHERE CA.FOL_DOC = '" + folio.Replace("'", "''") + "' AND CO.CFDI_PAGO = 2;"; //Con 2 se identifican los Anticipos
            bool isFolioAnticipo = Repository.ExecuteScalar<int>(consulta) > 0;
            return isFolioAnticipo;
        }

        /// <summary>
        /// Genera el objeto de anticipo para cfdi 3.3
        /// </summary>
        /// <param name="strFacturaFolio"></param>
        /// <param name="strTipoDocto"></param>
        /// <param name="strEmails"></param>
        /// <returns></returns>
        private CFDiRequestV3 GeneraAnticipo_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails)
        {
            var cfdiRequestV3 = new CFDiRequestV3();
            ParametrosGenerales parametros = Repository.GetEmpresaParametrosGenerales();
            Repository repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string sql = string.Empty;
            // This flag picks the branch used later by both the amounts query and the receptor
            // query.
            bool esFolioAnticipo = this.RevisarSiEsFolioAnticipo(strFacturaFolio);
            string folioSeguro = strFacturaFolio.Replace("'", "''");

            // The document code "7" is passed, but the folio is set only from the company's
            // FacturaElectronicaFolioNumero setting and strFacturaFolio.
            this.DefinirNumeroDelFolio(cfdiRequestV3, "7", strFacturaFolio,
                parametros.FacturaElectronicaFolioNumero);
            this.DefinirPrecomprobante(cfdiRequestV3);
            // The receipt type is set directly to EGRESO with NotaAnticipo, without going through
            // the code mapping in DefinirTipoPrecomprobante.
            this.AsignarTipoPrecomprobante(cfdiRequestV3, Constantes.EGRESO, TipoComprobante.NotaAnticipo);
            // An empty folio is passed on purpose, so DefinirSerie makes no query and the series
            // is always "unica".
            this.DefinirSerie(cfdiRequestV3, "", "unica");
            AsignarFormaDePago(cfdiRequestV3, Constantes.FormaPago30_AnticipoOtros, FormaPago.AplicaciondeAnticipo);
            AsignarMetodoDePago(cfdiRequestV3, c_MetodoPago.PUE, (Constantes.MetodoPagoPUE));

            //Relacionados
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> relacionados =
                new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados cfdiRelacionados = new ComprobanteCfdiRelacionados();

            // Each returned row must have FOLIO_INTERNO, TIMBRE_UUID and IMP_DOC columns. They
            // become the related-CFDI entries and the folio list used in the later queries.
            DataTable foliosAnticipos = this.ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, esFolioAnticipo);
            //Se recorren los documentos relacionados para generar el CFDI relacionado
            string foliosEnFacturasAplicadoAnticipos = string.Empty;
            foreach (DataRow rowDocumentoRelacionado in foliosAnticipos.Rows)
            {
                // Builds a quoted, comma-separated folio list for SQL IN clauses. For rows A1 and
                // B2 it gives "'A1','B2',", and the trailing comma is cut off after the loop.
                foliosEnFacturasAplicadoAnticipos = foliosEnFacturasAplicadoAnticipos + "'" +
                    rowDocumentoRelacionado["FOLIO_INTERNO"].ToString().Replace("'", "''") + "',";
                string strImpAplicado = rowDocumentoRelacionado["IMP_DOC"].ToString();
                ComprobanteCfdiRelacionadosCfdiRelacionado relacionado =
                    new ComprobanteCfdiRelacionadosCfdiRelacionado();
                relacionado.FolioInternoPS = rowDocumentoRelacionado["FOLIO_INTERNO"].ToString();
                relacionado.UUID = rowDocumentoRelacionado["TIMBRE_UUID"].ToString();
                // Convert.ToDecimal on a string uses the current culture, so an IMP_DOC text that
                // is not numeric throws a FormatException.
                relacionado.Importe = Convert.ToDecimal(strImpAplicado);
                relacionados.Add(relacionado);
            }
            //Condicionales para agregar como Relacionados los CFDIS que hayan sido aplicados a ANTICIPOS Electrónicos
            if (foliosEnFacturasAplicadoAnticipos.Length > 0)
                foliosEnFacturasAplicadoAnticipos = foliosEnFacturasAplicadoAnticipos.Substring(0,
                    foliosEnFacturasAplicadoAnticipos.Length - 1);
            // The related-CFDI block, with its advance relation type, is attached only when at
            // least one row came back. Otherwise CfdiRelacionados stays unset.
            if (relacionados.Count > 0)
            {
                cfdiRelacionados.CfdiRelacionado = relacionados.ToArray();
                cfdiRelacionados.TipoRelacion = Constantes.RelacionAnticipos;
                cfdiRequestV3.CfdiRelacionados = cfdiRelacionados;
            }

            // For a normal folio the amounts are summed over the related folios. For an advance
            // folio they are summed over that folio alone. IMP_DOC includes tax, so SubTotal is
            // IMP_DOC minus IVA_DOC.
            sql = "SELECT SUM(IMP_DOC) AS IMP_DOC, SUM(IVA_DOC) AS IVA_DOC, MAX(POR_IMP) AS POR_IMP FROM " +
                "tblEncCargosAbonos WHERE FOL_DOC ";
            sql += !esFolioAnticipo ? "IN (" + foliosEnFacturasAplicadoAnticipos + ");" :
                "= '" + folioSeguro + "';";
            DataTable tblMontos = this.Repository.FillRecordSet(sql);
            // Example: IMP_DOC 116.00 and IVA_DOC 16.00 give SubTotal 100.00 and TotalFacturar
            // 116.00. Math.Round uses banker's rounding, so 100.005 becomes 100.00. If no row
            // matches, SUM returns NULL and Convert.ToDecimal throws.
            cfdiRequestV3.SubTotal = Math.Round(Convert.ToDecimal(tblMontos.Rows[0]["IMP_DOC"]) -
                Convert.ToDecimal(tblMontos.Rows[0]["IVA_DOC"]), 2);
            cfdiRequestV3.TotalFacturar = Math.Round(Convert.ToDecimal(tblMontos.Rows[0]["IMP_DOC"]), 2);
            // Currency is always Mexican pesos, whatever the source documents hold.
            cfdiRequestV3.Moneda = "PESOS MEXICANOS";
            cfdiRequestV3.TipoMonedaAbrev = "MXN";
            // Reads the postal code and expedition description of company 1 only.
            sql = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON " +
                "tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable tblExpedicion = this.Repository.FillRecordSet(sql);
            // Uses "No Identificado" when there is no row or the first column (CP_EMP) equals an
            // empty string. A database NULL is not equal to String.Empty, so it passes this test
            // and becomes "" through ToString.
            cfdiRequestV3.LugarExpedicion = tblExpedicion.Rows.Count.Equals(0)
                || tblExpedicion.Rows[0][0].Equals(String.Empty) ? "No Identificado" :
                tblExpedicion.Rows[0]["CP_EMP"].ToString() ?? "";
            // Uses the same test as LugarExpedicion, so both fields fall back together; only the
            // column read differs.
            cfdiRequestV3.LugarDeExpedicion = tblExpedicion.Rows.Count.Equals(0)
                || tblExpedicion.Rows[0][0].Equals(String.Empty) ? "No Identificado" : tblExpedicion.Rows[0]["DES_EXPED"].ToString();

            //Emisor
            cfdiRequestV3.Emisor = CacheFacturacion.ObtenerEmisor(this.Repository.ConnectionString,
                this.Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc",
                "1");

            //Receptor
            sql = @"SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes
                            INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                            INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST
                            INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS
                            WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC ";
            // The branches here are the reverse of the amounts query. A normal folio finds the
            // client of that folio, while an advance folio looks through the related folio list.
            // The subquery is compared with =, so it has to yield a single client.
            sql += !esFolioAnticipo ? "= '" + folioSeguro + "' )" :
                " IN (" + foliosEnFacturasAplicadoAnticipos + ") )";
            DataTable tblReceptor = this.Repository.FillRecordSet(sql);
            ReceptorV3 receptor = new ReceptorV3();
            // Spaces, hyphens and underscores are removed, so "ABC-12 3_X" becomes "ABC123X".
            // Reading Rows[0] from an empty result throws IndexOutOfRangeException.
            receptor.RFC = tblReceptor.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            receptor.RazonSocial = tblReceptor.Rows[0]["NOM_CLI"].ToString();
            receptor.Email = strEmails;
            // The comparison with "MEX" is case-sensitive and exact. Any other country value sets
            // the foreign residence and the foreign tax id from RIF_CFDI.
            if (!tblReceptor.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                receptor.PaisResidencia = tblReceptor.Rows[0]["NOM_PAIS"].ToString();
                receptor.ClaveTributariaExterior = tblReceptor.Rows[0]["RIF_CFDI"].ToString();
            }
            receptor.UsoCFDi = "P01";

            DomicilioFiscal domicilioDelReceptor = new DomicilioFiscal();
            domicilioDelReceptor.Calle = tblReceptor.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code is stored as null instead of an empty string, which lets
            // serialisation leave the field out. NumeroInterior gets the same treatment below.
            domicilioDelReceptor.CodigoPostal = string.IsNullOrEmpty(tblReceptor.Rows[0]["COP_CLI"].ToString()) ? null : tblReceptor.Rows[0]["COP_CLI"].ToString();
            domicilioDelReceptor.Colonia = tblReceptor.Rows[0]["COL_CLI"].ToString();
            domicilioDelReceptor.Ciudad = tblReceptor.Rows[0]["DES_CID"].ToString();
            // When the municipality is empty, the locality falls back to the city description.
            domicilioDelReceptor.Localidad = string.IsNullOrEmpty(tblReceptor.Rows[0]["MUN_CID"].ToString()) ?
                tblReceptor.Rows[0]["DES_CID"].ToString() : tblReceptor.Rows[0]["MUN_CID"].ToString();
            domicilioDelReceptor.EntidadFederativa = tblReceptor.Rows[0]["DES_EST"].ToString();
            domicilioDelReceptor.Pais = tblReceptor.Rows[0]["DES_PAIS"].ToString();
            domicilioDelReceptor.NumeroExterior = tblReceptor.Rows[0]["NUM_EXT"].ToString();
            domicilioDelReceptor.NumeroInterior = string.IsNullOrEmpty(tblReceptor.Rows[0]["NUM_INT"].ToString()) ? null : tblReceptor.Rows[0]["NUM_INT"].ToString();
            receptor.Domicilio = domicilioDelReceptor;
            cfdiRequestV3.Receptor = receptor;

            //Conceptos
            ConceptoV33 conceptoAnticipo = new ConceptoV33();
            // The document has exactly one concept, with quantity 1. Its unit value and amount
            // both equal SubTotal, so the concept total matches the summed net amount.
            conceptoAnticipo.ClaveProdServ = "84111506";
            conceptoAnticipo.Cantidad = 1;
            conceptoAnticipo.ClaveDeUnidad = Constantes.ClaveUnidadDifACT;
            conceptoAnticipo.Unidad = Constantes.UnidadDifACT;
            conceptoAnticipo.Descripcion = "Aplicación de anticipo";
            conceptoAnticipo.ValorUnitario = cfdiRequestV3.SubTotal;
            conceptoAnticipo.Importe = cfdiRequestV3.SubTotal;

            List<ImpuestoConcepto> impuestosPorConcepto = new List<ImpuestoConcepto>();
            ImpuestoConcepto impuestoDelConcepto = new ImpuestoConcepto();
            // The tax base is the concept's unit value, which is the rounded SubTotal computed
            // earlier.
            impuestoDelConcepto.Base = conceptoAnticipo.ValorUnitario;
            impuestoDelConcepto.ClaveImpuesto = "002";
            impuestoDelConcepto.Tipo = TipoImpuestos.Traslado;
            impuestoDelConcepto.TipoFactor = "Tasa";
            // The percentage is rounded before the division, so POR_IMP 16.004 becomes 16.00 and
            // then 0.16. The rate comes from MAX(POR_IMP) across the summed documents.
            impuestoDelConcepto.Tasa = Math.Round(Convert.ToDecimal(tblMontos.Rows[0]["POR_IMP"]), 2) / (decimal)100;
            // The tax amount is the stored IVA_DOC sum, rounded. It is not recomputed from base
            // times rate, so the two can differ by rounding.
            impuestoDelConcepto.Importe = Math.Round(Convert.ToDecimal(tblMontos.Rows[0]["IVA_DOC"]), 2);
            impuestosPorConcepto.Add(impuestoDelConcepto);
            conceptoAnticipo.Impuestos = impuestosPorConcepto;
            cfdiRequestV3.Conceptos = new List<ConceptoV33>();
            cfdiRequestV3.Conceptos.Add(conceptoAnticipo);

            //Impuestos
            ComprobanteImpuestos impuestosDelComprobante = new ComprobanteImpuestos();
            List<ComprobanteImpuestosTraslado> listaImpuestosPorConcepto = new List<ComprobanteImpuestosTraslado>();
            ComprobanteImpuestosTraslado trasladarImpuestosPorConcepto = new ComprobanteImpuestosTraslado();
            // The receipt-level transfer copies the concept's factor type, rate and amount, so the
            // concept and receipt totals stay equal.
            trasladarImpuestosPorConcepto.Impuesto =
                ComprobanteImpuestosTrasladoImpuesto.IVA;
            trasladarImpuestosPorConcepto.TipoFactor =
                impuestoDelConcepto.TipoFactor;
            trasladarImpuestosPorConcepto.Tasa = impuestoDelConcepto.Tasa;
            trasladarImpuestosPorConcepto.Importe = impuestoDelConcepto.Importe;
            listaImpuestosPorConcepto.Add(trasladarImpuestosPorConcepto);
            impuestosDelComprobante.Traslados = listaImpuestosPorConcepto.ToArray();
            // The list has one entry, so the total equals that entry's amount. The Specified flag
            // is set so that XmlSerializer writes the total out.
            impuestosDelComprobante.TotalImpuestosTrasladados =
                listaImpuestosPorConcepto.Sum(P => Math.Round(P.Importe, 2));
            impuestosDelComprobante.TotalImpuestosTrasladadosSpecified = true;
            cfdiRequestV3.Impuestos = impuestosDelComprobante;

            // Sale notes and the invoice note are set to empty values rather than left null.
            cfdiRequestV3.NotaDeVentas = new List<string>();
            cfdiRequestV3.NotaFactura = string.Empty;

            return cfdiRequestV3;
        }
    }
}
