/*
 * Exposes license activation and folio lookup to COM clients. Each call builds an OperationRequest
 * whose header names the action, user and Base64 password. It sends the request through
 * InvokeProcess on a newly created ServiciosElectronicClient channel. The reply becomes a boolean
 * plus an out result: an ErrorResponse gives false, an ActivationResponse gives true, and any
 * other or null result throws. The class also implements IObjectSafety so hosts can query and set
 * its safety options.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
using LansaNix.Framework.CFDi.Engine.Client;
using System;
using System.Runtime.InteropServices;
using WcfContrib.Client;

namespace LansaNix.Framework.CFDi.Engine
{
    [Guid("c90dc697-0e29-4865-8876-7957fb69ab10"),
    ProgId("LansaNix.CFdi.Activation"),
    ClassInterface(ClassInterfaceType.AutoDispatch),
    ComDefaultInterface(typeof(IActivationService)),
    ComVisible(true)]
    public sealed class ActivationService : IActivationService, IObjectSafety
    {
        /// <summary>
        /// Bit flags combined with OR in the safety query, so 1 | 2 gives 3.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 2;
        private const int S_OK = 0;

        /// <summary>
        /// Ignores riid and reports the same value, 3, as both supported and enabled for whatever
        /// interface is asked about.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            return S_OK;
        }

        /// <summary>
        /// Accepts any requested options without storing them, so a later GetInterfaceSafetyOptions
        /// call still reports 3.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            return S_OK;
        }

        /// <summary>
        /// Registers a serial by passing the raw serial number through
        /// LicenciaGenerator.GenerarLicencia and sending the output as SerialKey. The password
        /// travels twice: as Base64 text in the header and as decoded bytes in the request body.
        /// </summary>
        [ComVisible(true)]
        public Boolean ActivarLicencia(string serialNumber, string userName, string passwordEncodedInB64, string RFC, string codigoSucursal, string nombreSucursal, string zonaHoraria, out OperationResult resultado)
        {
            ServiciosElectronicClient client = new ServiciosElectronicClient();
            LicenciaGenerator lGenerator = new LicenciaGenerator();
            FenveRex.Crypto.Utils utils = new FenveRex.Crypto.Utils();

            OperationRequest operationRequest = new OperationRequest()
            {
                DataOperation = new OperationHeader()
                {
                    Action = Operacion.RegistrarSerial,
                    DateOperation = DateTime.Now,
                    UserName = userName,
                    Version = 1,
                    PasswordEncoded = passwordEncodedInB64
                }
            };

            operationRequest.RequestData = new ActivationRequest()
            {
                CodigoSucursal = codigoSucursal,
                NombreSucursal = nombreSucursal,
                Password = Convert.FromBase64String(passwordEncodedInB64),
                RFC = RFC,
                SerialKey = lGenerator.GenerarLicencia(serialNumber),
                UserName = userName,
                ZonaHoraria = zonaHoraria
            };

            // InvokeProcess is the only remote call; its Result property alone decides the outcome
            // below.
            OperationResponse operationResponse = client.Channel.InvokeProcess(operationRequest);
            if (operationResponse.Result is ErrorResponse)
            {
                resultado = operationResponse.Result as ErrorResponse;
                return false;
            }
            else if (operationResponse.Result is ActivationResponse)
            {
                resultado = operationResponse.Result as ActivationResponse;
                return true;
            }
            else
                throw new Exception("Error se obtuvo respuesta inesperada:" + (operationResponse.Result != null ? operationResponse.Result.GetType().FullName : "Null Data"));
        }

        /// <summary>
        /// Reuses the ActivationRequest shape but fills only user, password and RFC. Serial and
        /// branch fields are sent as empty strings rather than null.
        /// </summary>
        [ComVisible(true)]
        public Boolean ConsultarFolios(string userName, string passwordEncodedInB64, string RFC, out OperationResult resultado)
        {

            ServiciosElectronicClient client = new ServiciosElectronicClient();
            LicenciaGenerator lGenerator = new LicenciaGenerator();
            FenveRex.Crypto.Utils utils = new FenveRex.Crypto.Utils();

            OperationRequest operationRequest = new OperationRequest()
            {
                DataOperation = new OperationHeader()
                {
                    Action = Operacion.ConsultarFolios,
                    DateOperation = DateTime.Now,
                    UserName = userName,
                    Version = 1,
                    PasswordEncoded = passwordEncodedInB64
                }
            };

            operationRequest.RequestData = new ActivationRequest()
            {
                UserName = userName,
                Password = Convert.FromBase64String(passwordEncodedInB64),
                SerialKey = "",
                RFC = RFC,
                CodigoSucursal = "",
                NombreSucursal = "",
                ZonaHoraria = ""
            };

            // Same mapping as ActivarLicencia: an ErrorResponse gives false, an ActivationResponse
            // gives true, and anything else throws.
            OperationResponse operationResponse = client.Channel.InvokeProcess(operationRequest);
            if (operationResponse.Result is ErrorResponse)
            {
                resultado = operationResponse.Result as ErrorResponse;
                return false;
            }
            else if (operationResponse.Result is ActivationResponse)
            {
                resultado = operationResponse.Result as ActivationResponse;
                return true;
            }
            else
                throw new Exception("Error se obtuvo respuesta inesperada:" + (operationResponse.Result != null ? operationResponse.Result.GetType().FullName : "Null Data"));
        }
    }
}
