// Stand-in for the ThoughtWorks.QRCode library, which no registry serves. It holds only the
// QRCodeEncoder members that LorroRo's QRGenerator calls and hands the encoding to QRCoder.
using System.Drawing;
using System.IO;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }

        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; } = 4;

        /// <summary>Symbol version (size); 0 lets the encoder choose.</summary>
        public int QRCodeVersion { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        /// <summary>
        /// The QR symbol of the text, as the bytes of the given encoding, at the set version,
        /// error correction and scale.
        /// </summary>
        public Bitmap Encode(string content, Encoding encoding)
        {
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, (QRCodeGenerator.ECCLevel)QRCodeErrorCorrect, encoding is UTF8Encoding, false,
                                                            QRCodeGenerator.EciMode.Default, QRCodeVersion == 0 ? -1 : QRCodeVersion))
            {
                byte[] png = new PngByteQRCode(data).GetGraphic(QRCodeScale);
                return new Bitmap(new MemoryStream(png));
            }
        }
    }
}
