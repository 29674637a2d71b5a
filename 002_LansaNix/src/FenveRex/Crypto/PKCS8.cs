/*
 * Decrypts a password-protected PKCS#8 private key held as DER bytes and turns it into an
 * RSACryptoServiceProvider. It also builds a public-key provider from a bare RSA modulus and
 * exponent structure. SetParams must run before DERPkcs8. DERPkcs8 walks the encrypted structure
 * with the nested DerReader, derives a Triple DES key with PBKDF2 from the SecureString password,
 * decrypts in CBC mode, and then walks the decrypted PrivateKeyInfo to fill RSAParameters.
 */
#region USING DIRECTIVES

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

#endregion USING DIRECTIVES

namespace FenveRex.Crypto
{
    /// <summary>
    /// Abre una llave privada PKCS#8 cifrada (DER, como la .key del CSD del SAT) con su
    /// contraseña y regresa la llave RSA. Cifrado admitido: PBES2 con PBKDF2 (HMAC-SHA1 o
    /// HMAC-SHA256) y des-ede3-cbc.
    /// </summary>
    public class PKCS8
    {
        private const string OID_PBES2 = "1.2.840.113549.1.5.13";
        private const string OID_PBKDF2 = "1.2.840.113549.1.5.12";
        private const string OID_HMAC_SHA256 = "1.2.840.113549.2.9";
        private const string OID_DES_EDE3_CBC = "1.2.840.113549.3.7";

        private SecureString password;
        /// <summary>
        /// A null array here makes the first DerReader throw inside DERPkcs8's parsing block, which
        /// reports it as ERR_FORMAT.
        /// </summary>
        private byte[] encryptedKey;

        /// <summary>
        /// Establece la contraseña y la llave cifrada; los errores se reportan al abrirla.
        /// </summary>
        public void SetParams(SecureString password, byte[] encryptedPkcs8Der)
        {
            this.password = password;
            this.encryptedKey = encryptedPkcs8Der;
        }

