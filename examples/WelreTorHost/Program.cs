// Example host: does the point-of-sale program's part in calling LorroRo's WelreTor, and no more.
// It reads the two connection strings from its .config (with userFW, passFW and the service
// endpoints, which WelreTor reads from there itself), creates WelreTor, calls the method named on
// the command line with the arguments given and prints the result, the out values and WelreTor's
// public fields. An argument "out" stands for an out parameter, "null" for a null string.
//   mono WelreTorHost.exe GeneraFactura v3 FA00001 1 cliente@correo.mx true false 0 false
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LorroRo;

namespace WelreTorHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Uso: WelreTorHost <método> [argumentos...]");
                foreach (MethodInfo m in typeof(WelreTor).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    Console.WriteLine("  " + m.Name + "(" + string.Join(", ", m.GetParameters().Select(p => (p.IsOut ? "out " : "") + p.ParameterType.Name.TrimEnd('&') + " " + p.Name)) + ")");
                return 2;
            }
            var welreTor = new WelreTor(ConfigurationManager.ConnectionStrings["Empresa"].ConnectionString,
                                        ConfigurationManager.ConnectionStrings["Asistencia"].ConnectionString);
            string[] valores = args.Skip(1).ToArray();
            MethodInfo metodo = typeof(WelreTor).GetMethods().FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Length == valores.Length
                && m.GetParameters().Select((p, i) => p.IsOut == (valores[i] == "out")).All(x => x));
            if (metodo == null)
            {
                Console.WriteLine("WelreTor no tiene el método " + args[0] + " con " + valores.Length + " argumentos.");
                return 2;
            }
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            for (int i = 0; i < parametros.Length; i++)
                if (!parametros[i].IsOut && valores[i] != "null")
                    argumentos[i] = Convert.ChangeType(valores[i], parametros[i].ParameterType, CultureInfo.InvariantCulture);

            object resultado = metodo.Invoke(welreTor, argumentos);

            Console.WriteLine("resultado: " + resultado);
            for (int i = 0; i < parametros.Length; i++)
                if (parametros[i].IsOut)
                    Console.WriteLine(parametros[i].Name + ": " + argumentos[i]);
            Console.WriteLine("strErrorMessage: " + welreTor.strErrorMessage);
            Console.WriteLine("strRespuestaXML: " + welreTor.strRespuestaXML);
            Console.WriteLine("strArregloTickets: " + (welreTor.strArregloTickets == null ? "" : string.Join(",", welreTor.strArregloTickets)));
            Console.WriteLine("iCantidadRegistros: " + welreTor.iCantidadRegistros);
            return 0;
        }
    }
}
