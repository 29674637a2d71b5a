/*
 * Exposes electronic invoicing (CFDI) operations to a COM host: license activation, folio queries,
 * invoice, payroll, payment, transfer and advance generation, reprint, cancellation and web-ticket
 * synchronisation. The constructor, or AsignarConexiones after the parameterless constructor,
 * stores two connection strings, builds a Repository and loads the general parameters. Most
 * methods then create a fresh CFDiBuilderV2/V3/V4 or FacturacionWeb with those strings and
 * delegate to it. Results come back as return values and also through the public fields
 * strErrorMessage, strRespuestaXML, strArregloTickets and iCantidadRegistros. A COM caller
 * therefore reads those fields after each call, knowing that not every method resets them first.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Xml;


using FenveRex.Crypto;
using LorroRo.Models;

namespace LorroRo
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can call the public methods and
    /// read the public fields both early-bound and late-bound.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class WelreTor
    {
        /// <summary>
        /// Text placed in strErrorMessage when a web-ticket call throws; several callers then
        /// prefix it with "9999 ".
        /// </summary>
        private const string str_SIN_INTERNET = "No hay conexión a Internet.";
        /// <summary>
        /// Set only by the two-argument constructor or AsignarConexiones; stays null after the
        /// parameterless constructor, so any method using it would fail until AsignarConexiones
        /// runs.
        /// </summary>
        private IRepository _repository;
        /// <summary>
        /// General parameters supplying the branch code, time zone label and the user/password used
        /// for printable versions.
        /// </summary>
        private ParametrosGenerales _paramGrales;
        /// <summary>
        /// Both connection strings are kept because almost every operation builds its own
        /// CFDiBuilder or FacturacionWeb from them instead of reusing _repository.
        /// </summary>
        private String _connectionString;
        private String _connectionStringAsistencia;
        private string activeDir = string.Empty;

        /// <summary>
        /// Public result channel for COM callers; overwritten by many methods, but not cleared by
        /// all of them, so it can still hold text from an earlier call.
        /// </summary>
        public string strErrorMessage = "";
		/// <summary>
		/// Ticket folios from the last ticket query; iCantidadRegistros mirrors its length after
		/// each query.
		/// </summary>
		public string[] strArregloTickets = null;
		public int iCantidadRegistros = 0;
        /// <summary>
        /// Path.GetTempFileName creates an empty temp file and returns its full, rooted path;
        /// ChangeExtension swaps the extension to .pdf. Because the second argument of Path.Combine
        /// is rooted, Combine returns it unchanged, so the PDF lands in the temp folder, not the
        /// startup folder. The name is fixed per instance, so every reprint through one instance
        /// rewrites the same file.
        /// </summary>
        private readonly string reportFileName = Path.Combine(Application.StartupPath, Path.ChangeExtension(Path.GetTempFileName(), "pdf"));
        /// <summary>
        /// XML response copied from the V3/V4 builder after generation calls.
        /// </summary>
        public string strRespuestaXML = "";
        /// <summary>
        /// Caption used by MostrarMensaje dialogs.
        /// </summary>
        private string _tituloMensaje = "LansaNix FE (DLL)";

        /// <summary>
        /// Folder and per-call daily log file used only by WindowsService_TriggerUpload.
        /// </summary>
        private string strPath = @"C:\temp\PSFTWService";
        private string fileNameLog = string.Empty;

        /// <summary>
        /// Builds the repository first, because GetEmpresaParametrosGenerales needs it, then stores
        /// the raw strings for later builders.
        /// </summary>
        public WelreTor(string strEmpresaDSN, string connectionStringAsistencia)
        {
            // Instanciar Repositorio
            _repository = new Repository(strEmpresaDSN, connectionStringAsistencia);
            // Obtener Parámetros Generales
            _paramGrales = _repository.GetEmpresaParametrosGenerales();

		    _connectionString = strEmpresaDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
        }

        /// <summary>
        /// Same setup as the two-argument constructor; required before use when the object was
        /// created through the parameterless constructor, e.g. by COM activation.
        /// </summary>
        public void AsignarConexiones(string conexionEmpresa, string conexionAsistencia)
        {
            // Instanciar Repositorio
            _repository = new Repository(conexionEmpresa, conexionAsistencia);
            // Obtener Parámetros Generales
            _paramGrales = _repository.GetEmpresaParametrosGenerales();

            _connectionString = conexionEmpresa;
            _connectionStringAsistencia = conexionAsistencia;
        }

        /// <summary>
        /// Leaves repository, parameters and connection strings null; AsignarConexiones must be
        /// called before any database or builder operation.
        /// </summary>
        public WelreTor()
        {           
        }

        /// <summary>
        /// Reads the printer name from the INI file at sAppPath (section TICKET, key PUERTO). When
        /// the value is empty or "Ticket.txt" nothing is printed; otherwise Print raises PrintPage,
        /// which OnPrintPage handles.
        /// </summary>
        public void Imprimir_QRCodeImagen(string sAppPath)
        {
            string sPuertoTicket = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("TICKET", "PUERTO", sAppPath);
            if (sPuertoTicket == "Ticket.txt" || sPuertoTicket == "") return;

            PrintDocument p = new PrintDocument();
            p.PrinterSettings.PrinterName = sPuertoTicket;
            p.DocumentName = "Impresion de QRCodigo";
            p.PrintPage += new PrintPageEventHandler(OnPrintPage);
            try
            {
                // The WinForms default controller shows a printing progress dialog;
                // StandardPrintController prints without it.
                p.PrintController = new StandardPrintController();
                p.Print();
            }
            catch (Exception ex)
            {
                // A failure here is only written to the console; the caller gets no return value
                // or message.
                Console.WriteLine("Error: No Printer Installed. " + ex.Message);
            }
        }

        private void OnPrintPage(object sender, PrintPageEventArgs ppea)
        {
            try
            {
                // The image is read from FE_Imagen.jpg in the application folder; if the file is
                // missing, the Bitmap constructor throws and the catch below shows the message.
                Bitmap imagenQR = new Bitmap(Application.StartupPath + "\\FE_Imagen.jpg");

                // Makes a canvas 30 px wider and 50 px taller than the image. For a 200x200 image
                // the canvas is 230x250, and drawing at (25,10) leaves margins of 25 left, 5
                // right, 10 top and 40 bottom.
                Bitmap newBitmap = new Bitmap(imagenQR.Width + 30, imagenQR.Height + 50);
                //Dibujar Imagen Original en nuevo Bitmap más grande que el Original
                newBitmap.SetPixel(newBitmap.Width - 1, newBitmap.Height - 1, Color.Gray);
                using (Graphics g = Graphics.FromImage(newBitmap))
                {
                    g.DrawImage(imagenQR, 25, 10);
                }
                // The padded bitmap goes at the page origin; HasMorePages is never set, so only
                // one page is printed.
                Graphics graphics = ppea.Graphics;
                graphics.DrawImage(newBitmap, 0, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows an information dialog with the fixed caption; used for results that the COM caller
        /// does not receive in a field.
        /// </summary>
        private void MostrarMensaje(string mensaje)
        {
            MessageBox.Show(mensaje, _tituloMensaje, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Collects the company RFC, the branch code and name, and the translated time zone,
        /// Base64-encodes the password and calls the activation service, which fills
        /// respuestaActivacion through an out argument. An exception shows a dialog and leaves the
        /// result false. The outcome is shown to the user and also returned.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ActivarLicencia(string serialNumber, string userName, string password)
        {
            var strRFC = _repository.ObtenerRFCEmpresa();
            var zonaHoraria = this.TraduceZonaHoraria(_paramGrales.ZonaHoraria);
            var nombreSucursal = _repository.ObtenerNombreSucursal(_paramGrales.CodigoSucursal);

            bool activarLicencia = false;
            var respuestaActivacion = new LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult();
            var servicioActivacion = new LansaNix.Framework.CFDi.Engine.ActivationService();

            try
            { 
                activarLicencia = servicioActivacion.ActivarLicencia(serialNumber, userName, Utils.Base64Encode(password), strRFC, _paramGrales.CodigoSucursal, nombreSucursal, this.TraduceZonaHoraria(_paramGrales.ZonaHoraria), out respuestaActivacion);
            }
            catch (Exception ex)
            {
                MostrarMensaje(ex.Message);
            }

            // On success the response is cast to ActivationResponse to show the folio count and
            // SerialID. On failure, details are shown only when the runtime type name is
            // ErrorResponse; any other failure type shows nothing.
            if (activarLicencia)
                MostrarMensaje("Licencia activada." + Environment.NewLine + "No.Folios: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ActivationResponse)respuestaActivacion).NumeroFolios + Environment.NewLine + "SerialID : " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ActivationResponse)respuestaActivacion).SerialID);
            else if (respuestaActivacion.GetType().Name == "ErrorResponse")
                MostrarMensaje("La licencia no pudo ser activada." + Environment.NewLine + "ErrorID: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)respuestaActivacion).ErrorID + Environment.NewLine + "Mensaje: " + ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)respuestaActivacion).Mensaje);
            return activarLicencia;
        }

        /// <summary>
        /// Maps a display label from the parameters to a Windows time zone ID. Example:
        /// "UTC(-06:00) - Guadalajara, Ciudad de México, Monterrey" becomes "Central Standard Time
        /// (Mexico)". Only the eight labels listed are known; any other label, including null,
        /// yields an empty string.
        /// </summary>
        private string TraduceZonaHoraria(string zonaHorariaMapa)
        {
            string zonaHoraria = string.Empty;

            switch(zonaHorariaMapa)
            { 
                case "UTC(-08:00) - Baja California":
                    zonaHoraria = "Pacific Standard Time (Mexico)";
                    break;
                case "UTC(-08:00) - Hora del Pacífico (EE.UU. y Canadá)":
                    zonaHoraria = "Pacific Standard Time";
                    break;
                case "UTC(-07:00) - Arizona":
                    zonaHoraria = "US Mountain Standard Time";
                    break;
                case "UTC(-07:00) - Chihuahua, La Paz, Mazatlán":
                    zonaHoraria = "Mountain Standard Time (Mexico)";
                    break;
                case "UTC(-07:00) - Hora de las Montañas Rocosas (EE.UU. y Canadá)":
                    zonaHoraria = "Mountain Standard Time";
                    break;
                case "UTC(-06:00) - América Central":
                    zonaHoraria = "Central America Standard Time";
                    break;
                case "UTC(-06:00) - Guadalajara, Ciudad de México, Monterrey":
                    zonaHoraria = "Central Standard Time (Mexico)";
                    break;
                case "UTC(-06:00) - Hora central (EE.UU. y Canadá)":
                    zonaHoraria = "Central Standard Time";
                    break;
            }

            return zonaHoraria;
        }

        /// <summary>
        /// Returns the remaining folio count, or -1 when credentials cannot be obtained, the
        /// service reports failure or the call throws. On an ErrorResponse the service message goes
        /// to strErrorMessage.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public int ConsultarFolios()
        {
            int numeroFolios = -1;
            string user, password;

            try
            {
                 // The provider name passed to CacheFacturacion is chosen by the type of a
                 // connection the repository's provider creates: "System.Data.OleDb" for an
                 // OleDbConnection, otherwise "System.Data.Odbc".
                 var credenciales = CacheFacturacion.CredencialesFactura(_repository.ConnectionString, _repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                user = credenciales.Key;
                password = credenciales.Value;
            }
            catch (Exception ex)
            {
                // A credential failure returns -1 silently, without a dialog or strErrorMessage.
                return numeroFolios;
            }          

            var respuestaConsultaFolios = new LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult();
            var servicioActivacion = new LansaNix.Framework.CFDi.Engine.ActivationService();

            try
            {
                // On success NumeroFolios is converted to int, which assumes the response is an
                // ActivationResponse; on failure numeroFolios keeps -1.
                if (servicioActivacion.ConsultarFolios(user, password, _repository.ObtenerRFCEmpresa(), out respuestaConsultaFolios))
                    numeroFolios = Convert.ToInt32(((LansaNix.Framework.CFDi.Business.Entity.Contract.ActivationResponse)respuestaConsultaFolios).NumeroFolios);
                else if (respuestaConsultaFolios.GetType().Name == "ErrorResponse")
                    strErrorMessage = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)respuestaConsultaFolios).Mensaje;
            }
            catch (Exception e)
            {
                MostrarMensaje(e.Message);
            }

            return numeroFolios;
        }

        /// <summary>
        /// Checks that the Base64 certificate and key match and open with the given password; any
        /// message returned is shown even when validation succeeds.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ValidaDatosSAT(string clave, string certificadoB64, string llaveB64)
        {
            string errorMensaje = string.Empty; //se pasa al método como salida, para obtener el mensaje de error del método aunque la salida sea true
            bool isValid = (new Utils().ValidateCertificate(certificadoB64, llaveB64, clave, true, out errorMensaje));
            if (errorMensaje != "")
                MostrarMensaje(errorMensaje);
            
            return isValid;
        } // *** ValidaDatosSAT

        /// <summary>
        /// Returns a file's bytes as Base64, the same form ValidaDatosSAT expects for the
        /// certificate and key.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public string HelperBase64Encode(string path)
        {
            return Convert.ToBase64String(LansaNix.Framework.CFDi.Common.Crypto.FileIO.ReadFile(path));
        }

        /// <summary>
        /// COM overload with imprimirNotasVenta placed before metodoPago; it reorders the arguments
        /// for the full overload and passes false for integrarImptos and desglozarIEPS.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, bool imprimirNotasVenta, string metodoPago, string cuentaPago)
        {
            return GeneraFactura(version, facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false);
        }

        /// <summary>
        /// Same as above but without payment method or account, which are passed as null.
        /// </summary>
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, bool imprimirNotasVenta)
        {
            return GeneraFactura(version, facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, null, null, imprimirNotasVenta, false, false);
        }

        /// <summary>
        /// Passes null method and account; the full overload may still replace the version from
        /// configuration.
        /// </summary>
        public bool GeneraTraslados(string version, string facturaFolio, byte tipoDocto, string emails, byte origenDatos, bool cartaPorte)
        {
            return GeneraTraslados(version, facturaFolio, tipoDocto, emails, origenDatos, null, null, cartaPorte);
        }

        /// <summary>
        /// Dispatches on version: "v2" uses CFDiBuilderV2, "v3" uses CFDiBuilderV3 and copies its
        /// error and XML response into the public fields. Any other version string returns false
        /// without doing anything. V3 exceptions show the message and then the stack trace, and the
        /// result stays false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglozarIEPS)
        {
            bool resultado = false;
            // Declared outside the switch so the advance step after it can test the V3 builder; it
            // stays null on the v2 path, which skips that step.
            CFDiBuilderV3 cfdiBuilderV3 = null;

            switch (version)
            {
                case "v2":
                    var cfdiBuilderV2 = new CFDiBuilderV2(_connectionString, _connectionStringAsistencia);
                    resultado = cfdiBuilderV2.Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta);
                    break;
                case "v3":
                    cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

                    try
                    {
                        resultado = cfdiBuilderV3.Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglozarIEPS);
                        this.strErrorMessage = cfdiBuilderV3.strErrorMessage;
                        this.strRespuestaXML = cfdiBuilderV3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
            }

            // The V3 builder can flag that an advance CFDI is also needed; it is generated from
            // the folio the builder recorded, with true as the last argument. The method then
            // returns the advance result instead of the main invoice result.
            if (resultado && cfdiBuilderV3 != null && cfdiBuilderV3.boolGenerarCFDIAnticipo)
            {
                //llamado solo si el cfdi final fue generado
                resultado = cfdiBuilderV3.GenerarAnticipo(cfdiBuilderV3.strAnticipos_FolioFactura, tipoDocto, emails, true);
            }

            return
                resultado;
        }

        /// <summary>
        /// Only document type 7 with version "v3" is processed; anything else returns false. Unlike
        /// the call from GeneraFactura, the last argument here is false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraAnticipos(string version, string facturaFolio, byte tipoDocto, string emails)
        {
            bool resultado = false;

            if (!tipoDocto.Equals((byte)7))
                return resultado;

            switch (version)
            {
                case "v3":
                    var cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

                    resultado = cfdiBuilderV3.GenerarAnticipo( facturaFolio, tipoDocto, emails, false);
                    break;
            }


            return resultado;
        }

        /// <summary>
        /// Only an empty string is rejected up front. A new Repository built from the stored
        /// strings supplies credentials through ObtenerCredenciales, not the general parameters,
        /// and the wait cursor is shown during the resend.
        /// </summary>
        public bool ReEnviarFacturaEmail(string strFacturaFolio, string strTimbreUUID, string strEmail)
        {
            // *** Revisar si Tiene eMail...
            if (strEmail == "")
            {
                MessageBox.Show("Debe especificar un correo electrónico para enviar la factura.", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            Cursor.Current = Cursors.WaitCursor;

            var repository = new Repository(_connectionString, _connectionStringAsistencia);
            Credenciales credenciales = repository.ObtenerCredenciales();

            var cfd = new LansaNix.Framework.CFDi.Engine.CFDi();
            bool enviarFactura = cfd.ReenviarFactura(credenciales.UserName, credenciales.Password, repository.ObtenerRFCEmpresa(), strTimbreUUID, strFacturaFolio, strEmail);

            Cursor.Current = Cursors.Default;

            return enviarFactura;
        }

        /// <summary>
        /// Reprints using document type "1".
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public void ReimpresionFE(string facturaFolio)
        {
            ReimpresionFE(facturaFolio, "1");
        }
     
        /// <summary>
        /// Looks up the stamp UUID for the folio and type; without one, a dialog explains the
        /// document is not a valid CFDI. Otherwise it requests the printable PDF using the user and
        /// password from the general parameters, writes it to reportFileName and opens a modal
        /// preview.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public void ReimpresionFE(string facturaFolio, string tipoDeComprobante)
        {
            string respuesta = string.Empty;
            string strRFC = string.Empty;
            string strTimbreFiscal = string.Empty;

            strTimbreFiscal = _repository.ObtenerUUIDFactura(facturaFolio, tipoDeComprobante);

            if (strTimbreFiscal == null || strTimbreFiscal == string.Empty)
                MostrarMensaje("Error al Generar Versión Impresa." + Environment.NewLine + 
                               "Mensaje: La Factura '" + facturaFolio + "' no pudo ser generada" + Environment.NewLine + 
                               "debido a que no es un CFDI válido.");
            else
            {
                strRFC = _repository.ObtenerRFCEmpresa();

                var cfd = new LansaNix.Framework.CFDi.Engine.CFDi();
                 
                byte[] reporte = cfd.GenerarVersionImpresa(_paramGrales.FacturaElectronicaUsuario, _paramGrales.FacturaElectronicaPassword, strRFC, strTimbreFiscal, facturaFolio, out respuesta);

                var utils = new FenveRex.Crypto.Utils();
                
                //Guardar en disco y presentar el reporte en pantalla
                if (reporte != null)
                {
                    // Overwrites the PDF of any earlier reprint made by this instance.
                    File.WriteAllBytes(reportFileName, reporte);

                    // The preview receives the same credentials, RFC, UUID and folio so it can
                    // send the invoice by email; boolShowEmailSent is set to true.
                    new frmPreviewRPT(reportFileName)
                    {
                        strEMail_User = _paramGrales.FacturaElectronicaUsuario,
                        strEMail_PassEnc = _paramGrales.FacturaElectronicaPassword,
                        strEMail_RFCEmisor = strRFC,
                        strEMail_TimbreUUID = strTimbreFiscal,
                        strEMail_FacturaFolio = facturaFolio,
                        boolShowEmailSent = true
                    }.ShowDialog();
                }
                else
                    MostrarMensaje("Error al Generar Versión Impresa." + Environment.NewLine + "Mensaje: La Factura no pudo ser Generada." + Environment.NewLine + respuesta);
            }

        }

        /// <summary>
        /// When tipoDocto converts to 1, a type "7" document with the same folio is cancelled first
        /// if it has a UUID, and its outcome is discarded. The returned value is from cancelling
        /// the requested document. Convert.ToInt32 throws for a non-numeric tipoDocto.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool CancelaFactura(string facturaFolio, string tipoDocto)
        {
            string sUUIDnota = "";
            if (Convert.ToInt32(tipoDocto).Equals(1))
            {
                sUUIDnota = _repository.ObtenerUUIDFactura(facturaFolio, "7");
                if (!string.IsNullOrEmpty(sUUIDnota))
                    new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).CancelaFactura(facturaFolio, "7");
            }

            var respuesta = new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).CancelaFactura(facturaFolio, tipoDocto);

            return respuesta;
        }

        /// <summary>
        /// Same version dispatch as GeneraFactura: V2 results carry no messages, while V3 messages
        /// and XML are copied to the public fields; exceptions are shown in two dialogs.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraNomina(string version, string persona, string periodo, string emails)
        {
            bool resultado = false;

            switch (version)
            {
                case "v2":
                    var cfdiBuilderV2 = new CFDiBuilderV2(_connectionString, _connectionStringAsistencia);
                    resultado = cfdiBuilderV2.GenerarNomina(persona, periodo, emails);
                    break;
                case "v3":
                    var cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

                    try
                    {
                        resultado = cfdiBuilderV3.GenerarNomina(persona, periodo, emails);
                        this.strErrorMessage = cfdiBuilderV3.strErrorMessage;
                        this.strRespuestaXML = cfdiBuilderV3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Only "v3" is handled, with no try/catch, so builder exceptions reach the caller;
        /// strErrorMessage is not updated.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraPagos(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            bool resultado = false;

            switch (version)
            {
                case "v3":
                    resultado = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).GenerarPagos(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta);
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Only "v3" is handled; other versions return false and builder exceptions propagate.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraINE(string version, string facturaFolio, string emails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglozarIEPS)
        {
            bool resultado = false;

            switch (version)
            {
                case "v3":
                    resultado = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).GenerarINE(facturaFolio, emails, bDescuentoDesglosado, bImprimirNotasVenta, tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito, integrarImptos, desglozarIEPS);
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// The caller's version can be overridden by the client endpoint named PSServiceUrl in the
        /// application configuration. An address containing "33" forces "v3", otherwise one
        /// containing "40" forces "v4", otherwise the argument is kept. "v3" and "V3" use
        /// CFDiBuilderV3, only lowercase "v4" uses CFDiBuilderV4, and any other value returns
        /// false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GeneraTraslados(string version, string facturaFolio, byte tipoDocto, string emails, byte origenDatos, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            bool resultado = false;

            string envAplicacion = "";
            
            try
            {
                // OpenExeConfiguration(ConfigurationUserLevel.None) opens the configuration file
                // of the running executable, so in a COM host this is the host's config.
                System.ServiceModel.Configuration.ServiceModelSectionGroup serviceModel = System.ServiceModel.Configuration.ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
                System.ServiceModel.Configuration.ChannelEndpointElementCollection endpointCollection = serviceModel.Client.Endpoints;

                foreach (System.ServiceModel.Configuration.ChannelEndpointElement endpointElement in endpointCollection)
                {
                    // If more than one endpoint has this name, the last one wins.
                    if (endpointElement.Name == "PSServiceUrl")
                    {
                        envAplicacion = endpointElement.Address.ToString();
                    }
                }

                // Contains matches anywhere in the address, and "33" is tested first, so an
                // address containing both substrings selects v3.
                if (envAplicacion.Contains("33")) //Version 3.3
                {
                    version = "v3";
                } else if (envAplicacion.Contains("40")) { //Version 4.0
                    version = "v4";
                }
            }
            catch (Exception ex)
            {
                // A configuration error is shown, but generation still goes ahead with the
                // caller's version.
                MessageBox.Show(ex.Message);
                MessageBox.Show(ex.StackTrace);
            }

            if (version == "v3" || version == "V3")
            {
                var cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

                try
                {
                    resultado = cfdiBuilderV3.GenerarTraslados(facturaFolio, tipoDocto, emails, origenDatos, metodoPago, cuentaPago, cartaPorte);
                    this.strErrorMessage = cfdiBuilderV3.strErrorMessage;
                    this.strRespuestaXML = cfdiBuilderV3.strRespuestaXML;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                }
            }
            else if (version == "v4")
            {
                var cfdiBuilderV4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);

                try
                {
                    resultado = cfdiBuilderV4.GenerarTraslados(facturaFolio, tipoDocto, emails, origenDatos, metodoPago, cuentaPago, cartaPorte);
                    this.strErrorMessage = cfdiBuilderV4.strErrorMessage;
                    this.strRespuestaXML = cfdiBuilderV4.strRespuestaXML;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                }
            }

            return resultado;
        }

        /// <summary>
        /// The switch runs on a fixed "v3", so the V3 builder always answers; its status code and
        /// message are returned as they are.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public int ConsultarEstatusComprobante(string timbreUUID, bool estatusDeCancelacion, out string mensaje)
        {
            string version = "v3";
            int result = 0;
            string mje = string.Empty;

            switch (version)
            {
                case "v3":
                    result = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).ConsultarEstatusComprobante(timbreUUID, true, out mje);
                    break;
            }

            mensaje = mje;
            return result;
        }

        /// <summary>
        /// Out values start empty. The builder result is cast to ConsultaReactivacionUUIDResponse;
        /// success means CodigoError is 0, and the message, total and internal folio are copied
        /// out. Any exception, including a failed cast, returns false with the exception message.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ConsultaReactivacionUUID(string timbreUUID, out string totalFacturar, out string folioInterno, out string mensaje)
        {
            XmlDocument docXML = new XmlDocument();

            totalFacturar = "";
            folioInterno = "";
            mensaje = "";
            bool success = true;

            try
            {
                var result = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).ConsultaReactivacionUUID(timbreUUID);

                var results = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ConsultaReactivacionUUIDResponse)result).Results;

                success = results.CodigoError == 0 ? true : false;
                mensaje = results.MensajeError;
                totalFacturar = results.TotalFacturar;
                folioInterno = results.FolioInterno;
            }
            catch (Exception ex)
            {
                mensaje = ex.Message.ToString();
                return false;
            }

            return success;
        }

        /// <summary>
        /// V3 counterpart of the bool CancelaFactura: a type "7" document is cancelled first for
        /// type 1. Both calls write the same out variable, so only the main cancellation's message
        /// reaches the caller.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public int CancelaFactura(string facturaFolio, string tipoDocto, out string mensaje)
        {
            mensaje = "";

            string sUUIDnota = "";

            if (Convert.ToInt32(tipoDocto).Equals(1))
            {
                sUUIDnota = _repository.ObtenerUUIDFactura(facturaFolio, "7");

                if (!string.IsNullOrEmpty(sUUIDnota))
                {
                    var respuestanota = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, "7", out mensaje);
                }
            }

            return new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, tipoDocto, out mensaje);
        }

        /// <summary>
        /// Motive "01" requires the UUID of the replacing CFDI; without it a dialog appears and 0
        /// is returned before anything is cancelled. The motive, description and related UUID are
        /// passed to both the type "7" and the main cancellation.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public int CancelaFactura(string facturaFolio, string tipoDocto, out string mensaje, string MotivoCancelCfdi, string DescripMotivoCanCfdi, string UuidMotivCanCfdi)
        {
            mensaje = "";
            if (MotivoCancelCfdi == "01" && UuidMotivCanCfdi == "")
            {
                MessageBox.Show("Es necesario capturar el UUID relacionado válido que sustituye al CFDI que se cancela.");
                return 0;
            }

            string sUUIDnota = "";

            if (Convert.ToInt32(tipoDocto).Equals(1))
            {
                sUUIDnota = _repository.ObtenerUUIDFactura(facturaFolio, "7");

                if (!string.IsNullOrEmpty(sUUIDnota))
                {
                    var respuestanota = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, "7", out mensaje, MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi);
                }
            }

            return new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, tipoDocto, out mensaje, MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi);
        }

        /// <summary>
        /// Delegates to the V3 builder and passes its message through.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool CancelarCFDiEgresoReactivacion(string strUUID, out string mensaje)
        {
            bool cancelacionExitosa = true;
            string outmensaje = string.Empty;
            cancelacionExitosa = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelarCFDiEgresoReactivacion(strUUID, out outmensaje);
            mensaje = outmensaje;
            return cancelacionExitosa;
        }
        
        /// <summary>
        /// Always uses the V3 builder and copies its error text; the returned string is whatever
        /// the builder produces.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public string ConsultarPeticionesPendientes()
        {
            string version = "v3";
            string res = string.Empty;

            switch (version)
            {
                case "v3":
                    CFDiBuilderV3 cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    res = cfdiBuilderV3.ConsultarPeticionesPendientes();
                    this.strErrorMessage = cfdiBuilderV3.strErrorMessage;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Passes the encoded UUIDs and answers through to the V3 builder unchanged and copies its
        /// error text.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public string ResponderSolicitudCancelacion(string uuidsConRespuestas)
        {
            string version = "v3";
            string res = string.Empty;

            switch (version)
            {
                case "v3":
                    CFDiBuilderV3 cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    res = cfdiBuilderV3.ResponderSolicitudCancelacion(uuidsConRespuestas);
                    this.strErrorMessage = cfdiBuilderV3.strErrorMessage;
                    break;
            }

            return res;
        }
        //*************************************************
        //*** Interfaz Facturación WEB       ***
        //*************************************************

        #region Funciones FacturacionWeb

        private string JSONParser(string paramValue, string fromJSON)
        {
            // Finds "key": and reads its value by position rather than parsing JSON. For
            // "Respuesta" it reads up to the next comma; for other keys it reads up to the next
            // "}" and trims one character from each end to drop the quotes. Example: {"Respuesta":
            // true, "Mensaje": "OK"} gives "true" and "OK". A missing key yields "", on which
            // Convert.ToBoolean throws.
            string rValueString = string.Empty;
            int startPos = fromJSON.IndexOf('"' + paramValue + '"' + ": ", 0);
            if (startPos > 0)
            {
                // Skipping the key length plus 4 steps over the two quotes, the colon and the
                // space, landing on the value's first character.
                startPos = startPos + paramValue.Length + 4;
                string finalChar = paramValue.Equals("Respuesta") ? "," : "}";
                int endPos = fromJSON.IndexOf(finalChar, startPos);

                // This trimming assumes the key is the last member before the closing brace and
                // that its value is quoted.
                if (finalChar == "}")
                {
                    startPos = startPos + 1;
                    endPos = endPos - 1;
                }

                rValueString = fromJSON.Substring(startPos, endPos - startPos);
            }
            return rValueString;
        }

        /// <summary>
        /// Deletes one ticket on the web service. A thrown call returns false with "9999 " plus the
        /// no-connection text; otherwise Mensaje goes to strErrorMessage and Respuesta is returned
        /// as a bool.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]        
        public bool EliminarTicket(string folioTicket)
        {
            string response = string.Empty;

            try
            {
                response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_EliminarTicket(folioTicket);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                // The "9999 " prefix marks connectivity failures, setting them apart from messages
                // returned by the service.
                this.strErrorMessage = "9999 " + this.strErrorMessage;
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// Folios are separated by ';', so "A1;A2" is sent as two entries, and a trailing ';' adds
        /// an empty one.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool EliminarTicketsArreglo(string foliosTickets)
        {
            string response = string.Empty;

            try
            {
                response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_EliminarTicketArreglo(foliosTickets.Split(new Char[] { ';' }));
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                this.strErrorMessage = "9999 " + this.strErrorMessage;
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// Unlike its siblings this call has no try/catch, so a failed web request throws to the
        /// caller.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool LimpiarTickets()
        {
            string response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_LimpiarTickets();

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// Same response handling as EliminarTicket, setting one ticket's status.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool MarcarTicket(string folioTicket, int estatus)
        {
            string response = string.Empty;

            try
            {
                response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_MarcarTicket(folioTicket, estatus);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                this.strErrorMessage = "9999 " + this.strErrorMessage;
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// Same as MarcarTicket for a ';'-separated list of folios.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool MarcarTicketsArreglo(string foliosTickets, int estatus)
        {
            string response = string.Empty;

            try
            {
                response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_MarcarTicketsArreglo(foliosTickets.Split(new Char[] { ';' }), estatus);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                this.strErrorMessage = "9999 " + this.strErrorMessage;
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// Uploads one ticket to the web service with status 1. The clave argument is always
        /// replaced by a key generated from the folio. Returns false when no request could be built
        /// or the service's Respuesta is false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GuardarTicket(string folioTicket, int año, string devoluciones, string clave)
        {
            bool resultado = true;
            string arregloInsert = string.Empty;

            clave = this.GenerarTicketsClave(folioTicket);

            this.strErrorMessage = string.Empty;
			
            // Any value other than "0" in FACTWEB_DESIEPS turns on the IEPS breakdown in the
            // request.
            var sqlserieprefetiquetaweb = this._repository.ExecuteScalar<string>("SELECT FACTWEB_DESIEPS FROM tblServiciosElec;");
            bool bDesgloceIEPS = sqlserieprefetiquetaweb.Equals("0") ? false : true; 

            arregloInsert = GenerarTicketsRequest(folioTicket, false, bDesgloceIEPS);

            // Error text from building the request that mentions http, SendTimeout or PSServiceUrl
            // is treated as a connectivity failure and replaced by "9999 " plus the no-connection
            // text. This text survives only when the request is empty, because a sent request
            // overwrites strErrorMessage with Mensaje.
            if (this.strErrorMessage.Contains("http") || this.strErrorMessage.Contains("SendTimeout") || this.strErrorMessage.Contains("PSServiceUrl"))
            {
                MensajeErrorAsignar_SinInternet();
                this.strErrorMessage = "9999 " + this.strErrorMessage;                
            }

            int estatus = 1;//Por Devolver
            if (arregloInsert != string.Empty)
            {
                FacturacionWeb fw = new FacturacionWeb(_connectionString, _connectionStringAsistencia);
                // devoluciones is parsed with the current culture; TriggerUpload formats it with
                // decimal.ToString under the same culture, so the value converts back.
                var respuesta = fw.FW_GuardarTicket(folioTicket, arregloInsert, estatus, año, Convert.ToDecimal(devoluciones), clave);

                this.strErrorMessage = JSONParser("Mensaje", respuesta);
                
                if (!Convert.ToBoolean(JSONParser("Respuesta", respuesta)))
                    resultado = false;
            }
            else
                resultado = false;
                        
            return resultado;
        }

        /// <summary>
        /// These wrappers choose a status filter and whether to use the service-only query; results
        /// land in strArregloTickets and iCantidadRegistros.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsPorFacturar()
        {
            return ObtenerTickets_General(FacturacionWeb.TicketsEstatus.PorFacturar, false);
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsConEstatus()
        {
            // A null status selects the default branch, which lists tickets with their status.
            return ObtenerTickets_General(null, false);
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsConEstatusArreglo(string arregloTickets)
        {
            // Splitting on ';' sends the ticket list to the per-ticket status query.
            string[] strarrTicket = arregloTickets.Split(new Char[] { ';' });
            return ObtenerTickets_General(null, false, strarrTicket);
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsConEstatus_SoloWindowsService()
        {
            return ObtenerTickets_General(null, true);
        }

        /// <summary>
        /// Clears the message and array first. On an exception the count is 0, the array stays
        /// empty and strErrorMessage holds the full exception text, not the no-connection message.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsPorEstatus(int estatus)
        {
            this.MensajeErrorLimpiar();

            try
            {
                this.strArregloTickets = new FacturacionWeb(this._connectionString, this._connectionStringAsistencia).FW_ObtenerTicketsPorEstatus(estatus);                
                this.iCantidadRegistros = this.strArregloTickets.Length;
            }
            catch (Exception e)
            {
                this.iCantidadRegistros = 0;
                MensajeErrorAsignar_SinInternet(e.ToString());
                return false;
            }

            return true;
        }
        
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsFacturados()
        {
            return this.ObtenerTickets_General(FacturacionWeb.TicketsEstatus.Facturado, false);
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ObtenerTicketsFacturados_SoloWindowsService()
        {
            return this.ObtenerTickets_General(FacturacionWeb.TicketsEstatus.Facturado, true);
        }
        
        /// <summary>
        /// Passes a null array so the default branch uses the general status queries.
        /// </summary>
        private bool ObtenerTickets_General(FacturacionWeb.TicketsEstatus? estatus, bool soloWinService)
        {
            return ObtenerTickets_General(estatus, soloWinService, null);        
        }

        /// <summary>
        /// Picks the web query by status: pending, invoiced (optionally service-only), or with no
        /// status, either the given tickets or all tickets. A single entry is then checked to tell
        /// a folio from an error text.
        /// </summary>
        private bool ObtenerTickets_General(FacturacionWeb.TicketsEstatus? estatus, bool soloWinService, string[] arreglo)
        {
            bool resultado = false;
                    
            this.strErrorMessage = "";

            switch(estatus)
            { 
                case FacturacionWeb.TicketsEstatus.PorFacturar:
                    this.strArregloTickets = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsPorFacturar();
                    break;
                case FacturacionWeb.TicketsEstatus.EnFacturaGlobalSAT:
                    this.strArregloTickets = null;
                    break;
                case FacturacionWeb.TicketsEstatus.Facturado:
                    this.strArregloTickets = soloWinService ?
                                             new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsFacturados_SoloWinService() :
                                             new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsFacturados();
                    break;
                default: //Sin estatus asignar
                    if (arreglo != null)
                        this.strArregloTickets = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsConEstatusArreglo(arreglo);
                    else
                    {
                        this.strArregloTickets = soloWinService ?
                                                 new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsConEstatus_SoloWinService() :
                                                 new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsConEstatus();
                    }
                    break;
            }

            // Example: ["NV000123"] (8 characters) counts as one folio and returns true; one entry
            // of 20 or more characters becomes strErrorMessage, the array is emptied and false is
            // returned. Zero or several entries return true.
            switch (this.strArregloTickets.Length)
            {
                case 0://No encontró tickets
                    resultado = true;
                    break;
                case 1:
                    //Si trae menos de 20 caracteres es un folio de ticket,
                    //de lo contrario es un mensaje de error
                    if (this.strArregloTickets[0].Length < 20)
                        resultado = true;
                    else
                    {
                        this.strErrorMessage = this.strArregloTickets[0];
                        this.strArregloTickets = new string[0];
                    }
                    break;
                default:
                    resultado = true;
                    break;
            }

            // The count is set after the error case may have emptied the array, so it matches what
            // the caller sees.
            this.iCantidadRegistros = this.strArregloTickets.Length;

            return resultado;
        }

        /// <summary>
        /// Resets to an empty array rather than null, so callers reading its length after a failure
        /// see 0.
        /// </summary>
        private void MensajeErrorLimpiar()
        {
            this.strErrorMessage = string.Empty;
            this.strArregloTickets = new string[0];
        }

        /// <summary>
        /// Uses the fixed no-connection text; the overload below stores the given text verbatim.
        /// </summary>
        private void MensajeErrorAsignar_SinInternet()
        {
            this.strErrorMessage = str_SIN_INTERNET;
        }

        private void MensajeErrorAsignar_SinInternet(string Ex)
        {
            this.strErrorMessage = Ex;
        }

        /// <summary>
        /// An empty folio only shows a warning; the request is still sent. Exceptions return false
        /// with the no-connection text, otherwise the Mensaje/Respuesta handling applies.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        [Obsolete("Este elemento a sido marcado como obsoleto", false)]
        public bool GuardarEmisor(string folioInternoActivacion)
        {
            this.MensajeErrorLimpiar();
            string response = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(folioInternoActivacion))
                    MessageBox.Show("La VARIABLE folioInternoActivacion es NULL o Vacía.");

                response = new FacturacionWeb(this._connectionString, this._connectionStringAsistencia).FW_GuardarEmisor(folioInternoActivacion);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// An empty concept or product key shows a dialog and returns false before any request,
        /// leaving strErrorMessage empty. An empty folio only warns and the request proceeds.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool GuardarEmisor(string folioInternoActivacion, string concepto, string claveProducto)
        {
            this.MensajeErrorLimpiar();
            string response = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(concepto))
                {
                    MessageBox.Show("El Concepto no puede ser NULL o Vacío.");
                    return false;
                }
                if (string.IsNullOrEmpty(claveProducto))
                {
                    MessageBox.Show("La Clave del Producto no puede ser NULL o Vacío.");
                    return false;
                }
                if (string.IsNullOrEmpty(folioInternoActivacion))
                    MessageBox.Show("La VARIABLE folioInternoActivacion es NULL o Vacía.");

                response = new FacturacionWeb(this._connectionString, this._connectionStringAsistencia).FW_GuardarEmisorV2(folioInternoActivacion, concepto, claveProducto);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// Delegates key generation to a new V3 builder; GuardarTicket calls this to replace the
        /// key it receives.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public string GenerarTicketsClave(string folioTicket)
        {
            CFDiBuilderV3 cfdi = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
            return cfdi.GenerarTicketsClave(folioTicket);
        }

        /// <summary>
        /// Clears strErrorMessage, asks the V3 builder for the request text and, only when it comes
        /// back empty, copies the builder's error so GuardarTicket can inspect it.
        /// </summary>
        private string GenerarTicketsRequest(string folioTicket, bool bDescuentoDesglosado, bool desglozarIEPS)
        {
            CFDiBuilderV3 cfdi = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
            strErrorMessage = string.Empty;

            string respuesta = cfdi.GenerarTicketsRequest(folioTicket, bDescuentoDesglosado,desglozarIEPS);

            if (respuesta.Equals(string.Empty))
            {
                this.strErrorMessage = cfdi.strErrorMessage;
            }
            
            return respuesta;
        }

        /// <summary>
        /// Returns the next web folio, or an empty string with the no-connection message when the
        /// call throws.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public string ObtenerSiguienteFolioWeb()
        {
            MensajeErrorLimpiar();
            string response = string.Empty;

            try
            {
                response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerSiguienteFolio();
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
            }

            return response;
        }

        /// <summary>
        /// Translates the label first, so an unknown label sends an empty time zone ID; the
        /// response uses the Mensaje/Respuesta handling.
        /// </summary>
        public bool ActualizarSucursalZonaHoraria(string zonaHorariaMapa)
        {
            this.MensajeErrorLimpiar();
            string zonaHoraria = TraduceZonaHoraria(zonaHorariaMapa);
            string response = string.Empty;

            try
            {
                response = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_AsignarZonaHoraria(zonaHoraria);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
                return false;
            }

            this.strErrorMessage = JSONParser("Mensaje", response);
            return Convert.ToBoolean(JSONParser("Respuesta", response));
        }

        /// <summary>
        /// A false result gets a generic message; exceptions from the call are not caught.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool WindowsService_TriggerDownload()
        {
            bool success = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_WindowsService_TriggerDownload();

            if (!success)
                this.strErrorMessage = "Ocurrió un error durante el procesamiento.";

            return success;
        }

        /// <summary>
        /// Logs to a daily file Events_yyyyMMdd.TXT under strPath, creating the folder if needed.
        /// Each ticket row whose total exceeds its returns is uploaded through GuardarTicket with
        /// the current year; on success its sale row is marked FACTWEB_STS = 1. A failed ticket
        /// does not stop the loop, but the method returns false and strErrorMessage keeps the last
        /// failure.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool WindowsService_TriggerUpload()
        {
            if (!System.IO.Directory.Exists(strPath))
                System.IO.Directory.CreateDirectory(strPath);
            fileNameLog = strPath + @"\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
            System.IO.File.AppendAllText(fileNameLog, "  Actualizando información de NV's a la nube. " + DateTime.Now.ToString("HH:mm:ss") + System.Environment.NewLine);

            bool success = true;

            CFDiBuilderV3 cfdi = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

            // The "0" argument is passed to the builder unchanged; the rows must include
            // FolioTicket and TotalNV columns.
            DataTable tblTickets = cfdi.ObtenerTickets_PACIFIC("0");
            decimal dTotalDevoluciones = 0;
            decimal dTotalTicket = 0;
            string sFolioNV = "";

            string sUpdate = "";

            foreach (DataRow rw in tblTickets.Rows)
            {
                dTotalDevoluciones = cfdi.ObtenerTickets_DEVOLUCIONES(rw["FolioTicket"].ToString());
                
                dTotalTicket = Convert.ToDecimal(rw["TotalNV"].ToString());

                // Example: total 100 with returns 100 is skipped; returns 30 is uploaded with
                // devoluciones "30".
                if (dTotalTicket > dTotalDevoluciones)
                {
                    sFolioNV = rw["FolioTicket"].ToString();
                    System.IO.File.AppendAllText(fileNameLog, "  Guardar NV: " + sFolioNV + System.Environment.NewLine);
                    // "-N/A-" has no effect because GuardarTicket always generates its own key.
                    if (!GuardarTicket(sFolioNV, DateTime.Now.Year, dTotalDevoluciones.ToString(), "-N/A-"))
                    {
                        success = false;
                        System.IO.File.AppendAllText(fileNameLog, "  Error: " + this.strErrorMessage + System.Environment.NewLine);
                    }
                    else
                    {
                        // Single quotes in the folio are doubled so the folio stays inside the SQL
                        // string literal.
                        sUpdate = "UPDATE tblGralVentas SET FACTWEB_STS = 1 WHERE REF_DOC = '" + sFolioNV.Replace("'", "''") + "';";
                        _repository.ExecuteNonQery(sUpdate, PSDataSources.ConexionGlobal);
                        
                        System.IO.File.AppendAllText(fileNameLog, "  Se Guardó en la nube la NV: " + sFolioNV + System.Environment.NewLine);
                    }
                }
            }

            System.IO.File.AppendAllText(fileNameLog, "  Respuesta del llamado: " + (success ? "TRUE" : "FALSE") + System.Environment.NewLine);

            // Clears messages left by earlier successful GuardarTicket calls only when every
            // ticket succeeded.
            if (success)
                this.strErrorMessage = "";

            return success;
        }

        /// <summary>
        /// Processes the web invoice log through FacturacionWeb; no message is set on failure.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool EnviarBitacora_FacturaWeb()
        {
            bool success = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ProcesarBitacoraFacturaWeb();
            return success;
        }

        /// <summary>
        /// Presets the "already invoiced" message and a result of "999". The service result is read
        /// as an integer: 0 clears the message and returns true, a positive value returns false,
        /// and a negative one returns true. On an exception "999" is kept, so the method returns
        /// false with the no-connection message. A non-numeric result makes Convert.ToInt32 throw.
        /// </summary>
        public bool ValidarFacturacionTickets(string folioTickets)
        {
            MensajeErrorLimpiar();
            this.strErrorMessage = "No es posible generar factura. Uno o más tickets ya están facturados.";
            string resultado = "999";

            try
            {
                string[] strTickets = folioTickets.Split(new Char[] { ';' });
                resultado = new FacturacionWeb(this._connectionString, this._connectionStringAsistencia).FW_ValidarFacturacionTickets(strTickets);
            }
            catch (Exception ex)
            {
                MensajeErrorAsignar_SinInternet();
            }
            if (Convert.ToInt32(resultado).Equals(0))
                this.strErrorMessage = string.Empty;
            return Convert.ToInt32(resultado) > 0 ? false : true;
        }
        /// <summary>
        /// Only "v3" is handled; the builder receives false for both trailing flags and its
        /// messages and XML are copied to the public fields.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool ReactivarTicketEnGlobal(string version, string folioNV, string folioGeneral, byte tipoDocto, string emails)
        {
            bool resultado = false;

            switch (version)
            {
                case "v3":
                    var cfdiBuilderV3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

                    try
                    {
                        resultado = cfdiBuilderV3.ReactivarTicketEnGlobal(folioNV,folioGeneral, tipoDocto, emails, false, false);
                        this.strErrorMessage = cfdiBuilderV3.strErrorMessage;
                        this.strRespuestaXML = cfdiBuilderV3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
            }

            return resultado;
        }
        #endregion
    }
}
