/*
 * Builds a CFDiRequestV4 for tickets being reactivated against an already stamped global invoice,
 * reading every value through SQL queries on Repository and RepositorioAsistencia. The method runs
 * in a fixed order: it fills the header, then the payment method, terms and form, then the link to
 * the global invoice's UUID, then the receiver from the client catalog. Next it builds the
 * concepts from grouped invoice lines, and finally the tax summary and totals. While it builds the
 * concepts it adds each tax code's rounded amounts into impuestosTotales. A second pass turns
 * those totals into transferred-tax entries, merged by tax and rate, or into local-tax entries.
 * The wait cursor stays on from start until each return.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Windows.Forms;
using LorroRo.Models;
using System.Data.OleDb;
using System.Xml.Serialization;
using System.Data.SqlClient;
using LansaNix.Framework.CFDi.Business.Entity;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {

        #region Metodos Principales



        /// <summary>
        /// Builds the request that reactivates the tickets in strFolioNV (a semicolon-separated
        /// list) against the global invoice strFolioGlobal. It returns null when strFolioGlobal is
        /// not a global folio or has no stamped invoice record. It uses one concept per tax
        /// combination, with the summed quantity.
        /// </summary>
        private CFDiRequestV4 ReactivarTicketEnGlobal_PACIFIC(string strFolioNV, string strFolioGlobal, string strTipoDocto, string strEmails, bool bDescuentoDesglosado, bool desglozarIEPS)
        {
            // The wait cursor is set before any query runs; both early returns and the final
            // return put the default cursor back.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            DataTable DT_DatosEncabezado, DT_DatosCliente, DT_DatosConceptos, DT_Impuesto;
            CFDiRequestV4 request = new CFDiRequestV4();
            var PGenerales = Repository.GetEmpresaParametrosGenerales();
            Repository RepositorioAsistencia = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            // Keyed by tax code (COD1_IMP or COD2_IMP), with the sum of that code's rounded
            // per-concept tax amounts; the tax summary is built from these totals after the
            // concept loop.
            IDictionary<int, decimal> impuestosTotales = new Dictionary<int, decimal>();
            string sSql = string.Empty;
            // Single quotes are doubled so the folio can be placed inside the quoted SQL literals
            // below; null becomes an empty string.
            string strFolioGlobalSql = (strFolioGlobal ?? string.Empty).Replace("'", "''");

            // Nothing is built unless strFolioGlobal passes RevisarSiEsFolioGlobal; the caller
            // gets null and the cursor is reset.
            bool Res = RevisarSiEsFolioGlobal(strFolioGlobal);
            if (!Res)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;
            }

            DefinirNumeroDelFolio(request, "8", strFolioNV, PGenerales.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(request);
            AsignarTipoPrecomprobante(request, "E", LansaNix.Framework.CFDi.Business.Entity.Contract.TipoComprobante.Ingreso);
            DefinirSerie(request, "", "unica");

            //28-Feb-2020 Guardar los terminos de pago
            sSql = "SELECT SAT_MPAGO, IMPORTE_CRED, FEC_VENC, FEC_FAC FROM tblfacturasEnc WHERE folio_fac = '" + strFolioGlobalSql + "';";
            // The header query must return a row for the global folio, because the lines below
            // read Rows[0] with no row-count check.
            DataTable dt_mpago = Repository.FillRecordSet(sSql);

            //27-Feb-2020 Con la caja, las facturas pueden ser con pago parcial
            if (dt_mpago.Rows[0]["SAT_MPAGO"].ToString().Trim() == "PUE")
                AsignarMetodoDePago(request, LansaNix.Framework.CFDi.Business.Entity.Contract.c_MetodoPago.PUE, "PUE");
            else
                AsignarMetodoDePago(request, LansaNix.Framework.CFDi.Business.Entity.Contract.c_MetodoPago.PPD, "PPD");


            // A zero credit amount gives "A 0 DIAS"; otherwise the term is the day difference
            // between due date and invoice date, both cut to their date part.
            if (System.Convert.ToDecimal(dt_mpago.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                request.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime FEC_VENC, FEC_FAC;
                FEC_VENC = System.Convert.ToDateTime(dt_mpago.Rows[0]["FEC_VENC"].ToString()).Date;
                FEC_FAC = System.Convert.ToDateTime(dt_mpago.Rows[0]["FEC_FAC"].ToString()).Date;
                // For example, FEC_FAC 1 March and FEC_VENC 31 March give (31 - 1) = 30 days, so
                // the text is "A 30 DIAS".
                request.CondicionesDePago = "A " + (FEC_VENC - FEC_FAC).Days + " DIAS";
            }

            // Sums the cash-record amounts of the tickets tied to the global folio, grouped by SAT
            // payment key, with the largest sum first; the first row read below is therefore the
            // dominant payment form.
            sSql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                        FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)\r\n                                    JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                        WHERE FOLIO_FACT = '" + strFolioGlobalSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";


            DataTable dtFrmPago = Repository.FillRecordSet(sSql);

            // With no cash records, the query text is swapped for a constant row with key 99;
            // otherwise the same grouped query runs again at the next fill.
            if (dtFrmPago.Rows.Count == 0)
                sSql = "SELECT 99 AS CLAVE_SAT";


            DataTable dtFormaP = Repository.FillRecordSet(sSql);

            request.FormaPago = string.Empty;

            // For document type "1", an empty payment-form result falls back to the constant key
            // '01', so Rows[0] below has a row to read.
            if (strTipoDocto.Equals("1") && dtFormaP.Rows.Count.Equals(0))
            {
                sSql = "SELECT '01' AS CLAVE_SAT";
                dtFormaP = Repository.FillRecordSet(sSql);
            }

            // Only the first row's key is used, which is the key with the largest summed amount
            // when the grouped query returned rows.
            string strFrmPago = dtFormaP.Rows[0]["CLAVE_SAT"].ToString();

            AsignarFormaDePago(request, strFrmPago, LansaNix.Framework.CFDi.Business.Entity.Contract.FormaPago.EfectivoUnVeintiduoN);

            request.Moneda = "PESOS MEXICANOS";
            request.TipoMonedaAbrev = "MXN";

            Descuento descuentoGral = new Descuento();
            descuentoGral.TotalDescuento = 0; //En los conceptos va incluido, este descuento solamente es cuando el Impuesto es integrado               
            descuentoGral.MotivoDescuento = "DESCUENTO";

            // Reads the stamped UUID, document total and internal folio of the global invoice
            // through RepositorioAsistencia, joining the electronic invoice record with the
            // invoice header.
            DataTable DT_RelacionadoConGlobal = RepositorioAsistencia.FillRecordSet("SELECT TIMBRE_UUID, TOT_DOC,FOLIO_INTERNO FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + strFolioGlobalSql + "';");
            // Without a stamped record for the global folio, the method returns null and resets
            // the cursor before any concept is built.
            if (DT_RelacionadoConGlobal.Rows.Count.Equals(0))
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;
            }

            // Exactly one related document is added: the global invoice, with its UUID and its
            // total parsed as a decimal.
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> listaRelacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados relacionados = new ComprobanteCfdiRelacionados();
            ComprobanteCfdiRelacionadosCfdiRelacionado relacion = new ComprobanteCfdiRelacionadosCfdiRelacionado();

            relacion.FolioInternoPS = DT_RelacionadoConGlobal.Rows[0]["FOLIO_INTERNO"].ToString();
            relacion.UUID = DT_RelacionadoConGlobal.Rows[0]["TIMBRE_UUID"].ToString();
            string strTotDoc = DT_RelacionadoConGlobal.Rows[0]["TOT_DOC"].ToString();
            relacion.Importe = Convert.ToDecimal(strTotDoc);

            listaRelacionados.Add(relacion);

            relacionados.CfdiRelacionado = listaRelacionados.ToArray();

            relacionados.TipoRelacion = "01";
            request.CfdiRelacionados = relacionados;
            // The provider name handed to ObtenerEmisor depends on the connection type:
            // "System.Data.OleDb" for an OleDbConnection, and "System.Data.Odbc" for any other.
            request.Emisor = CacheFacturacion.ObtenerEmisor(this.Repository.ConnectionString, this.Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");

            // The client comes from a subquery on the global folio's header, so the receiver is
            // the global invoice's client; the inner joins need a city, state and country row for
            // that client.
            sSql = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes\r\n                            INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n                            INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n                            INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n                            WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioGlobalSql + "' )";

            DT_DatosCliente = Repository.FillRecordSet(sSql);
            ReceptorV4 receptor = new ReceptorV4();
            // Spaces, hyphens and underscores are stripped from the RFC, so "ABC-010101_XY 9"
            // becomes "ABC010101XY9".
            receptor.RFC = DT_DatosCliente.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            receptor.RazonSocial = DT_DatosCliente.Rows[0]["NOM_CLI"].ToString();
            receptor.Email = strEmails;
            // Residence country and foreign tax ID are set only when NOM_PAIS is not exactly
            // "MEX".
            if (!DT_DatosCliente.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                receptor.PaisResidencia = DT_DatosCliente.Rows[0]["NOM_PAIS"].ToString();
                receptor.ClaveTributariaExterior = DT_DatosCliente.Rows[0]["RIF_CFDI"].ToString();
            }

            receptor.UsoCFDi = "S01";
            DomicilioFiscal domicilioReceptor = new DomicilioFiscal();
            domicilioReceptor.Calle = DT_DatosCliente.Rows[0]["CALL_NUM"].ToString();
            // Empty postal code and interior number become null instead of empty strings; an empty
            // municipality falls back to the city name for Localidad.
            domicilioReceptor.CodigoPostal = String.IsNullOrEmpty(DT_DatosCliente.Rows[0]["COP_CLI"].ToString()) ? null : DT_DatosCliente.Rows[0]["COP_CLI"].ToString();
            domicilioReceptor.Colonia = DT_DatosCliente.Rows[0]["COL_CLI"].ToString();
            domicilioReceptor.Ciudad = DT_DatosCliente.Rows[0]["DES_CID"].ToString();
            domicilioReceptor.Localidad = String.IsNullOrEmpty(DT_DatosCliente.Rows[0]["MUN_CID"].ToString()) ? DT_DatosCliente.Rows[0]["DES_CID"].ToString() : DT_DatosCliente.Rows[0]["MUN_CID"].ToString();
            domicilioReceptor.EntidadFederativa = DT_DatosCliente.Rows[0]["DES_EST"].ToString();
            domicilioReceptor.Pais = DT_DatosCliente.Rows[0]["DES_PAIS"].ToString();
            domicilioReceptor.NumeroExterior = DT_DatosCliente.Rows[0]["NUM_EXT"].ToString();
            domicilioReceptor.NumeroInterior = String.IsNullOrEmpty(DT_DatosCliente.Rows[0]["NUM_INT"].ToString()) ? null : DT_DatosCliente.Rows[0]["NUM_INT"].ToString();
            receptor.Domicilio = domicilioReceptor;
            request.Receptor = receptor;

            decimal dSubTotal = 0;
            decimal dTotalConImpuesto = 0;
            decimal dTotalProductos = 0;
            decimal precioUnitario = 0;
            string strUnidad = "";
            // The ticket list is rebuilt as a quoted SQL list with quotes doubled; "A;B" becomes
            // "'A','B'," and the two Substring calls trim it to "A','B", which the outer quotes in
            // the query complete to ('A','B').
            string[] notasDeCarga = strFolioNV.Split(';');
            strFolioNV = string.Empty;
            for (int i = 0; i < notasDeCarga.Length; i++)
                strFolioNV = strFolioNV + "'" + notasDeCarga[i].Replace("'", "''") + "',";
            strFolioNV = strFolioNV.Substring(0, strFolioNV.Length - 2);
            strFolioNV = strFolioNV.Substring(1);
            // Only lines of the global folio whose ticket is in the list are read; grouping by
            // both tax rates makes one row per rate pair, with quantities, prices, taxes and
            // discounts summed; unit is fixed to 'ACT'.
            DT_DatosConceptos = Repository.FillRecordSet("SELECT FOLIO_FAC, COD1_ART, SUM(CAN_ART) AS CAN_ART, SUM(PCIO_VEN) AS PCIO_VEN, SUM(PCIO_VEN * CAN_ART) AS IMP_VEN, 'ACT' AS COD_UND, 0.0000 AS POR_DES, IMP1_ART, IMP2_ART, 1 AS EQV_UND, 0.0000 AS DECTO_ADI, 1 AS COD_MON, SUM(IMP1_REG) AS IMP1_REG, SUM(IMP2_REG) AS IMP2_REG, COD1_IMP, COD2_IMP, SUM(IMPTO_IMP) AS IMPTO_IMP, 1 AS TIP_CAM, 0 AS NUM_MOV, SUM(IMP_SINDESC) AS IMP_SINDESC, SUM(DCTO_GRAL) AS DCTO_GRAL, SUM(PCIO_UNI) AS PCIO_UNI, '' NUM_LOT, FEC_CAD, 'ACT' AS UND_CFDI, FOLIO_NV, CVEART_CFDI, SUM(IMPINT_REN) AS IMPINT_REN FROM tblFacturasRen WHERE FOLIO_FAC = '" + strFolioGlobalSql + "' AND FOLIO_NV IN ('" + strFolioNV + "') GROUP BY IMP1_ART, IMP2_ART;");
            List<ConceptoV4> listaConceptos = new List<ConceptoV4>();
            
            foreach (DataRow productoFila in DT_DatosConceptos.Rows)
            {
                GC.GetTotalMemory(true);
                strUnidad = productoFila["UND_CFDI"].ToString();
                ConceptoV4 producto = new ConceptoV4();
                decimal dMontoDesc = 0;               

                // The discount-itemized branch is taken only when bDescuentoDesglosado is set and
                // the document type is neither "T" nor "P"; both branches compute the same per-row
                // discount and differ in unit price and amount.
                if (!(request.TipoDeComprobante == "T" || request.TipoDeComprobante == "P") && bDescuentoDesglosado)
                {
                    // Without desglozarIEPS the price is undiscounted amount over quantity, e.g.
                    // 200 / 4 = 50; with it, PCIO_VEN is grossed up from the general discount,
                    // e.g. 90 / (100 - 10) * 100 = 100.
                    precioUnitario = (!desglozarIEPS) ?
                        Convert.ToDecimal(productoFila["IMP_SINDESC"]) / Convert.ToDecimal(productoFila["CAN_ART"].ToString()) :
                        Convert.ToDecimal(productoFila["PCIO_VEN"]) / (100 - Convert.ToDecimal(productoFila["DCTO_GRAL"])) * 100;
                                       


                    decimal IMP_INTEGRADO = 0;
                    int COD1_IMP = Convert.ToInt32(productoFila["COD1_IMP"].ToString());
                    int COD2_IMP = Convert.ToInt32(productoFila["COD2_IMP"].ToString());

                    DataTable dtInteg1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + COD1_IMP);
                    DataTable dtInteg2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + COD2_IMP);
                    // IMP_INTEGRADO stays 0 when either tax's INTEGRA_IMP is not "0"; only when
                    // both are "0" is the row's IMPINT_REN taken out of the discount base.
                    if (dtInteg1.Rows[0][0].ToString() != "0" || dtInteg2.Rows[0][0].ToString() != "0")
                    {                   
                    }
                    else
                    {
                        IMP_INTEGRADO = Convert.ToDecimal(productoFila["IMPINT_REN"]);
                    }

                    // Discount is the general percentage of the undiscounted amount minus
                    // IMP_INTEGRADO, rounded to 2; for IMP_SINDESC 200, IMP_INTEGRADO 0 and
                    // DCTO_GRAL 10 it is 20.00.
                    dMontoDesc = Math.Round((Convert.ToDecimal(productoFila["IMP_SINDESC"]) - IMP_INTEGRADO) * Convert.ToDecimal(productoFila["DCTO_GRAL"]) / 100,2);
                    producto.Importe = Convert.ToDecimal(productoFila["IMP_SINDESC"]);
                }
                else
                {
                    // Without itemized discount, the unit price is PCIO_VEN as summed by the
                    // grouped query.
                    precioUnitario = Convert.ToDecimal(productoFila["PCIO_VEN"]);

                    decimal IMP_INTEGRADO = 0;
                    int COD1_IMP = Convert.ToInt32(productoFila["COD1_IMP"].ToString());
                    int COD2_IMP = Convert.ToInt32(productoFila["COD2_IMP"].ToString());

                    DataTable dtInteg1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + COD1_IMP);
                    DataTable dtInteg2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + COD2_IMP);
                    if (dtInteg1.Rows[0][0].ToString() != "0" || dtInteg2.Rows[0][0].ToString() != "0")
                    {                        
                    }
                    else
                    {
                        IMP_INTEGRADO = Convert.ToDecimal(productoFila["IMPINT_REN"]);
                    }

                    dMontoDesc = Math.Round((Convert.ToDecimal(productoFila["IMP_SINDESC"]) - IMP_INTEGRADO) * Convert.ToDecimal(productoFila["DCTO_GRAL"]) / 100, 2);
                    // The amount is the sum of each line's price times quantity, rounded to 2.
                    producto.Importe = Math.Round(Convert.ToDecimal(productoFila["IMP_VEN"]), 2);
                }

                //Datos FIscales
                if (precioUnitario == 0) precioUnitario = (decimal)0.000001;
                // A zero price is replaced by 0.000001 before it is stored, so the concept always
                // carries a positive unit value.
                producto.ValorUnitario = precioUnitario;

                dTotalProductos += Math.Round(producto.Importe, 2);
                // When the amount is zero, price times quantity is used for both the concept
                // amount and the running product total; with the 0.000001 floor and quantity 3
                // that adds 0.000003.
                if (producto.Importe == 0)
                {
                    dTotalProductos += precioUnitario * Convert.ToDecimal(productoFila["CAN_ART"]);
                    producto.Importe = precioUnitario * Convert.ToDecimal(productoFila["CAN_ART"]);
                }
                // Every concept gets the same fixed description, product key, unit key and unit
                // text; only quantity, article code, prices and taxes vary per row.
                producto.Descripcion = "Descuento (PS_CFDI33_GLOBAL_SAT)";
                producto.ClaveProdServ = "84111506";
                producto.ClaveDeUnidad = "ACT";
                producto.Unidad = "ACT";
                producto.Cantidad = Convert.ToDecimal(productoFila["CAN_ART"]);
                producto.Clave = productoFila["COD1_ART"].ToString();
                // Price with tax is (unit value - discount) plus the first rate on it; for 50,
                // 20.00 and IMP1_ART 16 it is 30 + 4.8 = 34.8.
                producto.ValorUnitarioConImpuesto = producto.ValorUnitario - dMontoDesc + (producto.ValorUnitario - dMontoDesc) * Convert.ToDecimal(productoFila["IMP1_ART"]) / 100;
                dTotalConImpuesto += Convert.ToDecimal(producto.ValorUnitarioConImpuesto);      

                decimal dTotalDescuentoLocal = dMontoDesc;
                // The discount is recorded on the concept and added to the general discount only
                // when itemized discount is on and the amount is positive; the total at the end
                // subtracts that general discount.
                if (bDescuentoDesglosado && dTotalDescuentoLocal > 0)
                {
                    producto.Descuento = producto.Descuento + dTotalDescuentoLocal;
                    descuentoGral.TotalDescuento += producto.Descuento;
                }
                dSubTotal += producto.Importe;
                                                                       
                //Comienzan impuestos
                List<ImpuestoConcepto> listaImpuestosConceptos = new List<ImpuestoConcepto>();   

                //Primer impuesto
                int impuesto1 = Convert.ToInt32(productoFila["COD1_IMP"].ToString());
                // The first tax's rounded amount is added under its code whatever its type, so
                // local taxes (TIPO_IMP "3") also reach the summary pass, where they go to the
                // local complement.
                if (!impuestosTotales.ContainsKey(impuesto1))
                    impuestosTotales.Add(impuesto1, Math.Round(Convert.ToDecimal(productoFila["IMP1_REG"]),2));
                else
                {
                    impuestosTotales[impuesto1] = impuestosTotales[impuesto1] + Math.Round(Convert.ToDecimal(productoFila["IMP1_REG"]),2);
                }

                DataTable DT_CatImpuestos = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + productoFila["COD1_IMP"].ToString());                              
                // Type "3" taxes get no concept-level entry here; they show up only in the
                // local-tax complement after the loop.
                if (DT_CatImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                {
                    ImpuestoConcepto impuesto = new ImpuestoConcepto();
                    // With itemized discount, the base is the undiscounted amount less the concept
                    // discount and IMPINT_REN; otherwise it is the concept amount less IMPINT_REN.
                    if (bDescuentoDesglosado)
                        impuesto.Base = Convert.ToDecimal(productoFila["IMP_SINDESC"]) - producto.Descuento - Convert.ToDecimal(productoFila["IMPINT_REN"]);
                    else
                        impuesto.Base = producto.Importe - Convert.ToDecimal(productoFila["IMPINT_REN"]);

                    // When the amount rounds to zero, the base becomes the unit value, e.g.
                    // 0.000001, and is then rounded to 6 decimals.
                    if (Math.Round(producto.Importe, 2).Equals((decimal)0.0))
                        impuesto.Base = producto.ValorUnitario;

                    impuesto.Base = Math.Round(impuesto.Base, 6);
                    impuesto.ClaveImpuesto = DT_CatImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                    impuesto.Tipo = TipoImpuestos.Traslado;

                    // EN_IMPORTE "0" gives "Tasa", "1" gives "Cuota" and "9" an empty factor; any
                    // other value leaves TipoFactor as the new object had it.
                    switch (DT_CatImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                    {
                        case "0":
                            impuesto.TipoFactor = "Tasa";
                            break;
                        case "1":
                            impuesto.TipoFactor = "Cuota";
                            break;
                        case "9":
                            impuesto.TipoFactor = String.Empty;
                            break;
                    }

                    // Stored percentages are turned into fractions, so IMP1_ART 16 becomes a rate
                    // of 0.16.
                    impuesto.Tasa = Convert.ToDecimal(productoFila["IMP1_ART"]) / 100;

                    impuesto.Importe = Math.Round(Convert.ToDecimal(productoFila["IMP1_REG"]),2);

                    //No escribir los impuestos integrados en el CFDi
                    if (!(RepositorioAsistencia.EsImpuestoIntegrado(impuesto1) > 0))
                        listaImpuestosConceptos.Add(impuesto);
                }

                //Si tengo segundo impuesto
                int impuesto2 = Convert.ToInt32(productoFila["COD2_IMP"].ToString());

                // The second tax counts only when its rate IMP2_ART is above zero; a zero rate
                // adds nothing to the totals and no concept entry.
                bool bTieneImpuesto = false;
                //Se agrego el if para evitar una excepcion al calcular impuestos
                if (!impuestosTotales.ContainsKey(impuesto2))
                {
                    //El impuesto registrado por este articulo es mayor a cero
                    if (Convert.ToDecimal(productoFila["IMP2_ART"]) > 0)
                    {
                        bTieneImpuesto = true;
                        impuestosTotales.Add(impuesto2, Math.Round(Convert.ToDecimal(productoFila["IMP2_REG"]),2));
                    }
                }
                else
                {
                    if (Convert.ToDecimal(productoFila["IMP2_ART"]) > 0)
                    {
                        bTieneImpuesto = true;
                        impuestosTotales[impuesto2] = impuestosTotales[impuesto2] + Math.Round(Convert.ToDecimal(productoFila["IMP2_REG"]),2);
                    }
                }

                if (bTieneImpuesto)
                {
                    DT_CatImpuestos.Clear();
                    DT_CatImpuestos = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + productoFila["COD2_IMP"].ToString());
                    if (DT_CatImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        ImpuestoConcepto impuesto = new ImpuestoConcepto();
                        // The second tax's base does not subtract IMPINT_REN, unlike the first,
                        // and it always subtracts the concept discount, whether or not itemized
                        // discount is on.
                        impuesto.Base = Convert.ToDecimal(productoFila["IMP_SINDESC"]) - producto.Descuento;

                        if (Math.Round(producto.Importe, 2).Equals((decimal)0.0))
                            impuesto.Base = producto.ValorUnitario;

                        impuesto.Base = Math.Round(impuesto.Base, 6);
                        impuesto.ClaveImpuesto = DT_CatImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                        impuesto.Tipo = TipoImpuestos.Traslado;

                        switch (DT_CatImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0":
                                impuesto.TipoFactor = "Tasa";
                                break;
                            case "1":
                                impuesto.TipoFactor = "Cuota";
                                break;
                            case "9":
                                impuesto.TipoFactor = String.Empty;
                                break;
                        }

                        impuesto.Tasa = Convert.ToDecimal(productoFila["IMP2_ART"]) / 100;
                        impuesto.Importe = Math.Round(Convert.ToDecimal(productoFila["IMP2_REG"]), 2);

                        // A second tax that EsImpuestoIntegrado reports as integrated is left off
                        // the concept and its amount is added to the subtotal instead.
                        if (!(RepositorioAsistencia.EsImpuestoIntegrado(impuesto2) > 0))
                            listaImpuestosConceptos.Add(impuesto);
                        else
                            dSubTotal += impuesto.Importe;
                    }
                }               

                // Impuestos is set only when at least one entry was kept; a concept with none
                // keeps its default Impuestos value.
                if (listaImpuestosConceptos.Count() > 0)
                    producto.Impuestos = listaImpuestosConceptos;
                

                    listaConceptos.Add(producto);
            }

            request.Conceptos = listaConceptos;
            request.SubTotal = dSubTotal;

            ComprobanteImpuestos impuestos = new ComprobanteImpuestos();

            List<ComprobanteImpuestosTraslado> traslados = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> retenciones = new List<ComprobanteImpuestosRetencion>();
            List<ComprobanteImpuestosTraslado> lTrasladosFinal = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> lRetencionesFinal = new List<ComprobanteImpuestosRetencion>();
            ImpuestosLocales implocales = null;

            List<ImpuestosLocalesTrasladosLocales> impuestosLocalesTraslados = new List<ImpuestosLocalesTrasladosLocales>();
            List<ImpuestosLocalesRetencionesLocales> impuestosLocalesRetenciones = new List<ImpuestosLocalesRetencionesLocales>();

            //Calculando los impuestos de traslado y retencion
            foreach (KeyValuePair<int, decimal> impuestoActual in impuestosTotales)
            {
                // Each accumulated tax code is looked up again with its type description, rate and
                // integration flag to decide whether it is a local tax, skipped, or a transferred
                // tax.
                DataTable DT_CatImpuestos = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + impuestoActual.Key);

                if (DT_CatImpuestos.Rows[0]["TIPO_IMP"].ToString() == "3")
                {
                    // The local-tax container is created on the first type "3" code only; it stays
                    // null when there is none, which later decides whether a complement is added.
                    if (implocales == null) implocales = new ImpuestosLocales();

                    var localesET = new ImpuestosLocalesTrasladosLocales();
                    localesET.Importe = impuestoActual.Value;
                    localesET.ImpLocTrasladado = DT_CatImpuestos.Rows[0]["DES_IMP"].ToString();
                    localesET.TasadeTraslado = Convert.ToDecimal(DT_CatImpuestos.Rows[0]["POR_IMP"].ToString()) / 100;
                    impuestosLocalesTraslados.Add(localesET);
                }
                else
                {
                    // Codes described as "EXENTO" and codes with INTEGRA_IMP of 1 or -1 are left
                    // out of the transferred-tax summary.
                    if (DT_CatImpuestos.Rows[0]["DES_TIPO"].ToString() == "EXENTO"
                        || Math.Abs(Convert.ToInt32(DT_CatImpuestos.Rows[0]["INTEGRA_IMP"])).Equals(1))
                        continue;

                    ComprobanteImpuestosTraslado trasladosTotales = new ComprobanteImpuestosTraslado();
                    
                    trasladosTotales.Importe = impuestoActual.Value;
                    // CLAVE_CFDI must match a member name of ComprobanteImpuestosTrasladoImpuesto
                    // exactly, or Enum.Parse throws.
                    trasladosTotales.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), DT_CatImpuestos.Rows[0]["CLAVE_CFDI"].ToString());
                    
                    switch (DT_CatImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                    {
                        case "0":
                            trasladosTotales.TipoFactor = "Tasa";
                            break;
                        case "1":
                            trasladosTotales.TipoFactor = "Cuota";
                            break;
                        case "9":
                            trasladosTotales.TipoFactor = string.Empty;
                            break;
                    }

                    trasladosTotales.Tasa = Convert.ToDecimal(DT_CatImpuestos.Rows[0]["POR_IMP"]) / 100;
                    traslados.Add(trasladosTotales);
                }
                impuestos.Traslados = lTrasladosFinal.ToArray();
            }

            //26-08-2020 Sumatoria de Impuestos
            foreach (var item in traslados)
            {
                // Entries with the same tax and rate are merged by adding their amounts, so two
                // codes both at 0.16 with 100 and 44 end up as one entry of 144.
                bool bEncontrado = false;
                foreach (var item_traslados in lTrasladosFinal)
                {
                    if (item_traslados.Tasa.Equals(item.Tasa) && item_traslados.Impuesto.Equals(item.Impuesto))
                    {
                        item_traslados.Importe = item_traslados.Importe + item.Importe;
                        bEncontrado = true;
                        break;
                    }
                }

                // A new merged entry is only created when its amount is zero or more.
                if (!bEncontrado && item.Importe >= 0)
                {
                    var tmpItem = new ComprobanteImpuestosTraslado();
                    tmpItem.Importe = item.Importe;                    
                    tmpItem.TipoFactor = item.TipoFactor;
                    tmpItem.Tasa = item.Tasa;
                    tmpItem.Impuesto = item.Impuesto;
                    lTrasladosFinal.Add(tmpItem);
                }
            }

            impuestos.Traslados = lTrasladosFinal.ToArray();

            //Validacion
            impuestos.TotalImpuestosTrasladados = traslados.Sum(P => Math.Round(P.Importe, 2));
            impuestos.TotalImpuestosTrasladadosSpecified = true;
            impuestos.TotalImpuestosRetenidos = retenciones.Sum(P => Math.Round(P.Importe, 2));
            impuestos.TotalImpuestosRetenidosSpecified = true;
            // No entries are added to retenciones in this method, so withheld taxes total 0 and
            // the null check below clears Retenciones.
            impuestos.Retenciones = (lRetencionesFinal = retenciones).ToArray();
            if (impuestos.Traslados.Count().Equals(0))
                impuestos.Traslados = null;
            if (impuestos.Retenciones.Count().Equals(0))
                impuestos.Retenciones = null;

            request.Impuestos = impuestos;
            // Total is subtotal minus general discount plus transferred minus withheld taxes,
            // rounded to 2; e.g. 1000 - 100 + 144 - 0 = 1044.
            request.TotalFacturar = Math.Round(request.SubTotal - descuentoGral.TotalDescuento + request.Impuestos.TotalImpuestosTrasladados - request.Impuestos.TotalImpuestosRetenidos, 2);

            // The local taxes found go into their complement, and their net is added to the total.
            if (implocales != null)
            {
                implocales.TotaldeTraslados = impuestosLocalesTraslados.Sum(P => P.Importe);
                implocales.TotaldeRetenciones = impuestosLocalesRetenciones.Sum(P => P.Importe);
                implocales.TrasladosLocales = impuestosLocalesTraslados;
                implocales.RetencionesLocales = impuestosLocalesRetenciones;
                request.Complemento = new Complemento();
                request.Complemento.Complementos.Add(implocales);
                // The local complement is added to a new Complemento, and the net of local
                // transferred minus withheld, rounded to 2, is added to the total; with local
                // transfers of 30, 1044 becomes 1074.
                request.TotalFacturar += Math.Round(implocales.TotaldeTraslados - implocales.TotaldeRetenciones, 2);
            }

            // The request goes back with an empty ticket-note list and empty invoice note.
            request.NotaDeVentas = new List<string>();
            request.NotaFactura = string.Empty;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return request;
        }
        #endregion
    }
}
