using System;
using System.IO;

namespace LansaNix.Framework.CFDi.Common.Crypto
{
    /// <summary>
    /// Static helpers that read a whole file or stream into a byte array, sizing the buffer from
    /// 1024 bytes or a caller hint.
    /// </summary>
    public static class FileIO
    {
        /// <summary>
        /// Lee el fichero especificado en la <paramref name="path"/> y lo devuelve en un array de tipo <see cref="Byte"/>
        /// </summary>
        /// <param name="path">Path del fichero</param>
        public static byte[] ReadFile(string path)
        {
            byte[] result;
            // A missing path raises ArgumentException rather than FileNotFoundException.
            if (File.Exists(path))
            {
                // FileShare.Read lets other readers keep the file open while it is read here.
                using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    result = ReadFully(stream, 1024);
                }
            }
            else
            {
                throw new ArgumentException("El archivo no existe");
            }
            return result;
        }
        public static byte[] ReadFile(FileInfo fileInfo)
        {
            using (Stream stream = fileInfo.OpenRead())
            {
                return ReadFully(stream, 1024);
            }
        }

        public static byte[] ReadFully(Stream stream, long initialLength)
        {
            int length = -1;
            try
            {
                // A long beyond the Int32 range throws here and is swallowed, so length stays -1
                // and the int overload falls back to 32768.
                length = Convert.ToInt32(initialLength);
            }
            catch { }
            return ReadFully(stream, length);
        }

        /// <summary>
        /// Leems the complete stream an returns an array of type <see cref="Byte"/> with the contents of the stream.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to be read.</param>
        /// <param name="initialLength">The size of the <see cref="Stream"/> to be read, if <see cref="Stream.Position"/> and actual length do not mach</param>
        /// <returns>An array of type <see cref="byte"/> containing the complete <see cref="Stream"/>s contents.</returns>
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // Zero or negative hints fall back to a 32768-byte starting buffer.
            if (initialLength < 1)
            {
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // When the buffer is exactly full, one extra byte is read to tell end-of-stream
                // from more data.
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    if (nextByte == -1)
                    {
                        // The stream ended exactly at capacity, so the full buffer is returned as
                        // is, without a trimmed copy.
                        return buffer;
                    }
                    // The buffer doubles and the probe byte is kept. With a 1024 hint and 1500
                    // bytes: 1024 are read, the probe makes 1025 in a 2048 buffer, then 475 more
                    // give 1500.
                    byte[] newBuffer = new byte[buffer.Length * 2];

                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }

            // Copies only the bytes read, so the result length equals the stream content.
            byte[] independentBuffer = new byte[read];
            Array.Copy(buffer, independentBuffer, read);
            return independentBuffer;
        }
    }
}
