/*
 * Reissues a sale ticket inside a global invoice: it builds a request from the ticket and global
 * folios, validates it, fetches invoicing credentials, and asks the CFDi engine for a pre-invoice,
 * which is then displayed and given a QR image. Validation failures, engine exceptions and engine
 * ErrorResponse results are saved through GuardaEntblFEPendientes with the global folio, the
 * zero-prefixed document type and the emails. Outcomes reach callers through the return value and
 * the shared strErrorMessage and strRespuestaXML fields. A helper checks whether an invoice is a
 * counter sale billed only with the global concept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LorroRo.Models;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Returns true only when the engine creates the pre-invoice and MostrarPrefactura also
        /// reports success. The document type is sent as "0" plus its number, so 3 becomes "03" and
        /// 12 becomes "012".
        /// </summary>
        public bool ReactivarTicketEnGlobal(string strFolioNV, string strFolioGlobal, byte bTipoDocto, string strEmails, bool bDescuentoDesglosado, bool desglozarIEPS)
        {
            bool bResultado = false;

            // Invocar y construir mi objeto de InputFactura.
            CFDiRequestV3 objCFDiRequestV3 = this.ReactivarTicketEnGlobal_PACIFIC(strFolioNV, strFolioGlobal,
                "0" + bTipoDocto.ToString(), strEmails, bDescuentoDesglosado, desglozarIEPS);

            // A missing or invalid request is saved as pending with an empty message, and no
            // dialog is shown.
            if (objCFDiRequestV3 == null || !_cfDiValidatorV3.Execute(objCFDiRequestV3, false))
            {
                Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            string strUsuario = string.Empty, strKey = string.Empty;
            FenveRex.Crypto.Utils obj = new FenveRex.Crypto.Utils();

            try
            {
                // The provider name comes from the type of a new connection: an OleDbConnection
                // selects "System.Data.OleDb", and any other type selects "System.Data.Odbc". The
                // pair's Key is the user and its Value is the key.
                KeyValuePair<string, string> pValues = CacheFacturacion.CredencialesFactura(
                    base.Repository.ConnectionString, base.Repository.Provider.CreateConnection() is
                        System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                strUsuario = pValues.Key; strKey = pValues.Value;
            }
            catch (Exception ex)
            {
                // A credential failure is only shown in a dialog and is not saved as pending.
                MessageBox.Show(ex.Message, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // Ejecutar el Generar pre-factura en este método estandar del broker.
            OperationResult objPreFactura = new OperationResult();
            try
            {
                LansaNix.Framework.CFDi.Engine.CFDi objInvoker = new LansaNix.Framework.CFDi.Engine.CFDi();
                // objPreFactura is cast to CFDiResponse on success and is checked for
                // ErrorResponse on failure.
                bResultado = objInvoker.GenerarPrefacturaV3(objCFDiRequestV3, strUsuario, strKey, out objPreFactura);
            }
            catch (Exception ex)
            {
                bResultado = false;
                this.strErrorMessage = "La factura '" + strFolioGlobal + "' no pudo ser generada." +
                    "\r\nMensaje: " + ex.Message;
                MessageBox.Show(this.strErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, strErrorMessage);
                return false;
            }

            if (bResultado)
            {
                // Desde esta parte puedo mostrar el xml firmado de la pre-factura.
                CFDiResponse objCFDiResponse = (CFDiResponse)objPreFactura;
                // The display gets the ticket folio, while the QR image below is keyed by the
                // global folio.
                string strFolioPre = objCFDiResponse.FolioPrefactura, strFolioFull = strFolioNV;
                string strRFC = objCFDiRequestV3.Emisor.RFC;

                CFDiBuilderResponse objResultadoBuilder = MostrarPrefactura(objCFDiRequestV3.TipoDeComprobantePS, objCFDiResponse, strFolioPre, strFolioFull, strRFC, true);
                // The overall result is replaced by the display outcome, so a failed display
                // returns false.
                bResultado = objResultadoBuilder.ProcesoExitoso;
                if (objResultadoBuilder.ProcesoExitoso == true)
                {
                    Generar_QRCodeImagen(strFolioGlobal);
                    this.strRespuestaXML = objResultadoBuilder.XmlResponse;
                }
                else
                {
                    this.strRespuestaXML = objResultadoBuilder.XmlResponse;
                    this.strErrorMessage = objResultadoBuilder.ErrorMessage;
                }
            }
            else
            {
                // Only an ErrorResponse is shown, recorded and recorded as pending; any other
                // non-exception failure returns false with no message.
                if (objPreFactura is ErrorResponse)
                {
                    ErrorResponse objErrorResponse = objPreFactura as ErrorResponse;
                    MessageBox.Show("La factura '" + strFolioGlobal + "' no pudo ser generada." +
                        "\r\nErrorID: " + objErrorResponse.ErrorID + "\r\nMensaje: " + objErrorResponse.Mensaje,
                        "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // The fixed failure record uses status -1 and writes the type without the "0"
                    // prefix, so 3 stays "3".
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFolioGlobal +
                        "\" TipoDeComprobante=\"" + bTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" " +
                        "error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" " +
                        "noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    this.strErrorMessage = "La factura '" + strFolioGlobal + "' no pudo ser generada." +
                        "\r\nErrorID: " + objErrorResponse.ErrorID + "\r\nMensaje: " + objErrorResponse.Mensaje;

                    Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }
            return bResultado;
        }

        /// <summary>
        /// Returns true only when the customer RFC, with spaces, hyphens and underscores removed,
        /// equals XAXX010101000 and every line of the invoice is the PS_CFDI33_GLOBAL_SAT item. For
        /// example, 5 of 5 such lines gives true, and 4 of 5 gives false.
        /// </summary>
        private bool RevisarSiEsFolioGlobal(string strFacturaFolio)
        {
            bool bEsMostrador = false;

            // Null becomes empty, and single quotes are doubled so the folio stays inside the SQL
            // string literal.
            string strFolioSql = (strFacturaFolio ?? string.Empty).Replace("'", "''");

            string strSql = string.Empty;
            strSql = "SELECT tblCatClientes.RFC_CLI FROM tblfacturasEnc INNER JOIN tblCatClientes ";
            strSql += "ON tblfacturasEnc.COD_CLI = tblCatClientes.COD_CLI AND folio_fac = '"
                + strFolioSql + "';";

            DataTable dt = Repository.FillRecordSet(strSql);

            // Only the first joined row is read.
            string strRFC = dt.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

            strSql = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE (FOLIO_FAC='"
                + strFolioSql + "') AND (COD1_ART='PS_CFDI33_GLOBAL_SAT')";

            int iValorA = Repository.ExecuteScalar<int>(strSql);

            strSql = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + strFolioSql + "'";

            int iValorB = Repository.ExecuteScalar<int>(strSql);

            // An invoice whose RFC matches and that has zero lines also passes, because the two
            // counts are then 0 and 0.
            if ("XAXX010101000" == strRFC)
                if (iValorA == iValorB)
                    bEsMostrador = true;
             
            return bEsMostrador;
        }
    }
}
