/*
 * Builds one CFDi version 4 request for a stored document folio by reading the sale, return or
 * charge/credit tables and mapping them onto a CFDiRequestV4. The two-character document type
 * first picks the header query and is then cut to one character. That short code drives every
 * later choice: payment form, concept rows, receiver use, payment method, related CFDIs and
 * currency. The per-line loops fill sumaImptos, a map from tax code to amount that later becomes
 * the document-level transfers, except on services invoices, whose taxes come from
 * tblFacturasServ. Totals are recomputed from the built concepts and taxes rather than taken from
 * the header.
 */
namespace LorroRo
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.ServiceModel.Security.Tokens;
  using System.Windows.Forms;


  using LansaNix.Framework.CFDi.Business.Entity.Contract;

  using LorroRo.Models;

  /// <summary>Class CFDiBuilderV4.</summary>
  public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Returns the filled request for strFacturaFolio. strTipoDocto "00" is handled as "01"
        /// with the general-sale flag set; "01" reads invoices, "04" returns, and any other code
        /// the charge/credit header. A non-empty formaPagoSAT overrides the looked-up payment form
        /// and decides PUE or PPD. bDescuentoDesglosado turns on per-line discounts, desglosarIEPS
        /// changes how the discounted unit value is taken, and imprimirNotasVenta fills
        /// NotaDeVentas. Throws ApplicationException when the header has no rows or the certificate
        /// check fails.
        /// </summary>
        private CFDiRequestV4 GeneraFactura_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS)
        {
            // Dictionary de los impuestos involucrados en la factura, el decimal es la sumatoria de todos los importes
            IDictionary<int, decimal> sumaImptos = new Dictionary<int, decimal>();
            string strFechaEmisionCFDi = "";
            // Set for type "00" or, later, for a general-public invoice made only of VTADIA rows;
            // when true, the type 1 sale-note list at the end is left empty.
            bool notaVtaPorGral = false;

            // "00" reuses the invoice header query, because the switch below only tells "01" and
            // "04" apart from everything else.
            if (strTipoDocto == "00")
            {
                strTipoDocto = "01";
                notaVtaPorGral = true;
            }

            // The count only includes lines with a positive ImpInt_Ren whose two tax codes both
            // have a positive Integra_Imp; the IS NOT NULL tests make the LEFT JOINs act as inner
            // joins. One such line switches discount breakdown off for the whole document, which
            // changes the unit value, discount and tax base rules in the concept loop.
            if (bDescuentoDesglosado)
            {
                DataTable impuestoIntegradoTable = Repository.FillRecordSet(
                    "SELECT COUNT(FR.ImpInt_Ren) AS CambiarSiMayorACero " +
                    "FROM tblfacturasren AS FR " +
                    "LEFT JOIN tblImpuestos AS I1 ON FR.Cod1_Imp = I1.Cod_Imp " +
                    "LEFT JOIN tblImpuestos AS I2 ON FR.Cod2_Imp = I2.Cod_Imp " +
                    "WHERE Folio_Fac = '" + EscaparValorSql(strFacturaFolio) + "' AND FR.ImpInt_Ren > 0 " +
                    "AND (I1.Integra_Imp IS NOT NULL AND I2.Integra_Imp IS NOT NULL AND I1.Integra_Imp > 0 AND I2.Integra_Imp > 0);");
                // COUNT returns a single row even when nothing matches, so Rows[0] is present; two
                // qualifying lines give 2 and disable the breakdown.
                if (Convert.ToInt32(impuestoIntegradoTable.Rows[0]["CambiarSiMayorACero"]) > 0)
                {
                    bDescuentoDesglosado = false;
                }
            }

            // Encabezado del documento según su tipo
            DataTable cargosYAbonosTable;
            // The three queries alias their columns to one shape (TOT_DOC, SUB_DOC, IMPORTE_CRED,
            // FEC_VENC, FEC_FAC, COD_EMPRESA, NOTA, USO_CFDI, CONF_CFDI, SUSTIT_FACT and others),
            // so the rest of the method reads cargosYAbonosTable the same way for every type. The
            // switch must run while strTipoDocto still has two characters.
            switch (strTipoDocto)
            {
                case "01":
                    // Invoices read their header columns as stored, including credit amount, due
                    // date, company, use code and the substitution folio used later to relate a
                    // replaced invoice.
                    cargosYAbonosTable = Repository.FillRecordSet(
                        "SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, USO_CFDI, CONF_CFDI, SUSTIT_FACT " +
                        "FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'");
                    break;
                case "04":
                    // For returns, SUB_DOC adds IMPTO_INT back to SUB_DEV, credit amount and
                    // discount are zero, and USO_CFDI and SUSTIT_FACT are empty, so the credit
                    // terms become "A 0 DIAS" and no substitution is related.
                    cargosYAbonosTable = Repository.FillRecordSet(
                        "SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT " +
                        "FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "'");
                    break;
                // Any code other than "01" and "04" lands here, including "02", "03" and "07".
                // SUB_DOC is IMP_DOC minus IVA_DOC, so 116 and 16 give 100. The folio is trimmed
                // only in this query.
                default:
                    // Cargos/Abonos y anticipos
                    cargosYAbonosTable = Repository.FillRecordSet(
                        "SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT " +
                        "FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparValorSql(strFacturaFolio.Trim()) + "'");
                    break;
            }

            // Drops the first character, so "01" becomes "1", "04" becomes "4" and "07" becomes
            // "7"; every later comparison uses these one-character codes. A one-character input is
            // left unchanged.
            if (strTipoDocto.Length > 1)
            {
                strTipoDocto = strTipoDocto.Remove(0, 1);
            }

            CFDiRequestV4 complexType = new CFDiRequestV4();
            // These company-wide parameters supply the certificate expiry date, the electronic
            // folio number and the unit description mode used in the invoice loop.
            ParametrosGenerales parametros_generales = Repository.GetEmpresaParametrosGenerales();

            // An unknown folio stops here, after the header query, so the later Rows[0] reads on
            // the header table always find a row.
            if (cargosYAbonosTable.Rows.Count == 0)
            {
                throw new ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }

            decimal sumatoriaImporteConceptos = 0;

            // The wait cursor is set back to Default just before the final type checks near the
            // end of the method.
            Cursor.Current = Cursors.WaitCursor;

            // Any row in tblFacturasServ for the folio marks it as a services/advance invoice;
            // Convert.ToBoolean turns any non-zero count into true. That flag selects the services
            // payment form, the per-concept withholdings, the tblFacturasServ-based document taxes
            // and the services payment method.
            int esFacturaDeAnticipos = Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'");

            // ¿ Se solicitó un CFDi para 'facturación de servicios'/'facturación de anticipos'?
            bool esFacturaDeServicios = Convert.ToBoolean(esFacturaDeAnticipos);

            // The certificate check shows a warning with a chance that grows as expiry nears;
            // probabilidad stays -1, meaning no warning, when 45 or more days remain.
            Random random = new Random();
            int probabilidad = -1;

            try
            {
                DateTime fechaVencimiento = parametros_generales.CertificadoFechaVencimiento;
                // Convert.ToInt32 rounds the fractional day count to the nearest integer, so 29.6
                // remaining days counts as 30 and falls in the 25 band rather than the 50 band.
                int diasRestantes = Convert.ToInt32((fechaVencimiento - DateTime.Now).TotalDays);

                // An expired certificate gives a negative count, which takes the 100 band, so the
                // message shows a negative number of days.
                if (diasRestantes < 15)
                {
                    probabilidad = 100;
                }
                else if (diasRestantes < 30)
                {
                    probabilidad = 50;
                }
                else if (diasRestantes < 45)
                {
                    probabilidad = 25;
                }

                if (probabilidad > 0)
                {
                    // random.Next(0, 100) draws 0 to 99; with probabilidad 100 every draw passes,
                    // while with 25 the message appears only for draws of 25 or less.
                    if (random.Next(0, 100) <= probabilidad)
                    {
                        MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.", diasRestantes));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the date arithmetic or the message is shown to the user and then
                // turned into an ApplicationException naming the folio, which ends the build.
                MessageBox.Show(e.Message);
                throw new ApplicationException("Error de fecha en vencimiento de Certificado. " + strFacturaFolio);
            }

            // These helpers receive the request object and the one-character type. The method
            // later reads complexType.TipoDeComprobante without assigning it, so the concept loop
            // and the final T/P/N checks depend on the state these calls leave.
            DefinirNumeroDelFolio(complexType, strTipoDocto, strFacturaFolio, parametros_generales.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(complexType);
            DefinirTipoPrecomprobante(complexType, strTipoDocto);
            DefinirSerie(complexType, strFacturaFolio, "");

            // SECCIÓN PARA LA FORMA DE PAGO (FISCAL PAYMENT MODE)
            if (esFacturaDeServicios)
            {
                // La forma de pago se toma de las formas de pago legales (del catálogo SAT) y que cada una de las 
                // formas de pago (workstation) está definida a través de TRANS Customizing -> Payment methods.
                string strCondicionFile = "SELECT CLAVE_SAT, NUM_CTA FROM tblFacturasServ JOIN tblFormasPago ON tblFacturasServ.MET_PAGO = tblFormasPago.COD_FRP WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "';";
                DataTable clienteTable = Repository.FillRecordSet(strCondicionFile);
                // Services path: the key comes from the payment method saved on the services row,
                // through tblFormasPago; Rows[0] requires that join to return a row, and a blank
                // key becomes "99".
                complexType.FormaPago = clienteTable.Rows[0]["CLAVE_SAT"].ToString();

                if (complexType.FormaPago.Trim().Equals(string.Empty))
                {
                    complexType.FormaPago = "99";
                }
            }
            else
            {
                // Non-services path: strCondicionFile ends up holding the query whose first row
                // gives the payment key, and it is run after the switch.
                string strCondicionFile = string.Empty;
                if (!string.IsNullOrEmpty(formaPagoSAT))
                {
                    // Si se está pasando la forma de pago como parámetro (ej. Generación Global)
                    complexType.FormaPago = formaPagoSAT;
                }
                else
                {
                    // Each case leaves in strCondicionFile a query returning a CLAVE_SAT column;
                    // the first row of its result becomes FormaPago.
                    switch (strTipoDocto)
                    {
                        case "1":
                            // Type 1 also marks TipoDeComprobantePS as ingreso here; this is only
                            // reached when no formaPagoSAT was passed and the folio is not a
                            // services invoice.
                            complexType.TipoDeComprobantePS = TipoComprobante.ingreso;
                            strCondicionFile = "SELECT STS_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'";
                            DataTable clienteTable = Repository.FillRecordSet(strCondicionFile);
                            // STS_DOC "8" uses a constant query yielding 99. Otherwise the query
                            // sums IMP_MBA over the cash movements of every sale note tied to the
                            // invoice, grouped by SAT key and ordered by the sum descending, so
                            // the first row is the key that covered most of the amount: 700 by
                            // card against 300 in cash picks the card key.
                            if (clienteTable.Rows[0]["STS_DOC"].ToString() == "8")
                            {
                                strCondicionFile = "SELECT 99 AS CLAVE_SAT";
                            }
                            else
                            {
                                // De Notas de Venta, es posible extraer la forma de pago si se tiene configurado.
                                strCondicionFile = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA" + 
                                 " FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)" +
                                             " JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP" +
                                 " WHERE FOLIO_FACT = '" + EscaparValorSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            }
                            break;
                        // Charges, credits and advances get the same grouping over the cash
                        // movements that reference the document folio itself.
                        case "2":
                        case "3":
                        case "7":
                            // De los Cargos/Abonos, se extrae la forma de pago asociada al Pago de la Transacción
                            strCondicionFile = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA" +
                                 " FROM (tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC)" +
                                             " JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP" +
                                 " WHERE tblEncCargosAbonos.FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            // This run only tests for rows: an empty result swaps in the constant
                            // 99 query, otherwise the same text is run again after the switch.
                            DataTable notasVentasTable = Repository.FillRecordSet(strCondicionFile);
                            if (notasVentasTable.Rows.Count == 0)
                            {
                                strCondicionFile = "SELECT 99 AS CLAVE_SAT";
                            }

                            break;
                        // Returns take their key from a constant, from the original invoice, or
                        // from the return's own cash movements.
                        case "4":
                            // Si la factura es de tipo PPD, la forma de pago debe ser 99 tal como lo menciona el SAT, solo si cuando se factura
                            // sigue estando como PPD (Las NOTAS DE CRÉDITO PQ NO MANDAN SAT_MPAGO)
                            strCondicionFile = "SELECT TIP_DEV FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "'";
                            // TIP_DEV is read from the first column of the first return row; "0"
                            // selects the constant '99'.
                            if (Repository.FillRecordSet(strCondicionFile).Rows[0][0].ToString().Equals("0"))
                            {
                                strCondicionFile = "SELECT '99' AS CLAVE_SAT";
                            }
                            else
                            {
                                // The original invoice's stored CVEPAGO_SAT is reached by joining
                                // the return's FOLIO_FACT to Folio_interno of
                                // tblFacturaElectronica.
                                strCondicionFile = "SELECT CVEPAGO_SAT AS CLAVE_SAT FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "';";
                                // When the original key is one of the listed values,
                                // strCondicionFile keeps this same query, so the run after the
                                // switch returns that key again; any other key, 99 included,
                                // switches to the grouped cash-movement query of the return.
                                DataTable facturaES = Repository.FillRecordSet(strCondicionFile);

                                // Claves de forma de pago SAT que son legales (no son forma de pago '99')
                                if (facturaES.Rows[0]["CLAVE_SAT"].ToString() == "01" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "02" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "03" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "04" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "05" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "06" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "08" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "12" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "13" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "14" || 
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "15" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "17" || 
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "23" ||
                                   facturaES.Rows[0]["CLAVE_SAT"].ToString() == "24")
                                {
                                    // Se conserva la forma de pago de la factura original
                                }
                                else
                                {
                                    // Same largest-sum ordering as the invoice case, keyed on the
                                    // return folio.
                                    strCondicionFile = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA" +
                                         " FROM (tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC)" +
                                         " JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP" +
                                         " WHERE FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                                }
                            }

                            break;
                    }

                    // Runs the chosen query; for types 2, 3 and 7 with payments this is the second
                    // run of the grouped query.
                    DataTable condicionTable = Repository.FillRecordSet(strCondicionFile);

                    // Definiendo la forma de pago a nivel global (cuando la condición de pago no tiene contado)
                    complexType.FormaPago = string.Empty;

                    // Si la factura no tiene pagos registrados, se toma la forma de pago '01'
                    if (strTipoDocto.Equals("1") && condicionTable.Rows.Count.Equals(0))
                    {
                        // Only type 1 gets this fallback: an invoice whose sale notes have no cash
                        // movements is given '01'.
                        strCondicionFile = "SELECT '01' AS CLAVE_SAT";
                        condicionTable = Repository.FillRecordSet(strCondicionFile);
                    }
                    // The ORDER BY SUMATORIA DESC makes row 0 the key with the largest summed
                    // amount.
                    complexType.FormaPago = condicionTable.Rows[0]["CLAVE_SAT"].ToString();
                }

                // Covers both the query result and the parameter: a formaPagoSAT made only of
                // spaces passes IsNullOrEmpty, is stored, then trims to empty and becomes "99"
                // here.
                if (complexType.FormaPago.Trim().Equals(string.Empty))
                {
                    // La forma de pago en SAT no contempla en casos de uso a crédito -> 99 POR DEFINIR
                    complexType.FormaPago = "99";
                }
            }

            // SECCIÓN PARA CONDICIONES DE PAGO
            string strDiasDeCredito = "";
            // A zero credit amount gives "A 0 DIAS"; the non-invoice headers alias IMPORTE_CRED to
            // 0.00, so only invoices can reach the date difference.
            if (Convert.ToDecimal(cargosYAbonosTable.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                complexType.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                // Both dates are cut to .Date so the hour does not change the count; a due date 30
                // days after the invoice date gives "A 30 DIAS". FEC_VENC must convert to a date
                // whenever there is a credit amount.
                DateTime fechaVencimiento = Convert.ToDateTime(cargosYAbonosTable.Rows[0]["FEC_VENC"].ToString()).Date;
                DateTime fechaEmision = Convert.ToDateTime(cargosYAbonosTable.Rows[0]["FEC_FAC"].ToString()).Date;
                complexType.CondicionesDePago = "A " + (fechaVencimiento - fechaEmision).Days + " DIAS";              
            }

            // SECCIÓN PARA EL DESCUENTO (DISCOUNT SECTION)
            Descuento descuentoGeneral = new Descuento();
            // TotalDescuento starts at 0 and receives each concept's discount in the invoice loop;
            // it is attached to the request only when positive and breakdown is on.
            descuentoGeneral.TotalDescuento = 0;
            descuentoGeneral.MotivoDescuento = "DESCUENTO";

            // This header total is provisional; TotalFacturar is recomputed near the end from the
            // subtotal, discount and taxes.
            complexType.TotalFacturar = Convert.ToDecimal(cargosYAbonosTable.Rows[0]["TOT_DOC"].ToString());

            string strMetodoPago = string.Empty;
            string strRfcReceptor = string.Empty;
            // dSubTotal sums every concept's Importe before any discount and becomes SubTotal.
            decimal dSubTotal = 0;
            // Holds the current row's unit value and is reused by each loop iteration; a zero
            // value is replaced by 0.000001 before use.
            decimal dsubTotalConImpuestos = 0;

            // Método de pago (PUE|PPD)
            if (strTipoDocto == "1")
            {
                // Invoice path: one concept per invoice line, or per tax-code pair for a
                // general-public sale.
                string strImpuestoIntegradoAFacturar = "";
                // A value of 1 selects the unit description (DES_UND, cut to 20 characters) as the
                // concept's Unidad; any other value uses the unit code.
                short tipoDescMercancia = parametros_generales.FacturaDescripcionUnidad;

                // strMetodoPago only holds SQL text here. The receiver RFC is read with spaces,
                // hyphens and underscores removed, so the comparison below matches however it was
                // typed.
                strMetodoPago = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + EscaparValorSql(cargosYAbonosTable.Rows[0]["COD_CLI"].ToString()) + "'";

                DataTable detalleFacturasVentasTable = Repository.FillRecordSet(strMetodoPago);
                strRfcReceptor = detalleFacturasVentasTable.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

                // Counts the VTADIA lines and all lines; equal counts mean every line is VTADIA.
                // With no lines both counts are 0 and also compare equal.
                strMetodoPago = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + EscaparValorSql(strFacturaFolio) + "' AND COD1_ART = 'VTADIA'";
                int renglonesVTAS = Repository.ExecuteScalar<int>(strMetodoPago);
                strMetodoPago = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + EscaparValorSql(strFacturaFolio) + "'";
                int totalRenglones = Repository.ExecuteScalar<int>(strMetodoPago);
                // When the RFC equals the literal and all lines are VTADIA, the invoice is handled
                // as a general-sale note: notaVtaPorGral is set and the lines are regrouped.
                if ("XAXX010101000" == strRfcReceptor && renglonesVTAS == totalRenglones) // Renglones Vtas son iguales al contador total renglones
                {
                    notaVtaPorGral = true;
                    // Groups the lines by folio and the two tax codes, summing quantities,
                    // amounts, prices and tax amounts, so ten lines under the same two codes yield
                    // one concept. Unit columns are fixed text ('N/A', '0', 'No Aplica'), NUM_LOT
                    // is empty, and the description is the article's DES2_ART.
                    detalleFacturasVentasTable = Repository.FillRecordSet(
                        @"SELECT tblFacturasRen.FOLIO_FAC,
                                tblFacturasRen.COD1_ART,
                                SUM(tblFacturasRen.CAN_ART) AS CAN_ART,
                                SUM(tblFacturasRen.IMP_SINDESC) AS IMP_SINDESC,
                                SUM(tblFacturasRen.PCIO_VEN) AS PCIO_VEN,
                                'N/A' AS COD_UND,
                                tblFacturasRen.POR_DES, tblFacturasRen.IMP1_ART AS IMP1_ART, 
                                tblFacturasRen.IMP2_ART AS IMP2_ART, tblFacturasRen.EQV_UND, 
                                tblFacturasRen.DECTO_ADI, tblFacturasRen.COD_MON, 
                                SUM(tblFacturasRen.IMP1_REG) AS IMP1_REG, 
                                SUM(tblFacturasRen.IMP2_REG) AS IMP2_REG, 
                                tblFacturasRen.COD1_IMP, tblFacturasRen.COD2_IMP, 
                                SUM(tblFacturasRen.IMPTO_IMP) AS IMPTO_IMP, 
                                tblFacturasRen.TIP_CAM, tblFacturasRen.NUM_MOV, 
                                tblFacturasRen.DCTO_GRAL, SUM(tblFacturasRen.PCIO_UNI) AS PCIO_UNI, 
                                '' AS NUM_LOT, FEC_CAD, tblCatArticulos.DES2_ART as DES1_ART, '0' AS UND_CFDI,
                                'No Aplica' AS DES_UND, tblFacturasRen.CVEART_CFDI, tblFacturasRen.IMPINT_REN
                            FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) 
                            WHERE FOLIO_FAC='" + EscaparValorSql(strFacturaFolio) + "' " +
                            "GROUP BY FOLIO_FAC, COD1_IMP, COD2_IMP;");
                }
                else
                {
                    // Normal invoices read every line with its article description, SAT unit key
                    // and unit description; the INNER JOINs drop any line whose article or unit
                    // has no catalog row.
                    detalleFacturasVentasTable = Repository.FillRecordSet(" SELECT tblFacturasRen.* " +
                    ",tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND " +
                    "FROM (tblFacturasRen " +
                    "INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) " +
                    "INNER JOIN tblCatUnidades ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND " +
                    "WHERE FOLIO_FAC='" + EscaparValorSql(strFacturaFolio) + "'");
                }
                

                // Customs records for the invoice are read once and matched to each concept by
                // article code inside the loop.
                string strPedimentos = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + EscaparValorSql(strFacturaFolio) + "' AND TIPO = 'FACT'";
                DataTable tablePedimentos = Repository.FillRecordSet(strPedimentos);

                List<ConceptoV4> conceptos = new List<ConceptoV4>();

                // Each line produces one ConceptoV4, and its tax amounts are also added into
                // sumaImptos, which later drives the document-level transfers.
                foreach (var row in detalleFacturasVentasTable.Rows.OfType<DataRow>())
                {
                    // With forceFullCollection true, this call waits for a garbage collection on
                    // every row; its returned byte count is not used.
                    GC.GetTotalMemory(true);
                    strImpuestoIntegradoAFacturar = row["UND_CFDI"].ToString();
                    ConceptoV4 cptoVta = new ConceptoV4();

                    // La multipl de la cantidad del renglón (row) por el precio unitario del artículo es 
                    // el valor de la importación
                    decimal importeConDescuento = 0;

                    // Revisar el descuento individual (no se admiten porcentajes de descuento negativo, 0 -sí de descuento- es valido)
                    if (
                           (complexType.TipoDeComprobante != "T" && complexType.TipoDeComprobante != "P")
                        && bDescuentoDesglosado
                        )
                    {
                        // SAT ya no pide los impuestos que integran
                        if (desglosarIEPS == false || Convert.ToDecimal(row["DCTO_GRAL"]) == 100)
                        {
                            // El importe sin descuento entre la cantidad da el valor unitario
                            dsubTotalConImpuestos = Convert.ToDecimal(row["IMP_SINDESC"]) / Convert.ToDecimal(row["CAN_ART"].ToString()); 
                        }
                        else
                        {
                            // This grosses a discounted price back up: PCIO_VEN 90 with DCTO_GRAL
                            // 10 gives 90 / 90 * 100 = 100. A DCTO_GRAL of 100 takes the branch above.
                            dsubTotalConImpuestos = Convert.ToDecimal(row["PCIO_VEN"]) / (100 - Convert.ToDecimal(row["DCTO_GRAL"])) * 100;
                        }

                        // The line's integrated tax IMPINT_REN is taken out of the discount base
                        // only when both tax codes have INTEGRA_IMP "0". Each lookup reads
                        // Rows[0], so both codes must exist in tblImpuestos.
                        decimal impImptoIntegrado = 0;
                        int codigoImp1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                        int codigoImp2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                        DataTable consultaIntegra1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + codigoImp1);
                        DataTable consultaIntegra2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + codigoImp2);

                        // Solo se descuenta el impuesto integrado cuando NUMEN ya no está contemplando el impuesto en también la base
                        if (consultaIntegra1.Rows[0][0].ToString() == "0" && consultaIntegra2.Rows[0][0].ToString() == "0")
                        {
                            impImptoIntegrado = Convert.ToDecimal(row["IMPINT_REN"]);
                        }

                        // The discount is the DCTO_GRAL percentage of the amount without
                        // integrated tax, rounded to cents: IMP_SINDESC 200 with IMPINT_REN 20
                        // subtracted and DCTO_GRAL 10 gives (200 - 20) * 10 / 100 = 18.00.
                        importeConDescuento = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - impImptoIntegrado) * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);
                        // With breakdown on, the concept keeps the full undiscounted amount; the
                        // 18.00 of the example goes into Descuento instead.
                        cptoVta.Importe = Convert.ToDecimal(row["IMP_SINDESC"]);
                    }
                    else
                    {
                        // Si es T o P o se da el caso de las facturas  cuando no se haya mostrado el Descuento Desglosado a la hora de emitir el CFDi 
                        // en cuestión es que registramos para el Importe del Concepto el IMP_SINDESC (IMPORTE_PARTIDA - DCTO_ADIC)
                        dsubTotalConImpuestos = Convert.ToDecimal(row["PCIO_VEN"]);
                        // In this branch the unit value is PCIO_VEN, and the discount is computed
                        // with the same formula and integrated-tax rule as the breakdown branch.
                        decimal impImptoIntegrado = 0;
                        int codigoImp1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                        int codigoImp2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                        DataTable consultaIntegra1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + codigoImp1);
                        DataTable consultaIntegra2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + codigoImp2);
                        if (consultaIntegra1.Rows[0][0].ToString() == "0" && consultaIntegra2.Rows[0][0].ToString() == "0")
                        {
                            impImptoIntegrado = Convert.ToDecimal(row["IMPINT_REN"]);
                        }

                        // This discount is still added to the concept's Descuento further down
                        // whenever bDescuentoDesglosado is on, which in this branch happens only
                        // for T and P types.
                        importeConDescuento = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - impImptoIntegrado) * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);

                        // Regla 1069: Si no hay descuentos, el importe de la partida es PRECIO UNITARIO CON IMPUESTOS * la cantidad de mercancía
                        cptoVta.Importe = (decimal)Math.Round((double)dsubTotalConImpuestos * Convert.ToDouble(row["CAN_ART"]), 2);
                    }

                    // Keeps ValorUnitario above zero: a free item with unit value 0 is sent as
                    // 0.000001.
                    if (dsubTotalConImpuestos == 0) dsubTotalConImpuestos = (decimal)0.000001;
                    cptoVta.ValorUnitario = dsubTotalConImpuestos;

                    // sumatoriaImporteConceptos adds each concept's Importe rounded to cents.
                    sumatoriaImporteConceptos += Math.Round(cptoVta.Importe, 2);
                    // A zero amount is rebuilt as unit value times quantity: with the 0.000001
                    // floor and quantity 5 the Importe becomes 0.000005, and that value is added
                    // to the running sum on top of the zero already added.
                    if (cptoVta.Importe == 0)
                    {
                        // Regla 1069: Si el importe es igual a 0, el importe será el importe de la partida y el valor unitario = 0 y el IMPUESTO a 0
                        // En el cálculo del subtotal, este cambio le quita esta cantidad/importe a lo que realmente se mide con el Precio Unitario
                        sumatoriaImporteConceptos += dsubTotalConImpuestos * Convert.ToDecimal(row["CAN_ART"]);
                        cptoVta.Importe = dsubTotalConImpuestos * Convert.ToDecimal(row["CAN_ART"]);
                    }

                    // Per-line description overrides are keyed by folio, article code and NUM_MOV;
                    // NUM_MOV is inserted into the SQL as a number.
                    string strSqlDesRenglones = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + EscaparValorSql(strFacturaFolio) + "' AND COD_ART = '" + EscaparValorSql(row["COD1_ART"].ToString()) + "' AND NUM_MOV = " + row["NUM_MOV"].ToString() + "";
                    // Only an exact single match replaces the description; no match or several
                    // matches fall back to the article text.
                    DataTable datosCFDiResultado = Repository.FillRecordSet(strSqlDesRenglones);

                    // Si encuentra la descripción en la tabla temporal, la asigna al concepto del CFDi.
                    if (datosCFDiResultado.Rows.Count == 1)
                    {
                        cptoVta.Descripcion = datosCFDiResultado.Rows[0]["DESC_ART"].ToString();
                    }
                    else
                    {
                        // The fallback text is the article description, with the lot and the
                        // expiry appended when present.
                        cptoVta.Descripcion = row["DES1_ART"].ToString();
                        if (row["NUM_LOT"].ToString() != string.Empty)
                        {
                            cptoVta.Descripcion += " -- No. Lote: " + row["NUM_LOT"].ToString();
                        }

                        // Expiry is shown only when FEC_CAD is filled and later than the cutoff in
                        // the code, so placeholder dates at or before it are left out; the month
                        // uses the current culture's abbreviation.
                        if (
                            row["FEC_CAD"].ToString() != string.Empty &&
                            Convert.ToDateTime(row["FEC_CAD"]) > Convert.ToDateTime("1800-01-01")
                            )
                        {
                            cptoVta.Descripcion += " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", row["FEC_CAD"]);
                        }
                    }

                    // V3.3
                    // Se integra la clave del producto SAT y la unidad de medida vigente de SAT
                    cptoVta.ClaveProdServ = row["CVEART_CFDI"].ToString();
                    // Both SAT keys are copied straight from the line (CVEART_CFDI) and the
                    // article catalog (UND_CFDI); the general-sale grouping sets UND_CFDI to '0'.
                    cptoVta.ClaveDeUnidad = row["UND_CFDI"].ToString();

                    // For the general-sale grouping these columns hold 'No Aplica' and 'N/A', so
                    // Unidad gets one of those texts.
                    if (tipoDescMercancia == 1)
                    {
                        // Muestra del tipo de artículo en la columna Unidad
                        cptoVta.Unidad = row["DES_UND"].ToString().Length > 20 ? row["DES_UND"].ToString().Substring(0, 20) : row["DES_UND"].ToString();
                    }
                    else
                    {
                        cptoVta.Unidad = row["COD_UND"].ToString();
                    }

                    // A unit equivalence other than 1 is appended in parentheses, rounded to an
                    // integer with banker's rounding: 12 gives " (12)" and 2.5 gives " (2)".
                    if (Convert.ToDecimal(row["EQV_UND"]) != 1)
                    {
                        cptoVta.Unidad += " (" + Math.Round(Convert.ToDecimal(row["EQV_UND"])) + ")";
                    }

                    cptoVta.Cantidad = Convert.ToDecimal(row["CAN_ART"].ToString());
                    // Looks up a barcode for the article in the line's unit.
                    DataTable barCodeTable = Repository.FillRecordSet("SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparValorSql(row["COD1_ART"].ToString()) + "' AND COD_UND = '" + EscaparValorSql(row["COD_UND"].ToString()) + "'");
                    // The article code is used as Clave when no barcode row exists or its value
                    // equals the empty string; otherwise the barcode is used.
                    cptoVta.Clave = barCodeTable.Rows.Count.Equals(0) || barCodeTable.Rows[0][0].Equals(string.Empty) ? row["COD1_ART"].ToString() : barCodeTable.Rows[0]["COD_BARRAS"].ToString();
                    // Spreads the line discount over the quantity; a zero quantity keeps the whole
                    // discount and avoids dividing by zero. 18.00 over 3 units gives 6.00 per
                    // unit.
                    decimal descuentoUnitario = cptoVta.Cantidad != 0 ? importeConDescuento / cptoVta.Cantidad : importeConDescuento;
                    // Adds only tax 1 on top of the discounted unit value: unit 100, per-unit
                    // discount 10 and IMP1_ART 16 give 90 + 14.40 = 104.40.
                    cptoVta.ValorUnitarioConImpuesto = cptoVta.ValorUnitario - descuentoUnitario + (cptoVta.ValorUnitario - descuentoUnitario) * Convert.ToDecimal(row["IMP1_ART"])/100;
                    decimal totalDeDescuento = importeConDescuento;
                    // The discount is put on the concept and on the document total only when
                    // breakdown is on and the amount is positive; a zero or negative discount is
                    // not recorded.
                    if (bDescuentoDesglosado && totalDeDescuento > 0)
                    {
                        cptoVta.Descuento += totalDeDescuento;
                        descuentoGeneral.TotalDescuento += cptoVta.Descuento;
                    }

                    // SubTotal accumulates the undiscounted Importe; the discount is subtracted
                    // once, in the final total.
                    dSubTotal += cptoVta.Importe;

                    // Inicializar la serie de impuestos (LOS DEL ARTÍCULO DE TBLFACTURASREN)
                    List<ImpuestoConcepto> impuestos = new List<ImpuestoConcepto>();

                    // A separate Repository is built per row only for the EsImpuestoIntegrado
                    // checks below, which decide whether a tax is listed on the concept.
                    Repository repositorio = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                    // Recorrer la lista de impuestos del artículo de la venta/cobranza
                    int codImpto1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                    // Reads the catalog row of tax 1; Rows[0] requires the code to exist.
                    // GRAVA_IMP "1" makes tax 2's base include tax 1's amount.
                    DataTable impuestosTable = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD1_IMP"].ToString());
                    bool gravaIva = false;
                    if (impuestosTable.Rows[0]["GRAVA_IMP"].ToString() == "1")
                    {
                        gravaIva = true;
                    }

                    // Every line adds its tax 1 amount, rounded to cents, under the tax code,
                    // whether or not the tax is listed on the concept; 16.004 and 8.006 on the
                    // same code total 16.00 + 8.01 = 24.01.
                    if (!sumaImptos.ContainsKey(codImpto1))
                    {
                        // Si el cod_imp no se ha sumado
                        sumaImptos.Add(codImpto1, Math.Round(Convert.ToDecimal(row["IMP1_REG"].ToString()), 2));
                    }
                    else
                    {
                        // Si se sumó antes en Dictionary -> incrementa lo que ya estaba guardado en Dictionary
                        sumaImptos[codImpto1] += Math.Round(Convert.ToDecimal(row["IMP1_REG"].ToString()), 2);
                    }

                    // El impuesto número 1 no es EXENTO (flag de mantenimiento de Numen para saber si un impuesto es exento)
                    if (impuestosTable.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        // El impuesto no es 'SIN IMPUESTO' ó 'IEPS' o 'IVA'
                        ImpuestoConcepto taxConcept = new ImpuestoConcepto();

                        // Aplica el descuento a impuesto (ej. si solo tenemos descuento aplicado a los productos del IVA)?
                        if (bDescuentoDesglosado)
                        {
                            // With breakdown on, the base is the undiscounted amount minus the
                            // discount and the integrated tax: 200 - 18 - 20 = 162 in the earlier
                            // example.
                            taxConcept.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - cptoVta.Descuento - Convert.ToDecimal(row["IMPINT_REN"]);
                        }
                        else
                        {
                            // Without breakdown, the base is the concept amount minus the
                            // integrated tax.
                            taxConcept.Base = cptoVta.Importe - Convert.ToDecimal(row["IMPINT_REN"]);
                        }

                        // Regla 1069: cuando el importe redondeado es 0, la base del impuesto es el valor unitario
                        if (Math.Round(cptoVta.Importe, 2).Equals((decimal)0.0))
                        {
                            // A zero rounded amount would give a zero base, so the base falls back
                            // to the unit value, which is at least 0.000001.
                            taxConcept.Base = cptoVta.ValorUnitario;
                        }

                        // Bases are kept to six decimals, while amounts are rounded to cents.
                        taxConcept.Base = Math.Round(taxConcept.Base, 6);

                        taxConcept.ClaveImpuesto = impuestosTable.Rows[0]["CLAVE_CFDI"].ToString();
                        taxConcept.Tipo = TipoImpuestos.Traslado;

                        // EN_IMPORTE maps 0 to Tasa, 1 to Cuota and 9 to an empty factor; any
                        // other value leaves TipoFactor at the object's default.
                        switch (impuestosTable.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            // Tasa
                            case "0":
                                taxConcept.TipoFactor = "Tasa";
                                break;

                            // Cuota
                            case "1":
                                taxConcept.TipoFactor = "Cuota";
                                break;

                            // Excento
                            case "9":
                                taxConcept.TipoFactor = string.Empty;
                                break;
                        }

                        // The rate is stored as a percentage and sent as a fraction, 16 becoming
                        // 0.16, while the amount is the line's stored IMP1_REG rounded to cents
                        // rather than base times rate.
                        taxConcept.Tasa = Convert.ToDecimal(row["IMP1_ART"]) / 100;
                        // The entry is added to the concept only when EsImpuestoIntegrado returns
                        // 0 or less for the code; integrated taxes are still summed in sumaImptos.
                        taxConcept.Importe = Math.Round(Convert.ToDecimal(row["IMP1_REG"].ToString()), 2);

                        // Si el impuesto no es INTEGRADO
                        if (!(repositorio.EsImpuestoIntegrado(codImpto1) > 0))
                            impuestos.Add(taxConcept);
                    }

                    // Tax 2 is summed and listed only when the line's IMP2_ART rate is positive; a
                    // 0% second tax gets neither.
                    bool agregarImptoGrupoArt = false;

                    int codImpto2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                    if (!sumaImptos.ContainsKey(codImpto2))
                    {
                        // Si el impuesto no está en la lista y el impuesto de la partida de venta no es igual a 0% (ex. IVA 0% para Baja California
                        // -> esto para considerar el caso que no mueva la tasa del IVA en la migración al SAT)
                        if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                        {
                            // A new code starts its total with this line's rounded IMP2_REG.
                            agregarImptoGrupoArt = true;
                            sumaImptos.Add(codImpto2, Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()), 2));
                        }
                    }
                    else
                    {
                        // Incrementa la sumatoria del IMPUESTO 2 
                        if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                        {
                            agregarImptoGrupoArt = true;
                            sumaImptos[codImpto2] += Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()), 2);
                        }
                    }

                    // Si el IMPUESTO 2 no fue considerado integrado, proceder a ser añadido en la lista de impuestos
                    #region " impuestosC "
                    if (agregarImptoGrupoArt)
                    {
                        // Reloads the catalog row for tax 2; GRAVA_IMP is not read for it, since
                        // gravaIva comes from tax 1 only.
                        impuestosTable.Clear();
                        impuestosTable = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD2_IMP"].ToString());
                        // Tax 2 entries with TIPO_IMP "3" are not listed on the concept but stay
                        // in sumaImptos.
                        if (impuestosTable.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            // Si el impuesto es 'IEPS'/'IVA' | NO ES TIPO SIN IMPUESTO
                            ImpuestoConcepto taxConcept = new ImpuestoConcepto();

                            // Tax 2's base is the undiscounted amount minus the concept discount;
                            // unlike tax 1, the integrated tax is not subtracted.
                            if (!gravaIva)
                            {
                                taxConcept.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - cptoVta.Descuento;
                            }
                            else
                            {
                                // When tax 1 carries GRAVA_IMP, its amount is part of tax 2's
                                // base: amount 100 with 8.00 of tax 1 gives a base of 108.
                                taxConcept.Base = Convert.ToDecimal(row["IMP_SINDESC"]) + Convert.ToDecimal(row["IMP1_REG"]) - cptoVta.Descuento;
                            }

                            // Same zero-amount rule as tax 1: the base becomes the unit value.
                            if (Math.Round(cptoVta.Importe, 2).Equals((decimal)0.0))
                            {
                                taxConcept.Base = cptoVta.ValorUnitario;
                            }

                            taxConcept.Base = Math.Round(taxConcept.Base, 6);
                            taxConcept.ClaveImpuesto = impuestosTable.Rows[0]["CLAVE_CFDI"].ToString();
                            taxConcept.Tipo = TipoImpuestos.Traslado;

                            switch (impuestosTable.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    taxConcept.TipoFactor = "Tasa";
                                    break;

                                case "1":
                                    taxConcept.TipoFactor = "Cuota";
                                    break;

                                case "9":
                                    taxConcept.TipoFactor = string.Empty;
                                    break;
                            }

                            // Rate is IMP2_ART as a fraction, and the amount is the stored
                            // IMP2_REG rounded to cents.
                            taxConcept.Tasa = Convert.ToDecimal(row["IMP2_ART"]) / 100;
                            taxConcept.Importe = Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()), 2);

                            if (!(repositorio.EsImpuestoIntegrado(codImpto2) > 0))
                                impuestos.Add(taxConcept);
                        }
                    }
                    #endregion... impuestosC

                    // Para las facturas de servicio se debe indicar que taxes serán retenidos y el porcentaje a desembolsar; en este 
                    // caso se sacan de la agrupación de las tablas tblFacturasServ y tblFacturasRen
                    if (esFacturaDeServicios)
                    {
                        // The services row holds the document's VAT and income-tax withholdings;
                        // the same percentages and amounts are put on every concept, with the
                        // line's undiscounted amount as the base.
                        impuestosTable = Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'");
                        ImpuestoConcepto tasRetained525Neg = new ImpuestoConcepto();
                        // The withholding keys and factor are fixed strings in the code; only the
                        // base comes from the line.
                        tasRetained525Neg.Base = Math.Round(Convert.ToDecimal(row["IMP_SINDESC"]), 6);
                        tasRetained525Neg.ClaveImpuesto = "002";
                        tasRetained525Neg.Tipo = TipoImpuestos.Retencion;
                        tasRetained525Neg.TipoFactor = "Tasa";
                        tasRetained525Neg.Tasa = Convert.ToDecimal(impuestosTable.Rows[0]["PORC_RETIVA"]) / 100;
                        tasRetained525Neg.Importe = Convert.ToDecimal(impuestosTable.Rows[0]["IMP_RETIVA"]);
                        // Each withholding is listed only when its amount is positive, so a 0%
                        // setting adds nothing.
                        if (tasRetained525Neg.Importe > 0) impuestos.Add(tasRetained525Neg);

                        ImpuestoConcepto tasRetained10IR = new ImpuestoConcepto();
                        tasRetained10IR.Base = Math.Round(Convert.ToDecimal(row["IMP_SINDESC"]), 6);
                        tasRetained10IR.ClaveImpuesto = "001";
                        tasRetained10IR.Tipo = TipoImpuestos.Retencion;
                        tasRetained10IR.TipoFactor = "Tasa";
                        tasRetained10IR.Tasa = Convert.ToDecimal(impuestosTable.Rows[0]["PORC_RETISR"]) / 100;
                        tasRetained10IR.Importe = Convert.ToDecimal(impuestosTable.Rows[0]["IMP_RETISR"]);
                        if (tasRetained10IR.Importe > 0) impuestos.Add(tasRetained10IR);

                        // Agregar la cuenta predial del concepto, si está registrada
                        DataTable propertyNumberTable = Repository.FillRecordSet("SELECT REFER_DOC FROM tblReferencias WHERE FOLIO_DOC = '" + EscaparValorSql(strFacturaFolio) + "' AND TIPO_REF = 1 AND NUM_MOV = " + row["NUM_MOV"].ToString());
                        // The first TIPO_REF 1 reference for this line's NUM_MOV becomes the
                        // property account number; lines without one get no CuentaPredial.
                        if (propertyNumberTable.Rows.Count > 0)
                        {
                            ComprobanteConceptoCuentaPredial cuentaPredial = new ComprobanteConceptoCuentaPredial();
                            cuentaPredial.Numero = propertyNumberTable.Rows[0]["REFER_DOC"].ToString();
                            cptoVta.CuentaPredial = cuentaPredial;
                        }
                    }

                    // Impuestos is set only when the list has at least one entry, so a line with
                    // only exempt or integrated taxes keeps the default value.
                    if (impuestos.Count(P => P != null) > 0) cptoVta.Impuestos = impuestos;

                    // V3.3 Se incorporó el nodo InformacionDeAduana en concepto, con N detalles relacionados a los pedimentos.
                    // Toma el número de pedimento de las ventas/facturas de anticipos.
                    var tableRows = tablePedimentos.AsEnumerable().Where(t => t.Field<string>("COD1_ART") == row["COD1_ART"].ToString());
                    // Selects the customs rows whose COD1_ART equals this line's article;
                    // Field<string> expects that column to be a string column.
                    List<InformacionAduanal> listInfoAduanal = new List<InformacionAduanal>();
                    if (tableRows.Any())
                    {
                        // CopyToDataTable throws on an empty sequence, hence the Any() check; each
                        // matching row adds one InformacionAduanal with its PEDIMENTO.
                        DataTable tableInfo = tableRows.CopyToDataTable();

                        foreach (DataRow infoRow in tableInfo.Rows)
                        {
                            InformacionAduanal informacionAduanal = new InformacionAduanal();
                            informacionAduanal.NumeroPedimento = infoRow["PEDIMENTO"].ToString();
                            listInfoAduanal.Add(informacionAduanal);
                        }
                    }

                    // Assigned even when empty, so a concept with no customs records carries an
                    // empty list.
                    cptoVta.InformacionDeAduana = listInfoAduanal;

                    conceptos.Add(cptoVta);
                }

                // The built list replaces any concepts already on the request.
                complexType.Conceptos = conceptos;
            }
            else
            {
                // Types other than 1: returns (4) get one concept per returned line, and every
                // other type one concept built from the header.
                List<ConceptoV4> conceptos = new List<ConceptoV4>();

                if (strTipoDocto == "4")
                {
                    // Select para la generación de la instancia concepto del complexType para DEVOLUCIONES
                    string strImpuestoIntegradoAFacturar = ""; // Variable auxiliar para guardar el impuesto integrado que se tiene que facturar
                    short tipoDescMercancia = parametros_generales.FacturaDescripcionUnidad;

                    // Return lines take the SAT product key from the article catalog (CVE_CFDI)
                    // and the SAT unit key from the units catalog (aliased CVEUND_CFDI). The INNER
                    // JOINs drop lines without catalog rows.
                    DataTable detalleFacturasVentasTable = Repository.FillRecordSet(" SELECT tblRenDevolucion.* " +
                                                                      ",tblCatArticulos.DES1_ART, tblCatArticulos.CVE_CFDI, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI AS CVEUND_CFDI " +
                                                                      "FROM (tblRenDevolucion " +
                                                                      "INNER JOIN tblCatArticulos ON tblRenDevolucion.COD1_ART = tblCatArticulos.COD1_ART) " +
                                                                      "INNER JOIN tblCatUnidades ON tblRenDevolucion.COD_UND = tblCatUnidades.COD_UND " +
                                                                      "WHERE FOL_DEV='" + EscaparValorSql(strFacturaFolio) + "'");

                    foreach (var row in detalleFacturasVentasTable.Rows.OfType<DataRow>())
                    {
                        strImpuestoIntegradoAFacturar = row["UND_CFDI"].ToString();
                        ConceptoV4 cptoDev = new ConceptoV4();

                        // The unit value is the line's net price over the returned quantity:
                        // PCIO_NETO 100 and CAN_DEV 3 give 33.3333…; a CAN_DEV of 0 makes the
                        // decimal division throw DivideByZeroException.
                        dsubTotalConImpuestos = Convert.ToDecimal(row["PCIO_NETO"]) / Convert.ToDecimal(row["CAN_DEV"]);

                        if (dsubTotalConImpuestos == 0)
                            dsubTotalConImpuestos = (decimal)0.000001;
                        cptoDev.ValorUnitario = dsubTotalConImpuestos;
                        // The running sum takes the unrounded product while Importe is rounded: a
                        // 33.3333… unit times 3 units gives an Importe of 100.00.
                        sumatoriaImporteConceptos += dsubTotalConImpuestos * Convert.ToDecimal(row["CAN_DEV"]);
                        cptoDev.Importe = Math.Round(dsubTotalConImpuestos * Convert.ToDecimal(row["CAN_DEV"]), 2);

                        string strSqlDesRenglones = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + EscaparValorSql(strFacturaFolio) + "' AND COD_ART = '" + EscaparValorSql(row["COD1_ART"].ToString()) + "' AND NUM_MOV = " + row["NUM_MOV"].ToString() + "";
                        // A null or empty result falls back to the article description.
                        String descripcionResultado = Repository.ExecuteScalar<string>(strSqlDesRenglones);

                        // Si encuentra la descripción en la tabla temporal, la asigna al concepto del CFDi.
                        if (!string.IsNullOrEmpty(descripcionResultado))
                        {
                            cptoDev.Descripcion = descripcionResultado;
                        }
                        else
                        {
                            cptoDev.Descripcion = row["DES1_ART"].ToString();
                        }

                        cptoDev.Cantidad = Convert.ToDecimal(row["CAN_DEV"].ToString());
                        // Return concepts use the article code as Clave, with no barcode lookup,
                        // and the unit code as Unidad regardless of FacturaDescripcionUnidad.
                        cptoDev.Clave = row["COD1_ART"].ToString();
                        cptoDev.ClaveProdServ = row["CVE_CFDI"].ToString();
                        cptoDev.ClaveDeUnidad = row["CVEUND_CFDI"].ToString();
                        cptoDev.Unidad = row["COD_UND"].ToString();

                        dSubTotal += cptoDev.Importe;

                        List<ImpuestoConcepto> impuestos = new List<ImpuestoConcepto>();

                        // Same per-row Repository for the integrated-tax checks as in the invoice
                        // loop.
                        Repository repositorio = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                        // Recorrer la lista de impuestos del artículo de la venta/cobranza
                        int codImpto1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                        DataTable impuestosTable = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD1_IMP"].ToString());
                        bool gravaIva = false;
                        if (impuestosTable.Rows[0]["GRAVA_IMP"].ToString() == "1")
                        {
                            gravaIva = true;
                        }
                        // For returns, tax 1 is summed as the Importe times the rate, rounded, not
                        // taken from a stored amount: 100.00 at IMP1_ART 16 adds 16.00.
                        if (!sumaImptos.ContainsKey(codImpto1))
                        {
                            // Si el cod_imp no se ha sumado
                            sumaImptos.Add(codImpto1, Math.Round(Convert.ToDecimal(cptoDev.Importe * Convert.ToDecimal(row["IMP1_ART"]) / 100), 2));
                        }
                        else
                        {
                            // Si se sumó antes en Dictionary -> incrementa lo que ya estaba guardado en Dictionary
                            sumaImptos[codImpto1] += Math.Round(Convert.ToDecimal(cptoDev.Importe * Convert.ToDecimal(row["IMP1_ART"]) / 100), 2);
                        }

                        // El impuesto número 1 no es EXENTO (flag de mantenimiento de Numen para saber si un impuesto es exento)
                        if (impuestosTable.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            // El impuesto no es 'SIN IMPUESTO' ó 'IEPS' o 'IVA'
                            ImpuestoConcepto taxConcept = new ImpuestoConcepto();

                            // The base is the concept amount with no discount or integrated-tax
                            // adjustment, falling back to the unit value when the amount rounds to
                            // zero.
                            taxConcept.Base = cptoDev.Importe;
                            if (Math.Round(cptoDev.Importe, 2).Equals((decimal)0.0))
                            {
                                taxConcept.Base = cptoDev.ValorUnitario;
                            }

                            taxConcept.Base = Math.Round(taxConcept.Base, 6);

                            taxConcept.ClaveImpuesto = impuestosTable.Rows[0]["CLAVE_CFDI"].ToString();
                            taxConcept.Tipo = TipoImpuestos.Traslado;

                            switch (impuestosTable.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                // Tasa
                                case "0":
                                    taxConcept.TipoFactor = "Tasa";
                                    break;

                                // Cuota
                                case "1":
                                    taxConcept.TipoFactor = "Cuota";
                                    break;

                                // Excento
                                case "9":
                                    taxConcept.TipoFactor = string.Empty;
                                    break;
                            }

                            taxConcept.Tasa = Convert.ToDecimal(row["IMP1_ART"]) / 100;
                            // The amount is base times rate, rounded; for a non-zero Importe this
                            // matches what was added to sumaImptos above.
                            var impuestoFinal = taxConcept.Base * taxConcept.Tasa;
                            taxConcept.Importe = Math.Round(impuestoFinal, 2);


                            if (!(repositorio.EsImpuestoIntegrado(codImpto1) > 0)) impuestos.Add(taxConcept);
                        }

                        // Tax 2 of a return, unlike tax 1, uses the stored IMP2_REG both in the
                        // sum and on the concept.
                        bool agregarImptoGrupoArt = false;

                        int codImpto2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                        if (!sumaImptos.ContainsKey(codImpto2))
                        {
                            // Si el impuesto no está en la lista
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                agregarImptoGrupoArt = true;
                                sumaImptos.Add(codImpto2, Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()), 2));
                            }
                        }
                        else
                        {
                            // Incrementa la sumatoria del IMPUESTO 2 
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                agregarImptoGrupoArt = true;
                                sumaImptos[codImpto2] += Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()), 2);
                            }
                        }

                        // Si el IMPUESTO 2 no fue considerado integrado, proceder a ser añadido en la lista de impuestos
                        if (agregarImptoGrupoArt)
                        {
                            impuestosTable.Clear();
                            impuestosTable = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD2_IMP"].ToString());
                            if (impuestosTable.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                // Si el impuesto es 'IEPS'/'IVA' | NO ES TIPO SIN IMPUESTO
                                ImpuestoConcepto taxConcept = new ImpuestoConcepto();
                                // Tax 2's base is the concept amount, plus IMP1_REG when tax 1 has
                                // GRAVA_IMP; there is no zero-amount fallback in this step.
                                taxConcept.Base = cptoDev.Importe;
                                
                                if (gravaIva) taxConcept.Base = taxConcept.Base + Convert.ToDecimal(row["IMP1_REG"]);
                                taxConcept.Base = Math.Round(taxConcept.Base, 6);
                                taxConcept.ClaveImpuesto = impuestosTable.Rows[0]["CLAVE_CFDI"].ToString();
                                taxConcept.Tipo = TipoImpuestos.Traslado;

                                switch (impuestosTable.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    // Tasa
                                    case "0":
                                        taxConcept.TipoFactor = "Tasa";
                                        break;

                                    // Cuota
                                    case "1":
                                        taxConcept.TipoFactor = "Cuota";
                                        break;

                                    // Excento
                                    case "9":
                                        taxConcept.TipoFactor = string.Empty;
                                        break;
                                }

                                taxConcept.Tasa = Convert.ToDecimal(row["IMP2_ART"]) / 100;
                                taxConcept.Importe = Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()), 2);
                                                    

                                if (!(repositorio.EsImpuestoIntegrado(codImpto2) > 0)) impuestos.Add(taxConcept);
                            }
                        }

                        // Return concepts get their tax list even when it is empty.
                        cptoDev.Impuestos = impuestos;
                        conceptos.Add(cptoDev);
                    }

                    complexType.Conceptos = conceptos;
                }
                else
                {
                    DataTable renglonesCargosAbonos = Repository.FillRecordSet("SELECT * FROM tblRenCargosAbonos WHERE FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "'");

                    // Charges, credits and advances become a single concept of quantity 1 whose
                    // unit value and amount are the header SUB_DOC, with unit "PZA" and Clave "0".
                    ConceptoV4 concept = new ConceptoV4();

                    decimal valorUnitario = Convert.ToDecimal(cargosYAbonosTable.Rows[0]["SUB_DOC"].ToString());
                    concept.ValorUnitario = valorUnitario;
                    concept.Importe = valorUnitario;
                    // The description is the name of the concept code stored on the charge/credit
                    // header.
                    concept.Descripcion = Repository.ExecuteScalar<string>("SELECT DES_CON FROM tblConceptos INNER JOIN tblEncCargosAbonos on tblConceptos.COD_CON = tblEncCargosAbonos.COD_CON WHERE tblEncCargosAbonos.FOL_DOC='" + EscaparValorSql(strFacturaFolio) + "'");
                    concept.Unidad = "PZA";
                    concept.Cantidad = 1;
                    concept.Clave = "0";
                    // SUB_DOC for these types is IMP_DOC minus IVA_DOC, so 116 - 16 = 100 is the
                    // concept amount.
                    sumatoriaImporteConceptos += valorUnitario;
                    dSubTotal += concept.Importe;

                    // V3.3
                    concept.ClaveProdServ = "84111506";
                    // The SAT product and unit keys are fixed literals for these single-concept
                    // documents.
                    concept.ClaveDeUnidad = "ACT";

                    // Advances (type 7) replace the catalog description with a fixed text.
                    if (strTipoDocto == "7")
                        concept.Descripcion = "Anticipo del bien o servicio";

                    // Reads the document's VAT rate and amount; IMP_SINIMP, the amount before VAT,
                    // serves as the tax base.
                    DataTable tableConceptos = Repository.FillRecordSet("SELECT POR_IMP, IVA_DOC, IMP_DOC-IVA_DOC AS IMP_SINIMP FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "'");
                    // Inicializar la serie de impuestos (LOS DEL ARTÍCULO DE TBLFACTURASREN)
                    List<ImpuestoConcepto> impuestos = new List<ImpuestoConcepto>();
                    // VAT is added only when IVA_DOC is positive. The tax code is the first
                    // catalog entry with TIPO_IMP 1 and the same POR_IMP, so POR_IMP 16 picks a
                    // 16% code; Rows[0] requires one to exist.
                    if (Convert.ToDecimal(tableConceptos.Rows[0]["IVA_DOC"].ToString()) > 0)
                    {
                        int impuestoIva = Convert.ToInt32(Repository.FillRecordSet("SELECT COD_IMP FROM tblImpuestos WHERE TIPO_IMP = 1 AND POR_IMP = " + tableConceptos.Rows[0]["POR_IMP"].ToString()).Rows[0]["COD_IMP"]);
                        DataTable impuestosTable = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + impuestoIva.ToString());
                        // The document VAT goes into sumaImptos like a line tax, so the
                        // document-level transfers below include it.
                        if (!sumaImptos.ContainsKey(impuestoIva))
                        {
                            // Si el cod_imp no se ha sumado
                            sumaImptos.Add(impuestoIva, Math.Round(Convert.ToDecimal(tableConceptos.Rows[0]["IVA_DOC"]), 2));
                        }
                        else
                        {
                            // Si se sumó antes en Dictionary -> incrementa lo que ya estaba guardado en Dictionary
                            sumaImptos[impuestoIva] += Math.Round(Convert.ToDecimal(tableConceptos.Rows[0]["IVA_DOC"]), 2);
                        }

                        // El impuesto número 1 no es EXENTO (flag de mantenimiento de Numen para saber si un impuesto es exento)
                        if (impuestosTable.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            // El impuesto no es 'SIN IMPUESTO' ó 'IEPS' o 'IVA'
                            ImpuestoConcepto taxConcept = new ImpuestoConcepto();
                            // The base is the pre-VAT amount at six decimals, and the amount is
                            // IVA_DOC as stored, without rounding.
                            taxConcept.Base = Math.Round(Convert.ToDecimal(tableConceptos.Rows[0]["IMP_SINIMP"]), 6);
                            taxConcept.ClaveImpuesto = impuestosTable.Rows[0]["CLAVE_CFDI"].ToString();
                            taxConcept.Tipo = TipoImpuestos.Traslado;

                            switch (impuestosTable.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                // Tasa
                                case "0":
                                    taxConcept.TipoFactor = "Tasa";
                                    break;

                                // Cuota
                                case "1":
                                    taxConcept.TipoFactor = "Cuota";
                                    break;

                                // Excento
                                case "9":
                                    taxConcept.TipoFactor = string.Empty;
                                    break;
                            }

                            taxConcept.Tasa = Convert.ToDecimal(tableConceptos.Rows[0]["POR_IMP"]) / 100;
                            taxConcept.Importe = Convert.ToDecimal(tableConceptos.Rows[0]["IVA_DOC"]);
                            impuestos.Add(taxConcept);
                        }
                    }
                    // The tax list is attached only when not empty; with IVA_DOC of 0 the concept
                    // has no Impuestos set.
                    if (impuestos.Count(P => P != null) > 0) concept.Impuestos = impuestos;

                    conceptos.Add(concept);
                    complexType.Conceptos = conceptos;
                }
            }

            // Discount information is attached only for a positive total with breakdown on, after
            // rounding the total to cents; otherwise InformacionDeDescuento is null.
            if (
                descuentoGeneral.TotalDescuento > 0
                && bDescuentoDesglosado
                )
            {
                // Si el Descuento es > 0 y el flag Descuento Desglosado está seleccionado, poner formateo a 2 decimales.
                descuentoGeneral.TotalDescuento = Math.Round(descuentoGeneral.TotalDescuento, 2);
                complexType.InformacionDeDescuento = descuentoGeneral;
            }
            else
                complexType.InformacionDeDescuento = null;

            if (bDescuentoDesglosado)
            {
                // SubTotal is the gross sum of concept amounts; the discount is subtracted in the
                // total computation further down.
                complexType.SubTotal = dSubTotal;

            }
            else
            {
                complexType.SubTotal = dSubTotal;
            }

            string sSQL = "";
            // The issuer comes from CacheFacturacion.ObtenerEmisor with the repository's
            // connection string, a provider name picked by whether the provider creates an
            // OleDbConnection (otherwise Odbc), and the header's COD_EMPRESA, which is 1 for
            // returns and charge/credit documents.
            strFechaEmisionCFDi = "";

            // Información del EMISOR 
            complexType.Emisor = CacheFacturacion.ObtenerEmisor(
                this.Repository.ConnectionString,
                (this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection)
                    ? "System.Data.OleDb"
                    : "System.Data.Odbc",
                    cargosYAbonosTable.Rows[0]["COD_EMPRESA"].ToString());

            sSQL = string.Empty;

            // Información del RECEPTOR
            sSQL = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, " +
                "tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, " +
                    "tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, " +
                    "tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes" +
                "\r\n                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID" +
                "\r\n                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST" +
                "\r\n                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS" +
                "\r\n                         WHERE COD_CLI = '" + EscaparValorSql(cargosYAbonosTable.Rows[0]["COD_CLI"].ToString()) + "'";
            // The receiver's city, state and country are joined with INNER JOINs, so the client
            // needs a row in each catalog to be found.
            DataTable datosReceptorTable = Repository.FillRecordSet(sSQL);
            ReceptorV4 receiver = new ReceptorV4();

            receiver.RazonSocial = datosReceptorTable.Rows[0]["NOM_CLI"].ToString();
            // The RFC is cleaned the same way as the one compared in the invoice branch.
            receiver.RFC = datosReceptorTable.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            // The email list comes from the argument, not from the client catalog.
            receiver.Email = strEmails;
            // Any country code other than "MEX" adds the residence country and the foreign tax id
            // from RIF_CFDI.
            if (!datosReceptorTable.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                receiver.PaisResidencia = datosReceptorTable.Rows[0]["NOM_PAIS"].ToString();
                receiver.ClaveTributariaExterior = datosReceptorTable.Rows[0]["RIF_CFDI"].ToString();
            }

            // Tipo de uso del CFDi por parte del CLIENTE
            // ANTERIORMENTE TOMABA FOLIO_FAC -> SOLUCIONADO PARA QUE EL USO_CFDI DE LAS NOTAS TOME SOLO FOLIO_FACT (FACTURAS ELECTRONICAS)
            if (strTipoDocto == "4")
            {
                // Obteniendo el usoCFDi de la factura auxiliar/grupal original (si el checkbox fue llenado)
                sSQL = "SELECT tblFacturasEnc.USO_CFDI FROM tblFacturasEnc INNER JOIN tblEncDevolucion ON tblFacturasEnc.FOLIO_FAC = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "'";
                // For returns, the use code is read from the invoice named by the return's
                // FOLIO_FACT.
                DataTable usoCFDiTable = Repository.FillRecordSet(sSQL);
                receiver.UsoCFDi = usoCFDiTable.Rows[0]["USO_CFDI"].ToString();

                // Si el cliente rompió con lo que quiere se usa la nomenclatura por defecto
                if (strTipoDocto == "4")
                    receiver.UsoCFDi = "G02";

                // Forzar al PENDIENTE SAT -> MODULO MANTENIMIENTO -> ESTABLECER CÓDIGO USO DE CFDI
                if (string.IsNullOrEmpty(receiver.UsoCFDi))
                    receiver.UsoCFDi = "P01"; // PQ NCs usan FOLIO_FACT y no FOLIO_FAC
            }
            else if (strTipoDocto == "2" || strTipoDocto == "3")
            {
                
                // Obteniendo el usoCFDi de la factura auxiliar/grupal original (si el checkbox fue llenado)
                sSQL = "SELECT NF.FOLIO_FACT, FE.USO_CFDI FROM tblRenCargosAbonos AS CA " + 
                    "INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV " +
                    "INNER JOIN tblFacturasEnc AS FE ON FE.FOLIO_FAC = NF.FOLIO_FACT " +
                    "WHERE CA.FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "'";
                // For types 2 and 3 the query follows the charge/credit lines to their sale notes
                // and on to the invoices; Rows[0] requires at least one such invoice, and its
                // USO_CFDI is taken.
                DataTable usoCFDiTable = Repository.FillRecordSet(sSQL);
                // Type 2 then gets "G02"; type 3 keeps the invoice's value, falling back to "P01"
                // when it is empty.
                receiver.UsoCFDi = usoCFDiTable.Rows[0]["USO_CFDI"].ToString();

                // Si el cliente rompió con lo que quiere se usa la nomenclatura por defecto
                if (strTipoDocto == "2")
                    receiver.UsoCFDi = "G02";       
           
                // Forzar al PENDIENTE SAT -> MODULO MANTENIMIENTO -> ESTABLECER CÓDIGO USO DE CFDI
                if (string.IsNullOrEmpty(receiver.UsoCFDi)) 
                    receiver.UsoCFDi = "P01"; // PQ NCs usan FOLIO_FACT y no FOLIO_FAC

            }
            else
                receiver.UsoCFDi = cargosYAbonosTable.Rows[0]["USO_CFDI"].ToString();

            // Facturar anticipos no usa el checkbox del uso del CFDi
            if ((strTipoDocto == "7") && (receiver.UsoCFDi == string.Empty))
                receiver.UsoCFDi = "P01"; // Forzar al PENDIENTE SAT -> MODULO MANTENIMIENTO -> ESTABLECER CÓDIGO USO DE CFDI

            // Domicilio fiscal del receptor tomado del catálogo de clientes
            DomicilioFiscal domicilioFiscal = new DomicilioFiscal();
            // The receiver's address comes from the client catalog; an empty postal code or
            // interior number becomes null, while other fields keep empty strings.
            domicilioFiscal.Calle = datosReceptorTable.Rows[0]["CALL_NUM"].ToString();
            domicilioFiscal.CodigoPostal = string.IsNullOrEmpty(datosReceptorTable.Rows[0]["COP_CLI"].ToString()) ? null : datosReceptorTable.Rows[0]["COP_CLI"].ToString();
            domicilioFiscal.Colonia = datosReceptorTable.Rows[0]["COL_CLI"].ToString();
            domicilioFiscal.Ciudad = datosReceptorTable.Rows[0]["DES_CID"].ToString();
            // Localidad falls back to the city name when the municipality is empty.
            domicilioFiscal.Localidad = string.IsNullOrEmpty(datosReceptorTable.Rows[0]["MUN_CID"].ToString()) ? datosReceptorTable.Rows[0]["DES_CID"].ToString() : datosReceptorTable.Rows[0]["MUN_CID"].ToString();
            domicilioFiscal.EntidadFederativa = datosReceptorTable.Rows[0]["DES_EST"].ToString();
            domicilioFiscal.Pais = datosReceptorTable.Rows[0]["DES_PAIS"].ToString();
            domicilioFiscal.NumeroExterior = datosReceptorTable.Rows[0]["NUM_EXT"].ToString();
            domicilioFiscal.NumeroInterior = string.IsNullOrEmpty(datosReceptorTable.Rows[0]["NUM_INT"].ToString()) ? null : datosReceptorTable.Rows[0]["NUM_INT"].ToString();
            receiver.Domicilio = domicilioFiscal;
            
            complexType.Receptor = receiver;

            // IMPUESTOS
            ComprobanteImpuestos complexTypeImptos = new ComprobanteImpuestos();
            decimal iva = 0;
            // listTraslados collects raw transfer entries, concatenateTaxes the same entries
            // grouped by rate and tax, and listRetenciones the withholdings; the two local lists
            // feed the local-taxes complement.
            List<ComprobanteImpuestosTraslado> listTraslados = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> listRetenciones = new List<ComprobanteImpuestosRetencion>();
            List<ComprobanteImpuestosTraslado> concatenateTaxes = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> concatenateTaxesRetained = new List<ComprobanteImpuestosRetencion>();
            // Created only when a local tax is added, and null otherwise.
            ImpuestosLocales impustosLocales = null;
            List<ImpuestosLocalesTrasladosLocales> listTrasladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
            List<ImpuestosLocalesRetencionesLocales> listRetencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();

            // Services invoices build their document taxes from tblFacturasServ and its two tax
            // codes, using sumaImptos only to replace stored amounts; other documents build them
            // from sumaImptos alone.
            if (esFacturaDeServicios)
            {
                // La factura fue de servicios por lo que se iva a manejar impuestos locales
                DataTable impuestosTable = Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'");
                ComprobanteImpuestosRetencion retencionIVAMxFed = new ComprobanteImpuestosRetencion();
                // The VAT withholding comes straight from the services row; its name shows the
                // percentage rounded to an integer, so PORC_RETIVA 10.67 gives "IVA 11%".
                retencionIVAMxFed.Importe = Convert.ToDecimal(impuestosTable.Rows[0]["IMP_RETIVA"].ToString());
                retencionIVAMxFed.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                retencionIVAMxFed.Tasa = Convert.ToDecimal(impuestosTable.Rows[0]["PORC_RETIVA"]) / 100;
                retencionIVAMxFed.Nombre = "IVA " + Convert.ToInt32(impuestosTable.Rows[0]["PORC_RETIVA"]) + "%";
                retencionIVAMxFed.TipoFactor = "Tasa";
                // Only positive withholdings are listed, and the ISR withholding below follows the
                // same rule.
                if (retencionIVAMxFed.Importe > 0)
                    listRetenciones.Add(retencionIVAMxFed);

                ComprobanteImpuestosRetencion retencionISR = new ComprobanteImpuestosRetencion();
                retencionISR.Importe = Convert.ToDecimal(impuestosTable.Rows[0]["IMP_RETISR"].ToString());
                retencionISR.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                retencionISR.Tasa = Convert.ToDecimal(impuestosTable.Rows[0]["PORC_RETISR"]) / 100;
                retencionISR.Nombre = "ISR " + Convert.ToInt32(impuestosTable.Rows[0]["PORC_RETISR"]) + "%";
                retencionISR.TipoFactor = "Tasa";
                if (retencionISR.Importe > 0)
                    listRetenciones.Add(retencionISR);

                // Joins both tax codes of the services row to tblImpuestos and tblTipoImpuesto,
                // giving for each code its TIPO_IMP, tax name, type name, EN_IMPORTE and
                // INTEGRA_IMP; every join is inner, so both codes need catalog and type rows.
                DataTable impuestosDetTable = Repository.FillRecordSet("SELECT TI.DES_TIPO, TS.COD_IMPTO, TS.PORC_IMPTO, TS.IMP_IMPTO, TS.COD_IMPTO2, TS.PORC_IMPTO2, TS.IMP_IMPTO2, TS.PORC_RETIVA, TS.IMP_RETIVA, TS.PORC_RETISR, TS.IMP_RETISR, T1.TIPO_IMP, T2.TIPO_IMP AS TIPO_IMP2, T2.DES_IMP AS DES_TIPO2, TI2.DES_TIPO AS TIPOIMP2, T1.DES_IMP AS DES_TIPO1, TI.DES_TIPO AS TIPOIMP1, T1.EN_IMPORTE AS EN_IMPORTE1, T2.EN_IMPORTE AS EN_IMPORTE2, T1.INTEGRA_IMP AS INTEGRA_IMP1, T2.INTEGRA_IMP AS INTEGRA_IMP2 FROM ((( tblFacturasServ AS TS JOIN tblImpuestos AS T1 ON TS.COD_IMPTO = T1.COD_IMP) JOIN tblTipoImpuesto AS TI ON T1.TIPO_IMP = TI.COD_TIPO) JOIN tblImpuestos AS T2 ON T2.COD_IMP = TS.COD_IMPTO2) JOIN tblTipoImpuesto AS TI2 ON T2.TIPO_IMP = TI2.COD_TIPO WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'");
                // TIPO_IMP "3" on tax 1 makes a local transfer instead of a federal one.
                if (impuestosDetTable.Rows[0]["TIPO_IMP"].ToString() == "3")
                {
                    if (impustosLocales == null) impustosLocales = new ImpuestosLocales();
                    ImpuestosLocalesTrasladosLocales trasladoLocal = new ImpuestosLocalesTrasladosLocales();
                    trasladoLocal.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO"].ToString());
                    // The stored IMP_IMPTO is replaced by the sumaImptos total for the code when
                    // there is one; a missing key throws KeyNotFoundException, which is caught,
                    // leaving the stored amount. The same pattern recurs in each branch below.
                    try { trasladoLocal.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO"])]; }
                    catch (Exception ex) { }
                    trasladoLocal.ImpLocTrasladado = impuestosDetTable.Rows[0]["DES_TIPO1"].ToString();
                    trasladoLocal.TasadeTraslado = Convert.ToDecimal(impuestosDetTable.Rows[0]["PORC_IMPTO"].ToString()) / 100;
                    listTrasladosLocales.Add(trasladoLocal);
                }
                else if (impuestosDetTable.Rows[0]["TIPOIMP1"].ToString() != "EXENTO")
                {
                    // Primero revisar que los impuestos sean impuestos que no sean integrados
                    if (impuestosDetTable.Rows[0]["DES_TIPO1"].ToString().Contains("IVA")
                        || (impuestosDetTable.Rows[0]["DES_TIPO1"].ToString().Contains("IEPS")
                        && !Math.Abs(Convert.ToInt32(impuestosDetTable.Rows[0]["INTEGRA_IMP1"])).Equals(1)))
                    {
                        // Tax 1 becomes a transfer when its name contains IVA, or contains IEPS
                        // with INTEGRA_IMP not 1 or -1. An existing transfer whose Tasa equals
                        // PORC_IMPTO takes the amount; otherwise a new one is created.
                        bool found = false;
                        foreach (ComprobanteImpuestosTraslado retTax in listTraslados)
                        {
                            ComprobanteImpuestosTraslado retTrasRaw = retTax;
                            if (retTrasRaw.Tasa == Convert.ToDecimal(impuestosDetTable.Rows[0]["PORC_IMPTO"].ToString()))
                            {
                                found = true;
                                retTrasRaw.Importe += Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO"]);
                                try { retTrasRaw.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO"])]; }
                                catch (Exception ex) { }
                                break;
                            }
                        }

                        if (!found)
                        {
                            ComprobanteImpuestosTraslado rawTraslado = new ComprobanteImpuestosTraslado();
                            rawTraslado.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO"].ToString());
                            try { rawTraslado.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO"])]; }
                            catch (Exception ex) { }

                            // Same factor mapping as for concept taxes: 0 Tasa, 1 Cuota, 9 empty.
                            switch (impuestosDetTable.Rows[0]["EN_IMPORTE1"].ToString())
                            {
                                // Tasa
                                case "0":
                                    rawTraslado.TipoFactor = "Tasa";
                                    break;

                                // Cuota
                                case "1":
                                    rawTraslado.TipoFactor = "Cuota";
                                    break;

                                // Excento
                                case "9":
                                    rawTraslado.TipoFactor = string.Empty;
                                    break;
                            }

                            rawTraslado.Tasa = Convert.ToDecimal(impuestosDetTable.Rows[0]["PORC_IMPTO"].ToString()) / 100;
                            // The tax enum is parsed, ignoring case, from the type description
                            // TIPOIMP1; Enum.Parse throws when that text is not a member name.
                            rawTraslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), impuestosDetTable.Rows[0]["TIPOIMP1"].ToString(), true);
                            // Tax 1 transfers are kept even with a zero amount; the tax 2 branch
                            // keeps only positive ones.
                            if (rawTraslado.Importe >= 0) listTraslados.Add(rawTraslado);
                        }
                    }

                    // Solo agregar el ISR donde la tasa sea equivalente con la que se haya seleccionado para la unidad (sino no)
                    if (impuestosDetTable.Rows[0]["DES_TIPO1"].ToString().Contains("ISR"))
                    {
                        // A tax 1 whose name contains ISR is handled as a withholding, merged into
                        // an existing one or added.
                        bool found = false;
                        foreach (ComprobanteImpuestosRetencion taxExistent in listRetenciones)
                        {
                            ComprobanteImpuestosRetencion taxRetained = taxExistent;
                            // Matches on the first three characters of the names and on the
                            // percentage text: an existing "ISR 10%" matches an ISR tax with
                            // PORC_IMPTO "10". Substring(0, 3) needs names of at least three
                            // characters.
                            if (taxRetained.Nombre.Substring(0, 3).Contains(impuestosDetTable.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3))
                                && taxRetained.Nombre.Contains(impuestosDetTable.Rows[0]["PORC_IMPTO"].ToString()))
                            {
                                found = true;
                                taxRetained.Importe += Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO"]);
                                // As with transfers, the added amount is replaced by the
                                // sumaImptos total when the code is present.
                                try { taxRetained.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO"])]; }
                                catch (Exception ex) { }
                                break;
                            }
                        }

                        // A new withholding is named from the integer percentage and typed IVA or
                        // ISR from the first three letters of the tax name; it is listed only when
                        // its amount is positive.
                        if (!found)
                        {
                            // SOLUCIÓN AL PROBLEMA DEL BUG AL CALCULAR IMPUESTOS EJ. IMPUESTO #1 ES TIPO BASE Y EL IMPUESTO #2 DE TIPO RETENIDO.
                            // SI LA SERIE 'ImpuestosRetenidos' CONTABA CON EL ISR Y NO SE CONFIGURÓ UN IVA SALÍA QUE GENERABA UN ERROR.
                            if (impuestosDetTable.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                ComprobanteImpuestosRetencion rawRetenido = new ComprobanteImpuestosRetencion();
                                rawRetenido.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO"].ToString());
                                try { rawRetenido.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO"])]; }
                                catch (Exception ex) { }
                                rawRetenido.Nombre = "IVA " + Convert.ToInt32(impuestosDetTable.Rows[0]["PORC_IMPTO"]) + "%";
                                rawRetenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                if (rawRetenido.Importe > 0)
                                    listRetenciones.Add(rawRetenido);
                            }

                            if (impuestosDetTable.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                ComprobanteImpuestosRetencion rawRetenido = new ComprobanteImpuestosRetencion();
                                rawRetenido.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO"].ToString());
                                try { rawRetenido.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO"])]; }
                                catch (Exception ex) { }
                                rawRetenido.Nombre = "ISR " + Convert.ToInt32(impuestosDetTable.Rows[0]["PORC_IMPTO"]) + "%";
                                rawRetenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                if (rawRetenido.Importe > 0)
                                    listRetenciones.Add(rawRetenido);
                            }
                        }
                    }
                        
                }

                // Tax 2 repeats the tax 1 rules with the *2 columns: local when TIPO_IMP2 is "3",
                // otherwise a transfer or withholding by name.
                if (impuestosDetTable.Rows[0]["TIPO_IMP2"].ToString() == "3")
                {
                    if (impustosLocales == null) impustosLocales = new ImpuestosLocales();
                    ImpuestosLocalesTrasladosLocales trasladoLocal = new ImpuestosLocalesTrasladosLocales();
                    trasladoLocal.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO2"].ToString());
                    try { trasladoLocal.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO2"])]; }
                    catch (Exception ex) { }
                    trasladoLocal.ImpLocTrasladado = impuestosDetTable.Rows[0]["DES_TIPO2"].ToString();
                    trasladoLocal.TasadeTraslado = Convert.ToDecimal(impuestosDetTable.Rows[0]["PORC_IMPTO2"].ToString()) / 100;
                    listTrasladosLocales.Add(trasladoLocal);
                }
                else if (impuestosDetTable.Rows[0]["TIPOIMP2"].ToString() != "EXENTO")
                {
                    // Primero revisar que los impuestos sean impuestos que no sean integrados
                    if (impuestosDetTable.Rows[0]["DES_TIPO2"].ToString().Contains("IVA")
                        || (impuestosDetTable.Rows[0]["DES_TIPO2"].ToString().Contains("IEPS")
                        && !Math.Abs(Convert.ToInt32(impuestosDetTable.Rows[0]["INTEGRA_IMP2"])).Equals(1)))
                    {
                        // The search can merge tax 2 into a transfer created for tax 1 when the
                        // Tasa matches.
                        bool found = false;
                        foreach (ComprobanteImpuestosTraslado retTax in listTraslados)
                        {
                            ComprobanteImpuestosTraslado retTrasRaw = retTax;
                            if (retTrasRaw.Tasa == Convert.ToDecimal(impuestosDetTable.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                found = true;
                                retTrasRaw.Importe += Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO2"]);
                                try { retTrasRaw.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO2"])]; }
                                catch (Exception ex) { }
                                break;
                            }
                        }

                        if (!found)
                        {
                            ComprobanteImpuestosTraslado rawTraslado = new ComprobanteImpuestosTraslado();
                            rawTraslado.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO2"].ToString());
                            try { rawTraslado.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO2"])]; }
                            catch (Exception ex) { }

                            switch (impuestosDetTable.Rows[0]["EN_IMPORTE2"].ToString())
                            {
                                // Tasa
                                case "0":
                                    rawTraslado.TipoFactor = "Tasa";
                                    break;

                                // Cuota
                                case "1":
                                    rawTraslado.TipoFactor = "Cuota";
                                    break;

                                // Excento
                                case "9":
                                    rawTraslado.TipoFactor = string.Empty;
                                    break;
                            }

                            rawTraslado.Tasa = Convert.ToDecimal(impuestosDetTable.Rows[0]["PORC_IMPTO2"].ToString()) / 100;
                            rawTraslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), impuestosDetTable.Rows[0]["TIPOIMP2"].ToString(), true);
                            // Only positive tax 2 transfers are listed.
                            if (rawTraslado.Importe > 0) listTraslados.Add(rawTraslado);
                        }
                    }

                    // Solo agregar el ISR donde la tasa sea equivalente con la que se haya seleccionado para la unidad (sino no)
                    if (impuestosDetTable.Rows[0]["DES_TIPO2"].ToString().Contains("ISR"))
                    {
                        bool found = false;
                        foreach (ComprobanteImpuestosRetencion taxExistent in listRetenciones)
                        {
                            ComprobanteImpuestosRetencion taxRetained = taxExistent;

                            if (taxRetained.Nombre.Substring(0, 3).Contains(impuestosDetTable.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3))
                                && taxRetained.Nombre.Contains(impuestosDetTable.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                found = true;
                                taxRetained.Importe += Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO2"]);
                                try { taxRetained.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO2"])]; }
                                catch (Exception ex) { }
                                break;
                            }
                        }

                        if (!found)
                        {
                            // SOLUCIÓN AL PROBLEMA DEL BUG AL CALCULAR IMPUESTOS EJ. IMPUESTO #1 ES TIPO BASE Y EL IMPUESTO #2 DE TIPO RETENIDO.
                            // SI LA SERIE 'ImpuestosRetenidos' CONTABA CON EL ISR Y NO SE CONFIGURÓ UN IVA SALÍA QUE GENERABA UN ERROR.
                            if (impuestosDetTable.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                ComprobanteImpuestosRetencion rawRetenido = new ComprobanteImpuestosRetencion();
                                rawRetenido.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO2"].ToString());
                                try { rawRetenido.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO2"])]; }
                                catch (Exception ex) { }
                                rawRetenido.Nombre = "IVA " + Convert.ToInt32(impuestosDetTable.Rows[0]["PORC_IMPTO2"]) + "%";
                                rawRetenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                if (rawRetenido.Importe > 0)
                                    listRetenciones.Add(rawRetenido);
                            }

                            if (impuestosDetTable.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                ComprobanteImpuestosRetencion rawRetenido = new ComprobanteImpuestosRetencion();
                                rawRetenido.Importe = Convert.ToDecimal(impuestosDetTable.Rows[0]["IMP_IMPTO2"].ToString());
                                try { rawRetenido.Importe = sumaImptos[Convert.ToInt32(impuestosDetTable.Rows[0]["COD_IMPTO2"])]; }
                                catch (Exception ex) { }
                                rawRetenido.Nombre = "ISR " + Convert.ToInt32(impuestosDetTable.Rows[0]["PORC_IMPTO2"]) + "%";
                                rawRetenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                if (rawRetenido.Importe > 0) listRetenciones.Add(rawRetenido);
                            }
                        }
                    }
                }
            }
            else
            {
                // Arma la lista de impuestos del comprobante, que se usa en lugar de la global de los conceptos
                foreach (var pair in sumaImptos)
                {
                    // Non-services documents: each summed tax code is looked up with its type;
                    // Rows[0] requires the code to exist in both tables.
                    DataTable impuestosTable = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + pair.Key);
                    // TIPO_IMP "3" codes become local transfers carrying the summed amount and the
                    // catalog rate as a fraction.
                    if (impuestosTable.Rows[0]["TIPO_IMP"].ToString() == "3")
                    {
                        if (!esFacturaDeServicios)
                        {
                            if (impustosLocales == null) impustosLocales = new ImpuestosLocales();
                            ImpuestosLocalesTrasladosLocales trasladoLocal = new ImpuestosLocalesTrasladosLocales();
                            trasladoLocal.Importe = pair.Value;
                            trasladoLocal.ImpLocTrasladado = impuestosTable.Rows[0]["DES_IMP"].ToString();
                            trasladoLocal.TasadeTraslado = Convert.ToDecimal(impuestosTable.Rows[0]["POR_IMP"].ToString()) / 100;
                            listTrasladosLocales.Add(trasladoLocal);
                        }
                    }
                    else
                    {
                        // Other codes become federal transfers unless the type is EXENTO or
                        // INTEGRA_IMP is 1 or -1, so integrated taxes stay out of the document
                        // taxes even though they were summed.
                        if (impuestosTable.Rows[0]["DES_TIPO"].ToString() != "EXENTO"
                            && !Math.Abs(Convert.ToInt32(impuestosTable.Rows[0]["INTEGRA_IMP"])).Equals(1))
                        {
                            ComprobanteImpuestosTraslado imptoTraslado = new ComprobanteImpuestosTraslado();
                            // Here the enum is parsed from CLAVE_CFDI without ignoring case,
                            // unlike the services branch, which parses the type name.
                            imptoTraslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), impuestosTable.Rows[0]["CLAVE_CFDI"].ToString());

                            switch (impuestosTable.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                // Tasa
                                case "0":
                                    imptoTraslado.TipoFactor = "Tasa";
                                    break;

                                // Cuota
                                case "1":
                                    imptoTraslado.TipoFactor = "Cuota";
                                    break;

                                // Excento
                                case "9":
                                    imptoTraslado.TipoFactor = string.Empty;
                                    break;
                            }

                            imptoTraslado.Tasa = Convert.ToDecimal(impuestosTable.Rows[0]["POR_IMP"]) / 100;
                            // Each code yields one transfer carrying its full sum; codes with the
                            // same rate and tax are merged in the grouping loop further down.
                            imptoTraslado.Importe = pair.Value;
                            listTraslados.Add(imptoTraslado);
                        }
                    }
                }

                complexTypeImptos.Traslados = concatenateTaxes.ToArray();
            }

            // Si la factura aplica para la generación de la factura del anticipo
            if (strTipoDocto == "2")
            {
                // Agarrar solamente encCargosAbonos y el IVA_DOC de la condición de pago -> solo es una NotaVenta
                DataTable cargosAbonosIVA = Repository.FillRecordSet("SELECT IMP_DOC, IVA_DOC, POR_IMP, 0 AS EN_IMPORTE FROM tblEncCargosAbonos WHERE FOL_GRL = '" + EscaparValorSql(strFacturaFolio.Trim()) + "'");
                // Type 2 documents replace every transfer with a single VAT entry from the first
                // charge/credit row whose FOL_GRL is this folio; with no such row the transfers
                // built above stay.
                if (cargosAbonosIVA.Rows.Count > 0)
                {
                    listTraslados.Clear();

                    ComprobanteImpuestosTraslado rawTrasladado = new ComprobanteImpuestosTraslado();
                    rawTrasladado.Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;
                    switch (cargosAbonosIVA.Rows[0]["EN_IMPORTE"].ToString())
                    {
                        // Tasa
                        case "0":
                            rawTrasladado.TipoFactor = "Tasa";
                            break;

                        // Cuota
                        case "1":
                            rawTrasladado.TipoFactor = "Cuota";
                            break;

                        // Excento
                        case "9":
                            rawTrasladado.TipoFactor = string.Empty;
                            break;
                    }

                    // With no stored rate, it is derived from the totals: IMP_DOC 116 and IVA_DOC
                    // 16 give 116 * 100 / (116 - 16) - 100 = 16, rounded to an integer. The direct
                    // (decimal) casts need those columns to arrive as decimals.
                    if (Convert.ToDecimal(cargosAbonosIVA.Rows[0]["POR_IMP"]).Equals(0))
                        rawTrasladado.Tasa = Math.Round(Convert.ToDecimal(((decimal)cargosAbonosIVA.Rows[0]["IMP_DOC"] * 100 / ((decimal)cargosAbonosIVA.Rows[0]["IMP_DOC"] - (decimal)cargosAbonosIVA.Rows[0]["IVA_DOC"]) - 100)), 0);
                    else
                        rawTrasladado.Tasa = Convert.ToDecimal(cargosAbonosIVA.Rows[0]["POR_IMP"]);
                    // The stored or derived percentage becomes a fraction, 16 giving 0.16.
                    rawTrasladado.Tasa = rawTrasladado.Tasa / 100;
                    rawTrasladado.Importe = Convert.ToDecimal(cargosAbonosIVA.Rows[0]["IVA_DOC"].ToString());
                    listTraslados.Add(rawTrasladado);

                    iva += rawTrasladado.Importe;
                }
            }

            // Agrupa los traslados por tasa e impuesto
            foreach (ComprobanteImpuestosTraslado raTrasladado in listTraslados)
            {
                // Groups the raw transfers: an entry whose Tasa and Impuesto match an earlier
                // group adds its amount there, so two IVA 0.16 entries of 16.00 and 8.01 become
                // one of 24.01. An unmatched entry starts a new group, as a copy, only when its
                // amount is zero or more.
                ComprobanteImpuestosTraslado rawTrasladado = new ComprobanteImpuestosTraslado();
                bool foundTax = false;

                foreach (ComprobanteImpuestosTraslado ctrasla in concatenateTaxes)
                {
                    if (
                        ctrasla.Tasa.Equals(raTrasladado.Tasa)
                        && ctrasla.Impuesto.Equals(raTrasladado.Impuesto)
                        )
                    {
                        ctrasla.Importe += raTrasladado.Importe;
                        foundTax = true;
                        break;
                    }
                }

                if (!foundTax && raTrasladado.Importe >= 0)
                {
                    rawTrasladado = new ComprobanteImpuestosTraslado();
                    rawTrasladado.Importe = raTrasladado.Importe;
                    rawTrasladado.TipoFactor = raTrasladado.TipoFactor;
                    rawTrasladado.Tasa = raTrasladado.Tasa;
                    rawTrasladado.Impuesto = raTrasladado.Impuesto;
                    concatenateTaxes.Add(rawTrasladado);
                }
            }

            complexTypeImptos.Traslados = concatenateTaxes.ToArray();
            // The transferred total sums the raw list, each amount rounded to cents, not the
            // grouped array.
            complexTypeImptos.TotalImpuestosTrasladados = listTraslados.Sum(P => Math.Round(P.Importe, 2));
            complexTypeImptos.TotalImpuestosTrasladadosSpecified = true;

            // Withholdings are not grouped; each listed entry is sent as is and rounded to cents
            // in the total.
            complexTypeImptos.TotalImpuestosRetenidos = listRetenciones.Sum(P => Math.Round(P.Importe, 2));
            complexTypeImptos.TotalImpuestosRetenidosSpecified = true;

            concatenateTaxesRetained = listRetenciones;
            complexTypeImptos.Retenciones = concatenateTaxesRetained.ToArray();

            // Empty arrays become null so no empty node is sent.
            if (complexTypeImptos.Traslados.Count(P => P != null).Equals(0)) complexTypeImptos.Traslados = null;
            if (complexTypeImptos.Retenciones.Count(P => P != null).Equals(0)) complexTypeImptos.Retenciones = null;
            complexType.Impuestos = complexTypeImptos;
            Complemento complemento = new Complemento();

            // The local-taxes complement is added only when at least one local entry exists, which
            // also means impustosLocales was created. listRetencionesLocales receives no entries
            // in this method, so its total is 0.
            if (listTrasladosLocales.Count > 0 || listRetencionesLocales.Count > 0)
            {
                // Suma de los totales de Traslados
                impustosLocales.TotaldeTraslados = (from P in listTrasladosLocales select P.Importe).Sum();
                impustosLocales.TotaldeRetenciones = (from P in listRetencionesLocales select P.Importe).Sum();
                impustosLocales.TrasladosLocales = listTrasladosLocales;
                impustosLocales.RetencionesLocales = listRetencionesLocales;
                complemento.Complementos.Add(impustosLocales);
                complexType.Complemento = complemento;
            }

            // The final total is rebuilt from the parts and rounded to cents: SubTotal 200,
            // discount 18, transfers 29.12 and no withholdings give 211.12. It replaces the header
            // TOT_DOC set earlier.
            complexType.TotalFacturar = Math.Round((complexType.SubTotal - descuentoGeneral.TotalDescuento + complexType.Impuestos.TotalImpuestosTrasladados - complexType.Impuestos.TotalImpuestosRetenidos),2);
            // Net local taxes are added on top, rounded separately.
            if (impustosLocales != null)
                complexType.TotalFacturar += Math.Round(impustosLocales.TotaldeTraslados - impustosLocales.TotaldeRetenciones, 2);
            // Currency description, rate and abbreviation come from currency code 1 for every
            // document type; returns later replace the abbreviation.
            sSQL = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            DataTable monedasTable = Repository.FillRecordSet(sSQL);
            complexType.Moneda = monedasTable.Rows[0]["DES_MON"].ToString();
            complexType.TipoDeCambio = Convert.ToDecimal(monedasTable.Rows[0]["TIP_CAM"]);
            // The catalog exchange rate is passed to TomarTipoDeCambioDeArchivoIni, and its return
            // value is used.
            complexType.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(complexType.TipoDeCambio);
            complexType.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";

            // 13.- Seleccionar el método de pago y crear la variable
            // 14.- Definir el método de pago
            if (esFacturaDeServicios)
            {
                // Método de pago basado en el tipo de comprobante (método de pago diferente dependiendo del caso facturación en efectivo o a crédito)
                complexType.MetodoDePago = c_MetodoPago.PUE.ToString();

                // Services invoices default to PUE and switch to PPD when the saved payment
                // method's COD_PAG is 0; Rows[0] requires the join to find that method.
                sSQL = "SELECT COD_PAG FROM tblFacturasServ AS FS INNER JOIN tblFormasPago AS FP ON FS.FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "' AND FS.MET_PAGO = FP.COD_FRP";
                DataTable dt = Repository.FillRecordSet(sSQL);
                decimal codigoEfectivo = Convert.ToInt32(dt.Rows[0]["COD_PAG"].ToString());
                if (codigoEfectivo.Equals(0))
                    complexType.MetodoDePago = c_MetodoPago.PPD.ToString(); // Pago en parcialidades
            }
            else
            {
                // A passed payment form decides alone: "99" after trimming gives PPD, any other
                // key PUE.
                if (!string.IsNullOrEmpty(formaPagoSAT))
                    complexType.MetodoDePago = formaPagoSAT.Trim() == "99" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                else
                {
                    switch (strTipoDocto)
                    {
                        case "1":
                            // Tomar los mismos datos de SAT_MPAGO cuando el documento se generó (origen de la información es la tabla tblFacturasEnc)
                            DataTable clienteTable = Repository.FillRecordSet("SELECT SAT_MPAGO FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparValorSql(strFacturaFolio) + "'");
                            // Invoices reuse the SAT_MPAGO stored on the header, which must name a
                            // c_MetodoPago member for the parse below.
                            complexType.MetodoDePago = clienteTable.Rows[0]["SAT_MPAGO"].ToString();
                            break;
                        case "3":
                            complexType.MetodoDePago = c_MetodoPago.PPD.ToString();
                            break;
                        case "2":
                        case "7":
                            // Pago en una sola exhibición
                            complexType.MetodoDePago = c_MetodoPago.PUE.ToString();
                            break;
                        // Returns copy the original invoice's method: PPD stays PPD, and anything
                        // else becomes PUE.
                        case "4":
                            // Método de pago PUE o PPD
                            DataTable devolucionTable = Repository.FillRecordSet("SELECT METODO_PAGO FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "';");
                            if ((devolucionTable.Rows[0]["METODO_PAGO"].ToString() == "PUE") || (devolucionTable.Rows[0]["METODO_PAGO"].ToString() == "PPD"))
                            {
                                complexType.MetodoDePago = (devolucionTable.Rows[0]["METODO_PAGO"].ToString() == "PPD") ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            else
                            {
                                devolucionTable.Clear();
                                string strConsultaDevolucion = "SELECT FE.METODO_PAGO, FE.CVEPAGO_SAT" + Environment.NewLine +
                                                   "FROM tblEncDevolucion AS DEV" + Environment.NewLine +
                                                   "INNER JOIN tblFacturaElectronica AS FE ON FE.FOLIO_INTERNO = DEV.FOLIO_FACT" + Environment.NewLine +
                                           "WHERE DEV.FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "'";
                                devolucionTable = Repository.FillRecordSet(strConsultaDevolucion);


                                complexType.MetodoDePago = (devolucionTable.Rows[0]["METODO_PAGO"].ToString() == "PPD") ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                                
                            }

                            break;
                        // Other codes leave MetodoDePago as it was on the request.
                        default:
                            break;
                    }
                }
          }
            // Enum.Parse, ignoring case, turns the text into c_MetodoPago; it throws when the text
            // is null, empty or not a member name.
            complexType.MetodoPago = (c_MetodoPago)Enum.Parse(typeof(c_MetodoPago), complexType.MetodoDePago, true);

            // 15.- Datos del EMISOR
            sSQL = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            // The place of issue comes from company 1 and its expedition office.
            DataTable datosEmisor = Repository.FillRecordSet(sSQL);
            // "No Identificado" is used when there is no row or the first column, CP_EMP, equals
            // the empty string; both fields use that same test.
            complexType.LugarExpedicion = datosEmisor.Rows.Count.Equals(0) || datosEmisor.Rows[0][0].Equals(string.Empty) ? "No Identificado" : datosEmisor.Rows[0]["CP_EMP"] + "";
            complexType.LugarDeExpedicion = datosEmisor.Rows.Count.Equals(0) || datosEmisor.Rows[0][0].Equals(string.Empty) ? "No Identificado" : datosEmisor.Rows[0]["DES_EXPED"].ToString();

            // Clave de confirmación del CFDi, si existe
            if (!cargosYAbonosTable.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                complexType.Confirmacion = cargosYAbonosTable.Rows[0]["CONF_CFDI"].ToString();

            // V2..
            // Maneja el contexto de la Sustitución de una factura
            string strSustitucion = cargosYAbonosTable.Rows[0]["SUSTIT_FACT"].ToString();

            // SUSTIT_FACT is filled only for invoices, since the other headers alias it to ''; a
            // non-empty value relates the new CFDi to the replaced one.
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> cfdiDataRelated = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados comprobanteCfdi = new ComprobanteCfdiRelacionados();

            string strIngCre = string.Empty;

            // Each type relates different earlier CFDIs, and each related entry carries the
            // internal folio, the stamp UUID and an amount.
            switch (strTipoDocto)
            {
                case "1":
                    // Factura cliente
                    // Toma el folio fiscal de la factura SUSTITUIDA (sustitución y anticipo patch V2.0)
                    if (strSustitucion.Length > 0)
                    {
                        // Sustitución de una factura

                        string strSustitucion2 = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparValorSql(strSustitucion) + "'";
                        // The replaced invoice must exist in tblFacturasEnc and have a stamped row
                        // in tblFacturaElectronica; its total and UUID go into one related entry
                        // marked " (SUSTIT.)".
                        DataTable clienteTable = Repository.FillRecordSet(strSustitucion2);
                        decimal totDoc = Convert.ToDecimal(clienteTable.Rows[0]["TOT_DOC"].ToString());

                        string strSustituto3 = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparValorSql(strSustitucion) + "'";
                        DataTable timbreTable = Repository.FillRecordSet(strSustituto3);
                        string strFolioFisc = timbreTable.Rows[0]["TIMBRE_UUID"].ToString();

                        cfdiDataRelated.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                        {
                            FolioInternoPS = strSustitucion + " (SUSTIT.)",
                            UUID = strFolioFisc,
                            Importe = totDoc
                        });

                        if (cfdiDataRelated.Count > 0)
                        {
                            comprobanteCfdi.CfdiRelacionado = cfdiDataRelated.ToArray();
                            comprobanteCfdi.TipoRelacion = "04"; // relación de factura Sustitución
                            complexType.CfdiRelacionados = comprobanteCfdi;

                            // Patch para forzar al sistema a marcar la nota de venta usada como anticipo
                            boolGenerarCFDIAnticipo = true;
                            // These class-level fields keep the advance flag and the folio after
                            // this method returns; they are set only on this path and the advance
                            // path below, and this method does not read them.
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                    }
                    else
                    {
                        // Without substitution, advance CFDIs tied to the invoice are related:
                        // RevisarSiEsFolioAnticipo decides the mode passed to
                        // ObtenerFoliosRelacionadosAnticipos, and each returned row gives folio,
                        // UUID and IMP_DOC.
                        bool esDevolucionAnticipo = RevisarSiEsFolioAnticipo(strFacturaFolio);
                        foreach (DataRow rowAnticipos in ObtenerFoliosRelacionadosAnticipos(strFacturaFolio,esDevolucionAnticipo).Rows)
                        {
                            cfdiDataRelated.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                            {
                                FolioInternoPS = rowAnticipos["FOLIO_INTERNO"].ToString(),
                                UUID = rowAnticipos["TIMBRE_UUID"].ToString(),
                                Importe = Convert.ToDecimal(rowAnticipos["IMP_DOC"].ToString())
                            });
                        }

                        if (cfdiDataRelated.Count > 0)
                        {
                            comprobanteCfdi.CfdiRelacionado = cfdiDataRelated.ToArray();
                            // The relation and the two class-level fields are set only when at
                            // least one advance was found.
                            comprobanteCfdi.TipoRelacion = Constantes.RelacionAnticipos; // relación de factura con anticipos
                            complexType.CfdiRelacionados = comprobanteCfdi;

                            // Patch para forzar al sistema a marcar la nota de venta usada como anticipo
                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                    }
                    break;

                case "2":
                case "3":
                    // Relacionar para notas y pagos las facturas asociadas
                    strIngCre = "SELECT NF.FOLIO_FACT AS FOLIO_REL, IMP_DOC" +
                                "\r\n                                    FROM tblRenCargosAbonos AS CA  INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV" +
                                "\r\n                                    WHERE CA.FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "'";

                    // Types 2 and 3 relate every invoice reached from the document's lines through
                    // their sale notes, with the line's IMP_DOC as the amount.
                    DataTable cmInCre = Repository.FillRecordSet(strIngCre);

                    foreach (DataRow row in cmInCre.Rows)
                    {
                        // Each related invoice needs a stamped row; Rows[0] is read without a
                        // count check.
                        strIngCre = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparValorSql(row["FOLIO_REL"].ToString()) + "';";
                        DataTable timbreUUIDINgCre = Repository.FillRecordSet(strIngCre);
                        string folioFiscalFactRel = timbreUUIDINgCre.Rows[0]["TIMBRE_UUID"].ToString();

                        ComprobanteCfdiRelacionadosCfdiRelacionado cfdiRelacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        cfdiRelacionado.FolioInternoPS = row["FOLIO_REL"].ToString();
                        cfdiRelacionado.UUID = folioFiscalFactRel;
                        cfdiRelacionado.Importe = Convert.ToDecimal(row["IMP_DOC"].ToString());
                        cfdiDataRelated.Add(cfdiRelacionado);
                    }

                    comprobanteCfdi.CfdiRelacionado = cfdiDataRelated.ToArray();
                    // Type 2 uses relation "01" and type 3 "02"; the node is attached even when no
                    // invoice was found, with an empty array.
                    if (strTipoDocto.Equals("2")) comprobanteCfdi.TipoRelacion = "01"; else comprobanteCfdi.TipoRelacion = "02";
                    complexType.CfdiRelacionados = comprobanteCfdi;
                    break;

                case "4":
                    // Factura ligada a una devolucion
                    ComprobanteCfdiRelacionados comprobanteCfdiRelados = new ComprobanteCfdiRelacionados();

                    // A return relates to the single invoice named in its FOLIO_FACT, with
                    // relation "03" and TOT_DEV as the amount.
                    strIngCre = "SELECT FOLIO_FACT AS FOLIO_REL, TOT_DEV FROM tblEncDevolucion WHERE tblEncDevolucion.FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "';";
                    DataTable cmInCre2 = Repository.FillRecordSet(strIngCre);

                    // Zero or several header rows for the return stop the build with an exception.
                    if (cmInCre2.Rows.Count != 1)
                    {
                        throw new Exception("Error: No se encontró el folio relacionado para la Devolución.");
                    }

                    string folioFactRel = cmInCre2.Rows[0]["FOLIO_REL"].ToString();

                    List<ComprobanteCfdiRelacionadosCfdiRelacionado> cfdiDevolutions = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();

                    ComprobanteCfdiRelacionadosCfdiRelacionado fe_relacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();

                    string strIngCre4 = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparValorSql(folioFactRel) + "'";
                    DataTable cmInCre4 = Repository.FillRecordSet(strIngCre4);

                    fe_relacionado.FolioInternoPS = folioFactRel;
                    fe_relacionado.UUID = cmInCre4.Rows[0]["TIMBRE_UUID"].ToString();
                    fe_relacionado.Importe = Convert.ToDecimal(cmInCre2.Rows[0]["TOT_DEV"].ToString());
                    cfdiDevolutions.Add(fe_relacionado);

                    comprobanteCfdiRelados.TipoRelacion = "03";
                    comprobanteCfdiRelados.CfdiRelacionado = cfdiDevolutions.ToArray();
                    complexType.CfdiRelacionados = comprobanteCfdiRelados;
                    break;

                default:
                    break;
            }

            if (strTipoDocto == "4")
            {
                // DEVOLUCIÓN DE VALOR
                strIngCre = "SELECT TIPO_MONEDA AS ABREVIA FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + EscaparValorSql(strFacturaFolio) + "';";
                // Returns take the currency abbreviation stored with the original e-invoice, and
                // "MN" is swapped for the abbreviation of currency code 1; other types use code
                // 1's abbreviation directly.
                DataTable dtMoneda = Repository.FillRecordSet(strIngCre);

                complexType.TipoMonedaAbrev = dtMoneda.Rows[0]["ABREVIA"].ToString().Trim();

                if (complexType.TipoMonedaAbrev.Equals("MN"))
                {
                    strIngCre = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1;";
                    DataTable cmInMon = Repository.FillRecordSet(strIngCre);
                    complexType.TipoMonedaAbrev = cmInMon.Rows[0]["ABREVIA"].ToString().Trim();
                }

            }
            else
            {
                // DOCTOS FACTURADOS POR UN NODO INTERMEDIO(FACTURAS CLIENTES, GRUPO Y DE ANTCICIPOS)
                complexType.TipoMonedaAbrev = monedasTable.Rows[0]["ABREVIA"].ToString();
            }

            // From a total of 2 up, the currency name is uppercased and "PESO MEXICANO" becomes
            // plural; a total of 1.99 leaves the stored text as is, including its case.
            if (complexType.TotalFacturar >= 2)
            {
                complexType.Moneda = complexType.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
            }

            // The header note is copied for every type.
            complexType.NotaFactura = cargosYAbonosTable.Rows[0]["NOTA"].ToString();
            List<string> listFolios = new List<string>();

            // Sale notes are listed only on request. For invoices each note becomes its folio
            // followed by total, subtotal with integrated tax, and VAT in parentheses, each
            // prefixed with $; other types list the distinct referenced folios of charge/credit
            // documents whose FOL_GRL is this folio.
            if (imprimirNotasVenta)
            {
                switch (strTipoDocto)
                {
                    case "1":
                        // La Nota de Venta con IMP_DOC y CAR_EFE de más no la imprimimos porque generaria saldo con signo negativo en el CFDi (y SAT no acepta)
                        if (notaVtaPorGral)
                        {
                            // General-sale invoices skip the listing, so their NotaDeVentas stays
                            // empty.
                            break;
                        }

                        strIngCre = "SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" + EscaparValorSql(strFacturaFolio) + "';";
                        DataTable cmInForZ = Repository.FillRecordSet(strIngCre);

                        foreach (DataRow row in cmInForZ.Rows)
                            listFolios.Add(row["FOLIO_NV"].ToString() + "($" + row["TOT_DOC"] + " $" + row["SUB_DOC"] + " $" + row["IVA_DOC"] + ")");
                        break;

                    default:
                        strIngCre = "SELECT DISTINCT tblRenCargosAbonos.FOL_REF AS FOLIO_NV\r\n                                " +
                                "FROM tblEncCargosAbonos JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC = tblRenCargosAbonos.FOL_DOC \r\n" +
                                "WHERE tblEncCargosAbonos.FOL_GRL = '" + EscaparValorSql(strFacturaFolio) + "'";
                        DataTable cmInForZ2 = Repository.FillRecordSet(strIngCre);

                        foreach (DataRow row in cmInForZ2.Rows)
                            listFolios.Add(row["FOLIO_NV"].ToString());
                        break;
                }
            }

            // NotaDeVentas is assigned even when the list is empty.
            complexType.NotaDeVentas = listFolios;

            Cursor.Current = Cursors.Default;

            // Types T and P drop credit terms, taxes, payment form and method text, and type N
            // drops terms and taxes; MetodoPago, already parsed above, stays set.
            switch (complexType.TipoDeComprobante)
            {
                // Validación para los tipo de Factura (TraslaCFDi) y (pagCFDi) porque no se requieren elementos de datos generales de CFDi (INI de SAT)
                case "T":
                case "P":
                    // Se anulan impuestos y formas de pago
                    complexType.CondicionesDePago = null;
                    complexType.Impuestos = null;
                    complexType.FormaPago = null;
                    complexType.MetodoDePago = null;
                    break;

                case "N":
                    // Validación para los tipo de Factura (Nomina) porque no se requiere asi en el INI
                    complexType.CondicionesDePago = null;
                    complexType.Impuestos = null;
                    break;      
            
            }
            return complexType;
        }
    }
}
