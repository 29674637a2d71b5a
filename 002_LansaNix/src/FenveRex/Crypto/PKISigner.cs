#region USING DIRECTIVES

using System;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using FenveRex.Crypto;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
#endregion USING DIRECTIVES

namespace FenveRex.Crypto
{   
    /// <summary>
    /// Clase base que nos proporciona la posibilidad de obtener
    /// la firma digital de un texto o de un arreglo de bytes.
    /// </summary>
    public class PKISigner
    {
        #region PRIVATE ATTRIBUTES
        
        /// <summary>
        /// Built by the constructors from the plain password and later handed to PKCS8 in Init.
        /// </summary>
        private SecureString securePassword;
        private PKCS8 objSigner;
        /// <summary>
        /// Backing store for InstanceSigner. It stays null until GenerateInstance runs.
        /// </summary>
        private static PKISigner _instance;
        #endregion PRIVATE ATTRIBUTES

        #region PROPERTIES
        /// <summary>
        /// When true, CertificatePath and PrivateKeyPath hold Base64 content, not file paths, and
        /// Init branches on it. Only the four-argument constructor sets it; otherwise it stays
        /// false.
        /// </summary>
        private Boolean InfoInBase64
        {
            get;
            set;
        }

        /// <summary>
        /// Obtenemos o establecemos la ruta del archivo certificado
        ///  .cer
        /// </summary>
        public string CertificatePath
        {
            get;
            set;
        }

        public string PrivateKeyPath
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves Certificate and PrivateKey null and IsReady false, so Sign throws until a loading
        /// constructor is used.
        /// </summary>
        public PKISigner()
        {

        }

        /// <summary>
        /// Obtenemos el certificado
        /// </summary>
        public X509Certificate2 Certificate
        {
            get;
            private set;
        }

        /// <summary>
        /// Obtenemos la llave privada
        /// </summary>
        public RSACryptoServiceProvider PrivateKey
        {
            get;
            private set;
        }

        public bool OpenPrivateKey(string password)
        {
            return false;
        }
        /// <summary>
        /// Obtenemos un Boolean el cual nos indica si el certificado y la llave
        /// fueron cargados correctamente en memoria
        /// </summary>
        public bool IsReady
        {
            get;
            private set;
        }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Construye una instancia de la clase PKISigner
        /// con una ruta de certificado y llave privada
        /// </summary>
        /// <param name="certificate">Ruta del archivo de certificado</param>
        /// <param name="privateKey">Ruta del archivo de llave privada</param>
        /// <param name="password">Clave con la cual fue generada la llave privada</param>
        public PKISigner(string certificate, string privateKey, string password) 
        {
            this.CertificatePath = certificate;
            this.PrivateKeyPath = privateKey;
            // The password must be converted before Init, which passes securePassword to
            // PKCS8.SetParams.
            this.securePassword = new Utils().ProcessPassword(password,true,true);
            // Init must come last, since it reads the paths and password set above.
            this.Init();
        }

        /// <summary>
        /// Construye una instancia de la clase de tipo PKISigner
        /// </summary>
        /// <param name="certificate">Información del Certificado dentro de un cadena</param>
        /// <param name="privateKey">Información del la llave privada dentro de un cadena</param>
        /// <param name="password">Clave con la que se encripto la llave</param>
        /// <param name="InBase64">Parametro que nos indica si la información viene en Base64</param>
        public PKISigner(string certificate, string privateKey, string password, bool InBase64) 
        {
            this.CertificatePath = certificate;
            this.PrivateKeyPath = privateKey;
            this.securePassword = new Utils().ProcessPassword(password,true,true);
            // Must be set before Init, which picks the file or Base64 branch from it.
            this.InfoInBase64 = InBase64;
            this.Init();
        }
        #endregion CONSTRUCTOR

        /// <summary>
        /// Throws ApplicationException when no certificate has been loaded.
        /// </summary>
        public string GetSerialNumber()
        {
            if (Certificate != null)
            {
                return GetSerialNumber(Certificate.GetSerialNumber());
            }
            else
                throw new ApplicationException("Error.- El certificado no se encuentra inicializado");
        }

