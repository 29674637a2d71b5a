using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Globalization;

using System.Text;

using System.Windows.Forms;



using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.ServiceModel;




using FenveRex;
using STC = System.Text.Encoding;

namespace LorroRo {
    public partial class CFDiBuilderV3 : CFDiBuilder, LorroRo.ICFDiBuilderV3
    {
        #region Cancelación (v3.3)
        /// <summary>
        /// Returns the scenario number worked out from a status response and puts its text in
        /// mensaje. A UUID prefixed with a number and a colon, such as "2:&lt;uuid&gt;", skips the
        /// service and loads the canned response for that scenario. Without a colon, or with a
        /// non-numeric prefix, the service is queried for the UUID part. When estatusDeCancelacion
        /// is true the message is the cancellation status; otherwise it is the cancelability text.
        /// </summary>
        public int ConsultarEstatusComprobante(string strTimbreUUID, bool estatusDeCancelacion, out string mensaje)
        {
            XmlDocument xmlRespuesta = new XmlDocument();
            LorroRo.Models.CFDiBuilderResponse response = new Models.CFDiBuilderResponse();
            //Cancelacion egreso
            int error = 0;
            mensaje = "";
            int escenarioDummy = 0;
            // "*" makes TryParse fail when the UUID carries no prefix, and that failure selects
            // the real service call below.
            string dummyCancelacionEgreso = "*";


            // Only the first two colon-separated parts are used: for "3:abc" the prefix is "3" and
            // the UUID is "abc", and any further parts are dropped.
            if (strTimbreUUID.Contains(":"))
            {
                dummyCancelacionEgreso = strTimbreUUID.Split(':')[0];
                strTimbreUUID = strTimbreUUID.Split(':')[1];
            }
            // On failure TryParse leaves escenarioDummy at 0.
            // procesarRespuestaConsultaEstatusComprobante later uses that value as the fallback
            // scenario when the response is empty or not OK.
            bool resultado = int.TryParse(dummyCancelacionEgreso, out escenarioDummy);

            // strErrorMessage is shared state that callers read after the call; it is cleared here
            // so a message from an earlier call does not survive a successful query.
            strErrorMessage = "";

            if(!resultado)
            {
                Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();

                string strUserName = parametrosGen.FacturaElectronicaUsuario;
                string strPassword = parametrosGen.FacturaElectronicaPassword;

                // The RFC is read for company 1 and stripped of spaces, hyphens and underscores,
                // so "AB C-1_2" becomes "ABC12". Every method here that calls the service repeats
                // this lookup and clean-up.
                string strRfc = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'").Replace(" ", "").Replace("-", "").Replace("_", "");

                //Solo Certificado
                string certificateFile = parametrosGen.FacturaElectronicaCertificado;                
                // The certificate and key are stored as Base64 text. FromBase64String throws
                // FormatException on invalid text and ArgumentNullException on null, before any
                // service call is made.
                byte[] CER = Convert.FromBase64String(certificateFile);

                //Solo llave privada
                string keyFileFile = parametrosGen.FacturaElectronicaLlave;
                byte[] PFX = Convert.FromBase64String(keyFileFile);

                string strPasswordLlavePrivada = parametrosGen.FacturaElectronicaLlavePassword;

                LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

                LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultadoConsulta = lansaNixCfdi.ConsultarEstatusComprobante(
                    strUserName,
                    strPassword,
                    strRfc,
                    strTimbreUUID,
                    CER,
                    PFX,
                    strPasswordLlavePrivada);

                string resultado2 = "";

                // Reading the result assumes it is either an ErrorResponse or a
                // CFDiCancelacionResponse; any other type fails the cast. Each result without an
                // error loads its XML into the same document, so the last one wins, and each error
                // message is appended on its own line.
                if (resultadoConsulta is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                    strErrorMessage = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)resultadoConsulta).Mensaje;
                else
                    foreach (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCanceladoResult cfdiCancelado
                        in ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultadoConsulta).Results)
                        if (!string.IsNullOrEmpty(cfdiCancelado.MensajeError))
                            resultado2 += cfdiCancelado.MensajeError + Environment.NewLine;
                        else
                            xmlRespuesta.LoadXml(cfdiCancelado.XmlRespuesta);

                // If the service gave only errors, xmlRespuesta stays empty and the processing
                // below yields scenario 0 with its generic message, because escenarioDummy is 0 on
                // this path.
                if (resultado2 != string.Empty)
                    strErrorMessage = resultado2;

            }else
            {
                // Each canned response has the shape of a service response, with MODO_PRUEBA in
                // codigoEstatus, so it goes through the same processing as a real answer. A number
                // with no case here leaves the document empty; processing then falls back to that
                // same number, and with no message, e.g. prefix "9" returns 9 and an empty
                // mensaje.
                switch(escenarioDummy)
                {
                    // This XML has consultaOk true but an estado that matches none of the later
                    // checks, so processing keeps scenario 0 and returns the generic error
                    // message.
                    case 0:  //NO SE CONSIDERA EN ESTA VERSION, EXPLICAR EN LA AYUDA EN LINEA
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo></codigo>" +
                            "<codigoEstatus></codigoEstatus>" +
                            "<estado>Escenario No Considerado</estado>" +
                        "</servicioConsultaComprobante>");
                        break;
                    case 1:  //ESCENARIO 1 Response del SAT - Comprobante vigente, Cancelable sin aceptación - Estatus Información inválida     
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo>0</codigo>" +
                            "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus>" +
                            "<esCancelable>Cancelable sin aceptación</esCancelable>" +
                            "<estado>Vigente</estado>" +
                        "</servicioConsultaComprobante>");

