using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LorroRo
{
    /// <summary>
    /// Clase de tipo ICFDiBuilder.
    /// Genera el objeto CFDiRequestV4.
    /// Contiene metodos para generar Recepción de Pagos.
    /// </summary>
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Busca la Factura o la Nota de Venta que está relacionada con el folio recibido.
        /// </summary>
        /// <param name="facturaFolio">Datos del CFDI.</param>
        /// <param name="esFolioAnticipo">True si el folio recibido es el de un anticipo.</param>
        private DataTable ObtenerFoliosRelacionadosAnticipos(string facturaFolio, bool esFolioAnticipo)
        {
            // This table has no columns at first; the helper takes a column count of 0 to mean it
            // must take the schema from its first result.
            DataTable table = new DataTable();
            if (!esFolioAnticipo)
            {
                //El folio recibido es el de una factura de los que están pendientes
                DataTable dtRelacionados = Repository.FillRecordSet($"SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT = '{EscaparValorSql(facturaFolio)}';");

                //Acceder a los folios relacionados
                foreach (DataRow relacion in dtRelacionados.Rows)
                {
                    // Only movements whose concept has CFDI_PAGO = 2 are followed.
                    DataTable dtAnticipos = Repository.FillRecordSet($"SELECT CA.FOL_DOC FROM tblRenCargosAbonos AS CA INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON WHERE CA.FOL_REF = '{EscaparValorSql(relacion["FOLIO_NV"].ToString())}' AND CO.CFDI_PAGO = 2;");

                    //Verificar que haya anticipos relacionados
                    foreach (DataRow anticipo in dtAnticipos.Rows)
                        table = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(anticipo["FOL_DOC"].ToString(), esFolioAnticipo, false, null, table);
                }
            }
            else
            {
                //El utilizado en el complemento es el folio de un anticipo
                //Revisar que este anticipo no esté relacionado a otra Nota de Venta
                DataTable dtAnticipos = Repository.FillRecordSet($"SELECT FOL_REF, IMP_DOC FROM tblRenCargosAbonos WHERE FOL_DOC = '{EscaparValorSql(facturaFolio)}';");

                //Acceder a los folios relacionados
                foreach (DataRow anticipo in dtAnticipos.Rows)
                {
                    //Saber si está relacionado a otra NV
                    DataTable dtRelacionadosEnNV = Repository.FillRecordSet($"SELECT FOLIO_FACT FROM tblNotasPorFactura WHERE FOLIO_NV = '{EscaparValorSql(anticipo["FOL_REF"].ToString())}';");

                    //Acceder a los relacionados
                    if (dtRelacionadosEnNV.Rows.Count.Equals(0))
                        table = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(anticipo["FOL_REF"].ToString(), esFolioAnticipo, true, anticipo["IMP_DOC"].ToString(), table);
                    else
                    {
                        // When the advance's sale note is on one or more invoices, each invoice is
                        // added with the advance amount IMP_DOC as its amount.
                        foreach (DataRow relacion in dtRelacionadosEnNV.Rows)
                            table = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(relacion["FOLIO_FACT"].ToString(), esFolioAnticipo, true, anticipo["IMP_DOC"].ToString(), table);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Busca los datos del CFDI para mandar como relacion en el complemento
        /// </summary>
        /// <param name="folio">Folio para la busqueda en CFDI.</param>
        /// <param name="esFolioAnticipo">Indica si el folio recibido es de una NV que No Debe mostrarse en la impresión.</param>
        /// <param name="generarError">Indica si automaticamente se tiene que generar un error al no encontrar el documento relacionado.</param>
        /// <param name="monto">Monto a mostrar como importe del documento.</param>
        /// <param name="prevValues">Valores previos a esta funcion.</param>
        private DataTable ObtenerFoliosRelacionadosAnticipos_DatosCFDI(string folio, bool esFolioAnticipo, bool generarError, string monto, DataTable prevValues)
        {
            DataTable table = new DataTable();
            DataTable protoTable = new DataTable();
            // The earlier rows are copied, so prevValues itself is not modified. Callers must keep
            // the returned table.
            if (!prevValues.Columns.Count.Equals(0)) protoTable = prevValues.Copy();

            if (!esFolioAnticipo)
                table = Repository.FillRecordSet($"SELECT FOLIO_INTERNO, TIMBRE_UUID, IMP_DOC FROM tblFacturaElectronica INNER JOIN tblRenCargosAbonos ON FOLIO_INTERNO = FOL_DOC WHERE FOLIO_INTERNO = '{EscaparValorSql(folio)}';");
            else
                table = Repository.FillRecordSet($"SELECT FOLIO_INTERNO, TIMBRE_UUID, {monto} AS IMP_DOC FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '{EscaparValorSql(folio)}';");

            if (table.Rows.Count > 0)
            {
                // The first match supplies the columns, so later rows are imported into a matching
                // schema.
                if (protoTable.Columns.Count.Equals(0))
                    protoTable = table.Clone();
                // Only the first row of the lookup is imported, even when the join returns several
                // rows for the same folio.
                protoTable.ImportRow(table.Rows[0]);
            }
            else if (generarError)
                throw new Exception("No existe el Documento Relacionado para NV: " + folio);

            return protoTable;
        }

        /// <summary>
        /// Genera el CFDiRequestV4 del complemento de Recepción de Pagos para el folio recibido.
        /// </summary>
        private CFDiRequestV4 GeneraPagos_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta)
        {
            CFDiRequestV4 result = new CFDiRequestV4();

            //Toma el valor del Registro ==> FacturaElectronicaFolioNumero
            ParametrosGenerales pg = Repository.GetEmpresaParametrosGenerales();
            Repository repo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string consulta = string.Empty;

            //CFDI.Folio
            DefinirNumeroDelFolio(result, "6", strFacturaFolio, pg.FacturaElectronicaFolioNumero);

            //TipoPrecomprobante
            AsignarTipoPrecomprobante(result, "P", TipoComprobante.ComplementoPagos);

            //CFDI.Serie (Es el nombre que viene configurado en el dll)
            DefinirSerie(result, "", "unica");

            //CFDI.SubTotal
            result.SubTotal = 0;
            //CFDI.Moneda="M.N."
            result.Moneda = "PESOS MEXICANOS";
            // The amounts at the top level are all zero; the money paid travels in the payment
            // nodes below.
            result.TipoMonedaAbrev = "XXX";
            //CFDI.TotalAPagar
            result.TotalFacturar = Math.Round(0m, 2);

            //CFDI.Lugar de expedición
            consulta = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable dtDatosEmisor = Repository.FillRecordSet(consulta);
            // Both fields depend on the first column, CP_EMP. If the postal code is blank, the
            // place name also falls back to "No Identificado".
            result.LugarExpedicion = !dtDatosEmisor.Rows.Count.Equals(0) && !dtDatosEmisor.Rows[0][0].Equals(string.Empty) ? dtDatosEmisor.Rows[0]["CP_EMP"].ToString() : "No Identificado";
            result.LugarDeExpedicion = !dtDatosEmisor.Rows.Count.Equals(0) && !dtDatosEmisor.Rows[0][0].Equals(string.Empty) ? dtDatosEmisor.Rows[0]["DES_EXPED"].ToString() : "No Identificado";

            result.Confirmacion = "";
            consulta = "SELECT CONF_CFDI, FEC_DOC, HORA_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "';";
            DataTable datosEncCargosAbonos = Repository.FillRecordSet(consulta);            
            // The payment folio must exist in tblEncCargosAbonos, because row 0 is read without a
            // count check. The same row also supplies the payment date.
            if (!datosEncCargosAbonos.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                result.Confirmacion = datosEncCargosAbonos.Rows[0]["CONF_CFDI"].ToString();

            //CFDI.Emisor
            result.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");
            //CFDI.Receptor
            consulta = "SELECT DISTINCT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes" +
                        @"
                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST
                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS
                        INNER JOIN tblEncCargosAbonos ON tblCatClientes.COD_CLI = tblEncCargosAbonos.COD_CLI
                         WHERE FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "'";
            DataTable clientes = Repository.FillRecordSet(consulta);
            result.Receptor = new ReceptorV4
            {
                RFC = clientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", ""),
                RazonSocial = clientes.Rows[0]["NOM_CLI"].ToString(),
                Email = strEmails,
                UsoCFDi = "P01",
                Domicilio = new DomicilioFiscal()
                {
                    Calle = clientes.Rows[0]["CALL_NUM"].ToString(),
                    CodigoPostal = string.IsNullOrEmpty(clientes.Rows[0]["COP_CLI"].ToString()) ? null : clientes.Rows[0]["COP_CLI"].ToString(),
                    Colonia = clientes.Rows[0]["COL_CLI"].ToString(),
                    Ciudad = clientes.Rows[0]["DES_CID"].ToString(),
                    Localidad = string.IsNullOrEmpty(clientes.Rows[0]["MUN_CID"].ToString()) ? clientes.Rows[0]["DES_CID"].ToString() : clientes.Rows[0]["MUN_CID"].ToString(),
                    EntidadFederativa = clientes.Rows[0]["DES_EST"].ToString(),
                    Pais = clientes.Rows[0]["DES_PAIS"].ToString(),
                    NumeroExterior = clientes.Rows[0]["NUM_EXT"].ToString(),
                    NumeroInterior = string.IsNullOrEmpty(clientes.Rows[0]["NUM_INT"].ToString()) ? null : clientes.Rows[0]["NUM_INT"].ToString()
                }
            };

            // Only customers whose country code is not "MEX" get a country of residence and a
            // foreign tax id.
            if (!clientes.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                result.Receptor.PaisResidencia = clientes.Rows[0]["NOM_PAIS"].ToString();
                result.Receptor.ClaveTributariaExterior = clientes.Rows[0]["RIF_CFDI"].ToString();
            }

            // A payment receipt has a single fixed concept with zero value.
            ConceptoV4 dato = new ConceptoV4();
            dato.ClaveProdServ = "84111506";
            dato.Cantidad = 1;
            dato.ClaveDeUnidad = "ACT";
            dato.Unidad = "ACT";
            dato.Descripcion = "Pago";
            dato.ValorUnitario = Math.Round(0m, 2);
            dato.Importe = Math.Round(0m, 2);

            result.Conceptos = new List<ConceptoV4>();
            result.Conceptos.Add(dato);

            //Complemento Pagos
            //Obtener los datos
            //nodo Complemento
            //Universo de movs a dar por pagados
            consulta = "(SELECT tblFormasPago.CLAVE_SAT, SUM(tblAuxCaja.IMP_MBA) AS SUMATORIA, tblMonedas.ABREVIA AS MONEDA, tblAuxCaja.TC_CAMBIO, tblAuxCaja.REF_PAG," +
                                 @"
                                 tblAuxCaja.RFC_ORDEN AS RfcEmisorCtaOrd, tblAuxCaja.BANCO_ORDEN AS NomBancoOrdExt, CUENTA_ORDEN AS CtaOrdenante, RFC_BENEF AS RfcEmisorCtaBen, CUENTA_BENEF AS CtaBeneficiario, TIPCAD_PAGO AS TipoCadPago
                                ,tblAuxCaja.CERT_PAGO AS CertDigPago, tblAuxCaja.CAD_PAGO AS CadenaPago, tblAuxCaja.SELLO_PAGO AS SelloPago
                        FROM tblAuxCaja JOIN tblFormasPago ON tblAuxCaja.COD_FRP = tblFormasPago.COD_FRP
                                        JOIN tblMonedas ON tblAuxCaja.COD_MON = tblMonedas.COD_MON
                        WHERE REF_DOC = '" + EscaparValorSql(strFacturaFolio) + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";

            DataTable tblUniversoDePagos = Repository.FillRecordSet(consulta);
            //Complemento
            Complemento complementoPagos = new Complemento();

            foreach (DataRow drPagos in tblUniversoDePagos.Rows)
            {
                //Recepcion de Pagos
                DateTime fechaDePago = Convert.ToDateTime(datosEncCargosAbonos.Rows[0]["FEC_DOC"]);
                RecepcionPagos pagos = new RecepcionPagos();
                // Only the date part of FEC_DOC is kept; the time is always set to 12:00:00,
                // whatever the stored hour.
                pagos.FechaPago = Convert.ToDateTime(fechaDePago.ToString("yyyy-MM-dd") + "T12:00:00");
                pagos.FormaPago = drPagos["CLAVE_SAT"].ToString();
                pagos.Moneda = drPagos["MONEDA"].ToString();

                // An exchange rate is sent only for payments that are not in MXN; for MXN it stays
                // unset.
                if (!drPagos["MONEDA"].ToString().Equals("MXN"))
                {
                    pagos.TipoDeCambio = Convert.ToDecimal(drPagos["TC_CAMBIO"].ToString());
                }

                pagos.Monto = Math.Round(Convert.ToDecimal(drPagos["SUMATORIA"].ToString()), 2);
                pagos.NumeroOperacion = drPagos["REF_PAG"].ToString();
                // ********** Datos opcionales para transferencias *************//
                // 03, 					                           //
                // 04, 					                           //
                // 05, 					                           //
                // 06, 					                           //
                // 28, 					                           //
                // 99.					                           //
                // *************************************************************//
                pagos.RfcEmisorCtaOrdenante = drPagos["RfcEmisorCtaOrd"].ToString();
                pagos.NombreBancoOrdenante = drPagos["NomBancoOrdExt"].ToString();
                pagos.CuentaOrdenante = drPagos["CtaOrdenante"].ToString();
                pagos.RfcEmisorCuentaBeneficiario = drPagos["RfcEmisorCtaBen"].ToString();
                pagos.CuentaBeneficiario = drPagos["CtaBeneficiario"].ToString();

                //Opcional
                //Certificacion de Pago: Tipo CadenaPago = 01-SPEID, Certificado Digital, 
                // CEP: CadenaPago y SelloPago
                if (!drPagos["TipoCadPago"].ToString().Equals(string.Empty))
                {
                    CertificacionDePago certificacion = new CertificacionDePago();
                    certificacion.TipoCadenaPago = drPagos["TipoCadPago"].ToString();
                    certificacion.CertificadoDigital = drPagos["CertDigPago"].ToString();
                    certificacion.CadenaDePago = drPagos["CadenaPago"].ToString();
                    certificacion.SelloDePago = drPagos["SelloPago"].ToString();
                    pagos.CertificacionDePago = certificacion;
                }
                //Documento(s) Relacionado(s)
                pagos.DocumentoRelacionado = new List<DocumentoRelacionadoPago>();
                //Obtener los documentos relacionados a la NV
                string consulta2 = string.Empty;
                // The first half returns one row per invoice that groups the paid sale notes. The
                // second half returns sale notes without an invoice, each one acting as its own
                // related document. IMP_SALDO is the total minus the paid amount, e.g. 1000 - 400
                // = 600.
                consulta2 = "SELECT FOLIO_FACT AS FOLIO_REL, FOL_REF AS FOLIO_NV, SUM(IMP_DOC) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO FROM tblNotasPorFactura " +
                "JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF " +
                "WHERE tblRenCargosAbonos.FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "' GROUP BY FOLIO_FACT " +
                "UNION " +
                "SELECT FOL_REF AS FOLIO_REL, FOL_REF AS FOLIO_NV, SUM(IMP_DOC) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO FROM tblRenCargosAbonos AS RCA LEFT OUTER JOIN tblNotasPorFactura AS NPF ON RCA.FOL_REF = NPF.FOLIO_NV WHERE RCA.FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "' AND NPF.FOLIO_NV IS NULL GROUP BY FOL_REF;";
                DataTable tblUniversoDocumentos = Repository.FillRecordSet(consulta2);
                foreach (DataRow drDocumentos in tblUniversoDocumentos.Rows)
                {
                    //Obtener Ajustes Sumados entre los movimientos relacionados
                    //y las notas de venta
                    string folioDeFactura = drDocumentos["FOLIO_REL"].ToString();
                    // This adds up status-1 movements on the same sale notes whose concept is a
                    // CCLI adjustment.
                    consulta2 = "SELECT IFNULL(SUM(T1.IMP_DOC),0) AS AJUSTESUMA FROM tblRenCargosAbonos AS T1 JOIN tblRenCargosAbonos ON T1.FOL_REF = tblRenCargosAbonos.FOL_REF " +
                        "JOIN tblNotasPorFactura ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF " +
                        "JOIN tblConceptos AS T3 ON T3.CON_AJUSTE = 1 AND T3.TIP_MOV = 'CCLI' " +
                        "WHERE tblRenCargosAbonos.FOL_DOC = '" + EscaparValorSql(strFacturaFolio) + "' AND tblNotasPorFactura.FOLIO_FACT = '" + EscaparValorSql(folioDeFactura) + "' " +
                        "AND T1.COD_CON = T3.COD_CON AND T1.COD_STS = 1 ";
                    DataTable tblAjuste = Repository.FillRecordSet(consulta2);

                    DocumentoRelacionadoPago docRelacionado = new DocumentoRelacionadoPago();
                    //IdDoc
                    consulta2 = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparValorSql(folioDeFactura) + "'";
                    DataTable tblUUID = Repository.FillRecordSet(consulta2);
                    // The invoice must have a stamp. An empty or malformed TIMBRE_UUID makes the
                    // Guid constructor throw and stops the whole receipt.
                    docRelacionado.IdDocumento = new Guid(tblUUID.Rows[0]["TIMBRE_UUID"].ToString());
                    docRelacionado.Serie = "unica";
                    docRelacionado.Folio = folioDeFactura;
                    // The document currency always comes from the record with COD_MON = 1, not
                    // from the invoice being paid.
                    consulta2 = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                    DataTable tblMonedaLocal = Repository.FillRecordSet(consulta2);
                    docRelacionado.Moneda = tblMonedaLocal.Rows[0]["ABREVIA"].ToString();
                    if (docRelacionado.Moneda.Equals("MXN"))
                    {
                        if (!pagos.Moneda.Equals("MXN")) //Si la del documento que se paga es diferente a la de la Factura
                            docRelacionado.TipoCambio = Convert.ToDecimal(1);
                    }
                    else //En caso de ser moneda extranjera
                        docRelacionado.TipoCambio = Convert.ToDecimal(tblMonedaLocal.Rows[0]["TIP_CAM"]);
                    // The order matters: the value from the database, then the value from the ini
                    // file, then reset to 0 when both currencies match. Moving the reset earlier
                    // would let the file value reappear.
                    docRelacionado.TipoCambio = TomarTipoDeCambioDeArchivoIni(docRelacionado.TipoCambio);

                    //Si la moneda del documento es la del pago, no se muestra la propiedad
                    if (docRelacionado.Moneda.Equals(pagos.Moneda))
                        docRelacionado.TipoCambio = 0;

                    //MetodoPago
                    consulta2 = "SELECT METODO_PAGO FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparValorSql(folioDeFactura) + "'";
                    DataTable tblMetodoPago = repo.FillRecordSet(consulta2);
                    docRelacionado.MetodoDePago = tblMetodoPago.Rows[0]["METODO_PAGO"].ToString();
                    // A method stored as "NO IDENTIFICADO" in any letter case is handled as PPD,
                    // so it gets an instalment number and balances.
                    if (docRelacionado.MetodoDePago.ToUpper() == "NO IDENTIFICADO") docRelacionado.MetodoDePago = "PPD";

                    if (docRelacionado.MetodoDePago.Equals("PPD"))
                    {
                        //Parcialidad
                        //Sea o no una nota por factura, está considerando a todas aquellas de las que NO hay CPago
                        docRelacionado.NumeroParcialidad = 1;
                        // The instalment number is the count of other stamped (ESTATUS_FE = 0)
                        // payment folios for this invoice, or for a note with no invoice, plus one. With two earlier payments
                        // this gives 3. The current folio is excluded so that regenerating it
                        // keeps its number.
                        consulta2 = "SELECT IFNULL(COUNT(DISTINCT FOL_DOC),0)+1 AS PARCIALIDAD FROM tblNotasPorFactura RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC AND ESTATUS_FE = 0 WHERE (tblNotasPorFactura.FOLIO_FACT = '" + EscaparValorSql(folioDeFactura) + "' OR (tblNotasPorFactura.FOLIO_NV IS NULL AND tblRenCargosAbonos.FOL_REF = '" + EscaparValorSql(folioDeFactura) + "' AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI')) AND tblRenCargosAbonos.FOL_DOC <> '" + EscaparValorSql(strFacturaFolio) + "' ";
                        DataTable tblParcialidad = repo.FillRecordSet(consulta2);
                        if (tblParcialidad.Rows.Count > 0)
                            docRelacionado.NumeroParcialidad = Convert.ToInt32(tblParcialidad.Rows[0]["PARCIALIDAD"].ToString());

                        consulta2 = "SELECT FOLIO_FACT AS FOLIO_REL, FOL_REF AS FOLIO_NV, IFNULL(SUM(IMP_DOC),0) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO " +
                            "FROM tblNotasPorFactura RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' " +
                            "INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC AND ESTATUS_FE = 0 AND tblFacturaElectronica.TIPO_COMPROBANTE <> 7 WHERE (tblNotasPorFactura.FOLIO_FACT = '" + EscaparValorSql(folioDeFactura) + "' " +
                            "OR (tblNotasPorFactura.FOLIO_NV IS NULL AND tblRenCargosAbonos.FOL_REF = '" + EscaparValorSql(folioDeFactura) + "' AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI')) " +
                            "AND tblRenCargosAbonos.FOL_DOC <> '" + EscaparValorSql(strFacturaFolio) + "' GROUP BY FOLIO_FACT, FOL_REF ;";
                        //Obtener ya pagado
                        decimal parcialidadPagada = 0;
                        DataTable tblNVPagadaAhora = repo.FillRecordSet(consulta2);
                        if (tblNVPagadaAhora.Rows.Count > 0)
                        {
                            //Las facturas las devuleve en dos columnas diferentes, por lo que se tuvo que cambiar 
                            //de foreach en el select anterior se tuvo que hacer uno a uno aqui
                            foreach (DataRow nvTotales in tblNVPagadaAhora.Rows)
                            {
                                parcialidadPagada += Convert.ToDecimal(nvTotales["IMP_PAGADO"].ToString());
                            }
                        }

                        //Importe del saldo anterior
                        consulta2 = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparValorSql(folioDeFactura) + "' UNION SELECT IMP_DOC AS TOT_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparValorSql(folioDeFactura) + "';";
                        // The previous balance is the document total minus what earlier payments
                        // already covered, e.g. a total of 1000 with 300 paid before gives 700.
                        // The UNION looks in both invoices and sale-note headers, so a folio that
                        // is a sale note still finds a total; only the first row is used.
                        docRelacionado.ImporteSaldoAnterior = Math.Round(Convert.ToDecimal(repo.FillRecordSet(consulta2).Rows[0]["TOT_DOC"].ToString()), 2) - parcialidadPagada;
                    }
                    // The amount paid includes the adjustments on the same sale notes, e.g. 400
                    // paid plus 50 in adjustments gives 450. AJUSTESUMA always has a row because
                    // of IFNULL.
                    decimal importeLiquidado = Convert.ToDecimal(drDocumentos["IMP_PAGADO"].ToString()) + Convert.ToDecimal(tblAjuste.Rows[0]["AJUSTESUMA"].ToString());
                    docRelacionado.ImportePagado = Math.Round(importeLiquidado, 2);

                    //El calculo de SaldoInsoluto no debe ser mayor al Saldo anterior
                    if (docRelacionado.MetodoDePago.Equals("PPD"))
                    {
                        // With the figures above and 450 paid now, the unpaid balance is 700 - 450
                        // = 250. Nothing here limits the result, so it can come out negative.
                        docRelacionado.ImporteSaldoInsoluto = docRelacionado.ImporteSaldoAnterior - docRelacionado.ImportePagado;
                    }
                    else//Si es PUE
                    {
                        // For PUE the previous balance equals the amount paid, and the unpaid
                        // balance is left at its default.
                        docRelacionado.ImporteSaldoAnterior = docRelacionado.ImportePagado;
                    }
                    pagos.DocumentoRelacionado.Add(docRelacionado);
                }
                // The same Complemento is assigned on every pass, so after the loop it holds the
                // payments added on all passes.
                result.Complemento = complementoPagos;

                result.Complemento.Complementos.Add(pagos);
            }
            //CFDI.NotasDeVenta
            result.NotaDeVentas = new List<string>();
            //CFDI.NotaFactura
            result.NotaFactura = string.Empty;
            return result;
        }
    }
}
