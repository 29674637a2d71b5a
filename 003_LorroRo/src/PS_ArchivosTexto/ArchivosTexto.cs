using System;
using System.IO;

namespace PS_ArchivosTexto
{
    /// <summary>
    /// Reads settings from the INI files of the point of sale.
    /// </summary>
    public static class ArchivosTexto
    {
        /// <summary>
        /// The value of a key in a [section] of an INI file; "" when the file, section or key is
        /// missing. Section and key names ignore case.
        /// </summary>
        public static string LeerArchivoINI(string seccion, string clave, string rutaIni)
        {
            if (!File.Exists(rutaIni))
                return string.Empty;
            bool enSeccion = false;
            foreach (string renglon in File.ReadAllLines(rutaIni))
            {
                string linea = renglon.Trim();
                if (linea.StartsWith("[") && linea.EndsWith("]"))
                    enSeccion = string.Equals(linea.Substring(1, linea.Length - 2).Trim(), seccion, StringComparison.OrdinalIgnoreCase);
                else if (enSeccion && linea.Contains("="))
                {
                    int igual = linea.IndexOf('=');
                    if (string.Equals(linea.Substring(0, igual).Trim(), clave, StringComparison.OrdinalIgnoreCase))
                        return linea.Substring(igual + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
