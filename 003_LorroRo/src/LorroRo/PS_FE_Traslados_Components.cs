/*
 * Builds, seals, stamps, stores and cancels Mexican CFDi documents on top of a repository and a
 * CFDi engine, and shows Windows Forms previews and message boxes along the way. Concrete builders
 * make a request, pass it through Construir to validate it and through Prefacturar to get a
 * pre-invoice, then hand that to MostrarPrefactura (invoices) or MostrarPrerecibo (payroll
 * receipts). Those methods take the cached certificate data, sign the original string with SHA256
 * in GenerarSello256, ask the engine to stamp, and write the result back through the repository.
 * Every failure ends in a response with ProcesoExitoso false and an XML stub with status -1, and
 * Prefacturar then records the document as pending. The repository and a single report file path
 * are shared by all these steps; each preview overwrites that file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LorroRo
{
    /// <summary>
    /// Exception that carries only a message, with no extra data of its own.
    /// </summary>
    public class ErrorCfdi5Exception : Exception
    {
        /// <summary>
        /// Passes the message straight to the base Exception.
        /// </summary>
        public ErrorCfdi5Exception(string mensaje)
            : base(mensaje)
        {
        }
    }

    /// <summary>
    /// Abstract base whose subclasses supply Generar and GenerarNomina and reuse the protected
    /// preview, seal, stamp and pending-record steps below.
    /// </summary>
    public abstract class CFDiBuilder : ICFDiBuilder
    {
        #region "Variables Globales"
        
        /// <summary>
        /// Built once in the constructor from both connection strings; every query, save and
        /// credential lookup in this class goes through it.
        /// </summary>
        private readonly IRepository _repository;
        /// <summary>
        /// Path of the PDF handed to the preview form; MostrarPrefactura and MostrarFactura both
        /// overwrite it, so a stamped invoice replaces the pre-invoice shown before it.
        /// </summary>
        private String _strReportFileName = String.Empty;

        #endregion

        protected CFDiBuilder(string connectionStringDSN, string connectionStringAsistencia)
        {
            // The repository gets both the DSN connection and the attendance connection;
            // MostrarPrerecibo later targets the attendance one by name.
            _repository = new Repository(connectionStringDSN, connectionStringAsistencia);
            // GetTempFileName creates an empty temp file and returns its absolute path, and
            // Path.Combine returns its second argument when that is rooted, so the report goes in
            // the temp folder under that name with a .pdf extension.
            _strReportFileName = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, System.IO.Path.ChangeExtension(System.IO.Path.GetTempFileName(), "pdf"));
        }

        /// <summary>
        /// Exposes the shared repository to subclasses so that they query the same connections as
        /// this base.
        /// </summary>
        protected IRepository Repository
        {
            get { return _repository; }
        }

        /// <summary>
        /// Subclasses implement the whole invoice flow here, typically through Construir,
        /// Prefacturar and MostrarPrefactura; the return value reports success.
        /// </summary>
        public abstract Boolean Generar(String strFacturaFolio, Byte strTipoDocto, 
            String strEmails, Boolean bRevisaFacturasPendientes,
            Boolean bDescuentoDesglosado, Byte bOrigenDatos,
            String metodoPago, String cuentaPago, Boolean imprimirNotasVenta);

        /// <summary>
        /// Subclasses implement the payroll flow here for one person and period, typically ending
        /// in MostrarPrerecibo.
        /// </summary>
        public abstract Boolean GenerarNomina(string strPersona, string strPeriodo, string strEmails);

        /// <summary>
        /// Returns the TIPO_CAMBIO value from the ini file beside the executable, or the given rate
        /// when the file or key is absent.
        /// </summary>
        protected Decimal TomarTipoDeCambioDeArchivoIni(Decimal tipoDeCambio)
        {
            // The ini file is looked up in the application startup folder, not the working
            // directory.
            String strArchivoINI = System.Windows.Forms.Application.StartupPath + "\\FactIdeaDll.ini";

            if (System.IO.File.Exists(strArchivoINI))
            {
                String strLinea;
                System.IO.StreamReader reader = null;

                try
                {
                    reader = new System.IO.StreamReader(strArchivoINI);

                    // Scans line by line and stops at the first matching key, so a later
                    // TIPO_CAMBIO line never overrides an earlier one.
                    while ((strLinea = reader.ReadLine()) != null)
                    {
                        // Uppercasing and dropping all spaces makes keys match loosely:
                        // "tipo_cambio = 17.25" becomes ["TIPO_CAMBIO", "17.25"] and returns
                        // 17.25; Convert.ToDecimal parses with the current culture.
                        String[] strLineaArreglo = strLinea.ToUpper().Replace(" ", "").Split('=');

                        //Validacion del Tipo de cambio
                        if (strLineaArreglo[0].Equals("TIPO_CAMBIO"))
                            return Convert.ToDecimal(strLineaArreglo[1]);

                    }
                }
                finally
                {
                    // Closes the reader whether the loop returns early, ends, or a parse throws.
                    if (reader != null) reader.Close();
                }

            }
            return tipoDeCambio;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: O'Neil becomes
        /// O''Neil; null stays null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Turns a period into a bare integer SQL literal, or the word NULL when it doesn't parse.
        /// </summary>
        private static string PeriodoSql(string valor)
        {
            long numero;
            // NumberStyles.Integer allows surrounding spaces and a leading sign, so " 12 " yields
            // "12" and "-3" yields "-3", while "12a" or an empty string yields "NULL".
            return long.TryParse(valor, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out numero)
                ? numero.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : "NULL";
        }

        /// <summary>
        /// Signs the original string with the base64 certificate and private key and returns the
        /// signature as base64; any failure surfaces as an exception that both callers turn into an
        /// error response.
        /// </summary>
        private String GenerarSello256(String cadena_original, String strCertificadoB64, String strLlavePrivadaB64, String llaveArchivoKey)
        {
            
            Byte[] strCertificado = Convert.FromBase64String(strCertificadoB64);
            Byte[] strLlavePrivada = Convert.FromBase64String(strLlavePrivadaB64);
            
            // The third argument is itself base64 and holds the encrypted key password, not the
            // password in clear.
            Byte[] strKeyConverted = Convert.FromBase64String(llaveArchivoKey);

            FenveRex.Crypto.Utils preferences = new FenveRex.Crypto.Utils();

            String actualPassword = System.Text.Encoding.UTF8.GetString(preferences.Decrypt(strKeyConverted));

            String sello;

            // el conjunto de caracteres para la codificación se relaciona con el identificador
            // del objeto Oid asociado con el nombre del algoritmo (SHA256).
            String identificador_de_algoritmo = "SHA256";

            // Loading the certificate throws on bytes that are not a certificate, which the
            // callers catch and report.
            System.Security.Cryptography.X509Certificates.X509Certificate2 oX509 =
                new System.Security.Cryptography.X509Certificates.X509Certificate2(strCertificado);
            
            if (oX509 != null)
            {
                // The key password is derived from the encoded blob by the crypto utility and kept
                // as a SecureString for the PKCS#8 decoder.
                System.Security.SecureString securePassword = preferences.ProcessPassword(llaveArchivoKey, true, true);
                FenveRex.Crypto.PKCS8 PKCS8Pk8 = new FenveRex.Crypto.PKCS8();
                
                // The decoder needs both the password and the encrypted key bytes before DERPkcs8
                // can return an RSA provider.
                PKCS8Pk8.SetParams(securePassword, strLlavePrivada);

                // The decoded PKCS#8 key signs directly; it is not attached to the certificate,
                // which Mono does not allow.
                System.Security.Cryptography.RSACryptoServiceProvider Key = PKCS8Pk8.DERPkcs8();

                if (Key != null)
                {

                    try
                    {
                        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                        // The signature covers the UTF-8 bytes of the original string, so the same
                        // text must be sent in the stamp request unchanged.
                        byte[] data = encoding.GetBytes(cadena_original);

                        try
                        {
                            // MapNameToOID turns "SHA256" into its OID so SignData hashes with
                            // SHA-256 and signs with PKCS#1 padding.
                            Byte[] signatureBytes = Key.SignData(data, 
                                System.Security.Cryptography.CryptoConfig.MapNameToOID(identificador_de_algoritmo));
                            sello = Convert.ToBase64String(signatureBytes);
                        }
                        catch (System.Security.Cryptography.CryptographicException ce)
                        {
                            // The CryptographicException is wrapped in a plain Exception with a
                            // Spanish prefix; callers show its Message.
                            throw new Exception("Error interno al sellar la cadena. " + ce.Message);
                        }
                        finally
                        {
                            // Clearing PersistKeyInCsp keeps the key out of the machine's key
                            // container once signing ends.
                            Key.PersistKeyInCsp = false;
                        }
                    }
                    finally
                    {
                        if (Key != null)
                        {
                            // Clear releases the key's resources after every signing attempt,
                            // successful or not.
                            Key.Clear();
                        }
                    }
                }
                else
                {
                    throw new Exception("No se ha cargado una llave privada al certificado.");
                }
            }
            else
            {
                throw new Exception("No se ha cargado un certificado.");
            }

            return sello;
        }
        
        /// <summary>
        /// Same flow without automatic stamping, so the user must accept the preview first.
        /// </summary>
        protected LorroRo.Models.CFDiBuilderResponse MostrarPrefactura(LansaNix.Framework.CFDi.Business.Entity.Contract.TipoComprobante tipoComp, LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse CFDiRes, String comprobanteId, String folioFactura, String rfcEmisor)
        {
            return MostrarPrefactura(tipoComp, CFDiRes, comprobanteId, folioFactura, rfcEmisor, false);
        }

        /// <summary>
        /// Previews a pre-invoice and, once accepted or when autoTimbrar is set, seals it, stamps
        /// it, stores it and shows the stamped invoice, returning the outcome.
        /// </summary>
        protected LorroRo.Models.CFDiBuilderResponse MostrarPrefactura(LansaNix.Framework.CFDi.Business.Entity.Contract.TipoComprobante tipoComp, LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse CFDiRes, String comprobanteId, String folioFactura, String rfcEmisor, Boolean autoTimbrar)
        {
            //Objeto donde se regresa todos los valores que el CFDBuilder de la salida
            LorroRo.Models.CFDiBuilderResponse cfdiBuilderResponse = new LorroRo.Models.CFDiBuilderResponse();

            // Read up front because the folio rule in the stamp request depends on
            // FacturaElectronicaFolioNumero.
            LorroRo.Models.ParametrosGenerales parametrosGenerales =
                _repository.GetEmpresaParametrosGenerales();

            var cadena_original = CFDiRes.CadenaOriginal;
            var folioPrefactura = CFDiRes.FolioPrefactura;
            var tipoDeEmisor = CFDiRes.TipoDeEmisor;
            var prefactura = CFDiRes.Documento;

            // The pre-invoice bytes go to the shared report file so the preview form can load them
            // by path.
            System.IO.File.WriteAllBytes(_strReportFileName, prefactura);

            frmPreviewRPT frm = new frmPreviewRPT(_strReportFileName);
            frm.boolShowCancelBttn = true;

            // Withholding documents get no cancel button, so their preview can only be accepted.
            if (tipoComp.Equals(LansaNix.Framework.CFDi.Business.Entity.Contract.TipoComprobante._retenciones))
                frm.boolShowCancelBttn = false;

            if (!autoTimbrar)
                frm.ShowDialog();

            // The form's flag records the user's choice; with autoTimbrar it is ignored and
            // stamping always goes ahead.
            bool continuar = frm.boolReturnPreviewWindow;
            if (autoTimbrar)
                continuar = true;

            if (continuar)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Certificate data comes from a cache keyed by connection string and provider
                // name; the name is System.Data.OleDb when the repository's provider creates OleDb
                // connections and System.Data.Odbc otherwise.
                var cfdiConn = CacheFacturacion.ObtenerInfoCSD(_repository.ConnectionString,
                                   _repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
                                       ? "System.Data.OleDb"
                                       : "System.Data.Odbc");
                var strCertificado = cfdiConn["Certificado"];
                var strLlavePrivada = cfdiConn["LlavePrivada"];
                var strPasswordLlavePrivada = cfdiConn["PasswordLlavePrivada"];

                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                var strSello256 = "";

                try
                {
                    // Any signing failure is reported as an expired certificate in the XML stub,
                    // whatever its real cause, while the message box shows the real message.
                    strSello256 = GenerarSello256(cadena_original, strCertificado, strLlavePrivada, strPasswordLlavePrivada);
                }
                catch (Exception ex)
                {
                    cfdiBuilderResponse.ProcesoExitoso = false;
                    cfdiBuilderResponse.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" +
                                                    folioFactura +
                                                    "\" TipoDeComprobante=\"" + tipoComp +
                                                    "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error en Certificado Vencido.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    cfdiBuilderResponse.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: CFDI-9999" +
                                                "\r\nMensaje: " + ex.Message;
                    MessageBox.Show(cfdiBuilderResponse.ErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    cfdiBuilderResponse.ProcesoExitoso = false;

                    return cfdiBuilderResponse;
                }

                // When FacturaElectronicaFolioNumero is 0 the folio goes as is; otherwise only its
                // numeric part is sent, as extracted by Utils.ObtieneParteNumericaEnFolio.
                var cfdiTimbradoRequest = new LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoRequest
                                              {
                                                  CadenaOriginal = cadena_original,
                                                  CertificadoDigital = strCertificado,
                                                  ComprobanteId = comprobanteId,
                                                  FolioFactura = (parametrosGenerales.FacturaElectronicaFolioNumero == 0 ? folioFactura : Utils.ObtieneParteNumericaEnFolio(folioFactura)),
                                                  RfcEmisor = rfcEmisor,
                                                  SelloDigital = strSello256
                                              };

                var continuacionProceso = false;
                // Starts as failed so every path that doesn't reach the success branch reports
                // failure.
                cfdiBuilderResponse.ProcesoExitoso = continuacionProceso;

                try
                {
                    // Stamping credentials come from the same cache as the certificate; Key is the
                    // user and Value the password.
                    var credencialesFe = CacheFacturacion.CredencialesFactura(_repository.ConnectionString,
                                                                              _repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
                                                                                  ? "System.Data.OleDb"
                                                                                  : "System.Data.Odbc");
                    string strusuarioBrokerCFDI = credencialesFe.Key;
                    string strpasswordBrokerCFDI = credencialesFe.Value;

                    var operationResult = new LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult();
                    // The engine returns true on success with a CFDiTimbradoResponse in
                    // operationResult, or false with some other result type.
                    var resultado = cfdi.GenerarFactura(cfdiTimbradoRequest, strusuarioBrokerCFDI, strpasswordBrokerCFDI, out operationResult);
                    
                    continuacionProceso = resultado;
                    
                    if (resultado)
                    {
                        // The stamped XML is stored before anything else so the invoice is
                        // recorded even if the later steps fail.
                        _repository.GuardaEnTblFacturaElectronicaDesdeBroker(((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse)operationResult).Factura.OuterXml, cadena_original, tipoComp, folioFactura);
                        
                        try
                        {
                            // A failure to remove the pending record is only shown; it doesn't
                            // undo the stamp or change the result.
                            _repository.EliminarFacturaPendiente(folioFactura);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        // Shows the printable stamped invoice, overwriting the pre-invoice in the
                        // shared report file.
                        this.MostrarFactura(tipoComp, ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse)operationResult));

                        cfdiBuilderResponse.XmlResponse = ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse)operationResult).Factura.OuterXml;
                        cfdiBuilderResponse.ErrorMessage = "";
                        cfdiBuilderResponse.ProcesoExitoso = true;
                    }
                    else
                    {
                        // Only an ErrorResponse fills the message and XML; any other failed result
                        // keeps the false flag from above with no message, so Prefacturar won't
                        // record it as pending.
                        if (operationResult.GetType().Name == "ErrorResponse")
                        {
                            MessageBox.Show("La factura no pudo ser generada." +
                                            "\r\nErrorID: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).ErrorID + "" +
                                            "\r\nMensaje: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).Mensaje,
                                            "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            cfdiBuilderResponse.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + tipoComp + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                            cfdiBuilderResponse.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada." +
                                            "\r\nErrorID: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).ErrorID + "" +
                                            "\r\nMensaje: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).Mensaje;

                            cfdiBuilderResponse.ProcesoExitoso = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while stamping or storing lands here; the pending record the
                    // second box refers to is written by Prefacturar, which sees the error message
                    // set below.
                    MessageBox.Show(ex.Message,
                                                    "Contoso FE (DLL)",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Asterisk);
                    MessageBox.Show("La información de la factura fue guardada en\r\n " +
                                    "pendientes.",
                                    "Contoso FE (DLL)",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    cfdiBuilderResponse.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + tipoComp + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    cfdiBuilderResponse.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada." +
                                    "\r\nErrorSource: " + ex.Source +
                                    "\r\nMensaje: " + ex.Message;
                    cfdiBuilderResponse.ProcesoExitoso = false;
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            return cfdiBuilderResponse;
        }

        /// <summary>
        /// Seals and stamps a payroll receipt for a person and period, with no preview, and records
        /// the outcome in the receipts table.
        /// </summary>
        protected LorroRo.Models.CFDiBuilderResponse MostrarPrerecibo(string IDPersona, string periodo, LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse CFDiRes, String comprobanteId, String folioFactura, String rfcEmisor)
        {
            //Objeto donde se regresa todos los valores que el CFDBuilder de la salida
            LorroRo.Models.CFDiBuilderResponse cfdiBuilderResponse = new LorroRo.Models.CFDiBuilderResponse();


            LorroRo.Models.ParametrosGenerales parametrosGenerales =
                _repository.GetEmpresaParametrosGenerales();

            var cadena_original = CFDiRes.CadenaOriginal;
            var folioPrefactura = CFDiRes.FolioPrefactura;
            var tipoDeEmisor = CFDiRes.TipoDeEmisor;
            var prefactura = CFDiRes.Documento;

            // Always true, so the sealing and stamping block always runs.
            var showForm = true;

            if (showForm)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                var cfdiConn = CacheFacturacion.ObtenerInfoCSD(this.Repository.ConnectionString,
                                   this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
                                       ? "System.Data.OleDb"
                                       : "System.Data.Odbc");
                var strCertificado = cfdiConn["Certificado"];
                var strLlavePrivada = cfdiConn["LlavePrivada"];
                var strPasswordLlavePrivada = cfdiConn["PasswordLlavePrivada"];

                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                var strSello256 = "";

                try
                {
                    strSello256 = GenerarSello256(cadena_original, strCertificado, strLlavePrivada,
                                                  strPasswordLlavePrivada);
                }
                catch (Exception ex)
                {
                    cfdiBuilderResponse.ProcesoExitoso = false;
                    // Receipts leave TipoDeComprobante empty in the XML stub, unlike invoices.
                    cfdiBuilderResponse.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error en Certificado Vencido.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    cfdiBuilderResponse.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: CFDI-9999" +
                                                    "\r\nMensaje: " + ex.Message;
                    MessageBox.Show(cfdiBuilderResponse.ErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    return cfdiBuilderResponse;
                }

                var cfdiTimbradoRequest = new LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoRequest
                {
                    CadenaOriginal = cadena_original,
                    CertificadoDigital = strCertificado,
                    ComprobanteId = comprobanteId,
                    FolioFactura = (parametrosGenerales.FacturaElectronicaFolioNumero == 0 ? folioFactura : Utils.ObtieneParteNumericaEnFolio(folioFactura)),
                    RfcEmisor = rfcEmisor,
                    SelloDigital = strSello256
                };

                var continuacionProceso = false;

                try
                {
                    var credencialesFe = CacheFacturacion.CredencialesFactura(this.Repository.ConnectionString,
                                                                              this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
                                                                                  ? "System.Data.OleDb"
                                                                                  : "System.Data.Odbc");

                    string strusuarioBrokerCFDI = credencialesFe.Key;
                    string strpasswordBrokerCFDI = credencialesFe.Value;

                    var operationResult = new LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult();
                    var resultado = cfdi.GenerarFactura(cfdiTimbradoRequest, strusuarioBrokerCFDI, strpasswordBrokerCFDI, out operationResult);

                    continuacionProceso = resultado;

                    // The flag is set straight from the engine's result, before the result type is
                    // checked.
                    cfdiBuilderResponse.ProcesoExitoso = resultado;
                    if (resultado)
                    {
                        // On success the stamp response, original string, person, period and folio
                        // update the receipt header rather than the invoice tables.
                        this.Repository.ActualizaEnTblRecibosEncDesdeBroker(((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse)operationResult), cadena_original, IDPersona, periodo, folioFactura);

                        cfdiBuilderResponse.XmlResponse = ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse)operationResult).Factura.OuterXml; ;
                        cfdiBuilderResponse.ErrorMessage = "";
                    }
                    else
                    {
                        if (operationResult.GetType().Name == "ErrorResponse")
                        {
                            MessageBox.Show("La factura no pudo ser generada." +
                                            "\r\nErrorID: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).ErrorID + "" +
                                            "\r\nMensaje: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).Mensaje,
                                            "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            cfdiBuilderResponse.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                            cfdiBuilderResponse.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada." +
                                            "\r\nErrorID: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).ErrorID + "" +
                                            "\r\nMensaje: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)operationResult).Mensaje;

                            cfdiBuilderResponse.ProcesoExitoso = false;

                            // Stores the error text on the receipt row; quotes are removed from
                            // the message, the person is escaped, and the period goes through
                            // PeriodoSql, so person O'Neil and period "12" give WHERE ID_PERSONA =
                            // 'O''Neil' AND ID_PERIODO = 12.
                            String strUpdate = "UPDATE tblRecibosEnc SET MENSAJE='" +
                                               cfdiBuilderResponse.ErrorMessage.Replace("'", "") +
                                               "' WHERE ID_PERSONA = '" + EscaparSql(IDPersona) + "' AND ID_PERIODO = " + PeriodoSql(periodo);

                            try
                            {
                                // Runs on the attendance connection, where the receipt tables
                                // live.
                                _repository.ExecuteNonQery(strUpdate, PSDataSources.ConexionAsistencia);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                // A failed update returns at once, skipping the cursor reset
                                // below.
                                return cfdiBuilderResponse;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message,
                                                    "Contoso FE (DLL)",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Asterisk);
                    MessageBox.Show("La información de la factura fue guardada en\r\n " +
                                    "pendientes.",
                                    "Contoso FE (DLL)",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    cfdiBuilderResponse.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    cfdiBuilderResponse.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada." +
                                    "\r\nErrorSource: " + ex.Source +
                                    "\r\nMensaje: " + ex.Message;
                    cfdiBuilderResponse.ProcesoExitoso = false;
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            return cfdiBuilderResponse;
        }

        /// <summary>
        /// Writes the stamped invoice's printable version over the shared report file and shows it
        /// modally.
        /// </summary>
        protected void MostrarFactura(LansaNix.Framework.CFDi.Business.Entity.Contract.TipoComprobante tipoComp, LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse CFDiTim)
        {
            //Generacion de la Factura
            var factura = CFDiTim.Factura;
            var versionImpresa = CFDiTim.VersionImpresa;

            System.IO.File.WriteAllBytes(_strReportFileName, versionImpresa);

            frmPreviewRPT frm = new frmPreviewRPT(_strReportFileName);

            // Resets the wait cursor set during stamping before the modal preview opens.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            frm.ShowDialog();

        }

        /// <summary>
        /// Builds the verification QR image for a folio from the issuer RFC, receiver RFC, total
        /// and fiscal UUID, looking the folio up as an invoice, a note, a return, or none of these.
        /// </summary>
        protected void Generar_QRCodeImagen(String strFacturaFolio)
        {
            string RutaQR = System.Windows.Forms.Application.StartupPath + "\\FE_Imagen.jpg";

            // File.Delete does nothing when the file is missing, so an old image never survives
            // and no image remains when data is lacking.
            System.IO.File.Delete(RutaQR);

            string strCodEmpresa = "1";
            string strDestino_RFC = "";
            string strEmisor_RFC = "";
            string strTotalQr = "";
            string strUUIDQR = "";
            string strNumFilas;

            strCodEmpresa = _repository.ExecuteScalar<string>("SELECT COD_EMPRESA FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparSql(strFacturaFolio) + "'");

            // The count is compared as text, so only exactly one invoice header counts as "1";
            // zero or several fall to the other document types.
            strNumFilas = _repository.ExecuteScalar<string>("SELECT COUNT(*) FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparSql(strFacturaFolio) + "';");

            if (strNumFilas == "1")
            {
                // An invoice header with an empty company code takes its total and client from
                // tblEncCargosAbonos by general folio instead.
                if (strCodEmpresa != "")
                {
                    strTotalQr = _repository.ExecuteScalar<string>("SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparSql(strFacturaFolio) + "'");
                    strDestino_RFC = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparSql(strFacturaFolio) + "'");
                }
                else
                {
                    strCodEmpresa = "1";
                    strTotalQr = _repository.ExecuteScalar<string>("SELECT IMP_DOC FROM tblEncCargosAbonos WHERE FOL_GRL = '" + EscaparSql(strFacturaFolio) + "'");
                    strDestino_RFC = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblEncCargosAbonos WHERE FOL_GRL = '" + EscaparSql(strFacturaFolio) + "'");
                }
            }
            else
            {
                // Not a single invoice: a single matching charge/credit document uses the sum of
                // paid amounts from the linked notes.
                string strNotasPorFactura = _repository.ExecuteScalar<string>("SELECT COUNT(*) FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparSql(strFacturaFolio) + "';"); ;

                if (strNotasPorFactura == "1")
                {
                    strCodEmpresa = "1";
                    strTotalQr = _repository.ExecuteScalar<string>("SELECT SUM(IMP_DOC) AS IMP_PAGADO FROM tblNotasPorFactura JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF WHERE tblRenCargosAbonos.FOL_DOC = '" + EscaparSql(strFacturaFolio) + "';");
                    strDestino_RFC = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblEncCargosAbonos WHERE FOL_DOC = '" + EscaparSql(strFacturaFolio) + "'");
                }
                else
                {

                    // Neither invoice nor note: a single return document uses the return total.
                    string strCFactEnc = _repository.ExecuteScalar<string>("SELECT COUNT(*) FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparSql(strFacturaFolio) + "';");

                    if (strCFactEnc == "1")
                    {
                        strCodEmpresa = "1";
                        strTotalQr = _repository.ExecuteScalar<string>("SELECT TOT_DEV AS IMP_PAGADO FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparSql(strFacturaFolio) + "';");
                        strDestino_RFC = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblEncDevolucion WHERE FOL_DEV = '" + EscaparSql(strFacturaFolio) + "'");
                    }
                    else
                    {
                        // No matching document at all gives a total of 0 and the client whose RFC
                        // equals the fixed value in the query.
                        strCodEmpresa = "1";
                        strTotalQr = "0";
                        strDestino_RFC = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblCatClientes WHERE RFC_CLI='XAXX010101000';");
                    }
                }
            }

            // Every branch except a found invoice sets the company to 1, so the issuer RFC usually
            // comes from company 1.
            strEmisor_RFC = _repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '" + EscaparSql(strCodEmpresa) + "'");

            strUUIDQR = _repository.ExecuteScalar<string>("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparSql(strFacturaFolio) + "'");

            // Until here the receiver variable holds a client code; this replaces it with that
            // client's RFC.
            strDestino_RFC = _repository.ExecuteScalar<string>("SELECT RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + EscaparSql(strDestino_RFC) + "'");

            // Spaces, hyphens and underscores are stripped from both RFCs, so "ABC-010101 X1"
            // becomes "ABC010101X1".
            strEmisor_RFC = strEmisor_RFC.Replace(" ", "").Replace("-", "").Replace("_", "");
            strDestino_RFC = strDestino_RFC.Replace(" ", "").Replace("-", "").Replace("_", "");

            // All four parts must be non-empty; with issuer E, receiver R, total 100.00 and UUID U
            // the content is "?re={E}&rr={R}&tt={100.00}&id={U}", braces included.
            if (strEmisor_RFC != "" && strDestino_RFC != "" && strTotalQr != "" && strUUIDQR != "")
                GeneraQR("?re={" + strEmisor_RFC + "}&rr={" + strDestino_RFC + "}&tt={" + strTotalQr + "}&id={" + strUUIDQR + "}", RutaQR);
        }

        /// <summary>
        /// Encodes the text as a QR code and saves it as an image at the given path.
        /// </summary>
        private static void GeneraQR(String data, String path)
        {
            var qr = new QRGenerator();

            qr.GenerateAndSaveDisk(data, path);
        }

        /// <summary>
        /// Cancels a stamped document by folio and type, returning true on success or when the
        /// document was never stamped.
        /// </summary>
        public Boolean CancelaFactura(String strFacturaFolio, String strTipoDocto)
        {
            Boolean bFlag = false;

            LorroRo.Models.ParametrosGenerales parametrosGenerales =
                _repository.GetEmpresaParametrosGenerales();

            string strEmisorRFC = "";
            string strUsuarioBroker = "";
            string strPasswordBroker = "";
            string strDestinatarioRFC = "";
            string strUUID = "";
            string strMensajeError = "";

            // Cancellation uses the broker credentials from the general parameters, not the cached
            // ones used for stamping.
            strUsuarioBroker = parametrosGenerales.FacturaElectronicaUsuario;
            strPasswordBroker = parametrosGenerales.FacturaElectronicaPassword;

            strUUID = _repository.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);

            strEmisorRFC = _repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            // The issuer RFC of company 1, stripped of spaces, hyphens and underscores, is what
            // the engine receives in the RFC argument.
            strDestinatarioRFC = strEmisorRFC.Replace(" ", "").Replace("-", "").Replace("_", "");
            

            //Si no hay información del UUID, significa que el documento nunca pasó por el CFDi.Engine
            if (String.IsNullOrEmpty(strUUID))
            {
                bFlag = true;
            }
            else
            {
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

                // With FacturaElectronicaCancelaSAT at 0 the engine cancels with credentials only
                // and reports its message through the out parameter.
                if (parametrosGenerales.FacturaElectronicaCancelaSAT == 0)
                {
                    bFlag = cfdi.CancelarFactura(strUsuarioBroker, 
                        strPasswordBroker, strDestinatarioRFC, 
                        strUUID, strFacturaFolio, out strMensajeError);
                }
                else
                {
                    // Otherwise the private key is decoded from base64 and sent with its password
                    // for the engine to sign the cancellation.
                    byte[] llavePrivada =
                        Convert.FromBase64String(parametrosGenerales.FacturaElectronicaLlave);
                    string passwordLlavePrivada = parametrosGenerales.FacturaElectronicaLlavePassword;

                    var rsltCancelacionFactura = cfdi.CancelarFactura(strUsuarioBroker, strPasswordBroker,
                                                                      strDestinatarioRFC, strUUID,
                                                                      strFacturaFolio, passwordLlavePrivada, llavePrivada);

                    string mensajeCancelaBroker = String.Empty;

                    // An ErrorResponse supplies one message; a cancellation response supplies one
                    // result per document, and each non-empty MensajeError is appended on its own
                    // line.
                    if (rsltCancelacionFactura is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                        mensajeCancelaBroker = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)rsltCancelacionFactura).Mensaje;
                    else
                    {
                        foreach (var aux in
                            ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)
                             rsltCancelacionFactura).Results)
                            if (!String.IsNullOrEmpty(aux.MensajeError))
                                mensajeCancelaBroker = mensajeCancelaBroker + aux.MensajeError + Environment.NewLine;
                    }


                    // Success means no message was collected; any message becomes the text shown
                    // below and the result stays false.
                    if (mensajeCancelaBroker == String.Empty)
                        bFlag = true;
                    else
                        strMensajeError = mensajeCancelaBroker;
                }

                String errorMsgBody = "El documento no pudo ser Cancelado.";

                // Type "01" gets the invoice wording; every other type gets the generic document
                // wording.
                if (strTipoDocto == "01")
                    errorMsgBody = "La Factura no pudo ser Cancelada.";

                if (!bFlag)
                    MessageBox.Show("Error al Cancelar. " + errorMsgBody + "\r\n" + strMensajeError,
                                    "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return bFlag;
        }



        /// <summary>
        /// Builds a request and validates it. A request that can't be built (the reason is shown
        /// and given back in error) or that valida refuses is left pending, and null comes back.
        /// </summary>
        protected T Construir<T>(String folio, String tipoDocto, String emails, Func<T> construir, Func<T, bool> valida, ref String error) where T : class
        {
            T request;
            try
            {
                // Exceptions thrown by the builder carry the reason shown to the user and saved
                // with the pending record.
                request = construir();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                MessageBox.Show(ex.Message, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                _repository.GuardaEntblFEPendientes(folio, tipoDocto, emails, ex.Message);
                return null;
            }
            // The null check comes first, so valida is never called with null; a refused request
            // is saved as pending with an empty reason.
            if (request == null || !valida(request))
            {
                _repository.GuardaEntblFEPendientes(folio, tipoDocto, emails, string.Empty);
                return null;
            }
            return request;
        }

        /// <summary>
        /// Has the engine make the pre-invoice of a validated request (CFDi 3.3 or 4.0) with the
        /// cached credentials and hands it to mostrar, which previews, seals, stamps and stores
        /// it. An error of the service is shown and the document is left pending with it.
        /// </summary>
        protected LorroRo.Models.CFDiBuilderResponse Prefacturar(LansaNix.Framework.CFDi.Business.Entity.Contract.Request request, String folioFactura, String tipoDocto, String emails,
            Func<LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse, LorroRo.Models.CFDiBuilderResponse> mostrar)
        {
            // Starts with an empty message so a caller can tell a stopped flow from one that
            // failed with text.
            var respuesta = new LorroRo.Models.CFDiBuilderResponse { ErrorMessage = "" };
            KeyValuePair<string, string> credenciales;
            try
            {
                // Without credentials no pre-invoice can be requested; the error is shown and
                // returned but not saved as pending.
                credenciales = CacheFacturacion.CredencialesFactura(_repository.ConnectionString, _repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                respuesta.ErrorMessage = ex.Message;
                return respuesta;
            }

            var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult prefactura;
            // A CFDi 4.0 request goes to the V4 call; any other request is cast to the 3.3 type,
            // and the cast throws if it is neither.
            var requestV4 = request as LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV4;
            if (requestV4 != null)
                cfdi.GenerarPrefacturaV4(requestV4, credenciales.Key, credenciales.Value, out prefactura);
            else
                cfdi.GenerarPrefacturaV3((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV3)request, credenciales.Key, credenciales.Value, out prefactura);

            // The engine signals failure by returning an ErrorResponse instead of a CFDiResponse,
            // so the type is checked before the cast below.
            var error = prefactura as LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse;
            if (error != null)
            {
                respuesta.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: " + error.ErrorID + "\r\nMensaje: " + error.Mensaje;
                MessageBox.Show(respuesta.ErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                respuesta.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + tipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" " +
                    "error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                // Saves the document as pending with the full error text so it can be retried
                // later.
                _repository.GuardaEntblFEPendientes(folioFactura, tipoDocto, emails, respuesta.ErrorMessage);
                return respuesta;
            }

            // The callback receives the pre-invoice and does the preview, sealing and stamping,
            // such as MostrarPrefactura bound to the document's data.
            respuesta = mostrar((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse)prefactura);
            // A stamp that failed with a message stays pending; one the user declined does not.
            if (!respuesta.ProcesoExitoso && !string.IsNullOrEmpty(respuesta.ErrorMessage))
                _repository.GuardaEntblFEPendientes(folioFactura, tipoDocto, emails, respuesta.ErrorMessage);
            return respuesta;
        }

        public Boolean Generar(String strFacturaFolio, Byte strTipoDocto, String strEmails, Boolean bRevisaFacturasPendientes, Boolean bDescuentoDesglosado, Byte bOrigenDatos, String metodoPago, string cuentaPago, Boolean imprimirNotasVenta, Boolean integrarImptos, Boolean desglozarIEPS)
        {
            return false;
        }
    }
}