        /// <summary>
        /// Takes exactly 20 bytes; any other length returns null. X509Certificate2.GetSerialNumber
        /// gives the serial little-endian, so reading from the end restores the issued order: bytes
        /// b0..b19 become the characters b19..b0, one char per byte.
        /// </summary>
        public string GetSerialNumber(byte[] serialNumber)
        {
            int indice = 0;

            if (serialNumber.Length == 20)
            {
                char[] number = new char[serialNumber.Length];
                indice = serialNumber.Length - 1;

                for (int i = 0; i < serialNumber.Length; i++)
                {
                    // A zero byte at any position makes the whole result null.
                    if (serialNumber[i] != 0x00)
                        number[i] = (char)serialNumber[indice];
                    else
                        return null;
                    indice--;
                }
                return new String(number);
            }
            else // si la longitud es distinta de 20, quiere decir que no tiene numeros de serie 
                return null; // regresamos nulo para que falle y continue.
        }

        /// <summary>
        /// Inicializa los certificados con los cuales se firmara
        /// el string recibido.
        /// </summary>
        protected void Init() 
        {
            // Both branches run the same steps and differ only in where the bytes come from.
            // Invalid Base64 throws FormatException, so construction fails and no signer is
            // returned.
            if (!InfoInBase64)
            {
                Certificate = new X509Certificate2(this.CertificatePath);
                objSigner = new PKCS8();
                objSigner.SetParams(securePassword, File.ReadAllBytes(this.PrivateKeyPath));
                PrivateKey = objSigner.DERPkcs8();
                // Set only after the certificate and key have both loaded without throwing.
                IsReady = true;
            }
            else
            {
                Certificate = new X509Certificate2(Convert.FromBase64String(CertificatePath));
                objSigner = new PKCS8();
                objSigner.SetParams(securePassword, Convert.FromBase64String(PrivateKeyPath));
                PrivateKey = objSigner.DERPkcs8();
                IsReady = true;
            }
        }


        /// <summary>
        /// Obtenemos el hash del string de entrada.
        /// </summary>
        /// <param name="data">String de entrada, el cual sera generado el hash</param>
        /// <returns>Arreglo de bytes que contiene el hash del string de entrada</returns>
        public byte[] Sign(byte[] data) 
        {
            objSigner = new PKCS8();            
            if (IsReady)
            {
                byte[] hash=null;
                // Expiry is checked on every call, so a signer built while the certificate was
                // valid starts throwing once NotAfter has passed, without being rebuilt.
                DateTime fechaExpiracion = Certificate.NotAfter;
                if (fechaExpiracion < DateTime.Now)
                    throw new PKIException("Error.- El certificado se encuentra Vencido", TypeErrorASN1.ERR_CERT_EXP);
                // The digest is SHA-1. The signature length equals the key modulus size, for
                // example 256 bytes for a 2048-bit key.
                hash = PrivateKey.SignData(data, new SHA1CryptoServiceProvider());
                return hash;
            }
            throw new PKIException("Error.- Los medios de firma no estan listos", TypeErrorASN1.ERR_UNKNOWN);
        }

        /// <summary>
        /// Obtenemos el hash del texto de entrada
        /// </summary>
        /// <param name="data">texto de entrada</param>
        /// <returns>Arreglo de bytes con el hash del texto de entrada</returns>
        public byte[] Sign(string data) 
        {
            // Encoded as UTF-8 before signing; a verifier must hash the same bytes.
            return this.Sign(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Obtenemos en base 64 el hash del texto de entrada
        /// </summary>
        /// <param name="data">texto de entrada</param>
        /// <returns>Base 64 del hash del texto de entrada</returns>
        public string GenerateSeal(string data) 
        {
            // A 256-byte signature becomes a 344-character Base64 string.
            return Convert.ToBase64String(Sign(data));
        }

        /// <summary>
        /// Null until GenerateInstance has been called.
        /// </summary>
        public static PKISigner InstanceSigner
        {
            get
            {
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Replaces any earlier shared instance. If loading throws, the previous instance stays,
        /// because the assignment happens only after the constructor returns.
        /// </summary>
        public static void GenerateInstance(string certificate,string privateKey,string password,bool inBase64)
        {
            InstanceSigner = new PKISigner(certificate, privateKey, password, inBase64);

        }
    }
}
