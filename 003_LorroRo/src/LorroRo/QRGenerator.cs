/*
 * Turns a string into a QR code image saved as JPEG, returned either in memory or written to a
 * file path. Both paths use the same fixed encoder settings: byte mode over UTF-8, scale 3,
 * version 7 and error correction M.
 */
using System.Text;
using ThoughtWorks.QRCode.Codec;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace LorroRo
{
    public class QRGenerator
    {

        public Stream Generate(string dataToEncode)
        {
            var stream = new MemoryStream();
            QRCodeEncoder encoder = new QRCodeEncoder();
            encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            encoder.QRCodeScale = 3;
            // The version is fixed, so the symbol is always the version-7 grid of 45 by 45
            // modules. At scale 3 that comes to 135 pixels of modules per side.
            encoder.QRCodeVersion = 7;
            encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            Bitmap image = encoder.Encode(dataToEncode, Encoding.UTF8);
            image.Save(stream, ImageFormat.Jpeg);
            // The stream is rewound so the caller can read the image from the start. The caller
            // owns the returned MemoryStream.
            stream.Position = 0;
            return stream;
        }

        public void GenerateAndSaveDisk(string dataToEncode, string path)
        {
            QRCodeEncoder encoder = new QRCodeEncoder();
            try
            {
                // Before encoding, a fixed marker text overwrites a file at a hard-coded path.
                // IOException (which includes a missing directory) and access errors are
                // swallowed, so QR generation goes ahead either way.
                using (var sw = new StreamWriter(@"C:\temp\QRGenerator.txt"))
                {
                    sw.Write("QR Generator PSServicioCFdi Entrada");
                }
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            encoder.QRCodeScale = 3;
            encoder.QRCodeVersion = 7;
            encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            Bitmap image = encoder.Encode(dataToEncode, Encoding.UTF8);
            // Writes the JPEG to the caller's path. Failures here are not caught.
            image.Save(path, ImageFormat.Jpeg);
        }

    }
}
