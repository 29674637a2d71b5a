/*
 * Builds a one-page PDF by hand: each line is escaped into a single text content stream, five
 * numbered objects are written while their byte offsets are recorded, and those offsets then fill
 * the xref table and the trailer.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ServiciosElectronicos
{
    /// <summary>
    /// Writes a one-page PDF with lines of text, the printable version the service returns.
    /// </summary>
    internal static class Pdf
    {
        public static byte[] Documento(IEnumerable<string> lineas)
        {
            var texto = new StringBuilder("BT /F1 11 Tf 50 780 Td 14 TL\n");
            foreach (string linea in lineas)
                texto.Append('(').Append((linea ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            texto.Append("ET");
            byte[] contenido = Encoding.GetEncoding("iso-8859-1").GetBytes(texto.ToString());

            var objetos = new List<byte[]>
            {
                Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
                Ascii("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
                Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>"),
                Concat(Ascii("<< /Length " + contenido.Length + " >>\nstream\n"), contenido, Ascii("\nendstream")),
                Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>")
            };
            var pdf = new MemoryStream();
            Write(pdf, "%PDF-1.4\n");
            var posiciones = new List<long>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(pdf.Position);
                Write(pdf, (i + 1) + " 0 obj\n");
                pdf.Write(objetos[i], 0, objetos[i].Length);
                Write(pdf, "\nendobj\n");
            }
            long xref = pdf.Position;
            Write(pdf, "xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long posicion in posiciones)
                Write(pdf, posicion.ToString("0000000000") + " 00000 n \n");
            Write(pdf, "trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        private static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

        private static byte[] Concat(params byte[][] partes)
        {
            var ms = new MemoryStream();
            foreach (byte[] parte in partes) ms.Write(parte, 0, parte.Length);
            return ms.ToArray();
        }

        private static void Write(Stream s, string texto)
        {
            byte[] b = Ascii(texto);
            s.Write(b, 0, b.Length);
        }
    }
}
