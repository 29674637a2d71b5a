#region Using

using System;
using System.Security;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using FenveRex.Crypto;
using LansaNix.Framework.CFDi.Common.Crypto;

#endregion
namespace FenveRex.Crypto
{
    /// <summary>
    /// Collección de métodos estáticos utilizados en la firma electrónica
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// LLave para generar cifrados y validar certificados
        /// </summary>
        private const string Password = "ENCRYPTION_PASSPHRASE_PLACEHOLDER";

        #region Métodos Públicos
        /// <summary>
        /// Codifica en base 64 los bytes UTF-8 de un texto.
        /// </summary>
        public static string Base64Encode(string text)
        {
            // A null text throws here. UTF-8 turns a character like "ñ" into two bytes before
            // encoding.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Obtiene la información cifrada de una cadena en un arreglo de bytes
        /// utilizando la LlaveRSA
        /// </summary>
        /// <param name="data">Dato en formato de cadena</param>
        /// <returns>Cadena cifrada</returns>
        public byte[] Encrypt(String data)
        {
            // Round-trips only through Decrypt(string, true) applied to the Base64 of this result,
            // because the cipher output is arbitrary bytes.
            return Encrypt(System.Text.Encoding.UTF8.GetBytes(data), Password);
        }

        /// <summary>
        /// Obtiene la informacion cifrada de un arreglo de bytes y una llave
        /// utilizando TripleDES con una llave derivada mediante SHA512
        /// </summary>
        /// <param name="data">Dato en bytes</param>
        /// <param name="keyRSA">Llave para cifrar</param>
        /// <returns>Arreglo de bytes cifrados</returns>
        public byte[] Encrypt(Byte[] data, string keyRSA)
        {
            #region Variables
            TripleDES TripleDes;/*Estandar SHA512 / LLave de 168*/
            SHA512Managed SHA512 = new SHA512Managed();
            Byte[] ComputeHash = null;
            CryptoStream cs = null;

            Byte[] key;
            Byte[] iv = new Byte[8];
            Byte[] value = data;
            int i = 0;
            int j = 0;
            #endregion
            // Any failure, including null data or key, returns null instead of throwing, so
            // callers must check for null.
            try
            {
                TripleDes = TripleDES.Create();
                // The key text is read as ASCII, so characters outside ASCII become '?' before
                // hashing.
                ComputeHash = SHA512.ComputeHash(System.Text.Encoding.ASCII.GetBytes(keyRSA));
                SHA512.Clear();
                // TripleDES.Create defaults to a 192-bit key, so the key is bytes 0–23 of the
                // 64-byte SHA-512 digest.
                key = new Byte[(TripleDes.KeySize / 8)];
                for (i = 0; i < (TripleDes.KeySize / 8); i++)
                {
                    key[i] = ComputeHash[i];
                }
                for (j = 0; j < 8; j++)
                {
                    // The IV is digest bytes 1–8. Decrypt must derive the key and IV exactly this
                    // way or decryption fails.
                    iv[j] = ComputeHash[j + 1];
                }

                TripleDes.Key = key;
                TripleDes.IV = iv;
                MemoryStream ms = new MemoryStream();
                cs = new CryptoStream(ms, TripleDes.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(value, 0, value.Length);
                // FlushFinalBlock writes the padded last block. Default PKCS7 padding rounds up to
                // a multiple of 8, e.g. 10 bytes give 16 and 16 give 24.
                cs.FlushFinalBlock();
                cs.Close();
                // ToArray still works after the CryptoStream has closed the MemoryStream.
                Byte[] Encrypt = ms.ToArray();
                return Encrypt;
            }
            catch (Exception) 
            { 
                return null; 
            }
        }
        /// <summary>
        /// Recupera la informacion cifrada de una cadena utilizando la llave interna
        /// </summary>
        /// <param name="data">Dato cifrado</param>
        /// <param name="inBase64">Indica si el dato viene codificado en base 64</param>
        /// <returns>Arreglo de bytes decifrados</returns>
        public byte[] Decrypt(String data, Boolean inBase64)
        {
            if (inBase64)
            {
                return Decrypt(Convert.FromBase64String(data), Password);
            }
            // Without Base64 the string's UTF-8 bytes are taken as ciphertext, which rarely
            // matches what Encrypt produced.
            return Decrypt(System.Text.Encoding.UTF8.GetBytes(data), Password);
        }
        /// <summary>
        /// Recupera la informacion cifrada de un arreglo de bytes utilizando
        /// la LlaveRSA
        /// </summary>
        /// <param name="data">Arreglo de bytes cifrados</param>
        /// <returns>Arreglo de bytes decifrados</returns>
        public byte[] Decrypt(Byte[] data)
        {
            return Decrypt(data, Password);
        }
        /// <summary>
        /// Recupera la informacion cifrada de un arreglo de bytes y una llave
        /// utilizando TripleDES con una llave derivada mediante SHA512
        /// </summary>
        /// <param name="data">Arreglo de bytes</param>
        /// <param name="keyRSA">Llave para decifrar</param>
        /// <returns>Arreglo de bytes decifrados</returns>
        public byte[] Decrypt(byte[] data, string keyRSA)
        {
            #region Variables
            TripleDES TripleDes;//Estandar SHA512 / LLave de 168
            SHA512Managed SHA512 = new SHA512Managed();
            byte[] ComputeHash = null;
            CryptoStream cs = null;

            byte[] key;
            byte[] iv = new byte[8];
            byte[] value = data;
            int i = 0;
            int j = 0;
            #endregion

            // Returns null on any failure, including a wrong key or altered data that breaks the
            // padding.
            try
            {
                TripleDes = TripleDES.Create();
                ComputeHash = SHA512.ComputeHash(System.Text.Encoding.ASCII.GetBytes(keyRSA));
                SHA512.Clear();
                key = new byte[(TripleDes.KeySize / 8)];
                for (i = 0; i < (TripleDes.KeySize / 8); i++)
                {
                    key[i] = ComputeHash[i];
                }
                for (j = 0; j < 8; j++)
                {
                    // Must mirror the key and IV derivation in Encrypt byte for byte.
                    iv[j] = ComputeHash[j + 1];
                }

                TripleDes.Key = key;
                TripleDes.IV = iv;
                MemoryStream ms = new MemoryStream();
                cs = new CryptoStream(ms, TripleDes.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(value, 0, value.Length);
                // Removes the padding, so the result has the original plaintext length.
                cs.FlushFinalBlock();
                cs.Close();
                byte[] Decrypt = ms.ToArray();
                return Decrypt;
            }
            catch (Exception) { return null; }
        }


        /// <summary>
        /// inBase64 selects how data is decoded, and isEncrypt selects whether it is decrypted with
        /// the internal passphrase.
        /// </summary>
        public SecureString ProcessPassword(string data, Boolean inBase64, Boolean isEncrypt)
        {
            if (inBase64)
            {
                return ProcessPassword(Convert.FromBase64String(data), isEncrypt);
            }
            return ProcessPassword(System.Text.Encoding.UTF8.GetBytes(data), isEncrypt);
        }


        /// <summary>
        /// Regenera la contraseña de un password cifrado.
        /// </summary>
        /// <param name="passwordEncrypt">Contraseña cifrada</param>
        /// <param name="Encrypt">Indica si la contraseña viene cifrada</param>
        /// <returns>Contraseña</returns>
        public SecureString ProcessPassword(byte[] passwordEncrypt,bool Encrypt)
        {
            byte[] secure = null;
            try
            {
                // If decryption fails, secure stays null and the Length access below throws, which
                // the catch turns into a null result.
                if (Encrypt)
                {
                    secure = Decrypt(passwordEncrypt, Utils.Password);
                }
                else
                {
                    secure = passwordEncrypt;
                }
                SecureString p = new SecureString();

                for (int i = 0; i < secure.Length; i++)
                {
                    // Each byte becomes the char with the same code (0–255), so a multi-byte UTF-8
                    // character becomes several chars.
                    p.InsertAt(i, Convert.ToChar(secure[i]));
                }
                return p;
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// Valida que la llave privada pertenezca a el certificado
        /// </summary>
        /// <param name="certPath">Ruta del archivo de certificado</param>
        /// <param name="PrivateKeyPath">Ruta del archivo de llave privada</param>
        /// <param name="password">Contraseña necesaria para extraer la clave privada</param>
        /// <param name="error">Error de la operacion</param>
        /// <returns>True si es valido el certificado y la llave privada</returns>
        public bool ValidateCertificate(string certPath, string PrivateKeyPath, string password, out string error)
        {
            return ValidateCertificate(FileIO.ReadFile(certPath), FileIO.ReadFile(PrivateKeyPath), password, out error);
        }


        /// <summary>
        /// Valida que la llave privada pertenezca a el certificado
        /// </summary>
        /// <param name="certB64"> Certificado en base 64</param>
        /// <param name="privateKeyB64"> llave privada en base 64</param>
        /// <param name="password"> Contraseña de la llave privada. (Solo 8 digitos)</param>
        /// <param name="inBase64">Indica si los datos vienen codificados en base 64</param>
        /// <param name="error">Contiene el mensaje de error</param>
        /// <returns>True si la validación fue exitosa</returns>
        public bool ValidateCertificate(string certB64, string privateKeyB64, string password, bool inBase64, out string error)
        {
            if (inBase64)
            {
                return ValidateCertificate(Convert.FromBase64String(certB64),
                    Convert.FromBase64String(privateKeyB64),
                    password,
                    out error);
            }
            // Only Base64 input is accepted. false always throws.
            throw new System.ApplicationException("No se encuentra codificados en base 64");
        }
        #endregion
        #region Métodos Privados
        /// <summary>
        /// Valida que la llave privada pertenezca a el certificado
        /// </summary>
        /// <param name="certArray">Certificado</param>
        /// <param name="privateKeyArray">Llave privada (.PFX)</param>
        /// <param name="password"> Contraseña de la llave privada. (Solo 8 digitos)</param>
        /// <param name="error"> Contiene el mensaje de error</param>
        /// <returns>True si la validación fue exitosa</returns>
        public bool ValidateCertificate(byte[] certArray, byte[] privateKeyArray, string password, out string error)
        {
            try
            {
                // The content is irrelevant. Only the same bytes must be signed and verified.
                byte[] random = new byte[]
            {
                0x48,   /* H */    0x6F,   /* o */    0x6C,   /* l */    0x61,   /* a */
            };
                X509Certificate2 cert = new X509Certificate2(certArray);

                // Compared against local time. A NotAfter equal to now counts as expired, and a
                // NotBefore equal to now as valid.
                if (cert.NotAfter <= System.DateTime.Now)
                {
                    error = "El certificado ya vencio";
                    return false;
                }
                if (cert.NotBefore > System.DateTime.Now)
                {
                    error = "El certificado aun no es valido";
                    return false;
                }

                //Se convierte la llave privada formato der para .net
                PKCS8 decoder = new PKCS8();
                // The password goes in as plain text, neither Base64 nor encrypted.
                decoder.SetParams(this.ProcessPassword(password, false, false), privateKeyArray);
                RSACryptoServiceProvider privateKeyProv = decoder.DERPkcs8();

                //converimos la llave publica del certificado en un manejable para la libreria base de .net
                RSACryptoServiceProvider publicKeyProv = decoder.DecodeX509PublicKey(cert.GetPublicKey());

                MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();

                // Signing with the private key and verifying with the certificate's public key
                // succeeds only when both belong to one RSA key pair.
                if (publicKeyProv.VerifyData(random, hash,
                    privateKeyProv.SignData(random, hash)))
                {
                    error = string.Empty;
                    return true;
                }
                error = "No se pueden verificar firmas las llave no son pares";
                return false;
            }
            catch (CryptographicException e)
            {
                // A wrong password or a malformed certificate or key reports its message through
                // error and returns false.
                error = e.Message;
                return false;
            }
            catch (PKIException pki)
            {
                error = pki.Message;
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Obtiene la cadena del número de serie del certificado
        /// </summary>
        /// <param name="serial">Bytes del número de serie</param>
        /// <returns>Número de serie o null si no es válido</returns> 
        public string getSerialNumber(byte[] serial)
        {
            int index = 0;
            // Only 20-byte serials are converted. Any other length returns null.
            if (serial.Length == 20)
            {
                char[] v = new char[serial.Length];
                int n = (serial.Length-1);
                while (index < serial.Length)
                {
                    // Bytes are read in reverse, each becoming a char of the same code. Any zero
                    // byte returns null. A serial ending in 0x31, 0x32 yields a string starting
                    // "21".
                    if (serial[index] != 0)
                    { v[index] = (char)serial[n]; }
                    else
                    { return null; }
                    ++index;
                    --n;
                }
                return new string(v);
            }
            return null;
        }
        #endregion

    }
}
