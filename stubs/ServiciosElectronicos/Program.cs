// Stand-in for the stamping provider's remote service (IServicioElectronicos), which can't be had
// here. A console program that hosts it on 127.0.0.1 with BasicHttpBinding, at the addresses of
// its own .config, and answers every action the engine (001) sends from what it issued while it
// runs (kept in memory): pre-invoices, stamped CFDIs with their PDF, cancellations, status queries
// and the receiver's cancellation requests. Licence activation always refuses.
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
        /// True when the user is listed in the .config with that password (sent in Base64).
        /// </summary>
        internal static bool UsuarioValido(string usuario, string passwordBase64)
        {
            string password;
            try { password = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(passwordBase64 ?? string.Empty)); }
            catch (FormatException) { return false; }
            foreach (string par in Ajuste("Usuarios").Split(';'))
                if (par == usuario + ":" + password)
                    return true;
            return false;
        }
    }
}
