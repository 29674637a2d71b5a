/*
 * Builds a CFDi request from one sales ticket by querying the ticket header, its lines, the tax,
 * customer, currency and issuing-location tables through Repository. The header is checked first:
 * a ticket with a positive credit amount returns null, and the largest payment total picks the
 * payment key. Each ticket line then becomes a ConceptoV33 with its discount, returned-quantity
 * adjustments, line taxes and customs numbers. Meanwhile importeTotal and totalImpuestos (tax code
 * to amount) accumulate, and after the loop they become SubTotal, grouped transferred-tax rows, an
 * optional local-tax complement and the final total. A thrown ErrorCfdiException is turned into an
 * error code and message on the returned request, and EscaparValorSql doubles the single quotes in
 * each quoted value put into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.ServiceModel;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        #region Generar TICKETS
        /// <summary>
        /// Genera la solicitud CFDi a partir de un ticket de venta.
        /// </summary>
        public CFDiRequestV3 GenerarTickets_PACIFIC(string strFolioTicket, Boolean bDescuentoDesglosado, Boolean desglozarIEPS)
        {
            // Created before the try block so the catch can write the error fields onto this same
            // object and return it.
            var cfdi = new CFDiRequestV3();
            try
            {
                // USO_CFDI and CONF_CFDI are literal columns, so every ticket gets the same use
                // code and an empty confirmation value; only the first row is read afterwards.
                var dtVentas = Repository.FillRecordSet("SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_REG, HORA_REG, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, 'P01' AS USO_CFDI, '' AS CONF_CFDI "
                    + "FROM tblGralVentas WHERE REF_DOC = '" + EscaparValorSql(strFolioTicket) + "'");
                // Only FacturaDescripcionUnidad is read from these parameters below.
                var parametros = Repository.GetEmpresaParametrosGenerales();

                // No header row for the folio is reported through the error fields instead of
                // producing an empty request.
                if (dtVentas.Rows.Count == 0)
                {
                    throw new ErrorCfdiException("No hay registros en ticket: " + strFolioTicket);
                }

                // Never reassigned here, so it is "1" for every call, both for the setup calls
                // below and for the payment-key branch.
                String folioDocDigits = "1";
                Decimal impuestoIntegrado = 0;

                // The wait cursor is switched back to Cursors.Default only at the end of the
                // normal path.
                Cursor.Current = Cursors.WaitCursor;
                // Keyed by tax code (COD_IMP): each line adds its rounded tax amount under its
                // code, and the loop after the lines turns each entry into a transferred or local
                // tax.
                IDictionary<int, decimal> totalImpuestos = new Dictionary<int, decimal>();

                DefinirNumeroDelFolio(cfdi, folioDocDigits, strFolioTicket, 0);
                DefinirPrecomprobante(cfdi);
                DefinirTipoPrecomprobante(cfdi, folioDocDigits);
                DefinirSerie(cfdi, strFolioTicket, "");
                string qryCreditos;

                qryCreditos = "SELECT CREDITO FROM tblGralVentas WHERE REF_DOC = '" + EscaparValorSql(strFolioTicket) + "';";
                DataTable RS = Repository.FillRecordSet(qryCreditos);
                // A ticket with CREDITO above zero yields null rather than a request with an error
                // message, so callers must handle a null result separately from CodigoErrorMsj.
                if (Convert.ToDecimal(RS.Rows[0][0].ToString()) > 0) { return null; }

                qryCreditos = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                    "FROM (tblNotasporFactura JOIN tblAuxCaja) " +
                    "           JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                    "WHERE tblAuxCaja.REF_DOC = '" + EscaparValorSql(strFolioTicket) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                // Rows are grouped by payment key and sorted by summed amount, highest first, so
                // the first row is the form that covered most of the ticket: cash 300.00 and card
                // 100.00 make the cash key win.
                DataTable RSPagos = Repository.FillRecordSet(qryCreditos);
                cfdi.FormaPago = String.Empty;
                // With folioDocDigits fixed at "1", an empty payment result always takes this
                // branch and reads the key from a one-row constant query.
                if (folioDocDigits.Equals("1") && RSPagos.Rows.Count.Equals(0))
                {
                    qryCreditos = "SELECT '01' AS CLAVE_SAT";
                    RSPagos = Repository.FillRecordSet(qryCreditos);
                    cfdi.FormaPago = RSPagos.Rows[0]["CLAVE_SAT"].ToString();
                }
                else if (RSPagos.Rows.Count > 0)
                {
                    cfdi.FormaPago = RSPagos.Rows[0]["CLAVE_SAT"].ToString();
                }

                // An empty key becomes "99", for example when the top row had no CLAVE_SAT.
                if (cfdi.FormaPago.Trim().Equals(String.Empty)) cfdi.FormaPago = "99";

                // Overwritten with null at the end for voucher types T, P and N.
                cfdi.CondicionesDePago = "A 0 DIAS";

                // Collects the line discounts that are broken out; its total is also subtracted in
                // the final total, where it stays 0 when discounts are not broken out.
                Descuento dsc = new Descuento();
                dsc.TotalDescuento = 0;
                dsc.MotivoDescuento = "DESCUENTO";

                // Provisional value only; TotalFacturar is recomputed from subtotal, discount and
                // taxes once the lines are built.
                cfdi.TotalFacturar = Convert.ToDecimal(dtVentas.Rows[0]["TOT_DOC"].ToString());
                string qryPedidos;
                string rfcCliente;
                decimal importeTotal;
                string errMensaje;

                rfcCliente = string.Empty;
                qryPedidos = string.Empty;
                importeTotal = 0;
                // Shared message for every line-level rejection below, so a missing catalog entry
                // and a missing tax code give the same text.
                errMensaje = "No se pudo enviar ticket.";

                // 1 selects the unit description as the line's Unidad; any other value uses the
                // unit code.
                short FacturaDescripcionUnidad = parametros.FacturaDescripcionUnidad;
                //Verificar que el ticket no contenga claves de productos o unidades nulas para evitar una factura con error

                //Generar Encabezado del Comprobante
                rfcCliente = string.Empty;
                qryPedidos = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + EscaparValorSql(dtVentas.Rows[0]["COD_CLI"]) + "'";
                DataTable rfc = Repository.FillRecordSet(qryPedidos);
                // Spaces, dashes and underscores are removed: "ABC-010101 X_Y" becomes
                // "ABC010101XY". A client code with no row throws IndexOutOfRangeException, which
                // the ErrorCfdiException handler does not catch.
                rfcCliente = rfc.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                //Fin de Generar Encabezado

                //Generar las partidas del Comprobante
                qryPedidos = "SELECT COUNT(*) AS Contador FROM tblRenVentas WHERE REF_DOC ='" + EscaparValorSql(strFolioTicket) + "'";
                var result = Repository.ExecuteScalar<Int32>(qryPedidos);
                // LEFT JOINs keep lines whose article or unit is missing from the catalogs; their
                // aliased catalog codes come back empty and are rejected in the loop. IMPINT_REN
                // is the literal 0, and the article key is aliased CVEART_CFDI so the bare
                // CVE_CFDI read later is the unit's key.
                DataTable partidas = Repository.FillRecordSet(
                    "SELECT 0 AS IMPINT_REN,tblCatArticulos.COD1_ART AS COD1_ART_CAT,tblCatUnidades.COD_UND AS COD_UND_CAT,tblCatArticulos.CVE_CFDI AS CVEART_CFDI, tblRenVentas.* ,tblCatArticulos.DES1_ART AS DES1_ART, " +
                    "tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI FROM " +
                    "(tblRenVentas LEFT JOIN tblCatArticulos ON tblRenVentas.COD1_ART = tblCatArticulos.COD1_ART) " +
                    "LEFT JOIN tblCatUnidades ON tblRenVentas.COD_UND = tblCatUnidades.COD_UND WHERE REF_DOC='" + EscaparValorSql(strFolioTicket) + "'");
                // Loaded once for the whole ticket; each line later picks its own rows by NUM_MOV.
                var tmpSql = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + EscaparValorSql(strFolioTicket) + "' AND TIPO = 'NVEN'";
                var pedimentosVtas = Repository.FillRecordSet(tmpSql);
                List<ConceptoV33> conceptos = new List<ConceptoV33>();
                if (partidas.Rows.Count > 0)
                {

                    foreach (DataRow partida in partidas.Rows)
                    {
                        GC.GetTotalMemory(true);

                        // One unmatched article or unit rejects the whole ticket rather than
                        // skipping the line.
                        if (partida["COD1_ART_CAT"].ToString() == "" || partida["COD_UND_CAT"].ToString() == "")
                        {
                            throw new ErrorCfdiException(errMensaje);
                        }

                        ConceptoV33 concepto = new ConceptoV33();


                        decimal descuento, impLocal;
                        descuento = 0;
                        impLocal = 0;
                        int imp1repetido;
                        int imp2repetido;

                        // Both tax codes of the line must exist in tblImpuestos; their INTEGRA_IMP
                        // values decide below whether IMPINT_REN is taken as a local tax.
                        imp1repetido = Convert.ToInt32(partida["COD1_IMP"].ToString());
                        imp2repetido = Convert.ToInt32(partida["COD2_IMP"].ToString());
                        DataTable imp1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + imp1repetido);
                        DataTable imp2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + imp2repetido);

                        // Either code missing from the tax table rejects the whole ticket.
                        if(imp1.Rows.Count == 0 || imp2.Rows.Count==0)
                        {
                            throw new ErrorCfdiException(errMensaje);
                        }

                        // Only T and P voucher types with broken-out discounts take IMP_SINDESC as
                        // the line amount; every other case rebuilds it from the sale price and
                        // quantity.
                        if ((cfdi.TipoDeComprobante == "T" || cfdi.TipoDeComprobante == "P") && bDescuentoDesglosado)
                        {
                            
                            // Without IEPS breakdown the unit value is IMP_SINDESC per unit. With
                            // it, PCIO_VEN is grossed up by the general discount: 90.00 at 10%
                            // gives 90 / 90 * 100 = 100.00. A DCTO_GRAL of 100 uses IMP_SINDESC per
                            // unit too. CAN_ART must not be zero, or the division throws.
                            if (!desglozarIEPS || Convert.ToDecimal(partida["DCTO_GRAL"]) == 100)
                                //Factor descuento utilizado en el caso de obtener los atributos iva en la partida cuando es ticket. Caso contrario, iva viene dentro de las naturales.
                                impuestoIntegrado = Convert.ToDecimal(partida["IMP_SINDESC"]) / Convert.ToDecimal(partida["CAN_ART"].ToString());
                            else
                                impuestoIntegrado = Convert.ToDecimal(partida["PCIO_VEN"]) / (100 - Convert.ToDecimal(partida["DCTO_GRAL"])) * 100;

                               // When neither tax is integrated, impLocal takes IMPINT_REN; with
                               // that column selected as 0 it stays 0 and the discount is taken on
                               // the full IMP_SINDESC.
                               if (imp1.Rows[0][0].ToString() == "0" && imp2.Rows[0][0].ToString() == "0")
                                {
                                    impLocal = Convert.ToDecimal(partida["IMPINT_REN"]);
                                }

                            //Guardar en descuento
                            descuento = Math.Round(((Convert.ToDecimal(partida["IMP_SINDESC"]) - impLocal) * Convert.ToDecimal(partida["DCTO_GRAL"]) / 100), 2);

                            //Importe sin descuentos.
                            concepto.Importe = Convert.ToDecimal(partida["IMP_SINDESC"]);
                        }
                        else
                        {
                            // Unit value is the sale price itself, with no gross-up for the
                            // general discount.
                            impuestoIntegrado = Convert.ToDecimal(partida["PCIO_VEN"]);

                            //Guardar en descuento
                            if (imp1.Rows[0][0].ToString() == "0" && imp2.Rows[0][0].ToString() == "0")
                            {
                                impLocal = Convert.ToDecimal(partida["IMPINT_REN"]);
                            }

                            //Guardar en descuento
                            descuento = Math.Round(((Convert.ToDecimal(partida["IMP_SINDESC"]) - impLocal) * Convert.ToDecimal(partida["DCTO_GRAL"]) / 100), 2);

                            //Importe Precio Unitario sin impuestos por la cantidad
                            concepto.Importe = (decimal)Math.Round((double)impuestoIntegrado * Convert.ToDouble(partida["CAN_ART"]), 2);
                        }

                        // A zero unit value becomes 0.000001, so ValorUnitario, and the fallbacks
                        // below that use it, never see zero.
                        if (impuestoIntegrado == 0) impuestoIntegrado = 1E-06M;
                        //PCIO_VEN
                        concepto.ValorUnitario = impuestoIntegrado;


                        ////Descontar las devoluciones
                        if (Convert.ToDecimal(partida["CAN_DEV"]) > 0)
                        {

                            // Returned units are taken off at the unit value: 10 units at 5.00
                            // with 2 returned gives 50.00 - 10.00 = 40.00.
                            concepto.Importe -= Math.Round(impuestoIntegrado * Convert.ToDecimal(partida["CAN_DEV"]), 2);
                        }

                        //Validar que en caso de que el importe de el concepto sea 0 se tome el precio unitario multiplicado por la cantidad
                        if (concepto.Importe == 0)
                        {
                            // A zero amount, as when all units were returned, is replaced by unit
                            // value times the full sold quantity: 3 units at 5.00 all returned
                            // gives 15.00, while Cantidad still drops to 0.
                            concepto.Importe = impuestoIntegrado * Convert.ToDecimal(partida["CAN_ART"]);
                        }

                        //Cambio para añadir descripcion obtenida de NVDescripcion

                        tmpSql = "SELECT DESC_ART FROM tblNVDescripciones WHERE FOLIO_NV = '" + EscaparValorSql(strFolioTicket) + "' AND COD_ART = '" + EscaparValorSql(partida["COD1_ART"]) + "' AND NUM_MOV = " + partida["NUM_MOV"].ToString() + "";
                        // Exactly one matching description row overrides the catalog text; zero or
                        // several rows fall back to the article description with lot and expiry
                        // appended.
                        DataTable descritpcion = Repository.FillRecordSet(tmpSql);
                        if (descritpcion.Rows.Count.Equals(1))
                            concepto.Descripcion = descritpcion.Rows[0]["DESC_ART"].ToString();
                        else
                        {
                            concepto.Descripcion = partida["DES1_ART"].ToString();
                            if (partida["NUM_LOT"].ToString() != String.Empty)
                                concepto.Descripcion += " -- No. Lote: " + partida["NUM_LOT"].ToString();
                            // Expiry dates on or before 1800-01-01 are treated as absent; the
                            // month abbreviation in the text follows the current culture.
                            if (partida["FEC_CAD"].ToString() != String.Empty && Convert.ToDateTime(partida["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                                concepto.Descripcion += " -- Fecha de caducidad: " + String.Format("{0:dd/MMM/yyyy}", partida["FEC_CAD"]); 
                        }
                        //Fin de cambio
                        concepto.ClaveProdServ = partida["CVEART_CFDI"].ToString();
                        // This is the unit catalog's key, since the article catalog's key was read
                        // from the CVEART_CFDI alias.
                        concepto.ClaveDeUnidad = partida["CVE_CFDI"].ToString();
                        if (FacturaDescripcionUnidad == 1)//Obtiene la descripcion de la unidad
                            concepto.Unidad = (partida["DES_UND"].ToString().Length > 20) ? partida["DES_UND"].ToString().Substring(0, 20) : partida["DES_UND"].ToString();
                        else//Obtiene el codigo de la unidad
                            concepto.Unidad = partida["COD_UND"].ToString();

                        //Agrega equivalencia de la unidad entre parentesis sólo si la UND es diferente a 1.
                        if (Convert.ToDecimal(partida["EQV_UND"]) != 1)
                        {
                            // The equivalence is rounded to a whole number with the default
                            // to-even rounding: "CAJA" with 12 gives "CAJA (12)", and 2.5 shows as
                            // "(2)".
                            concepto.Unidad = concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(partida["EQV_UND"])) + ")";
                        }
                        // Cantidad ends net of returns, matching the return deduction applied to
                        // Importe above.
                        concepto.Cantidad = Convert.ToDecimal(partida["CAN_ART"].ToString());
                        if (Convert.ToDecimal(partida["CAN_DEV"]) > 0)
                        {
                            concepto.Cantidad -= Convert.ToDecimal(partida["CAN_DEV"]);
                        }

                        //Buscar codigo de barras
                        tmpSql = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparValorSql(partida["COD1_ART"]) + "' AND COD_UND = '" + EscaparValorSql(partida["COD_UND"]) + "'";
                        DataTable codBarras = Repository.FillRecordSet(tmpSql);
                        // Falls back to the article code when the article/unit pair has no barcode
                        // row or its barcode is empty.
                        concepto.Clave = (codBarras.Rows.Count.Equals(0) || codBarras.Rows[0][0].ToString().Equals(String.Empty)) ? partida["COD1_ART"].ToString() : codBarras.Rows[0]["COD_BARRAS"].ToString();

                        //Agregar impuestos incluidos
                        decimal descuentoUnitario = Convert.ToDecimal(partida["CAN_ART"]) != 0 ? descuento / Convert.ToDecimal(partida["CAN_ART"]) : descuento;
                        // Only the first tax rate is applied: unit value 100.00, per-unit discount
                        // 10.00 and IMP1_ART 16 give 90 + 14.40 = 104.40.
                        concepto.ValorUnitarioConImpuesto = concepto.ValorUnitario - descuentoUnitario + ((concepto.ValorUnitario - descuentoUnitario) * Convert.ToDecimal(partida["IMP1_ART"]) / 100);

                        //Agregar el descuento al Concepto del Comprobante
                        Decimal descuentoVal = descuento;
                        // Discounts are recorded on the line and in the total only when broken
                        // out; otherwise the computed value is used only for the per-unit price
                        // above.
                        if (bDescuentoDesglosado && descuentoVal > 0)
                        {
                            // Added to whatever the new concept already holds, and the running
                            // total takes the concept's resulting value.
                            concepto.Descuento += descuentoVal;
                            dsc.TotalDescuento +=concepto.Descuento;
                        }

                        // The subtotal sums line amounts: gross of the broken-out discount in the
                        // first branch, net of returns in both.
                        importeTotal += concepto.Importe;

                        // A second Repository on the same connection strings answers
                        // EsImpuestoIntegrado for each tax code on this line.
                        Repository impuestosAcumulados = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                        // Holds only taxes whose code is not integrated; the concept gets this
                        // list only when it is not empty.
                        List<ImpuestoConcepto> Impuestos = new List<ImpuestoConcepto>();
                        //calcular importe acumulable para Comprobante
                        int impuestoRepetido = Convert.ToInt32(partida["COD1_IMP"].ToString());
                        //Validar que el tipo de impuesto no sea impuesto local
                        DataTable tipoImpuesto = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + partida["COD1_IMP"].ToString());

                        // Tax type "3" lines neither appear in the line taxes nor enter
                        // totalImpuestos here.
                        if (tipoImpuesto.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto impuesto = new ImpuestoConcepto();

                            // Broken-out base is the amount before discount minus the line
                            // discount and IMPINT_REN: 200.00 - 20.00 - 0 = 180.00.
                            if (bDescuentoDesglosado)
                                impuesto.Base = Convert.ToDecimal(partida["IMP_SINDESC"]) - concepto.Descuento - Convert.ToDecimal(partida["IMPINT_REN"]);
                            else
                                impuesto.Base = concepto.Importe - Convert.ToDecimal(partida["IMPINT_REN"]);

                            // A line whose amount rounds to zero is taxed on its unit value, so
                            // the base is never left at zero; bases keep six decimals.
                            if (Math.Round(concepto.Importe, 2).Equals(0))
                                impuesto.Base = concepto.ValorUnitario;
                            impuesto.Base = Math.Round(impuesto.Base, 6);

                            impuesto.ClaveImpuesto = tipoImpuesto.Rows[0]["CLAVE_CFDI"].ToString();
                            impuesto.Tipo = TipoImpuestos.Trasladados;
                            // EN_IMPORTE "0" is a rate, "1" a fixed amount and "9" an empty
                            // factor; any other value leaves TipoFactor as the new object had it.
                            switch (tipoImpuesto.Rows[0]["EN_IMPORTE"].ToString())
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
                            // Stored as a fraction: IMP1_ART 16 gives 0.16.
                            impuesto.Tasa = Convert.ToDecimal(partida["IMP1_ART"]) / 100;
                            // The tax amount is taken from the stored line tax, not recomputed
                            // from base and rate.
                            impuesto.Importe = Math.Round( Convert.ToDecimal(partida["IMP1_REG"]), 2);

                            // With returns, the stored tax is prorated over the net quantity:
                            // 16.00 on 10 units with 2 returned gives 8 × 1.60 = 12.80.
                            if(Convert.ToDecimal(partida["CAN_DEV"]) > 0)
                                impuesto.Importe = Math.Round((concepto.Cantidad * (impuesto.Importe / Convert.ToDecimal(partida["CAN_ART"]))), 2);


                            // The total under each code grows even when the code is integrated,
                            // while only non-integrated codes are listed on the line itself.
                            if ( !totalImpuestos.ContainsKey(impuestoRepetido) )
                                totalImpuestos.Add(impuestoRepetido, Math.Round(impuesto.Importe,2));
                            else
                                totalImpuestos[impuestoRepetido] += Math.Round(impuesto.Importe, 2);

                            //Guardar en los impuestos del concepto si es que el impuesto no está integrado a la venta;
                            if (impuestosAcumulados.EsImpuestoIntegrado(impuestoRepetido) <= 0)
                                Impuestos.Add(impuesto);
                        }

                        //calcular importe acumulable para Comprobante
                        Boolean importe2Invalido = false;
                        int impuesto2Repetido = Convert.ToInt32(partida["COD2_IMP"].ToString());
                        // In both branches the flag ends up true exactly when IMP2_ART is
                        // positive, so a second tax at rate 0 is never reported.
                        if (!totalImpuestos.ContainsKey(impuesto2Repetido))
                        {
                            if (Convert.ToDecimal(partida["IMP2_ART"]) > 0)
                            {
                                importe2Invalido = true;
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(partida["IMP2_ART"]) > 0)
                            {
                                importe2Invalido = true;
                            }
                        }

                        if (importe2Invalido)
                        {
                            tipoImpuesto.Clear();
                            // Clears and reuses the table that held the first tax's catalog row;
                            // an unknown second code throws IndexOutOfRangeException here.
                            tipoImpuesto = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + partida["COD2_IMP"].ToString());
                            if(tipoImpuesto.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                ImpuestoConcepto impuesto2 = new ImpuestoConcepto();

                                // Unlike the first tax, this base ignores IMPINT_REN and the
                                // broken-out flag; concept.Descuento is only raised when discounts
                                // are broken out.
                                impuesto2.Base = Convert.ToDecimal(partida["IMP_SINDESC"]) - concepto.Descuento;
                                if (Math.Round(concepto.Importe, 2).Equals(0))
                                    impuesto2.Base = concepto.ValorUnitario;
                                impuesto2.Base = Math.Round(impuesto2.Base, 6);
                                impuesto2.ClaveImpuesto = tipoImpuesto.Rows[0]["CLAVE_CFDI"].ToString();
                                impuesto2.Tipo = TipoImpuestos.Trasladados;
                                switch (tipoImpuesto.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0":
                                        impuesto2.TipoFactor = "Tasa";
                                        break;
                                    case "1":
                                        impuesto2.TipoFactor = "Cuota";
                                        break;
                                    case "9":
                                        impuesto2.TipoFactor = String.Empty;
                                        break;
                                }
                                // Tasa and amount follow the first tax's rules: percentage over
                                // 100, stored amount to cents, prorated by net quantity on
                                // returns.
                                impuesto2.Tasa = Convert.ToDecimal(partida["IMP2_ART"]) / 100;
                                impuesto2.Importe =  Math.Round(Convert.ToDecimal(partida["IMP2_REG"]), 2);

                                if (Convert.ToDecimal(partida["CAN_DEV"]) > 0)
                                    impuesto2.Importe = Math.Round((concepto.Cantidad * (impuesto2.Importe / Convert.ToDecimal(partida["CAN_ART"]))), 2);

                                // Accumulated under the second code, which may be the same code as
                                // the first tax, in which case both add into one entry.
                                if (!totalImpuestos.ContainsKey(impuesto2Repetido))
                                {
                                    totalImpuestos.Add(impuesto2Repetido, Math.Round(impuesto2.Importe, 2));
                                }
                                else
                                {
                                    totalImpuestos[impuesto2Repetido] += Math.Round(impuesto2.Importe, 2);
                                }


                                // An integrated second tax is not listed on the line but its
                                // amount is added to importeTotal, so it ends up inside SubTotal.
                                if (impuestosAcumulados.EsImpuestoIntegrado(impuesto2Repetido) <= 0)
                                    Impuestos.Add(impuesto2);
                               else
                                   importeTotal += impuesto2.Importe;
                            }//Fin del if que valida que el impuesto no sea local
                        }

                        //Guardar la lista de impuestos 
                        if (Impuestos.Count() > 0) concepto.Impuestos = Impuestos;

                        //obtener número de documento de internación

                        var pedimentosArr = from row in pedimentosVtas.AsEnumerable()
                                          where row.Field<int>("NUM_MOV") == Convert.ToInt32( partida["NUM_MOV"])
                                          select row;

                        // Every concept gets a list, empty when the line has no customs numbers.
                        List<InformacionAduanal> informacionAduanas = new List<InformacionAduanal>();




                        // Field<int> throws InvalidCastException if NUM_MOV in tblPedimentosVtas
                        // is null or not an int column; each matching row adds one customs number.
                        if (pedimentosArr.Any()) {
                            DataTable arrTable = pedimentosArr.CopyToDataTable();
                            foreach (DataRow rowPedimento in arrTable.Rows)
                            {
                                InformacionAduanal aduanal = new InformacionAduanal();
                                aduanal.NumeroPedimento = rowPedimento["PEDIMENTO"].ToString();
                                informacionAduanas.Add(aduanal);
                            }
                        }

                        concepto.InformacionDeAduana = informacionAduanas;

                        conceptos.Add(concepto);
                    }
                    // Assigned only after every line has passed its checks, so any rejection
                    // leaves Conceptos as the new request had it.
                    cfdi.Conceptos = conceptos;
                }
                else {
                    // A ticket with no lines is rejected with the same message as a bad line.
                    throw new ErrorCfdiException(errMensaje);
                }
                //Fin de creacion de partidas
                if (dsc.TotalDescuento > 0 && bDescuentoDesglosado)
                {
                    // Individual line discounts are already rounded to cents; this rounding only
                    // fixes the final sum.
                    dsc.TotalDescuento = Math.Round(dsc.TotalDescuento, 2);
                    cfdi.InformacionDeDescuento = dsc;
                }
                else
                    cfdi.InformacionDeDescuento = null;

                //calcular subtotal

                if (bDescuentoDesglosado)
                {
                    // SubTotal is the summed line amounts, including integrated second taxes,
                    // whether or not discounts are broken out.
                    cfdi.SubTotal = importeTotal;
                }
                else {
                    cfdi.SubTotal = importeTotal;
                }
                
                //FIN Creacion nodo Conceptos
                //Generar Emisor
                errMensaje = "";
                //Este método solo recuperara los datos de la base de datos la primera vez y usara el cache en consultas posteriores
                cfdi.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", dtVentas.Rows[0]["COD_EMPRESA"].ToString());
                //Fin de Generar Emisor
                 
                //Generar datos del cliente (Receptor)
                errMensaje = string.Empty;
                // The string variable is reused for the query text. Inner joins mean a client
                // without a matching city, state or country returns no row, and Rows[0] then
                // throws an exception the handler does not catch.
                errMensaje = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes\r\n" +
                            "                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n" +
                            "                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n" +
                            "                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n" +
                            " WHERE COD_CLI = '" + EscaparValorSql(dtVentas.Rows[0]["COD_CLI"]) + "'";
                DataTable RSP = Repository.FillRecordSet(errMensaje);

                // The RFC is cleaned the same way as at the header step.
                cfdi.Receptor = new ReceptorV3
                {
                    RazonSocial = RSP.Rows[0]["NOM_CLI"].ToString(),
                    RFC = RSP.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", ""),
                    
                    Email = string.Empty
                };

                // Any country code other than MEX marks the receiver as foreign and takes its tax
                // id from RIF_CFDI.
                if (!RSP.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
                {
                    cfdi.Receptor.PaisResidencia = RSP.Rows[0]["NOM_PAIS"].ToString();
                    cfdi.Receptor.ClaveTributariaExterior = RSP.Rows[0]["RIF_CFDI"].ToString();
                }
                // Comes from the literal USO_CFDI column of the first query, so it is the same for
                // every ticket.
                cfdi.Receptor.UsoCFDi = dtVentas.Rows[0]["USO_CFDI"].ToString();
                DomicilioFiscal domicilio = new DomicilioFiscal();
                domicilio.Calle = RSP.Rows[0]["CALL_NUM"].ToString();
                // Empty postal code and interior number become null rather than empty strings.
                domicilio.CodigoPostal = String.IsNullOrEmpty(RSP.Rows[0]["COP_CLI"].ToString()) ? null : RSP.Rows[0]["COP_CLI"].ToString();
                domicilio.Colonia = RSP.Rows[0]["COL_CLI"].ToString();
                domicilio.Ciudad = RSP.Rows[0]["DES_CID"].ToString();
                // An empty municipality falls back to the city description.
                domicilio.Localidad = String.IsNullOrEmpty(RSP.Rows[0]["MUN_CID"].ToString()) ? RSP.Rows[0]["DES_CID"].ToString() : RSP.Rows[0]["MUN_CID"].ToString();
                domicilio.EntidadFederativa = RSP.Rows[0]["DES_EST"].ToString();
                    domicilio.Pais = RSP.Rows[0]["DES_PAIS"].ToString();
                domicilio.NumeroExterior = RSP.Rows[0]["NUM_EXT"].ToString();
                domicilio.NumeroInterior = String.IsNullOrEmpty(RSP.Rows[0]["NUM_INT"].ToString()) ? null : RSP.Rows[0]["NUM_INT"].ToString();
                cfdi.Receptor.Domicilio = domicilio;
                //Fin de generacion de datos del receptor

                //Generar Impuestos
                //Cargar los totales de impuestos a las abreviaturas
                ComprobanteImpuestos comImpuestos = new ComprobanteImpuestos();

                List<ComprobanteImpuestosTraslado> comImpuestosTraslados = new List<ComprobanteImpuestosTraslado>();
                List<ComprobanteImpuestosRetencion> comImpuestosRetenciones = new List<ComprobanteImpuestosRetencion>();
                List<ComprobanteImpuestosTraslado> comImpuestosTraladosFinalValue = new List<ComprobanteImpuestosTraslado>();
                List<ComprobanteImpuestosRetencion> comImpuestosRetencionesFinalValue = new List<ComprobanteImpuestosRetencion>();

                ImpuestosLocales implocCfdi = null;
                List<ImpuestosLocalesTrasladosLocales> impLocTrasladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
                List<ImpuestosLocalesRetencionesLocales> impLocRetencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();

                foreach (KeyValuePair<int, decimal> impuesto in totalImpuestos)
                {
                    //Información de columna en base de datos tipoImpuestos
                    DataTable tiposimpuesto = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + impuesto.Key);


                    // Codes with tax type "3" go to the local-tax list using the catalog
                    // percentage; the complement object is created on the first such code.
                    if (tiposimpuesto.Rows[0]["TIPO_IMP"].ToString() == "3") //Cambios para agregar Impuestos locales.
                    {
                        if (implocCfdi == null) implocCfdi = new ImpuestosLocales();

                        var impLocCfdi = new ImpuestosLocalesTrasladosLocales();
                        impLocCfdi.Importe = impuesto.Value;
                        impLocCfdi.ImpLocTrasladado = tiposimpuesto.Rows[0]["DES_IMP"].ToString();
                        // The catalog percentage becomes a fraction: POR_IMP 3 gives 0.03.
                        impLocCfdi.TasadeTraslado = Convert.ToDecimal( (tiposimpuesto.Rows[0]["POR_IMP"].ToString())) / 100 ;
                        impLocTrasladosLocales.Add(impLocCfdi);
                    }
                    else
                    {
                        //Se omiten los impuestos exentos y los impuestos integrados.
                        if (tiposimpuesto.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && Math.Abs(Convert.ToInt32(tiposimpuesto.Rows[0]["INTEGRA_IMP"])) != 1)
                        {
                            //Se pasan los datos por impuestos, siempre y cuando no se trate de los impuestos integrados.
                            ComprobanteImpuestosTraslado comImpuestosTraslado = new ComprobanteImpuestosTraslado();

                            // Reached only for codes whose type is not EXENTO and whose
                            // INTEGRA_IMP is neither 1 nor -1. CLAVE_CFDI must parse as a member
                            // of the enum, or Enum.Parse throws ArgumentException, which the
                            // handler does not catch.
                            comImpuestosTraslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), tiposimpuesto.Rows[0]["CLAVE_CFDI"].ToString());
                            switch (tiposimpuesto.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    comImpuestosTraslado.TipoFactor = "Tasa";
                                    break;
                                case "1":
                                    comImpuestosTraslado.TipoFactor = "Cuota";
                                    break;
                                case "9":
                                    comImpuestosTraslado.TipoFactor = String.Empty;
                                    break;
                            }
                            // The rate comes from the catalog percentage, not from the line's
                            // IMP1_ART or IMP2_ART.
                            comImpuestosTraslado.Tasa = Convert.ToDecimal(tiposimpuesto.Rows[0]["POR_IMP"]) / 100;
                            comImpuestosTraslado.Importe = impuesto.Value;
                            comImpuestosTraslados.Add(comImpuestosTraslado);
                        }
                    }
                }

                //Agrupar los impuestos y obtener sólo una fila por TipoImpuesto.
                comImpuestos.Traslados = comImpuestosTraladosFinalValue.ToArray();
                // Entries with the same tax and rate are merged into one row: two codes at 0.16
                // with 32.00 and 8.00 become one row of 40.00. A first occurrence with a negative
                // amount is not added.
                foreach (ComprobanteImpuestosTraslado cambio1 in comImpuestosTraslados)
                {
                    bool flag = false;
                    foreach (ComprobanteImpuestosTraslado cambio2 in comImpuestosTraladosFinalValue)
                    {
                        if(cambio2.Tasa.Equals(cambio1.Tasa) && cambio2.Impuesto.Equals(cambio1.Impuesto))
                        {
                            cambio2.Importe += cambio1.Importe;
                            flag = true;
                            break;
                        }
                    }

                    if (!flag && cambio1.Importe >= 0)
                    {
                        ComprobanteImpuestosTraslado comImpuestosTraslado = new ComprobanteImpuestosTraslado();
                        comImpuestosTraslado.Importe = cambio1.Importe;
                        comImpuestosTraslado.TipoFactor = cambio1.TipoFactor;
                        comImpuestosTraslado.Tasa = cambio1.Tasa;
                        comImpuestosTraslado.Impuesto = cambio1.Impuesto;
                        comImpuestosTraladosFinalValue.Add(comImpuestosTraslado);
                    }
                }

                // Replaces the empty array assigned before grouping with the grouped rows.
                comImpuestos.Traslados = comImpuestosTraladosFinalValue.ToArray();

                // Summed from the ungrouped list, rounding each entry to cents.
                comImpuestos.TotalImpuestosTrasladados = comImpuestosTraslados.Sum(P => Math.Round(P.Importe, 2));
                comImpuestos.TotalImpuestosTrasladadosSpecified = true;
                // Nothing in this method adds to the retention list, so retained taxes total 0 and
                // Retenciones becomes null just below.
                comImpuestos.TotalImpuestosRetenidos = comImpuestosRetenciones.Sum(P => Math.Round(P.Importe, 2));
                comImpuestos.TotalImpuestosRetenidosSpecified = true;
                
                comImpuestosRetencionesFinalValue = comImpuestosRetenciones;
                comImpuestos.Retenciones =   comImpuestosRetencionesFinalValue.ToArray();

                // Empty arrays are replaced with null so the voucher carries no empty tax nodes.
                if (comImpuestos.Traslados.Count().Equals(0)) comImpuestos.Traslados = null;
                if (comImpuestos.Retenciones.Count().Equals(0)) comImpuestos.Retenciones = null;
                cfdi.Impuestos = comImpuestos;

                Complemento complemento = new Complemento();
                // Local-tax entries are only added after implocCfdi is created, so it is non-null
                // whenever this block runs.
                if (impLocTrasladosLocales.Count > 0 || impLocRetencionesLocales.Count > 0) {
                    implocCfdi.TotaldeTraslados = impLocTrasladosLocales.Sum(P => P.Importe);
                    implocCfdi.TotaldeRetenciones = impLocRetencionesLocales.Sum(P => P.Importe);
                    implocCfdi.TrasladosLocales = impLocTrasladosLocales;
                    implocCfdi.RetencionesLocales = impLocRetencionesLocales;

                    complemento.Complementos.Add(implocCfdi);


                    cfdi.Complemento = complemento;
                }

                //Terminar Impuestos

                //Obtener Moneda
                qryPedidos = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                // Always reads currency code 1, whatever the ticket.
                DataTable RSM = Repository.FillRecordSet(qryPedidos);
                // Total is subtotal minus discount plus transferred minus retained taxes, to
                // cents: 200.00 - 20.00 + 28.80 - 0 = 208.80; local taxes are added on top when
                // present.
                cfdi.TotalFacturar = Math.Round(cfdi.SubTotal - dsc.TotalDescuento + cfdi.Impuestos.TotalImpuestosTrasladados - cfdi.Impuestos.TotalImpuestosRetenidos, 2);
                if (implocCfdi != null)
                    cfdi.TotalFacturar += Math.Round(implocCfdi.TotaldeTraslados - implocCfdi.TotaldeRetenciones, 2);

                cfdi.Moneda = RSM.Rows[0]["DES_MON"].ToString();
                cfdi.TipoDeCambio = Convert.ToDecimal(RSM.Rows[0]["TIP_CAM"]);
                // The catalog rate is passed to TomarTipoDeCambioDeArchivoIni, and its result
                // replaces it.
                cfdi.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(cfdi.TipoDeCambio);
                cfdi.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";
                cfdi.MetodoPago = c_MetodoPago.PUE;
                cfdi.MetodoDePago = c_MetodoPago.PUE.ToString();
                DataTable RSE;
                // The issuing place is read for company 1, not the ticket's COD_EMPRESA.
                qryPedidos = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
                RSE = Repository.FillRecordSet(qryPedidos);
                // No row, or an empty first column, gives "No Identificado" for both the postal
                // code and the place description.
                cfdi.LugarExpedicion = (!RSE.Rows.Count.Equals(0) && !RSE.Rows[0][0].Equals(String.Empty)) ? RSE.Rows[0]["CP_EMP"].ToString() ?? "" : "No Identificado";
                cfdi.LugarDeExpedicion = (!RSE.Rows.Count.Equals(0) && !RSE.Rows[0][0].Equals(String.Empty)) ? RSE.Rows[0]["DES_EXPED"].ToString() : "No Identificado";
                // CONF_CFDI is selected as an empty literal, so Confirmacion keeps its default.
                if (!dtVentas.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(String.Empty))
                    cfdi.Confirmacion = dtVentas.Rows[0]["CONF_CFDI"].ToString();
                cfdi.TipoMonedaAbrev = RSM.Rows[0]["ABREVIA"].ToString();

                // Totals of 2 or more get the upper-cased, plural currency name: "Peso Mexicano"
                // becomes "PESOS MEXICANOS", while a 1.50 total keeps the catalog text unchanged.
                if(cfdi.TotalFacturar >= 2)
                    cfdi.Moneda = cfdi.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
                cfdi.NotaFactura = dtVentas.Rows[0]["NOTA"].ToString();
                List<string> notaDeVentas = new List<string>();
                cfdi.NotaDeVentas = notaDeVentas;

                Cursor.Current = Cursors.Default;

                // Runs after the total is computed, so dropping the tax node for T, P and N leaves
                // TotalFacturar including those taxes.
                switch (cfdi.TipoDeComprobante)
                {
                    case "T":
                    case "P":
                        cfdi.CondicionesDePago = null;
                        cfdi.Impuestos = null;
                        cfdi.FormaPago = null;
                        cfdi.MetodoDePago = null;
                        break;
                    case "N":
                        cfdi.CondicionesDePago = null;
                        cfdi.Impuestos = null;
                        break;
                }
                // Guarantees a non-null Complemento on every normal return, even without local
                // taxes.
                if (cfdi.Complemento == null) cfdi.Complemento = new Complemento();
            }
            catch (ErrorCfdiException ex)
            {
                // Only ErrorCfdiException becomes an error code of "1" and a message; the request
                // is returned with whatever was filled in before the throw, and other exceptions
                // propagate to the caller.
                cfdi.CodigoErrorMsj = "1";
                cfdi.ErrorMsj = ex.Message;
            }
            return cfdi;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal: "A'B" becomes
        /// "A''B"; null becomes an empty string and DBNull.Value turns into one through ToString.
        /// </summary>
        private static string EscaparValorSql(object valor)
        {
            return valor == null ? String.Empty : valor.ToString().Replace("'", "''");
        }
        #endregion
    }
}
