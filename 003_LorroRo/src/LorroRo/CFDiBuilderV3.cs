/*
 * Turns a folio stored in the local sales tables into an electronic tax document request, then
 * drives that request through building, validation, pre-invoicing, preview, stamping and storage.
 * Each public Generar method puts "0" in front of its byte document type, chooses whether totals
 * are validated and whether the preview is skipped, and hands a builder delegate to Timbrar.
 * Timbrar calls the base class's Construir and Prefacturar and writes the QR image when the
 * process succeeds. GeneraFactura_PACIFIC reads the header, lines, taxes, client, currency and
 * related documents with SQL built from strings, and fills one CFDiRequestV3. The public
 * strErrorMessage, strRespuestaXML and advance fields hand the outcome of the last call back to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Data;
using System.Windows.Forms;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Kept so that every per-line Repository built while the concepts are assembled opens the
        /// same DSN as the base class.
        /// </summary>
        private readonly string _connectionStringDSN;
        /// <summary>
        /// Attendance connection string as received. It may be empty. Unlike _databaseHelper, the
        /// per-line repositories get it unchanged.
        /// </summary>
        private readonly string _connectionStringAsistencia;
        /// <summary>
        /// Built in the constructor with the attendance string when one is given, or with the DSN
        /// string otherwise.
        /// </summary>
        private readonly DatabaseHelper _databaseHelper;
        /// <summary>
        /// Run on every request that Construir builds. Its second argument turns total checks on:
        /// true for invoices, advances, INE and payroll, false for payment complements and
        /// transfers.
        /// </summary>
        private readonly ICFDiValidatorV3 _cfDiValidatorV3;
        private string activeDir = string.Empty;

        /// <summary>Message of the last failure, for the caller.</summary>
        public string strErrorMessage = "";
        /// <summary>Stamped XML of the last document, or the error record.</summary>
        public string strRespuestaXML = "";
        /// <summary>Set by an invoice that applies an advance: its advance note is issued next.</summary>
        public bool boolGenerarCFDIAnticipo;
        /// <summary>
        /// Written together with boolGenerarCFDIAnticipo, and only when a type 1 invoice has a
        /// substitute folio or related advances. It holds that invoice's folio.
        /// </summary>
        public string strAnticipos_FolioFactura;

        /// <summary>
        /// Hands both connection strings to the base class first, so this.Repository is ready
        /// before any builder runs.
        /// </summary>
        public CFDiBuilderV3(string connectionStringDSN, string connectionStringAsistencia)
            : base(connectionStringDSN, connectionStringAsistencia)
        {
            _connectionStringDSN = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
            // A null or empty attendance string makes the helper use the DSN connection for both
            // of its roles.
            _databaseHelper = new DatabaseHelper(connectionStringDSN, string.IsNullOrEmpty(connectionStringAsistencia) ? connectionStringDSN : connectionStringAsistencia);
            _cfDiValidatorV3 = new CFDiValidatorV3();
        }

        /// <summary>
        /// Keeps the base signature. It forwards with integrarImptos and desglozarIEPS both false,
        /// so callers of the base method always get the invoice path without IEPS breakdown.
        /// </summary>
        public override bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado,
            byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            // The two trailing false values select the overload declared with "new", not this
            // override, because they match its extra bool parameters.
            return Generar(strFacturaFolio, strTipoDocto, strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, bOrigenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false);
        }

        /// <summary>
        /// Issues the invoice (1), return (4) or charge/credit document of a folio. bOrigenDatos is
        /// not used by this version.
        /// </summary>
        public new bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado,
            byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglozarIEPS)
        {
            // The byte type becomes a two-character code: 1 gives "01", 4 gives "04" and 0 gives
            // "00", which the builder treats as an invoice with generic articles. Totals are
            // validated and the preview is shown.
            return Timbrar(strFacturaFolio, "0" + strTipoDocto, strEmails, true, false, () => GeneraFactura_PACIFIC(strFacturaFolio, "0" + strTipoDocto, strEmails,
                bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglozarIEPS));
        }

        /// <summary>
        /// Issues the advance note of a folio; autoTimbrar stamps it without the preview, as after
        /// the invoice that applies it.
        /// </summary>
        public bool GenerarAnticipo(string strFacturaFolio, byte strTipoDocto, string strEmails, bool autoTimbrar)
        {
            // autoTimbrar is passed through to MostrarPrefactura, so an advance issued right after
            // its invoice can be stamped without user interaction. Totals are validated as for
            // invoices.
            return Timbrar(strFacturaFolio, "0" + strTipoDocto, strEmails, true, autoTimbrar, () => GeneraAnticipo_PACIFIC(strFacturaFolio, "0" + strTipoDocto, strEmails));
        }

        /// <summary>
        /// Issues the payment complement of a payment folio (totals 0, as the complement requires).
        /// </summary>
        public bool GenerarPagos(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado,
            byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            // validarTotales is false because a payment complement carries zero totals, which the
            // total checks would reject.
            return Timbrar(strFacturaFolio, "0" + strTipoDocto, strEmails, false, false, () => GeneraPagos_PACIFIC(strFacturaFolio, "0" + strTipoDocto, strEmails,
                bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta));
        }

        /// <summary>
        /// Issues an invoice that carries the INE complement.
        /// </summary>
        public bool GenerarINE(string strFacturaFolio, string strEmails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite,
            int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglozarIEPS)
        {
            // The type is fixed to "01": an INE document is always built as an invoice and reaches
            // its own builder with the INE fields.
            return Timbrar(strFacturaFolio, "01", strEmails, true, false, () => GeneraINE_PACIFIC(strFacturaFolio, strEmails, bDescuentoDesglosado, bImprimirNotasVenta,
                tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito, integrarImptos, desglozarIEPS));
        }

        /// <summary>
        /// Issues the transfer (type 9, totals 0) of a folio. This version carries no Carta Porte
        /// complement, so cartaPorte and bOrigenDatos are not used.
        /// </summary>
        public bool GenerarTraslados(string strFacturaFolio, byte strTipoDocto, string strEmails, byte bOrigenDatos, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            // Reuses the invoice builder with pending-invoice review, discount breakdown,
            // sales-note printing, integrated taxes and IEPS breakdown all off. metodoPago arrives
            // as formaPagoSAT, so a non-empty value sets both the payment form and the method.
            return Timbrar(strFacturaFolio, "0" + strTipoDocto, strEmails, false, false, () => GeneraFactura_PACIFIC(strFacturaFolio, "0" + strTipoDocto, strEmails,
                false, false, metodoPago, cuentaPago, false, false, false));
        }

        /// <summary>
        /// Issues the payroll receipt of a person for a period; its folio is "person-period". The
        /// receipt is stamped without a preview and stored in tblRecibosEnc.
        /// </summary>
        public override bool GenerarNomina(string strPersona, string strPeriodo, string strEmails)
        {
            // The folio joins person and period with a hyphen. Person 15 and period 3 give "15-3",
            // and that string is used as the folio in every later step.
            string folio = strPersona + "-" + strPeriodo;
            // Validation always checks totals for payroll. A null request means Construir failed,
            // and strErrorMessage already holds its reason through the ref argument.
            CFDiRequestV3 request = Construir(folio, "05", strEmails, () => GeneraNomina_PACIFIC(strPersona, strPeriodo, strEmails, folio), r => _cfDiValidatorV3.Execute(r, true), ref strErrorMessage);
            if (request == null)
                return false;
            // Uses MostrarPrerecibo, not the invoice preview. Unlike Timbrar, no QR image is
            // written after payroll stamping.
            CFDiBuilderResponse respuesta = Prefacturar(request, folio, "05", strEmails,
                pre => MostrarPrerecibo(strPersona, strPeriodo, pre, pre.FolioPrefactura, folio, request.Emisor.RFC));
            // The outcome is copied to the public fields even on failure, so the caller can read
            // the error record and message of the last attempt.
            strRespuestaXML = respuesta.XmlResponse;
            strErrorMessage = respuesta.ErrorMessage;
            return respuesta.ProcesoExitoso;
        }

        /// <summary>
        /// Builds and validates a request, then pre-invoices, previews, seals, stamps and stores it
        /// and writes its QR image. A request that can't be built (the reason is shown) or
        /// validated is left pending.
        /// </summary>
        private bool Timbrar(string folio, string tipoDocto, string emails, bool validarTotales, bool autoTimbrar, Func<CFDiRequestV3> construir)
        {
            // Construir runs the builder delegate and the validator. Either failure leaves
            // strErrorMessage set through ref and returns null before anything is pre-invoiced.
            CFDiRequestV3 request = Construir(folio, tipoDocto, emails, construir, r => _cfDiValidatorV3.Execute(r, validarTotales), ref strErrorMessage);
            if (request == null)
                return false;
            // The preview callback reads request.TipoDeComprobantePS and the issuer's RFC from the
            // built request, so it must run after Construir has filled them.
            CFDiBuilderResponse respuesta = Prefacturar(request, folio, tipoDocto, emails,
                pre => MostrarPrefactura(request.TipoDeComprobantePS, pre, pre.FolioPrefactura, folio, request.Emisor.RFC, autoTimbrar));
            // The QR image is written only after a successful stamp, keyed by the internal folio
            // and not by the fiscal UUID.
            if (respuesta.ProcesoExitoso)
                Generar_QRCodeImagen(folio);
            strRespuestaXML = respuesta.XmlResponse;
            strErrorMessage = respuesta.ErrorMessage;
            return respuesta.ProcesoExitoso;
        }

        /// <summary>
        /// Builds the electronic tax document request for one folio. strTipoDocto picks the source
        /// tables: "01" reads an invoice from tblFacturasEnc, "04" reads a return from
        /// tblEncDevolucion, and any other code reads a charge or credit document from
        /// tblEncCargosAbonos. "00" is handled as "01" but also turns on the generic-article mode.
        /// A non-empty formaPagoSAT overrides the payment form and sets the method (PPD for 99). Many
        /// lookups read Rows[0] directly, so a missing catalog, tax, client or e-invoice row
        /// surfaces as an IndexOutOfRangeException and not as a message.
        /// </summary>
        private CFDiRequestV3 GeneraFactura_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS)
        {
            // Header row of the source document. The three header queries alias their columns to
            // one shape (TOT_DOC, SUB_DOC, COD_EMPRESA, USO_CFDI, SUSTIT_FACT and others), so the
            // code below reads the same names for every type.
            DataTable _DataSet; // dataset de la factura local

            // Keyed by local tax code. It sums each tax's rounded amount over all lines. It feeds
            // the header transfers, or the local-tax complement when the tax's TIPO_IMP is 3.
            IDictionary<int, decimal> listaImpNoIntegraImptos = new Dictionary<int, decimal>(); // datos impuesto

            String _Sql = "";

            // When set, the invoice is built from grouped generic lines and the sales-note listing
            // at the end is skipped.
            bool bTraerArticulosGenericosSAT = false;
            // "00" is handled exactly as "01" from here on. Only the generic-article flag
            // remembers the difference.
            if (strTipoDocto == "00")
            {
                strTipoDocto = "01";
                bTraerArticulosGenericosSAT = true;
            }

            //Revisamos si existen impuestos integrados y desglosados para no mostrar desglose en unitario
            DataTable rsTemp;
            // Breakdown is turned off when any line has a positive integrated tax and both of its
            // tax codes integrate (Integra_Imp > 0). Unit values then stay undivided for such
            // invoices.
            if (bDescuentoDesglosado)
            {
                rsTemp = this.Repository.FillRecordSet("SELECT COUNT(FR.ImpInt_Ren) AS CambiarSiMayorACero FROM tblfacturasren AS FR " +
                   "LEFT JOIN tblImpuestos AS I1 ON FR.Cod1_Imp = I1.Cod_Imp " +
                   "LEFT JOIN tblImpuestos AS I2 ON FR.Cod2_Imp = I2.Cod_Imp " +
                   "WHERE Folio_Fac = '" + EscaparTextoSql(strFacturaFolio) + "' AND FR.ImpInt_Ren > 0 " +
                   "AND (I1.Integra_Imp IS NOT NULL AND I2.Integra_Imp IS NOT NULL AND I1.Integra_Imp > 0 AND I2.Integra_Imp > 0);");
                // COUNT always returns one row, so Rows[0] exists even when the folio has no
                // lines.
                if (Convert.ToInt32(rsTemp.Rows[0]["CambiarSiMayorACero"]) > 0) bDescuentoDesglosado = false;
            }

            CFDiRequestV3 objCFDiRequestV3 = new CFDiRequestV3();

            // Company-wide settings. The certificate expiry, the folio number source and the
            // unit-description flag used below all come from here.
            ParametrosGenerales parametros = this.Repository.GetEmpresaParametrosGenerales();

            #region Encabezado
            // Only tblFacturasEnc has real credit, due date, company, use-code and substitution
            // columns. The other two queries fill those with constants (0.00, '', 1), and several
            // branches below depend on that.
            if (strTipoDocto == "01")
            {
                _Sql = "SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, USO_CFDI, CONF_CFDI, SUSTIT_FACT FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'";
            }
            else if (strTipoDocto == "04")
            {
                _Sql = "SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "'";
            }
            else
                _Sql = "SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparTextoSql(strFacturaFolio.Trim()) + "'";

            _DataSet = this.Repository.FillRecordSet(_Sql);
            // Drops the leading zero, so "01" becomes "1" and "04" becomes "4". Every comparison
            // after this point uses the one-digit form.
            if (strTipoDocto.Length > 1) strTipoDocto = strTipoDocto.Remove(0, 1);

            // Only a missing header is reported with a message. Missing rows further down surface
            // as index errors.
            if (_DataSet.Rows.Count == 0)
            {
                throw new ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }
            decimal nTotalImporte = 0;
            // Set before the long run of queries. It is put back to Default only after the request
            // is complete, near the end of this method.
            Cursor.Current = Cursors.WaitCursor;

            // Any row in tblFacturasServ makes this a service invoice. Payment form, retentions,
            // header taxes and method then come from that table instead of the cash ledger.
            int intFacturaServicio = this.Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'");
            bool bolFacturaServicio = Convert.ToBoolean(intFacturaServicio);

            #region Notificación de Vencimiento de Certificado
            Random rndNumberGenerator = new Random();
            DateTime dtFechaVencimiento;
            int _DiasVencimientoCertificado;

            // Chance, in percent, of warning about the certificate on this run. It stays -1, so no
            // warning is shown, when 45 or more days remain.
            int _NumeroGenerado = -1;
            try
            {
                dtFechaVencimiento = parametros.CertificadoFechaVencimiento;
                _DiasVencimientoCertificado = Convert.ToInt32((dtFechaVencimiento - DateTime.Now).TotalDays);
                // An expired certificate gives a negative day count and falls into the first band.
                // For example, 20 days left gives 50, and Next(0, 100) returns 0 to 99, so the
                // warning shows 51 times in 100. With 100 it always shows.
                if (_DiasVencimientoCertificado < 15) _NumeroGenerado = 100;
                else if (_DiasVencimientoCertificado < 30) _NumeroGenerado = 50;
                else if (_DiasVencimientoCertificado < 45) _NumeroGenerado = 25;
                if (_NumeroGenerado > 0)
                {
                    if (rndNumberGenerator.Next(0, 100) <= _NumeroGenerado)
                        MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.", _DiasVencimientoCertificado));
                }
            }
            catch (Exception AlertaCertificado)
            {
                MessageBox.Show(AlertaCertificado.Message);
                // An unreadable expiry date stops the whole build after the message is shown.
                throw new ApplicationException("Error de fecha en vencimiento de Certificado. " + strFacturaFolio);
            }
            #endregion

            #region Tipo y Número de precomprobante
            // Base-class helpers fill the folio number, the pre-document, its type and its series,
            // in this order. They receive the already shortened one-digit type.
            DefinirNumeroDelFolio(objCFDiRequestV3, strTipoDocto, strFacturaFolio, parametros.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(objCFDiRequestV3);
            DefinirTipoPrecomprobante(objCFDiRequestV3, strTipoDocto);
            DefinirSerie(objCFDiRequestV3, strFacturaFolio, "");
            #endregion

            #region Forma de pago
            // A service invoice takes its payment form from the key of the method stored with it.
            // A blank key becomes "99" below.
            if (bolFacturaServicio)
            {
                _Sql = "SELECT CLAVE_SAT, NUM_CTA FROM tblFacturasServ " +
                    "JOIN tblFormasPago " +
                        "ON tblFacturasServ.MET_PAGO = tblFormasPago.COD_FRP " +
                    "WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "';";
                DataTable forma_pago = this.Repository.FillRecordSet(_Sql);
                objCFDiRequestV3.FormaPago = forma_pago.Rows[0]["CLAVE_SAT"].ToString();
                // 27-12-2017. Manejo elegante de excepciones cuando viene vacía
                if (objCFDiRequestV3.FormaPago.Trim().Equals(string.Empty))
                    objCFDiRequestV3.FormaPago = "99";
                // Aqui termina
            }
            else
            {
                _Sql = string.Empty;

                // A caller-supplied form takes precedence over every lookup. It also decides the
                // payment method later ("99" gives PPD).
                if (!string.IsNullOrEmpty(formaPagoSAT))
                {
                    objCFDiRequestV3.FormaPago = formaPagoSAT;
                }
                else
                {
                    switch (strTipoDocto)
                    {
                        // Status "8" on the invoice header forces form "99". Otherwise the form is
                        // the SAT key with the largest cashed amount over the invoice's sales
                        // notes.
                        case "1":
                            //Revisamos si es un anticipo
                            objCFDiRequestV3.TipoDeComprobantePS = TipoComprobante.ingreso;
                            _Sql = "SELECT STS_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'";
                            DataTable rsSTS_DOC = this.Repository.FillRecordSet(_Sql);
                            if (rsSTS_DOC.Rows[0]["STS_DOC"].ToString() == "8")
                            {
                                _Sql = "SELECT 99 AS CLAVE_SAT";
                                break;
                            }
                            // Grouped by key and sorted by the summed amount, descending, so
                            // Rows[0] is the main form. For example, 300 under "01" and 700 under
                            // "04" gives "04".
                            _Sql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                                            "FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC) " +
                                            "            JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                                            "WHERE FOLIO_FACT = '" + EscaparTextoSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            break;
                        case "2":
                        case "3":
                        case "7":
                            // Charges, credits and advances use their own cashed movements. With
                            // none, the query is replaced by a constant "99".
                            _Sql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                                            "FROM (tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC) " +
                                            "            JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                                            "WHERE tblEncCargosAbonos.FOL_DOC = '" + EscaparTextoSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            DataTable rsFormaPagoCargos = this.Repository.FillRecordSet(_Sql);
                            if (rsFormaPagoCargos.Rows.Count == 0)
                            {
                                _Sql = "SELECT 99 AS CLAVE_SAT";
                            }
                            break;
                        case "4":
                            // A return of TIP_DEV "0" always gets "99". Other returns look at the
                            // form stamped on the original invoice.
                            _Sql = "SELECT TIP_DEV FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "'";
                            if (this.Repository.FillRecordSet(_Sql).Rows[0][0].ToString().Equals("0"))
                            {
                                _Sql = "SELECT '99' AS CLAVE_SAT";
                                break;
                            }
                            _Sql = "SELECT CVEPAGO_SAT AS CLAVE_SAT FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "';";
                            DataTable rsCVEPAGO_SAT = this.Repository.FillRecordSet(_Sql);
                            // When the original invoice's key is one of these codes, _Sql keeps
                            // the e-invoice query and its CLAVE_SAT is used. Any other key
                            // switches to the cash movements of the return itself.
                            if (rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "01" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "02" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "03" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "04" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "05" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "06" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "08" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "12" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "13" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "14" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "15" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "17" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "23" ||
                                rsCVEPAGO_SAT.Rows[0]["CLAVE_SAT"].ToString() == "24")
                            {
                                // Entra
                            }
                            else
                            {
                                _Sql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                                        "FROM (tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC) " +
                                        "            JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                                        "WHERE FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            }
                            break;
                    }

                    DataTable rsFormaPago = this.Repository.FillRecordSet(_Sql);
                    objCFDiRequestV3.FormaPago = string.Empty;

                    // An invoice with no cashed movements falls back to "01". The other types must
                    // already return a row here, since Rows[0] is read next.
                    if (strTipoDocto.Equals("1") && rsFormaPago.Rows.Count.Equals(0))
                    {
                        _Sql = "SELECT '01' AS CLAVE_SAT";
                        rsFormaPago = this.Repository.FillRecordSet(_Sql);
                    }
                    
                    objCFDiRequestV3.FormaPago = rsFormaPago.Rows[0]["CLAVE_SAT"].ToString();
                }
                // 27-12-2017. Manejo elegante de excepciones cuando viene vacía
                if (objCFDiRequestV3.FormaPago.Trim().Equals(string.Empty))
                    objCFDiRequestV3.FormaPago = "99";
                // Aqui termina
            }
            #endregion

            #region Condiciones
            // Only tblFacturasEnc has a real credit amount. Returns and charge or credit documents
            // always get "A 0 DIAS".
            if (Convert.ToDecimal(_DataSet.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                objCFDiRequestV3.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime dtFechaVencimientoCredito = Convert.ToDateTime(_DataSet.Rows[0]["FEC_VENC"].ToString()).Date;
                DateTime dtFechaFactura = Convert.ToDateTime(_DataSet.Rows[0]["FEC_FAC"].ToString()).Date;
                // Days between due date and invoice date, times stripped. Due 30 days after the
                // invoice date gives "A 30 DIAS".
                objCFDiRequestV3.CondicionesDePago = "A " + (dtFechaVencimientoCredito - dtFechaFactura).Days.ToString() + " DIAS";
            }
            #endregion

            #region Descuento
            //Almacena el detalle global de los rubros de descuento
            Descuento objDescuento = new Descuento();
            // Collects the per-line discounts only when breakdown is on. Its total is subtracted
            // in the final total whether or not it is sent in the header.
            objDescuento.TotalDescuento = 0.0M;
            objDescuento.MotivoDescuento = "DESCUENTO";
            #endregion

            #region Totales
            // Provisional value from the header. The Totales region below recomputes it from
            // subtotal, discount and taxes.
            objCFDiRequestV3.TotalFacturar = Convert.ToDecimal(_DataSet.Rows[0]["TOT_DOC"].ToString());
            #endregion

            #region Conceptos
            string strSqlPedimento_PED = string.Empty;
            string strSqlDescripcionArticulo_PED = string.Empty;
            string strCodigoCliente = string.Empty;
            decimal dSubTotal = 0;

            decimal valorUnitario = 0;


            if (strTipoDocto == "1")
            {
                // FACTURAS
                string strUnidadesCD = "";
                // 1 means the unit is shown by its description (cut to 20 characters); any other
                // value shows the unit code.
                short bDescripcionUnidad = (short)parametros.FacturaDescripcionUnidad;

                strSqlPedimento_PED = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + EscaparTextoSql(_DataSet.Rows[0]["COD_CLI"].ToString()) + "'";
                DataTable rsPedimentos = this.Repository.FillRecordSet(strSqlPedimento_PED);
                // Spaces, hyphens and underscores are stripped, so the comparison with the generic
                // RFC below doesn't depend on formatting.
                strCodigoCliente = rsPedimentos.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

                strSqlPedimento_PED = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + EscaparTextoSql(strFacturaFolio) + "' AND COD1_ART = 'VTADIA'";
                int vtaDia = this.Repository.ExecuteScalar<int>(strSqlPedimento_PED);
                strSqlPedimento_PED = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + EscaparTextoSql(strFacturaFolio) + "'";
                int misArticulos = this.Repository.ExecuteScalar<int>(strSqlPedimento_PED);

                // Only a general-public invoice made entirely of VTADIA lines is grouped. One line
                // with another article keeps the detailed query.
                if ("XAXX010101000" == strCodigoCliente && vtaDia == misArticulos)
                {
                    bTraerArticulosGenericosSAT = true;
                    // One row per combination of the two tax codes, with quantities and amounts
                    // summed. Unit, lot and description are fixed to generic values, and DES2_ART
                    // is used as the description.
                    _Sql = "SELECT tblFacturasRen.FOLIO_FAC, tblFacturasRen.COD1_ART, SUM(tblFacturasRen.CAN_ART) AS CAN_ART, SUM(tblFacturasRen.IMP_SINDESC) AS IMP_SINDESC, SUM(tblFacturasRen.PCIO_VEN) AS PCIO_VEN, " +
                    "'N/A' AS COD_UND, tblFacturasRen.POR_DES, tblFacturasRen.IMP1_ART AS IMP1_ART, tblFacturasRen.IMP2_ART AS IMP2_ART, tblFacturasRen.EQV_UND, tblFacturasRen.DECTO_ADI, tblFacturasRen.COD_MON, " +
                    "SUM(tblFacturasRen.IMP1_REG) AS IMP1_REG, SUM(tblFacturasRen.IMP2_REG) AS IMP2_REG, tblFacturasRen.COD1_IMP, tblFacturasRen.COD2_IMP, SUM(tblFacturasRen.IMPTO_IMP) AS IMPTO_IMP, tblFacturasRen.TIP_CAM, " +
                    "tblFacturasRen.NUM_MOV, tblFacturasRen.DCTO_GRAL, SUM(tblFacturasRen.PCIO_UNI) AS PCIO_UNI, '' AS NUM_LOT, FEC_CAD, tblCatArticulos.DES2_ART as DES1_ART, '0' AS UND_CFDI, 'No Aplica' AS DES_UND, tblFacturasRen.CVEART_CFDI, tblFacturasRen.IMPINT_REN " +
                    "FROM (tblFacturasRen " +
                    "INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) " +
                    "WHERE FOLIO_FAC='" + EscaparTextoSql(strFacturaFolio) + "' " +
                    "GROUP BY FOLIO_FAC, COD1_IMP, COD2_IMP;";
                }
                else
                    _Sql = " SELECT tblFacturasRen.* ," +
                    "tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND " +
                    " FROM (tblFacturasRen " +
                    " INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) " +
                    " INNER JOIN tblCatUnidades ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND WHERE FOLIO_FAC='" + EscaparTextoSql(strFacturaFolio) + "'";
                DataTable rsRenglones = this.Repository.FillRecordSet(_Sql);
                
                // Customs entries of the invoice. They are filtered per article inside the loop,
                // without another query.
                strSqlDescripcionArticulo_PED = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + EscaparTextoSql(strFacturaFolio) + "' AND TIPO = 'FACT'";
                DataTable misPedimentos = this.Repository.FillRecordSet(strSqlDescripcionArticulo_PED);


                // 07-02-2018. Código para conceptos Facturas
                List<ConceptoV33> conceptosF = new List<ConceptoV33>();
                foreach (DataRow ren in rsRenglones.Rows)
                {
                    long nTotalMemoria = GC.GetTotalMemory(true);

                    // Read for each line, but the concept takes its unit key directly from the row
                    // further down.
                    strUnidadesCD = ren["UND_CFDI"].ToString();

                    ConceptoV33 objConceptoF = new ConceptoV33();

                    decimal dDescuentoPorConcepto = 0;
                    #region Detalle de descuentos
                    // Breakdown applies only to documents that are not transfers or payments.
                    // Importe is then the undiscounted amount, and the discount travels
                    // separately.
                    if (objCFDiRequestV3.TipoDeComprobante != "T" && objCFDiRequestV3.TipoDeComprobante != "P" && bDescuentoDesglosado)
                    {
                        // Unit value before the general discount. Without IEPS breakdown it is the
                        // undiscounted line amount divided by the quantity, so CAN_ART must not be
                        // zero. With IEPS breakdown it reverses the discount on the sale price:
                        // PCIO_VEN 90 with DCTO_GRAL 10 gives 90 / 90 * 100 = 100. DCTO_GRAL of
                        // 100 takes the undiscounted amount per unit instead.
                        if (!desglosarIEPS || Convert.ToDecimal(ren["DCTO_GRAL"]) == 100) valorUnitario = Convert.ToDecimal(ren["IMP_SINDESC"]) / Convert.ToDecimal(ren["CAN_ART"].ToString());
                        else valorUnitario = Convert.ToDecimal(ren["PCIO_VEN"]) / (100 - Convert.ToDecimal(ren["DCTO_GRAL"])) * 100;

                        // The line's integrated tax is removed from the discount base only when
                        // both of its tax codes have INTEGRA_IMP "0".
                        decimal impIntConc = 0;
                        int impCod1 = Convert.ToInt32(ren["COD1_IMP"].ToString());
                        int impCod2 = Convert.ToInt32(ren["COD2_IMP"].ToString());
                        DataTable integraImpuesto1 = this.Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impCod1);
                        DataTable integraImpuesto2 = this.Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impCod2);
                        if (integraImpuesto1.Rows[0][0].ToString() == "0" && integraImpuesto2.Rows[0][0].ToString() == "0")
                        {
                            impIntConc = Convert.ToDecimal(ren["IMPINT_REN"]);
                        }

                        // Rounded to cents. For example, IMP_SINDESC 200 with IMPINT_REN 0 and
                        // DCTO_GRAL 10 gives 20.00.
                        dDescuentoPorConcepto = Math.Round(((Convert.ToDecimal(ren["IMP_SINDESC"]) - impIntConc) * Convert.ToDecimal(ren["DCTO_GRAL"]) / 100), 2);

                        objConceptoF.Importe = Convert.ToDecimal(ren["IMP_SINDESC"]);
                    }
                    else
                    {
                        // Without breakdown, the sale price is the unit value. The discount is
                        // still computed here, but it only reaches the concept when breakdown is
                        // on.
                        valorUnitario = Convert.ToDecimal(ren["PCIO_VEN"]);

                        decimal impIntConc = 0;
                        int impCod1 = Convert.ToInt32(ren["COD1_IMP"].ToString());
                        int impCod2 = Convert.ToInt32(ren["COD2_IMP"].ToString());
                        DataTable integraImpuesto1 = this.Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impCod1);
                        DataTable integraImpuesto2 = this.Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impCod2);
                        if (integraImpuesto1.Rows[0][0].ToString() == "0" && integraImpuesto2.Rows[0][0].ToString() == "0")
                        {
                            impIntConc = Convert.ToDecimal(ren["IMPINT_REN"]);
                        }

                        dDescuentoPorConcepto = Math.Round(((Convert.ToDecimal(ren["IMP_SINDESC"]) - impIntConc) * Convert.ToDecimal(ren["DCTO_GRAL"]) / 100), 2);

                        // Computed in double and rounded to cents. For example, 33.3333 × 3 gives
                        // 100.00.
                        objConceptoF.Importe = (decimal)Math.Round((double)valorUnitario * Convert.ToDouble(ren["CAN_ART"]), 2);
                    }
                    #endregion

                    // A zero unit value becomes 0.000001, so the concept still carries a positive
                    // value. The zero-amount branch below then rebuilds Importe from it.
                    if (valorUnitario == 0)
                        valorUnitario = new decimal(0.000001);

                    objConceptoF.ValorUnitario = valorUnitario;

                    nTotalImporte += Math.Round(objConceptoF.Importe, 2);

                    // A line whose amount is zero gets Importe = 0.000001 × quantity. Five units
                    // give 0.000005.
                    if (objConceptoF.Importe == 0)
                    {
                        nTotalImporte += valorUnitario * Convert.ToDecimal(ren["CAN_ART"]);
                        objConceptoF.Importe = valorUnitario * Convert.ToDecimal(ren["CAN_ART"]);
                    }


                    #region Descripción de conceptos
                    strSqlPedimento_PED = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + EscaparTextoSql(strFacturaFolio) + "' AND COD_ART = '" + EscaparTextoSql(ren["COD1_ART"].ToString()) + "' AND NUM_MOV = " + ren["NUM_MOV"].ToString() + "";
                    DataTable rsNuevaDesc = this.Repository.FillRecordSet(strSqlPedimento_PED);
                    // An override text applies only when exactly one row matches folio, article
                    // and movement. Otherwise the catalog description gets lot and expiry
                    // suffixes.
                    if (rsNuevaDesc.Rows.Count == 1)
                        objConceptoF.Descripcion = rsNuevaDesc.Rows[0]["DESC_ART"].ToString();
                    else
                    {
                        objConceptoF.Descripcion = ren["DES1_ART"].ToString();
                        if (ren["NUM_LOT"].ToString() != string.Empty) objConceptoF.Descripcion = objConceptoF.Descripcion + " -- No. Lote: " + ren["NUM_LOT"].ToString();
                        // Expiry dates on or before 1 January 1800 are treated as empty.
                        if (ren["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(ren["FEC_CAD"]) > Convert.ToDateTime("01/01/1800")) objConceptoF.Descripcion = objConceptoF.Descripcion + " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", ren["FEC_CAD"]);
                    }
                    objConceptoF.ClaveProdServ = ren["CVEART_CFDI"].ToString();
                    // 2.1
                    objConceptoF.ClaveDeUnidad = ren["UND_CFDI"].ToString();
                    if (bDescripcionUnidad == 1) objConceptoF.Unidad = ren["DES_UND"].ToString().Length > 20 ? ren["DES_UND"].ToString().Substring(0, 20) : ren["DES_UND"].ToString();
                    else objConceptoF.Unidad = ren["COD_UND"].ToString();
                    // The equivalence is rounded and appended. A unit "CAJA" with EQV_UND 12
                    // becomes "CAJA (12)".
                    if (Convert.ToDecimal(ren["EQV_UND"]) != 1)
                        objConceptoF.Unidad = objConceptoF.Unidad + " (" + Math.Round(Convert.ToDecimal(ren["EQV_UND"])) + ")";
                    objConceptoF.Cantidad = Convert.ToDecimal(ren["CAN_ART"].ToString());
                    strSqlPedimento_PED = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparTextoSql(ren["COD1_ART"].ToString()) + "' AND COD_UND = '" + EscaparTextoSql(ren["COD_UND"].ToString()) + "'";
                    DataTable rsBarras = this.Repository.FillRecordSet(strSqlPedimento_PED);
                    // The barcode of the article's unit is used as the key when present. A missing
                    // or empty barcode falls back to the article code.
                    objConceptoF.Clave = (rsBarras.Rows.Count == 0 || rsBarras.Rows[0][0].Equals(string.Empty)) ? ren["COD1_ART"].ToString() : rsBarras.Rows[0]["COD_BARRAS"].ToString();
                    // Per-unit discount. A zero quantity keeps the whole line discount, so the
                    // division never runs on zero.
                    decimal dDescuentoUnitario = objConceptoF.Cantidad != 0 ? dDescuentoPorConcepto / objConceptoF.Cantidad : dDescuentoPorConcepto;
                    // Discounted unit value plus the first tax only. For example, value 100 with a
                    // 20 discount on 2 units and IMP1_ART 16 gives 90 + 14.4 = 104.4.
                    objConceptoF.ValorUnitarioConImpuesto = objConceptoF.ValorUnitario - dDescuentoUnitario + ((objConceptoF.ValorUnitario - dDescuentoUnitario) * Convert.ToDecimal(ren["IMP1_ART"]) / 100);
                    #endregion

                    #region Sumamos el importe del detalle de descuento
                    decimal importeDescDetalle = dDescuentoPorConcepto;
                    // The concept's discount and the header total grow only under breakdown, so
                    // without it the final total subtracts nothing.
                    if (bDescuentoDesglosado && importeDescDetalle > 0)
                    {
                        objConceptoF.Descuento += importeDescDetalle;
                        objDescuento.TotalDescuento += objConceptoF.Descuento;
                    }
                    #endregion

                    dSubTotal += objConceptoF.Importe;


                    #region Impuestos No Integrados F
                    // Separate repository used only to ask whether each tax code is integrated. It
                    // is created again for every line.
                    Repository repositorySPF = new Repository(this._connectionStringDSN, this._connectionStringAsistencia);


                    List<ImpuestoConcepto> lstImpuestosF = new List<ImpuestoConcepto>();

                    int impuesto1F = Convert.ToInt32(ren["COD1_IMP"].ToString());
                    DataTable rstGrava1F = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + ren["COD1_IMP"].ToString());
                    bool bGrava1F = false;
                    if (rstGrava1F.Rows[0]["GRAVA_IMP"].ToString() == "1") bGrava1F = true;

                    // The first tax is added to the map for every line, even with a zero amount,
                    // so a code that appears always gets a header entry later.
                    if (!listaImpNoIntegraImptos.ContainsKey(impuesto1F))
                        listaImpNoIntegraImptos.Add(impuesto1F, Math.Round(Convert.ToDecimal(ren["IMP1_REG"]), 2));
                    else
                        listaImpNoIntegraImptos[impuesto1F] = listaImpNoIntegraImptos[impuesto1F] + Math.Round(Convert.ToDecimal(ren["IMP1_REG"]), 2);

                    // TIPO_IMP "3" taxes are local. They get no concept tax here and go to the
                    // local-tax complement through the map.
                    if (rstGrava1F.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        ImpuestoConcepto objImpuestoF1 = new ImpuestoConcepto();
                        // 2.1
                        if (bDescuentoDesglosado)
                            objImpuestoF1.Base = Convert.ToDecimal(ren["IMP_SINDESC"]) - objConceptoF.Descuento - Convert.ToDecimal(ren["IMPINT_REN"]);
                        else
                            objImpuestoF1.Base = objConceptoF.Importe - Convert.ToDecimal(ren["IMPINT_REN"]);

                        // A line whose amount rounds to zero uses the unit value as base, so the
                        // tax base isn't zero.
                        if (Math.Round(objConceptoF.Importe, 2).Equals(0))
                            objImpuestoF1.Base = objConceptoF.ValorUnitario;

                        // 2.1
                        objImpuestoF1.Base = Math.Round(objImpuestoF1.Base, 6);
                        objImpuestoF1.ClaveImpuesto = rstGrava1F.Rows[0]["CLAVE_CFDI"].ToString();

                        objImpuestoF1.Tipo = TipoImpuestos.Traslado;
                        // EN_IMPORTE 0 is a rate and 1 a fixed amount per unit. 9 leaves the
                        // factor empty, and any other value keeps the object's default.
                        switch (rstGrava1F.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0": objImpuestoF1.TipoFactor = "Tasa"; break;
                            case "1": objImpuestoF1.TipoFactor = "Cuota"; break;
                            case "9": objImpuestoF1.TipoFactor = string.Empty; break;
                        }
                        // Stored as a percentage and sent as a fraction: 16 becomes 0.16.
                        objImpuestoF1.Tasa = Convert.ToDecimal(ren["IMP1_ART"]) / 100;
                        objImpuestoF1.Importe = Math.Round(Convert.ToDecimal(ren["IMP1_REG"]), 2);

                        // Integrated taxes are kept out of the concept, because their amount is
                        // already inside the price.
                        if (repositorySPF.EsImpuestoIntegrado(impuesto1F) <= 0) lstImpuestosF.Add(objImpuestoF1);
                    }

                    bool bGrava2F = false;
                    int impuesto2F = Convert.ToInt32(ren["COD2_IMP"].ToString());
                    // The second tax counts only when its rate is positive. A zero-rate second
                    // code never reaches the map or the concept.
                    if (!listaImpNoIntegraImptos.ContainsKey(impuesto2F))
                    {
                        if (Convert.ToDecimal(ren["IMP2_ART"]) > 0)
                        {
                            bGrava2F = true;
                            listaImpNoIntegraImptos.Add(impuesto2F, Math.Round(Convert.ToDecimal(ren["IMP2_REG"]), 2));
                        }
                    }
                    else
                    {
                        if (Convert.ToDecimal(ren["IMP2_ART"]) > 0)
                        {
                            bGrava2F = true;
                            listaImpNoIntegraImptos[impuesto2F] = listaImpNoIntegraImptos[impuesto2F] + Math.Round(Convert.ToDecimal(ren["IMP2_REG"]), 2);
                        }
                    }

                    if (bGrava2F)
                    {
                        rstGrava1F.Clear();
                        // Reuses the first tax's table variable for the second code. GRAVA_IMP is
                        // not selected here because the first tax's flag has already been read.
                        rstGrava1F = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + ren["COD2_IMP"].ToString());
                        if (rstGrava1F.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto objImpuestoF1 = new ImpuestoConcepto();

                            // 2.1
                            if (!bGrava1F)
                            {
                                objImpuestoF1.Base = Convert.ToDecimal(ren["IMP_SINDESC"]) - objConceptoF.Descuento;
                            }
                            else
                            {
                                // When the first tax is itself taxed, its amount joins the base.
                                // For example, 100 with IMP1_REG 8 gives a base of 108.
                                objImpuestoF1.Base = Convert.ToDecimal(ren["IMP_SINDESC"]) + Convert.ToDecimal(ren["IMP1_REG"]) - objConceptoF.Descuento;
                            }
                            // 2.1
                            if (Math.Round(objConceptoF.Importe, 2).Equals(0))
                                objImpuestoF1.Base = objConceptoF.ValorUnitario;

                            objImpuestoF1.Base = Math.Round(objImpuestoF1.Base, 6);
                            objImpuestoF1.ClaveImpuesto = rstGrava1F.Rows[0]["CLAVE_CFDI"].ToString();

                            objImpuestoF1.Tipo = TipoImpuestos.Traslado;
                            switch (rstGrava1F.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": objImpuestoF1.TipoFactor = "Tasa"; break;
                                case "1": objImpuestoF1.TipoFactor = "Cuota"; break;
                                case "9": objImpuestoF1.TipoFactor = string.Empty; break;
                            }
                            // 2.1
                            objImpuestoF1.Tasa = Convert.ToDecimal(ren["IMP2_ART"]) / 100;
                            objImpuestoF1.Importe = Math.Round(Convert.ToDecimal(ren["IMP2_REG"]), 2);

                            if (repositorySPF.EsImpuestoIntegrado(impuesto2F) <= 0) lstImpuestosF.Add(objImpuestoF1);
                        }
                    }

                    // Service retentions are read again from tblFacturasServ for each line. Base
                    // is the line's undiscounted amount, and each retention is added only when its
                    // amount is positive.
                    if (bolFacturaServicio)
                    {
                        DataTable rstFactServicio = this.Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'");
                        ImpuestoConcepto objImpuestoF2 = new ImpuestoConcepto();
                        objImpuestoF2.Base = Math.Round(Convert.ToDecimal(ren["IMP_SINDESC"]), 6);
                        objImpuestoF2.ClaveImpuesto = "002";
                        objImpuestoF2.Tipo = TipoImpuestos.Retencion;
                        objImpuestoF2.TipoFactor = "Tasa";
                        objImpuestoF2.Tasa = Convert.ToDecimal(rstFactServicio.Rows[0]["PORC_RETIVA"]) / 100;
                        objImpuestoF2.Importe = Convert.ToDecimal(rstFactServicio.Rows[0]["IMP_RETIVA"]);
                        if (objImpuestoF2.Importe > 0) lstImpuestosF.Add(objImpuestoF2);


                        ImpuestoConcepto objImpuestoF1 = new ImpuestoConcepto();
                        objImpuestoF1.Base = Math.Round(Convert.ToDecimal(ren["IMP_SINDESC"]), 6);
                        objImpuestoF1.ClaveImpuesto = "001";
                        objImpuestoF1.Tipo = TipoImpuestos.Retencion;
                        objImpuestoF1.TipoFactor = "Tasa";
                        objImpuestoF1.Tasa = Convert.ToDecimal(rstFactServicio.Rows[0]["PORC_RETISR"]) / 100;
                        objImpuestoF1.Importe = Convert.ToDecimal(rstFactServicio.Rows[0]["IMP_RETISR"]);
                        if (objImpuestoF1.Importe > 0) lstImpuestosF.Add(objImpuestoF1);


                        // La cuenta predial del concepto se toma de las referencias del documento
                        DataTable rstNotaCalculos = this.Repository.FillRecordSet("SELECT REFER_DOC FROM tblReferencias WHERE FOLIO_DOC = '" + EscaparTextoSql(strFacturaFolio) + "' AND TIPO_REF = 1 AND NUM_MOV = " + ren["NUM_MOV"].ToString());
                        if (rstNotaCalculos.Rows.Count > 0)
                        {
                            ComprobanteConceptoCuentaPredial objCuentaPredial = new ComprobanteConceptoCuentaPredial();
                            objCuentaPredial.Numero = rstNotaCalculos.Rows[0]["REFER_DOC"].ToString();
                            objConceptoF.CuentaPredial = objCuentaPredial;
                        }
                    }

                    // Taxes are set only when at least one was built. A concept with only
                    // integrated or local taxes keeps the default value.
                    if (lstImpuestosF.Count(i => i != null) > 0) objConceptoF.Impuestos = lstImpuestosF;
                    #endregion

                    // Field<string> reads COD1_ART as text. Each customs row of the same article
                    // adds one entry, and an article without entries gets an empty list.
                    IEnumerable<DataRow> query = misPedimentos.AsEnumerable().Where(items => items.Field<string>("COD1_ART") == ren["COD1_ART"].ToString());
                    List<InformacionAduanal> infos = new List<InformacionAduanal>();
                    if (query.Any())
                    {
                        DataTable infGralComPed = query.CopyToDataTable<DataRow>();

                        foreach (DataRow artPed in infGralComPed.Rows)
                        {
                            InformacionAduanal ia = new InformacionAduanal();
                            ia.NumeroPedimento = artPed["PEDIMENTO"].ToString();
                            infos.Add(ia);
                        }
                    }
                    objConceptoF.InformacionDeAduana = infos;
                    conceptosF.Add(objConceptoF);
                }
                objCFDiRequestV3.Conceptos = conceptosF;
            }
            else
            {
                // NOTAS Y RECIBOS
                List<ConceptoV33> conceptos = new List<ConceptoV33>();
                // Return lines carry their own SAT product and unit keys from the article and unit
                // catalogs.
                if (strTipoDocto == "4")
                {
                    // DEVOLUCIONES
                    string strUnidadesCD = "";
                    short bDescripcionUnidad = (short)parametros.FacturaDescripcionUnidad;

                    _Sql = " SELECT tblRenDevolucion.* ," +
                    "tblCatArticulos.DES1_ART, tblCatArticulos.CVE_CFDI, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI AS CVEUND_CFDI " +
                    " FROM (tblRenDevolucion " +
                    " INNER JOIN tblCatArticulos ON tblRenDevolucion.COD1_ART = tblCatArticulos.COD1_ART) " +
                    " INNER JOIN tblCatUnidades ON tblRenDevolucion.COD_UND = tblCatUnidades.COD_UND WHERE FOL_DEV='" + EscaparTextoSql(strFacturaFolio) + "'";
                    DataTable rsRenglones = this.Repository.FillRecordSet(_Sql);

                    // 07-02-2018. Código para conceptos Devoluciones
                    List<ConceptoV33> conceptosD = new List<ConceptoV33>();
                    foreach (DataRow ren in rsRenglones.Rows)
                    {
                        strUnidadesCD = ren["UND_CFDI"].ToString();

                        ConceptoV33 objConceptoD = new ConceptoV33();

                        // Net amount divided by the returned quantity. 348 over 3 gives 116. A
                        // zero CAN_DEV makes this division fail.
                        valorUnitario = Convert.ToDecimal(ren["PCIO_NETO"]) / Convert.ToDecimal(ren["CAN_DEV"]);

                        if (valorUnitario == 0)
                            valorUnitario = new decimal(0.000001);

                        objConceptoD.ValorUnitario = valorUnitario;

                        nTotalImporte += valorUnitario * Convert.ToDecimal(ren["CAN_DEV"]);
                        // Unlike invoices, the concept amount is rounded to cents from the unit
                        // value and quantity.
                        objConceptoD.Importe = Math.Round(valorUnitario * Convert.ToDecimal(ren["CAN_DEV"]), 2);

                        strSqlPedimento_PED = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + EscaparTextoSql(strFacturaFolio) + "' AND COD_ART = '" + EscaparTextoSql(ren["COD1_ART"].ToString()) + "' AND NUM_MOV = " + ren["NUM_MOV"].ToString() + "";
                        // A non-empty override from tblFEDescripciones replaces the catalog
                        // description.
                        string strDescripcionNueva = this.Repository.ExecuteScalar<string>(strSqlPedimento_PED);
                        if (!string.IsNullOrEmpty(strDescripcionNueva))
                            objConceptoD.Descripcion = strDescripcionNueva;
                        else
                            objConceptoD.Descripcion = ren["DES1_ART"].ToString();

                        objConceptoD.Cantidad = Convert.ToDecimal(ren["CAN_DEV"].ToString());
                        objConceptoD.Clave = ren["COD1_ART"].ToString();
                        objConceptoD.ClaveProdServ = ren["CVE_CFDI"].ToString();
                        objConceptoD.ClaveDeUnidad = ren["CVEUND_CFDI"].ToString();
                        objConceptoD.Unidad = ren["COD_UND"].ToString();

                        dSubTotal += objConceptoD.Importe;

                        #region Impuestos No Integrados D
                        Repository repositorySPD = new Repository(this._connectionStringDSN, this._connectionStringAsistencia);

                        List<ImpuestoConcepto> lstImpuestosSPD = new List<ImpuestoConcepto>();

                        int impuesto1SPD = Convert.ToInt32(ren["COD1_IMP"].ToString());
                        DataTable rstGrava1SPD = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + ren["COD1_IMP"].ToString());
                        bool bGrava1SPD = false;
                        if (rstGrava1SPD.Rows[0]["GRAVA_IMP"].ToString() == "1") bGrava1SPD = true;

                        // The map gets the first tax recomputed as rounded Importe × rate, not the
                        // stored IMP1_REG. For example, 348 at 16 gives 55.68.
                        if (!listaImpNoIntegraImptos.ContainsKey(impuesto1SPD))
                            listaImpNoIntegraImptos.Add(impuesto1SPD, Math.Round(objConceptoD.Importe * Convert.ToDecimal(ren["IMP1_ART"]) / 100, 2));
                        else
                            listaImpNoIntegraImptos[impuesto1SPD] = listaImpNoIntegraImptos[impuesto1SPD] + Math.Round(objConceptoD.Importe * Convert.ToDecimal(ren["IMP1_ART"]) / 100, 2);

                        if (rstGrava1SPD.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto objImpuestoSPD1 = new ImpuestoConcepto();

                            objImpuestoSPD1.Base = objConceptoD.Importe;
                            if (Math.Round(objConceptoD.Importe, 2).Equals(0))
                                objImpuestoSPD1.Base = objConceptoD.ValorUnitario;
                            objImpuestoSPD1.Base = Math.Round(objImpuestoSPD1.Base, 6);
                            objImpuestoSPD1.ClaveImpuesto = rstGrava1SPD.Rows[0]["CLAVE_CFDI"].ToString();
                            objImpuestoSPD1.Tipo = TipoImpuestos.Traslado;
                            switch (rstGrava1SPD.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": objImpuestoSPD1.TipoFactor = "Tasa"; break;
                                case "1": objImpuestoSPD1.TipoFactor = "Cuota"; break;
                                case "9": objImpuestoSPD1.TipoFactor = string.Empty; break;
                            }
                            objImpuestoSPD1.Tasa = Convert.ToDecimal(ren["IMP1_ART"]) / 100;
                            // The concept tax is base × rate, rounded to cents, to match the
                            // amount put in the map above.
                            objImpuestoSPD1.Importe = Math.Round(objImpuestoSPD1.Base * objImpuestoSPD1.Tasa, 2);

                            if (repositorySPD.EsImpuestoIntegrado(impuesto1SPD) <= 0) lstImpuestosSPD.Add(objImpuestoSPD1);
                        }

                        bool bGrava2F = false;
                        int impuesto2F = Convert.ToInt32(ren["COD2_IMP"].ToString());
                        if (!listaImpNoIntegraImptos.ContainsKey(impuesto2F))
                        {
                            if (Convert.ToDecimal(ren["IMP2_ART"]) > 0)
                            {
                                bGrava2F = true;
                                listaImpNoIntegraImptos.Add(impuesto2F, Math.Round(Convert.ToDecimal(ren["IMP2_REG"]), 2));
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(ren["IMP2_ART"]) > 0)
                            {
                                bGrava2F = true;
                                listaImpNoIntegraImptos[impuesto2F] = listaImpNoIntegraImptos[impuesto2F] + Math.Round(Convert.ToDecimal(ren["IMP2_REG"]), 2);
                            }
                        }

                        if (bGrava2F)
                        {
                            rstGrava1SPD.Clear();
                            rstGrava1SPD = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + ren["COD2_IMP"].ToString());
                            if (rstGrava1SPD.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                ImpuestoConcepto objImpuestoSPD1 = new ImpuestoConcepto();

                                objImpuestoSPD1.Base = objConceptoD.Importe;
                                // With GRAVA_IMP "1" on the first tax, its stored amount joins the
                                // second tax's base.
                                if (bGrava1SPD) objImpuestoSPD1.Base = objImpuestoSPD1.Base + Convert.ToDecimal(ren["IMP1_REG"]);
                                objImpuestoSPD1.Base = Math.Round(objImpuestoSPD1.Base, 6);
                                objImpuestoSPD1.ClaveImpuesto = rstGrava1SPD.Rows[0]["CLAVE_CFDI"].ToString();
                                objImpuestoSPD1.Tipo = TipoImpuestos.Traslado;
                                switch (rstGrava1SPD.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0": objImpuestoSPD1.TipoFactor = "Tasa"; break;
                                    case "1": objImpuestoSPD1.TipoFactor = "Cuota"; break;
                                    case "9": objImpuestoSPD1.TipoFactor = string.Empty; break;
                                }
                                objImpuestoSPD1.Tasa = Convert.ToDecimal(ren["IMP2_ART"]) / 100;
                                objImpuestoSPD1.Importe = Math.Round(Convert.ToDecimal(ren["IMP2_REG"]), 2);

                                if (repositorySPD.EsImpuestoIntegrado(impuesto2F) <= 0) lstImpuestosSPD.Add(objImpuestoSPD1);
                            }
                        }

                        // Assigned even when empty, unlike invoices, which assign only a non-empty
                        // list.
                        objConceptoD.Impuestos = lstImpuestosSPD;
                        #endregion

                        conceptosD.Add(objConceptoD);
                    }
                    objCFDiRequestV3.Conceptos = conceptosD;
                }
                else
                {
                    // NOTAS Y RECIBOS
                    _Sql = "SELECT * FROM tblRenCargosAbonos WHERE FOL_DOC = '" + EscaparTextoSql(strFacturaFolio) + "'";
                                        
                    // 07-02-2018. Código para conceptos Notas y Recibos
                    ConceptoV33 objConceptoNR = new ConceptoV33();
                    // One concept for the whole document. SUB_DOC is IMP_DOC − IVA_DOC from the
                    // header query, with quantity 1.
                    valorUnitario = Convert.ToDecimal(_DataSet.Rows[0]["SUB_DOC"].ToString());
                    objConceptoNR.ValorUnitario = valorUnitario;
                    objConceptoNR.Importe = valorUnitario;
                    objConceptoNR.Descripcion = this.Repository.ExecuteScalar<string>("SELECT DES_CON FROM tblConceptos INNER JOIN tblEncCargosAbonos on tblConceptos.COD_CON = tblEncCargosAbonos.COD_CON WHERE tblEncCargosAbonos.FOL_DOC='" + EscaparTextoSql(strFacturaFolio) + "'");
                    objConceptoNR.Unidad = "PZA";
                    objConceptoNR.Cantidad = 1;
                    objConceptoNR.Clave = "0";

                    nTotalImporte += valorUnitario;
                    dSubTotal += objConceptoNR.Importe;

                    // 2.1
                    objConceptoNR.ClaveProdServ = "84111506"; // Prestaciones de servicios de facturación
                    objConceptoNR.ClaveDeUnidad = "ACT";
                    // Advances (type 7) always carry this fixed description instead of the concept
                    // catalog text.
                    if (strTipoDocto == "7")
                        objConceptoNR.Descripcion = "Anticipo del bien o servicio";

                    DataTable rsDatosIVA = this.Repository.FillRecordSet("SELECT POR_IMP, IVA_DOC, IMP_DOC-IVA_DOC AS IMP_SINIMP FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparTextoSql(strFacturaFolio) + "'");


                    List<ImpuestoConcepto> lstImpuestosNR = new List<ImpuestoConcepto>();
                    // IVA is sent only when the document has a positive amount.
                    if (Convert.ToDecimal(rsDatosIVA.Rows[0]["IVA_DOC"].ToString()) > 0)
                    {
                        // Takes the first IVA code (TIPO_IMP 1) whose rate equals the document's
                        // POR_IMP. A rate without a catalog row has no Rows[0].
                        int codImpuesto = Convert.ToInt32(this.Repository.FillRecordSet("SELECT COD_IMP FROM tblImpuestos WHERE TIPO_IMP = 1 AND POR_IMP = " + rsDatosIVA.Rows[0]["POR_IMP"].ToString()).Rows[0]["COD_IMP"]);
                        DataTable rstGrava1NR = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + codImpuesto.ToString());

                        if (!listaImpNoIntegraImptos.ContainsKey(codImpuesto))
                            listaImpNoIntegraImptos.Add(codImpuesto, Math.Round(Convert.ToDecimal(rsDatosIVA.Rows[0]["IVA_DOC"]), 2));
                        else
                            listaImpNoIntegraImptos[codImpuesto] = listaImpNoIntegraImptos[codImpuesto] + Math.Round(Convert.ToDecimal(rsDatosIVA.Rows[0]["IVA_DOC"]), 2);

                        if (rstGrava1NR.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto objImpuestoNR1 = new ImpuestoConcepto();
                            // 2.1
                            objImpuestoNR1.Base = Math.Round(Convert.ToDecimal(rsDatosIVA.Rows[0]["IMP_SINIMP"]), 6);
                            objImpuestoNR1.ClaveImpuesto = rstGrava1NR.Rows[0]["CLAVE_CFDI"].ToString();
                            objImpuestoNR1.Tipo = TipoImpuestos.Traslado;
                            switch (rstGrava1NR.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": objImpuestoNR1.TipoFactor = "Tasa"; break;
                                case "1": objImpuestoNR1.TipoFactor = "Cuota"; break;
                                case "9": objImpuestoNR1.TipoFactor = string.Empty; break;
                            }
                            objImpuestoNR1.Tasa = Convert.ToDecimal(rsDatosIVA.Rows[0]["POR_IMP"]) / 100;
                            objImpuestoNR1.Importe = Convert.ToDecimal(rsDatosIVA.Rows[0]["IVA_DOC"]);

                            lstImpuestosNR.Add(objImpuestoNR1);
                        }
                    }
                    if (lstImpuestosNR.Count(i => i != null) > 0) objConceptoNR.Impuestos = lstImpuestosNR;

                    conceptos.Add(objConceptoNR);
                    objCFDiRequestV3.Conceptos = conceptos;
                }
            }
            #endregion



            #region Descuento a Encabezado
            // Copia de los descuentos por concepto obtenidos en el ciclo para escribirlos en el ENCABEZADO
            if (objDescuento.TotalDescuento > 0 && bDescuentoDesglosado)
            {
                objDescuento.TotalDescuento = Math.Round(objDescuento.TotalDescuento, 2);
                objCFDiRequestV3.InformacionDeDescuento = objDescuento;
            }
            else
                objCFDiRequestV3.InformacionDeDescuento = null;
            #endregion

            #region Impuestos
            // Both branches assign the same sum of concept amounts. With breakdown those are
            // undiscounted, and the discount is subtracted at the final total.
            if (bDescuentoDesglosado)
            {
                objCFDiRequestV3.SubTotal = dSubTotal;
            }
            else
            {
                objCFDiRequestV3.SubTotal = dSubTotal;
            }
            #endregion



            #region Emisor
            // The issuer comes from the billing cache. The provider name depends on the connection
            // type, and the company code is the header's (always 1 outside invoices).
            objCFDiRequestV3.Emisor = CacheFacturacion.ObtenerEmisor(this.Repository.ConnectionString, (this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"), _DataSet.Rows[0]["COD_EMPRESA"].ToString());
            #endregion

            #region Receptor
            string strSqlR_PED = string.Empty;
            strSqlR_PED = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes" +
                        "\r\n                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID" +
                        "\r\n                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST" +
                        "\r\n                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS" +
                        "\r\n                         WHERE COD_CLI = '" + EscaparTextoSql(_DataSet.Rows[0]["COD_CLI"].ToString()) + "'";
            DataTable rstDataFiscal = this.Repository.FillRecordSet(strSqlR_PED);

            ReceptorV3 objReceptorV3 = new ReceptorV3();

            objReceptorV3.RazonSocial = rstDataFiscal.Rows[0]["NOM_CLI"].ToString();
            // Same stripping as for the generic-RFC check: "XAX-X01 0101000" becomes
            // "XAXX010101000".
            objReceptorV3.RFC = rstDataFiscal.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            objReceptorV3.Email = strEmails;

            // Any country name other than "MEX" makes the receiver foreign and adds residence and
            // foreign tax id.
            if (!rstDataFiscal.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                objReceptorV3.PaisResidencia = rstDataFiscal.Rows[0]["NOM_PAIS"].ToString();
                objReceptorV3.ClaveTributariaExterior = rstDataFiscal.Rows[0]["RIF_CFDI"].ToString();
            }

            if (strTipoDocto == "4")
            {
                // The original invoice's use code is read, but returns always end with G02.
                strSqlR_PED = "SELECT tblFacturasEnc.USO_CFDI FROM tblFacturasEnc INNER JOIN tblEncDevolucion ON tblFacturasEnc.FOLIO_FAC = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "'";
                DataTable rsUSO_CFDI = this.Repository.FillRecordSet(strSqlR_PED);
                objReceptorV3.UsoCFDi = rsUSO_CFDI.Rows[0]["USO_CFDI"].ToString();
                // 2.1
                if (strTipoDocto == "4") objReceptorV3.UsoCFDi = "G02";
                if (string.IsNullOrEmpty(objReceptorV3.UsoCFDi)) objReceptorV3.UsoCFDi = "P01";
            }
            else if (strTipoDocto == "2" || strTipoDocto == "3")
            {
                // Charge and credit documents take the use code of the first invoice reached
                // through their sales notes. Type 2 is then forced to G02, and type 3 falls back
                // to P01 when empty.
                strSqlR_PED = "SELECT NF.FOLIO_FACT, FE.USO_CFDI FROM tblRenCargosAbonos AS CA " +
                    " INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV " +
                    "INNER JOIN tblFacturasEnc AS FE ON FE.FOLIO_FAC = NF.FOLIO_FACT " +
                    "WHERE CA.FOL_DOC = '" + EscaparTextoSql(strFacturaFolio) + "'";
                DataTable rsUSO_CFDI = this.Repository.FillRecordSet(strSqlR_PED);
                objReceptorV3.UsoCFDi = rsUSO_CFDI.Rows[0]["USO_CFDI"].ToString();
                // 2.1
                if (strTipoDocto == "2") objReceptorV3.UsoCFDi = "G02";
                if (string.IsNullOrEmpty(objReceptorV3.UsoCFDi)) objReceptorV3.UsoCFDi = "P01";
            }
            else
                objReceptorV3.UsoCFDi = _DataSet.Rows[0]["USO_CFDI"].ToString();
            // Advances take the header's use code and fall back to P01 when it is empty.
            if (strTipoDocto == "7" && objReceptorV3.UsoCFDi == string.Empty) objReceptorV3.UsoCFDi = "P01";

            DomicilioFiscal objDomicilioFiscal = new DomicilioFiscal();
            objDomicilioFiscal.Calle = rstDataFiscal.Rows[0]["CALL_NUM"].ToString();
            // Empty postal code and interior number become null, so those address fields are
            // omitted instead of sent empty.
            objDomicilioFiscal.CodigoPostal = string.IsNullOrEmpty(rstDataFiscal.Rows[0]["COP_CLI"].ToString()) ? null : rstDataFiscal.Rows[0]["COP_CLI"].ToString();
            objDomicilioFiscal.Colonia = rstDataFiscal.Rows[0]["COL_CLI"].ToString();
            objDomicilioFiscal.Ciudad = rstDataFiscal.Rows[0]["DES_CID"].ToString();
            // An empty municipality makes the locality repeat the city.
            objDomicilioFiscal.Localidad = string.IsNullOrEmpty(rstDataFiscal.Rows[0]["MUN_CID"].ToString()) ? rstDataFiscal.Rows[0]["DES_CID"].ToString() : rstDataFiscal.Rows[0]["MUN_CID"].ToString();
            objDomicilioFiscal.EntidadFederativa = rstDataFiscal.Rows[0]["DES_EST"].ToString();
            objDomicilioFiscal.Pais = rstDataFiscal.Rows[0]["DES_PAIS"].ToString();
            objDomicilioFiscal.NumeroExterior = rstDataFiscal.Rows[0]["NUM_EXT"].ToString();
            objDomicilioFiscal.NumeroInterior = string.IsNullOrEmpty(rstDataFiscal.Rows[0]["NUM_INT"].ToString()) ? null : rstDataFiscal.Rows[0]["NUM_INT"].ToString();

            objReceptorV3.Domicilio = objDomicilioFiscal;

            objCFDiRequestV3.Receptor = objReceptorV3;
            #endregion



            #region Impuestos

            ComprobanteImpuestos cImpuestos = new ComprobanteImpuestos();
            cImpuestos.TotalImpuestosRetenidos = 0;

            List<ComprobanteImpuestosTraslado> lstTraslados = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> lstRetenciones = new List<ComprobanteImpuestosRetencion>();
            List<ComprobanteImpuestosTraslado> lstTrasladosSinRepetir = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> lstRetencionesSinRepetir = new List<ComprobanteImpuestosRetencion>();

            ImpuestosLocales pImpLoc = null;
            List<ImpuestosLocalesTrasladosLocales> lstImpLocTrasladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
            List<ImpuestosLocalesRetencionesLocales> lstImpLocRetencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();

            // Service invoices reuse the tax figures stored when the invoice was made, instead of
            // rebuilding them from the per-line map.
            if (bolFacturaServicio)
            {
                /************************************************************
                 Para FactServicios se arrastran los calculos que se hicieron
                 al momento de realizar la factura y se almacenan en tblfacturasServ
                ************************************************************/
                DataTable rstImpuestos = this.Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'");
                ComprobanteImpuestosRetencion pRetIVA = new ComprobanteImpuestosRetencion();
                pRetIVA.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_RETIVA"].ToString());
                pRetIVA.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                pRetIVA.Tasa = Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_RETIVA"]) / 100;
                pRetIVA.Nombre = "IVA " + Convert.ToInt32(rstImpuestos.Rows[0]["PORC_RETIVA"]) + "%";
                pRetIVA.TipoFactor = "Tasa";
                // Retentions are added only when their amount is positive. The name holds the
                // whole percentage, such as "IVA 10%".
                if (pRetIVA.Importe > 0) lstRetenciones.Add(pRetIVA);

                ComprobanteImpuestosRetencion pRetISR = new ComprobanteImpuestosRetencion();
                pRetISR.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_RETISR"].ToString());
                pRetISR.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                pRetISR.Tasa = Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_RETISR"]) / 100;
                pRetISR.Nombre = "ISR " + Convert.ToInt32(rstImpuestos.Rows[0]["PORC_RETISR"]) + "%";
                pRetISR.TipoFactor = "Tasa";
                if (pRetISR.Importe > 0) lstRetenciones.Add(pRetISR);

                rstImpuestos.Clear();
                // One row joins both tax codes of the service invoice with their types,
                // descriptions, factor and integration flags. The two halves below read the same
                // row.
                rstImpuestos = this.Repository.FillRecordSet("SELECT TI.DES_TIPO, TS.COD_IMPTO, TS.PORC_IMPTO, TS.IMP_IMPTO, TS.COD_IMPTO2, TS.PORC_IMPTO2, TS.IMP_IMPTO2, TS.PORC_RETIVA, TS.IMP_RETIVA, TS.PORC_RETISR, TS.IMP_RETISR, T1.TIPO_IMP, T2.TIPO_IMP AS TIPO_IMP2, " +
                                                                "T2.DES_IMP AS DES_TIPO2, TI2.DES_TIPO AS TIPOIMP2, T1.DES_IMP AS DES_TIPO1, TI.DES_TIPO AS TIPOIMP1, T1.EN_IMPORTE AS EN_IMPORTE1, T2.EN_IMPORTE AS EN_IMPORTE2, T1.INTEGRA_IMP AS INTEGRA_IMP1, T2.INTEGRA_IMP AS INTEGRA_IMP2 FROM ((( " +
                                                                "tblFacturasServ AS TS JOIN tblImpuestos AS T1 ON TS.COD_IMPTO = T1.COD_IMP) JOIN tblTipoImpuesto AS TI ON T1.TIPO_IMP = TI.COD_TIPO) JOIN tblImpuestos AS T2 ON T2.COD_IMP = TS.COD_IMPTO2) " +
                                                                "JOIN tblTipoImpuesto AS TI2 ON T2.TIPO_IMP = TI2.COD_TIPO WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'");
                // A local first tax goes to the local-tax complement. Its amount comes from the
                // map when the code is there; the empty catch keeps IMP_IMPTO when it isn't.
                if (rstImpuestos.Rows[0]["TIPO_IMP"].ToString() == "3")
                {
                    if (pImpLoc == null) pImpLoc = new ImpuestosLocales();
                    ImpuestosLocalesTrasladosLocales pImpLocTraslado = new ImpuestosLocalesTrasladosLocales();
                    pImpLocTraslado.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO"].ToString());
                    try { pImpLocTraslado.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO"])]; } catch (Exception imp) { }
                    pImpLocTraslado.ImpLocTrasladado = rstImpuestos.Rows[0]["DES_TIPO1"].ToString();
                    pImpLocTraslado.TasadeTraslado = Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_IMPTO"].ToString()) / 100;
                    lstImpLocTrasladosLocales.Add(pImpLocTraslado);
                }
                else if (rstImpuestos.Rows[0]["TIPOIMP1"].ToString() != "EXENTO")
                {
                    // Se trasladan el IVA y el IEPS que no se integra.
                    if (rstImpuestos.Rows[0]["DES_TIPO1"].ToString().Contains("IVA") ||
                        (rstImpuestos.Rows[0]["DES_TIPO1"].ToString().Contains("IEPS") && !Math.Abs(Convert.ToInt32(rstImpuestos.Rows[0]["INTEGRA_IMP1"])).Equals(1)))
                    {
                        bool flgFound1 = false;
                        foreach (ComprobanteImpuestosTraslado trasladoF in lstTraslados)
                        {
                            // Matches an existing transfer by rate. On a match the amount becomes
                            // the map total when the code is present.
                            if (trasladoF.Tasa == Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_IMPTO"].ToString()))
                            {
                                flgFound1 = true;
                                trasladoF.Importe = trasladoF.Importe + Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO"]);
                                try
                                {
                                    trasladoF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception imp) { }
                                break;
                            }
                        }
                        if (!flgFound1)
                        {
                            ComprobanteImpuestosTraslado trasladoF = new ComprobanteImpuestosTraslado();
                            trasladoF.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO"].ToString());
                            try
                            {
                                trasladoF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO"])];
                            }
                            catch (Exception imp) { }
                            switch (rstImpuestos.Rows[0]["EN_IMPORTE1"].ToString())
                            {
                                case "0": trasladoF.TipoFactor = "Tasa"; break;
                                case "1": trasladoF.TipoFactor = "Cuota"; break;
                                case "9": trasladoF.TipoFactor = string.Empty; break;
                            }
                            trasladoF.Tasa = Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_IMPTO"].ToString()) / 100;
                            // 2.1 Convert from string to enum for TIPOIMP1
                            trasladoF.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), rstImpuestos.Rows[0]["TIPOIMP1"].ToString(), true);
                            // A first-tax transfer is kept even with a zero amount. The second-tax
                            // branch below keeps only positive ones.
                            if (trasladoF.Importe >= 0) lstTraslados.Add(trasladoF);
                        }
                    }

                    if (rstImpuestos.Rows[0]["DES_TIPO1"].ToString().Contains("ISR"))
                    {
                        bool flgFound1R = false;
                        foreach (ComprobanteImpuestosRetencion retencionF in lstRetenciones)
                        {
                            // Existing retentions are matched by the first three letters of the
                            // name and by the percentage text inside it.
                            if (retencionF.Nombre.Substring(0, 3).Contains(rstImpuestos.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3)) && retencionF.Nombre.Contains(rstImpuestos.Rows[0]["PORC_IMPTO"].ToString()))
                            {
                                flgFound1R = true;
                                retencionF.Importe = retencionF.Importe + Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO"]);
                                try
                                {
                                    retencionF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception imp) { }
                                break;
                            }
                        }
                        if (!flgFound1R)
                        {
                            // A new retention is IVA or ISR by the first three letters of the
                            // description. Other prefixes add nothing.
                            if (rstImpuestos.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                ComprobanteImpuestosRetencion retencionF = new ComprobanteImpuestosRetencion();
                                retencionF.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO"].ToString());
                                try
                                {
                                    retencionF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception imp) { }
                                retencionF.Nombre = "IVA " + Convert.ToInt32(rstImpuestos.Rows[0]["PORC_IMPTO"]) + "%";
                                retencionF.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                if (retencionF.Importe > 0) lstRetenciones.Add(retencionF);
                            }
                            if (rstImpuestos.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                ComprobanteImpuestosRetencion retencionF = new ComprobanteImpuestosRetencion();
                                retencionF.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO"].ToString());
                                try
                                {
                                    retencionF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception imp) { }
                                retencionF.Nombre = "ISR " + Convert.ToInt32(rstImpuestos.Rows[0]["PORC_IMPTO"]) + "%";
                                retencionF.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                if (retencionF.Importe > 0) lstRetenciones.Add(retencionF);
                            }
                        }
                    }
                }
                // Same handling as the first tax, applied to the second code of the service
                // invoice.
                if (rstImpuestos.Rows[0]["TIPO_IMP2"].ToString() == "3")
                {
                    if (pImpLoc == null) pImpLoc = new ImpuestosLocales();
                    ImpuestosLocalesTrasladosLocales pImpLocTraslado = new ImpuestosLocalesTrasladosLocales();
                    pImpLocTraslado.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO2"].ToString());
                    try { pImpLocTraslado.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO2"])]; } catch (Exception imp) { }
                    pImpLocTraslado.ImpLocTrasladado = rstImpuestos.Rows[0]["DES_TIPO2"].ToString();
                    pImpLocTraslado.TasadeTraslado = Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_IMPTO2"].ToString()) / 100;
                    lstImpLocTrasladosLocales.Add(pImpLocTraslado);
                }
                else if (rstImpuestos.Rows[0]["TIPOIMP2"].ToString() != "EXENTO")
                {
                    // Se trasladan el IVA y el IEPS que no se integra.
                    if (rstImpuestos.Rows[0]["DES_TIPO2"].ToString().Contains("IVA") ||
                        (rstImpuestos.Rows[0]["DES_TIPO2"].ToString().Contains("IEPS") && !Math.Abs(Convert.ToInt32(rstImpuestos.Rows[0]["INTEGRA_IMP2"])).Equals(1)))
                    {

                        bool flgFound2 = false;
                        foreach (ComprobanteImpuestosTraslado trasladoF in lstTraslados)
                        {
                            if (trasladoF.Tasa == Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                flgFound2 = true;
                                trasladoF.Importe = trasladoF.Importe + Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO2"]);
                                try
                                {
                                    trasladoF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception imp) { }
                                break;
                            }
                        }
                        if (!flgFound2)
                        {
                            ComprobanteImpuestosTraslado trasladoF = new ComprobanteImpuestosTraslado();
                            trasladoF.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO2"].ToString());
                            try
                            {
                                trasladoF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO2"])];
                            }
                            catch (Exception imp) { }

                            switch (rstImpuestos.Rows[0]["EN_IMPORTE2"].ToString())
                            {
                                case "0": trasladoF.TipoFactor = "Tasa"; break;
                                case "1": trasladoF.TipoFactor = "Cuota"; break;
                                case "9": trasladoF.TipoFactor = string.Empty; break;
                            }
                            trasladoF.Tasa = Convert.ToDecimal(rstImpuestos.Rows[0]["PORC_IMPTO2"].ToString()) / 100;
                            // 2.1 Convert from string to enum for TIPOIMP2
                            trasladoF.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), rstImpuestos.Rows[0]["TIPOIMP2"].ToString(), true);
                            // Only positive second-tax transfers are added.
                            if (trasladoF.Importe > 0) lstTraslados.Add(trasladoF);
                        }
                    }

                    if (rstImpuestos.Rows[0]["DES_TIPO2"].ToString().Contains("ISR"))
                    {
                        bool flgFound2R = false;
                        foreach (ComprobanteImpuestosRetencion retencionF in lstRetenciones)
                        {
                            if (retencionF.Nombre.Substring(0, 3).Contains(rstImpuestos.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3)) && retencionF.Nombre.Contains(rstImpuestos.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                flgFound2R = true;
                                retencionF.Importe = retencionF.Importe + Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO2"]);
                                try
                                {
                                    retencionF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception imp) { }
                                break;
                            }
                        }
                        if (!flgFound2R)
                        {
                            if (rstImpuestos.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                ComprobanteImpuestosRetencion retencionF = new ComprobanteImpuestosRetencion();
                                retencionF.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO2"].ToString());
                                try
                                {
                                    retencionF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception imp) { }
                                retencionF.Nombre = "IVA " + Convert.ToInt32(rstImpuestos.Rows[0]["PORC_IMPTO2"]) + "%";
                                retencionF.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                if (retencionF.Importe > 0) lstRetenciones.Add(retencionF);
                            }
                            if (rstImpuestos.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                ComprobanteImpuestosRetencion retencionF = new ComprobanteImpuestosRetencion();
                                retencionF.Importe = Convert.ToDecimal(rstImpuestos.Rows[0]["IMP_IMPTO2"].ToString());
                                try
                                {
                                    retencionF.Importe = listaImpNoIntegraImptos[Convert.ToInt32(rstImpuestos.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception imp) { }
                                retencionF.Nombre = "ISR " + Convert.ToInt32(rstImpuestos.Rows[0]["PORC_IMPTO2"]) + "%";
                                retencionF.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                if (retencionF.Importe > 0) lstRetenciones.Add(retencionF);
                            }
                        }
                    }
                }
            }
            else
            {
                // Every code collected from the lines becomes one header entry. Its amount is the
                // map total.
                foreach (KeyValuePair<int, decimal> ImptoNoIntegraFact in listaImpNoIntegraImptos)
                {
                    DataTable rstImpuestos = this.Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + ImptoNoIntegraFact.Key.ToString());
                    // Local taxes go to the complement with their description and rate as a
                    // fraction.
                    if (rstImpuestos.Rows[0]["TIPO_IMP"].ToString() == "3")
                    {
                        if (!bolFacturaServicio)
                        {
                            if (pImpLoc == null) pImpLoc = new ImpuestosLocales();
                            ImpuestosLocalesTrasladosLocales pImpLocTraslado = new ImpuestosLocalesTrasladosLocales();
                            pImpLocTraslado.Importe = ImptoNoIntegraFact.Value;
                            pImpLocTraslado.ImpLocTrasladado = rstImpuestos.Rows[0]["DES_IMP"].ToString();
                            pImpLocTraslado.TasadeTraslado = Convert.ToDecimal(rstImpuestos.Rows[0]["POR_IMP"].ToString()) / 100;
                            lstImpLocTrasladosLocales.Add(pImpLocTraslado);
                        }
                    }
                    else
                    {
                        // Solo se trasladan los impuestos no exentos que no se integran.
                        if (rstImpuestos.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && !Math.Abs(Convert.ToInt32(rstImpuestos.Rows[0]["INTEGRA_IMP"])).Equals(1))
                        {
                            ComprobanteImpuestosTraslado impTraslado = new ComprobanteImpuestosTraslado();
                            // 2.1 Convert from string to enum for ClaveCFDi
                            impTraslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), rstImpuestos.Rows[0]["CLAVE_CFDI"].ToString());
                            switch (rstImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": impTraslado.TipoFactor = "Tasa"; break;
                                case "1": impTraslado.TipoFactor = "Cuota"; break;
                                case "9": impTraslado.TipoFactor = string.Empty; break;
                            }
                            impTraslado.Tasa = Convert.ToDecimal(rstImpuestos.Rows[0]["POR_IMP"]) / 100;
                            impTraslado.Importe = ImptoNoIntegraFact.Value;
                            lstTraslados.Add(impTraslado);
                        }
                    }
                } // FOREACH()

                cImpuestos.Traslados = lstTrasladosSinRepetir.ToArray();
                #endregion
            } // ELSE()

            // For type 2, linked documents (FOL_GRL equal to this folio) replace every transfer
            // with one IVA entry from the first linked row.
            if (strTipoDocto == "2")
            {
                DataTable rsDatosIVAG = this.Repository.FillRecordSet("SELECT IMP_DOC, IVA_DOC, POR_IMP, 0 AS EN_IMPORTE FROM tblEncCargosAbonos WHERE FOL_GRL = '" + EscaparTextoSql(strFacturaFolio.Trim()) + "'");
                if (rsDatosIVAG.Rows.Count > 0)
                {
                    lstTraslados.Clear();

                    ComprobanteImpuestosTraslado impTraslado = new ComprobanteImpuestosTraslado();
                    #region Tipo, Forma, Tasa e Importe de impuestos trasladados
                    // 2.1 Impuestos.Tipo
                    impTraslado.Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;
                    switch (rsDatosIVAG.Rows[0]["EN_IMPORTE"].ToString())
                    {
                        case "0": impTraslado.TipoFactor = "Tasa"; break;
                        case "1": impTraslado.TipoFactor = "Cuota"; break;
                        case "9": impTraslado.TipoFactor = string.Empty; break;
                    }
                    // A zero stored rate is derived from the amounts: IMP_DOC 116 and IVA_DOC 16
                    // give 116 × 100 / 100 − 100 = 16, then 0.16 below.
                    if (Convert.ToDecimal(rsDatosIVAG.Rows[0]["POR_IMP"]).Equals(0))
                        impTraslado.Tasa = Math.Round((decimal)rsDatosIVAG.Rows[0]["IMP_DOC"] * 100 / ((decimal)rsDatosIVAG.Rows[0]["IMP_DOC"] - (decimal)rsDatosIVAG.Rows[0]["IVA_DOC"]) - 100, 0);
                    else
                        impTraslado.Tasa = Convert.ToDecimal(rsDatosIVAG.Rows[0]["POR_IMP"]);
                    impTraslado.Tasa = impTraslado.Tasa / 100;
                    impTraslado.Importe = Convert.ToDecimal(rsDatosIVAG.Rows[0]["IVA_DOC"].ToString());
                    lstTraslados.Add(impTraslado);
                    nTotalImporte += impTraslado.Importe;
                    #endregion
                }
            }

            // Paso final para asegurarnos de qur no hubieran repetidos
            foreach (ComprobanteImpuestosTraslado itemImp in lstTraslados)
            {
                bool bExiste = false;
                foreach (ComprobanteImpuestosTraslado itemImp2 in lstTrasladosSinRepetir)
                {
                    if (itemImp2.Tasa.Equals(itemImp.Tasa) && itemImp2.Impuesto.Equals(itemImp.Impuesto))
                    {
                        itemImp2.Importe += itemImp.Importe;
                        bExiste = true;
                        break;
                    }
                }
                if (!bExiste && itemImp.Importe >= 0)
                {
                    ComprobanteImpuestosTraslado impTraslado = new ComprobanteImpuestosTraslado();
                    impTraslado.Importe = itemImp.Importe;
                    impTraslado.TipoFactor = itemImp.TipoFactor;
                    impTraslado.Tasa = itemImp.Tasa;
                    impTraslado.Impuesto = itemImp.Impuesto;
                    lstTrasladosSinRepetir.Add(impTraslado);
                }
            }

            cImpuestos.Traslados = lstTrasladosSinRepetir.ToArray();
            // Summed over the unmerged list with each amount rounded to cents, so the total
            // matches the transfers before merging.
            cImpuestos.TotalImpuestosTrasladados = lstTraslados.Sum(P => Math.Round(P.Importe, 2));
            cImpuestos.TotalImpuestosTrasladadosSpecified = true;
            cImpuestos.TotalImpuestosRetenidos = lstRetenciones.Sum(P => Math.Round(P.Importe, 2));
            cImpuestos.TotalImpuestosRetenidosSpecified = true;
            // Retentions are passed on without merging.
            lstRetencionesSinRepetir = lstRetenciones;
            cImpuestos.Retenciones = lstRetencionesSinRepetir.ToArray();

            int iCount = cImpuestos.Traslados.Count();
            // Empty arrays become null, so the serializer omits the transfer and retention nodes.
            if (iCount.Equals(0)) cImpuestos.Traslados = null;
            iCount = cImpuestos.Retenciones.Count();
            if (iCount.Equals(0)) cImpuestos.Retenciones = null;
            objCFDiRequestV3.Impuestos = cImpuestos;


            Complemento pComplemento = new Complemento();

            // Local retentions are never filled in this method, so only local transfers create the
            // complement. pImpLoc was created with the first one.
            if (lstImpLocTrasladosLocales.Count > 0 || lstImpLocRetencionesLocales.Count > 0)
            {                
                pImpLoc.TotaldeTraslados = lstImpLocTrasladosLocales.Sum(P => P.Importe);
                pImpLoc.TotaldeRetenciones = lstImpLocRetencionesLocales.Sum(P => P.Importe);
                pImpLoc.TrasladosLocales = lstImpLocTrasladosLocales;
                pImpLoc.RetencionesLocales = lstImpLocRetencionesLocales;

                pComplemento.Complementos.Add(pImpLoc);
                objCFDiRequestV3.Complemento = pComplemento;
            }
            #endregion

            #region Totales
            // 2.1
            objCFDiRequestV3.TotalFacturar = Math.Round(objCFDiRequestV3.SubTotal 
                                                        - objDescuento.TotalDescuento 
                                                        + objCFDiRequestV3.Impuestos.TotalImpuestosTrasladados 
                                                        - objCFDiRequestV3.Impuestos.TotalImpuestosRetenidos, 2);
            if (pImpLoc != null)
                objCFDiRequestV3.TotalFacturar += Math.Round(pImpLoc.TotaldeTraslados - pImpLoc.TotaldeRetenciones, 2);

            // The currency is always code 1. The exchange rate from the table then passes through
            // the INI-file helper, which can replace it.
            strSqlPedimento_PED = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            DataTable rsClienteM = this.Repository.FillRecordSet(strSqlPedimento_PED);
            objCFDiRequestV3.Moneda = rsClienteM.Rows[0]["DES_MON"].ToString();
            objCFDiRequestV3.TipoDeCambio = Convert.ToDecimal(rsClienteM.Rows[0]["TIP_CAM"]);
            objCFDiRequestV3.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(objCFDiRequestV3.TipoDeCambio);
            objCFDiRequestV3.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";
            #endregion

            #region Método de Pago
            // A service invoice is PUE unless its payment key COD_PAG is 0, which makes it PPD.
            if (bolFacturaServicio)
            {
                objCFDiRequestV3.MetodoDePago = c_MetodoPago.PUE.ToString();
                _Sql = "SELECT COD_PAG FROM tblFacturasServ AS FS INNER JOIN tblFormasPago AS FP ON FS.FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "' AND FS.MET_PAGO = FP.COD_FRP";
                DataTable rsCC = this.Repository.FillRecordSet(_Sql);
                decimal _credito = Convert.ToInt32(rsCC.Rows[0]["COD_PAG"].ToString());
                if (_credito.Equals(0)) objCFDiRequestV3.MetodoDePago = c_MetodoPago.PPD.ToString();
            }
            else
            {
                if (!string.IsNullOrEmpty(formaPagoSAT))
                    objCFDiRequestV3.MetodoDePago = formaPagoSAT.Trim() == "99" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                else
                {
                    switch (strTipoDocto)
                    {
                        case "1":
                            // Invoices copy the method stored on their header verbatim. Its text
                            // must parse as a c_MetodoPago name below.
                            DataTable rsc = this.Repository.FillRecordSet("SELECT SAT_MPAGO FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparTextoSql(strFacturaFolio) + "'");
                            objCFDiRequestV3.MetodoDePago = rsc.Rows[0]["SAT_MPAGO"].ToString();
                            break;
                        case "3":
                            objCFDiRequestV3.MetodoDePago = c_MetodoPago.PPD.ToString();
                            break;
                        case "2":
                        case "7":
                            objCFDiRequestV3.MetodoDePago = c_MetodoPago.PUE.ToString();
                            break;
                        case "4":
                            _Sql = "SELECT METODO_PAGO FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "';";
                            DataTable rsMETODO_PAGO = this.Repository.FillRecordSet(_Sql);
                            // Returns copy PUE or PPD from the original invoice. Any other stored
                            // value becomes PUE after the second lookup.
                            if (rsMETODO_PAGO.Rows[0]["METODO_PAGO"].ToString() == "PUE" || rsMETODO_PAGO.Rows[0]["METODO_PAGO"].ToString() == "PPD")
                                objCFDiRequestV3.MetodoDePago = rsMETODO_PAGO.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            else
                            {
                                rsMETODO_PAGO.Clear();
                                _Sql = "SELECT FE.METODO_PAGO, FE.CVEPAGO_SAT\r\n                                                FROM tblEncDevolucion AS DEV\r\n                                                INNER JOIN tblFacturaElectronica AS FE ON FE.FOLIO_INTERNO = DEV.FOLIO_FACT" +
                                 "\r\n                                        WHERE DEV.FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "'";
                                rsMETODO_PAGO = this.Repository.FillRecordSet(_Sql);
                                objCFDiRequestV3.MetodoDePago = rsMETODO_PAGO.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Case-insensitive parse. It throws when MetodoDePago is null or not a member name or
            // number of c_MetodoPago.
            objCFDiRequestV3.MetodoPago = (c_MetodoPago)Enum.Parse(typeof(c_MetodoPago), objCFDiRequestV3.MetodoDePago, true);
            #endregion

            #region Lugar de expedición
            _Sql = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            // Reads the issuing place of company 1.
            DataTable rsDE = this.Repository.FillRecordSet(_Sql);
            // No row, or an empty first column, gives "No Identificado" for both fields.
            objCFDiRequestV3.LugarExpedicion = (rsDE.Rows.Count.Equals(0) || rsDE.Rows[0][0].Equals(string.Empty)) ? "No Identificado" : rsDE.Rows[0]["CP_EMP"].ToString();
            objCFDiRequestV3.LugarDeExpedicion = (rsDE.Rows.Count.Equals(0) || rsDE.Rows[0][0].Equals(string.Empty)) ? "No Identificado" : rsDE.Rows[0]["DES_EXPED"].ToString();
            #endregion

            #region Generar CFDi de Anticipo cuando el CFDi de Factura se envía por Confirmación 
            // A non-blank confirmation code is sent as is. Blank values leave the field unset.
            if (!_DataSet.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                objCFDiRequestV3.Confirmacion = _DataSet.Rows[0]["CONF_CFDI"].ToString();
            #endregion

            #region Sustitución
            string strFolioSustituto = _DataSet.Rows[0]["SUSTIT_FACT"].ToString();

            List<ComprobanteCfdiRelacionadosCfdiRelacionado> alCfdiRelacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados CfdiRelacionado = new ComprobanteCfdiRelacionados();
            switch (strTipoDocto)
            {
                case "1":
                    #region Si tiene folio sustituto significa que el timbre usado para sustituir se requiere almacenar.
                    // A substitute folio relates the replaced invoice by UUID and total with type
                    // "04". It also sets the advance flag and folio for the caller.
                    if (strFolioSustituto.Length > 0)
                    {
                        _Sql = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparTextoSql(strFolioSustituto) + "'";
                        DataTable rsTOT_DOC = this.Repository.FillRecordSet(_Sql);
                        decimal sustTot = Convert.ToDecimal(rsTOT_DOC.Rows[0]["TOT_DOC"].ToString());

                        _Sql = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparTextoSql(strFolioSustituto) + "'";
                        DataTable rsTIMBRE_UUID = this.Repository.FillRecordSet(_Sql);
                        string sustUUID = rsTIMBRE_UUID.Rows[0]["TIMBRE_UUID"].ToString();

                        alCfdiRelacionados.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                        {
                            FolioInternoPS = strFolioSustituto + " (SUSTIT.)",
                            UUID = sustUUID,
                            Importe = sustTot
                        });

                        if (alCfdiRelacionados.Count > 0)
                        {
                            CfdiRelacionado.CfdiRelacionado = alCfdiRelacionados.ToArray();
                            CfdiRelacionado.TipoRelacion = "04";

                            objCFDiRequestV3.CfdiRelacionados = CfdiRelacionado;

                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                    }
                    else
                    {
                        // Without substitution, related advance folios become relations of type
                        // Constantes.RelacionAnticipos. When at least one exists, the caller is
                        // told to issue the advance note next.
                        bool flagLstAnticipos = RevisarSiEsFolioAnticipo(strFacturaFolio);
                        foreach (DataRow filaAnticipo in ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, flagLstAnticipos).Rows)
                        {
                            alCfdiRelacionados.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                            {
                                FolioInternoPS = filaAnticipo["FOLIO_INTERNO"].ToString(),
                                UUID = filaAnticipo["TIMBRE_UUID"].ToString(),
                                Importe = Convert.ToDecimal(filaAnticipo["IMP_DOC"].ToString())
                            });
                        }

                        if (alCfdiRelacionados.Count > 0)
                        {
                            CfdiRelacionado.CfdiRelacionado = alCfdiRelacionados.ToArray();
                            CfdiRelacionado.TipoRelacion = Constantes.RelacionAnticipos;

                            objCFDiRequestV3.CfdiRelacionados = CfdiRelacionado;

                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                    }
                    #endregion
                    break;

                case "2":
                case "3":
                    // Each sales note referenced by the charge or credit document yields its
                    // invoice's UUID. Every listed folio needs an e-invoice row.
                    DataTable rstRelac = this.Repository.FillRecordSet("SELECT NF.FOLIO_FACT AS FOLIO_REL, IMP_DOC\r\n" +
                                   "                                    FROM tblRenCargosAbonos AS CA " +
                                   "                                    INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV " +
                                   "                                    WHERE CA.FOL_DOC = '" + EscaparTextoSql(strFacturaFolio) + "'");

                    foreach (DataRow item in rstRelac.Rows)
                    {
                        _Sql = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparTextoSql(item["FOLIO_REL"].ToString()) + "';";
                        DataTable ss = this.Repository.FillRecordSet(_Sql);
                        string folioFiscal = ss.Rows[0]["TIMBRE_UUID"].ToString();

                        ComprobanteCfdiRelacionadosCfdiRelacionado CfdiRelacionadoDev = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        CfdiRelacionadoDev.FolioInternoPS = item["FOLIO_REL"].ToString();
                        CfdiRelacionadoDev.UUID = folioFiscal;
                        CfdiRelacionadoDev.Importe = Convert.ToDecimal(item["IMP_DOC"].ToString());

                        alCfdiRelacionados.Add(CfdiRelacionadoDev);
                    }

                    // Assigned even with no related rows, so types 2 and 3 always carry a relation
                    // node. The type is "01" for 2 and "02" for 3.
                    CfdiRelacionado.CfdiRelacionado = alCfdiRelacionados.ToArray();
                    if (strTipoDocto.Equals("2"))
                        CfdiRelacionado.TipoRelacion = "01";
                    else
                        CfdiRelacionado.TipoRelacion = "02";

                    objCFDiRequestV3.CfdiRelacionados = CfdiRelacionado;
                    break;

                case "4":
                    ComprobanteCfdiRelacionados CfdiRelacionadoND = new ComprobanteCfdiRelacionados();
                    // Validar Devolución
                    _Sql = "SELECT FOLIO_FACT AS FOLIO_REL, TOT_DEV FROM tblEncDevolucion WHERE tblEncDevolucion.FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "';";
                    DataTable rstRelD = this.Repository.FillRecordSet(_Sql);
                    // A return must point to exactly one invoice. It is related with type "03" and
                    // the return total, and anything else stops the build.
                    if (rstRelD.Rows.Count == 1)
                    {
                        string strFolioRelacionado = rstRelD.Rows[0]["FOLIO_REL"].ToString();

                        List<ComprobanteCfdiRelacionadosCfdiRelacionado> alCfdiRelacionadosND = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
                        ComprobanteCfdiRelacionadosCfdiRelacionado CfdiRelacionadoD = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        _Sql = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparTextoSql(strFolioRelacionado) + "'";
                        DataTable rsTIMBRE_UUID_1 = this.Repository.FillRecordSet(_Sql);

                        CfdiRelacionadoD.FolioInternoPS = strFolioRelacionado;
                        CfdiRelacionadoD.UUID = rsTIMBRE_UUID_1.Rows[0]["TIMBRE_UUID"].ToString();
                        CfdiRelacionadoD.Importe = Convert.ToDecimal(rstRelD.Rows[0]["TOT_DEV"].ToString());
                        alCfdiRelacionadosND.Add(CfdiRelacionadoD);

                        CfdiRelacionadoND.TipoRelacion = "03"; // 03 Devolución
                        CfdiRelacionadoND.CfdiRelacionado = alCfdiRelacionadosND.ToArray();

                        objCFDiRequestV3.CfdiRelacionados = CfdiRelacionadoND;
                    }
                    else
                        throw new Exception("Error: No se encontró el folio relacionado para la Devolución.");
                    break;
                default:
                    break;
            }
            #endregion

            #region Tipo de moneda y Tipo de cambio
            // Returns take the currency abbreviation of the original e-invoice. "MN" is turned
            // into the abbreviation of currency 1.
            if (strTipoDocto == "4")
            {
                _Sql = "SELECT TIPO_MONEDA AS ABREVIA FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparTextoSql(strFacturaFolio) + "';";
                DataTable rsABREVIA = this.Repository.FillRecordSet(_Sql);
                objCFDiRequestV3.TipoMonedaAbrev = rsABREVIA.Rows[0]["ABREVIA"].ToString().Trim();
                // 2.1 Ajuste para enviar las monedas
                if (objCFDiRequestV3.TipoMonedaAbrev.Equals("MN"))
                {
                    string strSqlMoneda_Pac = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1;";
                    DataTable rsMP_Pac = this.Repository.FillRecordSet(strSqlMoneda_Pac);
                    objCFDiRequestV3.TipoMonedaAbrev = rsMP_Pac.Rows[0]["ABREVIA"].ToString().Trim();
                }
            }
            else
                objCFDiRequestV3.TipoMonedaAbrev = rsClienteM.Rows[0]["ABREVIA"].ToString();

            // Totals of 2 or more use the plural currency name. A total of 1.50 keeps the name as
            // stored.
            if (objCFDiRequestV3.TotalFacturar >= 2)
                objCFDiRequestV3.Moneda = objCFDiRequestV3.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
            #endregion

            #region Notas de venta
            objCFDiRequestV3.NotaFactura = _DataSet.Rows[0]["NOTA"].ToString();
            List<string> _NotaDeVenta = new List<string>();
            if (imprimirNotasVenta)
            {
                switch (strTipoDocto)
                {
                    case "1":
                        // Generic-article invoices list no sales notes.
                        if (bTraerArticulosGenericosSAT) break;
                        // Each note is listed as folio and its rounded total, subtotal and IVA,
                        // such as "NV10($116.00 $100.00 $16.00)".
                        _Sql = "SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" + EscaparTextoSql(strFacturaFolio) + "';";
                        rsTemp = this.Repository.FillRecordSet(_Sql);
                        foreach (DataRow ren in rsTemp.Rows)
                            _NotaDeVenta.Add(ren["FOLIO_NV"].ToString() + "($" + ren["TOT_DOC"].ToString() + " $" + ren["SUB_DOC"].ToString() + " $" + ren["IVA_DOC"].ToString() + ")");
                        break;
                    default:
                        // Other types list the distinct referenced notes of the documents linked
                        // by FOL_GRL, without amounts.
                        _Sql = "SELECT DISTINCT tblRenCargosAbonos.FOL_REF AS FOLIO_NV\r\n                                FROM tblEncCargosAbonos JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC = tblRenCargosAbonos.FOL_DOC " +
                               "                                WHERE tblEncCargosAbonos.FOL_GRL = '" + EscaparTextoSql(strFacturaFolio) + "'";
                        rsTemp = this.Repository.FillRecordSet(_Sql);
                        foreach (DataRow ren in rsTemp.Rows)
                            _NotaDeVenta.Add(ren["FOLIO_NV"].ToString());
                        break;
                }
            }
            objCFDiRequestV3.NotaDeVentas = _NotaDeVenta;
            #endregion

            Cursor.Current = Cursors.Default;

            #region Limpiar campos para Traslado

            // Transfers and payments drop payment conditions, taxes, form and method. Payroll
            // drops only conditions and taxes. TipoDeComprobante was set earlier by
            // DefinirTipoPrecomprobante.
            switch (objCFDiRequestV3.TipoDeComprobante)
            {
                case "T":
                case "P":
                    objCFDiRequestV3.CondicionesDePago = null;
                    objCFDiRequestV3.Impuestos = null;
                    objCFDiRequestV3.FormaPago = null;
                    objCFDiRequestV3.MetodoDePago = null;
                    break;
                case "N":
                    // 27-12-2017. Para que no marque error en el SAT
                    objCFDiRequestV3.CondicionesDePago = null;
                    objCFDiRequestV3.Impuestos = null;
                    break;
                default:
                    break;
            }
            #endregion

            return objCFDiRequestV3;
        }

        /// <summary>
        /// Doubles every apostrophe so a value fits inside a quoted SQL literal: D'ORO becomes
        /// D''ORO. A null value returns null.
        /// </summary>
        private static string EscaparTextoSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