        /// <summary>
        /// Descifra la llave establecida con SetParams y regresa la llave privada RSA.
        /// </summary>
        public RSACryptoServiceProvider DERPkcs8()
        {
            if (password == null)
                throw new PKIException("Error.- La contraseña de la llave privada no es válida", TypeErrorASN1.ERR_BAD_PASSWORD);
            DecryptInfo info = new DecryptInfo();
            byte[] cipher, keyInfo;
            // SHA1 stays the PRF unless the PBKDF2 parameters end with an algorithm identifier
            // whose OID is HMAC-SHA256.
            HashAlgorithmName prf = HashAlgorithmName.SHA1;
            try
            {
                // EncryptedPrivateKeyInfo ::= SEQUENCE { AlgorithmIdentifier, OCTET STRING }
                DerReader epki = new DerReader(encryptedKey).Sequence();
                DerReader alg = epki.Sequence();
                if (alg.Oid() != OID_PBES2)
                    throw new PKIException("Error.- Algoritmo de cifrado de la llave no soportado", TypeErrorASN1.ERR_UNSUPPORTED_ALG);
                DerReader pbes2 = alg.Sequence();
                DerReader kdf = pbes2.Sequence();
                if (kdf.Oid() != OID_PBKDF2)
                    throw new PKIException("Error.- Derivación de la llave no soportada", TypeErrorASN1.ERR_UNSUPPORTED_ALG);
                DerReader kdfParams = kdf.Sequence();
                info.Salt = kdfParams.Read(0x04);
                // Folds the big-endian INTEGER bytes into the iteration count; for example, bytes
                // 08 00 give (0x08 << 8) | 0x00 = 2048.
                foreach (byte b in kdfParams.Read(0x02))
                    info.Interations = (info.Interations << 8) | b;
                // An optional key-length INTEGER may follow the iteration count. It is read and
                // discarded because the derived key length is fixed at 24 bytes below.
                if (kdfParams.HasMore && kdfParams.Peek == 0x02)
                    kdfParams.Read(0x02);
                if (kdfParams.HasMore && kdfParams.Sequence().Oid() == OID_HMAC_SHA256)
                    prf = HashAlgorithmName.SHA256;
                DerReader scheme = pbes2.Sequence();
                if (scheme.Oid() != OID_DES_EDE3_CBC)
                    throw new PKIException("Error.- Cifrado de la llave no soportado", TypeErrorASN1.ERR_UNSUPPORTED_ALG);
                info.IV = scheme.Read(0x04);
                cipher = epki.Read(0x04);
            }
            catch (PKIException) { throw; }
            catch (Exception e)
            {
                // The PKIException catch above passes the unsupported-algorithm errors through
                // unchanged, so only structural failures reach this ERR_FORMAT wrapper, such as a
                // wrong tag or a length past the end.
                throw new PKIException("Error.- El archivo no es una llave privada PKCS#8: " + e.Message, TypeErrorASN1.ERR_FORMAT);
            }

            try
            {
                // Triple DES takes 24 key bytes. PBKDF2 stretches the password with the parsed
                // salt, iteration count and PRF to that length, and the parsed IV starts the CBC
                // chain.
                byte[] key = new Rfc2898DeriveBytes(PasswordBytes(), info.Salt, info.Interations, prf).GetBytes(24);
                using (TripleDES des = TripleDES.Create())
                {
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.PKCS7;
                    keyInfo = des.CreateDecryptor(key, info.IV).TransformFinalBlock(cipher, 0, cipher.Length);
                }
                // PrivateKeyInfo ::= SEQUENCE { version, AlgorithmIdentifier, OCTET STRING RSAPrivateKey }
                DerReader pki = new DerReader(keyInfo).Sequence();
                pki.Read(0x02);
                pki.Sequence();
                // The private-key OCTET STRING itself holds a DER RSAPrivateKey, so a fresh reader
                // parses its bytes; its leading version INTEGER is skipped.
                DerReader rsa = new DerReader(pki.Read(0x04)).Sequence();
                rsa.Read(0x02);
                RSAParameters p = new RSAParameters();
                p.Modulus = Trim(rsa.Read(0x02));
                p.Exponent = Trim(rsa.Read(0x02));
                // The trimmed modulus length sets the field widths. With a 256-byte modulus, D is
                // left-padded to 256 bytes and P, Q, DP, DQ and InverseQ to 128, the fixed widths
                // ImportParameters expects.
                int size = p.Modulus.Length;
                p.D = Pad(rsa.Read(0x02), size);
                p.P = Pad(rsa.Read(0x02), size / 2);
                p.Q = Pad(rsa.Read(0x02), size / 2);
                p.DP = Pad(rsa.Read(0x02), size / 2);
                p.DQ = Pad(rsa.Read(0x02), size / 2);
                p.InverseQ = Pad(rsa.Read(0x02), size / 2);
                RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
                provider.ImportParameters(p);
                return provider;
            }
            catch (Exception)
            {
                // A wrong password gives bad padding or a malformed key after decryption.
                throw new PKIException("Error.- La contraseña de la llave privada es incorrecta", TypeErrorASN1.ERR_BAD_PASSWORD);
            }
        }