                        break;
                    case 2:  //ESCENARIO 2 Response del SAT - Comprobante cancelado, Cancelado sin aceptación - Estatus Cancelado con éxito.     
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo>0</codigo>" +
                            "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus>" +
                            "<esCancelable>Cancelable sin aceptación</esCancelable>" +
                            "<estado>Cancelado</estado>" +
                            "<estatusCancelacion>Cancelado sin aceptación</estatusCancelacion>" +
                        "</servicioConsultaComprobante>");                        
                        break;
                    case 3:  //ESCENARIO 3 Response del SAT - Comprobante vigente, Cancelable con aceptación, Proceso de cancelación de CFDI	            
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo>0</codigo>" +
                            "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus>" +
                            "<esCancelable>Cancelable con aceptación</esCancelable>" +
                            "<estado>Vigente</estado>" +
                            "<estatusCancelacion>En proceso</estatusCancelacion>" +
                        "</servicioConsultaComprobante>");
                        break;
                    case 4:  //ESCENARIO 4 Response del SAT - Comprobante cancelado, Cancelado con aceptación, En proceso de cancelación de CFDI
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo>0</codigo>" +
                            "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus>" +
                            "<esCancelable>Cancelable con aceptación</esCancelable>" +
                            "<estado>Cancelado</estado>" +
                            "<estatusCancelacion>Cancelado con aceptación</estatusCancelacion>" +
                        "</servicioConsultaComprobante>");
                        break;
                    case 5:  //ESCENARIO 5 Response del SAT - Comprobante cancelado, Cancelado con aceptación, Solicitud rechazada por el receptor	            
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo>0</codigo>" +
                            "<codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus>" +
                            "<esCancelable>Cancelable con aceptación</esCancelable>" +
                            "<estado>Cancelado</estado>" +
                            "<estatusCancelacion>Plazo vencido</estatusCancelacion>" +
                        "</servicioConsultaComprobante>");
                        break;
                    case 6:  //ESCENARIO 6 Response del SAT - Comprobante no encontrado
                        // With estado "No Encontrado", processing picks scenario 6 from estado
                        // alone and returns estado itself as the message.
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo>1</codigo>" +
                            "<codigoEstatus>N - 602: Comprobante no encontrado. | MODO_PRUEBA</codigoEstatus>" +
                            "<estado>No Encontrado</estado>" +
                        "</servicioConsultaComprobante>");
                        break;
                    case 7: //ESCENARIO 7 Comprobante vigente No Cancelable
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo></codigo>" +
                            "<codigoEstatus></codigoEstatus>" +
                            "<estado>No Cancelable Doctos. Relacionados</estado>" +
                        "</servicioConsultaComprobante>");
                        break;
                    case 8: //ESCENARIO 8 El Receptor rechazó
                        // This response has no esCancelable or estatusCancelacion node. Processing
                        // tolerates their absence and picks scenario 8 from the codigoEstatus text
                        // under estado Vigente.
                        xmlRespuesta.LoadXml("<?xml version='1.0' encoding='UTF-8'?>" +
                        "<servicioConsultaComprobante>" +
                            "<consultaOk>true</consultaOk>" +
                            "<codigo></codigo>" +
                            "<codigoEstatus>El Receptor rechazó la cancelación de CFDi</codigoEstatus>" +
                            "<estado>Vigente</estado>" +
                        "</servicioConsultaComprobante>");
                        break;

                }
            }


            // strRespuestaXML is a shared field. It first holds the raw XML and is then
            // overwritten with the "escenario:mensaje" string, which is the value it keeps after
            // the call.
            strRespuestaXML = xmlRespuesta.InnerXml;
            strRespuestaXML = procesarRespuestaConsultaEstatusComprobante(strRespuestaXML, estatusDeCancelacion, escenarioDummy);

            // The part before the first colon is the scenario number written by
            // procesarRespuestaConsultaEstatusComprobante, so the conversion receives numeric
            // text. For "4:Cancelable con aceptación" the return is 4.
            string escenario = strRespuestaXML.Split(':')[0];

            error = Convert.ToInt32(escenario);

            // Only the text between the first and second colon becomes mensaje. For "8:El Receptor
            // rechazó la cancelación de CFDi" that is the whole status text.
            mensaje = strRespuestaXML.Split(':')[1];

            return error;
        }

        /// <summary>
        /// Asks the service about reactivation of a UUID and returns the engine's result unchanged.
        /// Checking for ErrorResponse and reading the results are left to the caller. Credentials,
        /// RFC, certificate and key are loaded the same way as in the status query.
        /// </summary>
        public LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult ConsultaReactivacionUUID(string timbreUUID)
        {
            XmlDocument xmlRespuesta = new XmlDocument();         
            LorroRo.Models.CFDiBuilderResponse response = new Models.CFDiBuilderResponse();

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();
            string strUserName = parametrosGen.FacturaElectronicaUsuario;
            string strPassword = parametrosGen.FacturaElectronicaPassword;
            string strRfc = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'").Replace(" ", "").Replace("-", "").Replace("_", "");

            //Solo Certificado
            string certificateFile = parametrosGen.FacturaElectronicaCertificado;
            byte[] CER = Convert.FromBase64String(certificateFile);

            //Solo llave privada
            string keyFileFile = parametrosGen.FacturaElectronicaLlave;
            byte[] PFX = Convert.FromBase64String(keyFileFile);

            string strPasswordLlavePrivada = parametrosGen.FacturaElectronicaLlavePassword;

            LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultado = lansaNixCfdi.ConsultaReactivacionUUID(
                strUserName,
                strPassword,
                strRfc,
                timbreUUID,
                CER,
                PFX,
                strPasswordLlavePrivada);

            return resultado;
        }

        /// <summary>
        /// Cancela una factura que ya se encuentra timbrada con anterioridad, esta debe de haber sido generada por este mismo sistema.
        /// </summary>
        /// <param name="strFacturaFolio">Folio FACTW de la factura a cancelar</param>
        /// <returns></returns>
        public int CancelaFacturaConAceptacion(string strFacturaFolio, string strTipoDocto, out string mensaje)
        {
            // Cancels the stamped document found for the folio and type, then confirms the outcome
            // with a status query. Returns 0 when no UUID is stored or the service reports errors,
            // and 9999 when the service call throws. Otherwise returns the scenario number from
            // ConsultarEstatusComprobante, with its text in mensaje.
            int resultCancelacion = 0;
            mensaje = "";
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            bool Exito = false;
            Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();
            string strUserName = "";
            string strPassword = "";
            string strUUID = "";
            string strRFC = "";
            string strRfcEmp = "";
            string strError = "";


            strUserName = parametrosGen.FacturaElectronicaUsuario;
            strPassword = parametrosGen.FacturaElectronicaPassword;


            strUUID = repository.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);


            //OBTENGO EL RFC DEL EMISOR
            strRfcEmp = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            strRFC = strRfcEmp.Replace(" ", "").Replace("-", "").Replace("_", "");

            // An empty or null UUID means there is nothing to cancel at the service. Exito is set,
            // but resultCancelacion stays 0, so none of the database follow-up below runs.
            if (string.IsNullOrEmpty(strUUID))
            {
                Exito = true;
            }
            else
            {
                LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

                byte[] PFX = Convert.FromBase64String(parametrosGen.FacturaElectronicaLlave);
                string keyPassword = parametrosGen.FacturaElectronicaLlavePassword;
                byte[] CER = Convert.FromBase64String(parametrosGen.FacturaElectronicaCertificado);


                LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultado = null;
                try
                {
                    // Any exception from this call, whatever its cause, is reported as the
                    // no-connection message with code 9999 in both strErrorMessage and mensaje,
                    // and the method returns at once.
                    resultado = lansaNixCfdi.CancelarFactura(
                        strUserName,
                        strPassword,
                        strRFC,
                        strUUID,
                        strFacturaFolio,
                        keyPassword,
                        PFX,
                        CER);
                }
                catch (System.Exception ex)
                {
                    strError = "9999 No hay conexión a Internet.";
                    strErrorMessage = strError;
                    mensaje = strError;
                    return 9999;
                }


                string result = string.Empty;
                // Errors from an ErrorResponse or from individual results are gathered into one
                // text; an empty text counts as success.
                if (resultado is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                    result = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)resultado).Mensaje;
                else
                    foreach (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCanceladoResult cfdiCancelado
                        in ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results)
                        if (!string.IsNullOrEmpty(cfdiCancelado.MensajeError))
                            result += cfdiCancelado.MensajeError + Environment.NewLine;


                if (result == string.Empty)
                    Exito = true;
                else
                    strError = result;

                // A failed cancellation is shown in a modal dialog that waits for the user. The
                // return value stays 0 and mensaje stays empty on this path.
                if (Exito == false)
                {
                    string TextoMensaje = "El documento no pudo ser Cancelado.";

                    // Document type "01" gets the invoice-specific wording; every other type gets
                    // the generic one.
                    if (strTipoDocto == "01")
                        TextoMensaje = "La Factura no pudo ser Cancelada.";


                    MessageBox.Show("Error al Cancelar. " + TextoMensaje + "\r\n" + strError, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                else
                {
                    // The status query passes false, so mensaje receives the cancelability text
                    // rather than the cancellation status. This call also clears strErrorMessage
                    // before querying.
                    resultCancelacion = ConsultarEstatusComprobante(strUUID, false, out mensaje);
                }

                    
            }

            // Scenario 3, a document still valid and cancelable with acceptance, sets the folio's
            // electronic invoice row to status 5. The folio goes through EscaparSql before
            // concatenation.
            if (resultCancelacion.Equals(3))
            {
                string query = "UPDATE tblFacturaElectronica SET ESTATUS_FE = 5 WHERE FOLIO_INTERNO = '" + EscaparSql(strFacturaFolio) + "'";
                _databaseHelper.ExecuteNonQuery(query, PSDataSources.ConexionGlobal);
            }

            // Scenarios 2 and 4 are the cancelled outcomes. Only then, and only for type "01", are
            // related advance payments reversed.
            if ((resultCancelacion.Equals(2) || resultCancelacion.Equals(4)) && strTipoDocto.Equals("01"))
                DesaplicarAnticipo_CFDiRelacionados(strFacturaFolio, strTipoDocto);

            return resultCancelacion;
        }


        // Nuevo metodo para cancelar CFDi version 3.3 con motivo y folio de sustitución
        public int CancelaFacturaConAceptacion(string strFacturaFolio, string strTipoDocto,
                                               out string mensaje, string MotivoCancelCfdi, string DescripMotivoCanCfdi,
                                               string UuidMotivCanCfdi)
        {
            // Same flow, return codes and follow-up work as the overload above. The only
            // difference is that the cancellation reason, its description and the UUID tied to the
            // reason are passed on to the engine.
            int resultCancelacion = 0;
            mensaje = "";
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            bool Exito = false;

            Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();
            string strUserName = "";
            string strPassword = "";
            string strUUID = "";
            string strRFC = "";
            string strRfcEmp = "";
            string strError = "";

            strUserName = parametrosGen.FacturaElectronicaUsuario;
            strPassword = parametrosGen.FacturaElectronicaPassword;

            strUUID = repository.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);

            //OBTENGO EL RFC DEL EMISOR
            strRfcEmp = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            strRFC = strRfcEmp.Replace(" ", "").Replace("-", "").Replace("_", "");

            if (string.IsNullOrEmpty(strUUID))
            {
                Exito = true;
            }
            else
            {
                LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

                byte[] PFX = Convert.FromBase64String(parametrosGen.FacturaElectronicaLlave);
                string keyPassword = parametrosGen.FacturaElectronicaLlavePassword;
                byte[] CER = Convert.FromBase64String(parametrosGen.FacturaElectronicaCertificado);

                LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultado = null;
                try
                {
                    // The three extra arguments reach the engine exactly as received; nothing here
                    // checks or trims them.
                    resultado = lansaNixCfdi.CancelarFactura(
                        strUserName,
                        strPassword,
                        strRFC,
                        strUUID,
                        strFacturaFolio,
                        keyPassword,
                        PFX,
                        CER,
                        MotivoCancelCfdi,
                        DescripMotivoCanCfdi,
                        UuidMotivCanCfdi);
                }
                catch (System.Exception ex)
                {
                    // As in the other overload, any exception returns 9999 with the no-connection
                    // text set in strErrorMessage and mensaje.
                    strError = "9999 No hay conexión a Internet.";
                    strErrorMessage = strError;
                    mensaje = strError;
                    return 9999;
                }


                string result = string.Empty;
                if (resultado is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                    result = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)resultado).Mensaje;
                else
                    foreach (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCanceladoResult cfdiCancelado
                        in ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results)
                        if (!string.IsNullOrEmpty(cfdiCancelado.MensajeError))
                            result += cfdiCancelado.MensajeError + Environment.NewLine;


                if (result == string.Empty)
                    Exito = true;
                else
                    strError = result;

                // On failure the dialog is shown and 0 is returned with an empty mensaje, so no
                // status query or database work follows.
                if (Exito == false)
                {
                    string TextoMensaje = "El documento no pudo ser Cancelado.";

                    if (strTipoDocto == "01")
                        TextoMensaje = "La Factura no pudo ser Cancelada.";

                    MessageBox.Show("Error al Cancelar. " + TextoMensaje + "\r\n" + strError, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                else
                {
                    resultCancelacion = ConsultarEstatusComprobante(strUUID, false, out mensaje);
                }
            }

            if (resultCancelacion.Equals(3))
            {
                string query = "UPDATE tblFacturaElectronica SET ESTATUS_FE = 5 WHERE FOLIO_INTERNO = '" + EscaparSql(strFacturaFolio) + "'";
                _databaseHelper.ExecuteNonQuery(query, PSDataSources.ConexionGlobal);
            }

            if ((resultCancelacion.Equals(2) || resultCancelacion.Equals(4)) && strTipoDocto.Equals("01"))
                DesaplicarAnticipo_CFDiRelacionados(strFacturaFolio, strTipoDocto);

            return resultCancelacion;
        }

        /// <summary>
        /// Cancels a CFDi directly by UUID, with an empty folio, and returns true only when the
        /// service reports no errors. Unlike the folio-based methods, it shows no dialog, runs no
        /// status query and does no database follow-up. Errors come back only through mensaje;
        /// strErrorMessage is not touched here.
        /// </summary>
        public bool CancelarCFDiEgresoReactivacion(string strUUID, out string mensaje)
        {
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            bool Exito = false;

            Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();

            string strUserName = "";
            string strPassword = "";
            string strRFC = "";
            string strRfcEmp = "";
            string strError = "";
            mensaje = "";

            strUserName = parametrosGen.FacturaElectronicaUsuario;
            strPassword = parametrosGen.FacturaElectronicaPassword;


            LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

            byte[] PFX = Convert.FromBase64String(parametrosGen.FacturaElectronicaLlave);
            string keyPassword = parametrosGen.FacturaElectronicaLlavePassword;
            byte[] CER = Convert.FromBase64String(parametrosGen.FacturaElectronicaCertificado);

            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultado = null;

            // The RFC lookup sits inside the try block. A database failure is therefore reported
            // with the same no-connection text as a service failure, and the method returns false.
            try
            {
                strRfcEmp = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
                strRFC = strRfcEmp.Replace(" ", "").Replace("-", "").Replace("_", "");

                // The folio argument is an empty string because this path works from the UUID
                // alone.
                resultado = lansaNixCfdi.CancelarFactura(
                    strUserName,
                    strPassword,
                    strRFC,
                    strUUID,
                    "",
                    keyPassword,
                    PFX,
                    CER);


                string result = string.Empty;
                if (resultado is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                    result = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)resultado).Mensaje;
                else
                    foreach (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCanceladoResult cfdiCancelado
                        in ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results)
                        if (!string.IsNullOrEmpty(cfdiCancelado.MensajeError))
                            result += cfdiCancelado.MensajeError + Environment.NewLine;

                if (result == string.Empty)
                    Exito = true;
                else
                    strError = result;


                // mensaje is empty on success and holds the gathered error lines otherwise.
                mensaje = strError;

            }
            catch (System.Exception ex)
            {
                strError = "9999 No hay conexión a Internet.";
                mensaje = strError;
                return false;
            }

            return Exito;
        }

        /// <summary>
        /// Reverses advance payments applied through CFDi related to a cancelled invoice. The
        /// reversal applies to each related row that RevisarSiEsFolioAnticipo flags as an advance,
        /// and only when the invoice has a sales note in tblNotasPorFactura. For each such row it
        /// restores the advance's balance, deletes its detail rows, adds the amount back to the
        /// sales note's CCLI rows and resets the sale's payment totals.
        /// </summary>
        private void DesaplicarAnticipo_CFDiRelacionados(string strFacturaFolio, string strTipoDocto)
        {
            int regAfectados = 0;
            string QRY = string.Empty;

            // Callers already check for type "01"; this guard keeps the same rule when the method
            // is reached any other way.
            if (!strTipoDocto.Equals("01"))
                return;

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            foreach (DataRow registro in ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, false).Rows)
            {
                string strFOLIO_INTERNO = registro["FOLIO_INTERNO"].ToString();
                // IMP_DOC is written with the invariant culture so the amount enters the SQL with
                // a dot as decimal separator. For example, 1500.25 stays "1500.25" even under a
                // locale that would write "1500,25".
                string strImpDoc = Convert.ToDecimal(registro["IMP_DOC"]).ToString(CultureInfo.InvariantCulture);
                bool blnEsFolioAnticipo = RevisarSiEsFolioAnticipo(strFOLIO_INTERNO);

                // The sales note lookup depends only on the invoice folio, so every row gets the
                // same FOLIO_NV. A null result skips the row in the check below.
                QRY = "SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT='" + EscaparSql(strFacturaFolio) + "'";

                string strFOLIO_NV = repository.ExecuteScalar<string>(QRY);


                // Both conditions are needed: a row that is not an advance, or an invoice without
                // a linked sales note, is left untouched.
                if (blnEsFolioAnticipo && (strFOLIO_NV != null))
                {
                    //DesaplicarAnticipoLen

                    QRY = "UPDATE tblEncCargosAbonos SET COD_STS=3, SAL_DOC=SAL_DOC+" + strImpDoc + " WHERE FOL_DOC = '" + EscaparSql(strFOLIO_INTERNO) + "'";
                    // The advance header gets status 3 and its balance raised by the amount. Its
                    // detail rows are then deleted in the next statement.
                    regAfectados = repository.ExecuteNonQery(QRY, PSDataSources.ConexionGlobal);

                    QRY = "DELETE FROM tblRenCargosAbonos WHERE FOL_DOC = '" + EscaparSql(strFOLIO_INTERNO) + "'";
                    regAfectados = repository.ExecuteNonQery(QRY, PSDataSources.ConexionGlobal);

                    // The same amount is added back to the sales note's header and detail rows,
                    // limited to rows with CON_GRL CCLI.
                    QRY = "UPDATE tblEncCargosAbonos SET SAL_DOC=SAL_DOC+" + strImpDoc + " WHERE FOL_DOC='" + EscaparSql(strFOLIO_NV) + "' AND CON_GRL='CCLI'";
                    regAfectados = repository.ExecuteNonQery(QRY, PSDataSources.ConexionGlobal);
                    QRY = "UPDATE tblRenCargosAbonos SET SAL_DOC=SAL_DOC+" + strImpDoc + " WHERE FOL_DOC='" + EscaparSql(strFOLIO_NV) + "' AND CON_GRL='CCLI'";
                    regAfectados = repository.ExecuteNonQery(QRY, PSDataSources.ConexionGlobal);

                    //Restaurar saldo de la NV original donde se aplicó el anticipo
                    QRY = "UPDATE tblGralVentas SET TOT_PAG=0, SAL_DOC=" + strImpDoc + ",IMPORTE_CRED=" + strImpDoc + " WHERE REF_DOC= '" + EscaparSql(strFOLIO_NV) + "'";
                    // The sale is reset to nothing paid, with both balance and credit amount set
                    // to this row's amount. These are assignments, not additions, so with several
                    // advance rows the last one processed sets the final values.
                    regAfectados = repository.ExecuteNonQery(QRY, PSDataSources.ConexionGlobal);
                }
            }
        }

        /// <summary>
        /// Lists the UUIDs with pending cancellation requests for the issuer RFC as one
        /// comma-separated string. On a service error the errors go to strErrorMessage and the
        /// result is empty. An empty string is also returned when the response has no uuid nodes.
        /// </summary>
        public string ConsultarPeticionesPendientes()
        {
            string result = string.Empty;
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();

            string strUserName = "";
            string strPassword = "";
            string strRFC = "";
            string strRfcEmp = "";
            string strError = "";

            strUserName = parametrosGen.FacturaElectronicaUsuario;
            strPassword = parametrosGen.FacturaElectronicaPassword;
            strRfcEmp = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            strRFC = strRfcEmp.Replace(" ", "").Replace("-", "").Replace("_", "");

            LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

            byte[] PFX = Convert.FromBase64String(parametrosGen.FacturaElectronicaLlave);
            string keyPassword = parametrosGen.FacturaElectronicaLlavePassword;

            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultado = lansaNixCfdi.ConsultarPeticionesPendientes(
                strUserName,
                strPassword,
                strRFC);

            string error = string.Empty;
            if (resultado is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                error = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)resultado).Mensaje;
            else
                foreach (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCanceladoResult cfdiCancelado
                    in ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results)
                    if (!string.IsNullOrEmpty(cfdiCancelado.MensajeError))
                        error += cfdiCancelado.MensajeError + Environment.NewLine;


            // Only the first result's XML is read, even when the response holds several results.
            if (error == string.Empty)
                result = ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results[0].XmlRespuesta;
            else
                strError = error;


            XmlDocument xmlDocument = new XmlDocument();
            // Returning here before LoadXml means the empty result is never parsed as XML.
            if (error != string.Empty)
            {
                strErrorMessage = error;
                return string.Empty;
            }
            xmlDocument.LoadXml(result);
            result = string.Empty;
            // The uuid check guarantees at least one node before joining. With UUIDs A and B, the
            // result grows to "A," and then "A,B,", and the trailing comma is removed to give
            // "A,B".
            if (xmlDocument.SelectSingleNode("//servicioPeticionesPendientes/uuids") != null)
                if (xmlDocument.SelectSingleNode("//servicioPeticionesPendientes/uuids/uuid") != null)
                {
                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes("//servicioPeticionesPendientes/uuids/uuid"))
                    {
                        result += xmlNode.InnerText + ",";
                    }
                    if (result.EndsWith(","))
                        result = result.Substring(0, result.Length - 1);
                }

            return result;
        }
        /// <summary>
        /// Sends acceptances or rejections for pending cancellation requests. The input is a
        /// comma-separated list of uuid:answer pairs, where "A" means accept and any other answer
        /// means reject. Returns the response codigo, with ":" and codigoEstatus appended when
        /// codigo is not "0". Service errors go to strErrorMessage and yield an empty string.
        /// </summary>
        public string ResponderSolicitudCancelacion(string uuidsConRespuestas)
        {
            string result = string.Empty;
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

            Models.ParametrosGenerales parametrosGen = repository.GetEmpresaParametrosGenerales();
            string strUserName = "";
            string strPassword = "";
            string strRFC = "";
            string strRfcEmp = "";
            string strError = "";


            strUserName = parametrosGen.FacturaElectronicaUsuario;
            strPassword = parametrosGen.FacturaElectronicaPassword;
            strRfcEmp = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            strRFC = strRfcEmp.Replace(" ", "").Replace("-", "").Replace("_", "");

            LansaNix.Framework.CFDi.Engine.CFDi lansaNixCfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

            byte[] CER = Convert.FromBase64String(parametrosGen.FacturaElectronicaCertificado);
            byte[] PFX = Convert.FromBase64String(parametrosGen.FacturaElectronicaLlave);
            string keyPassword = parametrosGen.FacturaElectronicaLlavePassword;

            // The two lists are built in step, so entry i of the answers belongs to entry i of the
            // UUIDs.
            List<Guid> uuids = new List<Guid>();
            List<string> aceptacionesRechazos = new List<string>();

            foreach (string uuidConRespuesta in uuidsConRespuestas.Split(','))
            {
                string[] partes = uuidConRespuesta.Split(':');
                // new Guid throws FormatException for text that is not a GUID, and an entry
                // without a colon fails on partes[1]. Malformed input therefore stops before any
                // service call.
                uuids.Add(new Guid(partes[0]));
                // The comparison is exact and case-sensitive: "A" gives Aceptado, while "a", "R"
                // or anything else gives Rechazado.
                aceptacionesRechazos.Add(partes[1].Equals("A") ? "Aceptado" : "Rechazado");
            }

            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult resultado = lansaNixCfdi.ResponderSolicitudCancelacion(
                        strUserName,
                        strPassword,
                        strRFC,
                        uuids,
                        aceptacionesRechazos,
                        CER,
                        PFX,
                        keyPassword);

            string error = string.Empty;
            if (resultado is LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)
                error = ((LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse)resultado).Mensaje;
            else
                foreach (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCanceladoResult cfdiCancelado
                    in ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results)
                    if (!string.IsNullOrEmpty(cfdiCancelado.MensajeError))
                        error += cfdiCancelado.MensajeError + Environment.NewLine;


            // Only the first result's XML is read for the reply code.
            if (error == string.Empty)
                result = ((LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse)resultado).Results[0].XmlRespuesta;
            else
                strError = error;

            if (error != string.Empty)
            {
                strErrorMessage = error;
                return string.Empty;
            }

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(result);


            result = string.Empty;
            // For a response with codigo 0 the result is "0"; for codigo 5 with codigoEstatus "X"
            // it is "5:X". Without a codigo node the result stays empty.
            if (xmlDocument.SelectSingleNode("//servicioAceptacionRechazo/codigo") != null)
            {
                result = xmlDocument.SelectSingleNode("//servicioAceptacionRechazo/codigo").InnerText;
                if (!result.Equals("0"))
                {
                    if (xmlDocument.SelectSingleNode("//servicioAceptacionRechazo/codigoEstatus") != null)
                        result += ":" + xmlDocument.SelectSingleNode("//servicioAceptacionRechazo/codigoEstatus").InnerText;
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a status response XML into "escenario:mensaje". Scenarios 1 to 8 are chosen from
        /// estado together with esCancelable, estatusCancelacion or codigoEstatus. When consultaOk
        /// is not "true", including for an empty response, it falls back to escenarioDummy. The
        /// message depends on the scenario and on estatusDeCancelacion.
        /// </summary>
        private string procesarRespuestaConsultaEstatusComprobante(string xmlRespuesta, bool estatusDeCancelacion, int escenarioDummy)
        {
            XmlDocument xml = new XmlDocument();
            // An empty string is not loaded, and each read below yields "" for it instead of
            // querying the empty document.
            if (xmlRespuesta.Length > 0)
                xml.LoadXml(xmlRespuesta);

            String mensaje = string.Empty;
            int escenario = 0;
            
            
            // consultaOk, codigoEstatus and estado are read without a catch. A response missing
            // one of them makes SelectSingleNode return null, and the InnerText read then throws
            // out of this method.
            string consultaOk = xmlRespuesta.Length > 0 ? xml.SelectSingleNode("//consultaOk").InnerText : "";
            string codigo = xmlRespuesta.Length > 0 ? xml.SelectSingleNode("//codigo").InnerText.ToUpper() : "";
            string codigoEstatus = xmlRespuesta.Length > 0 ? xml.SelectSingleNode("//codigoEstatus").InnerText : "";

            string esCancelable = "";
            // A missing esCancelable node throws on the InnerText read; the exception is
            // swallowed, and the empty value matches none of the cancelable texts below.
            try
            {
                esCancelable = xmlRespuesta.Length > 0 ? xml.SelectSingleNode("//esCancelable").InnerText : "";
            }
            //Si no envian el nodo, no es cancelable
            catch (Exception ex)
            {
            }
            
            string estado = xmlRespuesta.Length > 0 ? xml.SelectSingleNode("//estado").InnerText : "";

            string estatusCancelacion = "";
            // estatusCancelacion is optional in the same way; the canned responses for scenarios
            // 1, 6 and 8 come without it.
            try
            {
                estatusCancelacion = xmlRespuesta.Length > 0 ? xml.SelectSingleNode("//estatusCancelacion").InnerText : "";
            }
            catch (Exception ex)
            {
            }

            // When consultaOk is "true" but nothing matches, the result is 0 rather than the dummy
            // number. Only a response that is not OK uses escenarioDummy.
            if (consultaOk.Equals("true"))
            {
                // Checks run in order and later matches overwrite earlier ones, so the
                // codigoEstatus tests for 7 and 8 win over the esCancelable tests for 1 and 3. A
                // Vigente response matching none of them stays at 0.
                if (estado.Equals("Vigente"))
                {
                    if (esCancelable.Equals("Cancelable sin aceptación"))
                        escenario = 1; //ESCENARIO 1 Response del SAT - Comprobante vigente, Cancelable sin aceptación - Estatus Información inválida

                    if (esCancelable.Equals("Cancelable con aceptación"))
                        escenario = 3; //ESCENARIO 3 Response del SAT - Comprobante vigente, Cancelable con aceptación, Proceso de cancelación de CFDI

                    //ESCENARIO DUMMY 7
                    if (esCancelable.Equals("No cancelable"))
                        escenario = 7;

                    //NO HAY CODIGO PARA SEPARAR ESTO, POR ESO SE DEJA ABAJO
                    if (codigoEstatus.Equals("No Cancelable Doctos. Relacionados"))
                        escenario = 7;

                    //ESCENARIO DUMMY 8
                    if (codigoEstatus.Equals("El Receptor rechazó la cancelación de CFDi"))
                        escenario = 8;

                }

                // A Cancelado response whose estatusCancelacion matches none of the three texts
                // stays at scenario 0.
                if (estado.Equals("Cancelado"))
                {
                    if (estatusCancelacion.Equals("Cancelado sin aceptación"))
                        escenario = 2; //ESCENARIO 2 Response del SAT - Comprobante cancelado, Cancelado sin aceptación - Estatus Cancelado con éxito.

                    if (estatusCancelacion.Equals("Cancelado con aceptación"))
                        escenario = 4; //ESCENARIO 4 Response del SAT - Comprobante cancelado, Cancelado con aceptación, En proceso de cancelación de CFDI

                    if (estatusCancelacion.Equals("Plazo vencido"))
                        escenario = 5; //ESCENARIO 5 Response del SAT - Comprobante cancelado, Cancelado con aceptación, Solicitud rechazada por el receptor	

                }

                if (estado.Equals("No Encontrado"))
                {
                    escenario = 6; //ESCENARIO 6 Response del SAT - Comprobante no encontrado
                }
            }
            else
                escenario = escenarioDummy;

            

            // A scenario with no case below, such as an unmatched dummy number, returns with an
            // empty message.
            switch (escenario)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    // For scenario 2 with estatusDeCancelacion false the message is the
                    // esCancelable text "Cancelable sin aceptación"; with true it is "Cancelado
                    // sin aceptación". For scenario 1 with true the message is empty, since that
                    // response has no estatusCancelacion.
                    if (estatusDeCancelacion)
                        mensaje = estatusCancelacion;
                    else
                        mensaje = esCancelable;
                    break;
                case 0:
                    mensaje = "Ocurrió un error al interpretar la respuesta del SAT." + Environment.NewLine + "Inténtelo más tarde.";
                    break;
                // Scenario 6 returns estado itself, giving "No Encontrado".
                case 6:
                    mensaje = estado;
                    break;
                case 7:
                    //ESCENARIO DUMMY 7
                    mensaje = "No Cancelable Doctos. Relacionados";
                    break;
                case 8:
                    //ESCENARIO DUMMY 8
                    mensaje = codigoEstatus;
                    break;
            }

            // Concatenating with a string turns the char ':' into text, giving results such as
            // "6:No Encontrado".
            return escenario.ToString() + ':' + mensaje;
        }
    #endregion



        /// <summary>
        /// Returns the plain web key for a sales ticket, creating and storing it on first use. The
        /// column holds the key encrypted and Base64-encoded. A stored value is decoded, decrypted
        /// and read as UTF-8 text.
        /// </summary>
        public string GenerarTicketsClave(string folioTicket)
        {
            FenveRex.Crypto.Utils utils = new FenveRex.Crypto.Utils();

            string query = "SELECT FACTWEB_CVE FROM tblGralVentas WHERE REF_DOC = '" + EscaparSql(folioTicket) + "'";
            string Clave = Repository.ExecuteScalar<string>(query);

            string FACTWEB_CVE = string.Empty;

            // An empty or null column means the ticket has no key yet, so a new one is generated
            // and saved.
            if (string.IsNullOrEmpty(Clave))
            {
                // GUID text without hyphens is 32 hex digits, and the first 15 become the key.
                FACTWEB_CVE = System.Guid.NewGuid().ToString().Replace("-", "").Substring(0, 15);

                // Only the encrypted form is stored; the plain key is what both branches return.
                byte[] valores = utils.Encrypt(FACTWEB_CVE);

                Clave = Convert.ToBase64String(valores, 0, valores.Length);

                query = "UPDATE tblGralVentas SET FACTWEB_CVE = '" + Clave + "' WHERE REF_DOC = '" + EscaparSql(folioTicket) + "';";
                Repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);
            }
            else
            {
                // FromBase64String throws FormatException when the stored value is not valid
                // Base64.
                byte[] valores = Convert.FromBase64String(Clave);
                FACTWEB_CVE = STC.UTF8.GetString(utils.Decrypt(valores));
            }

            return FACTWEB_CVE;

        }

    }






}//END OF NAMESPACE
