/*
 * Cancels electronic invoices (CFDi) through the CFDi engine and undoes the accounting effects of
 * a cancellation. It also lists and answers cancellation requests that are waiting for this
 * company, and turns status-query XML into a numeric "code:message" string. The same setup repeats
 * in most methods: build a Repository from the two connection strings, read the company
 * parameters, take the RFC stored for COD_EMPRESA '1', and decode the base64 key and certificate.
 * Engine replies are either an ErrorResponse or a CFDiCancelacionResponse whose per-result
 * MensajeError texts are collected. Errors either reach the caller through mensaje or are kept in
 * the shared strErrorMessage field. Ticket helpers manage an encrypted web-billing key, list
 * tickets for the current year and total a ticket's returned amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is passed through as null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        // Cancelar Factura
        public int CancelaFacturaConAceptacion(string strFacturaFolio, string strTipoDocto, out string mensaje,
            string MotivoCancelCfdi, string DescripMotivoCanCfdi, string UuidMotivCanCfdi)
        {
            // Stays 0 unless the status query below runs, so an empty UUID or a failed
            // cancellation returns 0 and skips both the status update and the advance reversal at
            // the end.
            int result = 0;
            mensaje = "";

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            bool cancelado = false;
            LorroRo.Models.ParametrosGenerales empresa = repository.GetEmpresaParametrosGenerales();

            string rfcEmpresa = "";
            string usuario = "";
            string password = "";
            string rfc = "";
            string uuid = "";
            string error = "";

            usuario = empresa.FacturaElectronicaUsuario;
            password = empresa.FacturaElectronicaPassword;
            uuid = repository.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);
            rfcEmpresa = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            // Strips spaces, hyphens and underscores from the stored RFC before it goes to the
            // engine, e.g. "ABC-010101 XY1" becomes "ABC010101XY1".
            rfc = rfcEmpresa.Replace(" ", "").Replace("-", "").Replace("_", "");

            // A document with no stored UUID counts as cancelled without calling the engine, but
            // result remains 0.
            if (string.IsNullOrEmpty(uuid))
            {
                cancelado = true;
            }
            else
            {
                LansaNix.Framework.CFDi.Engine.CFDi cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                // The base64 decoding happens outside the try below, so malformed key or
                // certificate text raises FormatException to the caller instead of returning 9999.
                byte[] llave = Convert.FromBase64String(empresa.FacturaElectronicaLlave);
                string llavePassword = empresa.FacturaElectronicaLlavePassword;
                byte[] certificado = Convert.FromBase64String(empresa.FacturaElectronicaCertificado);
                OperationResult response = null;

                try
                {
                    // The folio and the three cancellation-reason arguments go straight through.
                    // Any exception from this call returns 9999 with the connection message in
                    // both mensaje and strErrorMessage, before any database change.
                    response = cfdi.CancelarFactura(usuario, password, rfc, uuid, strFacturaFolio, llavePassword, llave, certificado,
                        MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi);
                }
                catch (Exception)
                {
                    //The underlying connection was closed ó InputStream was truncated
                    error = "9999 No hay conexión a Internet.";
                    strErrorMessage = error;
                    mensaje = error;
                    return 9999;
                }

                string errores = string.Empty;
                // An ErrorResponse carries one message. Otherwise every result's non-empty
                // MensajeError is appended with a newline, so a single failing result is enough to
                // block cancellation.
                if (response is ErrorResponse)
                    errores = ((ErrorResponse)response).Mensaje;
                else
                {
                    foreach (CFDiCanceladoResult resultado in ((CFDiCancelacionResponse)response).Results)
                        if (!string.IsNullOrEmpty(resultado.MensajeError)) errores = errores + resultado.MensajeError + Environment.NewLine;
                }

                if (errores == string.Empty) cancelado = true; else error = errores;

                string fStr = "El documento no pudo ser Cancelado.";
                // Document type "01" gets invoice wording in the error box; every other type gets
                // the generic wording.
                if (strTipoDocto == "01") fStr = "La Factura no pudo ser Cancelada.";

                // On failure the error is shown in a message box and result stays 0. On success
                // the code and mensaje come from ConsultarEstatusComprobante with
                // estatusDeCancelacion false.
                if (!cancelado)
                    MessageBox.Show("Error al Cancelar. " + fStr + "\r\n" + error, "Northwind FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                else
                    result = ConsultarEstatusComprobante(uuid, false, out mensaje);
            }

            // Only status code 3 marks the electronic-invoice row with ESTATUS_FE = 5. This update
            // goes through _databaseHelper rather than the local repository.
            if (result.Equals(3))
            {
                string query = "UPDATE tblFacturaElectronica SET ESTATUS_FE = 5 WHERE FOLIO_INTERNO = '" + EscaparSql(strFacturaFolio) + "'";

                _databaseHelper.ExecuteNonQuery(query,
                    PSDataSources.ConexionGlobal);
            }

            // Codes 2 and 4 on a type "01" document trigger the reversal of advances applied to
            // it.
            if ((result.Equals(2) || result.Equals(4)) && strTipoDocto.Equals("01"))
            {
                // Cancelación Anticipo -
                DesaplicarAnticipo_CFDiRelacionados(strFacturaFolio, strTipoDocto);
            }

            return result;
        }

        // Cancelación CFDi de Egresos Reorganización
        public bool CancelarCFDiEgresoReactivacion(string strUUID, out string mensaje)
        {
            // Same credential setup as CancelaFacturaConAceptacion, but no folio or reason is sent
            // and no status query follows. The RFC lookup also sits inside the try, so its failure
            // returns false with the connection message. strErrorMessage is not touched here.
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            bool result = false;

            LorroRo.Models.ParametrosGenerales empresa = repository.GetEmpresaParametrosGenerales();

            string rfcEmpresa = "";
            string usuario = "";
            string password = "";
            string rfc = "";
            string error = "";
            mensaje = "";

            usuario = empresa.FacturaElectronicaUsuario;
            password = empresa.FacturaElectronicaPassword;

            LansaNix.Framework.CFDi.Engine.CFDi cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
            byte[] llave = Convert.FromBase64String(empresa.FacturaElectronicaLlave);
            string llavePassword = empresa.FacturaElectronicaLlavePassword;
            byte[] certificado = Convert.FromBase64String(empresa.FacturaElectronicaCertificado);
            OperationResult response = null;

            try
            {
                rfcEmpresa = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
                rfc = rfcEmpresa.Replace(" ", "").Replace("-", "").Replace("_", "");

                response = cfdi.CancelarFactura(usuario, password, rfc, strUUID, "", llavePassword, llave, certificado);

                string errores = string.Empty;
                if (response is ErrorResponse)
                    errores = ((ErrorResponse)response).Mensaje;
                else
                {
                    foreach (CFDiCanceladoResult resultado in ((CFDiCancelacionResponse)response).Results)
                        if (!string.IsNullOrEmpty(resultado.MensajeError)) errores = errores + resultado.MensajeError + Environment.NewLine;
                }

                // Success means no error text was gathered. mensaje then ends up empty, otherwise
                // it holds the joined errors.
                if (errores == string.Empty) result = true; else error = errores;
                mensaje = error;
            }
            catch (Exception)
            {
                //The underlying connection was closed ó InputStream was truncated
                error = "9999 No hay conexión a Internet.";
                mensaje = error;
                return false;
            }

            return result;

        }

        /// <summary>
        /// Undoes the advance applications of a cancelled invoice. It returns at once for any type
        /// but "01", even though the caller already checks this.
        /// </summary>
        private void DesaplicarAnticipo_CFDiRelacionados(string strFacturaFolio, string strTipoDocto)
        {
            int numFilas = 0;
            string query = string.Empty;

            if (!strTipoDocto.Equals("01")) return;

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            // Each row is a document related to the invoice; FOLIO_INTERNO and IMP_DOC are read as
            // text.
            DataTable tdRelAnt = ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, false);

            string strFolioAnticipo;
            string strImporteAplicadoAnticipo;

            bool isAnticipo;
            string strNotaDeVentaRelacionada;

            foreach (DataRow drRelAnt in tdRelAnt.Rows)
            {
                strFolioAnticipo = drRelAnt["FOLIO_INTERNO"].ToString();
                strImporteAplicadoAnticipo = drRelAnt["IMP_DOC"].ToString();

                isAnticipo = RevisarSiEsFolioAnticipo(strFolioAnticipo);

                // The note lookup depends only on the invoice folio, so every row sees the same
                // sales note.
                query = "SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT='" + EscaparSql(strFacturaFolio) + "'";

                strNotaDeVentaRelacionada = repository.ExecuteScalar<String>(query);

                // Rows that are not advances, or an invoice with no note (null from the scalar
                // query), change nothing.
                if (isAnticipo && strNotaDeVentaRelacionada != null)
                {
                    // Restar lo aplicado del anticipo
                    query = "UPDATE tblEncCargosAbonos SET COD_STS=3, SAL_DOC=SAL_DOC+" + strImporteAplicadoAnticipo + " WHERE FOL_DOC = '" + EscaparSql(strFolioAnticipo) + "'";

                    // Steps run in this order: restore the advance header balance and status,
                    // delete the advance's applied lines, give the amount back to the note's CCLI
                    // header and line, then reset the ticket totals.
                    numFilas = repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);

                    // Removes every line row of the advance folio, not only the lines tied to this
                    // invoice.
                    query = "DELETE FROM tblRenCargosAbonos WHERE FOL_DOC = '" + EscaparSql(strFolioAnticipo) + "'";

                    numFilas = repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);

                    // This statement uses ? placeholders filled in order: amount, then note folio.
                    // It only touches the note's CCLI header.
                    numFilas = repository.ExecuteNonQery("UPDATE tblEncCargosAbonos SET SAL_DOC=SAL_DOC+? WHERE FOL_DOC=? AND CON_GRL='CCLI'",
                        PSDataSources.ConexionGlobal, strImporteAplicadoAnticipo, strNotaDeVentaRelacionada);
                    query = "UPDATE tblRenCargosAbonos SET SAL_DOC=SAL_DOC+" + strImporteAplicadoAnticipo + " WHERE FOL_DOC='" + EscaparSql(strNotaDeVentaRelacionada) + "' AND CON_GRL='CCLI'";

                    numFilas = repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);

                    // Actualiza pagos y saldo en la tabla del impreso que tiene la factura
                    query = "UPDATE tblGralVentas SET TOT_PAG=0, SAL_DOC=" + strImporteAplicadoAnticipo + ",IMPORTE_CRED=" + strImporteAplicadoAnticipo + " WHERE REF_DOC= '" + EscaparSql(strNotaDeVentaRelacionada) + "'";

                    numFilas = repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);
                }
            }

        }

        // Metodos Peticiones Pendientes
        public string ConsultarPeticionesPendientes()
        {
            // Returns the pending UUIDs as one comma-separated string. Empty means either none
            // pending or an engine error; in the error case the text is kept in strErrorMessage.
            string resultado = string.Empty;

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            LorroRo.Models.ParametrosGenerales empresa = repository.GetEmpresaParametrosGenerales();

            string rfcEmpresa = "";
            string usuario = "";
            string password = "";
            string rfc = "";
            string error = "";

            usuario = empresa.FacturaElectronicaUsuario;
            password = empresa.FacturaElectronicaPassword;
            rfcEmpresa = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            rfc = rfcEmpresa.Replace(" ", "").Replace("-", "").Replace("_", "");

            LansaNix.Framework.CFDi.Engine.CFDi cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
            byte[] llave = Convert.FromBase64String(empresa.FacturaElectronicaLlave);
            string llavePassword = empresa.FacturaElectronicaLlavePassword;

            // Only user, password and RFC are sent for this query.
            OperationResult response = cfdi.ConsultarPeticionesPendientes(usuario, password, rfc);

            string errores = string.Empty;
            if (response is ErrorResponse)
                errores = ((ErrorResponse)response).Mensaje;
            else
            {
                foreach (CFDiCanceladoResult cancelado in ((CFDiCancelacionResponse)response).Results)
                    if (!string.IsNullOrEmpty(cancelado.MensajeError)) errores = errores + cancelado.MensajeError + Environment.NewLine;
            }

            // Only the XML of the first result is read when no errors were reported.
            if (errores == string.Empty) resultado = ((CFDiCancelacionResponse)response).Results[0].XmlRespuesta; else error = errores;
            if (error != string.Empty)
            {
                strErrorMessage = error;
                return string.Empty;
            }

            XmlDocument objXml1 = new XmlDocument();
            objXml1.LoadXml(resultado);

            resultado = string.Empty;
            // The loop runs only when at least one uuid node exists. Otherwise resultado stays
            // empty.
            if (objXml1.SelectSingleNode("//servicioPeticionesPendientes/uuids") != null && objXml1.SelectSingleNode("//servicioPeticionesPendientes/uuids/uuid") != null)
            {
                foreach (XmlNode nodo in objXml1.SelectNodes("//servicioPeticionesPendientes/uuids/uuid"))
                {
                    resultado += nodo.InnerText + ",";
                }
                // Trims the trailing comma, e.g. nodes "a" and "b" build "a,b," and return "a,b".
                if (resultado.EndsWith(",")) resultado = resultado.Substring(0, resultado.Length - 1);
            }
            return resultado;
        }

        /// <summary>
        /// Expects "uuid:answer" pairs separated by commas and returns the reply code, or an empty
        /// string on engine error with the text kept in strErrorMessage.
        /// </summary>
        public string ResponderSolicitudCancelacion(string uuidsConRespuestas)
        {
            string resultado = string.Empty;

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            LorroRo.Models.ParametrosGenerales empresa = repository.GetEmpresaParametrosGenerales();

            string rfcEmpresa = "";
            string usuario = "";
            string password = "";
            string rfc = "";
            string error = "";

            usuario = empresa.FacturaElectronicaUsuario;
            password = empresa.FacturaElectronicaPassword;
            rfcEmpresa = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            rfc = rfcEmpresa.Replace(" ", "").Replace("-", "").Replace("_", "");

            LansaNix.Framework.CFDi.Engine.CFDi cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
            byte[] certificado = Convert.FromBase64String(empresa.FacturaElectronicaCertificado);
            byte[] llave = Convert.FromBase64String(empresa.FacturaElectronicaLlave);
            string llavePassword = empresa.FacturaElectronicaLlavePassword;

            List<Guid> uuids = new List<Guid>();
            List<string> respuestas = new List<string>();

            // An invalid GUID makes new Guid throw FormatException, and a pair without ':' throws
            // IndexOutOfRangeException, before anything is sent.
            String[] cadenas = uuidsConRespuestas.Split(',');
            String[] cadenasConRespuestas;

            foreach (string cadena in cadenas)
            {
                cadenasConRespuestas = cadena.Split(':');
                uuids.Add(new Guid(cadenasConRespuestas[0]));
                // Only an exact "A" means accept; anything else, e.g. "a" or "X", is sent as
                // Rechazado. The two lists stay parallel by index.
                respuestas.Add(cadenasConRespuestas[1].Equals("A") ? "Aceptado" : "Rechazado");
            }

            OperationResult response = cfdi.ResponderSolicitudCancelacion(usuario, password, rfc, uuids, respuestas, certificado, llave, llavePassword);

            string errores = string.Empty;
            if (response is ErrorResponse)
                errores = ((ErrorResponse)response).Mensaje;
            else
            {
                foreach (CFDiCanceladoResult cancelado in ((CFDiCancelacionResponse)response).Results)
                    if (!string.IsNullOrEmpty(cancelado.MensajeError)) errores = errores + cancelado.MensajeError + Environment.NewLine;
            }

            if (errores == string.Empty) resultado = ((CFDiCancelacionResponse)response).Results[0].XmlRespuesta; else error = errores;

            if (error != string.Empty)
            {
                strErrorMessage = error;
                return string.Empty;
            }

            XmlDocument objXml1 = new XmlDocument();
            objXml1.LoadXml(resultado);

            resultado = string.Empty;

            // Returns "" when no codigo node exists and "0" as is. Any other code gets ":" plus
            // codigoEstatus when that node exists, e.g. codigo "5" and codigoEstatus "X" give
            // "5:X".
            if (objXml1.SelectSingleNode("//servicioAceptacionRechazo/codigo") != null)
            {
                resultado = objXml1.SelectSingleNode("//servicioAceptacionRechazo/codigo").InnerText;
                if (!resultado.Equals("0"))
                {
                    if (objXml1.SelectSingleNode("//servicioAceptacionRechazo/codigoEstatus") != null)
                        resultado += ":" + objXml1.SelectSingleNode("//servicioAceptacionRechazo/codigoEstatus").InnerText;
                }
            }

            return resultado;
        }


        /// <summary>
        /// Turns a status-query XML into "code:message". consultaOk, codigo, codigoEstatus and
        /// estado are read without a null check, so a missing node throws. esCancelable and
        /// estatusCancelacion are wrapped so a missing node leaves them empty.
        /// </summary>
        private string procesarRespuestaConsultaEstatusComprobante(string xmlRespuesta, bool estatusDeCancelacion, int escenarioDummy)
        {
            XmlDocument objXml1 = new XmlDocument();
            objXml1.LoadXml(xmlRespuesta);

            string mensaje = string.Empty;
            int codigoEncontrado = 0;

            string consultaOk = xmlRespuesta.Length > 0 ? objXml1.SelectSingleNode("//consultaOk").InnerText : "";
            string codigo = xmlRespuesta.Length > 0 ? objXml1.SelectSingleNode("//codigo").InnerText.ToUpper() : "";
            string codigoEstatus = xmlRespuesta.Length > 0 ? objXml1.SelectSingleNode("//codigoEstatus").InnerText : "";
            string esCancelable = "";

            try
            {
                esCancelable = xmlRespuesta.Length > 0 ? objXml1.SelectSingleNode("//esCancelable").InnerText : "";
            }
            catch (Exception)
            {
            }

            string estado = xmlRespuesta.Length > 0 ? objXml1.SelectSingleNode("//estado").InnerText : "";
            string estatusCancelacion = "";

            try
            {
                estatusCancelacion = xmlRespuesta.Length > 0 ? objXml1.SelectSingleNode("//estatusCancelacion").InnerText : "";
            }
            catch (Exception)
            {
            }

            // Si aplica dummy simular la respuesta de la consulta de estatus del CFDI
            if (consultaOk.Equals("true"))
            {
                // The checks run in order and later matches overwrite earlier ones, e.g.
                // "Cancelable con aceptación" with codigoEstatus "El Receptor rechazó la
                // cancelación de CFDi" ends as 8, not 3.
                if (estado.Equals("Vigente"))
                {
                    if (esCancelable.Equals("Cancelable sin aceptación")) codigoEncontrado = 1;
                    if (esCancelable.Equals("Cancelable con aceptación")) codigoEncontrado = 3;
                    if (esCancelable.Equals("No cancelable")) codigoEncontrado = 7;
                    if (codigoEstatus.Equals("No Cancelable Doctos. Relacionados")) codigoEncontrado = 7;
                    if (codigoEstatus.Equals("El Receptor rechazó la cancelación de CFDi")) codigoEncontrado = 8;
                }

                // Cancelled documents map to 2, 4 or 5 by estatusCancelacion; a value matching
                // none of them stays 0.
                if (estado.Equals("Cancelado"))
                {
                    if (estatusCancelacion.Equals("Cancelado sin aceptación")) codigoEncontrado = 2;
                    if (estatusCancelacion.Equals("Cancelado con aceptación")) codigoEncontrado = 4;
                    if (estatusCancelacion.Equals("Plazo vencido")) codigoEncontrado = 5;
                }

                // Any other estado, or a consultaOk that is not exactly "true", falls outside
                // these mappings; in the latter case escenarioDummy is used as the code unchanged.
                if (estado.Equals("No Encontrado"))
                {
                    codigoEncontrado = 6;
                }
            }
            else codigoEncontrado = escenarioDummy;

            // Definir mensaje a mostrar
            switch (codigoEncontrado)
            {
                // For codes 1 to 5 the message is the cancellation status text when
                // estatusDeCancelacion is true, otherwise the cancellability text. A dummy value
                // outside 0 to 8 leaves the message empty.
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    if (estatusDeCancelacion)
                        mensaje = estatusCancelacion;
                    else
                        mensaje = esCancelable;
                    break;
                case 0:
                    mensaje = "Ocurrió un error al interpretar la respuesta del SAT." + Environment.NewLine + "Inténtelo más tarde.";
                    break;
                case 6:
                    mensaje = estado;
                    break;
                case 7:
                    mensaje = "No Cancelable Doctos. Relacionados";
                    break;
                case 8:
                    mensaje = codigoEstatus;
                    break;
            }

            // Result example: a valid document cancellable with acceptance, queried with
            // estatusDeCancelacion false, gives "3:Cancelable con aceptación".
            return codigoEncontrado.ToString() + ":" + mensaje;

        }

        /// <summary>
        /// Returns the plain web-billing key of a ticket, creating and storing it on first use, so
        /// later calls return the same key.
        /// </summary>
        public string GenerarTicketsClave(string folioTicket)
        {
            FenveRex.Crypto.Utils utils = new FenveRex.Crypto.Utils();

            string query = "SELECT FACTWEB_CVE FROM tblGralVentas WHERE REF_DOC = '" + EscaparSql(folioTicket) + "'";

            string nvClave = this.Repository.ExecuteScalar<string>(query);

            string clave = string.Empty;

            byte[] bclave;

            // Si la clave es nula crear una y crearle un encriptado
            if (string.IsNullOrEmpty(nvClave))
            {
                // 1 - Crear una llave al azar
                clave = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 15);

                // 2 - Cifrarla y convertir
                bclave = utils.Encrypt(clave);
                // Base64 text contains no single quote, so it can go into the quoted UPDATE below
                // as is.
                nvClave = Convert.ToBase64String(bclave, 0, bclave.Length);  // --> colocar cifrado en NV 

                // Asignar a la NV la clave
                query = "UPDATE tblGralVentas SET FACTWEB_CVE = '" + nvClave + "' WHERE REF_DOC = '" + EscaparSql(folioTicket) + "';";

                this.Repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);
            }
            else
            {
                // --> Leer de la clave de la nota de venta
                bclave = Convert.FromBase64String(nvClave);
                // The stored value is decoded from base64, decrypted, and read back as UTF-8 text.
                clave = Encoding.UTF8.GetString(utils.Decrypt(bclave));
            }

            return clave;

        }

        /// <summary>
        /// Lists tickets dated from January 1 of the current year through January 1 of the next,
        /// with the matching web-billing status, STS_DOC = 2 and CREDITO = 0.
        /// </summary>
        public DataTable ObtenerTickets_PACIFIC(string estatus)
        {
            int anyoActual = DateTime.Now.Year;
            int anyoSiguiente = anyoActual + 1;

            // Dates are compared as yyyyMMdd strings, and BETWEEN is inclusive, so a document
            // dated on January 1 of the next year also matches.
            string queryString = "SELECT REF_DOC AS FolioTicket, TOT_DOC AS TotalNV FROM tblGralVentas WHERE " +
                "(FEC_DOC BETWEEN '" + anyoActual.ToString() + "0101' AND '" + anyoSiguiente + "0101') AND FACTWEB_STS = '" + EscaparSql(estatus) +
                "' AND STS_DOC = 2 AND CREDITO = 0 ORDER BY REF_DOC;";

            DataTable td = this.Repository.FillRecordSet(queryString);

            return td;

        }

        /// <summary>
        /// Totals the returned value of a ticket: price times returned quantity, plus each tax
        /// computed per unit.
        /// </summary>
        public decimal ObtenerTickets_DEVOLUCIONES(string folioTicket)
        {
            decimal totalDevoluciones = 0;

            string queryString = "SELECT CAN_ART,CAN_DEV,PCIO_VEN,IMP1_ART,IMP2_ART,IMP1_REG,IMP2_REG FROM tblRenVentas WHERE REF_DOC='" + EscaparSql(folioTicket) + "';";

            DataTable td = this.Repository.FillRecordSet(queryString);

            decimal impuesto1, impuesto2, cantidadDevuelta;

            foreach (DataRow dr in td.Rows)
            {
                impuesto1 = 0;
                impuesto2 = 0;
                cantidadDevuelta = Convert.ToDecimal(dr["CAN_DEV"].ToString());

                // Lines with no returned quantity add nothing.
                if (cantidadDevuelta > 0)
                {
                    totalDevoluciones += cantidadDevuelta * Convert.ToDecimal(dr["PCIO_VEN"].ToString());

                    // With CAN_ART at 0 the line adds only its price part, which avoids dividing
                    // by zero.
                    if (Convert.ToDecimal(dr["CAN_ART"].ToString()) != 0)
                    {
                        if (Convert.ToDecimal(dr["IMP1_ART"].ToString()) > 0)
                            impuesto1 = cantidadDevuelta * Math.Round(Convert.ToDecimal(dr["IMP1_REG"].ToString()) / Convert.ToDecimal(dr["CAN_ART"].ToString()), 4);

                        if (Convert.ToDecimal(dr["IMP2_ART"].ToString()) > 0)
                            impuesto2 = cantidadDevuelta * Math.Round(Convert.ToDecimal(dr["IMP2_REG"].ToString()) / Convert.ToDecimal(dr["CAN_ART"].ToString()), 4);
                    }

                    totalDevoluciones += impuesto1 + impuesto2;
                }
            }

            return totalDevoluciones;
        }
    }

}
