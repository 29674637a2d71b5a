/*
 * Builds the advance-payment (anticipo) invoice request for CFDiRequestV4 from database tables,
 * and queries or cancels stamped receipts through the LansaNix CFDi engine. GeneraAnticipo_PACIFIC
 * checks whether the folio is itself an advance document, gathers the related folios, sums their
 * amounts and fills header, issuer, receiver, a single concept and the IVA transfer, using small
 * Asignar/Definir helpers that each set one pair of request fields. ConsultarEstatusComprobante
 * either asks the engine for a receipt's status or, when the UUID carries a numeric prefix, loads
 * a fixed sample response; both paths feed the instance fields strRespuestaXML and
 * strErrorMessage. CancelaFacturaConAceptacion cancels through the engine, then calls the status
 * query and updates tables according to the returned code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;


using LorroRo.Models;

using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;


namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        #region EnviarCFDiVersion4(Tablas) - CFDiBuilderV4
        #region [SerializarRequest]
        /// <summary>
        /// Serializes the request with XmlSerializer for its runtime type and loads the result into
        /// an XmlDocument. Any failure is passed on to the caller.
        /// </summary>
        private XmlDocument SerializarRequest(object request)
        {
            XmlDocument doc = new XmlDocument();
            XmlSerializer xml = new XmlSerializer(request.GetType());
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            xml.Serialize(writer, request);
            // Flush pushes any buffered output into sb before its text is read; otherwise LoadXml
            // could receive a truncated document.
            writer.Flush();
            writer.Close();
            doc.LoadXml(sb.ToString());

            return doc;
        }
        #endregion

        #region [EscaparValorSql]
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. A'B
        /// becomes A''B; null is returned as null, which string concatenation then turns into an
        /// empty literal.
        /// </summary>
        private static string EscaparValorSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        #endregion

        #region [DefinirNumeroDelFolio]
        private void DefinirNumeroDelFolio(CFDiRequestV4 cfdi, string tipoDocumento, string folio, short manejarIgual)
        {
            // Forwards to AsignarNumeroDelFolio; the document type plays no part in the result.
            AsignarNumeroDelFolio(cfdi, folio, manejarIgual);
        }

        private void AsignarNumeroDelFolio(CFDiRequestV4 cfdi, string folio, short manejarIgual)
        {
            // A manejarIgual of 0 keeps the folio exactly as stored; any other value stores only
            // what Utils.ObtieneParteNumericaEnFolio returns for it.
            cfdi.Folio = manejarIgual == 0 ? folio : Utils.ObtieneParteNumericaEnFolio(folio);
        }
        #endregion

        #region [DefinirPrecomprobante]
        private void DefinirPrecomprobante(CFDiRequestV4 cfdi)
        {
            cfdi.PreComprobante = true;
        }
        #endregion

        #region [DefinirTipoPrecomprobante]
        private void DefinirTipoPrecomprobante(CFDiRequestV4 cfdi, string tipoDocumento)
        {
            // Maps the document type code to the SAT receipt letter plus the internal
            // TipoComprobante; e.g. "2" gives "E" with FacturaNotaDeCredito. A code outside "1" to
            // "9" leaves both fields unchanged.
            switch (tipoDocumento)
            {
                case "1":   //Factura
                    AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.Factura);
                    break;
                case "2":   //NotaCredito
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.FacturaNotaDeCredito);
                    break;
                case "3":   //Factura Global
                    AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.FacturaFacturaGlobal);
                    break;
                case "4":   //NotaCreditoGlobal
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.FacturaGlobalNotaDeCredito);
                    break;
                case "5":   //NotaCargo
                    AsignarTipoPrecomprobante(cfdi, "N", TipoComprobante.FacturaNotaDeCargo);
                    break;
                case "6":   //NotaCargoGlobal
                    AsignarTipoPrecomprobante(cfdi, "P", TipoComprobante.FacturaGlobalNotaDeCargo);
                    break;
                case "7":   //Anticipo Factura
                    AsignarTipoPrecomprobante(cfdi, "A", TipoComprobante.Factura);
                    break;
                case "8":   //Anticipo NotaCredito
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.FacturaNotaDeCredito);
                    break;
                case "9":   //Traslado
                    AsignarTipoPrecomprobante(cfdi, "T", TipoComprobante.FacturaTraslado);
                    break;
            }
        }

        private void AsignarTipoPrecomprobante(CFDiRequestV4 cfdi, string tipoSAT, TipoComprobante tipoPacific)
        {
            cfdi.TipoDeComprobante = tipoSAT;
            cfdi.TipoDeComprobantePS = tipoPacific;
        }
        #endregion

        #region [DefinirSerie]
        /// <summary>
        /// With an empty folio the given serie is used as is; GeneraAnticipo_PACIFIC always passes
        /// "" so its anticipos get "unica".
        /// </summary>
        private void DefinirSerie(CFDiRequestV4 cfdi, string folio, string serie)
        {
            if (folio.Length.Equals(0))
                cfdi.Serie = serie;
            else
            {
                // Otherwise the invoice header's concept code becomes the serie, except that
                // "FACT" and an empty code both map to "unica".
                var codigoConcepto = Repository.ExecuteScalar<string>("SELECT COD_CON FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparValorSql(folio) + "'");
                cfdi.Serie = (codigoConcepto == "FACT") ? "unica" : codigoConcepto;
                cfdi.Serie = (cfdi.Serie == "") ? "unica" : cfdi.Serie;
            }
        }
        #endregion

        #region [DefinirFormaDePago]
        private void AsignarFormaDePago(CFDiRequestV4 cfdi, string formaPagoSAT, FormaPago formaPagoPacific)
        {
            cfdi.FormaPago = formaPagoSAT;
            cfdi.FormaDePago = formaPagoPacific;
        }
        #endregion

        #region [DefinirMetodoDePago]
        private void AsignarMetodoDePago(CFDiRequestV4 cfdi, c_MetodoPago metodoPagoSAT, string metodoPagoPacific)
        {
            cfdi.MetodoPago = metodoPagoSAT;
            cfdi.MetodoDePago = metodoPagoPacific;
        }
        #endregion

        #region [RevisarSiEsFolioAnticipo]
        /// <summary>
        /// True when at least one charge/credit record with this folio is linked to a concept whose
        /// CFDI_PAGO is 2; that flag decides which folio set the amount and client queries use.
        /// </summary>
        private bool RevisarSiEsFolioAnticipo(string folio)
        {
            var esFolioAnticipo = Repository.ExecuteScalar<int>("SELECT COUNT(*) FROM tblEncCargosAbonos AS CA INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON WHERE CA.FOL_DOC = '" + EscaparValorSql(folio) + "' AND CO.CFDI_PAGO = 2;") > 0
                ? true : false;
            return esFolioAnticipo;
        }
        #endregion

        #region [GeneraAnticipo_PACIFIC - La Facturación de los anticipos]
        /// <summary>
        /// Returns an unstamped pre-receipt (PreComprobante true) and writes nothing to the
        /// database; strTipoDocto is not read here and strEmails only becomes the receiver's email.
        /// </summary>
        private CFDiRequestV4 GeneraAnticipo_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails)
        {
            CFDiRequestV4 beanFactura = new CFDiRequestV4();
            ParametrosGenerales beanParamGenerales = Repository.GetEmpresaParametrosGenerales();
            var repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string strQuery = string.Empty;
            bool esFolioAnticipo = RevisarSiEsFolioAnticipo(strFacturaFolio);
            // Open CFDiRequest
            DefinirNumeroDelFolio(beanFactura, "7", strFacturaFolio, beanParamGenerales.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(beanFactura);
            // The type is set directly to "E" with FacturaAnticipo instead of going through
            // DefinirTipoPrecomprobante, whose "7" case would give "A".
            AsignarTipoPrecomprobante(beanFactura, "E", TipoComprobante.FacturaAnticipo);
            DefinirSerie(beanFactura, "", "unica");
            // Payment form and method are fixed: advance/other form and PUE, regardless of the
            // source documents.
            AsignarFormaDePago(beanFactura, Constantes.FormaPago30_AnticipoOtros, FormaPago.Anticipo);
            AsignarMetodoDePago(beanFactura, c_MetodoPago.PUE, Constantes.MetodoPagoPUE);

            //Seccion para CFDiRelacionado (En caso de tener Relaciones).
            var listaCfdiRelacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            var relacionadoAnticipos = new ComprobanteCfdiRelacionados();
            // Encontrar los Folios relacionados - Sí no tiene Relaciones esta variable se queda vacia. 
            var dtTablaAnticipos = ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, esFolioAnticipo);
            string strUUIDelAnticipo = string.Empty;
            foreach (DataRow row in dtTablaAnticipos.Rows)
            {
                // Builds a quoted, comma-separated folio list for the IN clauses below; rows A1
                // and A2 give "'A1','A2'," and the trailing comma is trimmed after the loop.
                strUUIDelAnticipo += "'" + EscaparValorSql(row["FOLIO_INTERNO"].ToString()) + "',";

                var cfdiRelacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                cfdiRelacionado.FolioInternoPS = row["FOLIO_INTERNO"].ToString();
                cfdiRelacionado.UUID = row["TIMBRE_UUID"].ToString();
                //Importe
                var impDoc = row["IMP_DOC"].ToString();
                // The amount is read as text and converted with the current culture's number
                // format.
                cfdiRelacionado.Importe = Convert.ToDecimal(impDoc);

                listaCfdiRelacionados.Add(cfdiRelacionado);
            }
            if (strUUIDelAnticipo.Length > 0)
                strUUIDelAnticipo = strUUIDelAnticipo.Substring(0, (strUUIDelAnticipo.Length - 1));

            //Agregar los UUIDS donde se aplico el anticipo.
            if (listaCfdiRelacionados.Count > 0)
            {
                relacionadoAnticipos.CfdiRelacionado = listaCfdiRelacionados.ToArray();
                relacionadoAnticipos.TipoRelacion = Constantes.RelacionAnticipos;
                beanFactura.CfdiRelacionados = relacionadoAnticipos;
            }

            //Datos de suma de Importes Totales.
            strQuery = "SELECT SUM(IMP_DOC) AS IMP_DOC, SUM(IVA_DOC) AS IVA_DOC, MAX(POR_IMP) AS POR_IMP FROM tblEncCargosAbonos WHERE FOL_DOC ";
            // For an ordinary folio the totals are summed over the related folios collected above;
            // for an advance folio they come from that folio's own records.
            strQuery += esFolioAnticipo == false
                ? "IN (" + strUUIDelAnticipo + ");"
                : "= '" + EscaparValorSql(strFacturaFolio) + "';";
            var dtDatos = Repository.FillRecordSet(strQuery);

            // IMP_DOC is treated as tax-inclusive: IMP_DOC 116 and IVA_DOC 16 give SubTotal 100.00
            // and TotalFacturar 116.00.
            beanFactura.SubTotal = Math.Round(Convert.ToDecimal(dtDatos.Rows[0]["IMP_DOC"]) - Convert.ToDecimal(dtDatos.Rows[0]["IVA_DOC"]), 2);
            beanFactura.TotalFacturar = Math.Round(Convert.ToDecimal(dtDatos.Rows[0]["IMP_DOC"]), 2);

            beanFactura.Moneda = "PESOS MEXICANOS";
            beanFactura.TipoMonedaAbrev = "MXN";
            strQuery = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            var rsExpedicion = Repository.FillRecordSet(strQuery);
            // With no company/expedition row, or an empty first column (CP_EMP), both place fields
            // become "No Identificado"; otherwise the postal code and the expedition description
            // are used.
            beanFactura.LugarExpedicion = rsExpedicion.Rows.Count.Equals(0) 
                                            || rsExpedicion.Rows[0][0].Equals(string.Empty) ? "No Identificado" : rsExpedicion.Rows[0]["CP_EMP"].ToString() ?? "";
            beanFactura.LugarDeExpedicion = rsExpedicion.Rows.Count.Equals(0)
                                            || rsExpedicion.Rows[0][0].Equals(string.Empty) ? "No Identificado" : rsExpedicion.Rows[0]["DES_EXPED"].ToString();

            // The provider name passed to the cache follows the connection type the repository
            // creates, OleDb or otherwise Odbc, for company code "1".
            var emisorData = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection? "System.Data.OleDb" : "System.Data.Odbc", "1");
            beanFactura.Emisor = emisorData;

            strQuery = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes" +
                                        "\r\n                            INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID" +
                                        "\r\n                            INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST" +
                                        "\r\n                            INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS" +
                                        "\r\n                            WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC ";
            // The folio choice is the reverse of the totals query: an ordinary folio looks up its
            // own client, an advance folio looks up the client of the invoices in the collected
            // list.
            strQuery += esFolioAnticipo == false ? "= '" + EscaparValorSql(strFacturaFolio) + "' )"
                                                    : " IN (" + strUUIDelAnticipo + ") )";

            // At least one client row is required; every Rows[0] access below throws if the query
            // returns none.
            System.Data.DataTable dtCliente = Repository.FillRecordSet(strQuery);
            ReceptorV4 beanReceptor = new ReceptorV4();
            // Spaces, hyphens and underscores are stripped from the RFC before it is sent.
            beanReceptor.RFC = dtCliente.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            beanReceptor.RazonSocial = dtCliente.Rows[0]["NOM_CLI"].ToString();
            beanReceptor.Email = strEmails;

            // Any country code other than "MEX" marks the receiver as foreign and adds residence
            // country and foreign tax id.
            if (!dtCliente.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                beanReceptor.PaisResidencia = dtCliente.Rows[0]["NOM_PAIS"].ToString();
                beanReceptor.ClaveTributariaExterior = dtCliente.Rows[0]["RIF_CFDI"].ToString();
            }

            //Asignación del UsoCFDI
            beanReceptor.UsoCFDi = "P01";

            // <cfdi:Receptor>
            DomicilioFiscal beanReceptorDom = new DomicilioFiscal();
            beanReceptorDom.Calle = dtCliente.Rows[0]["CALL_NUM"].ToString();
            // Empty postal code and interior number are sent as null so they are left out rather
            // than sent blank; an empty municipality falls back to the city name.
            beanReceptorDom.CodigoPostal = string.IsNullOrEmpty(dtCliente.Rows[0]["COP_CLI"].ToString()) ? null : dtCliente.Rows[0]["COP_CLI"].ToString();
            beanReceptorDom.Colonia = dtCliente.Rows[0]["COL_CLI"].ToString();
            beanReceptorDom.Ciudad = dtCliente.Rows[0]["DES_CID"].ToString();
            beanReceptorDom.Localidad = string.IsNullOrEmpty(dtCliente.Rows[0]["MUN_CID"].ToString()) ? dtCliente.Rows[0]["DES_CID"].ToString() : dtCliente.Rows[0]["MUN_CID"].ToString();
            beanReceptorDom.EntidadFederativa = dtCliente.Rows[0]["DES_EST"].ToString();
            beanReceptorDom.Pais = dtCliente.Rows[0]["DES_PAIS"].ToString();
            beanReceptorDom.NumeroExterior = dtCliente.Rows[0]["NUM_EXT"].ToString();
            beanReceptorDom.NumeroInterior = string.IsNullOrEmpty(dtCliente.Rows[0]["NUM_INT"].ToString()) ? null : dtCliente.Rows[0]["NUM_INT"].ToString();

            beanReceptor.Domicilio = beanReceptorDom;
            beanFactura.Receptor = beanReceptor;

            // <cfdi:Conceptos>
            ConceptoV4 beanConceptos = new ConceptoV4();
            // The anticipo always has exactly one concept with quantity 1, priced at the SubTotal,
            // so unit value and amount match.
            beanConceptos.ClaveProdServ = "84111506";
            beanConceptos.Cantidad = 1;
            beanConceptos.ClaveDeUnidad = "ACT";
            beanConceptos.Unidad = "ACT";
            beanConceptos.Descripcion = "Aplicación de anticipo";
            beanConceptos.ValorUnitario = beanFactura.SubTotal;
            beanConceptos.Importe = beanFactura.SubTotal;

            // <cfdi:Impuestos>
            // <cfdi:Traslados>
            var listTraslados = new List<ImpuestoConcepto>();
            var traslados = new ImpuestoConcepto();
            traslados.Base = beanConceptos.ValorUnitario;
            traslados.ClaveImpuesto = "002";
            traslados.Tipo = TipoImpuestos.Traslado;
            traslados.TipoFactor = "Tasa";
            // POR_IMP is a percentage rounded to two places before dividing: 16 gives a rate of
            // 0.16.
            traslados.Tasa = Math.Round(Convert.ToDecimal(dtDatos.Rows[0]["POR_IMP"]), 2) / 100;
            // The tax amount is the summed IVA_DOC, not recomputed from base and rate.
            traslados.Importe = Math.Round(Convert.ToDecimal(dtDatos.Rows[0]["IVA_DOC"]), 2);

            listTraslados.Add(traslados);

            beanConceptos.Impuestos = listTraslados;
            beanFactura.Conceptos = new List<ConceptoV4>();
            beanFactura.Conceptos.Add(beanConceptos);

            //AGREGAR TABLA concepto.
            ComprobanteImpuestos comprobanteImp = new ComprobanteImpuestos();
            List<ComprobanteImpuestosTraslado> listaTraslados = new List<ComprobanteImpuestosTraslado>();
            ComprobanteImpuestosTraslado trasladosIva = new ComprobanteImpuestosTraslado();
            trasladosIva.Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;
            trasladosIva.TipoFactor = traslados.TipoFactor;
            trasladosIva.Tasa = traslados.Tasa;
            trasladosIva.Importe = traslados.Importe;

            listaTraslados.Add(trasladosIva);

            comprobanteImp.Traslados = listaTraslados.ToArray();
            //TotalImpuestosTrasladados
            comprobanteImp.TotalImpuestosTrasladados = listaTraslados.Sum(P => decimal.Round(P.Importe, 2));
            comprobanteImp.TotalImpuestosTrasladadosSpecified = true;

            beanFactura.Impuestos = comprobanteImp;

            // Empty sale-note list and note text keep those request fields non-null.
            beanFactura.NotaDeVentas = new List<String>();

            beanFactura.NotaFactura = String.Empty;

            return beanFactura;
        }
        #endregion
        #endregion

        #region CanceladorCFDi - Cancelar el comprobante - CFDiBuilderV4

        /// <summary>
        /// A UUID such as "2:ABC" splits into prefix "2" and UUID "ABC"; a numeric prefix selects a
        /// fixed sample response, while no colon or a non-numeric prefix queries the engine with
        /// stored credentials. Returns the code before the first colon of the processed reply and
        /// puts the next segment in mensaje.
        /// </summary>
        public int ConsultarEstatusComprobante(string strTimbreUUID, bool estatusDeCancelacion, out string mensaje)
        {
            XmlDocument xmlTimbre = new XmlDocument();
            CFDiBuilderResponse response = new CFDiBuilderResponse();
            int numberCode;
            mensaje = "";
            // TryParse sets codeConsult to 0 when the prefix is not numeric, so the real engine
            // path always passes code 0 to the response processor.
            int codeConsult = 0; //Siempre Dejarlo en 0, aunque no exista el UUID...
            string prefijo = "*";
            // Only the first two colon-separated parts are used; anything after a second colon is
            // dropped from the UUID.
            if (strTimbreUUID.Contains(":"))
            {
                prefijo = strTimbreUUID.Split(':')[0];
                strTimbreUUID = strTimbreUUID.Split(':')[1];
            }
            bool isNumeric = Int32.TryParse(prefijo, out codeConsult);
            strErrorMessage = "";
            if (!isNumeric)
            {
                Repository repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
                ParametrosGenerales parametrosGenerales = repo.GetEmpresaParametrosGenerales();
                string strUsuario = parametrosGenerales.FacturaElectronicaUsuario;
                string strContraseña = parametrosGenerales.FacturaElectronicaPassword;
                // Spaces, hyphens and underscores are removed from the issuer RFC; the certificate
                // and key are stored as base64 text.
                string strRFCEmisor = repo.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'").Replace(" ", "").Replace("-", "").Replace("_", "");
                byte[] strCertificado = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaCertificado);
                byte[] strLlave = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaLlave);
                string strLlavePassword = parametrosGenerales.FacturaElectronicaLlavePassword;

                var engine = new LansaNix.Framework.CFDi.Engine.CFDi();
                var result = engine.ConsultarEstatusComprobante(strUsuario, strContraseña, strRFCEmisor, strTimbreUUID, strCertificado, strLlave, strLlavePassword);

                var mensajeError = "";
                if (result is ErrorResponse)
                    strErrorMessage = ((ErrorResponse)result).Mensaje;
                else
                {
                    // Results carrying an error are collected; each successful result replaces
                    // xmlTimbre, so the last one is what gets processed.
                    foreach (var item in ((CFDiCancelacionResponse)result).Results)
                    {
                        if (!string.IsNullOrEmpty(item.MensajeError))
                            mensajeError += item.MensajeError + Environment.NewLine;
                        else
                            xmlTimbre.LoadXml(item.XmlRespuesta);
                    }
                }
                // Accumulated per-result errors override any earlier message, but xmlTimbre is
                // still processed below.
                if (mensajeError != string.Empty)
                    strErrorMessage = mensajeError;
            }
            else
            {
                // Codes 0 to 8 load fixed status documents; any other numeric prefix leaves
                // xmlTimbre empty, so an empty string reaches the processor.
                switch (codeConsult)
                {
                    case 0:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk>" +
                                "<codigo></codigo><codigoEstatus></codigoEstatus>" +
                                "<estado>Escenario No Considerado</estado>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 1:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk><codigo>0</codigo>" +
                                "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable sin aceptación</esCancelable>" +
                                "<estado>Vigente</estado>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 2:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk><codigo>0</codigo>" +
                                "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable sin aceptación</esCancelable>" +
                                "<estado>Cancelado</estado><estatusCancelacion>Cancelado sin aceptación</estatusCancelacion>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 3:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk><codigo>0</codigo>" +
                                "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable con aceptación</esCancelable>" +
                                "<estado>Vigente</estado><estatusCancelacion>En proceso</estatusCancelacion>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 4:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk><codigo>0</codigo>" +
                                "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable con aceptación</esCancelable>" +
                                "<estado>Cancelado</estado><estatusCancelacion>Cancelado con aceptación</estatusCancelacion>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 5:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk><codigo>0</codigo>" +
                                "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable con aceptación</esCancelable>" +
                                "<estado>Cancelado</estado><estatusCancelacion>Plazo vencido</estatusCancelacion>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 6:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk><codigo>1</codigo>" +
                                "<codigoEstatus>N - 602: Comprobante no encontrado. | MODO_PRUEBA</codigoEstatus>" +
                                "<estado>No Encontrado</estado>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 7:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk>" +
                                "<codigo></codigo><codigoEstatus></codigoEstatus>" +
                                "<estado>No Cancelable Doctos. Relacionados</estado>" +
                            "</servicioConsultaComprobante>");
                        break;
                    case 8:
                        xmlTimbre.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                            "<servicioConsultaComprobante>" +
                                "<consultaOk>true</consultaOk>" +
                                "<codigo></codigo><codigoEstatus>El Receptor rechazó la cancelación de CFDi</codigoEstatus>" +
                                "<estado>Vigente</estado>" +
                            "</servicioConsultaComprobante>");
                        break;
                }
            }
            // strRespuestaXML is an instance field, so callers can read the processed reply after
            // this method returns.
            strRespuestaXML = xmlTimbre.InnerXml;
            strRespuestaXML = procesarRespuestaConsultaEstatusComprobante(strRespuestaXML, estatusDeCancelacion, codeConsult);

            // The processed reply is expected in "code:message" form; mensaje receives only the
            // text up to the next colon.
            numberCode = Convert.ToInt32(strRespuestaXML.Split(':')[0]);
            mensaje = strRespuestaXML.Split(':')[1];

            return numberCode;
        }


        /// <summary>
        /// Loads the same stored credentials as the status query and returns the engine's result
        /// without inspecting it.
        /// </summary>
        public OperationResult ConsultaReactivacionUUID(string timbreUUID)
        {
            XmlDocument xmlTimbre = new XmlDocument();
            CFDiBuilderResponse response = new CFDiBuilderResponse();
            Repository repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            ParametrosGenerales parametrosGenerales = repo.GetEmpresaParametrosGenerales();
            string strUsuario = parametrosGenerales.FacturaElectronicaUsuario;
            string strContraseña = parametrosGenerales.FacturaElectronicaPassword;
            string strRFCEmisor = repo.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'").Replace(" ", "").Replace("-", "").Replace("_", "");
            byte[] strCertificado = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaCertificado);
            byte[] strLlave = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaLlave);
            string strLlavePassword = parametrosGenerales.FacturaElectronicaLlavePassword;

            var engine = new LansaNix.Framework.CFDi.Engine.CFDi();

            var result = engine.ConsultaReactivacionUUID(strUsuario, strContraseña, strRFCEmisor, timbreUUID, strCertificado, strLlave, strLlavePassword);

            return result;
        }
        #endregion
        #region [CancelaFacturaConAceptacion]
        /// <summary>
        /// Returns 0 when the document has no stored UUID (nothing is sent), 9999 when the engine
        /// call throws, and otherwise the status code from ConsultarEstatusComprobante, which is
        /// only called after a cancellation without errors.
        /// </summary>
        public int CancelaFacturaConAceptacion(string strFacturaFolio, string strTipoDocto, out string mensaje)
        {
            int drCodigoEstatusCancelacion = 0;
            mensaje = "";
            Repository repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            bool blnCancelada = false;
            ParametrosGenerales parametrosGenerales = repo.GetEmpresaParametrosGenerales();
            string strRFCEmisor = "";
            string strUsuario = "";
            string strContraseña = "";
            string strSerieYFolio = "";
            string resultado = "";
            string mensajeCancelar = "";

            strUsuario = parametrosGenerales.FacturaElectronicaUsuario;
            strContraseña = parametrosGenerales.FacturaElectronicaPassword;

            // The stored UUID is both the flag for whether the document was ever stamped and the
            // identifier passed to the engine and to the status query.
            strSerieYFolio = repo.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);
            strRFCEmisor = repo.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            strRFCEmisor = strRFCEmisor.Replace(" ", "").Replace("-", "").Replace("_", "");

            // A document with no UUID counts as cancelled, but the code stays 0, so none of the
            // table updates below run.
            if (string.IsNullOrEmpty(strSerieYFolio))
            {
                blnCancelada = true;
            }
            else
            {
                var engine = new LansaNix.Framework.CFDi.Engine.CFDi();
                byte[] certificado = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaLlave);
                string password = parametrosGenerales.FacturaElectronicaLlavePassword;
                byte[] key = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaCertificado);

                OperationResult result = null;
                // Any exception from the engine call is reported as a missing Internet connection
                // and returns 9999 before status or tables are touched.
                try
                {
                    result = engine.CancelarFactura(strUsuario, strContraseña, strRFCEmisor, strSerieYFolio, strFacturaFolio, password, certificado, key);
                }
                catch (Exception)
                {
                    mensajeCancelar = "9999 No hay conexión a Internet.";
                    strErrorMessage = mensajeCancelar;
                    mensaje = mensajeCancelar;
                    return 9999;
                }

                var mensajeError = string.Empty;
                if (result is ErrorResponse)
                    mensajeError = ((ErrorResponse)result).Mensaje;
                else
                {
                    foreach (var item in ((CFDiCancelacionResponse)result).Results)
                        if (!string.IsNullOrEmpty(item.MensajeError))
                            mensajeError += item.MensajeError + Environment.NewLine;
                }
                // Cancellation counts as successful only when the engine returned no error message
                // at all.
                if (mensajeError == string.Empty)
                    blnCancelada = true;
                else
                    mensajeCancelar = mensajeError;

                // Document type "01" gets the invoice-specific wording in the error dialog.
                resultado = "El documento no pudo ser Cancelado.";
                if (strTipoDocto == "01")
                    resultado = "La Factura no pudo ser Cancelada.";

                // On failure a modal message box is shown and the code stays 0; on success the
                // status is queried with no prefix, so the real engine is used.
                if (!blnCancelada)
                    MessageBox.Show("Error al Cancelar. " + resultado + "\r\n" + mensajeCancelar, "Sistema FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                {
                    drCodigoEstatusCancelacion = ConsultarEstatusComprobante(strSerieYFolio, false, out mensaje);
                }
            }

            // Code 3, which the existing comment marks as in process, sets ESTATUS_FE to 5 for
            // this internal folio.
            if (drCodigoEstatusCancelacion.Equals(3)) // En proceso.
            {
                string strActualizaTablaCFDI = "UPDATE tblFacturaElectronica SET ESTATUS_FE = 5 WHERE FOLIO_INTERNO = '" + EscaparValorSql(strFacturaFolio) + "'";
                _databaseHelper.ExecuteNonQuery(strActualizaTablaCFDI, PSDataSources.ConexionGlobal);
            }
            //Si es cancelado con o sin aceptación se borra la aplicación del anticipo.
            if ((drCodigoEstatusCancelacion.Equals(2) || drCodigoEstatusCancelacion.Equals(4)) && strTipoDocto.Equals("01"))
            {
                DesaplicarAnticipo_CFDiRelacionados(strFacturaFolio, strTipoDocto);
            }

            // The caller gets the raw status code; mensaje holds the status text or the
            // cancellation error.
            return drCodigoEstatusCancelacion;
        }
        #endregion

    }
}
