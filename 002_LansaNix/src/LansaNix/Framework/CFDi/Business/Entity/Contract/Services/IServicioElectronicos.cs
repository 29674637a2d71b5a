/*
 * Declares a WCF contract with a single generic operation from OperationRequest to
 * OperationResponse.
 */
using System;
using System.ServiceModel;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract.Services
{
    [ServiceContract(Namespace = "http://services.lansanix.com.mx/cfdi/v1/", Name = "ServiciosElectronicos")]
    [DataContractFormat(Style=OperationFormatStyle.Document)]
    public interface IServicioElectronicos
    {
        /// <summary>
        /// Name, Action and ReplyAction fix the SOAP names on the wire, so renaming the method
        /// leaves them unchanged.
        /// </summary>
        [OperationContract(Name = "InvokeProcess", Action = "InvokeProcessRequest", ReplyAction = "InvokeProcessResponse")]
        OperationResponse InvokeProcess(OperationRequest request);
    }
}
