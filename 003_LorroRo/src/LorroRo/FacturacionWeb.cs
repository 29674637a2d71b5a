/*
 * Mirrors stamped invoices from a remote invoicing service into the local point-of-sale database
 * and pushes local changes back to that service. The constructor loads the service user and
 * password from appSettings, and loads the issuer RFC and the principal branch code from the
 * database; nearly every service call then sends these values along.
 * FW_WindowsService_TriggerDownload lists invoiced tickets, fetches each CFDI XML, and writes it
 * into the local invoice tables through FW_GuardarXmlCFDi_en_PDVtblFacturacion; only after that
 * does it ask the service to delete the ticket. FW_ProcesarBitacoraFacturaWeb replays pending rows
 * of a local operation log, one operation type after another, and deletes each row once its remote
 * call succeeds. SQL is built as text: EscaparSQL quotes string values, and NumeroSQL normalizes
 * numbers that go in unquoted. Both entry points append their progress to a per-day log file.
 */
using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Xml;
using System.Linq;
using System.Configuration;
using System.Threading;
using System.Globalization;

namespace LorroRo
{
    class FacturacionWeb
    {
        /// <summary>
        /// Written to the log with code 9999 whenever the call that lists invoiced tickets throws,
        /// whatever the actual exception was.
        /// </summary>
        const string str_SIN_INTERNET = "No hay conexión a Internet.";

        #region "Variables Globales"

        /// <summary>
        /// Both connection strings go to every Repository this class creates. They must be assigned
        /// before the RFC and branch lookups run in the constructor.
        /// </summary>
        string _connectionStringDSN;
        string _connectionStringAsistencia;
        BasicHttpBinding _binding;
        EndpointAddress _address;
        /// <summary>
        /// Created once in the constructor and shared by every service call in this class.
        /// </summary>
        PSServicioCFDiClient _client;

        /// <summary>
        /// _userName, _password, _rfc and _codigoSucursal are the credential set placed at the
        /// front of the service calls. They are filled only in the constructor and never
        /// reassigned.
        /// </summary>
        string _userName = string.Empty;
        string _password = string.Empty;
        string _rfc = string.Empty;
        string _codigoSucursal = string.Empty;
        /// <summary>
        /// Log directory. Each of the two service-routine entry points creates it if it is missing.
        /// </summary>
        string strPath = @"C:\temp\PSFTWService";
        /// <summary>
        /// Reassigned at the start of each entry point to that day's file. A run that crosses
        /// midnight keeps writing to the file of the day it started.
        /// </summary>
        string fileNameLog = string.Empty;
        #endregion

        /// <summary>
        /// The appSettings keys userFW and passFW must exist: a missing key returns null, and the
        /// ToString call then throws. The RFC and branch are read from the database here, so
        /// construction fails if the database cannot be reached.
        /// </summary>
        public FacturacionWeb(string connectionStringDSN, string connectionStringAsistencia)
        {
            _connectionStringDSN = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;

            _userName = System.Configuration.ConfigurationSettings.AppSettings["userFW"].ToString();
            _password = System.Configuration.ConfigurationSettings.AppSettings["passFW"].ToString();
            _rfc = _obtenerRFCEmisor();
            _codigoSucursal = _obtenerCodigoSucursal();

            _client = new PSServicioCFDiClient();
        }

        /// <summary>
        /// Reads the RFC of company '1' and removes spaces, hyphens and underscores. For example,
        /// "AB C-12_3" becomes "ABC123" before it is sent to the service.
        /// </summary>
        private string _obtenerRFCEmisor()
        {
            Repository fuente = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            string sqlStr = "SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'";
            string rfc = fuente.ExecuteScalar<string>(sqlStr);

            return rfc.Replace(" ", "").Replace("-", "").Replace("_", "");
        }

        /// <summary>
        /// Takes the branch whose ES_PRINCIPAL is nonzero. That code scopes most ticket calls made
        /// by this class.
        /// </summary>
        private string _obtenerCodigoSucursal()
        {
            Repository fuente = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            string sqlStr = "SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL <> 0;";
            string codsucu = fuente.ExecuteScalar<string>(sqlStr);

            return codsucu;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal: O'Neil becomes O''Neil.
        /// Null stays null, and C# concatenates null as an empty string, so the literal becomes ''.
        /// </summary>
        private static string EscaparSQL(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Parses with the invariant culture, allowing only surrounding spaces, a sign and a
        /// decimal point, then writes the number back as invariant text, so values spliced unquoted
        /// into SQL are plain decimals. For example, " +0.160000" becomes "0.160000" and "002"
        /// becomes "2"; decimal keeps trailing zeros. Text with a thousands comma or letters throws
        /// FormatException.
        /// </summary>
        private static string NumeroSQL(string valor)
        {
            const NumberStyles estilo = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            return decimal.Parse(valor, estilo, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public string FW_EliminarTicket(string folioTicket)
        {
            // Returns the raw JSON reply. FW_WindowsService_TriggerDownload reads its Respuesta
            // member through JSONParser.
            string respuestaJSON = _client.FW_EliminarTicket(_userName, _password, _rfc, _codigoSucursal, folioTicket);
            return respuestaJSON;
        }

        public string FW_EliminarTicketArreglo(string[] foliosTickets)
        {
            string respuestaJSON = _client.FW_EliminarTicketArreglo(_userName, _password, _rfc, _codigoSucursal, foliosTickets);
            return respuestaJSON;
        }

        public string FW_LimpiarTickets()
        {
            // Sends only the credential set and no folios. The service operation decides which
            // tickets it removes.
            string respuestaJSON = _client.FW_EliminarTickets(_userName, _password, _rfc, _codigoSucursal);
            return respuestaJSON;
        }

        public string FW_MarcarTicket(string folioTicket, int estatus)
        {
            return _client.FW_MarcarTicket(_userName, _password, _rfc, _codigoSucursal, folioTicket, estatus);
        }

        public string FW_MarcarTicketsArreglo(string[] foliosTickets, int estatus)
        {
            return _client.FW_MarcarTicketsArreglo(_userName, _password, _rfc, _codigoSucursal, foliosTickets, estatus);
        }

        public string FW_GuardarTicket(string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave)
        {
            return _client.FW_GuardarTicket(_userName, _password, _rfc, _codigoSucursal, folioTicket, comprobanteID, estatus, año, devoluciones, clave);
        }

        public string[] FW_ObtenerTicketsConEstatus()
        {
            return _client.FW_ObtenerTicketsConEstatus(_userName, _password, _rfc, _codigoSucursal);
        }

        public string[] FW_ObtenerTicketsConEstatusArreglo(string[] arregloTickets)
        {
            return _client.FW_ObtenerTicketsConEstatusArreglo(_userName, _password, _rfc, _codigoSucursal, arregloTickets);
        }

        /// <summary>
        /// Passes an empty branch code where FW_ObtenerTicketsConEstatus passes _codigoSucursal.
        /// </summary>
        public string[] FW_ObtenerTicketsConEstatus_SoloWinService()
        {
            return _client.FW_ObtenerTicketsConEstatus(_userName, _password, _rfc, "");
        }

        public string[] FW_ObtenerTicketsPorFacturar()
        {
            // The enum is cast for the service, so PorFacturar goes out as 1.
            return _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, (int)TicketsEstatus.PorFacturar);
        }

        public string[] FW_ObtenerTicketsFacturados()
        {
            return _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, (int)TicketsEstatus.Facturado);
        }

        public string[] FW_ObtenerTicketsPorEstatus(int estatus)
        {
            return _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, estatus);
        }

        public string[] FW_ObtenerTicketsFacturados_SoloWinService()
        {
            // Makes the same call with the same arguments as FW_ObtenerTicketsFacturados: status 3
            // and the principal branch. FW_WindowsService_TriggerDownload uses this one.
            return _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, (int)TicketsEstatus.Facturado);
        }

