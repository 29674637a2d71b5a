// Example host: does the part of the transfer screens that open FentaNor's ISTMO dialog, and no
// more. It sets clsBaseDatos.cxnBD from its .config, shows FrmISTMO with the xmlITSMO given on its
// command line (or none) and prints xmlITSMO after the dialog closes.
//   mono ISTMOHost.exe '<ISTMO><RegistroISTMO UbicacionPoloOrigen="01" DescUbicacionPoloOrigen="Coatzacoalcos I" UbicacionPoloDestino="05" DescUbicacionPoloDestino="Salina Cruz"/></ISTMO>'
using System;
using System.Configuration;
using FentaNor.clases;
using FentaNor.forms;

namespace ISTMOHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            clsBaseDatos.cxnBD = ConfigurationManager.ConnectionStrings["BaseDatos"].ConnectionString;
            var dialogo = new FrmISTMO();
            dialogo.xmlITSMO = args.Length > 0 ? args[0] : "";
            dialogo.ShowDialog();
            Console.WriteLine(dialogo.xmlITSMO);
        }
    }
}
