/*
 * Turns a stored sales ticket into a version 4 CFDi request by reading the ticket header, its
 * lines, the customer, the tax catalog and the customs records through Repository queries. The
 * ticket lines become concepts, each with its own taxes and customs numbers. While they are built,
 * every tax amount is added to a dictionary keyed by tax code. That dictionary then feeds the
 * document-level transfer taxes and the local-tax complement, and the total is recomputed from the
 * subtotal, the discount and these taxes. Folio, type and series are defined before the lines are
 * read, and fields are cleared by document type last. A credit ticket returns null, and an
 * ErrorCfdiException returns the request with its error fields filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Data;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        /// <summary>
        /// Metodo que genera CFDi de tipo TRASLADO.
        /// </summary>
        public CFDiRequestV4 GenerarTickets_PACIFIC(string strFolioTicket, bool bDescuentoDesglosado, bool desglozarIEPS)
        {
            // Maps each tax code (COD1_IMP or COD2_IMP) to the sum of its rounded line amounts
            // across all concepts. Integrated taxes are included. It is read after the line loop
            // to build the document tax nodes.
            IDictionary<int, decimal> listaImpuestos = new Dictionary<int, decimal>();
            // Created outside the try block so that the catch can write the error fields into it
            // and the same object is returned.
            CFDiRequestV4 emisionCFDi = new CFDiRequestV4();
            try
            {
                // Loads the ticket header. USO_CFDI and CONF_CFDI are constants in the query, so
                // the use code and the confirmation come out the same for every ticket.
                DataTable tabla = Repository.FillRecordSet("SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_REG, HORA_REG, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, 'P01' AS USO_CFDI, '' AS CONF_CFDI FROM tblGralVentas WHERE REF_DOC = '" + EscaparSql(strFolioTicket) + "'");
                ParametrosGenerales parametros = Repository.GetEmpresaParametrosGenerales();
                // No header row for the folio is the first failure. It is reported through the
                // catch, not thrown to the caller.
                if (tabla.Rows.Count == 0)
                {
                    throw new ErrorCfdiException("No hay registros en ticket: " + strFolioTicket);
                }
                else
                {

                    // Prod is fixed at "1", so every Definir call below gets that value, and the
                    // payment-form fallback further down always applies when no payment rows are
                    // found.
                    string Prod = "1";

                    decimal vSubTotal = 0;
                    // The wait cursor is reset to Default only near the end of the success path.
                    Cursor.Current = Cursors.WaitCursor;
                    //Numero de Folio
                    DefinirNumeroDelFolio(emisionCFDi, Prod, strFolioTicket, 0);
                    //Tipo de Precomprobante
                    DefinirPrecomprobante(emisionCFDi);
                    //Definicion del Tipo de Precomprobante
                    DefinirTipoPrecomprobante(emisionCFDi, Prod);
                    //Definición de la serie
                    DefinirSerie(emisionCFDi, strFolioTicket, "");

                    // Reads CREDITO again for the same folio. Row 0 exists because the header
                    // query above already found rows.
                    string sQuery = "SELECT CREDITO FROM tblGralVentas WHERE REF_DOC = '" + EscaparSql(strFolioTicket) + "';";
                    DataTable grid = Repository.FillRecordSet(sQuery);
                    // Any positive credit amount makes the method return null instead of a
                    // request. Callers must handle that separately from the error fields.
                    if (Convert.ToDecimal(grid.Rows[0][0].ToString()) > 0)
                        return null;

                    //Se obtiene la forma de pago
                    sQuery = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                            "FROM (tblNotasporFactura JOIN tblAuxCaja) " + "            JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " + "WHERE tblAuxCaja.REF_DOC = '" + EscaparSql(strFolioTicket) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                    // The query sums IMP_MBA per CLAVE_SAT and sorts by the sum in descending
                    // order, so row 0 is the payment form that covered the most money. For
                    // example, 300 in one form and 100 in another picks the first.
                    DataTable formaPago = Repository.FillRecordSet(sQuery);
                    // Starts empty so that the check below can tell whether either branch supplied
                    // a key.
                    emisionCFDi.FormaPago = String.Empty;

                    // Because Prod is always "1", this branch runs whenever the payment query
                    // returns no rows and takes the literal key from a one-row SELECT.
                    if (Prod.Equals("1") && formaPago.Rows.Count.Equals(0))
                    {
                        sQuery = "SELECT '01' AS CLAVE_SAT";
                        formaPago = Repository.FillRecordSet(sQuery);
                        emisionCFDi.FormaPago = formaPago.Rows[0]["CLAVE_SAT"].ToString();
                    }
                    else
                    if ((formaPago.Rows.Count > 0))
                    {
                        emisionCFDi.FormaPago = formaPago.Rows[0]["CLAVE_SAT"].ToString();
                    }

                    // An empty key becomes 99, for example when the top row had no CLAVE_SAT.
                    if (emisionCFDi.FormaPago.Trim().Equals(string.Empty)) emisionCFDi.FormaPago = "99";

					string sErrorMsj = "";

                    //Definición de condiciones de pago
                    emisionCFDi.CondicionesDePago = "A 0 DIAS";

                    // Collects the sum of the per-line discounts when discounts are broken out. It
                    // is subtracted again when the total is recomputed.
                    Descuento descuentoV = new Descuento();
                    descuentoV.TotalDescuento = 0;
                    descuentoV.MotivoDescuento = "DESCUENTO";
                    //Total Facturar
                    emisionCFDi.TotalFacturar = Convert.ToDecimal(tabla.Rows[0]["TOT_DOC"].ToString());
                    string sQuery2 = string.Empty;
                    string strClave = string.Empty;
                    decimal vSubTotal2 = 0;
                    decimal vDescuento = 0;

                    string strCveEAN = string.Empty;
                    string strConcepto = "No se pudo enviar ticket.";
                    // Chooses the unit text of each concept: 1 uses the unit description and any
                    // other value uses the unit code.
                    short nTicket = parametros.FacturaDescripcionUnidad;

                    sQuery2 = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + EscaparSql(tabla.Rows[0]["COD_CLI"]) + "'" +
                         "";

                    DataTable tabla2 = Repository.FillRecordSet(sQuery2);
                    // Strips spaces, hyphens and underscores from the client RFC. The receptor
                    // block below applies the same normalisation to the RFC it reads itself.
                    strClave = tabla2.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                    sQuery2 = "SELECT COUNT(*) AS Contador FROM tblRenVentas WHERE REF_DOC ='" + EscaparSql(strFolioTicket) + "'";
                    int nGetRow = Repository.ExecuteScalar<int>(sQuery2);

                    // The left joins keep a ticket line even when its article or unit is missing
                    // from the catalogs. In that case COD1_ART_CAT or COD_UND_CAT comes back
                    // empty, which the loop rejects.
                    DataTable productOfVentas = Repository.FillRecordSet("SELECT 0 AS IMPINT_REN,tblCatArticulos.COD1_ART AS COD1_ART_CAT,tblCatUnidades.COD_UND AS COD_UND_CAT,tblCatArticulos.CVE_CFDI AS CVEART_CFDI, tblRenVentas.* ,tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI FROM (tblRenVentas LEFT JOIN tblCatArticulos ON tblRenVentas.COD1_ART = tblCatArticulos.COD1_ART) LEFT JOIN tblCatUnidades ON tblRenVentas.COD_UND = tblCatUnidades.COD_UND WHERE REF_DOC='" + EscaparSql(strFolioTicket) + "'");

                    sQuery2 = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + EscaparSql(strFolioTicket) + "' AND TIPO = 'NVEN'";
                    // The customs records for the folio are loaded once here and are filtered per
                    // article inside the loop.
                    DataTable pedimentos = Repository.FillRecordSet(sQuery2);

                    List<ConceptoV4> listaConceptos = new List<ConceptoV4>();

                    if (productOfVentas.Rows.Count > 0)
                    {
                        foreach (DataRow row in productOfVentas.Rows)
                        {
                            GC.GetTotalMemory(true);
                            // A line whose article or unit is not in the catalog aborts the whole
                            // ticket with the generic message.
                            if (row["COD1_ART_CAT"].ToString() == "" || row["COD_UND_CAT"].ToString() == "")
                            {
                                throw new ErrorCfdiException(strConcepto);
                            }

                            //Unidad de Medida
                            strCveEAN = row["UND_CFDI"].ToString();
                            ConceptoV4 concepto = new ConceptoV4();
                            decimal dImpuestoU = 0;
                            decimal pesoU = 0;

                            // Both tax codes of the line must exist in tblImpuestos. Either
                            // missing one aborts the ticket with the generic message.
                            int nImpuesto = Convert.ToInt32(row["COD1_IMP"].ToString());
                            int nImpuesto2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                            DataTable impuesto1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + nImpuesto);
                            DataTable impuesto2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + nImpuesto2);
                            if (impuesto1.Rows.Count == 0 || impuesto2.Rows.Count == 0)
                            {
                                throw new ErrorCfdiException(strConcepto);
                            }

                            // For T or P documents with a broken-out discount, the unit value is
                            // rebuilt from before the discount. With IEPS broken out, PCIO_VEN 90
                            // and DCTO_GRAL 10 give 90 / 90 * 100 = 100. DCTO_GRAL of 100 uses
                            // the pre-discount amount per unit instead.
                            if ((emisionCFDi.TipoDeComprobante == "T" || emisionCFDi.TipoDeComprobante == "P") && bDescuentoDesglosado)
                            {
                                // The branch on DCTO_GRAL of 100 also keeps the other formula from
                                // dividing by 100 - 100 = 0.
                                if (!desglozarIEPS || Convert.ToDecimal(row["DCTO_GRAL"]) == 100)
                                    pesoU = Convert.ToDecimal(row["IMP_SINDESC"]) / Convert.ToDecimal(row["CAN_ART"].ToString());
                                else
                                    pesoU = (Convert.ToDecimal(row["PCIO_VEN"])
                                            / (100 - Convert.ToDecimal(row["DCTO_GRAL"]))) * 100;

                                // dImpuestoU takes IMPINT_REN only when both taxes have
                                // INTEGRA_IMP "0". In every other case it stays 0 and nothing is
                                // deducted from the discount base.
                                if (impuesto1.Rows[0][0].ToString() != "0" || impuesto2.Rows[0][0].ToString() != "0")
                                {

                                }
                                else
                                {
                                    dImpuestoU = Convert.ToDecimal(row["IMPINT_REN"]);
                                }

                                // The discount is a percentage of the pre-discount amount. For
                                // example, IMP_SINDESC 200, dImpuestoU 0 and DCTO_GRAL 10 give
                                // round(200 * 10 / 100, 2) = 20.
                                vDescuento = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - dImpuestoU) * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);
                                // In this branch the concept amount is the pre-discount amount,
                                // and the discount is carried separately in concepto.Descuento.
                                concepto.Importe = Convert.ToDecimal(row["IMP_SINDESC"]);
                            }
                            else
                            {
                                pesoU = Convert.ToDecimal(row["PCIO_VEN"]);

                                if (impuesto1.Rows[0][0].ToString() != "0" || impuesto2.Rows[0][0].ToString() != "0")
                                {

                                }
                                else
                                {
                                    dImpuestoU = Convert.ToDecimal(row["IMPINT_REN"]);
                                }

                                vDescuento = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - dImpuestoU) * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);
                                // Here the amount is rebuilt as unit price times quantity and
                                // rounded through double. For example, PCIO_VEN 12.5 and CAN_ART 3
                                // give 37.50.
                                concepto.Importe = (decimal)Math.Round((double)pesoU * Convert.ToDouble(row["CAN_ART"]), 2);
                            }

                            // A zero unit value is replaced by a tiny positive one after Importe
                            // has been set. The returns deduction and the zero-amount
                            // recalculation below then use this replaced value.
                            if (pesoU == 0) pesoU = (decimal)0.000001;
                            concepto.ValorUnitario = pesoU;

                            if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                            {
                                // Returned units are deducted at the unit value. For example, a
                                // unit value of 50 and CAN_DEV 1 take 50.00 off the amount.
                                concepto.Importe -= Math.Round(pesoU * Convert.ToDecimal(row["CAN_DEV"]), 2);
                            }

                            vSubTotal += Math.Round(concepto.Importe, 2);
                            //Si el importe es cero, se vuelve a calcular
                            if (concepto.Importe == 0)
                            {
                                // When the amount is zero it is recomputed without rounding. With
                                // a unit value forced to 0.000001 and CAN_ART 3 it becomes
                                // 0.000003.
                                vSubTotal += pesoU * Convert.ToDecimal(row["CAN_ART"]);
                                concepto.Importe = pesoU * Convert.ToDecimal(row["CAN_ART"]);
                            }

                            sQuery = @"SELECT DESC_ART FROM tblNVDescripciones WHERE FOLIO_NV = '" + EscaparSql(strFolioTicket) + "' AND COD_ART = '" + EscaparSql(row["COD1_ART"])
                                        + "' AND NUM_MOV = " + row["NUM_MOV"];
                            var DescripcionNotaVentas = Repository.FillRecordSet(sQuery);
                            // A custom description is used only when exactly one row matches
                            // folio, article and movement. Zero or several matches fall back to
                            // the catalog description.
                            if (DescripcionNotaVentas.Rows.Count == 1)
                                concepto.Descripcion = DescripcionNotaVentas.Rows[0]["DESC_ART"].ToString();
                            else
                            {
                                concepto.Descripcion = row["DES1_ART"].ToString();
                                if (row["NUM_LOT"].ToString() != string.Empty)
                                    concepto.Descripcion += " -- No. Lote: " + row["NUM_LOT"].ToString();
                                // The expiry date is appended only when FEC_CAD is present and
                                // later than 1800-01-01, so placeholder dates are left out.
                                if (row["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(row["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                                    concepto.Descripcion += " -- Fecha de caducidad: " + String.Format("{0:dd/MMM/yyyy}", row["FEC_CAD"]);
                            }

                            concepto.ClaveProdServ = row["CVEART_CFDI"].ToString();
                            concepto.ClaveDeUnidad = row["CVE_CFDI"].ToString();

                            //Unidad en cfdi
                            if (nTicket == 1)
                                concepto.Unidad = row["DES_UND"].ToString().Length > 20 ? row["DES_UND"].ToString().Substring(0, 20) 
                                                : row["DES_UND"].ToString();
                            else
                                concepto.Unidad = row["COD_UND"].ToString();

                            // A unit equivalence other than 1 is appended rounded, for example
                            // EQV_UND 12 adds " (12)". Math.Round on a decimal rounds halves to
                            // even, so 2.5 shows as 2.
                            if (Convert.ToDecimal(row["EQV_UND"]) != 1)
                                concepto.Unidad += " (" + Math.Round(Convert.ToDecimal(row["EQV_UND"])) + ")";

                            // The reported quantity is net of returns, so CAN_ART 4 with CAN_DEV 1
                            // sends 3. This net value also prorates the tax amounts below.
                            concepto.Cantidad = Convert.ToDecimal(row["CAN_ART"].ToString());
                            //Se restan las devoluciones antes de mandar la cantidad en el CFDi
                            if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                            {
                                concepto.Cantidad -= Convert.ToDecimal(row["CAN_DEV"]);
                            }

                            sQuery2 = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparSql(row["COD1_ART"]) + "' AND COD_UND = '" + EscaparSql(row["COD_UND"]) + "'";
                            DataTable verificarEAN = Repository.FillRecordSet(sQuery2);
                            // The barcode for the article and unit becomes the concept key. The
                            // article code is used when there is no row or the barcode is an empty
                            // string.
                            concepto.Clave = (verificarEAN.Rows.Count.Equals(0) || verificarEAN.Rows[0][0].Equals(string.Empty)) ? row["COD1_ART"].ToString() : verificarEAN.Rows[0]["COD_BARRAS"].ToString();

                            // Spreads the line discount over the units. A zero quantity keeps the
                            // whole discount, which avoids a division by zero. For example, a
                            // discount of 20 over 4 units with a unit value of 100 and IMP1_ART 16
                            // gives 95 + 15.20 = 110.20.
                            decimal vDescuentoU = Convert.ToDecimal(row["CAN_ART"]) != 0 ? vDescuento / Convert.ToDecimal(row["CAN_ART"]) : vDescuento;
                            concepto.ValorUnitarioConImpuesto = (concepto.ValorUnitario - vDescuentoU) +
                                                                ((concepto.ValorUnitario - vDescuentoU) * Convert.ToDecimal(row["IMP1_ART"]) / 100);
                            decimal vDescuento2 = vDescuento;

                            //Solo en caso de que sea desglosado
                            if ((bDescuentoDesglosado)
                                && (vDescuento2 > 0))
                            {
                                //Se acumulan 
                                concepto.Descuento += vDescuento2;

                                //La suma de todos los descuentos de los conceptos se guarda como descuento global
                                descuentoV.TotalDescuento += concepto.Descuento;
                            }

                            // The subtotal sent in the CFDi is the sum of these concept amounts,
                            // plus any integrated second tax added below.
                            vSubTotal2 += concepto.Importe;

                            // Used only to ask whether a tax code is integrated, which decides
                            // whether the tax is listed on the concept.
                            Repository repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
                            List<ImpuestoConcepto> itemTaxes = new List<ImpuestoConcepto>();

                            //Impuesto 1
                            int nImp1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                            DataTable resultadosImp1 = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD1_IMP"].ToString());

                            // Taxes of type 3 (local) get no concept entry and are not added to
                            // the dictionary in this block.
                            if (resultadosImp1.Rows[0]["TIPO_IMP"].ToString() != "3")//Diferente a Impuesto Local
                            {
                                ImpuestoConcepto dconcepto = new ImpuestoConcepto();


                                // With a broken-out discount the base is the pre-discount amount
                                // less the line discount less IMPINT_REN. For example, 200 - 20 -
                                // 0 = 180.
                                if (bDescuentoDesglosado)
                                    dconcepto.Base = (Convert.ToDecimal(row["IMP_SINDESC"]) - concepto.Descuento) - Convert.ToDecimal(row["IMPINT_REN"]);
                                else
                                    dconcepto.Base = concepto.Importe - Convert.ToDecimal(row["IMPINT_REN"]);
                                
                                // A concept whose amount rounds to zero uses its unit value as the
                                // base instead.
                                if (Math.Round(concepto.Importe, 2).Equals(0))
                                    dconcepto.Base = concepto.ValorUnitario;

                                dconcepto.Base = Math.Round(dconcepto.Base, 6);
                                dconcepto.ClaveImpuesto = resultadosImp1.Rows[0]["CLAVE_CFDI"].ToString();
                                dconcepto.Tipo = TipoImpuestos.Traslado;
                                // Only EN_IMPORTE values "0", "1" and "9" set a factor type. Any
                                // other value leaves TipoFactor as the object holds it.
                                switch (resultadosImp1.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0":
                                        dconcepto.TipoFactor = "Tasa";
                                        break;
                                    case "1":
                                        dconcepto.TipoFactor = "Cuota";
                                        break;
                                    case "9":
                                        dconcepto.TipoFactor = string.Empty;
                                        break;
                                }

                                // The catalog stores the rate as a percentage, so IMP1_ART 16
                                // becomes a rate of 0.16.
                                dconcepto.Tasa = Convert.ToDecimal(row["IMP1_ART"]) / 100;
                                dconcepto.Importe = Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);
                                if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                    dconcepto.Importe = Math.Round(concepto.Cantidad * (dconcepto.Importe / Convert.ToDecimal(row["CAN_ART"])), 2);

                                // The dictionary total for the code grows by the rounded amount
                                // whether or not the tax is integrated. Integrated taxes are
                                // filtered out later by INTEGRA_IMP.
                                if (!listaImpuestos.ContainsKey(nImp1))
                                    listaImpuestos.Add(nImp1, Math.Round(dconcepto.Importe, 2));
                                else
                                    listaImpuestos[nImp1] += Math.Round(dconcepto.Importe, 2);

                                //Si el impuesto no está integrado, se añade a la lista. de lo contrario, no aparece el impuesto
                                if (!(repo.EsImpuestoIntegrado(nImp1) > 0))
                                    itemTaxes.Add(dconcepto);
                            }
                            // Both branches set the flag on the same test, so the second tax is
                            // processed exactly when IMP2_ART is positive, whether or not its code
                            // is already in the dictionary.
                            bool bFlag = false;
                            int nImp2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                            if (!listaImpuestos.ContainsKey(nImp2))
                            {
                                if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                                {
                                    bFlag = true;
                                }
                            }
                            else
                            {
                                if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                                {
                                    bFlag = true;
                                }
                            }

                            if (bFlag)
                            {

                                resultadosImp1.Clear();
                                // Reuses the variable for the second tax row. Row 0 exists because
                                // impuesto2 was checked earlier for the same code.
                                resultadosImp1 = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD2_IMP"].ToString());
                                //El impuesto 2 puede estar integrado o no
                                if (resultadosImp1.Rows[0]["TIPO_IMP"].ToString() != "3")//Diferente a Impuesto Local
                                {
                                    ImpuestoConcepto dconcepto2 = new ImpuestoConcepto();

                                    // The second tax base always starts from the pre-discount
                                    // amount less the concept discount. It does not subtract
                                    // IMPINT_REN and does not depend on whether discounts are
                                    // broken out.
                                    dconcepto2.Base = (Convert.ToDecimal(row["IMP_SINDESC"]) - concepto.Descuento);
                                    
                                    if (Math.Round(concepto.Importe, 2).Equals(0))
                                        dconcepto2.Base = concepto.ValorUnitario;

                                    dconcepto2.Base = Math.Round(dconcepto2.Base, 6);
                                    dconcepto2.ClaveImpuesto = resultadosImp1.Rows[0]["CLAVE_CFDI"].ToString();
                                    dconcepto2.Tipo = TipoImpuestos.Traslado;
                                    switch (resultadosImp1.Rows[0]["EN_IMPORTE"].ToString())
                                    {
                                        case "0":
                                            dconcepto2.TipoFactor = "Tasa";
                                            break;
                                        case "1":
                                            dconcepto2.TipoFactor = "Cuota";
                                            break;
                                        case "9":
                                            dconcepto2.TipoFactor = string.Empty;
                                            break;
                                    }

                                    // Rate and amount follow the same rules as the first tax: the
                                    // percentage is divided by 100 and the amount is prorated to
                                    // the net quantity when there are returns.
                                    dconcepto2.Tasa = Convert.ToDecimal(row["IMP2_ART"]) / 100;
                                    dconcepto2.Importe = Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);
                                    if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                        dconcepto2.Importe = Math.Round(concepto.Cantidad * (dconcepto2.Importe / Convert.ToDecimal(row["CAN_ART"])), 2);

                                    //añade el impuesto 2 al diccionario
                                    if (!listaImpuestos.ContainsKey(nImp2))
                                    {
                                        listaImpuestos.Add(nImp2, Math.Round(dconcepto2.Importe, 2));
                                    }
                                    else
                                    {
                                        listaImpuestos[nImp2] += Math.Round(dconcepto2.Importe, 2);
                                    }

                                    // An integrated second tax is left off the concept, and its
                                    // amount is added to the subtotal instead.
                                    if (!(repo.EsImpuestoIntegrado(nImp2) > 0))
                                        itemTaxes.Add(dconcepto2);
                                    else
                                        vSubTotal2 += dconcepto2.Importe; //Suma el impuesto integrado al subtotal cuando el impuesto está INTEGRADO
                                }
                            }
                            // The tax list is assigned only when it has entries, so a concept
                            // without listed taxes keeps whatever Impuestos value it already had.
                            if (itemTaxes.Count() > 0)
                                concepto.Impuestos = itemTaxes;

                            // Customs records are matched by article code. Two lines with the same
                            // article therefore both carry every customs number for that article.
                            IEnumerable<DataRow> pedimentosFiltrados = pedimentos.AsEnumerable().Where(row1 => row1.Field<string>("COD_ART") == row["COD1_ART"].ToString());
                            var pedimentosList = new List<InformacionAduanal>();

                            if (pedimentosFiltrados.Any())
                            {
                                DataTable pedimentosDT = pedimentosFiltrados.CopyToDataTable();

                                foreach (DataRow rowP in pedimentosDT.Rows)
                                {
                                    InformacionAduanal pedi = new InformacionAduanal();
                                    pedi.NumeroPedimento = rowP["PEDIMENTO"].ToString();
                                    pedimentosList.Add(pedi);
                                }
                            }

                            // Assigned even when empty, so each concept gets a list object and
                            // never relies on a default.
                            concepto.InformacionDeAduana = pedimentosList;

                            listaConceptos.Add(concepto);
                        }

                        emisionCFDi.Conceptos = listaConceptos;
                    }
                    else
                    {
                        // A ticket with no line rows is rejected with the same generic message as
                        // a missing catalog entry.
                        throw new ErrorCfdiException(strConcepto);
                    }

                    // The discount node is sent only when discounts are broken out and the sum is
                    // positive. It is rounded to 2 decimals, for example 20.004 becomes 20.00.
                    if (descuentoV.TotalDescuento > 0 && bDescuentoDesglosado)
                    {
                        descuentoV.TotalDescuento = Math.Round(descuentoV.TotalDescuento, 2);
                        emisionCFDi.InformacionDeDescuento = descuentoV;
                    }
                    else
                        emisionCFDi.InformacionDeDescuento = null;

                    if (bDescuentoDesglosado)
                    {
                        emisionCFDi.SubTotal = vSubTotal2;
                    }
                    else
                    {
                        emisionCFDi.SubTotal = vSubTotal2;
                    }

                    sErrorMsj = "";

                    // The provider name passed with the connection string depends on whether the
                    // repository creates an OleDb connection. Otherwise the Odbc provider name is
                    // used.
                    emisionCFDi.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, 
                                                                        Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc",
                                                                        tabla.Rows[0]["COD_EMPRESA"].ToString());

                    string sQueryAux = string.Empty;
                    // The inner joins need the client's city, state and country to exist. If any
                    // is missing, no row comes back and reading row 0 below fails.
                    sQueryAux = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes " +
                                "INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID " +
                                "INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST " +
                                "INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS " +
                                "WHERE COD_CLI = '" + EscaparSql(tabla.Rows[0]["COD_CLI"]) + "'";

                    DataTable dsAux = Repository.FillRecordSet(sQueryAux);

                    ReceptorV4 receptor = new ReceptorV4
                    {
                        RazonSocial = dsAux.Rows[0]["NOM_CLI"].ToString(),
                        RFC = dsAux.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", ""),
                        Email = string.Empty
                    };

                    // A receptor whose NOM_PAIS is anything but "MEX" is marked as foreign and
                    // gets its tax id from RIF_CFDI.
                    if (!dsAux.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
                    {
                        receptor.PaisResidencia = dsAux.Rows[0]["NOM_PAIS"].ToString();
                        receptor.ClaveTributariaExterior = dsAux.Rows[0]["RIF_CFDI"].ToString();
                    }

                    // Comes from the constant column of the header query, so every ticket gets the
                    // same use code.
                    receptor.UsoCFDi = tabla.Rows[0]["USO_CFDI"].ToString();

                    // An empty postal code or interior number is sent as null, and an empty
                    // municipality falls back to the city name for Localidad.
                    receptor.Domicilio = new DomicilioFiscal
                    {
                        Calle = dsAux.Rows[0]["CALL_NUM"].ToString(),
                        CodigoPostal = string.IsNullOrEmpty(dsAux.Rows[0]["COP_CLI"].ToString()) ? null : dsAux.Rows[0]["COP_CLI"].ToString(),
                        Colonia = dsAux.Rows[0]["COL_CLI"].ToString(),
                        Ciudad = dsAux.Rows[0]["DES_CID"].ToString(),
                        Localidad = string.IsNullOrEmpty(dsAux.Rows[0]["MUN_CID"].ToString()) ? dsAux.Rows[0]["DES_CID"].ToString() : dsAux.Rows[0]["MUN_CID"].ToString(),
                        EntidadFederativa = dsAux.Rows[0]["DES_EST"].ToString(),
                        Pais = dsAux.Rows[0]["DES_PAIS"].ToString(),
                        NumeroExterior = dsAux.Rows[0]["NUM_EXT"].ToString(),
                        NumeroInterior = string.IsNullOrEmpty(dsAux.Rows[0]["NUM_INT"].ToString()) ? null : dsAux.Rows[0]["NUM_INT"].ToString()
                    };

                    emisionCFDi.Receptor = receptor;

                    // Retention and local-retention lists are created, but nothing in this method
                    // adds to them, so their totals come out as 0.
                    ComprobanteImpuestos impuestos = new ComprobanteImpuestos();
                    decimal vImpuestos = 0;
                    var impuestosTraslado = new List<ComprobanteImpuestosTraslado>();
                    var impuestosRetencion = new List<ComprobanteImpuestosRetencion>();
                    //Hay que sumar importes de impuestos
                    List<ComprobanteImpuestosTraslado> traslados = new List<ComprobanteImpuestosTraslado>();
                    List<ComprobanteImpuestosRetencion> retenciones = new List<ComprobanteImpuestosRetencion>();

                    ImpuestosLocales impuestosLocales = null;
                    List<ImpuestosLocalesTrasladosLocales> trasladosL = new List<ImpuestosLocalesTrasladosLocales>();
                    List<ImpuestosLocalesRetencionesLocales> retencionesL = new List<ImpuestosLocalesRetencionesLocales>();

                    // Turns each dictionary entry into either a local transfer or a federal
                    // transfer, using the catalog row of that tax code.
                    foreach (var impuesto in listaImpuestos)
                    {
                        DataTable dtImpuesto = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + impuesto.Key.ToString());

                        //De la lista de impuestos cargada de los conceptos, se cargan al CFDi
                        //Seccion de Impuestos
                        if (dtImpuesto.Rows[0]["TIPO_IMP"].ToString() == "3")//Impuesto local
                        {
                            if (impuestosLocales == null)
                                impuestosLocales = new ImpuestosLocales();

                            ImpuestosLocalesTrasladosLocales itl = new ImpuestosLocalesTrasladosLocales();
                            itl.Importe = impuesto.Value;
                            itl.ImpLocTrasladado = dtImpuesto.Rows[0]["DES_IMP"].ToString();
                            itl.TasadeTraslado = Convert.ToDecimal(dtImpuesto.Rows[0]["POR_IMP"].ToString()) / 100;
                            trasladosL.Add(itl);

                        }
                        else
                        {
                            // Exempt taxes and taxes with INTEGRA_IMP of 1 or -1 are left out of
                            // the document transfers, even though their amounts were summed in the
                            // dictionary.
                            if (!(dtImpuesto.Rows[0]["DES_TIPO"].ToString() == "EXENTO" || Math.Abs(Convert.ToInt32(dtImpuesto.Rows[0]["INTEGRA_IMP"])).Equals(1)))
                            {
                                ComprobanteImpuestosTraslado impT = new ComprobanteImpuestosTraslado();

                                // Enum.Parse throws an ArgumentException when CLAVE_CFDI does not
                                // match a member name. The catch below does not handle that
                                // exception.
                                impT.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto),
                                                                                                dtImpuesto.Rows[0]["CLAVE_CFDI"].ToString());

                                switch (dtImpuesto.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0":
                                        impT.TipoFactor = "Tasa";
                                        break;
                                    case "1":
                                        impT.TipoFactor = "Cuota";
                                        break;
                                    case "9":
                                        impT.TipoFactor = string.Empty;
                                        break;
                                }

                                // The document rate comes from the catalog POR_IMP, not from the
                                // line rate IMP1_ART or IMP2_ART.
                                impT.Tasa = Convert.ToDecimal(dtImpuesto.Rows[0]["POR_IMP"]) / 100;
                                impT.Importe = impuesto.Value;
                                traslados.Add(impT);
                            }
                        }
                    }

                    impuestos.Traslados = impuestosTraslado.ToArray();

                    //Saca los totales de los impuestos
                    foreach (var item in traslados)
                    {
                        bool found = false;
                        foreach (var impuest in impuestosTraslado)
                        {
                            if ((impuest.Tasa.Equals(item.Tasa)) &&
                                (impuest.Impuesto).Equals(item.Impuesto))
                            {
                                impuest.Importe += item.Importe;
                                found = true;
                                break;
                            }
                        }
                        if (!found && item.Importe >= 0)
                            impuestosTraslado.Add(new ComprobanteImpuestosTraslado
                            {
                                Importe = item.Importe,
                                TipoFactor = item.TipoFactor,
                                Tasa = item.Tasa,
                                Impuesto = item.Impuesto
                            });
                    }

                    impuestos.Traslados = impuestosTraslado.ToArray();

                    // The total adds the rounded amount of each unmerged transfer in traslados,
                    // not of the merged entries.
                    impuestos.TotalImpuestosTrasladados = traslados.Sum(P => Math.Round(P.Importe, 2));
                    impuestos.TotalImpuestosTrasladadosSpecified = true;

                    // The retention list is never filled in this method, so this total is 0.
                    impuestos.TotalImpuestosRetenidos = impuestosRetencion.Sum(P => Math.Round(P.Importe, 2));
                    impuestos.TotalImpuestosRetenidosSpecified = true;

                    retenciones = impuestosRetencion;

                    impuestos.Retenciones = retenciones.ToArray();

                    // Empty arrays become null, so no empty tax nodes are sent.
                    if (impuestos.Traslados.Count().Equals(0)) impuestos.Traslados = null;
					if (impuestos.Retenciones.Count().Equals(0)) impuestos.Retenciones = null;

                    emisionCFDi.Impuestos = impuestos;
                    
                    Complemento ComplementoApply = new Complemento();


                    // The complement is attached only when local taxes exist. impuestosLocales is
                    // non-null here because local transfers are the only thing ever added to these
                    // lists.
                    if(trasladosL.Count() > 0 || retencionesL.Count() > 0)
                    {
                        impuestosLocales.TotaldeTraslados = trasladosL.Sum(P => P.Importe);
                        impuestosLocales.TotaldeRetenciones = retencionesL.Sum(P => P.Importe);
                        impuestosLocales.TrasladosLocales = trasladosL;
                        impuestosLocales.RetencionesLocales = retencionesL;
                        ComplementoApply.Complementos.Add(impuestosLocales);

                        emisionCFDi.Complemento = ComplementoApply;

                    }


                    //Total por Artículos, menos descuentos y mas impuestos
                    emisionCFDi.TotalFacturar = Math.Round(emisionCFDi.SubTotal - descuentoV.TotalDescuento
                        + emisionCFDi.Impuestos.TotalImpuestosTrasladados - emisionCFDi.Impuestos.TotalImpuestosRetenidos, 2);


                    if(impuestosLocales != null)
                        emisionCFDi.TotalFacturar += Math.Round(impuestosLocales.TotaldeTraslados - impuestosLocales.TotaldeRetenciones, 2);
                    //Moneda
                    sQueryAux = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                    DataTable TBMonedas = Repository.FillRecordSet(sQueryAux);
                    emisionCFDi.Moneda = TBMonedas.Rows[0]["DES_MON"].ToString();
                    emisionCFDi.TipoDeCambio = Convert.ToDecimal(TBMonedas.Rows[0]["TIP_CAM"]);
                    emisionCFDi.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(emisionCFDi.TipoDeCambio);
                    emisionCFDi.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";

                    // The payment method is fixed to PUE, both as the enum value and as its name.
                    emisionCFDi.MetodoPago = c_MetodoPago.PUE;
                    emisionCFDi.MetodoDePago = c_MetodoPago.PUE.ToString();


                    //Lugar de Expedición
                    sQueryAux = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
                    DataTable tbEmpresa = Repository.FillRecordSet(sQueryAux);
                    // When no company row exists or CP_EMP equals an empty string, both the place
                    // and the place description become "No Identificado".
                    emisionCFDi.LugarExpedicion = tbEmpresa.Rows.Count != 0 && !tbEmpresa.Rows[0][0].Equals(String.Empty) ? tbEmpresa.Rows[0]["CP_EMP"].ToString() : "No Identificado";
                    emisionCFDi.LugarDeExpedicion = tbEmpresa.Rows.Count != 0 && !tbEmpresa.Rows[0][0].Equals(String.Empty) ? tbEmpresa.Rows[0]["DES_EXPED"].ToString() : "No Identificado";

                    //Confirmacion
                    if (!tabla.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                        emisionCFDi.Confirmacion = tabla.Rows[0]["CONF_CFDI"].ToString();

                    emisionCFDi.TipoMonedaAbrev = TBMonedas.Rows[0]["ABREVIA"].ToString();
                    //Si el total a facturar es mayor o igual a $2.00 estaríamos en el caso de normalizar la leyenda PESOS MEXICANOS
                    if (emisionCFDi.TotalFacturar >= 2) emisionCFDi.Moneda = emisionCFDi.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
                    emisionCFDi.NotaFactura = tabla.Rows[0]["NOTA"].ToString();

                    List<string> listaNotas = new List<string>();

                    // An empty list is assigned, so the sales-notes field is never null.
                    emisionCFDi.NotaDeVentas = listaNotas;

                    Cursor.Current = Cursors.Default;

                    // Clearing happens after the total was computed, so for T, P and N documents
                    // TotalFacturar still includes the taxes whose node is removed here.
                    switch (emisionCFDi.TipoDeComprobante)
                    {
                        case "T":
                        case "P":
                            emisionCFDi.CondicionesDePago = null;
                            emisionCFDi.Impuestos = null;
                            emisionCFDi.FormaPago = null;
                            emisionCFDi.MetodoDePago = null;
                            break;

                        case "N":
                            emisionCFDi.CondicionesDePago = null;
                            emisionCFDi.Impuestos = null;
                            break;
                    }
                    // Ensures the caller always receives a non-null complement, even when no local
                    // taxes were found.
                    if (emisionCFDi.Complemento == null) emisionCFDi.Complemento = new Complemento();
                }
            }
            catch (ErrorCfdiException ex)
            {
                // Only ErrorCfdiException is caught. Other failures, such as a missing row or a
                // failed conversion, reach the caller as exceptions.
                emisionCFDi.CodigoErrorMsj = "1";
                emisionCFDi.ErrorMsj = ex.Message;
            }

            return emisionCFDi;
        }

        /// <summary>
        /// Doubles each single quote so that the value can sit inside a quoted SQL literal. For
        /// example, O'Neil becomes O''Neil. Convert.ToString turns null and DBNull into an empty
        /// string.
        /// </summary>
        private static string EscaparSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }
    }
}
