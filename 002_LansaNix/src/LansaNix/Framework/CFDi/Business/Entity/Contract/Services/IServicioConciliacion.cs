/*
 * Declares a WCF reconciliation service contract that uses document-style data-contract messages.
 * Each of its three operations takes the same five leading arguments: RFC, user, encoded password,
 * branch key and branch name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract.Services
{
    [ServiceContract(Namespace = "http://services.lansanix.com.mx/cfdi/v1/", Name = "ServiciosConciliacion")]
    [DataContractFormat(Style=OperationFormatStyle.Document)]
    public interface IServicioConciliacion
    {
        [OperationContract]
        int ObtenerNumeroFacturasEmisor(string rfc, string user, string passwordEncode, string claveSucursal, string nombreSucursal);
        /// <summary>
        /// Takes month and year on top of the five shared arguments and returns a sequence of
        /// CFDiConciliacionItem values.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IEnumerable<CFDiConciliacionItem> ObtenerInfoConciliacion(string rfc, string user, string passwordEncode, string claveSucursal, string nombreSucursal, int mes, int anio); 
        [OperationContract]
        DateTime ObtenerFechaInicioFacturacionBroker(string rfc, string user, string passwordEncode, string claveSucursal, string nombreSucursal);
    }
}