        /// <summary>
        /// Convierte la llave pública de un certificado (RSAPublicKey, PKCS#1) en un proveedor RSA.
        /// </summary>
        public RSACryptoServiceProvider DecodeX509PublicKey(byte[] publicKey)
        {
            // Expects SEQUENCE { INTEGER modulus, INTEGER exponent } directly. If anything else
            // comes first inside the outer SEQUENCE, the tag check throws InvalidDataException,
            // which is not turned into a PKIException here.
            DerReader seq = new DerReader(publicKey).Sequence();
            RSAParameters p = new RSAParameters();
            p.Modulus = Trim(seq.Read(0x02));
            p.Exponent = Trim(seq.Read(0x02));
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            provider.ImportParameters(p);
            return provider;
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged BSTR just long enough to build the byte array.
        /// The finally block zeroes and frees it even if the copy throws. Each char keeps only its
        /// low 8 bits, so 'é' (U+00E9) becomes 0xE9.
        /// </summary>
        private byte[] PasswordBytes()
        {
            IntPtr ptr = Marshal.SecureStringToBSTR(password);
            try
            {
                string text = Marshal.PtrToStringBSTR(ptr);
                byte[] bytes = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                    bytes[i] = (byte)text[i];
                return bytes;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }

        /// <summary>
        /// Drops leading zero bytes, such as the sign byte DER puts before a positive integer whose
        /// top bit is set: 00 80 01 becomes 80 01. The loop stops at the last byte, so an all-zero
        /// value keeps one 00.
        /// </summary>
        private static byte[] Trim(byte[] value)
        {
            int i = 0;
            while (i < value.Length - 1 && value[i] == 0) i++;
            byte[] r = new byte[value.Length - i];
            Array.Copy(value, i, r, 0, r.Length);
            return r;
        }

        /// <summary>
        /// Left-pads with zeros after trimming: a 127-byte value with size 128 gains one leading
        /// 00. A value already that long or longer comes back trimmed but never cut.
        /// </summary>
        private static byte[] Pad(byte[] value, int size)
        {
            value = Trim(value);
            if (value.Length >= size) return value;
            byte[] r = new byte[size];
            Array.Copy(value, 0, r, size - value.Length, value.Length);
            return r;
        }

        /// <summary>
        /// Lector DER de los elementos que usan la llave y el certificado.
        /// </summary>
        private sealed class DerReader
        {
            /// <summary>
            /// Each reader covers the window from pos up to end over a shared array. Sequence hands
            /// out a child limited to the sequence contents and moves the parent past them, so
            /// siblings and children are read independently.
            /// </summary>
            private readonly byte[] data;
            private int pos;
            private readonly int end;

            public DerReader(byte[] data) : this(data, 0, data.Length) { }

            private DerReader(byte[] data, int start, int end)
            {
                this.data = data;
                this.pos = start;
                this.end = end;
            }

            public bool HasMore { get { return pos < end; } }

            public byte Peek { get { return data[pos]; } }

            public DerReader Sequence()
            {
                int length = Header(0x30);
                DerReader inner = new DerReader(data, pos, pos + length);
                pos += length;
                return inner;
            }

            public byte[] Read(byte tag)
            {
                int length = Header(tag);
                byte[] value = new byte[length];
                Array.Copy(data, pos, value, 0, length);
                pos += length;
                return value;
            }

            public string Oid()
            {
                byte[] v = Read(0x06);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The first content byte packs two arcs as 40*a+b, and later arcs are base-128
                // with the high bit marking continuation. For 2A 86 48: 42/40=1 and 42%40=2, then
                // (6<<7)|0x48 = 840, giving 1.2.840.
                sb.Append(v[0] / 40).Append('.').Append(v[0] % 40);
                long n = 0;
                for (int i = 1; i < v.Length; i++)
                {
                    n = (n << 7) | (uint)(v[i] & 0x7F);
                    if ((v[i] & 0x80) == 0)
                    {
                        sb.Append('.').Append(n);
                        n = 0;
                    }
                }
                return sb.ToString();
            }

            private int Header(byte tag)
            {
                if (pos >= end || data[pos] != tag)
                    throw new InvalidDataException("Se esperaba la etiqueta DER 0x" + tag.ToString("X2"));
                pos++;
                // A short-form length fits in one byte. When the high bit is set, the low seven
                // bits count the big-endian length bytes that follow: 82 01 00 means two bytes,
                // giving 256.
                int length = data[pos++];
                if ((length & 0x80) != 0)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int i = 0; i < count; i++)
                        length = (length << 8) | data[pos++];
                }
                // Rejects lengths that run past this reader's window. A negative value shows up
                // when four length bytes shift a set top bit into the int's sign.
                if (length < 0 || pos + length > end)
                    throw new InvalidDataException("Longitud DER inválida");
                return length;
            }
        }
    }
}
