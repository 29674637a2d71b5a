/*
 * Builds a CFDI request for an egreso document tied to one stamped global invoice and a chosen set
 * of its sale notes. It first checks the global folio and sets up the folio, document type and
 * series. It then reads payment method, terms and form from the invoice header and its cash
 * movements, and links the stamped invoice as the single related CFDI. After loading emitter and
 * receiver data, it turns grouped invoice lines into concepts with per-line taxes, while adding
 * each line's tax amount into a dictionary keyed by tax code. That dictionary is then split into
 * federal transfer taxes, merged by rate and tax, and a local-tax complement, and the totals are
 * computed from them. It returns null when the folio check fails or no stamped invoice is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using ThoughtWorks.QRCode.Codec;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        #region Reactivar Ticket en Global

        /// <summary>
        /// Takes a semicolon-separated list of sale-note folios and the global invoice folio.
        /// strTipoDocto "1" enables an extra payment-form fallback, bDescuentoDesglosado reports
        /// line discounts, and desglozarIEPS changes how the unit value is derived. It returns the
        /// filled request, or null on either early exit.
        /// </summary>
        private CFDiRequestV3 ReactivarTicketEnGlobal_PACIFIC(string strFolioNV, string strFolioGlobal, string strTipoDocto, string strEmails, bool bDescuentoDesglosado, bool desglozarIEPS)
        {
            // The wait cursor is set here and put back to default before each of the three
            // returns, so any new early return needs the same reset.
            Cursor.Current = Cursors.WaitCursor;

            DataTable ua, e, p, ub;
            CFDiRequestV3 oRequest = new CFDiRequestV3();
            ParametrosGenerales oParametros = Repository.GetEmpresaParametrosGenerales();
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            // Maps each tax code to the sum of that code's per-line tax amounts, each rounded to 2
            // decimals; the global tax section reads it after every line has been processed.
            IDictionary<int, decimal> dictOBImpuesto = new Dictionary<int, decimal>();
            string strQuery = string.Empty;

            // When the global-folio check fails, nothing else is queried and the caller gets null.
            bool bEsNV = RevisarSiEsFolioGlobal(strFolioGlobal);
            if (!bEsNV)
            {
                Cursor.Current = Cursors.Default;
                return null;
            }

            // Doubling single quotes lets the folio sit inside the SQL string literals below; a
            // null folio becomes an empty string.
            string strFolioGlobalSql = (strFolioGlobal ?? string.Empty).Replace("'", "''");

            DefinirNumeroDelFolio(oRequest, "8", strFolioNV, oParametros.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(oRequest);
            AsignarTipoPrecomprobante(oRequest, "E"/*Egreso*/, TipoComprobante.I);
            DefinirSerie(oRequest, "", "unica");

            // Forma y Metodo de Pago
            strQuery = "SELECT SAT_MPAGO, IMPORTE_CRED, FEC_VENC, FEC_FAC FROM tblfacturasEnc WHERE folio_fac = '" + strFolioGlobalSql + "';";
            // Rows[0] is read without a count check, so the header row for the folio must exist;
            // any SAT_MPAGO value other than a trimmed "PUE", including empty, selects PPD.
            DataTable dt = Repository.FillRecordSet(strQuery);
            if (dt.Rows[0]["SAT_MPAGO"].ToString().Trim() == "PUE")
                AsignarMetodoDePago(oRequest, c_MetodoPago.PUE, "PUE");
            else
                AsignarMetodoDePago(oRequest, c_MetodoPago.PPD, "PPD");
            // A zero credit amount gives "A 0 DIAS". Otherwise the term is the whole-day gap
            // between the due date and the invoice date, with times of day dropped; a due date 30
            // days after the invoice date yields "A 30 DIAS".
            if (Convert.ToDecimal(dt.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                oRequest.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime dtFechaInicial = Convert.ToDateTime(dt.Rows[0]["FEC_VENC"].ToString()).Date;
                DateTime dtFechaFinal = Convert.ToDateTime(dt.Rows[0]["FEC_FAC"].ToString()).Date;
                oRequest.CondicionesDePago = "A " + ((dtFechaInicial - dtFechaFinal)).Days.ToString() + " DIAS";
            }
            

            // Sums the cash movements of the invoice's notes per SAT payment key, largest sum
            // first, so the first row is the form that carried the most money.
            strQuery = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                        "FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC) " +
                                    "JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                        "WHERE FOLIO_FACT = '" + strFolioGlobalSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
            DataTable dtFormasPagosGeneral = Repository.FillRecordSet(strQuery);
            // With no payment rows, the query is swapped for a one-row constant; otherwise the
            // same grouped query runs again below.
            if (dtFormasPagosGeneral.Rows.Count == 0)
                strQuery = "SELECT 99 AS CLAVE_SAT";
            DataTable dtFormasPago = Repository.FillRecordSet(strQuery);
            oRequest.FormaPago = string.Empty;
            // This fallback applies only when the second query also returned no rows and the
            // document type is "1".
            if (strTipoDocto.Equals("1") && dtFormasPago.Rows.Count.Equals(0))
            {
                strQuery = "SELECT '01' AS CLAVE_SAT";
                dtFormasPago = Repository.FillRecordSet(strQuery);
            }
            // Only the first row is used, which is the largest summed form or the constant
            // fallback.
            string strFormaPago = dtFormasPago.Rows[0]["CLAVE_SAT"].ToString();

            AsignarFormaDePago(oRequest, strFormaPago, FormaPago.I);
            oRequest.Moneda = "PESOS MEXICANOS";
            oRequest.TipoMonedaAbrev = "MXN";

            // Collects the per-concept discounts; its total is subtracted from the subtotal when
            // the final amount is computed.
            Descuento oDescuento = new Descuento();
            oDescuento.TotalDescuento = 0;
            oDescuento.MotivoDescuento = "DESCUENTO";

            #region Pago Creditos
            // Joins the electronic-invoice record to the header to get the stamp UUID and document
            // total; a folio with no stamped record ends the build with null.
            DataTable dtFacturas = repository.FillRecordSet("SELECT TIMBRE_UUID, TOT_DOC,FOLIO_INTERNO FROM tblFacturaElectronica INNER JOIN tblFacturasEnc " +
                            "ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + strFolioGlobalSql + "';");
            if (dtFacturas.Rows.Count.Equals(0))
            {
                Cursor.Current = Cursors.Default;
                return null;
            }

            List<ComprobanteCfdiRelacionadosCfdiRelacionado> ListaCfdiRelacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados oCfdiRelacionados = new ComprobanteCfdiRelacionados();
            ComprobanteCfdiRelacionadosCfdiRelacionado oCfdiRelacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();
            // Only the first matching row is used, so exactly one related CFDI is attached.
            oCfdiRelacionado.FolioInternoPS = dtFacturas.Rows[0]["FOLIO_INTERNO"].ToString();
            oCfdiRelacionado.UUID = dtFacturas.Rows[0]["TIMBRE_UUID"].ToString();
            string strImporteDoc = dtFacturas.Rows[0]["TOT_DOC"].ToString();
            oCfdiRelacionado.Importe = Convert.ToDecimal(strImporteDoc);
            ListaCfdiRelacionados.Add(oCfdiRelacionado);

            oCfdiRelacionados.CfdiRelacionado = ListaCfdiRelacionados.ToArray();
            oCfdiRelacionados.TipoRelacion = "01";
            oRequest.CfdiRelacionados = oCfdiRelacionados;
            #endregion

            // Datos del emisor
            oRequest.Emisor = CacheFacturacion.ObtenerEmisor(this.Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");
            #region Datos del cliente
            // The inner joins need the client to have matching city, state and country rows, and
            // the rows below read e.Rows[0] with no count check.
            strQuery = @"SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes
                            INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                            INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST
                            INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS
                            WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioGlobalSql + "' )";

            e = Repository.FillRecordSet(strQuery);
            ReceptorV3 oReceptor = new ReceptorV3();
            // Spaces, hyphens and underscores are removed from the tax id, so "AB-C 12_3" becomes
            // "ABC123".
            oReceptor.RFC = e.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            oReceptor.RazonSocial = e.Rows[0]["NOM_CLI"].ToString();
            oReceptor.Email = strEmails;

            // Residence country and foreign tax id are set only when the country short name is not
            // "MEX".
            if (!e.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                oReceptor.PaisResidencia = e.Rows[0]["NOM_PAIS"].ToString();
                oReceptor.ClaveTributariaExterior = e.Rows[0]["RIF_CFDI"].ToString();
            }

            oReceptor.UsoCFDi = "P01";

            DomicilioFiscal oDomicilioFiscal = new DomicilioFiscal();
            oDomicilioFiscal.Calle = e.Rows[0]["CALL_NUM"].ToString();
            // Empty postal code and interior number become null, and an empty municipality falls
            // back to the city name.
            oDomicilioFiscal.CodigoPostal = string.IsNullOrEmpty(e.Rows[0]["COP_CLI"].ToString()) ? null : e.Rows[0]["COP_CLI"].ToString();
            oDomicilioFiscal.Colonia = e.Rows[0]["COL_CLI"].ToString();
            oDomicilioFiscal.Ciudad = e.Rows[0]["DES_CID"].ToString();
            oDomicilioFiscal.Localidad = string.IsNullOrEmpty(e.Rows[0]["MUN_CID"].ToString()) ? e.Rows[0]["DES_CID"].ToString() : e.Rows[0]["MUN_CID"].ToString();
            oDomicilioFiscal.EntidadFederativa = e.Rows[0]["DES_EST"].ToString();
            oDomicilioFiscal.Pais = e.Rows[0]["DES_PAIS"].ToString();
            oDomicilioFiscal.NumeroExterior = e.Rows[0]["NUM_EXT"].ToString();
            oDomicilioFiscal.NumeroInterior = string.IsNullOrEmpty(e.Rows[0]["NUM_INT"].ToString()) ? null : e.Rows[0]["NUM_INT"].ToString();
            oReceptor.Domicilio = oDomicilioFiscal;
            oRequest.Receptor = oReceptor;
            #endregion

            #region Variables sumatoria Total
            // subTotal adds each concept's amount plus any second-tax amount that is treated as
            // integrated.
            decimal subTotal = 0;
            decimal subTotalNR = 0;
            decimal totalImporteFinal = 0;
            decimal dctoIndividual = 0;
            string strUnidad = "";
            #endregion

            #region Productos Cliente
            // Obtiene los datos del Producto a Facturar
            string[] pFolioNV = strFolioNV.Split(';');
            strFolioNV = string.Empty;
            foreach (string fNV in pFolioNV) strFolioNV = strFolioNV + "'" + fNV.Replace("'", "''") + "',";
            // Builds the inner part of an IN list. For "A;B", the loop gives "'A','B',", dropping
            // the last two characters gives "'A','B", and dropping the first gives "A','B". The
            // query wraps this as ('A','B').
            strFolioNV = strFolioNV.Substring(0, strFolioNV.Length - 2);
            strFolioNV = strFolioNV.Substring(1);
            // Lines of the global invoice for the chosen notes are grouped by their two tax rates,
            // so each resulting row, and so each concept, carries one rate pair with summed
            // quantities and amounts.
            p = Repository.FillRecordSet("SELECT FOLIO_FAC, COD1_ART, SUM(CAN_ART) AS CAN_ART, SUM(PCIO_VEN) AS PCIO_VEN, SUM(PCIO_VEN * CAN_ART) AS IMP_VEN, 'ACT' AS COD_UND, 0.0000 AS POR_DES, IMP1_ART, IMP2_ART, 1 AS EQV_UND, 0.0000 AS DECTO_ADI, 1 AS COD_MON, SUM(IMP1_REG) AS IMP1_REG, SUM(IMP2_REG) AS IMP2_REG, COD1_IMP, COD2_IMP, SUM(IMPTO_IMP) AS IMPTO_IMP, 1 AS TIP_CAM, 0 AS NUM_MOV, SUM(IMP_SINDESC) AS IMP_SINDESC, SUM(DCTO_GRAL) AS DCTO_GRAL, SUM(PCIO_UNI) AS PCIO_UNI, '' NUM_LOT, FEC_CAD, 'ACT' AS UND_CFDI, FOLIO_NV, CVEART_CFDI, SUM(IMPINT_REN) AS IMPINT_REN FROM tblFacturasRen WHERE FOLIO_FAC = '" + strFolioGlobalSql + "' AND FOLIO_NV IN ('" + strFolioNV + "') GROUP BY IMP1_ART, IMP2_ART;");

            List<ConceptoV33> ltConceptos = new List<ConceptoV33>();
            foreach (DataRow dtRow in p.Rows)
            {
                // Passing true makes the call wait for a full garbage collection before reading
                // the heap size; the size it returns is discarded.
                GC.GetTotalMemory(true);

                strUnidad = dtRow["UND_CFDI"].ToString();
                ConceptoV33 oConcepto = new ConceptoV33();
                decimal dcctoIndividualTemp = 0;
                // The discount-reporting branch runs only when the flag is set and the document
                // type is neither "T" nor "P"; the else branch handles every other case.
                if ((oRequest.TipoDeComprobante != "T" &&
                      oRequest.TipoDeComprobante != "P") && bDescuentoDesglosado)
                {
                    // With desglozarIEPS the discount is reversed out of the price: PCIO_VEN 90
                    // with DCTO_GRAL 10 gives 90 / 90 * 100 = 100. Without it, the amount before
                    // discount is divided by quantity: 200 over 4 units gives 50.
                    dcctoIndividualTemp = (
                          desglozarIEPS ?
                          Convert.ToDecimal(dtRow["PCIO_VEN"]) / (100 - Convert.ToDecimal(dtRow["DCTO_GRAL"])) * 100 :
                          Convert.ToDecimal(dtRow["IMP_SINDESC"]) / Convert.ToDecimal(dtRow["CAN_ART"].ToString())
                      );

                    decimal importeIEPS = 0;
                    Int32 iImp1Art = Convert.ToInt32(dtRow["COD1_IMP"].ToString());
                    Int32 iImp2Art = Convert.ToInt32(dtRow["COD2_IMP"].ToString());

                    DataTable dtImpuestoIntegracion;
                    DataTable dtImpuestoIntegracionArt;

                    dtImpuestoIntegracion = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + iImp1Art);
                    dtImpuestoIntegracionArt = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + iImp2Art);

                    // The IMPINT_REN amount is taken out of the discount base only when both tax
                    // codes have INTEGRA_IMP "0"; each lookup must return a row.
                    if (dtImpuestoIntegracion.Rows[0][0].ToString() == "0" && dtImpuestoIntegracionArt.Rows[0][0].ToString() == "0")
                    {
                        importeIEPS = Convert.ToDecimal(dtRow["IMPINT_REN"]);
                    }

                    // The discount is a percentage of the amount before discount less that amount:
                    // (200 - 20) * 10 / 100 = 18.00.
                    dctoIndividual = Math.Round((Convert.ToDecimal(dtRow["IMP_SINDESC"]) - importeIEPS) * Convert.ToDecimal(dtRow["DCTO_GRAL"]) / 100, 2);
                    // In this branch the concept amount is the amount before discount, and the
                    // discount is reported separately.
                    oConcepto.Importe = Convert.ToDecimal(dtRow["IMP_SINDESC"]);
                }
                else
                {
                    // Here the unit value is the summed sale price of the grouped lines, and the
                    // amount comes from the summed price times quantity.
                    dcctoIndividualTemp = Convert.ToDecimal(dtRow["PCIO_VEN"]);
                    decimal importeIEPS = 0;
                    Int32 iImp1Art = Convert.ToInt32(dtRow["COD1_IMP"].ToString());
                    Int32 iImp2Art = Convert.ToInt32(dtRow["COD2_IMP"].ToString());
                    DataTable dtImpuestoIntegracion;
                    DataTable dtImpuestoIntegracionArt;

                    dtImpuestoIntegracion = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + iImp1Art);
                    dtImpuestoIntegracionArt = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + iImp2Art);

                    if (dtImpuestoIntegracion.Rows[0][0].ToString() == "0" && dtImpuestoIntegracionArt.Rows[0][0].ToString() == "0")
                    {
                        importeIEPS = Convert.ToDecimal(dtRow["IMPINT_REN"]);
                    }

                    dctoIndividual = Math.Round((Convert.ToDecimal(dtRow["IMP_SINDESC"]) - importeIEPS) * Convert.ToDecimal(dtRow["DCTO_GRAL"]) / 100, 2);
                    // The amount is the sum of each line's price times quantity, rounded to 2.
                    oConcepto.Importe = Math.Round(Convert.ToDecimal(dtRow["IMP_VEN"]), 2);
                }
                // Si no tiene precio normal, entonces todo va dentro de la regla de precios con descuento.
                if (dcctoIndividualTemp == 0) dcctoIndividualTemp = 0.000001m;
                // The unit value is never zero, since a zero value was replaced just above by
                // 0.000001.
                oConcepto.ValorUnitario = dcctoIndividualTemp;
                totalImporteFinal += Math.Round(oConcepto.Importe, 2);
                // Misma situación que en PRECIO NORMAL.
                if (oConcepto.Importe == 0)
                {
                    // A zero amount is rebuilt as unit value times quantity, for example 0.000001
                    // * 3 = 0.000003.
                    totalImporteFinal += dcctoIndividualTemp * Convert.ToDecimal(dtRow["CAN_ART"]);
                    oConcepto.Importe = dcctoIndividualTemp * Convert.ToDecimal(dtRow["CAN_ART"]);
                }
                oConcepto.Descripcion = "Descuento" + " (" + "DRAMETRA" + ")";
                oConcepto.ClaveProdServ = "84111506"; // Servicios de facturación
                oConcepto.ClaveDeUnidad = "ACT"; // Actividad
                oConcepto.Unidad = "ACT";
                oConcepto.Cantidad = Convert.ToDecimal(dtRow["CAN_ART"]);
                oConcepto.Clave = dtRow["COD1_ART"].ToString();
                // The discounted unit value is grossed up by the first tax rate: (50 - 5) + (50 -
                // 5) * 16 / 100 = 52.2. The discount here is the whole line's discount, not a
                // per-unit one.
                oConcepto.ValorUnitarioConImpuesto = oConcepto.ValorUnitario - dctoIndividual +
                                                     (oConcepto.ValorUnitario - dctoIndividual) * Convert.ToDecimal(dtRow["IMP1_ART"]) / 100;

                subTotalNR += Convert.ToDecimal(oConcepto.ValorUnitarioConImpuesto);
                // Descuentos Desglosados
                decimal dc = dctoIndividual;
                // The discount is recorded on the concept and the global total only when the flag
                // is set and the discount is positive.
                if (bDescuentoDesglosado && dc > 0)
                {
                    oConcepto.Descuento += dc;
                    oDescuento.TotalDescuento += oConcepto.Descuento;
                }
                #region Totales
                subTotal += oConcepto.Importe;
                #endregion

                List<ImpuestoConcepto> ltImpuestosConcepto = new List<ImpuestoConcepto>();

                #region Impuesto 1
                // The first tax is always added to the dictionary, even when it is local or
                // integrated; filtering for the output happens later.
                int iCodTipo = Convert.ToInt32(dtRow["COD1_IMP"].ToString());
                DataTable dtTipoImp = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + dtRow["COD1_IMP"].ToString());
                if (!dictOBImpuesto.ContainsKey(iCodTipo))
                    dictOBImpuesto.Add(iCodTipo, Math.Round(Convert.ToDecimal(dtRow["IMP1_REG"]), 2));
                else
                    dictOBImpuesto[iCodTipo] = dictOBImpuesto[iCodTipo] + Math.Round(Convert.ToDecimal(dtRow["IMP1_REG"]), 2);

                // Local taxes (TIPO_IMP "3") get no concept-level entry and reach the document
                // only through the local-tax complement.
                if (dtTipoImp.Rows[0]["TIPO_IMP"].ToString() != "3")
                {
                    ImpuestoConcepto oImpuestoConcepto = new ImpuestoConcepto();
                    // With discounts reported, the base is amount before discount less discount
                    // less IMPINT_REN, for example 200 - 18 - 20 = 162. Otherwise it is the
                    // concept amount less IMPINT_REN.
                    if (bDescuentoDesglosado)
                        oImpuestoConcepto.Base = Convert.ToDecimal(dtRow["IMP_SINDESC"]) - oConcepto.Descuento - Convert.ToDecimal(dtRow["IMPINT_REN"]);
                    else
                        oImpuestoConcepto.Base = oConcepto.Importe - Convert.ToDecimal(dtRow["IMPINT_REN"]);

                    // A concept whose amount rounds to zero uses its unit value as the base, and
                    // the base is then kept to 6 decimals.
                    if (Math.Round(oConcepto.Importe, 2) == 0) oImpuestoConcepto.Base = oConcepto.ValorUnitario;
                    oImpuestoConcepto.Base = Math.Round(oImpuestoConcepto.Base, 6);
                    oImpuestoConcepto.ClaveImpuesto = dtTipoImp.Rows[0]["CLAVE_CFDI"].ToString();
                    oImpuestoConcepto.Tipo = TipoImpuestos.Traslado;
                    // Only the codes "0", "1" and "9" set the factor type; any other value leaves
                    // TipoFactor as it was.
                    switch (dtTipoImp.Rows[0]["EN_IMPORTE"].ToString())
                    {
                        case "0":
                            oImpuestoConcepto.TipoFactor = "Tasa";
                            break;
                        case "1":
                            oImpuestoConcepto.TipoFactor = "Cuota";
                            break;
                        case "9":
                            oImpuestoConcepto.TipoFactor = string.Empty;
                            break;
                    }
                    // The percentage is turned into a factor, so 16 becomes 0.16.
                    oImpuestoConcepto.Tasa = Convert.ToDecimal(dtRow["IMP1_ART"]) / 100;
                    oImpuestoConcepto.Importe = Math.Round(Convert.ToDecimal(dtRow["IMP1_REG"]), 2);

                    // A tax that the repository reports as integrated (value above zero) stays in
                    // the dictionary but is not attached to the concept.
                    if (repository.EsImpuestoIntegrado(iCodTipo) <= 0)
                        ltImpuestosConcepto.Add(oImpuestoConcepto);
                }
                #endregion

                #region Impuesto 2
                // Unlike the first tax, the second is recorded only when its rate is positive, so
                // a zero second rate adds nothing to the dictionary or the concept.
                bool blEsImpuesto2 = false;
                Int32 iCodTipo2 = Convert.ToInt32(dtRow["COD2_IMP"].ToString());
                if (!dictOBImpuesto.ContainsKey(iCodTipo2))
                {
                    if (Convert.ToDecimal(dtRow["IMP2_ART"]) > 0)
                    {
                        blEsImpuesto2 = true;
                        dictOBImpuesto.Add(iCodTipo2, Math.Round(Convert.ToDecimal(dtRow["IMP2_REG"]), 2));
                    }
                }
                else
                {
                    if (Convert.ToDecimal(dtRow["IMP2_ART"]) > 0)
                    {
                        blEsImpuesto2 = true;
                        dictOBImpuesto[iCodTipo2] = dictOBImpuesto[iCodTipo2] + Math.Round(Convert.ToDecimal(dtRow["IMP2_REG"]), 2);
                    }
                }
                if (blEsImpuesto2)
                {
                    // The cleared table is replaced by a fresh lookup for the second tax code.
                    dtTipoImp.Clear();
                    dtTipoImp = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + dtRow["COD2_IMP"].ToString());

                    if (dtTipoImp.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        ImpuestoConcepto oImpuestoConcepto2 = new ImpuestoConcepto();
                        // The second tax's base is the amount before discount less the concept
                        // discount, with no IMPINT_REN deduction, whatever the discount flag.
                        oImpuestoConcepto2.Base = Convert.ToDecimal(dtRow["IMP_SINDESC"]) - oConcepto.Descuento;
                        if (Math.Round(oConcepto.Importe, 2) == 0) oImpuestoConcepto2.Base = oConcepto.ValorUnitario;
                        oImpuestoConcepto2.Base = Math.Round(oImpuestoConcepto2.Base, 6);
                        oImpuestoConcepto2.ClaveImpuesto = dtTipoImp.Rows[0]["CLAVE_CFDI"].ToString();
                        oImpuestoConcepto2.Tipo = TipoImpuestos.Traslado;

                        switch (dtTipoImp.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0":
                                oImpuestoConcepto2.TipoFactor = "Tasa";
                                break;
                            case "1":
                                oImpuestoConcepto2.TipoFactor = "Cuota";
                                break;
                            case "9":
                                oImpuestoConcepto2.TipoFactor = string.Empty;
                                break;
                        }
                        oImpuestoConcepto2.Tasa = Convert.ToDecimal(dtRow["IMP2_ART"]) / 100;
                        oImpuestoConcepto2.Importe = Math.Round(Convert.ToDecimal(dtRow["IMP2_REG"]), 2);
                        if (repository.EsImpuestoIntegrado(iCodTipo2) <= 0)
                        {
                            ltImpuestosConcepto.Add(oImpuestoConcepto2);
                        }
                        else
                        {
                            // An integrated second tax is not listed on the concept; its amount is
                            // added to the subtotal instead.
                            subTotal += oImpuestoConcepto2.Importe;
                        }
                    }
                }
                #endregion

                // Concepts with no attached taxes keep Impuestos unset rather than an empty list.
                if (ltImpuestosConcepto.Count() > 0) { oConcepto.Impuestos = ltImpuestosConcepto; }
                ltConceptos.Add(oConcepto);
            }
            oRequest.Conceptos = ltConceptos;
            oRequest.SubTotal = subTotal;
            #endregion

            #region Impuestos y Totales Globales
            // Se recorre el DICTIONARY con los impuestos y sus importes para agregarlos a la sección Impuestos del CFDi.
            ComprobanteImpuestos oImpuestos = new ComprobanteImpuestos();
            List<ComprobanteImpuestosTraslado> ltTrasladoImpuestos = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> ltRetencionImpuestos = new List<ComprobanteImpuestosRetencion>();
            List<ComprobanteImpuestosTraslado> ltTrasladoFinal = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> ltRetencionFinal = new List<ComprobanteImpuestosRetencion>();
            ImpuestosLocales oImpuestosLocales = null;
            List<ImpuestosLocalesTrasladosLocales> ltImpuestosLocalesTras = new List<ImpuestosLocalesTrasladosLocales>();
            List<ImpuestosLocalesRetencionesLocales> ltImpuestosLocalesRet = new List<ImpuestosLocalesRetencionesLocales>();

            // Each accumulated tax code is looked up once: local taxes go to the local-transfer
            // list, and other taxes become transfer entries unless their type is "EXENTO" or their
            // INTEGRA_IMP is 1 or -1.
            foreach (KeyValuePair<int, decimal> kvp in dictOBImpuesto)
            {
                DataTable dt2 = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM " +
                                                         "tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + kvp.Key.ToString());
                if (dt2.Rows[0]["TIPO_IMP"].ToString() == "3")
                {
                    if (oImpuestosLocales == null)
                        oImpuestosLocales = new ImpuestosLocales();
                    ImpuestosLocalesTrasladosLocales oImpuestosLocalesTrasladosLocales = new ImpuestosLocalesTrasladosLocales();
                    oImpuestosLocalesTrasladosLocales.Importe = kvp.Value;
                    oImpuestosLocalesTrasladosLocales.ImpLocTrasladado = dt2.Rows[0]["DES_IMP"].ToString();
                    oImpuestosLocalesTrasladosLocales.TasadeTraslado = Convert.ToDecimal(dt2.Rows[0]["POR_IMP"].ToString()) / 100;
                    ltImpuestosLocalesTras.Add(oImpuestosLocalesTrasladosLocales);
                }
                else
                {
                    if (dt2.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && Math.Abs(Convert.ToInt32(dt2.Rows[0]["INTEGRA_IMP"])) != 1)
                    {
                        ComprobanteImpuestosTraslado oImpuestosTraslado = new ComprobanteImpuestosTraslado();

                        // Enum.Parse throws when CLAVE_CFDI is not a member name of the enum.
                        oImpuestosTraslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dt2.Rows[0]["CLAVE_CFDI"].ToString());

                        switch (dt2.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0":
                                oImpuestosTraslado.TipoFactor = "Tasa";
                                break;
                            case "1":
                                oImpuestosTraslado.TipoFactor = "Cuota";
                                break;
                            case "9":
                                oImpuestosTraslado.TipoFactor = string.Empty;
                                break;
                        }

                        oImpuestosTraslado.Tasa = Convert.ToDecimal(dt2.Rows[0]["POR_IMP"]) / 100;
                        oImpuestosTraslado.Importe = kvp.Value;

                        ltTrasladoImpuestos.Add(oImpuestosTraslado);
                    }
                }
                oImpuestos.Traslados = ltTrasladoFinal.ToArray();
            }

            // Entries with the same rate and tax are merged: two codes both at 0.16 for the same
            // tax with 100 and 50 give one entry of 150, keeping the first entry's factor type. An
            // entry with no match is added only if its amount is not negative.
            foreach (ComprobanteImpuestosTraslado oTraslado in ltTrasladoImpuestos)
            {
                Boolean blActualiza = false;
                foreach (ComprobanteImpuestosTraslado oTrasladoP in ltTrasladoFinal)
                {
                    if (oTrasladoP.Tasa.Equals(oTraslado.Tasa) && oTrasladoP.Impuesto.Equals(oTraslado.Impuesto))
                    {
                        oTrasladoP.Importe += oTraslado.Importe;
                        blActualiza = true; break;
                    }
                }
                if (!blActualiza && oTraslado.Importe >= 0)
                {
                    ComprobanteImpuestosTraslado oTrasladoPair = new ComprobanteImpuestosTraslado();
                    oTrasladoPair.Importe = oTraslado.Importe;
                    oTrasladoPair.TipoFactor = oTraslado.TipoFactor;
                    oTrasladoPair.Tasa = oTraslado.Tasa;
                    oTrasladoPair.Impuesto = oTraslado.Impuesto;
                    ltTrasladoFinal.Add(oTrasladoPair);
                }
            }

            oImpuestos.Traslados = ltTrasladoFinal.ToArray();
            // The total is summed from the unmerged list with each entry rounded, so it includes
            // negative entries that were left out of the merged list.
            oImpuestos.TotalImpuestosTrasladados = ltTrasladoImpuestos.Sum(P => Math.Round(P.Importe, 2));
            oImpuestos.TotalImpuestosTrasladadosSpecified = true;
            // Nothing is added to the retention list in this method, so retained taxes total zero
            // and Retenciones becomes null below.
            oImpuestos.TotalImpuestosRetenidos = ltRetencionImpuestos.Sum(P => Math.Round(P.Importe, 2));
            oImpuestos.TotalImpuestosRetenidosSpecified = true;

            ltRetencionFinal = ltRetencionImpuestos;
            oImpuestos.Retenciones = ltRetencionFinal.ToArray();

            // Empty arrays are replaced by null, so an empty tax section has no child elements.
            if (oImpuestos.Traslados.Count().Equals(0)) oImpuestos.Traslados = null;
            if (oImpuestos.Retenciones.Count().Equals(0)) oImpuestos.Retenciones = null;

            oRequest.Impuestos = oImpuestos;
            // Total = subtotal - discounts + transferred - retained, rounded to 2: 1000 - 18 +
            // 157.12 - 0 = 1139.12.
            oRequest.TotalFacturar = Math.Round((oRequest.SubTotal - oDescuento.TotalDescuento + oRequest.Impuestos.TotalImpuestosTrasladados
                                                    - oRequest.Impuestos.TotalImpuestosRetenidos), 2);
            // The local taxes found go into their complement, and their net is added to the total.
            if (oImpuestosLocales != null)
            {
                // No local retentions are collected here, so the amount added to the total is the
                // sum of local transfers; for example, 30 in local transfers raises the total by
                // 30.
                oImpuestosLocales.TotaldeTraslados = ltImpuestosLocalesTras.Sum(P => P.Importe);
                oImpuestosLocales.TotaldeRetenciones = ltImpuestosLocalesRet.Sum(P => P.Importe);
                oImpuestosLocales.TrasladosLocales = ltImpuestosLocalesTras;
                oImpuestosLocales.RetencionesLocales = ltImpuestosLocalesRet;
                oRequest.Complemento = new Complemento();
                oRequest.Complemento.Complementos.Add(oImpuestosLocales);
                oRequest.TotalFacturar += Math.Round(oImpuestosLocales.TotaldeTraslados - oImpuestosLocales.TotaldeRetenciones, 2);
            }
            #endregion

            // The note list and note text are set empty rather than left null.
            oRequest.NotaDeVentas = new List<string>();
            oRequest.NotaFactura = string.Empty;

            Cursor.Current = Cursors.Default;
            return oRequest;
        }
        #endregion

    }
}