        public string FW_GuardarEmisor(string folioInternoActivacion)
        {
            // Each value below comes from its own scalar query with no WHERE clause: the
            // electronic-service user and password, then the certificate, key and key password
            // from the general parameters table. All of them are sent with folioInternoActivacion.
            Repository fuente = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            string psUsuario = string.Empty;
            string psPassword = string.Empty;
            psUsuario = fuente.ExecuteScalar<string>("SELECT PSE_USUARIO FROM tblServiciosElec;");
            psPassword = fuente.ExecuteScalar<string>("SELECT PSE_PASSWORD FROM tblServiciosElec;");
            string PEM_Certificado = fuente.ExecuteScalar<string>("SELECT FE_CERTIFICADO FROM tblparametrosgenerales;");
            string PEM_Key = fuente.ExecuteScalar<string>("SELECT FE_LLAVE       FROM tblparametrosgenerales;");
            string KEY_Password = fuente.ExecuteScalar<string>("SELECT FE_LLAVEPWD    FROM tblparametrosgenerales;");

            return _client.FW_GuardarEmisor(_userName, _password, _rfc, psUsuario, psPassword, PEM_Certificado, PEM_Key, KEY_Password, folioInternoActivacion);
        }

        /// <summary>
        /// Guardar el emisor en FTW 2.0
        /// </summary>
        public string FW_GuardarEmisorV2(string folioInternoActivacion, string concepto, string claveProducto)
        {
            // Makes the same five local reads as FW_GuardarEmisor. Only the service operation
            // differs, along with the extra concepto and claveProducto arguments.
            Repository fuente = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            string psUsuario = string.Empty;
            string psPassword = string.Empty;
            psUsuario = fuente.ExecuteScalar<string>("SELECT PSE_USUARIO FROM tblServiciosElec;");
            psPassword = fuente.ExecuteScalar<string>("SELECT PSE_PASSWORD FROM tblServiciosElec;");
            string PEM_Certificado = fuente.ExecuteScalar<string>("SELECT FE_CERTIFICADO FROM tblparametrosgenerales;");
            string PEM_Key = fuente.ExecuteScalar<string>("SELECT FE_LLAVE       FROM tblparametrosgenerales;");
            string KEY_Password = fuente.ExecuteScalar<string>("SELECT FE_LLAVEPWD    FROM tblparametrosgenerales;");

            return _client.FW_GuardarEmisorV2(_userName, _password, _rfc, psUsuario, psPassword, PEM_Certificado, PEM_Key, KEY_Password, folioInternoActivacion,concepto,claveProducto);
        }

        public string FW_ObtenerSiguienteFolio()
        {
            return _client.FW_ObtenerSiguienteFolio(_userName, _password, _rfc);
        }

        public string FW_AsignarZonaHoraria(string zonaHoraria)
        {
            return _client.FW_AsignarZonaHoraria(_userName, _password, _rfc, _codigoSucursal, zonaHoraria);
        }

        /// <summary>
        /// Stores one stamped CFDI as a local invoice. Steps run in this order: rows in
        /// tblFacturasRen, the header in tblFacturasEnc, the stamp data in tblFacturaElectronica,
        /// the ticket-to-invoice link, then the cash movement and ticket updates. Each table is
        /// first cleared for the invoice folio, so storing the same XML again replaces its rows
        /// instead of adding more. Each statement runs separately through the Repository.
        /// </summary>
        private bool FW_GuardarXmlCFDi_en_PDVtblFacturacion(string folioTicket, string xmlCFDiSAT)
        {
            // Sets es-MX on the current thread. Convert.ToDecimal, Convert.ToDateTime and
            // ToString("F04") below depend on it, and the setting stays on the thread after the
            // method returns.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            Repository fuente = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            string sqlStr = string.Empty;

            XmlDocument xmlCFDi = new XmlDocument();
            // A reply that is not well-formed XML throws XmlException here. The caller's loop
            // catches it and logs the folio.
            xmlCFDi.LoadXml(xmlCFDiSAT);

            // Asignar namespace
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlCFDi.NameTable);
            // Prefixes used by every XPath query below. The cfdi prefix is bound to the version 3
            // CFDI namespace, so a document in another namespace matches none of the cfdi: nodes.
            nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");


            string folioFactura = xmlCFDi.SelectSingleNode("//*").Attributes["Folio"].Value;

            // Sumar los Impuestos x Renglón para obtener el Impuesto Total de la Factura
            string strImpuestoTot = "0.0000";
            // Running sum of transferred-tax amounts across every concept. It ends up in
            // strImpuestoTot and is stored as the header's IVA_DOC.
            decimal decImpuestoTot = 0;

            ////Limpiar FACTURAS REN
            sqlStr = LimpiarTBLFacturasREN(folioFactura);
            // The lines are removed first, so a second download of the same folio does not
            // duplicate them.
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);

            // Consecutive line number stored as NUM_MOV, starting at 1 for the first concept.
            int folioRen = 1;
            // The concept count is compared with the ticket's line count further down. Line
            // details are copied from the ticket only when the two counts are equal.
            int cantPartidasFact = xmlCFDi.SelectNodes("//cfdi:Comprobante/cfdi:Conceptos/*", nsmgr).Count;

            sqlStr = "SELECT COUNT(*) AS CantidadPartidas FROM tblRenVentas WHERE REF_DOC = '" + EscaparSQL(folioTicket) + "'";
            int cantPartidasNV = fuente.ExecuteScalar<int>(sqlStr);

