/*
 * Reactivates a sales-note ticket inside a global invoice: a V4 request is built and validated,
 * billing credentials are read, the CFDi engine creates a prefactura, and MostrarPrefactura
 * confirms it before a QR image is generated for the global folio. A failure while building,
 * validating or generating records the global folio as pending through
 * Repository.GuardaEntblFEPendientes, while a credential failure only shows a message. Callers
 * read the outcome from the return value and from the public strErrorMessage and strRespuestaXML
 * fields. A separate check decides whether an invoice is global from its client RFC and its line
 * articles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using FenveRex;
using FenveRex.Crypto;
using LorroRo.Models;
using ThoughtWorks.QRCode.Codec;
using CFDiRequest = LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequest;
using CFDiRequestV4 = LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV4;
using OperationResult = LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult;
using PS50 = System.Data.SqlClient;



namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        /// <summary>
        /// Checks each built request; a false result from Execute sends the ticket to the pending
        /// table without calling the engine.
        /// </summary>
        private readonly ICFDiValidatorV4 _cfDiValidatorV4;
        /// <summary>
        /// Set only on engine, confirmation or ErrorResponse failures; a failed validation leaves
        /// any earlier value in place.
        /// </summary>
        public string strErrorMessage;
        public string strRespuestaXML;

        public bool ReactivarTicketEnGlobal(string strFolioNV, string strFolioGlobal, byte bTipoDocto, string strEmails, bool bDescuentoDesglosado, Boolean desglozarIEPS)
        {
            bool result = false;
            // The document type is zero-prefixed as text, so 1 becomes "01" and 12 becomes "012";
            // the same form is used for every pending record below.
            CFDiRequestV4 request = ReactivarTicketEnGlobal_PACIFIC(strFolioNV, strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, bDescuentoDesglosado, desglozarIEPS);

            // A null request is treated the same as a failed validation, and the pending record
            // gets an empty message.
            if (request == null || !_cfDiValidatorV4.Execute(request, false))
            {
                Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            string Usuario= "";
            string Password = "";
            FenveRex.Crypto.Utils cryptUtils = new FenveRex.Crypto.Utils();
            try
            {
                // The provider name follows the connection type: an OleDbConnection reports
                // System.Data.OleDb, and any other type reports System.Data.Odbc.
                KeyValuePair<string, string> credentials = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, (Repository.Provider.CreateConnection() is OleDbConnection) ? "System.Data.OleDb" : "System.Data.Odbc");
                Usuario = credentials.Key;
                Password = credentials.Value;
            }
            catch (Exception eName)
            {
                MessageBox.Show(eName.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            OperationResult result_pacific = new OperationResult();
            try
            {
                LansaNix.Framework.CFDi.Engine.CFDi cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();
                // An exception from the engine is shown, stored in strErrorMessage and recorded
                // as pending before returning false.
                result = cfdiEngine.GenerarPrefacturaV4(request, Usuario, Password, out result_pacific);
            }
            catch (Exception ex)
            {
                result = false;
                strErrorMessage = "La factura '" +
                                  strFolioGlobal +
                                  "' no pudo ser generada." +
                                  Environment.NewLine +
                                  "Mensaje: " +
                                  ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, strErrorMessage);
                return result;
            }

            if (result)
            {
                // A true result from GenerarPrefacturaV4 is expected to leave a CFDiResponse in
                // result_pacific; any other type makes this cast throw InvalidCastException.
                CFDiResponse confirmResponse = (CFDiResponse)result_pacific;
                string strFolioPreFactura = confirmResponse.FolioPrefactura;
                string strFolioNotaVenta = strFolioNV;
                string strRFCEmisor = request.Emisor.RFC;
                CFDiBuilderResponse confirmResult = MostrarPrefactura(request.TipoDeComprobantePS, confirmResponse, strFolioPreFactura, strFolioNotaVenta, strRFCEmisor, true);

                // The final result comes from the confirmation step, so a generated prefactura can
                // still end in false.
                result = confirmResult.ProcesoExitoso;
                if (confirmResult.ProcesoExitoso)
                    Generar_QRCodeImagen(strFolioGlobal);
                else
                    strErrorMessage = confirmResult.ErrorMessage;

                // The confirmation XML is stored whether or not confirmation succeeded.
                strRespuestaXML = confirmResult.XmlResponse;
            }
            else
            {
                // When the engine returns false without an ErrorResponse, nothing is shown or
                // recorded and both output fields keep their previous values.
                if (result_pacific is ErrorResponse)
                {
                    ErrorResponse error = result_pacific as ErrorResponse;

                    MessageBox.Show("La factura '" +
                                    strFolioGlobal +
                                    "' no pudo ser generada." +
                                    Environment.NewLine +
                                    "ErrorID: " +
                                    error.ErrorID +
                                    Environment.NewLine +
                                    "Mensaje: " +
                                    error.Mensaje,
                                    "Contoso FE (DLL)",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                    // The fixed XML reports status -1 and a generic broker message, and
                    // TipoDeComprobante is written without the leading zero, for example "1"
                    // rather than "01".
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFolioGlobal + "\" TipoDeComprobante=\"" + bTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" +
                                      strFolioGlobal +
                                      "' no pudo ser generada." +
                                      Environment.NewLine +
                                      "ErrorID: " +
                                      error.ErrorID +
                                      Environment.NewLine +
                                      "Mensaje: " +
                                      error.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }
            return result;
        }

        private bool RevisarSiEsFolioGlobal(string strFacturaFolio)
        {
            bool result = false;

            // Single quotes are doubled so the folio fits inside the SQL literals below, so O'1
            // becomes O''1; null becomes an empty folio.
            string strFolioSQL = (strFacturaFolio ?? string.Empty).Replace("'", "''");
            string strSQL = string.Empty;
            strSQL = "SELECT tblCatClientes.RFC_CLI FROM tblfacturasEnc INNER JOIN tblCatClientes ON tblfacturasEnc.COD_CLI = tblCatClientes.COD_CLI AND folio_fac = '" + strFolioSQL + "';";

            DataTable matriz_RFCClientes = Repository.FillRecordSet(strSQL);

            // Rows[0] requires the header join to return at least one row. Spaces, hyphens and
            // underscores are removed, so "XAXX-010101-000" becomes "XAXX010101000".
            string RFCCliente = matriz_RFCClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

            strSQL = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE (FOLIO_FAC='" + strFolioSQL + "') AND (COD1_ART='PS_CFDI33_GLOBAL_SAT')";

            int iRenglonesGlobalSAT = Repository.ExecuteScalar<int>(strSQL);

            strSQL = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + strFolioSQL + "'";
            int iContadorTotalRows = Repository.ExecuteScalar<int>(strSQL);

            // The invoice counts as global only when the cleaned RFC matches the literal and every
            // line is the global SAT article; for example, 3 global lines out of 3 gives true and
            // 2 out of 3 gives false. A header with no lines gives 0 == 0, which is also true.
            if (RFCCliente == "XAXX010101000" && iRenglonesGlobalSAT == iContadorTotalRows)
                result = true;

            return result;
        }
    }
}
