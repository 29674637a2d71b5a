using System;
using System.ServiceModel;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
using System.Runtime.InteropServices;
using LansaNix.Framework.CFDi.Engine.Client;
using LansaNix.Framework.CFDi.Engine.Interfaces;
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Engine
{
    /// <summary>
    /// Summary description for CFDi.
    /// </summary>
    [ComVisible(true)]
    [ProgId("LansaNix.CFdi.Generacion")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(ICFDi))]
    [Guid("dad3cbbb-3075-49a0-9bd9-a16e622ce030")]
    public sealed class CFDi : ICFDi
    {
     
        

        /// <summary>
        /// Este metodo permite generar una pre-factura.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="user"></param>
        /// <param name="passwordEncoded"></param>
        /// <param name="resultado"></param>
        /// <returns></returns>
        [System.Obsolete("Usar GenerarPrefacturaV3", true)]
        [ComVisible(true)]
        public bool GenerarPrefactura(CFDiRequest request, string user,string passwordEncoded,out OperationResult resultado)
        {
            // Obsolete with error set to true stops C# code from compiling against this method.
            // The attribute has no effect on COM clients, which can still call it.
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Action names the operation and Version selects the request shape. This form sends
            // Version 1 with a CFDiRequest, and V2, V3 and V4 send 2, 3 and 4 with their matching
            // request types, so the number and the request type must change together.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation = 
                    new OperationHeader()
                        {
                            Action = Operacion.GenerarPrefactura,
                            DateOperation = System.DateTime.Now,
                            PasswordEncoded = passwordEncoded,
                            UserName = user,
                            Version = 1
                        },
                RequestData = request
            };
            
            OperationResponse response;
            try
            {
                // Everything inside the try, including a null response, ends in the catch as
                // ErrorID CFDi-9999 with the exception message. This method returns false in that
                // case and does not throw.
                response =client.Channel.InvokeProcess(operacion);
                // ErrorResponse is checked first. Only a CFDiResponse counts as success.
                if (response.Result is ErrorResponse)
                {
                    resultado = response.Result;
                    return false;
                }
                if (response.Result is CFDiResponse)
                {
                    resultado = response.Result;
                    return true;
                }
                // Any other result type, or a null result, becomes an exception so the catch
                // reports it the same way as a transport failure, e.g. "Error se obtuvo respuesta
                // inesperada:Null Data".
                throw new Exception(string.Format("Error se obtuvo respuesta inesperada:{0}", response.Result != null ? response.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                ErrorResponse error = new ErrorResponse()
                {
                    ErrorID = "CFDi-9999",
                    Mensaje = ex.Message
                };
                resultado = error;
                return false;
            }
        }

        /// <summary>
        /// Este metodo permite generar una pre-factura.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="user"></param>
        /// <param name="passwordEncoded"></param>
        /// <param name="resultado"></param>
        /// <returns></returns>
        [ComVisible(true)]
        [Obsolete("Usar GenerarPrefacturaV3", false)]
        public bool GenerarPrefacturaV2(CFDiRequestV2 request, string user, string passwordEncoded, out OperationResult resultado)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Version 2 must stay paired with CFDiRequestV2.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                        {
                            Action = Operacion.GenerarPrefactura,
                            DateOperation = System.DateTime.Now,
                            PasswordEncoded = passwordEncoded,
                            UserName = user,
                            Version = 2
                        },
                RequestData = request
            };

            OperationResponse response;
            try
            {
                response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    resultado = response.Result;
                    return false;
                }
                if (response.Result is CFDiResponse)
                {
                    resultado = response.Result;
                    return true;
                }
                throw new Exception(string.Format("Error se obtuvo respuesta inesperada:{0}", response.Result != null ? response.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                ErrorResponse error = new ErrorResponse()
                {
                    ErrorID = "CFDi-9999",
                    Mensaje = ex.Message
                };
                resultado = error;
                return false;
            }
        }

        /// <summary>
        /// Este metodo permite generar una pre-factura.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="user"></param>
        /// <param name="passwordEncoded"></param>
        /// <param name="resultado"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public bool GenerarPrefacturaV3(CFDiRequestV3 request, string user, string passwordEncoded, out OperationResult resultado)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Version 3 must stay paired with CFDiRequestV3.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.GenerarPrefactura,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 3
                    },
                RequestData = request
            };

            OperationResponse response;
            try
            {
                response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    resultado = response.Result;
                    return false;
                }
                if (response.Result is CFDiResponse)
                {
                    resultado = response.Result;
                    return true;
                }
                throw new Exception(string.Format("Error se obtuvo respuesta inesperada:{0}", response.Result != null ? response.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                ErrorResponse error = new ErrorResponse()
                {
                    ErrorID = "CFDi-9999",
                    Mensaje = ex.Message
                };
                resultado = error;
                return false;
            }
        }


        [ComVisible(true)]
        public bool GenerarPrefacturaV4(CFDiRequestV4 request, string user, string passwordEncoded, out OperationResult resultado)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Version 4 must stay paired with CFDiRequestV4.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.GenerarPrefactura,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 4
                    },
                RequestData = request
            };

            OperationResponse response;
            try
            {
                response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    resultado = response.Result;
                    return false;
                }
                if (response.Result is CFDiResponse)
                {
                    resultado = response.Result;
                    return true;
                }
                throw new Exception(string.Format("Error se obtuvo respuesta inesperada:{0}", response.Result != null ? response.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                ErrorResponse error = new ErrorResponse()
                {
                    ErrorID = "CFDi-9999",
                    Mensaje = ex.Message
                };
                resultado = error;
                return false;
            }
        }
        /// <summary>
        /// Genera el sello digital de la cadena original con el certificado y la llave privada indicados.
        /// </summary>
        /// <returns>Regresa el sello generado.</returns>
        [ComVisible(true)]
        public string GenerarSello(string cadenaOriginal, string certificateB64, string privateKeyB64, string passwordPrivateKeyB64)
        {
	        string sealStr = string.Empty;            

            try
            {
                //Create the single instance if it does not exist, or again for another certificate or key
                if (FenveRex.Crypto.PKISigner.InstanceSigner == null || FenveRex.Crypto.PKISigner.InstanceSigner.CertificatePath != certificateB64
                    || FenveRex.Crypto.PKISigner.InstanceSigner.PrivateKeyPath != privateKeyB64)
                {
                    FenveRex.Crypto.PKISigner.GenerateInstance(certificateB64, privateKeyB64, passwordPrivateKeyB64, true);
                }
                //Use the current instance
                sealStr = FenveRex.Crypto.PKISigner.InstanceSigner.GenerateSeal(cadenaOriginal);
            }
            catch
            {
                //On failure, use a new instance
                FenveRex.Crypto.PKISigner pki = new FenveRex.Crypto.PKISigner(certificateB64, privateKeyB64, passwordPrivateKeyB64, true);
                // Any exception from creating or using the shared signer lands here, and a one-off
                // signer is built from this call's own arguments. If that also fails, the
                // exception goes to the caller, so this method can throw, unlike the service
                // methods that return error objects.
                sealStr = pki.GenerateSeal(cadenaOriginal);
            }
	        
	        return sealStr;
        }

        /// <summary>
        /// Este metodo permite generar una factura.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="user"></param>
        /// <param name="passwordEncoded"></param>
        /// <param name="resultado"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public bool GenerarFactura(CFDiTimbradoRequest request, string user,string passwordEncoded,out OperationResult resultado)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Stamping uses the GetFactura action, and success below requires a
            // CFDiTimbradoResponse rather than the CFDiResponse the pre-invoice methods expect.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation = 
                    new OperationHeader()
                        {
                            Action = Operacion.GetFactura,
                            DateOperation = System.DateTime.Now,
                            PasswordEncoded = passwordEncoded,
                            UserName = user,
                            Version = 1
                        },
                RequestData = request    
            };
            
            OperationResponse response;
            try
            {
                response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    resultado = response.Result;
                    return false;
                }
                // Only a CFDiTimbradoResponse counts as success. Anything else, including null,
                // becomes a CFDi-9999 error below.
                if (response.Result is CFDiTimbradoResponse)
                {
                    resultado = response.Result;
                    return true;
                }
                throw new Exception(string.Format("Error se obtuvo respuesta inesperada:{0}", response.Result != null ? response.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                ErrorResponse error = new ErrorResponse()
                {
                    ErrorID = "CFDi-9999",
                    Mensaje = ex.Message
                };
                resultado = error;
                return false;
            }
        }

        /// <summary>
        /// Este metodo permite cancelar una factura previamente generada.
        /// </summary>
        /// <param name="user">Nombre de usuario</param>
        /// <param name="passwordEncoded">Password del usuario</param>
        /// <param name="rfcemisor">RFC del emisor</param>
        /// <param name="comprobanteId">Id del comprobante</param>
        /// <param name="folioFactura">Folio de la factura</param>
        /// <param name="error">Error ocurrido en caso de que suceda</param>
        /// <returns>Booleano que indica si la operación fue satisfactoria o no.</returns>
        [ComVisible(true)]
        public bool CancelarFactura(string user, string passwordEncoded, string rfcemisor,string comprobanteId,string folioFactura, out string error)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // new Guid(comprobanteId) runs here, before the try. A null id throws
            // ArgumentNullException and a malformed one throws FormatException straight to the
            // caller, and error is not filled in.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation = 
                    new OperationHeader()
                        {
                            Action = Operacion.CancelarFactura,
                            DateOperation = System.DateTime.Now,
                            PasswordEncoded = passwordEncoded,
                            UserName = user,
                            Version = 1
                        },
                RequestData = new CFDiExtraRequest() 
                {
                    ComprobanteID = new Guid(comprobanteId),
                    FolioComprobante = folioFactura,
                    RFCEmisor = rfcemisor,
                    Data = string.Empty
                }
            };
            error = "Error inesperado";
            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    ErrorResponse valor = (ErrorResponse)response.Result;
                    // Code and message are joined with one space, e.g. ErrorID "E1" with Mensaje
                    // "Sin saldo" gives "E1 Sin saldo".
                    error = valor.ErrorID + " " + valor.Mensaje;
                    return false;
                }

                // Success is what the service reports in EstatusOperacion. Data carries the
                // service text in both cases, so error can hold a message even when true is
                // returned.
                if (response.Result is CFDiExtraResponse)
                {
                    CFDiExtraResponse valor = (CFDiExtraResponse)response.Result;
                    error = valor.Data;
                    return valor.EstatusOperacion;
                }

                // A null Result throws on GetType here, and the catch turns that into error
                // holding the exception message.
                error = "Se recibio una respuesta inesperada: " + response.Result.GetType().FullName;
                return false;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Este método permite generar la versión en PDF de un CFDi (Factura, Nota de Crédito o Carta de Porte).
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcemisor">Caracter con el RFC del Emisor del CFDi a imprimir.</param>
        /// <param name="comprobanteId">Caracter con el Folio Fiscal UUID del CFDi correspondiente a la representación impresa.</param>
        /// <param name="folioFactura">Caracter con la serie y folio del CFDi con el formato (NO USADO).</param>
        /// <returns>Regresa un arreglo de bytes con el PDF de la representación impresa del CFDi.</returns>
        /// <example>Llamada COM: byte[] pdfData = iCFDi.GenerarVersionImpresa(api.login, api.password, rfcEmisor, comprobanteUUID, serieFolioCFDi);</example>
        [ComVisible(true)]
        public byte[] GenerarVersionImpresa(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, out string errorReturn)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            #region OperationRequest
            // TipoDeDocumentos.PDF.ToString() sends the enum member name as text in Data. The Guid
            // is parsed before the try, so a null or malformed comprobanteId throws to the caller
            // instead of setting errorReturn.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.ObtenerImpresion,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 1
                    },
                RequestData = new CFDiExtraRequest()
                {
                    ComprobanteID = new Guid(comprobanteId),
                    Data = TipoDeDocumentos.PDF.ToString(),
                    RFCEmisor = rfcemisor,
                    FolioComprobante = folioFactura
                }
            };
            #endregion

            // A null return always means failure, and errorReturn then holds the reason.
            try
            {
                //Generate Service Call
                OperationResponse response = client.Channel.InvokeProcess(operacion);

                // If error response, exit function
                if (response.Result is ErrorResponse)
                {
                    ErrorResponse valor = (ErrorResponse)response.Result;
                    // Thrown only to reach the catch below, which puts "ErrorID Mensaje" into
                    // errorReturn and returns null. A service error never escapes this method as
                    // an exception.
                    throw new ApplicationException(valor.ErrorID + " " + valor.Mensaje);
                }

                //Work with the response result
                if (response.Result is CFDiExtraResponse)
                {
                    CFDiExtraResponse valor = (CFDiExtraResponse)response.Result;
                    // Success is the service's own flag, not just the response type. When true,
                    // Data is the PDF as Base64 and errorReturn becomes empty. When false, Data is
                    // the error text.
                    if (valor.EstatusOperacion)
                    {
                        errorReturn = string.Empty;                       
                        // Data that is not valid Base64 raises FormatException. The catch reports
                        // it as a null result with the exception message.
                        return Convert.FromBase64String(valor.Data);
                    }
                    else
                    {
                        errorReturn = valor.Data;
                        return null;
                    }
                }

                //If result not error and not extraResponse, return error in Result
                errorReturn = "Se recibio una respuesta inesperada: " + response.Result.GetType().FullName;
                return null;
            }
            catch (Exception ex)
            {
                errorReturn = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Este método permite generar la versión en PDF de la Carta de Aceptación de Cancelación de un CFDi previamente Cancelado.
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcemisor">Caracter con el RFC del Emisor del CFDi a imprimir.</param>
        /// <param name="comprobanteId">Caracter con el Folio Fiscal UUID del CFDi correspondiente a la representación impresa.</param>
        /// <param name="folioFactura">Caracter con la serie y folio del CFDi con el formato (NO USADO).</param>
        /// <returns>Regresa un arreglo de bytes con el PDF de la representación impresa de la Carta de Aceptación de Cancelación de Factura.</returns>
        /// <example>Llamada COM: byte[] pdfData = iCFDi.GenerarVersionImpresaAcuse(api.login, api.password, rfcEmisor, comprobanteUUID, serieFolioCFDi);</example>
        [ComVisible(true)]
        public byte[] GenerarVersionImpresaAcuse(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, out string errorReturn)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            #region OperationRequest
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.ObtenerImpresionAcuse,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 1
                    },
                RequestData = new CFDiExtraRequest()
                {
                    ComprobanteID = new Guid(comprobanteId),
                    Data = TipoDeDocumentos.PDF.ToString(),
                    RFCEmisor = rfcemisor,
                    FolioComprobante = folioFactura
                }
            };
            #endregion

            // Same contract as GenerarVersionImpresa: a null return means failure and errorReturn
            // says why. On success errorReturn is empty.
            try
            {
                //Generate Service Call
                OperationResponse response = client.Channel.InvokeProcess(operacion);

                // If error response, exit function
                if (response.Result is ErrorResponse)
                {
                    ErrorResponse valor = (ErrorResponse)response.Result;
                    throw new ApplicationException(valor.ErrorID + " " + valor.Mensaje);
                }

                //Work with the response result
                if (response.Result is CFDiExtraResponse)
                {
                    CFDiExtraResponse valor = (CFDiExtraResponse)response.Result;
                    if (valor.EstatusOperacion)
                    {
                        errorReturn = string.Empty;
                        return Convert.FromBase64String(valor.Data);
                    }
                    else
                    {
                        errorReturn = valor.Data;
                        return null;
                    }
                }

                //If result not error and not extraResponse, return error in Result
                errorReturn = "Se recibio una respuesta inesperada: " + response.Result.GetType().FullName;
                return null;
            }
            catch (Exception ex)
            {
                errorReturn = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Este metodo permite reenviar la notificación del CFDi.
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcEmisor">Caracter con el RFC del Emisor del CFDi.</param>
        /// <param name="comprobanteId">Caracter con el Folio Fiscal UUID del CFDi.</param>
        /// <param name="folioFactura">Caracter con la serie y folio del CFDi con el formato (NO USADO).</param>
        /// <param name="email">Caracter con el Email del Cliente a donde será enviado el correo con el adjunto en PDF/XML de la notificación</param>
        /// <returns>Regresa un Estatus booleano de la operación.</returns>
        [ComVisible(true)]
        public bool ReenviarFactura(string user, string passwordEncoded, string rfcEmisor, string comprobanteId, string folioFactura, string email)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();
            // Data carries the destination e-mail address here, while the print calls put the
            // document type in Data.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                        new OperationHeader()
                        {
                            Action = Operacion.ReenviarFactura,
                            DateOperation = System.DateTime.Now,
                            PasswordEncoded = passwordEncoded,
                            UserName = user,
                            Version = 1
                        },
                RequestData = new CFDiExtraRequest()
                {
                    ComprobanteID = new Guid(comprobanteId),
                    Data = email,
                    RFCEmisor = rfcEmisor,
                    FolioComprobante = folioFactura
                }
            };
            // Every failure, whether an ErrorResponse, an unexpected result type or an exception,
            // ends as false with no message. Only EstatusOperacion from a CFDiExtraResponse can
            // give true.
            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);

                if (response.Result is ErrorResponse)
                {
                    ErrorResponse valor = (ErrorResponse)response.Result;
                    throw new ApplicationException(valor.ErrorID + " " + valor.Mensaje);
                }

                if (response.Result is CFDiExtraResponse)
                {
                    CFDiExtraResponse valor = (CFDiExtraResponse)response.Result;
                    return valor.EstatusOperacion;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Método para solicitar la peticion de la cancelacion de un CFDi
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcemisor">Caracter con el RFC del Emisor del CFDi a imprimir.</param>
        /// <param name="comprobanteId">Caracter con el Folio Fiscal UUID del CFDi correspondiente a la representación impresa.</param>
        /// <param name="folioFactura">Caracter con la serie y folio del CFDi con el formato (NO USADO).</param>
        /// <param name="passwordPFx">Caracter con la contraseña del PFx del Emisor del CFDi a cancelar</param>
        /// <param name="pfx">Arreglo de bytes con el PFx correspondiente al Emisor del CFDi</param>
        /// <returns>OperationResult con el resultado de la operación.</returns>
        [ComVisible(true)]
        public OperationResult CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, string passwordPFx, byte[] pfx)
        {
                    // This overload shares its name with the bool CancelarFactura and two other
                    // overloads. COM export gives overloads decorated names such as
                    // CancelarFactura_2, so the declaration order of these overloads is part of
                    // what COM callers bind to.
                    ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Version 2 carries only the PFX and its password. The eight-argument overload sends
            // Version 3 and adds CERT. The UUID list always holds exactly the one parsed
            // comprobanteId, and parsing happens before the try, so a bad id throws to the caller.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                        {
                            Action = Operacion.CancelarFactura,
                            DateOperation = System.DateTime.Now,
                            PasswordEncoded = passwordEncoded,
                            UserName = user,
                            Version = 2
                        },
                RequestData = new CFDiCancelacionRequest()
                {
                    PasswordPFX = passwordPFx,
                    PFX = pfx,
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) })
                }
            };
            
            // Service errors come back as the returned ErrorResponse. Exceptions during the call,
            // such as transport failures, are rethrown to the caller instead of being wrapped.
            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    return (ErrorResponse)response.Result;
                }

                if (response.Result is CFDiCancelacionResponse)
                {
                    return (CFDiCancelacionResponse)response.Result;
                }

                // This ErrorID is "9999" without the "CFDi-" prefix that the bool methods use, so
                // callers comparing codes must handle both forms.
                return new ErrorResponse() { ErrorID = "9999", Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte" };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Método para solicitar la peticion de la cancelacion de un CFDi
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcemisor">Caracter con el RFC del Emisor del CFDi a imprimir.</param>
        /// <param name="comprobanteId">Caracter con el Folio Fiscal UUID del CFDi correspondiente a la representación impresa.</param>
        /// <param name="folioFactura">Caracter con la serie y folio del CFDi con el formato (NO USADO).</param>
        /// <param name="passwordPFx">Caracter con la contraseña del PFx del Emisor del CFDi a cancelar</param>
        /// <param name="pfx">Arreglo de bytes con el PFx correspondiente al Emisor del CFDi</param>
        /// <returns>OperationResult con el resultado de la operación.</returns>
        [ComVisible(true)]
        public OperationResult CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, string passwordPFx, byte[] pfx,byte[] cert)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Version 3 with CERT. The overload with cancellation motive fields also sends Version
            // 3 and differs only by the motive fields it fills in.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.CancelarFactura,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 3
                    },
                RequestData = new CFDiCancelacionRequest()
                {
                    PasswordPFX = passwordPFx,
                    PFX = pfx,
                    CERT = cert,
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) })
                }
            };
            
            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    return (ErrorResponse)response.Result;
                }

                if (response.Result is CFDiCancelacionResponse)
                {
                    return (CFDiCancelacionResponse)response.Result;
                }

                return new ErrorResponse() { ErrorID = "9999", Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte" };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método para solicitar la peticion de la cancelacion de un CFDi
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcemisor">Caracter con el RFC del Emisor del CFDi a imprimir.</param>
        /// <param name="comprobanteId">Caracter con el Folio Fiscal UUID del CFDi correspondiente a la representación impresa.</param>
        /// <param name="folioFactura">Caracter con la serie y folio del CFDi con el formato (NO USADO).</param>
        /// <param name="passwordPFx">Caracter con la contraseña del PFx del Emisor del CFDi a cancelar</param>
        /// <param name="pfx">Arreglo de bytes con el PFx correspondiente al Emisor del CFDi</param>
        /// <param name="MotivoCancelCfdi">Caracter con el motivo de cancelación de la factura</param>
        /// <param name="DescripMotivoCanCfd">Caracter con la descripción del motivo de cancelación de la factura si es que usa otros</param>
        /// <param name="UuidMotivCanCfdi">Caracter con el Folio Fiscal del CFDi que se usa de sustitución en caso de que haya realizado una cancelación por motivo 1</param>
        /// <returns>OperationResult con el resultado de la operación.</returns>

        [ComVisible(true)]
        public OperationResult CancelarFactura(string user, string passwordEncoded, string rfcemisor, string comprobanteId, string folioFactura, string passwordPFx, byte[] pfx, byte[] cert, string MotivoCancelCfdi, string DescripMotivoCanCfd, string UuidMotivCanCfdi)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Motive, its description and the substitute UUID are passed through as strings as
            // given. Nothing here checks which of them the chosen motive needs.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.CancelarFactura,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 3
                    },
                RequestData = new CFDiCancelacionRequest()
                {
                    PasswordPFX = passwordPFx,
                    PFX = pfx,
                    CERT = cert,
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) }),
                    MotivoCancelCfdi = MotivoCancelCfdi,
                    DescripMotivoCanCfdi = DescripMotivoCanCfd,
                    UuidMotivCanCfdi = UuidMotivCanCfdi
                    
                }
            };
            
            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    return (ErrorResponse)response.Result;
                }

                if (response.Result is CFDiCancelacionResponse)
                {
                    return (CFDiCancelacionResponse)response.Result;
                }

                return new ErrorResponse() { ErrorID = "9999", Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte" };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [ComVisible(true)]
        public OperationResult ConsultarEstatusComprobante(string user, string passwordEncoded, string rfcemisor, string comprobanteId,  byte[] certificado, byte[] archivoKey, string contrasenya)
        {
            // A fresh client per call. The service methods keep no state on this object, and only
            // GenerarSello uses shared state.
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // The status query travels as a CFDiCancelacionNuevoEsquemaRequest. One empty answer
            // goes with its single UUID, so both lists hold one item.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.ConsultarEstatusComprobante,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 3
                    },
                RequestData = new CFDiCancelacionNuevoEsquemaRequest()
                {
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) }),
                    UUIDRespuestas = new List<string>(new string[]{string.Empty}),
                    CERT = certificado,
                    PFX = archivoKey,
                    PasswordPFX = contrasenya
                }
            };

            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    return (ErrorResponse)response.Result;
                }

                if (response.Result is CFDiCancelacionResponse)
                {
                    return (CFDiCancelacionResponse)response.Result;
                }

                return new ErrorResponse() { ErrorID = "9999", Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte" };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other query methods, this one builds a ConsultaReactivacionUUIDRequest
        /// holding only the UUID string, with no parsing into a Guid, so a malformed UUID is not
        /// rejected here.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ConsultaReactivacionUUID(string user, string passwordEncoded, string rfcemisor, string UUID, byte[] certificado, byte[] archivoKey, string contrasenya)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.ConsultarReactivarTicket,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 3
                    },
                RequestData = new ConsultaReactivacionUUIDRequest()
                {
                    UUID = UUID
                }
            };

            try
            {
                // The result is returned with no type check, so the caller may receive an
                // ErrorResponse, any other OperationResult, or null.
                OperationResponse response = client.Channel.InvokeProcess(operacion);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Metodo para Consultar las Peticiones de Cancelacion Pendientes
        /// </summary>
        /// <param name="user">Caracter con el nombre de usuario (API) para autenticación en el acceso al servicio CFDi.</param>
        /// <param name="passwordEncoded">Caracter con la contraseña de acceso encriptada.</param>
        /// <param name="rfcemisor">Caracter con el RFC del Emisor.</param>
        /// <returns>OperationResult con el resultado de la operación.</returns>

        [ComVisible(true)]
        public OperationResult ConsultarPeticionesPendientes(string user, string passwordEncoded, string rfcemisor)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // Pending requests are looked up by RFC alone. The UUID list is empty and no key
            // material is sent.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.CancelarFacturaPeticionesPendientes,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 3
                    },
                RequestData = new CFDiCancelacionRequest()
                {
                    PasswordPFX = null,
                    PFX = null,
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>()
                }
            };

            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    return (ErrorResponse)response.Result;
                }

                if (response.Result is CFDiCancelacionResponse)
                {
                    return (CFDiCancelacionResponse)response.Result;
                }

                return new ErrorResponse() { ErrorID = "9999", Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte" };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The request carries the key material as given. Responses follow the same pattern as the
        /// cancellation overloads, with service errors returned and exceptions rethrown.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ResponderSolicitudCancelacion(string user, string passwordEncoded, string rfcEmisor, List<Guid> uuids, List<string> respuestas,  byte[] cer,  byte[] pfx, string passwordPFx)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            // uuids and respuestas go through as given. Nothing here checks that they are non-null
            // or of equal length, so pairing each answer with its UUID is up to the caller.
            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                {
                    Action = Operacion.CancelarFacturaAceptarRechazar,
                    DateOperation = System.DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 3
                },
                RequestData = new CFDiCancelacionNuevoEsquemaRequest()
                {
                    RFC = rfcEmisor,
                    UUIDs = uuids,
                    UUIDRespuestas = respuestas,
                    CERT = cer,
                    PFX = pfx,
                    PasswordPFX = passwordPFx
                }
            };

            try
            {
                OperationResponse response = client.Channel.InvokeProcess(operacion);
                if (response.Result is ErrorResponse)
                {
                    return (ErrorResponse)response.Result;
                }

                if (response.Result is CFDiCancelacionResponse)
                {
                    return (CFDiCancelacionResponse)response.Result;
                }

                return new ErrorResponse() { ErrorID = "9999", Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte" };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        [ComVisible(true)]
        public OperationResult ConsultaRequestUUIDReactivarTicketGlobal(string user, string passwordEncoded, string rfcemisor, string UUID, byte[] certificado, byte[] archivoKey, string contrasenya)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();

            OperationRequest operacion = new OperationRequest()
            {
                DataOperation =
                    new OperationHeader()
                    {
                        Action = Operacion.ConsultaRequestUUIDReactivarTicketGlobal,
                        DateOperation = System.DateTime.Now,
                        PasswordEncoded = passwordEncoded,
                        UserName = user,
                        Version = 4
                    },
                RequestData = new ConsultaReactivacionUUIDRequest()
                {
                    UUID = UUID
                }
            };

            try
            {
                // Same unchecked return as ConsultaReactivacionUUID, but sent with Version 4 and
                // its own action.
                OperationResponse response = client.Channel.InvokeProcess(operacion);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