            //***Cargo en facturas ren***************************************
            foreach (XmlNode conceptFact in xmlCFDi.SelectNodes("//cfdi:Comprobante/cfdi:Conceptos/*", nsmgr))
            {
                //Cargar FACTURAS REN
                string strCodigoArticulo = conceptFact.Attributes["NoIdentificacion"].Value;
                // Each concept must carry NoIdentificacion, Cantidad, ValorUnitario, Unidad,
                // ClaveUnidad and ClaveProdServ. A missing attribute makes the indexer return
                // null, and reading Value then throws.
                string strCantidadArticulo = NumeroSQL(conceptFact.Attributes["Cantidad"].Value);
                string strPrecioVenta = NumeroSQL(conceptFact.Attributes["ValorUnitario"].Value);
                string strCodigoUnidadXX = conceptFact.Attributes["Unidad"].Value;
                // Strips a trailing parenthesized code from the unit text by reversing it. "Pieza
                // (PZA)" reversed is ")AZP( azeiP": ')' is at 0, '(' at 4 and the first space at
                // 5, so the test holds, and Substring(6) reversed back gives "Pieza". In "Caja (12
                // pz)" a space comes before '(' in the reversed text, so the test fails and the
                // text is kept whole.
                string strCodigoUnidad = ReverseString(strCodigoUnidadXX);
                int indexer1 = strCodigoUnidad.IndexOf(')');
                int indexer2 = strCodigoUnidad.IndexOf(' ');
                int indexer3 = strCodigoUnidad.IndexOf('(');
                if (indexer1 == 0 && indexer3 + 1 == indexer2)
                    strCodigoUnidad = strCodigoUnidad.Substring(indexer2 + 1);
                strCodigoUnidad = ReverseString(strCodigoUnidad);

                // Defaults used when the ticket has no matching line. The percentage discount and
                // the second-tax values are never taken from the XML.
                string strPorcentajeDescto = "0.0000";
                string strImpuesto_1_Art = "0.0000";
                string strImpuesto_2_Art = "0.0000";
                string strCod1_Impuesto = "0";
                string strCod2_Impuesto = "0";
                string strDesctoAdicional = "0.0000";
                string strImpuesto_Importe = "0.0000";

                // Clone detaches the concept node, so the XPath root becomes the clone itself. The
                // "//" path then finds only this concept's transferred taxes, not those of other
                // concepts or of the document-level totals.
                foreach (XmlNode impuestosRen in conceptFact.Clone().SelectNodes("//cfdi:Impuestos/cfdi:Traslados/*", nsmgr))
                {

                    // When a concept has several transfers, each pass overwrites these three
                    // values, so the row keeps the last one while decImpuestoTot adds them all. An
                    // Impuesto code of "002" is stored as 2 after NumeroSQL.
                    strImpuesto_1_Art = NumeroSQL(impuestosRen.Attributes["TasaOCuota"].Value);
                    strImpuesto_Importe = NumeroSQL(impuestosRen.Attributes["Importe"].Value);
                    strCod1_Impuesto = NumeroSQL(impuestosRen.Attributes["Impuesto"].Value);

                    // The amount is already invariant text with a point. es-MX also uses the point
                    // as its decimal separator, so the conversion reads the value as written.
                    decImpuestoTot += System.Convert.ToDecimal(strImpuesto_Importe);
                }

                // Reassigned after every concept. The value left after the last concept is the
                // document total: concepts taxed 16.00 and 8.00 give "24.0000".
                strImpuestoTot = decImpuestoTot.ToString("F04");


                sqlStr = "SELECT EQV_UND FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparSQL(strCodigoArticulo) + "' AND COD_UND = '" + EscaparSQL(strCodigoUnidad) + "'";
                // The equivalence comes back null or empty when the article has no row for this
                // unit. GeneraInsertSQLFacturasREN then writes 1.
                string equivalenciaUnidad = fuente.ExecuteScalar<string>(sqlStr);

                string strTipoCambio = "1";
                string strNumMov = "1";

                string strImpuestoIntegradoRen = "0.0000";

                string strDescuentoAdic = "0.0000";
                string strDescuentoGeneral = "0.0000";
                string strImpuestoRegistro = "0.0000";
                string strNumeroLote = "";
                // Placeholder expiry date kept when no ticket line is matched.
                string strFechaDeCaducidad = "18000101";

                string strCodigoUnidadCFDi = conceptFact.Attributes["ClaveUnidad"].Value;
                string strFolioNotaVenta = folioTicket;
                string strClaveArtParaCFDi = conceptFact.Attributes["ClaveProdServ"].Value;

                // The lookup matches on article code and quantity. If two ticket lines share both,
                // each invoice line takes the values of the first row returned.
                if (cantPartidasFact == cantPartidasNV)
                {
                    // strCantidadArticulo is unquoted here and already normalized by NumeroSQL, so
                    // the comparison is numeric.
                    sqlStr = "SELECT DECTO_ADI, IMP_SINDESC, POR_DES, NUM_LOT, FEC_CAD FROM tblRenVentas WHERE REF_DOC='" + EscaparSQL(folioTicket) + "' AND COD1_ART = '" + EscaparSQL(strCodigoArticulo) + "' AND CAN_ART = " + strCantidadArticulo;
                    DataTable renVentasTable = fuente.FillRecordSet(sqlStr);
                    if (renVentasTable.Rows.Count > 0)
                    {
                        strDescuentoAdic = renVentasTable.Rows[0]["DECTO_ADI"].ToString();
                        strImpuestoRegistro = renVentasTable.Rows[0]["IMP_SINDESC"].ToString();
                        strDescuentoGeneral = renVentasTable.Rows[0]["POR_DES"].ToString();
                        strNumeroLote = renVentasTable.Rows[0]["NUM_LOT"].ToString();
                        // FEC_CAD is rendered to text and parsed back under es-MX, then stored as
                        // yyyyMMdd. The column must hold a date whenever a line matches, because
                        // an empty string does not parse.
                        strFechaDeCaducidad = Convert.ToDateTime(renVentasTable.Rows[0]["FEC_CAD"].ToString()).ToString("yyyyMMdd");
                    }
                }

                // The arguments are positional, and several locals fill parameters with other
                // names. strDescuentoAdic goes to DECTO_ADI and strTipoCambio ("1") to COD_MON.
                // strImpuesto_Importe goes to both IMP1_REG and IMPTO_IMP, and strDesctoAdicional
                // to IMP2_REG. strNumMov ("1") goes to TIP_CAM, folioRen to NUM_MOV, and
                // strImpuestoRegistro to IMP_SINDESC.
                sqlStr = GeneraInsertSQLFacturasREN(folioFactura,
                   strCodigoArticulo,
                   strCantidadArticulo,
                   strPrecioVenta,
                   strCodigoUnidad,
                   strPorcentajeDescto,
                   strImpuesto_1_Art,
                   strImpuesto_2_Art,
                   equivalenciaUnidad,
                   strDescuentoAdic,
                   strTipoCambio,
                   strImpuesto_Importe,
                   strDesctoAdicional,
                   strCod1_Impuesto,
                   strCod2_Impuesto,
                   strImpuesto_Importe,
                   strNumMov,
                   folioRen.ToString(),
                   strImpuestoRegistro,
                   strDescuentoGeneral,
                   strPrecioVenta,
                   strNumeroLote,
                   strFechaDeCaducidad,
                   strCodigoUnidadCFDi,
                   strFolioNotaVenta,
                   strClaveArtParaCFDi,
                   strImpuestoIntegradoRen);

                fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);

