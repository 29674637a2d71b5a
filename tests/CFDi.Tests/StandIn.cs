using System.Collections.Generic;
using System.ServiceModel;

namespace CFDi.Tests
{
    /// <summary>
    /// Starts the stand-in services once in the test process, at the addresses of their own
    /// .config.
    /// </summary>
    internal static class StandIn
    {
        private static List<ServiceHost> hosts;
        internal const string User = "PRUEBA";
        internal const string Password = "Prueba2024";

        internal static void Start()
        {
            lock (typeof(StandIn))
                if (hosts == null)
                    hosts = ServiciosElectronicos.Program.Abrir();
        }

        internal static string PasswordB64
        {
            get { return FenveRex.Crypto.Utils.Base64Encode(Password); }
        }
    }
}
