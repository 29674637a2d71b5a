/*
 * Builds a payment-receipt CFDi request of type P for one payment document folio. Company,
 * customer, cash entries and paid notes or invoices are read through FillRecordSet, using SQL text
 * built by concatenation, with quoted values passed through EscaparSql. GeneraPagos_PACIFIC fills
 * the header, emitter, receiver and a single zero-value concept. For every payment-form group it
 * then adds a RecepcionPagos complement, listing related documents with installment numbers and
 * balances. The two ObtenerFoliosRelacionadosAnticipos methods follow links between notes,
 * invoices and documents, threading one DataTable accumulator from call to call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        /// <summary>
        /// Doubles every single quote, so O'Neil becomes O''Neil inside a quoted SQL literal. Null
        /// comes back as null, and string concatenation then turns it into an empty literal ''.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// With esFolioAnticipo false, facturaFolio is treated as an invoice. Its notes are found,
        /// then the documents that reference each note through a concept with CFDI_PAGO = 2, and
        /// the stamped data of each such document is collected. With true, facturaFolio is the
        /// referencing document. For each row it references, the note's invoice is used, or the
        /// referenced folio itself when no invoice lists it. A missing stamped record then throws.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAnticipos(string facturaFolio, bool esFolioAnticipo)
        {
            // Starts with no columns. The helper clones the schema from its first non-empty
            // result, so if nothing is ever found, the caller gets back a column-less table.
            DataTable dataTable = new DataTable();
            if (!esFolioAnticipo)
            {
                DataTable dataTable2 = Repository.FillRecordSet("SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT = '" + EscaparSql(facturaFolio) + "';");
                foreach (DataRow dataRow in dataTable2.Rows)
                {
                    DataTable dataTable3 = Repository.FillRecordSet("SELECT CA.FOL_DOC FROM tblRenCargosAbonos AS CA INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON WHERE CA.FOL_REF = '" + EscaparSql(dataRow["FOLIO_NV"].ToString()) + "' AND CO.CFDI_PAGO = 2;");
                    foreach (DataRow dataRow2 in dataTable3.Rows)
                        dataTable = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(dataRow2["FOL_DOC"].ToString(), esFolioAnticipo, false, null, dataTable);
                }
            }
            else
            {
                DataTable dataTable4 = Repository.FillRecordSet("SELECT FOL_REF, IMP_DOC FROM tblRenCargosAbonos WHERE FOL_DOC = '" + EscaparSql(facturaFolio) + "';");
                foreach (DataRow dataRow3 in dataTable4.Rows)
                {
                    DataTable dataTable5 = Repository.FillRecordSet("SELECT FOLIO_FACT FROM tblNotasPorFactura WHERE FOLIO_NV = '" + EscaparSql(dataRow3["FOL_REF"].ToString()) + "';");
                    // Zero rows means the referenced folio is not grouped under any invoice, so
                    // its own folio is looked up, with the reference row's IMP_DOC as the amount.
                    if (dataTable5.Rows.Count.Equals(0))
                        dataTable = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(dataRow3["FOL_REF"].ToString(), esFolioAnticipo, true, dataRow3["IMP_DOC"].ToString(), dataTable);
                    else
                    {
                        foreach (DataRow dataRow4 in dataTable5.Rows)
                            dataTable = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(dataRow4["FOLIO_FACT"].ToString(), esFolioAnticipo, true, dataRow3["IMP_DOC"].ToString(), dataTable);
                    }
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Returns a copy of prevValues with at most one extra row, the first row found for folio.
        /// The caller must replace its accumulator with the result, because prevValues itself is
        /// never changed. When generarError is true and nothing is found, it throws with the folio
        /// in the message. When false, the copy comes back unchanged.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAnticipos_DatosCFDI(string folio, bool esFolioAnticipo, bool generarError, string monto, DataTable prevValues)
        {
            DataTable dataTable = new DataTable();
            DataTable dataTable2 = new DataTable();
            // A column-less prevValues counts as "nothing collected yet", so it is not copied and
            // the empty dataTable2 stays in place.
            if (!prevValues.Columns.Count.Equals(0))
                dataTable2 = prevValues.Copy();
            // In the first branch IMP_DOC comes from the tblRenCargosAbonos rows joined to the
            // folio. In the second, the monto text is placed in the select list as the IMP_DOC
            // column, and the invoice header join only checks that the folio exists in
            // tblFacturasEnc.
            if (!esFolioAnticipo)
                dataTable = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, IMP_DOC FROM tblFacturaElectronica INNER JOIN tblRenCargosAbonos ON FOLIO_INTERNO = FOL_DOC WHERE FOLIO_INTERNO = '" + EscaparSql(folio) + "';");
            else
                dataTable = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, " + monto + " AS IMP_DOC FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + EscaparSql(folio) + "';");
            if (dataTable.Rows.Count > 0)
            {
                // The first hit defines the schema through Clone, which copies columns but no
                // rows. ImportRow then copies the row with its values into that schema.
                if (dataTable2.Columns.Count.Equals(0))
                    dataTable2 = dataTable.Clone();
                // Only Rows[0] is kept. Additional joined rows for the same folio, such as several
                // cargo lines, are dropped.
                dataTable2.ImportRow(dataTable.Rows[0]);
            }
            else if (generarError)
                throw new Exception("No existe el Documento Relacionado para NV: " + folio);
            return dataTable2;
        }

        /// <summary>
        /// Builds the request in fixed steps: folio and type P, series "unica" with zero totals,
        /// expedition place, confirmation, emitter, receiver, one concept, then payment
        /// complements. The folio must exist in tblEncCargosAbonos and be joined to a customer with
        /// city, state and country rows. Otherwise the Rows[0] accesses below throw
        /// IndexOutOfRangeException.
        /// </summary>
        private CFDiRequestV3 GeneraPagos_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta)
        {
            CFDiRequestV3 cFDiRequestV = new CFDiRequestV3();
            ParametrosGenerales empresaParametrosGenerales = Repository.GetEmpresaParametrosGenerales();
            // A second Repository built from the instance connection strings. The
            // method-of-payment, installment and balance queries go through it, while all other
            // queries use the Repository property.
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string empty = string.Empty;
            DefinirNumeroDelFolio(cFDiRequestV, "6", strFacturaFolio, empresaParametrosGenerales.FacturaElectronicaFolioNumero);
            AsignarTipoPrecomprobante(cFDiRequestV, "P", TipoComprobante.P);
            DefinirSerie(cFDiRequestV, "", "unica");
            cFDiRequestV.SubTotal = 0m;
            cFDiRequestV.Moneda = "PESOS MEXICANOS";
            cFDiRequestV.TipoMonedaAbrev = "XXX";
            // Header amounts stay at 0.00. The paid amounts travel in each RecepcionPagos.Monto
            // and in the related documents.
            cFDiRequestV.TotalFacturar = Math.Round(0m, 2);
            empty = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable dataTable = Repository.FillRecordSet(empty);
            // Both conditions test column 0, which is CP_EMP. An empty postal code therefore also
            // sets LugarDeExpedicion to "No Identificado", even when DES_EXPED has text.
            cFDiRequestV.LugarExpedicion = ((dataTable.Rows.Count.Equals(0) || dataTable.Rows[0][0].Equals(string.Empty)) ? "No Identificado" : dataTable.Rows[0]["CP_EMP"].ToString());
            cFDiRequestV.LugarDeExpedicion = ((dataTable.Rows.Count.Equals(0) || dataTable.Rows[0][0].Equals(string.Empty)) ? "No Identificado" : dataTable.Rows[0]["DES_EXPED"].ToString());
            cFDiRequestV.Confirmacion = "";
            empty = "SELECT CONF_CFDI, FEC_DOC, HORA_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparSql(strFacturaFolio) + "';";
            DataTable dataTable2 = Repository.FillRecordSet(empty);
            // Assumes the folio's header row exists. Confirmacion is replaced only when CONF_CFDI
            // is non-blank after trimming.
            if (!dataTable2.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                cFDiRequestV.Confirmacion = dataTable2.Rows[0]["CONF_CFDI"].ToString();
            // The provider name is chosen from the connection type the provider creates:
            // "System.Data.OleDb" for an OleDbConnection, and "System.Data.Odbc" for anything
            // else.
            cFDiRequestV.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, (Repository.Provider.CreateConnection() is OleDbConnection) ? "System.Data.OleDb" : "System.Data.Odbc", "1");
            empty = "SELECT DISTINCT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes\r\n                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n                        INNER JOIN tblEncCargosAbonos ON tblCatClientes.COD_CLI = tblEncCargosAbonos.COD_CLI\r\n                         WHERE FOL_DOC = '" + EscaparSql(strFacturaFolio) + "'";
            DataTable dataTable3 = Repository.FillRecordSet(empty);
            cFDiRequestV.Receptor = new ReceptorV3();
            // Strips spaces, hyphens and underscores, so "AB-C 1_2" becomes "ABC12".
            cFDiRequestV.Receptor.RFC = dataTable3.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "")
                .Replace("_", "");
            cFDiRequestV.Receptor.RazonSocial = dataTable3.Rows[0]["NOM_CLI"].ToString();
            cFDiRequestV.Receptor.Email = strEmails;
            // The comparison is exact. Any NOM_PAIS other than "MEX", including "mex" or a padded
            // value, adds the residence country and foreign tax id.
            if (!dataTable3.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                ((ReceptorV3)cFDiRequestV.Receptor).PaisResidencia = dataTable3.Rows[0]["NOM_PAIS"].ToString();
                ((ReceptorV3)cFDiRequestV.Receptor).ClaveTributariaExterior = dataTable3.Rows[0]["RIF_CFDI"].ToString();
            }
            ((ReceptorV3)cFDiRequestV.Receptor).UsoCFDi = "P01";
            cFDiRequestV.Receptor.Domicilio = new DomicilioFiscal();
            cFDiRequestV.Receptor.Domicilio.Calle = dataTable3.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code or interior number becomes null rather than an empty string.
            // Localidad falls back to the city name when the municipality is empty.
            cFDiRequestV.Receptor.Domicilio.CodigoPostal = (string.IsNullOrEmpty(dataTable3.Rows[0]["COP_CLI"].ToString()) ? null : dataTable3.Rows[0]["COP_CLI"].ToString());
            cFDiRequestV.Receptor.Domicilio.Colonia = dataTable3.Rows[0]["COL_CLI"].ToString();
            cFDiRequestV.Receptor.Domicilio.Ciudad = dataTable3.Rows[0]["DES_CID"].ToString();
            cFDiRequestV.Receptor.Domicilio.Localidad = (string.IsNullOrEmpty(dataTable3.Rows[0]["MUN_CID"].ToString()) ? dataTable3.Rows[0]["DES_CID"].ToString() : dataTable3.Rows[0]["MUN_CID"].ToString());
            cFDiRequestV.Receptor.Domicilio.EntidadFederativa = dataTable3.Rows[0]["DES_EST"].ToString();
            cFDiRequestV.Receptor.Domicilio.Pais = dataTable3.Rows[0]["DES_PAIS"].ToString();
            cFDiRequestV.Receptor.Domicilio.NumeroExterior = dataTable3.Rows[0]["NUM_EXT"].ToString();
            cFDiRequestV.Receptor.Domicilio.NumeroInterior = (string.IsNullOrEmpty(dataTable3.Rows[0]["NUM_INT"].ToString()) ? null : dataTable3.Rows[0]["NUM_INT"].ToString());
            cFDiRequestV.Conceptos = new List<ConceptoV33>();
            cFDiRequestV.Conceptos.Add(new ConceptoV33
            {
                ClaveProdServ = "84111506",
                Cantidad = 1m,
                ClaveDeUnidad = "ACT",
                Unidad = "ACT",
                Descripcion = "Pago",
                ValorUnitario = Math.Round(0m, 2),
                Importe = Math.Round(0m, 2)
            });
            // Sums the cash entries for this folio per SAT payment-form key and orders the groups
            // by that sum, largest first. Each resulting row becomes one complement, in that
            // order.
            empty = "(SELECT tblFormasPago.CLAVE_SAT, SUM(tblAuxCaja.IMP_MBA) AS SUMATORIA, tblMonedas.ABREVIA AS MONEDA, tblAuxCaja.TC_CAMBIO, tblAuxCaja.REF_PAG,\r\n                                 tblAuxCaja.RFC_ORDEN AS RfcEmisorCtaOrd, tblAuxCaja.BANCO_ORDEN AS NomBancoOrdExt, CUENTA_ORDEN AS CtaOrdenante, RFC_BENEF AS RfcEmisorCtaBen, CUENTA_BENEF AS CtaBeneficiario, TIPCAD_PAGO AS TipoCadPago\r\n                                ,tblAuxCaja.CERT_PAGO AS CertDigPago, tblAuxCaja.CAD_PAGO AS CadenaPago, tblAuxCaja.SELLO_PAGO AS SelloPago\r\n                        FROM tblAuxCaja JOIN tblFormasPago ON tblAuxCaja.COD_FRP = tblFormasPago.COD_FRP\r\n                                        JOIN tblMonedas ON tblAuxCaja.COD_MON = tblMonedas.COD_MON\r\n                        WHERE REF_DOC = '" + EscaparSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
            DataTable dataTable4 = Repository.FillRecordSet(empty);
            foreach (DataRow row in dataTable4.Rows)
            {
                // The payment date comes from the document header, not the cash row, so every
                // complement gets the same date.
                DateTime time = Convert.ToDateTime(dataTable2.Rows[0]["FEC_DOC"]);
                RecepcionPagos recepcionPagos = new RecepcionPagos();
                // Keeps only the calendar day of FEC_DOC and fixes the time at 12:00:00.
                recepcionPagos.FechaPago = Convert.ToDateTime(time.ToString("yyyy-MM-dd") + "T12:00:00");
                recepcionPagos.FormaPago = row["CLAVE_SAT"].ToString();
                recepcionPagos.Moneda = row["MONEDA"].ToString();
                // An exchange rate is set only when the payment currency abbreviation is not
                // "MXN". TC_CAMBIO is parsed as text under the current culture.
                if (!row["MONEDA"].ToString().Equals("MXN"))
                {
                    recepcionPagos.TipoDeCambio = Convert.ToDecimal(row["TC_CAMBIO"].ToString());
                }
                // Rounds the summed amount to two places, so 1500.456 becomes 1500.46.
                recepcionPagos.Monto = Math.Round(Convert.ToDecimal(row["SUMATORIA"].ToString()), 2);
                recepcionPagos.NumeroOperacion = row["REF_PAG"].ToString();
                recepcionPagos.RfcEmisorCtaOrdenante = row["RfcEmisorCtaOrd"].ToString();
                recepcionPagos.NombreBancoOrdenante = row["NomBancoOrdExt"].ToString();
                recepcionPagos.CuentaOrdenante = row["CtaOrdenante"].ToString();
                recepcionPagos.RfcEmisorCuentaBeneficiario = row["RfcEmisorCtaBen"].ToString();
                recepcionPagos.CuentaBeneficiario = row["CtaBeneficiario"].ToString();
                // The certification block is attached only when TipoCadPago has text. Its three
                // other fields are copied as they come.
                if (!row["TipoCadPago"].ToString().Equals(string.Empty))
                {
                    CertificacionDePago certificacionDePago = new CertificacionDePago();
                    certificacionDePago.TipoCadenaPago = row["TipoCadPago"].ToString();
                    certificacionDePago.CertificadoDigital = row["CertDigPago"].ToString();
                    certificacionDePago.CadenaDePago = row["CadenaPago"].ToString();
                    certificacionDePago.SelloDePago = row["SelloPago"].ToString();
                    recepcionPagos.CertificacionDePago = certificacionDePago;
                }
                recepcionPagos.DocumentoRelacionado = new List<DocumentoRelacionadoPago>();
                // The first part returns notes paid by this document that belong to an invoice,
                // grouped so FOLIO_REL is the invoice. The second part returns notes with no
                // invoice, so FOLIO_REL is the note itself. The query depends only on
                // strFacturaFolio, so every payment-form group receives the same list of related
                // documents.
                empty = "SELECT FOLIO_FACT AS FOLIO_REL, FOL_REF AS FOLIO_NV, SUM(IMP_DOC) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO FROM tblNotasPorFactura JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF WHERE tblRenCargosAbonos.FOL_DOC = '" + EscaparSql(strFacturaFolio) + "' GROUP BY FOLIO_FACT UNION SELECT FOL_REF AS FOLIO_REL, FOL_REF AS FOLIO_NV, SUM(IMP_DOC) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO FROM tblRenCargosAbonos AS RCA LEFT OUTER JOIN tblNotasPorFactura AS NPF ON RCA.FOL_REF = NPF.FOLIO_NV WHERE RCA.FOL_DOC = '" + EscaparSql(strFacturaFolio) + "' AND NPF.FOLIO_NV IS NULL GROUP BY FOL_REF;";
                DataTable dataTable5 = Repository.FillRecordSet(empty);
                foreach (DataRow row2 in dataTable5.Rows)
                {
                    string text = row2["FOLIO_REL"].ToString();
                    // Adds the IMP_DOC of adjustment concepts (CON_AJUSTE 1, TIP_MOV 'CCLI',
                    // COD_STS 1) on notes of this invoice that this document pays. IFNULL yields 0
                    // when there are none, and the ungrouped SUM always returns one row.
                    empty = "SELECT IFNULL(SUM(T1.IMP_DOC),0) AS AJUSTESUMA FROM tblRenCargosAbonos AS T1 JOIN tblRenCargosAbonos ON T1.FOL_REF = tblRenCargosAbonos.FOL_REF JOIN tblNotasPorFactura ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF JOIN tblConceptos AS T3 ON T3.CON_AJUSTE = 1 AND T3.TIP_MOV = 'CCLI' WHERE tblRenCargosAbonos.FOL_DOC = '" + EscaparSql(strFacturaFolio) + "' AND tblNotasPorFactura.FOLIO_FACT = '" + EscaparSql(text) + "' AND T1.COD_CON = T3.COD_CON AND T1.COD_STS = 1 ";
                    DataTable dataTable6 = Repository.FillRecordSet(empty);
                    DocumentoRelacionadoPago documentoRelacionadoPago = new DocumentoRelacionadoPago();
                    empty = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparSql(text) + "'";
                    DataTable dataTable7 = Repository.FillRecordSet(empty);
                    // Needs a stamped record for the related folio. An empty or malformed
                    // TIMBRE_UUID makes the Guid constructor throw FormatException.
                    documentoRelacionadoPago.IdDocumento = new Guid(dataTable7.Rows[0]["TIMBRE_UUID"].ToString());
                    // Matches the fixed series set by DefinirSerie above.
                    documentoRelacionadoPago.Serie = "unica";
                    documentoRelacionadoPago.Folio = text;
                    // The document currency is always taken from currency code 1, not from the
                    // related invoice.
                    empty = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                    DataTable dataTable8 = Repository.FillRecordSet(empty);
                    documentoRelacionadoPago.Moneda = dataTable8.Rows[0]["ABREVIA"].ToString();
                    // An MXN document paid in another currency gets rate 1. An MXN document paid
                    // in MXN gets no rate here. A non-MXN document takes TIP_CAM from currency 1.
                    if (documentoRelacionadoPago.Moneda.Equals("MXN"))
                    {
                        if (!recepcionPagos.Moneda.Equals("MXN"))
                            documentoRelacionadoPago.TipoCambio = Convert.ToDecimal(1);
                    }
                    else
                        documentoRelacionadoPago.TipoCambio = Convert.ToDecimal(dataTable8.Rows[0]["TIP_CAM"]);

                    // Tipo de cambio basado en archivo ini.
                    documentoRelacionadoPago.TipoCambio = TomarTipoDeCambioDeArchivoIni(documentoRelacionadoPago.TipoCambio);

                    // Runs after the ini value is applied. When document and payment currencies
                    // match, for example MXN and MXN, the rate ends at 0 whatever the ini
                    // returned.
                    if (documentoRelacionadoPago.Moneda.Equals(recepcionPagos.Moneda))
                        documentoRelacionadoPago.TipoCambio = 0m;
                    empty = "SELECT METODO_PAGO FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparSql(text) + "'";
                    DataTable dataTable9 = repository.FillRecordSet(empty);
                    documentoRelacionadoPago.MetodoDePago = dataTable9.Rows[0]["METODO_PAGO"].ToString();
                    // The case-insensitive match sends "no identificado" to PPD. Any other value,
                    // such as PUE, skips the installment and prior-balance calculation.
                    if (documentoRelacionadoPago.MetodoDePago.ToUpper() == "NO IDENTIFICADO")
                        documentoRelacionadoPago.MetodoDePago = "PPD";
                    if (documentoRelacionadoPago.MetodoDePago.Equals("PPD"))
                    {
                        // Default used when the count query returns no row.
                        documentoRelacionadoPago.NumeroParcialidad = 1;
                        // The installment is 1 plus the number of other distinct payment documents
                        // for this invoice, or for a note with no invoice, that have COD_STS 1, CON_GRL 'ACLI' and a stamped
                        // record with ESTATUS_FE 0. Two earlier payments give 3. The current folio
                        // is excluded, so regenerating this receipt does not count itself.
                        empty = "SELECT IFNULL(COUNT(DISTINCT FOL_DOC),0)+1 AS PARCIALIDAD FROM tblNotasPorFactura RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC AND ESTATUS_FE = 0 WHERE (tblNotasPorFactura.FOLIO_FACT = '" + EscaparSql(text) + "' OR (tblNotasPorFactura.FOLIO_NV IS NULL AND tblRenCargosAbonos.FOL_REF = '" + EscaparSql(text) + "' AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI')) AND tblRenCargosAbonos.FOL_DOC <> '" + EscaparSql(strFacturaFolio) + "' ";
                        DataTable dataTable10 = repository.FillRecordSet(empty);
                        if (dataTable10.Rows.Count > 0)
                            documentoRelacionadoPago.NumeroParcialidad = Convert.ToInt32(dataTable10.Rows[0]["PARCIALIDAD"].ToString());
                        // Totals IMP_PAGADO from earlier stamped payment documents on the same
                        // invoice or standalone note. It excludes TIPO_COMPROBANTE 7 and the
                        // current folio, so num is the amount already paid before this receipt.
                        empty = "SELECT FOLIO_FACT AS FOLIO_REL, FOL_REF AS FOLIO_NV, IFNULL(SUM(IMP_DOC),0) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO FROM tblNotasPorFactura RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC AND ESTATUS_FE = 0 AND tblFacturaElectronica.TIPO_COMPROBANTE <> 7 WHERE (tblNotasPorFactura.FOLIO_FACT = '" + EscaparSql(text) + "' OR (tblNotasPorFactura.FOLIO_NV IS NULL AND tblRenCargosAbonos.FOL_REF = '" + EscaparSql(text) + "' AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI')) AND tblRenCargosAbonos.FOL_DOC <> '" + EscaparSql(strFacturaFolio) + "' GROUP BY FOLIO_FACT, FOL_REF ;";
                        decimal num = 0m;
                        DataTable dataTable11 = repository.FillRecordSet(empty);
                        if (dataTable11.Rows.Count > 0)
                        {
                            foreach (DataRow row3 in dataTable11.Rows)
                            {
                                num += Convert.ToDecimal(row3["IMP_PAGADO"].ToString());
                            }
                        }
                        // The total comes from the invoice header, or from the document header
                        // when the folio is a note. UNION removes duplicate values, and Rows[0]
                        // takes the first row returned.
                        empty = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparSql(text) + "' UNION SELECT IMP_DOC AS TOT_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparSql(text) + "';";
                        // Rounds the total, then subtracts earlier payments. A 1000.00 invoice
                        // with 300.00 already paid gives a prior balance of 700.00.
                        documentoRelacionadoPago.ImporteSaldoAnterior = Math.Round(Convert.ToDecimal(repository.FillRecordSet(empty).Rows[0]["TOT_DOC"].ToString()), 2) - num;
                    }
                    // The amount paid is this document's payment on the related folio plus
                    // adjustments, for example 400 + 50 = 450.
                    decimal d4 = Convert.ToDecimal(row2["IMP_PAGADO"].ToString()) + Convert.ToDecimal(dataTable6.Rows[0]["AJUSTESUMA"].ToString());
                    documentoRelacionadoPago.ImportePagado = Math.Round(d4, 2);
                    if (documentoRelacionadoPago.MetodoDePago.Equals("PPD"))
                    {
                        // Continuing the example, 700.00 − 450.00 leaves 250.00 outstanding.
                        documentoRelacionadoPago.ImporteSaldoInsoluto = documentoRelacionadoPago.ImporteSaldoAnterior - documentoRelacionadoPago.ImportePagado;
                    }
                    else
                    {
                        // For non-PPD documents the prior balance is set equal to the amount paid,
                        // and the outstanding balance is not set here.
                        documentoRelacionadoPago.ImporteSaldoAnterior = documentoRelacionadoPago.ImportePagado;
                    }
                    recepcionPagos.DocumentoRelacionado.Add(documentoRelacionadoPago);
                }
                // The complement is created on the first payment-form group, so a folio with no
                // cash entries leaves Complemento null.
                if (cFDiRequestV.Complemento == null)
                    cFDiRequestV.Complemento = new Complemento();
                cFDiRequestV.Complemento.Complementos.Add(recepcionPagos);
            }
            // The note list and NotaFactura are always returned empty from this path.
            cFDiRequestV.NotaDeVentas = new List<string>();
            cFDiRequestV.NotaFactura = string.Empty;
            return cFDiRequestV;
        }
    }
}
