/*
 * Converts between byte arrays and lowercase hexadecimal text, two characters per byte.
 */
using System;
using System.Text;

namespace LansaNix.Framework.CFDi.Common.Utils
{
    public class Utils
    {
        public static string ByteArrayToString(byte[] ba)
        {
            // For example, {0x0A, 0xFF} becomes "0aff".
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static byte[] StringToByteArray(string hex)
        {
            var NumberChars = hex.Length;
            // Each digit pair gives one byte; for odd-length input, Substring(i, 2) on the last
            // character throws.
            var bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
    }
}
