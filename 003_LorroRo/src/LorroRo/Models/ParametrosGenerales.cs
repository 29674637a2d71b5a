/*
 * Plain property holder for general parameters: branch code, invoice and current versions,
 * certificate expiry, folio and unit options, XML path, electronic billing user and password,
 * cancellation option, certificate, key and key password, and time zone; these models carry values
 * and run no logic.
 */
using System;

namespace LorroRo.Models
{
    public class ParametrosGenerales
    {
        public string CodigoSucursal { get; set; }
        public Int16 FacturaVersion { get; set; }
        public Int16 FacturaVersionActual { get; set; }
        public DateTime CertificadoFechaVencimiento { get; set; }
        public Int16 FacturaElectronicaFolioNumero { get; set; }
        public Int16 FacturaDescripcionUnidad { get; set; }
        public string RutaXmlFactura { get; set; }
        public string FacturaElectronicaUsuario { get; set; }
        public string FacturaElectronicaPassword { get; set; }
        public Int16 FacturaElectronicaCancelaSAT { get; set; }
        public string FacturaElectronicaCertificado { get; set; }
        public string FacturaElectronicaLlave { get; set; }
        public string FacturaElectronicaLlavePassword { get; set; }
        public String ZonaHoraria { get; set; }
    }
}