                folioRen++;
            }

            // Fecha is read as yyyy-MM-ddTHH:mm:ss. Its first ten characters give the date, and
            // the eight characters starting at index 11 give the time further down.
            string strFechaFactura = xmlCFDi.SelectSingleNode("//*").Attributes["Fecha"].Value.Substring(0, 10);
            string rfcCliente = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Receptor", nsmgr).Attributes["Rfc"].Value;
            // Selects clients with this RFC and COD_STS 2, newest FEC_ING first.
            sqlStr = "SELECT COD_CLI FROM tblCatClientes WHERE RFC_CLI = '" + EscaparSQL(rfcCliente) + "' AND COD_STS = 2 ORDER BY FEC_ING DESC;";
            string strCodCliente = fuente.ExecuteScalar<string>(sqlStr);

            // When no client matches, the invoice is filed under the fixed code PUBLIC.
            if (string.IsNullOrEmpty(strCodCliente))
                strCodCliente = "PUBLIC";

            // SubTotal and Total go unquoted into the header insert, so they pass through
            // NumeroSQL first.
            string strSubtotal = NumeroSQL(xmlCFDi.SelectSingleNode("//*").Attributes["SubTotal"].Value);
            string strTotal = NumeroSQL(xmlCFDi.SelectSingleNode("//*").Attributes["Total"].Value);
            string strEstatus = "2";
            string strFolioGral = folioFactura;
            string strDesuento = "0.0000";
            string strCargoVenta = "0.0000";
            string strCodSucursal = _codigoSucursal;
            string strImptoImpTot = "0.0000";
            string strImptoIntegrado = "0.0000";
            string strImporteCred = "0.0000";
            string strCodigoEmpresa = "1";
            string strFechaVenc = strFechaFactura;
            string strCredito_FLAG = "0";
            sqlStr = "SELECT TOTAL_TIP AS TotalTip FROM tblGralVentas WHERE REF_DOC = '" + EscaparSQL(folioTicket) + "'";
            // A null tip total becomes "0.0000". The value is spliced unquoted into the header
            // insert.
            string strPropinaTotal = (fuente.ExecuteScalar<string>(sqlStr) ?? "0.0000").ToString();
            string strEnviado_FLAG = "0";
            // Characters 11 to 18 of Fecha, for example "14:22:10" out of the yyyy-MM-ddTHH:mm:ss
            // form.
            string strHoraFactura = xmlCFDi.SelectSingleNode("//*").Attributes["Fecha"].Value.Substring(11, 8);
            string strFolioDigital = "uuid";
            // The payment method comes from a separate service call, not from the XML. Any reply
            // longer than three characters, such as an error message, is stored as "ERR".
            string strSATMetodoPago = FW_Obtener_CFDi_MP(folioTicket);
            if (strSATMetodoPago.Length > 3) strSATMetodoPago = "ERR";
            // FormaPago is optional on the root; when it is absent, CTA_PAGO is stored empty.
            string strSATCuentaPago = xmlCFDi.SelectSingleNode("//*").Attributes["FormaPago"] != null ? xmlCFDi.SelectSingleNode("//*").Attributes["FormaPago"].Value : string.Empty;
            string strDependenciaDestino = "";
            string strDependenciaEntrega = "0";
            // The Receptor node and its UsoCFDI attribute must both be present, or this line
            // throws.
            string strSATUsoCFDi = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Receptor", nsmgr).Attributes["UsoCFDI"].Value;
            string strCONF_CFDI = "";


            ////////Limpiar FACTURAS ENC
            sqlStr = LimpiarTBLFacturasENC(folioFactura);
            // The header is cleared by folio before insertion, for the same reason as the lines.
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);
            ///////Cargar Facturas ENC
            sqlStr = GeneraInsertSQLFacturasENC(folioFactura,
                strFechaFactura,
                strCodCliente,
                strSubtotal,
                strImpuestoTot,
                strTotal,
                strEstatus,
                strFolioGral,
                strDesuento,
                strCargoVenta,
                strCodSucursal,
                strImptoImpTot,
                strImptoIntegrado,
                strImporteCred,
                strCodigoEmpresa,
                strFechaVenc,
                strCredito_FLAG,
                strPropinaTotal,
                strEnviado_FLAG,
                strHoraFactura,
                strFolioDigital,
                strSATMetodoPago,
                strSATCuentaPago,
                strDependenciaDestino,
                strDependenciaEntrega,
                strSATUsoCFDi,
                strCONF_CFDI);

            // In the header call, the tax sum strImpuestoTot fills the strIVA parameter and lands
            // in IVA_DOC. strImptoImpTot ("0.0000") fills the parameter named strImpuestoTot and
            // lands in IMPTO_IMPTOT.
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);

            ////Limpiar FACTURAS ELECTRONICAS
            sqlStr = LimpiarTBLFacturaElectronica(folioFactura);
            // The electronic-invoice row is keyed by FOLIO_INTERNO, which receives the same Folio
            // as the other tables.
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);
            ///Cargar Factura Electrónica
            string strFolioInterno = folioFactura;
            string strSerieFiscal = "única";
            string strFolioFiscal = folioFactura;
            string strNoAprobacion = "0";
            // The stamp node must exist under Complemento. Every stamp value below repeats this
            // XPath, so a document without it fails at this first lookup.
            string strSelloFE = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["SelloCFD"].Value;
            // The original string comes from a further service call, not from the XML, so each
            // stored invoice makes two extra remote calls.
            string strCadenaOriginal = FW_ObtenerCadenaOriginal(folioTicket);
            // The first four characters of FechaTimbrado (the year) are normalized by NumeroSQL so
            // they can go in unquoted.
            string strAnyoAprobacion = NumeroSQL(xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["FechaTimbrado"].Value.ToString().Substring(0, 4));
            string strTipoComprobante = "1";
            string strEstatusFE = "0";
            string strMensajeFE = "";

            string strNoCertificado = xmlCFDi.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["NoCertificado"].Value;
            string strTimbreUUID = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["UUID"].Value;
            string strFechaTimbrado = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["FechaTimbrado"].Value;
            string strSelloSAT = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["SelloSAT"].Value;
            string strCertificadoSAT = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["NoCertificadoSAT"].Value;

            string strRegimenes = xmlCFDi.SelectSingleNode("//cfdi:Comprobante/cfdi:Emisor", nsmgr).Attributes["RegimenFiscal"].Value;
            // The UNION adds every active regime to the one matching the CFDI code, so the query
            // yields a code even when the XML's regime matches no active row. UNION guarantees no
            // particular row order, so which code comes back first is up to the database.
            sqlStr = "SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE CFDI_REGIMEN = '" + EscaparSQL(strRegimenes) + "' AND ACTIVO <> 0 UNION SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0;";
            strRegimenes = fuente.ExecuteScalar<string>(sqlStr);

            string strCondPago = string.Empty;
            // CondicionesDePago is optional; it stays empty when absent.
            if (xmlCFDi.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["CondicionesDePago"] != null)
                strCondPago = xmlCFDi.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["CondicionesDePago"].Value;
            // Reuses the payment method fetched from the service, so "ERR" can appear here too.
            string strMetodoPago = strSATMetodoPago;
            string strNumCtaPago = "No I";
            string strLugarExpedicion = "0";
            string strTipoMoneda = xmlCFDi.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["Moneda"].Value;
            string strConciliada = "0";
            string strCvePagoSAT = string.Empty;
            if (xmlCFDi.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["FormaPago"] != null)
                strCvePagoSAT = xmlCFDi.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["FormaPago"].Value;

            // The parameter order differs from the column order of the built statement: regimes
            // come before payment conditions here. The builder places each value in its named
            // column.
            sqlStr = GeneraInsertSQLFacturaElectronica(strFolioInterno,
                strSerieFiscal,
                strFolioFiscal,
                strNoAprobacion,
                strSelloFE,
                strCadenaOriginal,
                strAnyoAprobacion,
                strTipoComprobante,
                strEstatusFE,
                strMensajeFE,
                strNoCertificado,
                strTimbreUUID,
                strFechaTimbrado,
                strSelloSAT,
                strCertificadoSAT,
                strRegimenes,
                strCondPago,
                strMetodoPago,
                strNumCtaPago,
                strLugarExpedicion,
                strTipoMoneda,
                strConciliada,
                strCvePagoSAT);

            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);

            // The link row is deleted with positional ? parameters rather than spliced text.
            // Deleting before the insert keeps a single link per ticket and invoice pair.
            fuente.ExecuteNonQery("DELETE FROM tblNotasPorFactura WHERE FOLIO_NV = ? AND FOLIO_FACT = ?;", PSDataSources.ConexionGlobal, folioTicket, folioFactura);
            // TOTAL_NV receives the invoice Total already normalized by NumeroSQL.
            sqlStr = "INSERT tblNotasPorFactura SELECT '" + EscaparSQL(folioTicket) + "' AS FOLIO_NV, '" + EscaparSQL(folioFactura) + "' AS FOLIO_FACT, " + strTotal + " AS TOTAL_NV;";
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);


            /////////Relacionar el movimiento de Caja con Factura
            sqlStr = "UPDATE tblEncCargosAbonos SET FOL_FACT = '" + EscaparSQL(folioFactura) + "' WHERE FOL_DOC = '" + EscaparSQL(folioTicket) + "';";
            // Ties the ticket's cash movement to the invoice folio.
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);
            ///////Guardar la relación de la NV con la Factura///////   
            sqlStr = "UPDATE tblGralVentas SET STS_DOC = " + (int)TicketsEstatus.Facturado + ", FACTWEB_STS = " + (int)TicketsEstatus.Facturado + " WHERE REF_DOC = '" + EscaparSQL(folioTicket) + "';";
            // Sets both status columns of the ticket to Facturado (3).
            fuente.ExecuteNonQery(sqlStr, PSDataSources.ConexionGlobal);

            // Returns true whenever no step threw; every failure leaves the method through an
            // exception.
            return true;
        }

        /// <summary>
        /// Reverses a string recursively: "abc" yields ReverseString("bc") + 'a', which is "cb" +
        /// 'a', giving "cba". Recursion depth equals the length, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static string ReverseString(string str)
        {
            if (str.Length <= 1)
                return str;
            //recursive call, (using substring)
            return ReverseString(str.Substring(1)) + str[0];
        }

        #region "TablaTBLFACTURASENC"
        /// <summary>
        /// Only builds the statement; the caller executes it.
        /// </summary>
        private string LimpiarTBLFacturasENC(string strFolioFactura)
        {
            string strSQLLimpiaENC = "DELETE FROM TBLFACTURASENC WHERE FOLIO_FAC = '" + EscaparSQL(strFolioFactura) + "';";
            return strSQLLimpiaENC;
        }

        /// <summary>
        /// Builds an INSERT ... SELECT with no column list, so values map to table columns by
        /// position and the AS aliases do not decide placement. Any change to the table's column
        /// order needs a matching change here. Numeric arguments are spliced unquoted and must
        /// already be valid numbers; text goes through EscaparSQL. COD_CON is fixed to 'FACT',
        /// COD_USU to 'SIST', and NOTA and SUSTIT_FACT are empty.
        /// </summary>
        private string GeneraInsertSQLFacturasENC(string strFolioFactura,
                                                    string strFechaFactura,
                                                    string strCodCliente,
                                                    string strSubtotal,
                                                    string strIVA,
                                                    string strTotal,
                                                    string strEstatus,
                                                    string strFolioGral,
                                                    string strDesuento,
                                                    string strCargoVenta,
                                                    string strCodSucursal,
                                                    string strImpuestoTot,
                                                    string strImptoIntegrado,
                                                    string strImporteCred,
                                                    string strCodigoEmpresa,
                                                    string strFechaVenc,
                                                    string strCredito_FLAG,
                                                    string strPropinaTotal,
                                                    string strEnviado_FLAG,
                                                    string strHoraFactura,
                                                    string strFolioDigital,
                                                    string strSATMetodoPago,
                                                    string strSATCuentaPago,
                                                    string strDependenciaDestino,
                                                    string strDependenciaEntrega,
                                                    string strSATUsoCFDi,
                                                    string strCONF_CFDI)
        {
            // The padding spaces fall between SQL tokens, outside any quoted literal, so they do
            // not change stored values.
            string strSQLInsertaENC = "INSERT tblFacturasEnc                                                    " +
                                      "SELECT '" + EscaparSQL(strFolioFactura) + "' AS FOLIO_FAC                             " +
                                      ", '" + EscaparSQL(strFechaFactura) + "' AS FEC_FAC                                    " +
                                      ", '" + EscaparSQL(strCodCliente) + "' AS COD_CLI                                      " +
                                      ", 'FACT' AS COD_CON                                                      " +
                                      ", " + strSubtotal + " AS SUB_DOC                                          " +
                                      ", " + strIVA + " AS IVA_DOC                                               " +
                                      ", " + strTotal + " AS TOT_DOC                                             " +
                                      ", " + strEstatus + " AS STS_DOC                                           " +
                                      ", '" + EscaparSQL(strFolioGral) + "' AS FOL_GRL                                       " +
                                      ", '' AS NOTA                                                             " +
                                      ", 'SIST' AS COD_USU                                                      " +
                                      ", " + strDesuento + " AS DES_CLI                                          " +
                                      ", " + strCargoVenta + " AS CAR1_VEN                                       " +
                                      ", '" + EscaparSQL(strCodSucursal) + "' AS COD_SUCU                                    " +
                                      ", " + strImpuestoTot + " AS IMPTO_IMPTOT                                  " +
                                      ", " + strImptoIntegrado + " AS IMPTO_INT                                  " +
                                      ", " + strImporteCred + " AS IMPORTE_CRED                                  " +
                                      ", " + strCodigoEmpresa + " AS COD_EMPRESA                                 " +
                                      ", '" + EscaparSQL(strFechaVenc) + "' AS FEC_VENC                                      " +
                                      ", " + strCredito_FLAG + " AS CREDITO                                      " +
                                      ", " + strPropinaTotal + " AS TOTAL_TIP                                    " +
                                      ", " + strEnviado_FLAG + " AS ENVIADO                                      " +
                                      ", '" + EscaparSQL(strHoraFactura) + "' AS HORA_FAC                                    " +
                                      ", '" + EscaparSQL(strFolioDigital) + "' AS FOLIO_DIG                                  " +
                                      ", '" + EscaparSQL(strSATMetodoPago) + "' AS SAT_MPAGO                                 " +
                                      ", '" + EscaparSQL(strSATCuentaPago) + "' AS CTA_PAGO                                  " +
                                      ", '" + EscaparSQL(strDependenciaDestino) + "' AS DP_DESTINO                           " +
                                      ", " + strDependenciaEntrega + " AS DP_ENTREGA                             " +
                                      ", '" + EscaparSQL(strSATUsoCFDi) + "' AS USO_CFDI                                     " +
                                      ", '" + EscaparSQL(strCONF_CFDI) + "' AS CONF_CFDI                                     " +
                                      ", '' AS SUSTIT_FACT;                                                     ";
            return strSQLInsertaENC;
        }

        #endregion

        #region "TablaTBLFACTURASREN"
        private string LimpiarTBLFacturasREN(string strFolioFactura)
        {
            // Only builds the statement; FW_GuardarXmlCFDi_en_PDVtblFacturacion executes it before
            // the lines are inserted.
            string strSQLLimpiaREN = "DELETE FROM tblFacturasRen WHERE FOLIO_FAC = '" + EscaparSQL(strFolioFactura) + "';";
            return strSQLLimpiaREN;
        }

        /// <summary>
        /// Same positional INSERT ... SELECT form as the header, one row per invoice concept. The
        /// last three columns (COD0_IMP, IMP0_ART, IMP0_REG) are always 0.
        /// </summary>
        private string GeneraInsertSQLFacturasREN(string strFolioFactura,
                                                string strCodigoArticulo,
                                                string strCantidadArticulo,
                                                string strPrecioVenta,
                                                string strCodigoUnidad,
                                                string strPorcentajeDescto,
                                                string strImpuesto_1_Art,
                                                string strImpuesto_2_Art,
                                                string strEQUIV_Unidad,
                                                string strDesctoAdicional,
                                                string strCodigoMoneda,
                                                string strImpuesto_1_Regis,
                                                string strImpuesto_2_Regis,
                                                string strCodigo_1_Impuesto,
                                                string strCodigo_2_Impuesto,
                                                string strImpuesto_Importe,
                                                string strTipoCambio,
                                                string strNumDeMovimiento,
                                                string strImporteSinDescto,
                                                string strDescuentoGeneral,
                                                string strPrecioUnitario,
                                                string strNumeroLote,
                                                string strFechaDeCaducidad,
                                                string strCodigoUnidadCFDi,
                                                string strFolioNotaVenta,
                                                string strClaveArtParaCFDi,
                                                string strImpuestoIntegradoRenglon)
        {
            string strSQLInsertaREN = "";
            string strEQV_Unidades;

            // A null or empty equivalence, as returned when tblUndCosPreArt has no row for the
            // article and unit, becomes "1".
            if (strEQUIV_Unidad == null)
            {
                strEQV_Unidades = "1";
            }
            else
            {
                strEQV_Unidades = strEQUIV_Unidad;
            }
            if (strEQV_Unidades.Length == 0)
                strEQV_Unidades = "1";

            // Quantity, prices, tax rates, codes and amounts go unquoted. The caller has them as
            // NumeroSQL output or fixed numeric text.
            strSQLInsertaREN = "INSERT tblFacturasRen SELECT '" + EscaparSQL(strFolioFactura) + "' AS FOLIO_FAC                         " +
                           ", '" + EscaparSQL(strCodigoArticulo) + "' AS COD1_ART                                                       " +
                           ", " + strCantidadArticulo + " AS CAN_ART                                                          " +
                           ", " + strPrecioVenta + " AS PCIO_VEN                                                              " +
                           ", '" + EscaparSQL(strCodigoUnidad) + "' AS COD_UND                                                          " +
                           ", " + strPorcentajeDescto + " AS POR_DES                                                          " +
                           ", " + strImpuesto_1_Art + " AS IMP1_ART                                                           " +
                           ", " + strImpuesto_2_Art + " AS IMP2_ART                                                           " +
                           ", " + strEQV_Unidades + " AS EQV_UND                                                              " +
                           ", " + strDesctoAdicional + " AS DECTO_ADI                                                         " +
                           ", " + strCodigoMoneda + " AS COD_MON                                                              " +
                           ", " + strImpuesto_1_Regis + " AS IMP1_REG                                                         " +
                           ", " + strImpuesto_2_Regis + " AS IMP2_REG                                                         " +
                           ", " + strCodigo_1_Impuesto + " AS COD1_IMP                                                        " +
                           ", " + strCodigo_2_Impuesto + " AS COD2_IMP                                                        " +
                           ", " + strImpuesto_Importe + " AS IMPTO_IMP                                                        " +
                           ", " + strTipoCambio + " AS TIP_CAM                                                                " +
                           ", " + strNumDeMovimiento + " AS NUM_MOV                                                           " +
                           ", " + strImporteSinDescto + " AS IMP_SINDESC                                                      " +
                           ", " + strDescuentoGeneral + " AS DCTO_GRAL                                                        " +
                           ", " + strPrecioUnitario + " AS PCIO_UNI                                                           " +
                           ", '" + EscaparSQL(strNumeroLote) + "' AS NUM_LOT                                                            " +
                           ", '" + EscaparSQL(strFechaDeCaducidad) + "' AS FEC_CAD                                                      " +
                           ", '" + EscaparSQL(strCodigoUnidadCFDi) + "' AS UND_CFDI                                                     " +
                           ", '" + EscaparSQL(strFolioNotaVenta) + "' AS FOLIO_NV                                                       " +
                           ", '" + EscaparSQL(strClaveArtParaCFDi) + "' AS CVEART_CFDI                                                  " +
                           ", " + strImpuestoIntegradoRenglon + " AS IMPINT_REN                                               " +
                           ", 0 AS COD0_IMP                                                                                  " +
                           ", 0 AS IMP0_ART                                                                                  " +
                           ", 0 AS IMP0_REG;                                                                                 ";
            return strSQLInsertaREN;
        }

        #endregion

        #region "TablaTBLFACTURAELECTRONICA"
        private string LimpiarTBLFacturaElectronica(string strFolioFactura)
        {
            // Only builds the statement; it targets the same folio that the insert below writes
            // into FOLIO_INTERNO.
            string strSQLLimpiaFacEle = "DELETE FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparSQL(strFolioFactura) + "';";
            return strSQLLimpiaFacEle;
        }

        /// <summary>
        /// Unlike the other two builders, this one uses an explicit column list, so values are
        /// matched by name. ANO_APROBACION, TIPO_COMPROBANTE, ESTATUS_FE, LUGAR_EXPED and
        /// CONCILIADA go in unquoted; all other values are quoted and escaped.
        /// </summary>
        private string GeneraInsertSQLFacturaElectronica(string strFolioInterno,
                                                        string strSerieFiscal,
                                                        string strFolioFiscal,
                                                        string strNoAprobacion,
                                                        string strSelloFE,
                                                        string strCadenaOriginal,
                                                        string strAnyoAprobacion,
                                                        string strTipoComprobante,
                                                        string strEstatusFE,
                                                        string strMensajeFE,
                                                        string strNoCertificado,
                                                        string strTimbreUUID,
                                                        string strFechaTimbrado,
                                                        string strSelloSAT,
                                                        string strCertificadoSAT,
                                                        string strRegimenes,
                                                        string strCondPago,
                                                        string strMetodoPago,
                                                        string strNumCtaPago,
                                                        string strLugarExpedicion,
                                                        string strTipoMoneda,
                                                        string strConciliada,
                                                        string strCvePagoSAT)
        {
            string strSQLInserta = "INSERT INTO tblfacturaelectronica "
                                 + "(FOLIO_INTERNO,"
                                 + "SERIE_FISCAL,"
                                 + "FOLIO_FISCAL,"
                                 + "NO_APROBACION,"
                                 + "SELLO_FE,"
                                 + "CADENA_ORIGINAL,"
                                 + "ANO_APROBACION,"
                                 + "TIPO_COMPROBANTE,"
                                 + "ESTATUS_FE,"
                                 + "MENSAJE_FE,"
                                 + "NO_CERTIFICADO,"
                                 + "TIMBRE_UUID,"
                                 + "FECHA_TIMBRADO,"
                                 + "SELLO_SAT,"
                                 + "CERTIFICADO_SAT,"
                                 + "COND_PAGO,"
                                 + "METODO_PAGO,"
                                 + "NUMCTA_PAGO,"
                                 + "LUGAR_EXPED,"
                                 + "TIPO_MONEDA,"
                                 + "REGIMENES,"
                                 + "CONCILIADA,"
                                 + "CVEPAGO_SAT) VALUES (   "
                                 + "'" + EscaparSQL(strFolioInterno) + "',"
                                 + "'" + EscaparSQL(strSerieFiscal) + "',"
                                 + "'" + EscaparSQL(strFolioFiscal) + "',"
                                 + "'" + EscaparSQL(strNoAprobacion) + "',"
                                 + "'" + EscaparSQL(strSelloFE) + "',"
                                 + "'" + EscaparSQL(strCadenaOriginal) + "',"
                                 + "" + strAnyoAprobacion + ","
                                 + "" + strTipoComprobante + ","
                                 + "" + strEstatusFE + ","
                                 + "'" + EscaparSQL(strMensajeFE) + "',"
                                 + "'" + EscaparSQL(strNoCertificado) + "',"
                                 + "'" + EscaparSQL(strTimbreUUID) + "',"
                                 + "'" + EscaparSQL(strFechaTimbrado) + "',"
                                 + "'" + EscaparSQL(strSelloSAT) + "',"
                                 + "'" + EscaparSQL(strCertificadoSAT) + "',"
                                 + "'" + EscaparSQL(strCondPago) + "',"
                                 + "'" + EscaparSQL(strMetodoPago) + "',"
                                 + "'" + EscaparSQL(strNumCtaPago) + "',"
                                 + "" + strLugarExpedicion + ","
                                 + "'" + EscaparSQL(strTipoMoneda) + "',"
                                 + "'" + EscaparSQL(strRegimenes) + "',"
                                 + "" + strConciliada + ","
                                 + "'" + EscaparSQL(strCvePagoSAT) + "');";
            return strSQLInserta;
        }

        public void FW_QuitarVistaPrevia(string comprobanteID)
        {
            // Sends only the user, password, RFC and comprobanteID, with no branch code.
            _client.FW_QuitarVistaPrevia(_userName, _password, _rfc, comprobanteID);
        }
        #endregion


        #region "Ws de Windows Service"
        /// <summary>
        /// Downloads every invoiced ticket for the principal branch and stores it locally, one
        /// folio at a time. A failure on one folio is logged and sets the result to false, but the
        /// loop moves on. The method returns true only when the listing succeeded and every folio
        /// was stored and then deleted on the service; an empty listing returns true.
        /// </summary>
        public bool FW_WindowsService_TriggerDownload()
        {
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            // One log file per day, named Events_ followed by yyyyMMdd and .TXT.
            fileNameLog = strPath + @"\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";

            File.AppendAllText(fileNameLog, "  Descargando información de Facturas a BD. " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);

            bool todoOk = true;
            // Starts empty, so a failed listing leaves the loop below with nothing to do.
            string[] folios = new string[0];

            #region "Descarga los Folios Pendientes"

            try
            {
                folios = this.FW_ObtenerTicketsFacturados_SoloWinService();
            }
            catch (Exception)
            {
                todoOk = false;
                // The listing failure is logged with the fixed no-connection message, whatever
                // exception was thrown.
                File.AppendAllText(fileNameLog, "  Error: 9999 " + str_SIN_INTERNET + Environment.NewLine);
            }

            #endregion

            #region "Descarga el SAT y lo carga a BD"

            foreach (var folio in folios)
            {
                string strFolio = folio;
                // Entries may carry a suffix after '@'; only the text before the first '@' is used
                // as the folio, so "F100@X" gives "F100". Without '@', Split returns one element
                // and the folio stays whole.
                string[] arrFolio = folio.Split('@');
                if (arrFolio.Length > 1)
                    strFolio = arrFolio[0];

                try
                {
                    // Fetches the stamped XML for this folio from the service.
                    string strCFDi = FW_Obtener_CFDi_SAT(strFolio);

                    // Anything that does not start with '<' is an error reply and is skipped. An empty
                    // reply throws here, and the catch below logs it and goes on with the next folio.
                    bool blnCFDi = (strCFDi.Substring(0, 1).Equals("<"));//Si regresa algún XML de respuesta
                    if (!blnCFDi)
                    {
                        todoOk = false;
                        continue;
                    }

                    // The local save happens before the delete on the service. A ticket whose save
                    // throws therefore stays listed and is fetched again on the next run, and the
                    // delete-then-insert steps make that repeat replace the earlier rows.
                    bool cargoLocalCorrecto = this.FW_GuardarXmlCFDi_en_PDVtblFacturacion(strFolio, strCFDi);
                    if (!cargoLocalCorrecto) {
                        File.AppendAllText(fileNameLog, "  No se pudo guardar el Folio de Factura: " +  strFolio + Environment.NewLine);
                        todoOk = false;
                    } else {
                        File.AppendAllText(fileNameLog, "  Se guardó el Folio de Factura: " +  strFolio + Environment.NewLine);

                        #region "Confirma actualización en Servicio Web y elimina de la nube"

                        string strRespuestaElimina = this.FW_EliminarTicket(strFolio);
                        // Respuesta is read as text and converted; Convert.ToBoolean accepts
                        // "true" or "false" in any letter case. An empty value from JSONParser
                        // throws FormatException, which the catch below logs, and the invoice
                        // already stored locally stays in place.
                        bool blnResElim = System.Convert.ToBoolean(JSONParser("Respuesta", strRespuestaElimina));
                        if (!blnResElim) 
                            todoOk = false ;
                        if (blnResElim)
                            File.AppendAllText(fileNameLog, "  Se eliminó de la nube la Factura: " + strFolio + Environment.NewLine);
                        else
                            File.AppendAllText(fileNameLog, "  No se pudo eliminar de la nube la Factura: " + strFolio + Environment.NewLine);

                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    todoOk = false;
                    // Logs the folio with the exception message and continues with the next folio.
                    File.AppendAllText(fileNameLog, "  Error al procesar el Folio: " + strFolio + " " + ex.Message + Environment.NewLine);
                }
            }
            #endregion
            // Summary line written once per run, after all folios.
            File.AppendAllText(fileNameLog, "  Respuesta del llamado: " + (todoOk ? "TRUE" : "FALSE") + Environment.NewLine);

            return todoOk;
        }

        private string FW_Obtener_CFDi_SAT(string folioTicket)
        {
            // Returns the XML text or an error reply; the caller checks the first character to
            // tell them apart.
            return _client.FW_ObtenerXML(_userName, _password, _rfc, _codigoSucursal, folioTicket);
        }

        private string FW_Obtener_CFDi_MP(string folioTicket)
        {
            // Returns a payment-method code. The caller replaces any reply longer than three
            // characters with "ERR".
            return _client.FW_ObtenerMP(_userName, _password, _rfc, _codigoSucursal, folioTicket);
        }

        /// <summary>
        /// Extracts a member's value by text search, not by a JSON parser. For {"Respuesta": true,
        /// "Mensaje": "ok"} the Respuesta key starts at 1, so the value starts at 1 + 9 + 4 = 14
        /// and runs to the next comma, giving "true". The search text includes one space after the
        /// colon, so a reply without that space matches nothing and the result is empty.
        /// </summary>
        private string JSONParser(string paramValue, string fromJSON)
        {
            string output = string.Empty;
            int index = fromJSON.IndexOf('"' + paramValue + '"' + ": ", 0);
            // The key must not sit at position 0. In a JSON object it always follows '{', so any
            // match has an index of at least 1.
            if (index > 0)
            {
                // Skips the opening quote, the key, the closing quote, the colon and the space:
                // the key length plus 4.
                index = index + paramValue.Length + 4;
                // Respuesta is read up to the next comma, so it must not be the last member. Every
                // other key is read up to the next '}', which only works when that key is the last
                // member.
                string strFin = (paramValue.Equals("Respuesta") ? "," : "}");
                int fin = fromJSON.IndexOf(strFin, index);
                if (strFin == "}")
                {
                    // For keys other than Respuesta, drops the quotes around the value. In
                    // {"Mensaje": "ok"} the bounds move from 12–16 to 13–15, giving "ok".
                    index = index + 1;
                    fin = fin - 1;
                }
                output = fromJSON.Substring(index, (fin - index));
            }

            return output;
        }

        #endregion

        #region "Bitacora de trabajo"
        /// <summary>
        /// Builds one log row for FW_ProcesarBitacoraFacturaWeb, which handles rows whose STS_OPE
        /// is 1 and whose TIPO_OPE is 1 to 5. TIPO_OPE, STS_OPE and ENVIADO are spliced unquoted,
        /// so callers must pass numeric text.
        /// </summary>
        public string GeneraInsertSQLBitacoraFacturaWeb(string strFolioFactura
                                                        , string strTipoOperacion
                                                        , string strNotasVenta
                                                        , string strFechaHora
                                                        , string strCodigoUsuario
                                                        , string strEstatusOperacion
                                                        , string strCodigoSucursal
                                                        , string strEnviado)
        {
            string strSQLInsertaBitataconAC = "INSERT tblBitacoraFactWeb SELECT '" + EscaparSQL(strFolioFactura) + "' AS FOL_FACT " +
                                              ", " + strTipoOperacion + " AS TIPO_OPE                                 " +
                                              ", '" + EscaparSQL(strNotasVenta) + "' AS XML_NOTAS                                 " +
                                              ", '" + EscaparSQL(strFechaHora) + "' AS FEC_HOR                                    " +
                                              ", '" + EscaparSQL(strCodigoUsuario) + "' AS COD_USU                                  " +
                                              ", " + strEstatusOperacion + " AS STS_OPE                               " +
                                              ", '" + EscaparSQL(strCodigoSucursal) + "' AS COD_SUCU                             " +
                                              ", " + strEnviado + " AS ENVIADO;                                 ";
            return strSQLInsertaBitataconAC;
        }

        public string FW_ValidarFacturacionTickets(string[] folioTickets)
        {
            // Returns the service's raw reply for the folio list.
            return _client.FW_ValidarFacturacionFolios(_userName, _password, _rfc, _codigoSucursal, folioTickets);
        }

        private string FW_ObtenerCadenaOriginal(string folioTicket)
        {
            // Called once per stored invoice to fill CADENA_ORIGINAL.
            return _client.FW_ObtenerCO(_userName, _password, _rfc, _codigoSucursal, folioTicket);
        }

        /// <summary>
        /// Replays the pending log in five passes, in this order: save ticket (1), delete tickets
        /// (2), mark tickets (3), update ticket (4) and send issuer data (5). Each successful
        /// remote call deletes its log row. A failure keeps the row, so it is retried on the next
        /// run, and sets the result to false. Exceptions from the database or the remote objects
        /// are not caught here.
        /// </summary>
        public bool FW_ProcesarBitacoraFacturaWeb()
        {
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            fileNameLog = strPath + @"\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";

            File.AppendAllText(fileNameLog, "-->Entró a procesar Bitácora de FacturaWeb " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);


            bool todoOk = true;
            string[] arrNVs = new string[0];
            string sqlStr = string.Empty;
            Repository fuente = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            // Built from the Repository's connection string. Its GuardarTicket,
            // EliminarTicketsArreglo, MarcarTicketsArreglo and GuardarEmisor calls report success
            // as a bool, which decides whether a log row is deleted.
            WelreTor facturaWeb = new WelreTor(fuente.ConnectionString, string.Empty);

            // %VAR% is replaced with the operation type of each pass. Rows are read oldest first
            // by FEC_HOR.
            string strSQLSelect = "SELECT FOL_FACT, XML_NOTAS, FEC_HOR FROM tblBitacoraFactWeb WHERE TIPO_OPE = %VAR% AND STS_OPE = 1 ORDER BY FEC_HOR;";

            //////////CARGAR TICKETS
            sqlStr = "1";
            foreach (DataRow row in fuente.FillRecordSet(strSQLSelect.Replace("%VAR%", sqlStr)).Rows)
            {
                // XML_NOTAS is treated as a comma-separated list of ticket folios.
                arrNVs = ObtenerNotasVentas(row["XML_NOTAS"].ToString());

                // Only rows naming exactly one ticket are processed. "A" gives one element; "A,B"
                // gives two, and that row is logged and left in place. An empty XML_NOTAS splits
                // into one empty string and passes this test.
                if (arrNVs.Count() == 1)
                {
                    foreach (string nv in arrNVs)
                    {
                        string strNv = nv;
                        CFDiBuilderV3 cfdiBuilder = new CFDiBuilderV3(fuente.ConnectionString, string.Empty);
                        // Returns for this ticket, sent to the save call as text formatted with
                        // the current thread culture.
                        decimal devoluciones = cfdiBuilder.ObtenerTickets_DEVOLUCIONES(strNv);
                        // The ticket is saved under the year of the log row's FEC_HOR.
                        bool resFW = facturaWeb.GuardarTicket(strNv, Convert.ToDateTime(row["FEC_HOR"]).Year, devoluciones.ToString(), "-N/A-");
                        if (resFW)
                        {
                            // The row is deleted by FOL_FACT, type and FEC_HOR. FEC_HOR is
                            // rendered as yyyy-MM-dd HH:mm:ss text, so the match is to the second.
                            string strSQLBitacoraFactura = GeneraDeleteSQLBitacoraFacturaWeb(row["FOL_FACT"].ToString(), sqlStr, string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(row["FEC_HOR"])));
                            fuente.ExecuteNonQery(strSQLBitacoraFactura, PSDataSources.ConexionGlobal);

                            File.AppendAllText(fileNameLog, "   Guardado el Ticket de la NV: " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                        else
                        {
                            todoOk = false;
                            File.AppendAllText(fileNameLog, "   No se pudo guardar ticket de NV: " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                    }
                }
                else 
                {
                    // Rows listing several tickets are reported on every run until they are
                    // changed or removed.
                    todoOk = false;
                    File.AppendAllText(fileNameLog, "   ERR: Considerar registro con varias NV's con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                }
            }

            //////////ELIMINAR TICKETS
            sqlStr = "2";
            // Delete pass: the whole ticket list of the row is sent in one call.
            foreach (DataRow row in fuente.FillRecordSet(strSQLSelect.Replace("%VAR%", sqlStr)).Rows)
            {
                // ",," is collapsed once, and Replace does not rescan its own output: "A,,B"
                // becomes "A,B", but "A,,,B" becomes "A,,B".
                bool resFW = facturaWeb.EliminarTicketsArreglo(row["XML_NOTAS"].ToString().Replace(",,", ","));
                if (resFW)
                {
                    string strSQLBitacoraFactura = GeneraDeleteSQLBitacoraFacturaWeb(row["FOL_FACT"].ToString(), sqlStr, string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(row["FEC_HOR"])));
                    fuente.ExecuteNonQery(strSQLBitacoraFactura, PSDataSources.ConexionGlobal);

                    File.AppendAllText(fileNameLog, "   Eliminados Ticket(s): " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                }
                else
                {
                    todoOk = false;
                    File.AppendAllText(fileNameLog, "   No se pudo eliminar Ticket(s) de la NV: " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                }
            }

            //////////MARCAR TICKETS
            sqlStr = "3";
            // Mark pass: every listed ticket is set to EnFacturaGlobalSAT (2) in one call.
            foreach (DataRow row in fuente.FillRecordSet(strSQLSelect.Replace("%VAR%", sqlStr)).Rows)
            {
                bool resFW = facturaWeb.MarcarTicketsArreglo(row["XML_NOTAS"].ToString().Replace(",,", ","), (int)TicketsEstatus.EnFacturaGlobalSAT);
                if (resFW)
                {
                    string strSQLBitacoraFactura = GeneraDeleteSQLBitacoraFacturaWeb(row["FOL_FACT"].ToString(), sqlStr, string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(row["FEC_HOR"])));
                    fuente.ExecuteNonQery(strSQLBitacoraFactura, PSDataSources.ConexionGlobal);

                    File.AppendAllText(fileNameLog, "   Se marcaron en FTW como Venta Global los Ticket(s): " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                }
                else
                {
                    todoOk = false;
                    File.AppendAllText(fileNameLog, "   No se marcaron en FTW como Venta Global los Ticket(s): " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                }
            }

            //////////ACTUALIZAR TICKETS
            sqlStr = "4";
            // Update pass: same single-ticket save as the first pass, only with different log
            // messages.
            foreach (DataRow row in fuente.FillRecordSet(strSQLSelect.Replace("%VAR%", sqlStr)).Rows)
            {
                arrNVs = ObtenerNotasVentas(row["XML_NOTAS"].ToString());

                if (arrNVs.Count() == 1)
                {
                    foreach (string nv in arrNVs)
                    {
                        string strNv = nv;
                        CFDiBuilderV3 cfdiBuilder = new CFDiBuilderV3(fuente.ConnectionString, string.Empty);
                        decimal devoluciones = cfdiBuilder.ObtenerTickets_DEVOLUCIONES(strNv);
                        bool resFW = facturaWeb.GuardarTicket(strNv, Convert.ToDateTime(row["FEC_HOR"]).Year, devoluciones.ToString(), "-N/A-");
                        if (resFW)
                        {
                            string strSQLBitacoraFactura = GeneraDeleteSQLBitacoraFacturaWeb(row["FOL_FACT"].ToString(), sqlStr, string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(row["FEC_HOR"])));
                            fuente.ExecuteNonQery(strSQLBitacoraFactura, PSDataSources.ConexionGlobal);

                            File.AppendAllText(fileNameLog, "   Actualizando el Ticket de la NV: " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                        else
                        {
                            todoOk = false;
                            File.AppendAllText(fileNameLog, "   No se pudo guardar ticket de NV: " + row["XML_NOTAS"].ToString() + " con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                    }
                }
                else
                {
                    todoOk = false;
                    File.AppendAllText(fileNameLog, "   ERR: Considerar registro con varias NV's con FOL_FACT = " + row["FOL_FACT"].ToString() + Environment.NewLine);
                }
            }

            //////////ENVIAR EL SAT A FTW
            sqlStr = "5";
            // Send-issuer pass: one GuardarEmisor call covers any number of pending rows. On
            // success all of them are deleted; on failure all of them stay.
            DataTable resExisteBitacora = fuente.FillRecordSet(strSQLSelect.Replace("%VAR%", sqlStr));
            if (resExisteBitacora.Rows.Count > 0)
            {
                bool resFW = facturaWeb.GuardarEmisor("-N/A-");
                if (resFW)
                {
                    foreach (DataRow row in resExisteBitacora.Rows)
                    {
                        string strSQLBitacoraFactura = GeneraDeleteSQLBitacoraFacturaWeb(row["FOL_FACT"].ToString(), sqlStr, string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(row["FEC_HOR"])));
                        fuente.ExecuteNonQery(strSQLBitacoraFactura, PSDataSources.ConexionGlobal);
                    }
                    File.AppendAllText(fileNameLog, "   Se actualizó la infoformación del SAT en FTW." + Environment.NewLine);
                }
                else
                {
                    todoOk = false;
                    File.AppendAllText(fileNameLog, "   No se pudo actualizar la infoformación del SAT en FTW." + Environment.NewLine);
                }
            }

            // The result line is written before the closing marker of the run.
            File.AppendAllText(fileNameLog, "   Resultado de la Bitácora: " + (todoOk ? "TRUE" : "FALSE") + Environment.NewLine);
            File.AppendAllText(fileNameLog, "<--Salió de procesar Bitácora de FacturaWeb " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);

            // True only if every pass succeeded for every row, including when there were no rows
            // at all.
            return todoOk;
        }

        /// <summary>
        /// Splits on commas without trimming, so "A, B" gives "A" and " B", and empty pieces are
        /// kept.
        /// </summary>
        private string[] ObtenerNotasVentas(string strNotasVentas)
        {
            //Regresa ticket y referencia de la carga de facturación en línea
            return strNotasVentas.Split(',');
        }

        private string GeneraDeleteSQLBitacoraFacturaWeb(string strFolioFactura, string strTipoOperacion, string strFechaHora)
        {
            // TIPO_OPE goes in unquoted; FEC_HOR is compared against the quoted, formatted text.
            string strSQLBitataconBorra = "DELETE FROM tblBitacoraFactWeb WHERE FOL_FACT = '" + EscaparSQL(strFolioFactura) + "' AND TIPO_OPE = " + strTipoOperacion + " AND FEC_HOR = '" + EscaparSQL(strFechaHora) + "';";
            return strSQLBitataconBorra;
        }
        #endregion

        #region "Enumerators"
        /// <summary>
        /// Status codes cast to int for service calls and for STS_DOC and FACTWEB_STS. Facturado
        /// (3) marks a ticket as invoiced locally and selects the tickets to download.
        /// </summary>
        public enum TicketsEstatus
        {
            Todos = 0,
            PorFacturar = 1,
            EnFacturaGlobalSAT = 2,
            Facturado = 3
        }
        #endregion
    }
}
