#region USING
#endregion USING

namespace FenveRex.Crypto
{
    /// <summary>
    /// Estructura Que nos proporciona 
    /// información correspondiente 
    /// a la llave encriptada (Privada)
    /// </summary>
    public struct DecryptInfo
    {
        /// <summary>
        /// Identificador de encriptación (En si es el algoritmo utilizado)
        /// ej. 123 Pkcs5Sha1Tdes. 128 Perzonalizado sha256
        /// </summary>
        public int ID_Alg { get; set; }

        /// <summary>
        /// Indica el numero de interaciones la cual 
        /// se estuvo evaluando para llegar 
        /// al password real
        /// </summary>
        public int Interations { get; set; }

        /// <summary>
        /// SALT utilizado para el calculo 
        /// del password (Password real)
        /// </summary>
        public byte[] Salt { get; set; }

        /// <summary>
        /// Parte de la llave privada Cifrada..
        /// </summary>
        public byte[] IV { get; set; }


        /// <summary>
        /// Returns every field to its default so a reused value keeps no salt, IV or algorithm from
        /// an earlier key. Salt and IV become null, so readers must check them.
        /// </summary>
        public void Init()
        {
            this.IV = null;
            this.Interations = 0;
            this.Salt = null;
            this.ID_Alg = 0;
        }
    }
}
