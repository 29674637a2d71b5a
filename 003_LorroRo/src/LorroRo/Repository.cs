/*
 * Reads and writes the electronic-invoice tables through a DatabaseHelper. Most SQL is built as
 * text, with Escape doubling quotes and Numero normalising numbers, and a few calls bind ?
 * parameters instead. Most work goes to the global source, while receipts in tblRecibosEnc and
 * their folder use the ConexionAsistencia source, whose connection string falls back to the main
 * one when empty. GuardaEnTblFacturaElectronicaDesdeBroker saves a stamped CFDI: it writes the XML
 * file, inserts one row per folio and type, then fills the stamp, payment and currency columns
 * and, for invoices, the header totals. ActualizaEnTblRecibosEncDesdeBroker does the same for
 * receipts, saving XML and PDF files. Many failures in those two end in a message box and a false
 * result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using LorroRo.Models;
using ParametrosGenerales = LorroRo.Models.ParametrosGenerales;

namespace LorroRo
{
    /// <summary>
    /// Repository class definition.
    /// </summary>
    public class Repository: IRepository
    {
        /// <summary>
        /// The database helper
        /// </summary>
        private readonly DatabaseHelper _helper;

        /// <summary>
        /// Initializes a new instance of the <see cref="Repository" /> class.
        /// </summary>
        public Repository(string connectionString, string connectionStringAsistencia)
        {
            // Passing string.Empty makes the helper's second connection, and with it Provider, use
            // the main connection string. Null is not accepted, as Equals is called on it.
            if (connectionStringAsistencia.Equals(string.Empty)) connectionStringAsistencia = connectionString;
            _helper = new DatabaseHelper(connectionString, connectionStringAsistencia);
            // ConnectionString always keeps the main string, while Provider is built from the
            // second one, so the two differ only when a distinct second string is given.
            ConnectionString = connectionString;
            Provider = _helper.GetDbProviderFactory(connectionStringAsistencia);
        }
        
        /// <summary>
        /// Gets the empresa parametros generales.
        /// </summary>
        /// <returns>ParametrosGenerales.</returns>
        public ParametrosGenerales GetEmpresaParametrosGenerales()
        {
            // Every row is read and each one overwrites the same result, so the last row returned
            // wins. With no rows, the new object comes back with every property left at its
            // default.
            string strSQL = "select * from tblparametrosgenerales";
            DataTable dt = _helper.GetRecordSet(strSQL, PSDataSources.ConexionGlobal);

            ParametrosGenerales result = new ParametrosGenerales();
            foreach (DataRow dr in dt.Rows)
            {
                result.CodigoSucursal = dr["COD_SUCU"].ToString();
                // Convert.ToInt16 throws on DBNull or on values outside -32768 to 32767, so the
                // three flag columns must hold small numbers.
                result.FacturaElectronicaFolioNumero = Convert.ToInt16(dr["FE_FOLIONUM"]);
                result.FacturaDescripcionUnidad = Convert.ToInt16(dr["FE_DESCUND"]);
                result.RutaXmlFactura = dr["FE_RUTAXML"].ToString();
                result.FacturaElectronicaUsuario = dr["FE_USUARIO"].ToString();
                result.FacturaElectronicaPassword = dr["FE_CONTRASENA"].ToString();
                result.FacturaElectronicaCertificado = dr["FE_CERTIFICADO"].ToString();
                result.FacturaElectronicaLlave = dr["FE_LLAVE"].ToString();
                result.FacturaElectronicaLlavePassword = dr["FE_LLAVEPWD"].ToString();
                result.FacturaElectronicaCancelaSAT = Convert.ToInt16(dr["FE_CANCELASAT"]);
                result.ZonaHoraria = dr["FE_ZONAHORA"].ToString();
                
                // The certificate expiry must be a non-null date; DBNull throws here instead of
                // leaving a default.
                result.CertificadoFechaVencimiento = Convert.ToDateTime(dr["FE_VENCERT"]);
            }

            return result;
        }
        
        /// <summary>
        /// Guardars the factura electronica.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>System.Boolean.</returns>
        public bool GuardarFacturaElectronica(SaveFacturaRequest request)
        {
            // Strings are quoted after Escape. Type and status go in unquoted as bytes (0 to 255)
            // and the year as Int32, so text such as "abc" or a status of "300" throws before any
            // SQL runs. A null string property becomes the empty literal '' because concatenating
            // null yields empty text.
            string strSql = "INSERT INTO tblFacturaElectronica (FOLIO_INTERNO, TIPO_COMPROBANTE, ESTATUS_FE, FOLIO_FISCAL, SERIE_FISCAL, " +
                            "MENSAJE_FE, SELLO_FE, ANO_APROBACION, NO_APROBACION, NO_CERTIFICADO, CADENA_ORIGINAL) " +
                            "VALUES ('" + Escape(request.FolioInterno) + "', " +
                            Convert.ToByte(request.TipoComprobante) + "," +
                            Convert.ToByte(request.Status) + ",'" +
                            Escape(request.FolioFiscal) + "','" +
                            Escape(request.SerieFiscal) + "', '" +
                            Escape(request.MessageError) + "', '" +
                            Escape(request.Sello) + "'," +
                            Convert.ToInt32(request.AnioAprobacion) + ",'" +
                            Escape(request.NumeroAprobacion) + "','" +
                            Escape(request.NumeroCertificado) + "', '" +
                            Escape(request.CadenaOriginal) + "')";

            try
            {
                // The result is true only when the insert reports at least one affected row.
                return _helper.ExecuteNonQuery(strSql, PSDataSources.ConexionGlobal) > 0;

            }
            catch (Exception)
            {
                // Rethrowing keeps the original stack, so every database error reaches the caller
                // rather than becoming false.
                throw;
            }
        }
        
        /// <summary>
        /// Obtenerws the credenciales.
        /// </summary>
        /// <returns>Credenciales.</returns>
        public Credenciales ObtenerCredenciales()
        {
            // Each property is read with its own scalar query over the global source, from the
            // same FE_USUARIO and FE_CONTRASENA columns that GetEmpresaParametrosGenerales loads.
            return new Credenciales()
                   {
                       UserName = this.ExecuteScalar<string>("SELECT FE_USUARIO FROM tblParametrosGenerales"),
                       Password = this.ExecuteScalar<string>("SELECT FE_CONTRASENA FROM tblParametrosGenerales"),
                   };
        }

        /// <summary>
        /// Obtenerws the uuid factura.
        /// </summary>
        /// <param name="folioInterno">The folio interno.</param>
        /// <returns>System.String.</returns>
        public string ObtenerUUIDFactura(string folioInterno)
        {
            // Type 1 is the code GuardaEnTblFacturaElectronicaDesdeBroker stores for
            // TipoComprobante.factura, so this overload finds only the invoice row of the folio.
            string sql = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + Escape(folioInterno) + "' AND TIPO_COMPROBANTE = 1;";
            return _helper.ExecuteScalar<string>(sql, PSDataSources.ConexionGlobal);
        }
        
        /// <summary>
        /// Obtenerws the uuid factura.
        /// </summary>
        /// <param name="folioInterno">The folio interno.</param>
        /// <param name="tipoDeComprobante">The tipo de comprobante.</param>
        /// <returns>System.String.</returns>
        public string ObtenerUUIDFactura(string folioInterno, string tipoDeComprobante)
        {
            // The type passes through Numero, so it must parse as a number: "3" stays 3, while
            // "abc" throws FormatException before the query runs.
            string sql = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + 
                         Escape(folioInterno) + "' AND TIPO_COMPROBANTE = " + Numero(tipoDeComprobante) + ";";
            return _helper.ExecuteScalar<string>(sql, PSDataSources.ConexionGlobal);
        }

        /// <summary>
        /// Queues a folio in tblFEPendientes with its type, error text and email list, but only
        /// when no row for that folio exists yet. Repeated calls therefore keep the first error.
        /// EliminarFacturaPendiente removes the entry.
        /// </summary>
        public void GuardaEntblFEPendientes(string strFacturaFolio, string strTipoDocto, string strEmails, string error)
        {

            DataTable dtPendiente = FillRecordSet(
                               "SELECT FOLIO FROM tblFEPendientes WHERE FOLIO ='" + Escape(strFacturaFolio) + "'");

            if (dtPendiente.Rows.Count == 0)
            {
                // Only the second character of a longer type code is kept, so "F1" becomes "1" and
                // "FAC" becomes "A"; a one-character code is stored as is.
                if (strTipoDocto.Length > 1) strTipoDocto = strTipoDocto.Substring(1, 1);

                int lenght = error.Length;
                
                int lenghtEmail = strEmails.Length;
                
                // Error text is capped at 255 characters and the email list at 100, so a
                // 300-character error keeps its first 255.
                if (lenght > 255) lenght = 255;
                if (lenghtEmail > 100) lenghtEmail = 100;
                
                // The error text swaps each single quote for a middle dot instead of going through
                // Escape, so quotes never reach ERRORMSG. FOLIONV is always inserted empty.
                string strSQL = "INSERT INTO tblFEPendientes (FOLIO, TIPO, ERRORMSG, FOLIONV, LISTAEMAIL) VALUES ('" + Escape(strFacturaFolio) + "', '" + 
                                 Escape(strTipoDocto) + "', '" + error.Substring(0, lenght).Replace("'", "·") + "', '','" + 
                                 Escape(strEmails.Substring(0, lenghtEmail)) + "')";
                
                try
                {
                    _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionGlobal);
                }
                catch (Exception)
                {
                    // Insert errors propagate unchanged to the caller.
                    throw;
                }
                
            }
        }

        /// <summary>
        /// Takes the stamped CFDI XML for one folio, saves it to disk and records it in
        /// tblFacturaElectronica. It returns false after a message box when a guarded database step
        /// fails, and true when it reaches the end, including when the XML carries no stamp.
        /// </summary>
        public bool GuardaEnTblFacturaElectronicaDesdeBroker(string strXml, string strCadenaOriginal, TipoComprobante tipoComp, string folioInterno)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A UTF-8 declaration is prepended, so strXml must not carry its own XML declaration,
            // which LoadXml would reject.
            xmlDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" + strXml);
            XmlNode eComprobante = xmlDoc.SelectSingleNode("//*");
            string sRutaXML = string.Empty;

            
            // This call runs outside the try, so a database or conversion error in
            // GetEmpresaParametrosGenerales reaches the caller instead of a message box.
            LorroRo.Models.ParametrosGenerales config = GetEmpresaParametrosGenerales();
            try
            {
                sRutaXML = config.RutaXmlFactura;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            // An empty configured path skips writing the file, but the database steps still run.
            if (!sRutaXML.Equals(string.Empty))
            {
                sRutaXML += "\\";
                // The trailing backslash is collapsed when the path already ends in one, e.g.
                // "C:\\xml\\" becomes "C:\\xml\\"; this also collapses any doubled backslash
                // inside the path. A leading network-share prefix is kept.
                sRutaXML = (sRutaXML.StartsWith(@"\\") ? @"\" : "") + sRutaXML.Replace(@"\\", @"\");
                if (!System.IO.Directory.Exists(sRutaXML))
                    System.IO.Directory.CreateDirectory(sRutaXML);
                // The file is named after the internal folio with an upper-case .XML extension,
                // and Save overwrites any existing file of that name.
                xmlDoc.Save(sRutaXML + folioInterno + ".XML"); 
            }
            
            string strTipoComp = "";
            // Maps the enum to the numeric code stored in TIPO_COMPROBANTE. No case yields 8, and
            // a value without a case leaves the code empty.
            switch (tipoComp)
            {
                case TipoComprobante.factura:
                    strTipoComp = "1";
                    break;
                case TipoComprobante.notaDeCargo:
                    strTipoComp = "2";
                    break;
                case TipoComprobante.notaDeCredito:
                    strTipoComp = "3";
                    break;
                case TipoComprobante.pago:
                    strTipoComp = "4";
                    break;
                case TipoComprobante.recibo:
                    strTipoComp = "5";
                    break;
                case TipoComprobante.reciboHonorarios:
                    strTipoComp = "6";
                    break;
                case TipoComprobante.reciboNomina:
                    strTipoComp = "7";
                    break;
                case TipoComprobante.traslado:
                    strTipoComp = "9";
                    break;
            }
            // New invoice rows start with status 0, while the receipt method writes 1.
            string strEstCFDi = "0";
            // Folio, Sello and NoCertificado are required: a missing one throws
            // NullReferenceException here, outside any try.
            string strFolioFiscal = eComprobante.Attributes["Folio"].Value;
            // Lowercase "anoAprobacion" is read here while the other attributes are
            // capitalised; missing optional ones become empty or "0".
            string strSerieFiscal = eComprobante.Attributes["Serie"] == null ? "" : eComprobante.Attributes["Serie"].Value;
            string strMsg = "";
            string sello = eComprobante.Attributes["Sello"].Value;
            string anioAprobacion = (eComprobante.Attributes["anoAprobacion"] != null) ? eComprobante.Attributes["anoAprobacion"].Value : "0";
            string noAprobacion = (eComprobante.Attributes["noAprobacion"] != null) ? eComprobante.Attributes["noAprobacion"].Value : "0";
            string noCertificado = eComprobante.Attributes["NoCertificado"].Value;
            string strCadOri = strCadenaOriginal;
            string strSQL = "";
            DataTable dtCtrl;
            try
            {
                // Conversions inside this try, such as Convert.ToInt32 on a non-numeric approval
                // year, are caught together with the query errors and end in a message box and
                // false.
                dtCtrl = _helper.GetRecordSet("SELECT * FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + Escape(folioInterno) + "' AND TIPO_COMPROBANTE = " + strTipoComp + ";",
                                             PSDataSources.ConexionGlobal);

                // An existing row for this folio and type is not replaced; only the later UPDATE
                // changes it. A folio keeps one row per type, as its advance note (7) beside its
                // invoice (1).
                if (dtCtrl.Rows.Count == 0)
                {
                    // Stamp, payment and currency columns are inserted as empty strings, and
                    // CONCILIADA and LUGAR_EXPED as 0, so the row exists before the stamp update
                    // fills them.
                    strSQL = "INSERT INTO tblFacturaElectronica (FOLIO_INTERNO, TIPO_COMPROBANTE, ESTATUS_FE, FOLIO_FISCAL, SERIE_FISCAL, " +
                                "MENSAJE_FE, SELLO_FE, ANO_APROBACION, NO_APROBACION, NO_CERTIFICADO, CADENA_ORIGINAL, TIMBRE_UUID, " +
                                "FECHA_TIMBRADO, SELLO_SAT, CERTIFICADO_SAT, REGIMENES, COND_PAGO, METODO_PAGO, " +
                                "NUMCTA_PAGO, LUGAR_EXPED, TIPO_MONEDA, CONCILIADA, CVEPAGO_SAT) VALUES ('" + 
                                Escape(folioInterno) + "', " + Convert.ToByte(strTipoComp) + "," + 
                                Convert.ToByte(strEstCFDi) + ",'" +
                                Escape(strFolioFiscal) + "','" +
                                Escape(strSerieFiscal) + "', '" +
                                strMsg + "', '" +
                                Escape(sello) + "'," +
                                Convert.ToInt32(anioAprobacion) + ",'" +
                                Escape(noAprobacion) + "','" +
                                Escape(noCertificado) + "', '" +
                                Escape(strCadOri) + "', '', '', '', '', '', '', '', '', 0, '', 0, '')";

                    _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionGlobal);
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            XmlNamespaceManager namespaceMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            string version = string.Empty;
            // Version is read first, with lowercase version as the fallback. If neither attribute
            // exists, the Value access throws.
            if (xmlDoc.DocumentElement.Attributes["Version"] == null)
                version = xmlDoc.DocumentElement.Attributes["version"].Value;
            else
                version = xmlDoc.DocumentElement.Attributes["Version"].Value;


            // Only the exact text "4.0" selects the version 4 namespace. Any other value, such as
            // "3.3", is queried with the version 3 namespace, so the cfdi: paths match only
            // documents in that namespace.
            if (version == "4.0")
            {
                namespaceMgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");                
            }
            else
            {
                namespaceMgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            }
            namespaceMgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            // The stamp is searched for only under Comprobante/Complemento of the chosen cfdi
            // namespace.
            XmlNode eTimbreFiscalDigital = xmlDoc.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", 
                                                                    namespaceMgr);
            // Without a TimbreFiscalDigital complement, the stamp, regimen and totals updates are
            // skipped. The method still returns true, leaving the inserted placeholders.
            if (eTimbreFiscalDigital != null)
            {
                // Once the complement is found, UUID, FechaTimbrado, SelloSAT and NoCertificadoSAT
                // must all be present, or the Value access throws.
                string strTimbreFiscalUUID = eTimbreFiscalDigital.Attributes["UUID"].Value;
                string strFechaTimbradoXX = eTimbreFiscalDigital.Attributes["FechaTimbrado"].Value;
                string strSelloSAT = eTimbreFiscalDigital.Attributes["SelloSAT"].Value;
                string strNoCertificadoSAT = eTimbreFiscalDigital.Attributes["NoCertificadoSAT"].Value;

                // Active regimen codes are joined with commas. If none is active, the row with
                // code 1 is used, and if that is also absent, REGIMENES is stored empty.
                strSQL = "SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0";
                DataTable dtReg = FillRecordSet(strSQL);

                string strRegsImpuestosLocales = string.Empty;
                if (dtReg.Rows.Count.Equals(0))
                {
                    strSQL = "SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE COD_REGIMEN = 1";
                    dtReg = FillRecordSet(strSQL);
                }

                foreach (DataRow rReg in dtReg.Rows) strRegsImpuestosLocales += rReg["COD_REGIMEN"] + ",";
                // Drops the trailing comma: codes 3 and 5 give "3,5," and then "3,5".
                if (strRegsImpuestosLocales.Length > 1) strRegsImpuestosLocales = strRegsImpuestosLocales.Substring(0, strRegsImpuestosLocales.Length - 1);
                
                // Optional payment attributes of the root default to empty text.
                string strCondiciones = (xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["CondicionesDePago"] == null) ? "" : xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["CondicionesDePago"].Value;
                String strMetodoPago = string.Empty;
                if (xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["MetodoPago"] != null)
                    strMetodoPago = xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["MetodoPago"].Value;

                String strFormaPago = string.Empty;
                if (xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["FormaPago"] != null)
                    strFormaPago = xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["FormaPago"].Value;
                 
                String strNumCtaPago = String.Empty;
                // The update clears NUMCTA_PAGO and sets LUGAR_EXPED to 0, whatever the document
                // says.
                string strLugarExp = "0";
                // METODO_PAGO receives at most the first 30 characters.
                if (strMetodoPago.Length > 30) strMetodoPago = strMetodoPago.Substring(0, 30);
                strSQL = "SELECT ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                DataTable dtMon = FillRecordSet(strSQL);
                // Rows[0] throws when tblMonedas has no row with code 1. This sits outside any
                // try, so the error reaches the caller.
                string strMonedaAbv = dtMon.Rows[0]["ABREVIA"].ToString();

                // The update matches the same folio and type as the insert check, so it also
                // refreshes a row that existed before this call.
                strSQL = "UPDATE tblFacturaElectronica SET TIMBRE_UUID='" + Escape(strTimbreFiscalUUID) + "', FECHA_TIMBRADO='" + Escape(strFechaTimbradoXX) +
                            "', SELLO_SAT= '" + Escape(strSelloSAT) + "', CERTIFICADO_SAT='" + Escape(strNoCertificadoSAT) + "', REGIMENES='" + Escape(strRegsImpuestosLocales) +
                            "', COND_PAGO='" + Escape(strCondiciones) + "', METODO_PAGO='" + Escape(strMetodoPago) + "', NUMCTA_PAGO='" + strNumCtaPago +
                            "', LUGAR_EXPED=" + strLugarExp + ", TIPO_MONEDA='" + Escape(strMonedaAbv) + "' , CVEPAGO_SAT='" + Escape(strFormaPago) +
                            "' WHERE FOLIO_INTERNO='" + Escape(folioInterno) + "' AND TIPO_COMPROBANTE = " + strTipoComp + ";";


                try
                {
                    _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionGlobal);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return false;
                }

                /* Actualiza subtotales e IVA en factura por si hay algun descuento */
                if (tipoComp.Equals(TipoComprobante.factura))
                {
                    // COUNT(*) becomes a flag: any nonzero count means the folio has rows in
                    // tblFacturasServ, and its header totals are then left untouched.
                    int rows = this.ExecuteScalar<Int32>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + Escape(folioInterno) + "'");
                    bool existe = Convert.ToBoolean(rows);
                    if (!existe)
                    {
                        // A missing SubTotal, Descuento or Total defaults to "0", and IVA is 0
                        // when there is no Impuestos node or no TotalImpuestosTrasladados.
                        string strSubTot = xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["SubTotal"] == null ? "0" :
                                            xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["SubTotal"].Value;
                        string strDescTot = xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["Descuento"] == null ? "0" :
                                             xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["Descuento"].Value;
                        string strIvaTot = "0";
                        if (xmlDoc.SelectSingleNode("//cfdi:Comprobante/cfdi:Impuestos", namespaceMgr) != null)
                            strIvaTot = xmlDoc.SelectSingleNode("//cfdi:Comprobante/cfdi:Impuestos", namespaceMgr).Attributes["TotalImpuestosTrasladados"] == null ?
                                           "0" : xmlDoc.SelectSingleNode("//cfdi:Comprobante/cfdi:Impuestos", namespaceMgr).Attributes["TotalImpuestosTrasladados"].Value;
                        string strTotDoc = xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["Total"] == null ? "0" :
                                            xmlDoc.SelectSingleNode("//cfdi:Comprobante", namespaceMgr).Attributes["Total"].Value;

                        try
                        {
                            // Numero normalises each amount through decimal in invariant culture,
                            // so "1,160.50" is written as 1160.50. Unparseable text throws inside
                            // this try and ends in a message box and false.
                            strSQL = "UPDATE tblFacturasEnc SET SUB_DOC = " + Numero(strSubTot) + ", DES_CLI = " + Numero(strDescTot) + ", IVA_DOC = " + Numero(strIvaTot) +
                                        ", TOT_DOC = " + Numero(strTotDoc) + " WHERE FOLIO_FAC='" + Escape(folioInterno) + "';";

                            _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionGlobal);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Runs a query against the global source and returns the helper's DataTable; the invoice
        /// methods use it for lookups.
        /// </summary>
        public DataTable FillRecordSet(string sql)
        {
            return _helper.GetRecordSet(sql, PSDataSources.ConexionGlobal);
        }
        /// <summary>
        /// Runs a scalar query against the global source, with the helper converting the result to
        /// T.
        /// </summary>
        public T ExecuteScalar<T>(string sql)
        {
            return _helper.ExecuteScalar<T>(sql, PSDataSources.ConexionGlobal);
        }
        /// <summary>
        /// Unlike the helpers above, this one lets the caller choose the data source. Values given
        /// after it fill the "?" parameters of the SQL in order.
        /// </summary>
        public int ExecuteNonQery(string sql, PSDataSources dataSource, params object[] valores)
        {
            return _helper.ExecuteNonQuery(sql, dataSource, valores);
        }
        /// <summary>
        /// Deletes every pending row with that folio, whatever its type, undoing
        /// GuardaEnTblFEPendientes.
        /// </summary>
        public void EliminarFacturaPendiente(string folioFactura)
        {
            string strSQL = "DELETE FROM tblFEPendientes WHERE FOLIO='" + Escape(folioFactura) + "'";
            _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionGlobal);
        }

        /// <summary>
        /// Actualizas the en TBL recibos enc desde broker.
        /// </summary>
        /// <param name="opRes">The op res.</param>
        /// <param name="strCadenaOriginal">The string cadena original.</param>
        /// <param name="IDPersona">The identifier persona.</param>
        /// <param name="periodo">The periodo.</param>
        /// <param name="folioFactura">The folio factura.</param>
        /// <returns>System.Boolean.</returns>
        public bool ActualizaEnTblRecibosEncDesdeBroker(CFDiTimbradoResponse opRes, string strCadenaOriginal, string IDPersona, string periodo, string folioFactura)
        {


            // The XML comes from the response's parsed document, so no declaration is prepended as
            // in the invoice method.
            string strXml = opRes.Factura.OuterXml;
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXml);
            // Folio, Sello and NoCertificado of this root are required below, while Serie is
            // optional.
            XmlNode eComprobante = xmlDoc.SelectSingleNode("//*");
            /* Guarda archivo XML en la ruta de la CFDi */
            string sFolioInterno = folioFactura;
            string sRutaRecibosXML = string.Empty;
            string strSQL = "SELECT RUTA_RECIBOS FROM tblEmpresa";

            try
            {
                
                // The receipt folder comes from tblEmpresa over the ConexionAsistencia source. If
                // this query fails, the method returns false without showing a message.
                sRutaRecibosXML = _helper.ExecuteScalar<string>(strSQL, PSDataSources.ConexionAsistencia);
            }
            catch (Exception ex)
            {
                return false;
            }

            // An empty configured folder skips both files but not the database updates.
            if (!sRutaRecibosXML.Equals(string.Empty))
            {
                sRutaRecibosXML += "\\";
                // For example, "\\srv\rec" becomes "\\srv\rec\" after the append. Replace turns it
                // into "\srv\rec\", and the restored prefix gives "\\srv\rec\" again.
                sRutaRecibosXML = (sRutaRecibosXML.StartsWith(@"\\") ? @"\" : "") + sRutaRecibosXML.Replace(@"\\", @"\");
                if (!System.IO.Directory.Exists(sRutaRecibosXML))
                    System.IO.Directory.CreateDirectory(sRutaRecibosXML);
                xmlDoc.Save(sRutaRecibosXML + sFolioInterno + ".XML");
                byte[] pdfSave = opRes.VersionImpresa;
                // The printable version is written beside the XML, with the same folio name and a
                // .PDF extension, replacing any earlier file.
                System.IO.File.WriteAllBytes(sRutaRecibosXML + sFolioInterno + ".PDF", pdfSave);
            }
            // Receipts get status 1, but it is written only by the second update, so a receipt
            // without a stamp keeps its previous ESTATUS_CFDI.
            string strEstCFDi = "1";

            /* Obtiene informacion de la factura electronica generada */
            string strFolioFiscal = eComprobante.Attributes["Folio"].Value;
            string strSerieFiscal = eComprobante.Attributes["Serie"] == null ? "" : eComprobante.Attributes["Serie"].Value;
            string strMsg = "";
            string sello = eComprobante.Attributes["Sello"].Value;
            string noCertificado = eComprobante.Attributes["NoCertificado"].Value;
            string strCadOri = strCadenaOriginal;

            try
            {
                // Rows are matched by person and by period, with the period normalised by Numero.
                // The document's own Sello is stored in SELLO_SAT here.
                strSQL = "UPDATE tblRecibosEnc SET FOLIO_FISCAL='" + Escape(strFolioFiscal) + "',NO_CERTIFICADO='" + Escape(noCertificado) +
                            "',SELLO_SAT='" + Escape(sello) + "',MENSAJE='" + strMsg + "' WHERE ID_PERSONA = '" + Escape(IDPersona) + "' AND ID_PERIODO = " + Numero(periodo);

                // Both receipt updates go to the ConexionAsistencia source, not the global one
                // used for invoices.
                _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionAsistencia);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }


            XmlNamespaceManager namespaceMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            string version = string.Empty;
            if (xmlDoc.DocumentElement.Attributes["Version"] == null)
                version = xmlDoc.DocumentElement.Attributes["version"].Value;
            else
                version = xmlDoc.DocumentElement.Attributes["Version"].Value;


            if (version == "4.0")
            {
                namespaceMgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");                
            }
            else
            {
                namespaceMgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            }
            namespaceMgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            XmlNode eTimbreFiscalDigital = xmlDoc.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", namespaceMgr);
            // When the stamp exists, this second update overwrites SELLO_SAT with the stamp's
            // SelloSAT and adds the date, UUID and certificate.
            if (eTimbreFiscalDigital != null)
            {
                // All four stamp attributes must exist once the complement is found, or the Value
                // access throws.
                string strTimbreFiscalUUID = eTimbreFiscalDigital.Attributes["UUID"].Value;
                string strFechaTimbradoXX = eTimbreFiscalDigital.Attributes["FechaTimbrado"].Value;
                string strSelloSAT = eTimbreFiscalDigital.Attributes["SelloSAT"].Value;
                string strNoCertificadoSAT = eTimbreFiscalDigital.Attributes["NoCertificadoSAT"].Value;

                try
                {
                    strSQL = "UPDATE tblRecibosEnc SET FECHA_TIMBRADO='" + Escape(strFechaTimbradoXX) +
                                "',TIMBRE_UUID='" + Escape(strTimbreFiscalUUID) +
                                "',SELLO_SAT='" + Escape(strSelloSAT) +
                                "',CERTIFICADO_SAT='" + Escape(strNoCertificadoSAT) +
                                "',ESTATUS_CFDI=" + strEstCFDi +
                                ", MENSAJE='" + strMsg + "' WHERE ID_PERSONA = '" + Escape(IDPersona) + "' AND ID_PERIODO = " + Numero(periodo);

                    _helper.ExecuteNonQuery(strSQL, PSDataSources.ConexionAsistencia);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return false;
                }

            }

            return true;
        }
       

        /// <summary>
        /// Returns the RFC of the company row with code 1, with spaces, hyphens and underscores
        /// removed, so "AB C-12_3" becomes "ABC123".
        /// </summary>
        public string ObtenerRFCEmpresa()
        {
            string strRes = "";
            string strSQL = "SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = 1";
            strRes = _helper.ExecuteScalar<string>(strSQL, PSDataSources.ConexionGlobal).Replace(" ", "").Replace("-", "").Replace("_", "");
            return strRes;
        }

        /// <summary>
        /// Looks up a branch description by COD_SUCU, the column GetEmpresaParametrosGenerales also
        /// reads into CodigoSucursal.
        /// </summary>
        public string ObtenerNombreSucursal(string codigoSucursal)
        {
            string strSQL = "SELECT DES_SUCU FROM tblSucursales WHERE COD_SUCU = '" + Escape(codigoSucursal) + "'";
            return _helper.ExecuteScalar<String>(strSQL, PSDataSources.ConexionGlobal);
        }

        /// <summary>
        /// Returns how many tblImpuestos rows have this code and INTEGRA_IMP = 1, so any result
        /// above 0 means the tax is flagged. The int key is appended without quotes.
        /// </summary>
        public Int32 EsImpuestoIntegrado(int claveImpto)
        {
            
            string strSQL = "SELECT COUNT(*) FROM tblImpuestos WHERE COD_IMP = " + claveImpto + " AND INTEGRA_IMP = 1;";
            return _helper.ExecuteScalar<Int32>(strSQL, PSDataSources.ConexionGlobal);

        }

        /// <summary>
        /// The issuing company, company 1 of tblEmpresa.
        /// </summary>
        public Empresa ObtenerEmpresa()
        {
            // The company code is bound as a parameter. Only the first row is read, and null comes
            // back when no row matches.
            DataTable dt = _helper.GetRecordSet("SELECT NOM_EMP, RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = ?", PSDataSources.ConexionGlobal, 1);
            if (dt.Rows.Count == 0)
                return null;
            return new Empresa { Nombre = dt.Rows[0]["NOM_EMP"].ToString(), RFC = dt.Rows[0]["RFC1_EMP"].ToString() };
        }

        /// <summary>
        /// Stores the stamp data of an electronic invoice already saved.
        /// </summary>
        public void ActualizaFacturaElectronicaTimbre(string timbreUUID, string fechaTimbrado, string selloSat, string certificadoSat, string folioInterno)
        {
            // Values bind to the ? markers in order. The row is matched by folio alone, so every
            // TIPO_COMPROBANTE row of that folio receives the same stamp.
            _helper.ExecuteNonQuery("UPDATE tblFacturaElectronica SET TIMBRE_UUID = ?, FECHA_TIMBRADO = ?, SELLO_SAT = ?, CERTIFICADO_SAT = ? WHERE FOLIO_INTERNO = ?",
                                    PSDataSources.ConexionGlobal, timbreUUID, fechaTimbrado, selloSat, certificadoSat, folioInterno);
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get;
            // Set once in the constructor to the main connection string, even when the second one
            // differs.
            private set;
        }

        /// <summary>
        /// Gets or sets the provider.
        /// </summary>
        /// <value>The provider.</value>
        public DbProviderFactory Provider
        {
            get;
            // Built from the second connection string, which is the main one when string.Empty was
            // passed.
            private set;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a SQL string literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        private static string Escape(string value)
        {
            // For example, it's becomes it''s. Null stays null, and string concatenation turns it
            // into an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses a numeric value and writes it back as a SQL numeric literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        private static string Numero(string value)
        {
            // NumberStyles.Number allows a sign, thousands separators and a decimal point in
            // invariant form. "1,234.50" becomes 1234.50 and "-3" stays -3, while empty, null or
            // non-numeric text throws.
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
