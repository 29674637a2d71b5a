/*
 * Builds a CFDi request for a sales invoice, a return or a charge/credit document from database
 * records, validates it, and hands it with the issuer's certificate data to the CFDi engine to
 * produce a pre-invoice. Generar drives the flow. GeneraFacturaPacific reads the header, detail
 * lines, customer, taxes, payment data and sales notes into a CFDiRequestV2. The V2 validator
 * checks that request, then CacheFacturacion supplies the credentials and the engine is called.
 * Build, validation and engine errors record the folio as pending through
 * Repository.GuardaEntblFEPendientes. A failed pre-invoice display either cancels or records the
 * folio, and a successful one is followed by Generar_QRCodeImagen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using Descuento = LansaNix.Framework.CFDi.Business.Entity.Contract.Descuento;
using Receptor = LansaNix.Framework.CFDi.Business.Entity.Contract.Receptor;

namespace LorroRo
{    
    /// <summary>
    /// Builder that overrides Generar and GenerarNomina while keeping the base constructor's
    /// connection setup. Every database read and the pending-invoice writes go through Repository.
    /// </summary>
    public class CFDiBuilderV2 : CFDiBuilder, ICFDiBuilderV2
    {
        /// <summary>
        /// Runs against each built request before any certificate or engine work. It is created
        /// once per builder and reused for every call.
        /// </summary>
        private readonly ICFDiValidatorV2 _cfDiValidatorV2;

        /// <summary>
        /// Both connection strings go straight to the base constructor; only the validator is set
        /// up here.
        /// </summary>
        public CFDiBuilderV2(string connectionStringDsn, string connectionStringAsistencia) 
            : base(connectionStringDsn, connectionStringAsistencia)
        {
            _cfDiValidatorV2  = new CFDiValidatorV2();
        }

        /// <summary>
        /// The document type arrives as a byte and is passed on with a leading "0", so 1 becomes
        /// "01" and 4 becomes "04". The method returns the engine's success flag. That flag stays
        /// true even when MostrarPrefactura later reports a failure, because nothing after the
        /// engine call changes it.
        /// </summary>
        public override bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, 
            bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            // Stays false on every early return; only the engine call or its catch assigns it.
            var generado = false;
            CFDiRequestV2 cfdiRequest = null;
            try
            {
                // The builder throws ApplicationException when the header has no rows or the
                // certificate date cannot be read. Any other exception from a query or conversion
                // also reaches the catch below, so the folio is stored as pending with the
                // exception text.
                cfdiRequest = GeneraFacturaPacific(strFacturaFolio, "0" + strTipoDocto, strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, 
                    metodoPago, cuentaPago, imprimirNotasVenta);
            }
            catch (Exception ex)
            {
                // Records the folio, its zero-padded type and the email list as pending, with the
                // exception message as the reason, and stops before any certificate or engine
                // work.
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto, strEmails, ex.Message);
                return false;
            }
            // A null request or a failed validation is recorded with an empty reason string.
            // Nothing the validator found is passed on to the pending record.
            if (cfdiRequest == null || !_cfDiValidatorV2.Execute(cfdiRequest))
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto, strEmails, string.Empty);
                return false;                
            }

            // Datos del certificado
            var noCertificado = "";
            // Receives the Value half of the credential pair and is handed unchanged to the
            // engine.
            var cer = "";

            var utilidadCertificados = new FenveRex.Crypto.Utils();
            try
            {
                // The provider name given to the cache depends on the concrete connection type. An
                // OleDbConnection selects System.Data.OleDb, and any other connection selects
                // System.Data.Odbc. Key becomes the certificate number, and Value becomes cer.
                var credenciales = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                noCertificado = credenciales.Key;
                cer = credenciales.Value;
            }
            catch (Exception eCer)
            {
                // A credential failure only shows a message box and returns false. Unlike build,
                // validation and engine failures, the folio is not recorded as pending here.
                MessageBox.Show(eCer.Message, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // Genera prefactura mediante motor base SAT
            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult datosPreFactura = new LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult();
            try
            {
                // A fresh engine instance is created for every call; no engine state is kept
                // between invoices.
                var cfdSat = new LansaNix.Framework.CFDi.Engine.CFDi();
                // An exception from the engine becomes an ErrorResponse, so the branch below shows
                // it and records the invoice as pending.
                generado = cfdSat.GenerarPrefacturaV2(cfdiRequest, noCertificado, cer, out datosPreFactura);
            }
            catch (Exception ex)
            {
                generado = false;
                datosPreFactura = new ErrorResponse { ErrorID = "CFDi-9999", Mensaje = ex.Message };
            }

            // On success the out value is cast directly to CFDiResponse. The engine must therefore
            // return that type whenever it reports true, or the cast throws.
            if (generado)
            {               
                var prefactura = (CFDiResponse) datosPreFactura;

                var folioPrefactura = prefactura.FolioPrefactura;
                var folioFactura = strFacturaFolio;
                var rfcEmisor = cfdiRequest.Emisor.RFC;

                // MostrarPrefactura receives the voucher type, the engine response, the
                // pre-invoice folio, the internal folio and the issuer RFC. Its result decides
                // whether the QR image is generated, the folio is cancelled, or the folio is
                // recorded as pending.
                Models.CFDiBuilderResponse resultado = MostrarPrefactura(cfdiRequest.TipoDeComprobante, prefactura, folioPrefactura, folioFactura, rfcEmisor);
                
                if (resultado.ProcesoExitoso)
                {
                    // The QR image is only generated after the pre-invoice display reports
                    // success.
                    Generar_QRCodeImagen(strFacturaFolio);
                }
                else
                {
                    // Without an error message the folio is cancelled instead of recorded. The
                    // type passed to CancelaFactura replaces a 4 with a 2, so a return (type 4) is
                    // cancelled as "02", while type 1 stays "01".
                    if (string.IsNullOrEmpty(resultado.ErrorMessage))
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                    else
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto, strEmails, resultado.ErrorMessage);
                }
            }
            else
            {
                // Only an ErrorResponse is reported. A failed engine call that returns some other
                // OperationResult returns false without a message or a pending record.
                if (datosPreFactura is ErrorResponse)
                {
                    var errorResponse = datosPreFactura as ErrorResponse;
                    string respuestaPrefactura;
                    string erroresFactura;
                    // The message names the folio together with the engine's ErrorID and Mensaje,
                    // which hold "CFDi-9999" and the exception text when the engine threw.
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID +
                        "\r\nMensaje: " + errorResponse.Mensaje, "LansaNix FE (DLL)", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    respuestaPrefactura = "<EI>" +
                                    "<INVOICES>" +
                                      "<INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" " +
                                      "error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                                    "</INVOICES>" +
                                  "</EI>";
                    // The same text shown to the user becomes the reason stored with the pending
                    // folio.
                    erroresFactura = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID +
                        "\r\nMensaje: " + errorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto, strEmails, erroresFactura);
                }
            }
            // False for every failure path, and true only when the engine produced a pre-invoice.
            return generado;
        }

        /// <summary>
        /// CFDi 3.2 has no payroll receipt: this version issues none.
        /// </summary>
        public override bool GenerarNomina(string strPersona, string strPeriodo, string strEmails)
        {
            return false;
        }

        /// <summary>
        /// Builds the whole request for one folio. The zero-padded type ("01", "04" or other) picks
        /// the header query, and is then cut to one digit for every later switch. Detail-line taxes
        /// are summed in impuestos by tax code. They become transfer entries only when the folio
        /// has no row in tblFacturasServ; when it does, the service row supplies the taxes instead.
        /// A wait cursor is shown while the method runs and is restored only on a normal return,
        /// not when an exception escapes.
        /// </summary>
        private CFDiRequestV2 GeneraFacturaPacific(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado,
            string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            DataTable res;
            DataTable rsFactura;
            // Maps a tax code to the sum of its registered amounts over all detail lines. Only the
            // invoice and return branches fill it, so it stays empty for charge/credit documents.
            IDictionary<int, decimal> impuestos = new Dictionary<int, decimal>();
            CFDiRequestV2 vFactura = new CFDiRequestV2();
            LorroRo.Models.ParametrosGenerales parametrosGenerales = Repository.GetEmpresaParametrosGenerales();
            string strSQL;
            decimal dClave = 0;
            // Every folio placed into SQL text uses this copy with single quotes doubled. A null
            // folio becomes an empty string.
            string folioSql = (strFacturaFolio ?? string.Empty).Replace("'", "''");

            // Invoices read tblFacturasEnc directly. The other two queries alias their columns to
            // the invoice names (TOT_DOC, SUB_DOC, FEC_FAC and so on) and fill absent ones with
            // constants such as zero discount, zero credit and company 1. This lets all later code
            // read res the same way. Only those two queries supply IVA_DOC, which the
            // charge/credit branch needs.
            if (strTipoDocto == "01")
            {
                strSQL = "SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT " +
                "FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folioSql + "'";
            }
            else if (strTipoDocto == "04")
            {
                // For returns, SUB_DOC already includes IMPTO_INT, and IMPTO_INT is then reported
                // as 0. This way the later SubTotal sum does not add the internal tax twice.
                strSQL = "SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, " +
                "1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT " +
                "FROM tblEncDevolucion WHERE FOL_DEV = '" + folioSql + "'";
            }
            else
            {
                // Every other type reads charges and credits, and this is the only header query
                // that trims the folio. The subtotal is derived as IMP_DOC minus IVA_DOC; for
                // example, 116 minus 16 gives 100.
                strSQL = "SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, " +
                "1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT " +
                "FROM tblEncCargosAbonos WHERE FOL_GRL = '" + folioSql.Trim() + "'";
            }

            // Drops the first character, so "01" becomes "1" and "04" becomes "4". A one-character
            // type is left as it is.
            if (strTipoDocto.Length > 1)
                strTipoDocto = strTipoDocto.Remove(0, 1);

            res = Repository.FillRecordSet(strSQL);
            // The exception is caught in Generar, which records the folio as pending with this
            // message.
            if (res.Rows.Count == 0)
            {
                throw new ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }

            decimal dImporte = 0;

            // The cursor set here stays as the wait cursor if any later step throws.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            //Cambios para Facturas de Servicio
            int iExisteInfoAdicional = Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + folioSql + "'");
            // Any non-zero count is true. This flag later chooses the service tax path and the
            // service payment-method path.
            bool bExisteInfoAdicional = Convert.ToBoolean(iExisteInfoAdicional);

            // When the numeric-folio setting is 0, the folio text is used whole. Otherwise only
            // the part returned by Utils.ObtieneParteNumericaEnFolio is used.
            if (parametrosGenerales.FacturaElectronicaFolioNumero == 0)
                vFactura.Folio = strFacturaFolio;
            else
                vFactura.Folio = Utils.ObtieneParteNumericaEnFolio(strFacturaFolio);


            /* CONFIGURA VENCIMIENTO DE CERTIFICADO*/
            Random argenRandom = new Random();
            // -1 means no warning. Days left, rounded by Convert.ToInt32, map to a warning
            // threshold: under 15 days gives 100, under 30 gives 50, and under 45 gives 25.
            int confirmaVencimiento = -1;
            try
            {
                DateTime vencimiento = parametrosGenerales.CertificadoFechaVencimiento;
                int faltante = Convert.ToInt32((vencimiento - DateTime.Now).TotalDays);

                // For example, 20 days left gives 50. Next(0, 100) returns 0 to 99, so 51 of the
                // 100 possible draws show the message. With 100, every draw shows it, and a
                // certificate already past its date (negative days) also falls in that band.
                if (faltante < 15)
                    confirmaVencimiento = 100;
                else if (faltante < 30)
                    confirmaVencimiento = 50;
                else if (faltante < 45)
                    confirmaVencimiento = 25;

                if (confirmaVencimiento > 0)
                {
                    if (argenRandom.Next(0, 100) <= confirmaVencimiento)
                        MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.", faltante));
                }
            }
            catch (Exception e)
            {
                // Any failure reading or converting the expiry date shows the raw message and then
                // aborts the build. Generar catches this and records the folio as pending.
                MessageBox.Show(e.Message);
                throw new ApplicationException("Error de fecha en vencimiento de Certificado. " + strFacturaFolio);
            }

            // Every request built here is flagged as a pre-voucher before it goes to the engine.
            vFactura.PreComprobante = true;
            // Types 2 and 4 both map to egreso. Any other digit leaves TipoDeComprobante at its
            // default value.
            switch (strTipoDocto)
            {
                case "1":
                    vFactura.TipoDeComprobante = TipoComprobante.ingreso;
                    break;
                case "2":
                    vFactura.TipoDeComprobante = TipoComprobante.egreso;
                    break;
                case "3":
                    vFactura.TipoDeComprobante = TipoComprobante.traslado;
                    break;
                case "4":
                    vFactura.TipoDeComprobante = TipoComprobante.egreso;
                    break;
            }

            // The series is always looked up in tblFacturasEnc, even for returns and
            // charges/credits. "FACT" or an empty value becomes "unica".
            var serie = Repository.ExecuteScalar<string>("SELECT COD_CON FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folioSql + "'");
            vFactura.Serie = serie == "FACT" ? "unica" : serie;
            vFactura.Serie = vFactura.Serie == "" ? "unica" : vFactura.Serie;
            strSQL = "";
            // A zero credit amount means a single payment, and anything else means instalments.
            // The return and charge/credit headers fix IMPORTE_CRED at 0.00, so they always get a
            // single payment.
            if (Convert.ToDecimal(res.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
                vFactura.FormaDePago = FormaPago.PagoEnUnaSolaExhibicion;
            else
                vFactura.FormaDePago = FormaPago.PagoEnParcialidades;

            strSQL = "";
            // With credit, the terms are the whole days between the due date and the invoice date.
            // For example, a due date 30 days after the invoice date gives "A 30 DIAS".
            if (Convert.ToDecimal(res.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                vFactura.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime me = Convert.ToDateTime(res.Rows[0]["FEC_VENC"].ToString()).Date;
                DateTime dateFact = Convert.ToDateTime(res.Rows[0]["FEC_FAC"].ToString()).Date;
                vFactura.CondicionesDePago = "A " + (me - dateFact).Days.ToString() + " DIAS";
            }

            // Collects the general discount over the invoice lines. It is attached to the request
            // only when it is positive and discounts are broken out.
            Descuento descuento = new Descuento();
            descuento.TotalDescuento = 0;
            descuento.MotivoDescuento = "DESCUENTO";

            // The header total is used as is; nothing below recomputes it from the concepts.
            vFactura.TotalFacturar = Convert.ToDecimal(res.Rows[0]["TOT_DOC"].ToString());

            strSQL = string.Empty;
            string rfcCliente = string.Empty;
            string rfcGenerico = "XAXX010101000";
            bool generaGlobal = false;
            string descripcionUnidad;
            // With setting 1 the unit shows its description cut to 20 characters; any other value
            // shows the unit code.
            short seleccionOpcionInformacionUnidad = parametrosGenerales.FacturaDescripcionUnidad;
            if (strTipoDocto == "1")
            {
                descripcionUnidad = "";

                strSQL = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + TextoSql(res.Rows[0]["COD_CLI"]) + "'";
                rsFactura = Repository.FillRecordSet(strSQL);
                // Spaces, hyphens and underscores are removed before the RFC is compared with the
                // generic value below.
                rfcCliente = rsFactura.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

                strSQL = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + folioSql + "' AND COD1_ART = 'VTADIA'";
                var regGlobal = Repository.ExecuteScalar<int>(strSQL);
                strSQL = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + folioSql + "'";
                var regTotal = Repository.ExecuteScalar<int>(strSQL);
                // A global invoice needs both the generic RFC and every detail line coded VTADIA.
                // For example, 3 VTADIA lines out of 3 qualifies, but 2 out of 3 does not. In that
                // case the query groups the lines by folio with summed prices and taxes, unit
                // 'N/A' and UND_CFDI '0', so the loop sees one row.
                if (rfcGenerico == rfcCliente && regGlobal == regTotal)
                {
                    generaGlobal = true;

                    rsFactura = Repository.FillRecordSet(" SELECT tblFacturasRen.FOLIO_FAC, tblFacturasRen.COD1_ART, tblFacturasRen.CAN_ART, " +
                       "SUM(tblFacturasRen.PCIO_VEN) AS PCIO_VEN, 'N/A' AS COD_UND, tblFacturasRen.POR_DES, " +
                       "SUM(tblFacturasRen.IMP1_ART) AS IMP1_ART, SUM(tblFacturasRen.IMP2_ART) AS IMP2_ART, tblFacturasRen.EQV_UND, " +
                       "tblFacturasRen.DECTO_ADI, tblFacturasRen.COD_MON, SUM(tblFacturasRen.IMP1_REG) AS IMP1_REG, SUM(tblFacturasRen.IMP2_REG) AS IMP2_REG, " +
                       "tblFacturasRen.COD1_IMP, tblFacturasRen.COD2_IMP, SUM(tblFacturasRen.IMPTO_IMP) AS IMPTO_IMP, tblFacturasRen.TIP_CAM, " +
                       "tblFacturasRen.NUM_MOV, tblFacturasRen.DCTO_GRAL, SUM(tblFacturasRen.PCIO_UNI) AS PCIO_UNI, SUM(tblFacturasRen.IMP_SINDESC) AS IMP_SINDESC, '' AS NUM_LOT, FEC_CAD, " +
                       "tblCatArticulos.DES2_ART as DES1_ART, '0' AS UND_CFDI, 'No Aplica' AS DES_UND " +
                       "FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) " +
                       "WHERE FOLIO_FAC='" + folioSql + "' GROUP BY FOLIO_FAC;");
                }
                else
                    rsFactura = Repository.FillRecordSet(" SELECT tblFacturasRen.* ," +
                                                     "tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, " +
                                                     "tblCatUnidades.DES_UND " +
                                                      "FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades " +
                                                       "ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND " +
                                                        "WHERE FOLIO_FAC='" + folioSql + "'");

                // Loads every customs entry of type FACT for the folio once. Each line then
                // filters this table in memory.
                string sqlPedimentos = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + folioSql + "' AND TIPO = 'FACT'";
                DataTable datosPedimentosAduanas = Repository.FillRecordSet(sqlPedimentos);

                List<Concepto> conceptos = new List<Concepto>();
                foreach (DataRow row in rsFactura.Rows)
                {
                    // A UND_CFDI of "0" later forces the unit text to "No Aplica".
                    descripcionUnidad = row["UND_CFDI"].ToString();
                    Concepto concepto = new Concepto();
                    if (bDescuentoDesglosado)
                    {
                        // With the discount broken out, the sale price is grossed back up by the
                        // general discount. For example, PCIO_VEN 90 with DCTO_GRAL 10 gives 90 /
                        // (100 - 10) * 100 = 100. A DCTO_GRAL of 100 takes the amount before
                        // discount per unit instead.
                        dClave = Convert.ToDecimal(row["DCTO_GRAL"]) == 100 ? Convert.ToDecimal(row["IMP_SINDESC"]) / Convert.ToDecimal(row["CAN_ART"]) :
                            Convert.ToDecimal(row["PCIO_VEN"]) / (Convert.ToDecimal(100) - Convert.ToDecimal(row["DCTO_GRAL"])) * 100;
                        // The importe is the amount before discount, so the discount can be
                        // reported separately.
                        concepto.Importe = Convert.ToDecimal(row["IMP_SINDESC"]);
                    }
                    else
                    {
                        dClave = Convert.ToDecimal(row["PCIO_VEN"]);
                        // Without the breakdown, the importe is price times quantity rounded to 2
                        // places through double. For example, 12.50 times 3 gives 37.50.
                        concepto.Importe = (decimal)Math.Round((double)dClave * Convert.ToDouble(row["CAN_ART"]), 2);
                    }
                    concepto.ValorUnitario = dClave;
                    dImporte += Math.Round(concepto.Importe, 2);
                    // A zero importe is replaced by the unrounded product of price and quantity,
                    // and that product is also added to the running total.
                    if (concepto.Importe == 0)
                    {
                        dImporte += dClave * Convert.ToDecimal(row["CAN_ART"]);
                        concepto.Importe = dClave * Convert.ToDecimal(row["CAN_ART"]);
                    }
                    // An alternate description for this folio, article and movement number is used
                    // only when exactly one row matches. Otherwise the catalogue description is
                    // used, with the lot number and expiry date appended.
                    strSQL = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + folioSql +
                             "' AND COD_ART = '" + TextoSql(row["COD1_ART"]) + "' AND NUM_MOV = " + Convert.ToInt32(row["NUM_MOV"]);
                    DataTable descripcionAlterna = Repository.FillRecordSet(strSQL);
                    if (descripcionAlterna.Rows.Count.Equals(1))
                        concepto.Descripcion = descripcionAlterna.Rows[0]["DESC_ART"].ToString();
                    else
                    {
                        concepto.Descripcion = row["DES1_ART"].ToString();
                        if (row["NUM_LOT"].ToString() != string.Empty)
                            concepto.Descripcion = concepto.Descripcion + " -- No. Lote: " + row["NUM_LOT"];
                        // Only expiry dates later than the fixed cutoff in the code are appended,
                        // formatted as dd/MMM/yyyy.
                        if (row["FEC_CAD"].ToString() != string.Empty)
                            if (Convert.ToDateTime(row["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                                concepto.Descripcion = concepto.Descripcion + " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", row["FEC_CAD"]);
                    }

                    // The text is reversed. While a '%' remains, everything before the first space
                    // after it is cut, and the text is reversed back. In normal order this removes
                    // everything from the start of the last word containing '%' to the end. For
                    // example, "ABC 16% XYZ" becomes "ABC ", and the loop repeats for earlier '%'
                    // words.
                    if (generaGlobal)
                    {
                        string tem = concepto.Descripcion;
                        string temA = FacturacionWeb.ReverseString(tem);
                        while (temA.IndexOf('%') > -1)
                        {
                            int ini = temA.IndexOf('%');
                            int fin = temA.IndexOf(' ', ini);
                            temA = temA.Substring(fin);
                        }
                        tem = FacturacionWeb.ReverseString(temA);
                        concepto.Descripcion = tem;

                        // The header note follows on a new line. Each linked sales note is then
                        // appended as folio($total $subtotal $iva).
                        concepto.Descripcion = concepto.Descripcion + Environment.NewLine + res.Rows[0]["NOTA"].ToString();

                        strSQL = @"SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas 
                                    INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" + folioSql + "';";
                        DataTable notasFacturas = Repository.FillRecordSet(strSQL);
                        foreach (DataRow fila in notasFacturas.Rows)
                        {
                            concepto.Descripcion = concepto.Descripcion + " " + fila["FOLIO_NV"].ToString() + "($" + fila["TOT_DOC"].ToString() + " $" + fila["SUB_DOC"].ToString() + " $" + fila["IVA_DOC"].ToString() + ")";
                        }


                        // Repeats until no double spaces remain, so runs of any length collapse to
                        // one space.
                        while (concepto.Descripcion.Contains("  "))
                            concepto.Descripcion = concepto.Descripcion.Replace("  ", " ");
                    }



                    if (descripcionUnidad.Equals("0"))
                        concepto.Unidad = "No Aplica";
                    else
                    {
                        if (seleccionOpcionInformacionUnidad == 1)
                            concepto.Unidad = row["DES_UND"].ToString().Length > 20 ? row["DES_UND"].ToString().Substring(0, 20) : row["DES_UND"].ToString();
                        else
                            concepto.Unidad = row["COD_UND"].ToString();

                        // An equivalence other than 1 is appended, rounded. For example, EQV_UND
                        // 12 gives "CAJA (12)". Math.Round on decimal rounds halves to even, so
                        // 2.5 shows as 2.
                        if (Convert.ToDecimal(row["EQV_UND"]) != 1)
                            concepto.Unidad = concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(row["EQV_UND"])) + ")";
                    }
                    concepto.Cantidad = Convert.ToDecimal(row["CAN_ART"].ToString());

                    strSQL = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + TextoSql(row["COD1_ART"]) + "' AND COD_UND = '" + TextoSql(row["COD_UND"]) + "'";
                    DataTable claveUnidad = Repository.FillRecordSet(strSQL);
                    // The clave is the barcode for this article and unit when a row exists and its
                    // first column is not an empty string. Otherwise it is the article code.
                    concepto.Clave = !claveUnidad.Rows.Count.Equals(0) && !claveUnidad.Rows[0][0].Equals(string.Empty) ? claveUnidad.Rows[0]["COD_BARRAS"].ToString() : row["COD1_ART"].ToString();
                    // Only the first tax percentage is added here. For example, a unit value of
                    // 100 with IMP1_ART 16 gives 116.
                    concepto.ValorUnitarioConImpuesto = concepto.ValorUnitario +
                                                        concepto.ValorUnitario * Convert.ToDecimal(row["IMP1_ART"]) / 100;
                    concepto.Descuento = Convert.ToDecimal(row["POR_DES"]);

                    // Adds importe times DCTO_GRAL / 100; for example, 100 at 10 adds 10. It uses
                    // the importe before any integrated tax is added below.
                    descuento.TotalDescuento += concepto.Importe *
                                                (Convert.ToDecimal(row["DCTO_GRAL"]) / 100);

                    // The first tax amount is always summed under its code, even when it is zero.
                    // The second tax is summed only when its rate IMP2_ART is positive, so an
                    // unused second tax adds no entry.
                    int codImp1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                    if (!impuestos.ContainsKey(codImp1))
                    {
                        impuestos.Add(codImp1, Convert.ToDecimal(row["IMP1_REG"]));
                    }
                    else
                    {
                        impuestos[codImp1] = impuestos[codImp1] + Convert.ToDecimal(row["IMP1_REG"]);
                    }

                    int codImp2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                    if (!impuestos.ContainsKey(codImp2))
                    {
                        if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                        {
                            impuestos.Add(codImp2, Convert.ToDecimal(row["IMP2_REG"]));
                        }
                    }
                    else
                    {
                        if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                        {
                            impuestos[codImp2] = impuestos[codImp2] + Convert.ToDecimal(row["IMP2_REG"]);
                        }
                    }

                    // A tax flagged INTEGRA_IMP = 1 is folded into the line. Its registered amount
                    // divided by the quantity is added to both unit values, and the whole amount
                    // is added to the importe. For example, IMP1_REG 6 on 3 units adds 2 to each
                    // unit value and 6 to the importe. The same codes are later left out of the
                    // transfers because bIntegra is true for them.
                    var integra = Repository.ExecuteScalar<int>("SELECT COUNT(*) FROM tblImpuestos WHERE COD_IMP = " + codImp1 + " AND INTEGRA_IMP = 1;");
                    if (integra > 0)
                    {
                        concepto.ValorUnitario += Convert.ToDecimal(row["IMP1_REG"].ToString()) / Convert.ToDecimal(row["CAN_ART"]);
                        concepto.ValorUnitarioConImpuesto += Convert.ToDecimal(row["IMP1_REG"].ToString()) / Convert.ToDecimal(row["CAN_ART"]);
                        concepto.Importe += Convert.ToDecimal(row["IMP1_REG"].ToString());
                    }

                    integra = Repository.ExecuteScalar<int>("SELECT COUNT(*) FROM tblImpuestos WHERE COD_IMP = " + codImp2 + " AND INTEGRA_IMP = 1;");
                    if (integra > 0)
                    {
                        concepto.ValorUnitario += Convert.ToDecimal(row["IMP2_REG"].ToString()) / Convert.ToDecimal(row["CAN_ART"]);
                        concepto.ValorUnitarioConImpuesto += Convert.ToDecimal(row["IMP2_REG"].ToString()) / Convert.ToDecimal(row["CAN_ART"]);
                        concepto.Importe += Convert.ToDecimal(row["IMP2_REG"].ToString());
                    }

                    // Customs rows match the line by article code and movement number. Field<int>
                    // casts directly, so NUM_MOV must be stored as a 32-bit integer column.
                    IEnumerable<DataRow> pedimentos = from aduana in datosPedimentosAduanas.AsEnumerable()
                                                      where
                                                      aduana.Field<string>("COD1_ART") == row["COD1_ART"].ToString() &&
                                                      aduana.Field<int>("NUM_MOV") == Convert.ToInt32(row["NUM_MOV"])
                                                      select aduana;

                    List<InformacionAduanal> infoAduanaList = new List<InformacionAduanal>();
                    if (pedimentos.Any())
                    {
                        DataTable aduanas = pedimentos.CopyToDataTable();
                        foreach (DataRow fila in aduanas.Rows)
                        {
                            var infoAduana = new InformacionAduanal();
                            infoAduana.FechaPedimento = Convert.ToDateTime(fila["FECHA"].ToString()).Date;
                            infoAduana.NombreAduana = fila["ADUANA"].ToString();
                            infoAduana.NumeroPedimento = fila["PEDIMENTO"].ToString();

                            infoAduanaList.Add(infoAduana);
                        }
                    }
                    // Lines without customs data get an empty list, not null.
                    concepto.InformacionDeAduana = infoAduanaList;

                    conceptos.Add(concepto);
                }
                vFactura.Conceptos = conceptos;
            }
            else
            {
                List<Concepto> conceptos = new List<Concepto>();

                // For returns, PCIO_NETO is a line total, so the unit value is PCIO_NETO /
                // CAN_DEV; for example, 300 / 3 = 100. A CAN_DEV of zero throws
                // DivideByZeroException.
                if (strTipoDocto == "4")
                {
                    descripcionUnidad = "";
                    seleccionOpcionInformacionUnidad = parametrosGenerales.FacturaDescripcionUnidad;

                    rsFactura = Repository.FillRecordSet(" SELECT tblRenDevolucion.* ," +
                                                     "tblCatArticulos.DES1_ART, tblCatArticulos.UND_CFDI, " +
                                                     "tblCatUnidades.DES_UND " +
                                                      "FROM (tblRenDevolucion INNER JOIN tblCatArticulos ON tblRenDevolucion.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades " +
                                                       "ON tblRenDevolucion.COD_UND = tblCatUnidades.COD_UND " +
                                                        "WHERE FOL_DEV='" + folioSql + "'");

                    List<Concepto> conceptosdev = new List<Concepto>();
                    foreach (DataRow row in rsFactura.Rows)
                    {
                        descripcionUnidad = row["UND_CFDI"].ToString();
                        Concepto concepto = new Concepto();

                        dClave = Convert.ToDecimal(row["PCIO_NETO"]) / Convert.ToDecimal(row["CAN_DEV"]);
                        concepto.ValorUnitario = dClave;
                        dImporte += dClave * Convert.ToDecimal(row["CAN_DEV"]);
                        concepto.Importe = dClave * Convert.ToDecimal(row["CAN_DEV"]);
                        strSQL = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + folioSql +
                                 "' AND COD_ART = '" + TextoSql(row["COD1_ART"]) + "' AND NUM_MOV = " + Convert.ToInt32(row["NUM_MOV"]);

                        // Any non-empty scalar wins here, and no lot or expiry text is added.
                        // Return lines also skip the barcode lookup, customs data, discount and
                        // tax integration, and their clave is always the article code.
                        var temDescripcionAlterna = Repository.ExecuteScalar<string>(strSQL);
                        if (!string.IsNullOrEmpty(temDescripcionAlterna))
                            concepto.Descripcion = temDescripcionAlterna;
                        else
                            concepto.Descripcion = row["DES1_ART"].ToString();

                        if (descripcionUnidad.Equals("0"))
                            concepto.Unidad = "No Aplica";
                        else
                        {
                            if (seleccionOpcionInformacionUnidad == 1)
                                concepto.Unidad = row["DES_UND"].ToString().Length > 20 ? row["DES_UND"].ToString().Substring(0, 20) : row["DES_UND"].ToString();
                            else
                                concepto.Unidad = row["COD_UND"].ToString();

                            if (Convert.ToDecimal(row["EQV_UND"]) != 1)
                                concepto.Unidad = concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(row["EQV_UND"])) +
                                                  ")";
                        }
                        concepto.Cantidad = Convert.ToDecimal(row["CAN_DEV"].ToString());
                        concepto.Clave = row["COD1_ART"].ToString();

                        int codImp1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                        if (!impuestos.ContainsKey(codImp1))
                        {
                            impuestos.Add(codImp1, Convert.ToDecimal(row["IMP1_REG"]));
                        }
                        else
                        {
                            impuestos[codImp1] = impuestos[codImp1] + Convert.ToDecimal(row["IMP1_REG"]);
                        }

                        int codImp2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                        if (!impuestos.ContainsKey(codImp2))
                        {
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                impuestos.Add(codImp2, Convert.ToDecimal(row["IMP2_REG"]));
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                impuestos[codImp2] = impuestos[codImp2] + Convert.ToDecimal(row["IMP2_REG"]);
                            }
                        }
                        conceptos.Add(concepto);
                    }
                    vFactura.Conceptos = conceptos;
                }
                else
                {
                    // With no detail rows, a single quantity-1 concept is built from the header
                    // SUB_DOC, with the description of the document's concept code. With detail
                    // rows, each row becomes its own quantity-1 concept.
                    rsFactura = Repository.FillRecordSet("SELECT * FROM tblRenCargosAbonos WHERE FOL_GRL = '" + folioSql + "'");
                    if (rsFactura.Rows.Count == 0)
                    {
                        Concepto concepto = new Concepto();

                        dClave = Convert.ToDecimal(res.Rows[0]["SUB_DOC"].ToString());
                        concepto.ValorUnitario = dClave;
                        dImporte += dClave;
                        concepto.Importe = dClave;
                        concepto.Descripcion = Repository.ExecuteScalar<string>("SELECT DES_CON FROM tblConceptos INNER JOIN TBLENCCARGOSABONOS on tblConceptos.COD_CON = TBLENCCARGOSABONOS.COD_CON WHERE TBLENCCARGOSABONOS.FOL_GRL='" + folioSql + "'");
                        concepto.Unidad = "PZA";

                        concepto.Cantidad = 1;
                        concepto.Clave = "0";
                        conceptos.Add(concepto);
                    }
                    else
                    {
                        foreach (DataRow dRow in rsFactura.Rows)
                        {
                            var concept = new Concepto();
                            // Each detail row subtracts its share of the header's IVA_DOC. For
                            // example, rows of 116 and 58 with a header of 174 and IVA 24 give 100
                            // and 50.
                            decimal ivaEncabezado = Convert.ToDecimal(res.Rows[0]["IVA_DOC"]);
                            concept.Importe = Convert.ToDecimal(dRow["IMP_DOC"].ToString()) - (ivaEncabezado == 0 ? 0 : Math.Round(Convert.ToDecimal(dRow["IMP_DOC"]) * ivaEncabezado / Convert.ToDecimal(res.Rows[0]["TOT_DOC"]), 2));
                            concept.ValorUnitario = concept.Importe;

                            concept.Descripcion = dRow["CON_CEP"].ToString() + " - " + dRow["CON_GRL"].ToString();
                            concept.Unidad = "PZA";
                            concept.Cantidad = 1;
                            concept.Clave = "0";
                            conceptos.Add(concept);
                            dImporte += concept.Importe;
                        }
                    }

                    vFactura.Conceptos = conceptos;
                }
            }


            // Both conditions must hold, so a positive discount with the breakdown switched off is
            // not sent.
            if ((descuento.TotalDescuento > 0) && (bDescuentoDesglosado))
                vFactura.InformacionDeDescuento = descuento;

            // With the breakdown, the header discount is added back. For example, SUB_DOC 90,
            // DES_CLI 10 and IMPTO_INT 0 give 100; without the breakdown the result is 90.
            if (bDescuentoDesglosado)
                vFactura.SubTotal = Convert.ToDecimal(res.Rows[0]["SUB_DOC"]) + Convert.ToDecimal(res.Rows[0]["DES_CLI"]) + Convert.ToDecimal(res.Rows[0]["IMPTO_INT"]);
            else
                vFactura.SubTotal = Convert.ToDecimal(res.Rows[0]["SUB_DOC"]) + Convert.ToDecimal(res.Rows[0]["IMPTO_INT"]);

            strSQL = "";
            // The issuer comes from the cache for the header's company code. Returns and
            // charges/credits always pass company 1.
            vFactura.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", res.Rows[0]["COD_EMPRESA"].ToString());

            // Cliente
            strSQL = string.Empty;
            // Inner joins to city, state and country mean that a customer missing any of them
            // returns no rows, and the Rows[0] reads below then throw.
            strSQL =
                "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, " +
                "tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT " +
                        @"FROM tblCatClientes
                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST
                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS" +
                        " WHERE COD_CLI = '" + TextoSql(res.Rows[0]["COD_CLI"]) + "'";
            rsFactura = Repository.FillRecordSet(strSQL);
            var receptor = new Receptor();
            receptor.RazonSocial = rsFactura.Rows[0]["NOM_CLI"].ToString();
            receptor.RFC = rsFactura.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            receptor.Email = strEmails;
            var domicilio = new DomicilioFiscal();
            domicilio.Calle = rsFactura.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code or interior number becomes null instead of an empty string.
            // Localidad falls back to the city when the municipality is empty.
            domicilio.CodigoPostal = string.IsNullOrEmpty(rsFactura.Rows[0]["COP_CLI"].ToString()) ? null : rsFactura.Rows[0]["COP_CLI"].ToString();
            domicilio.Colonia = rsFactura.Rows[0]["COL_CLI"].ToString();
            domicilio.Ciudad = rsFactura.Rows[0]["DES_CID"].ToString();
            domicilio.Localidad = string.IsNullOrEmpty(rsFactura.Rows[0]["MUN_CID"].ToString()) ? rsFactura.Rows[0]["DES_CID"].ToString() : rsFactura.Rows[0]["MUN_CID"].ToString();
            domicilio.EntidadFederativa = rsFactura.Rows[0]["DES_EST"].ToString();
            domicilio.Pais = rsFactura.Rows[0]["DES_PAIS"].ToString();
            domicilio.NumeroExterior = rsFactura.Rows[0]["NUM_EXT"].ToString();
            domicilio.NumeroInterior = string.IsNullOrEmpty(rsFactura.Rows[0]["NUM_INT"].ToString()) ? null : rsFactura.Rows[0]["NUM_INT"].ToString();
            receptor.Domicilio = domicilio;
            vFactura.Receptor = receptor;

            var impuestos2 = new Impuestos();
            Decimal ivaDoc = 0;
            List<ImpuestoTranslado> Traslados = new List<ImpuestoTranslado>();
            List<ImpuestoRetencion> Retenciones = new List<ImpuestoRetencion>();
            ImpuestosLocales ImpuestosLocales = null;
            List<ImpuestosLocalesTrasladosLocales> TrasladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
            List<ImpuestosLocalesRetencionesLocales> RetencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();
            if (bExisteInfoAdicional) // el resultodo se obtuvo en el select de Secion "Cambios para Facturas de Servicio"
            {
                // Only row 0 is read. It carries a first tax, the IVA and ISR withholdings, and a
                // second tax with its own type.
                DataTable resTSer = Repository.FillRecordSet(
                    "SELECT TI.DES_TIPO, TS.COD_IMPTO, TS.PORC_IMPTO, TS.IMP_IMPTO, TS.COD_IMPTO2, TS.PORC_IMPTO2, TS.IMP_IMPTO2, TS.PORC_RETIVA, TS.IMP_RETIVA, TS.PORC_RETISR, TS.IMP_RETISR, T1.TIPO_IMP, T2.TIPO_IMP AS TIPO_IMP2, T2.DES_IMP AS DES_TIPO2, TI2.DES_TIPO AS TIPOIMP2 " +
                     @"FROM ((( tblFacturasServ AS TS JOIN tblImpuestos AS T1 ON TS.COD_IMPTO = T1.COD_IMP) " +
                     "JOIN tblTipoImpuesto AS TI ON T1.TIPO_IMP = TI.COD_TIPO) " +
                     "JOIN tblImpuestos AS T2 ON T2.COD_IMP = TS.COD_IMPTO2) " +
                     "JOIN tblTipoImpuesto AS TI2 ON T2.TIPO_IMP = TI2.COD_TIPO " +
                     "WHERE FOLIO_FAC = '" + folioSql + "'");

                ImpuestoTranslado Traslado = new ImpuestoTranslado();

                // An EXENTO first tax adds neither a transfer nor withholdings. The tax type is
                // parsed from DES_TIPO ignoring case, so the text must match a TipoImpTranslados
                // name or Enum.Parse throws.
                if (resTSer.Rows[0]["DES_TIPO"].ToString() != "EXENTO")
                {

                    Traslado.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO"].ToString());
                    Traslado.Nombre = resTSer.Rows[0]["DES_TIPO"].ToString() + " " + Convert.ToInt32(resTSer.Rows[0]["PORC_IMPTO"]) + "%";
                    Traslado.Tasa = Convert.ToDecimal(resTSer.Rows[0]["PORC_IMPTO"].ToString());
                    Traslado.TipoImpuesto = (TipoImpTranslados)Enum.Parse(typeof(TipoImpTranslados), resTSer.Rows[0]["DES_TIPO"].ToString(), true);
                    // Only positive amounts are listed, both here and for the two withholdings
                    // that follow.
                    if (Traslado.Importe > 0)
                        Traslados.Add(Traslado);

                    ImpuestoRetencion Retencion = new ImpuestoRetencion();
                    Retencion.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_RETIVA"].ToString());
                    Retencion.Nombre = "IVA " + Convert.ToInt32(resTSer.Rows[0]["PORC_RETIVA"]) + "%";
                    // Parsing "1" (and "0" below) yields the enum member with that numeric value,
                    // not a named lookup.
                    Retencion.TipoImpuesto = (TipoImpRetenidos)Enum.Parse(typeof(TipoImpRetenidos), "1");
                    if (Retencion.Importe > 0)
                        Retenciones.Add(Retencion);

                    ImpuestoRetencion Retencion2 = new ImpuestoRetencion();
                    Retencion2.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_RETISR"].ToString());
                    Retencion2.Nombre = "ISR " + Convert.ToInt32(resTSer.Rows[0]["PORC_RETISR"]) + "%";
                    Retencion2.TipoImpuesto = (TipoImpRetenidos)Enum.Parse(typeof(TipoImpRetenidos), "0");
                    if (Retencion2.Importe > 0)
                        Retenciones.Add(Retencion2);
                }

                // A local second tax goes only to the local transfers complement, never to the
                // federal lists.
                if (resTSer.Rows[0]["TIPO_IMP2"].ToString() == "3") //Impuesto local
                {
                    if (ImpuestosLocales == null) ImpuestosLocales = new ImpuestosLocales();

                    ImpuestosLocalesTrasladosLocales localTraslado = new ImpuestosLocalesTrasladosLocales();
                    localTraslado.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO2"].ToString());
                    localTraslado.ImpLocTrasladado = resTSer.Rows[0]["DES_TIPO2"].ToString();
                    localTraslado.TasadeTraslado = Convert.ToDecimal(resTSer.Rows[0]["PORC_IMPTO2"].ToString());

                    TrasladosLocales.Add(localTraslado);
                }
                else if (resTSer.Rows[0]["TIPOIMP2"].ToString() != "EXENTO")
                {
                    // A second IVA tax is merged into an existing transfer with the same rate.
                    // Otherwise it is added as a new entry named after the first tax's DES_TIPO,
                    // and only when its amount is positive.
                    if (resTSer.Rows[0]["DES_TIPO2"].ToString().Contains("IVA"))
                    {
                        bool agregado = false;
                        ImpuestoTranslado impuestoTra = new ImpuestoTranslado();
                        foreach (ImpuestoTranslado traslado in Traslados)
                        {
                            impuestoTra = traslado;
                            if (impuestoTra.Tasa == Convert.ToDecimal(resTSer.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                agregado = true;
                                impuestoTra.Importe += Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO2"]);
                                break;
                            }
                        }

                        if (!agregado)
                        {
                            ImpuestoTranslado Traslado2 = new ImpuestoTranslado();
                            Traslado2.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO2"].ToString());
                            Traslado2.Nombre = resTSer.Rows[0]["DES_TIPO"].ToString() + " " + Convert.ToInt32(resTSer.Rows[0]["PORC_IMPTO2"]) + "%";
                            Traslado2.Tasa = Convert.ToDecimal(resTSer.Rows[0]["PORC_IMPTO2"].ToString());
                            Traslado2.TipoImpuesto = (TipoImpTranslados)Enum.Parse(typeof(TipoImpTranslados), resTSer.Rows[0]["TIPOIMP2"].ToString(), true);
                            if (Traslado2.Importe > 0)
                                Traslados.Add(Traslado2);
                        }
                    }

                    // A second ISR tax is merged into a withholding whose name starts with the
                    // same three letters and contains the rate text. Otherwise a new withholding
                    // is built from the first three letters of DES_TIPO2.
                    if (resTSer.Rows[0]["DES_TIPO2"].ToString().Contains("ISR"))
                    {
                        bool agregado = false;
                        foreach (ImpuestoRetencion impuesto in Retenciones)
                        {
                            if (impuesto.Nombre.Substring(0, 3).Contains(resTSer.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3)) && impuesto.Nombre.Contains(resTSer.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                agregado = true;
                                impuesto.Importe += Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO2"]);
                                break;
                            }
                        }
                        if (!agregado)
                        {
                            if (resTSer.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                ImpuestoRetencion Retencion2 = new ImpuestoRetencion();
                                Retencion2.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO2"].ToString());
                                Retencion2.Nombre = "IVA " + Convert.ToInt32(resTSer.Rows[0]["PORC_IMPTO2"]) + "%";
                                Retencion2.TipoImpuesto = (TipoImpRetenidos)Enum.Parse(typeof(TipoImpRetenidos), "1");
                                if (Retencion2.Importe > 0)
                                    Retenciones.Add(Retencion2);
                            }
                            if (resTSer.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                ImpuestoRetencion Retencion2 = new ImpuestoRetencion();
                                Retencion2.Importe = Convert.ToDecimal(resTSer.Rows[0]["IMP_IMPTO2"].ToString());
                                Retencion2.Nombre = "ISR " + Convert.ToInt32(resTSer.Rows[0]["PORC_IMPTO2"]) + "%";
                                Retencion2.TipoImpuesto = (TipoImpRetenidos)Enum.Parse(typeof(TipoImpRetenidos), "0");
                                if (Retencion2.Importe > 0)
                                    Retenciones.Add(Retencion2);
                            }
                        }
                    }
                }
            }
            else
            {
                // Each accumulated code is read from the catalogue, and a code with no catalogue
                // row makes Rows[0] throw. Type 3 becomes a local transfer. EXENTO and integrated
                // taxes are dropped, since they are already inside the concepts. The rest become
                // transfers at the catalogue rate.
                foreach (KeyValuePair<int, decimal> dic in impuestos)
                {
                    var rsExisteTabla = Repository.FillRecordSet("SELECT DES_TIPO,POR_IMP,INTEGRA_IMP,TIPO_IMP,DES_IMP FROM tblImpuestos " +
                                                                 " JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO " +
                        "WHERE COD_IMP = " + dic.Key.ToString());
                    if (rsExisteTabla.Rows[0]["TIPO_IMP"].ToString() == "3") //Tipo_IMP = 3, es Impuesto Local
                    {
                        if (ImpuestosLocales == null) ImpuestosLocales = new ImpuestosLocales();
                        ImpuestosLocalesTrasladosLocales localTraslado = new ImpuestosLocalesTrasladosLocales();
                        localTraslado.Importe = dic.Value;
                        localTraslado.ImpLocTrasladado = rsExisteTabla.Rows[0]["DES_IMP"].ToString();
                        localTraslado.TasadeTraslado = Convert.ToDecimal(rsExisteTabla.Rows[0]["POR_IMP"].ToString());
                        TrasladosLocales.Add(localTraslado);
                    }
                    else
                    {
                        bool bIntegra;
                        if (rsExisteTabla.Rows[0]["DES_TIPO"].ToString() != "EXENTO")
                            bIntegra = Math.Abs(Convert.ToInt32(rsExisteTabla.Rows[0]["INTEGRA_IMP"])).Equals(1);
                        else
                            bIntegra = true;

                        if (!bIntegra)
                        {
                            var impuesto = new ImpuestoTranslado();
                            impuesto.Importe = dic.Value;
                            impuesto.Nombre = rsExisteTabla.Rows[0]["DES_TIPO"].ToString();
                            impuesto.Tasa = Convert.ToDecimal(rsExisteTabla.Rows[0]["POR_IMP"].ToString());
                            impuesto.TipoImpuesto = (TipoImpTranslados)Enum.Parse(typeof(TipoImpTranslados), rsExisteTabla.Rows[0]["DES_TIPO"].ToString(), true);
                            Traslados.Add(impuesto);
                        }
                    }

                }
                // This path always adds one ISR withholding of 0, so Retenciones is never empty
                // here.
                ImpuestoRetencion imp = new ImpuestoRetencion();
                imp.Importe = Convert.ToDecimal(0);
                imp.Nombre = "ISR";
                imp.TipoImpuesto = TipoImpRetenidos.ISR;
                List<ImpuestoRetencion> Retenciones2 = new List<ImpuestoRetencion>();
                Retenciones.Add(imp);
            }

            // Charges and credits replace all transfers with a single IVA entry taken from the
            // header. When POR_IMP is 0 the rate is derived. For example, IMP_DOC 116 and IVA_DOC
            // 16 give 11600 / 100 - 100 = 16. The (decimal) casts require these columns to come
            // back as decimal values.
            if (strTipoDocto == "2")
            {
                DataTable tablaDatos;
                if (strTipoDocto == "2")
                    tablaDatos = Repository.FillRecordSet("SELECT IMP_DOC, IVA_DOC, POR_IMP FROM tblEncCargosAbonos WHERE FOL_GRL = '" + folioSql.Trim() + "'");
                else
                    tablaDatos = new DataTable("tblEncDevolucion");

                if (tablaDatos.Rows.Count > 0)
                {
                    Traslados.Clear();
                    ImpuestoTranslado ivaObj = new ImpuestoTranslado();
                    ivaObj.Nombre = "IVA";
                    if (Convert.ToDecimal(tablaDatos.Rows[0]["POR_IMP"]).Equals(0))
                        ivaObj.Tasa = Math.Round(Convert.ToDecimal(((decimal)tablaDatos.Rows[0]["IMP_DOC"] * 100) / ((decimal)tablaDatos.Rows[0]["IMP_DOC"] - (decimal)tablaDatos.Rows[0]["IVA_DOC"]) - 100), 0);
                    else
                        ivaObj.Tasa = Convert.ToDecimal(tablaDatos.Rows[0]["POR_IMP"]);
                    ivaObj.TipoImpuesto = (TipoImpTranslados)Enum.Parse(typeof(TipoImpTranslados), "0");
                    ivaObj.Importe = Convert.ToDecimal(tablaDatos.Rows[0]["IVA_DOC"].ToString());
                    Traslados.Add(ivaObj);
                    ivaDoc += ivaObj.Importe;
                }
            }

            // The totals are summed before the merge below, so they include zero amounts and
            // entries that are later combined.
            impuestos2.TotalImpuestosTransladados = Traslados.Sum(P => P.Importe);
            impuestos2.TotalImpuestosRetenidos = Retenciones.Sum(P => P.Importe);
            List<ImpuestoTranslado> impuestosTraslados = new List<ImpuestoTranslado>();
            // Transfers sharing rate and type are merged, and only positive amounts start a new
            // entry. For example, two IVA 16 entries of 10 and 6 become one entry of 16. New
            // objects are created, so merging never changes the entries in Traslados.
            foreach (ImpuestoTranslado impuestoFactura in Traslados)
            {
                ImpuestoTranslado impuestoTemporal = impuestoFactura;
                bool traslado = false;
                foreach (ImpuestoTranslado impuestoAcumulado in impuestosTraslados)
                {
                    if (impuestoAcumulado.Tasa.Equals(impuestoTemporal.Tasa) && impuestoAcumulado.TipoImpuesto.Equals(impuestoTemporal.TipoImpuesto))
                    {
                        impuestoAcumulado.Importe += impuestoTemporal.Importe;
                        traslado = true;
                        break;
                    }
                }
                if (!traslado)
                {
                    if (impuestoTemporal.Importe > 0)
                    {
                        impuestosTraslados.Add(
                            new ImpuestoTranslado()
                            {
                                Importe = impuestoTemporal.Importe,
                                Nombre = impuestoTemporal.Nombre,
                                Tasa = impuestoTemporal.Tasa,
                                TipoImpuesto = impuestoTemporal.TipoImpuesto
                            }
                        );
                    }
                }
            }
            impuestos2.Transladados = impuestosTraslados;

            List<ImpuestoRetencion> impuestosRetenciones = new List<ImpuestoRetencion>();
            // Withholdings are passed on unmerged, including the zero ISR entry from the
            // non-service path.
            impuestosRetenciones = Retenciones;
            impuestos2.Retenciones = impuestosRetenciones;

            vFactura.Impuestos = impuestos2;


            var Componente = new Complemento();
            // Every add to TrasladosLocales is preceded by creating ImpuestosLocales, so it is not
            // null here when local transfers exist. Local withholdings are attached only when
            // their total is positive.
            if (TrasladosLocales.Count > 0 || RetencionesLocales.Count > 0)
            {
                ImpuestosLocales.TotaldeTraslados = TrasladosLocales.Sum(P => P.Importe);
                ImpuestosLocales.TotaldeRetenciones = RetencionesLocales.Sum(P => P.Importe);

                ImpuestosLocales.TrasladosLocales = TrasladosLocales;
                if (ImpuestosLocales.TotaldeRetenciones>0) ImpuestosLocales.RetencionesLocales = RetencionesLocales;

                Componente.Complementos.Add(ImpuestosLocales);
                vFactura.Complemento = Componente;
            }

            // The currency is always code 1. Its exchange rate is then replaced by whatever
            // TomarTipoDeCambioDeArchivoIni returns for it.
            strSQL = "SELECT DES_MON,TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            DataTable tipoCambioRow = Repository.FillRecordSet(strSQL);

            vFactura.Moneda = tipoCambioRow.Rows[0]["DES_MON"].ToString();
            vFactura.TipoDeCambio = Convert.ToDecimal(tipoCambioRow.Rows[0]["TIP_CAM"]);

            vFactura.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(vFactura.TipoDeCambio);


            vFactura.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";

            //Cambios para la facturas de servicio
            if (bExisteInfoAdicional)
            {
                // Service invoices take the payment method and account from their own payment
                // form. An empty method becomes "99" and an empty account becomes "No
                // Identificado", and the metodoPago and cuentaPago arguments are not used.
                strSQL = "SELECT SAT_MPAGO, NUM_CTA FROM tblFacturasServ JOIN tblFormasPago ON tblFacturasServ.MET_PAGO = tblFormasPago.COD_FRP WHERE FOLIO_FAC = '" + folioSql + "';";
                DataTable resTSer = Repository.FillRecordSet(strSQL);

                vFactura.MetodoDePago = resTSer.Rows[0]["SAT_MPAGO"].ToString();
                if (vFactura.MetodoDePago.Trim().Equals(string.Empty)) vFactura.MetodoDePago = "99";
                vFactura.NumeroCuentaPago = resTSer.Rows[0]["NUM_CTA"].ToString().Trim();
                if (vFactura.NumeroCuentaPago.Equals(string.Empty)) vFactura.NumeroCuentaPago = "No Identificado";
                      
            }
            else
            {
                //Cambio para mostrar los datos de Pago cuando se elije otro tipo del diálogo
                if (!string.IsNullOrEmpty(metodoPago))
                {
                    vFactura.MetodoDePago = metodoPago;
                }
                else
                {
                    switch (strTipoDocto)
                    {
                        case "1":
                            vFactura.TipoDeComprobante = TipoComprobante.ingreso;
                            strSQL = @"(SELECT DISTINCT tblFormasPago.SAT_MPAGO, SUM(IMP_MBA) AS SUMATORIA
                                 FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)
                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP
                                 WHERE FOLIO_FACT = '" + folioSql + "' GROUP BY tblFormasPago.SAT_MPAGO ORDER BY SUMATORIA DESC) ";
                            break;
                        case "2":
                        case "3":
                            strSQL = @"(SELECT DISTINCT tblFormasPago.SAT_MPAGO, SUM(IMP_MBA) AS SUMATORIA
                                 FROM (tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC)
                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP
                                 WHERE tblEncCargosAbonos.FOL_GRL = '" + folioSql + "' GROUP BY tblFormasPago.SAT_MPAGO ORDER BY SUMATORIA DESC) ";
                            break;
                        case "4":
                            strSQL = @"(SELECT DISTINCT tblFormasPago.SAT_MPAGO, SUM(IMP_MBA) AS SUMATORIA
                                 FROM (tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC)
                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP
                                 WHERE FOL_DEV = '" + folioSql + "' GROUP BY tblFormasPago.SAT_MPAGO ORDER BY SUMATORIA DESC) ";
                            break;
                    }
                        
                    DataTable temporal = Repository.FillRecordSet(strSQL);
                    vFactura.MetodoDePago = string.Empty;
                    for (int i = 0; i < temporal.Rows.Count; i++)
                        vFactura.MetodoDePago += (vFactura.MetodoDePago != string.Empty ? "," : "") + temporal.Rows[i]["SAT_MPAGO"].ToString();                    
                }

                
                // An empty or blank method, from either source, falls back to "99".
                if (vFactura.MetodoDePago.Trim().Equals(string.Empty)) vFactura.MetodoDePago = "99";



                // When the caller passed a method, the caller's account is used, or "No
                // Identificado" without one. Otherwise the account of the largest non-cash payment
                // is used.
                if (!string.IsNullOrEmpty(metodoPago))
                {
                    if (!string.IsNullOrEmpty(cuentaPago))
                    {
                        vFactura.NumeroCuentaPago = cuentaPago;
                    }
                    else
                    {
                        vFactura.NumeroCuentaPago = "No Identificado";
                    }
                }
                else
                {
                    switch (strTipoDocto)
                    {
                        case "1":
                            vFactura.TipoDeComprobante = TipoComprobante.ingreso;
                            strSQL = @"SELECT tblAuxCaja.CTA_PAGO
                                 FROM tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC                                 
                                 WHERE FOLIO_FACT = '" + folioSql + "' AND tblAuxCaja.CTA_PAGO <> '' AND tblAuxCaja.COD_FRP<>1 ORDER BY IMP_MBA DESC"; //FRP=1 es efectivo
                            break;
                        case "2":
                        case "3":
                            strSQL = @"SELECT tblAuxCaja.CTA_PAGO
                                 FROM tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC                                 
                                 WHERE tblEncCargosAbonos.FOL_GRL = '" + folioSql + "' AND tblAuxCaja.CTA_PAGO <> '' AND tblAuxCaja.COD_FRP<>1 ORDER BY IMP_MBA DESC"; //FRP=1 es efectivo
                            break;
                        case "4":
                            strSQL = @"SELECT tblAuxCaja.CTA_PAGO
                                 FROM tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC                                 
                                 WHERE FOL_DEV = '" + folioSql + "' AND tblAuxCaja.CTA_PAGO <> '' AND tblAuxCaja.COD_FRP<>1 ORDER BY IMP_MBA DESC"; //FRP=1 es efectivo
                            break;
                    }

                    DataTable tableRes;

                    tableRes = Repository.FillRecordSet(strSQL);
                    // The account is used only when a row exists, its first column is not an empty
                    // string and its text has at least 4 characters; otherwise "No Identificado".
                    vFactura.NumeroCuentaPago = !tableRes.Rows.Count.Equals(0) && !tableRes.Rows[0][0].Equals(string.Empty) && tableRes.Rows[0][0].ToString().Length >= 4 ? tableRes.Rows[0]["CTA_PAGO"].ToString() : "No Identificado";
                }
            }


            // The place of issue always comes from company 1, or "No Identificado" when it is
            // missing or empty.
            strSQL = "SELECT DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable rsLugarEx = Repository.FillRecordSet(strSQL);
            vFactura.LugarDeExpedicion = !rsLugarEx.Rows.Count.Equals(0) && !rsLugarEx.Rows[0][0].Equals(string.Empty) ? rsLugarEx.Rows[0]["DES_EXPED"].ToString() : "No Identificado";

            vFactura.TipoMonedaAbrev = tipoCambioRow.Rows[0]["ABREVIA"].ToString();
            vFactura.NotaFactura = res.Rows[0]["NOTA"].ToString();

            // Filled only when imprimirNotasVenta is set. A global invoice leaves it empty because
            // its notes are already in the concept text. Every other type, returns included, lists
            // the distinct referenced folios from the charge/credit detail for this folio.
            List<string> notalNotasVenta = new List<string>();
            if (imprimirNotasVenta)
            {
                switch (strTipoDocto)
                {
                    case "1":
                        if (generaGlobal)
                            break;
                        strSQL = @"SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas 
                                    INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" + folioSql + "';";
                        DataTable notasFacturas = Repository.FillRecordSet(strSQL);
                        foreach (DataRow fila in notasFacturas.Rows)
                            notalNotasVenta.Add(fila["FOLIO_NV"].ToString() + "($" + fila["TOT_DOC"].ToString() + " $" + fila["SUB_DOC"].ToString() + " $" + fila["IVA_DOC"].ToString() + ")");
                        break;

                    default:
                        strSQL = @"SELECT DISTINCT tblRenCargosAbonos.FOL_REF AS FOLIO_NV
                                FROM tblEncCargosAbonos JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC = tblRenCargosAbonos.FOL_DOC 
                                WHERE tblEncCargosAbonos.FOL_GRL = '" + folioSql + "'";

                        notasFacturas = Repository.FillRecordSet(strSQL);
                        foreach (DataRow fila in notasFacturas.Rows)
                            notalNotasVenta.Add(fila["FOLIO_NV"].ToString());
                        break;
                }


            }

            vFactura.NotaDeVentas = notalNotasVenta;

            // Restored only on this normal path; the request is complete at this point.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return vFactura;
        }

        /// <summary>
        /// Turns any cell value into SQL text with single quotes doubled; for example, it's becomes
        /// it''s. A null or DBNull value gives an empty string.
        /// </summary>
        private static string TextoSql(object valor)
        {
            return (Convert.ToString(valor) ?? string.Empty).Replace("'", "''");
        }
    }
}
