using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System;
using System.Runtime.InteropServices;

namespace LansaNix.Framework.CFDi.Engine
{
    /// <summary>
    /// Interfaz COM de ActivationService: activación de la licencia y consulta de folios.
    /// </summary>
    [ComVisible(true)]
    [Guid("5f0e7c1a-3d2b-4f6e-9a41-2c8d7b6e1f30")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IActivationService
    {
        Boolean ActivarLicencia(string serialNumber, string userName, string passwordEncodedInB64, string RFC, string codigoSucursal, string nombreSucursal, string zonaHoraria, out OperationResult resultado);

        Boolean ConsultarFolios(string userName, string passwordEncodedInB64, string RFC, out OperationResult resultado);
    }

    /// <summary>
    /// IObjectSafety de COM: marca el control como seguro para scripts y datos no confiables.
    /// </summary>
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }

    /// <summary>
    /// Convierte el número de serie que captura el usuario en la SerialKey que lleva la petición
    /// de activación. Sólo lo normaliza: el servidor de licencias es quien lo valida.
    /// </summary>
    public class LicenciaGenerator
    {
        public string GenerarLicencia(string serialNumber)
        {
            return (serialNumber ?? string.Empty).Trim().ToUpperInvariant();
        }
    }
}
