// Stand-in for the stamping provider's remote services, which can't be had here. A console program
// that hosts them on 127.0.0.1 with BasicHttpBinding, at the addresses of its own .config, and
// answers from what it issued while it runs (kept in memory):
// - IServicioElectronicos, every action the engine (001) sends: pre-invoices, stamped CFDIs with
//   their PDF, cancellations, status queries and the receiver's cancellation requests. Licence
//   activation always refuses.
// - IPSServicioCFDi, the web-invoicing service of LorroRo's FacturacionWeb: the tickets each
//   branch uploads, the issuer's data and the invoicing of a ticket on the web portal.
// Run with "facturar user password rfc folio key customerRfc customerName usoCFDI" it is instead
// the web portal's client: it invoices that ticket on the running stand-in and prints the reply.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;

namespace ServiciosElectronicos
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 9 && args[0] == "facturar")
            {
                IFacturacionWeb portal = new ChannelFactory<IFacturacionWeb>(Binding(), Ajuste("FacturacionWeb")).CreateChannel();
                Console.WriteLine(portal.FW_FacturarTicket(args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8]));
                return;
            }
            foreach (ServiceHost host in Abrir())
                foreach (var endpoint in host.Description.Endpoints)
                    Console.WriteLine("Escuchando en " + endpoint.Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the services at the addresses of this program's own .config.
        /// </summary>
        public static List<ServiceHost> Abrir()
        {
            var hosts = new List<ServiceHost>();
            var host = new ServiceHost(typeof(ServicioElectronicos));
            foreach (string direccion in Ajuste("ServiciosElectronicos").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                host.AddServiceEndpoint(typeof(IServicioElectronicos), Binding(), direccion);
            host.Open();
            hosts.Add(host);
            var web = new ServiceHost(typeof(ServicioFacturacionWeb));
            web.AddServiceEndpoint(typeof(IFacturacionWeb), Binding(), Ajuste("FacturacionWeb"));
            web.Open();
            hosts.Add(web);
            return hosts;
        }

        internal static BasicHttpBinding Binding()
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 16 * 1024 * 1024 };
            binding.ReaderQuotas.MaxStringContentLength = binding.ReaderQuotas.MaxArrayLength = 16 * 1024 * 1024;
            return binding;
        }

        /// <summary>
        /// A setting of this program's own .config, also when the services run inside another
        /// process.
        /// </summary>
        internal static string Ajuste(string clave)
        {
            var config = ConfigurationManager.OpenExeConfiguration(new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
            var valor = config.AppSettings.Settings[clave];
            return valor == null ? string.Empty : valor.Value;
        }

        /// <summary>
        /// True when the user is listed in the .config with that password.
        /// </summary>
        internal static bool UsuarioValido(string usuario, string password)
        {
            foreach (string par in Ajuste("Usuarios").Split(';'))
                if (par == usuario + ":" + password)
                    return true;
            return false;
        }
    }
}
