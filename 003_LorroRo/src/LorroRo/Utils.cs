namespace LorroRo
{
    /// <summary>
    /// The crypto helpers of FenveRex.Crypto plus the folio helpers the builders call.
    /// </summary>
    internal class Utils : FenveRex.Crypto.Utils
    {
        /// <summary>
        /// The digits of a folio, in order: "FA-00123" gives "00123".
        /// </summary>
        public static string ObtieneParteNumericaEnFolio(string folio)
        {
            var digitos = new System.Text.StringBuilder();
            foreach (char c in folio ?? string.Empty)
                if (char.IsDigit(c)) digitos.Append(c);
            return digitos.ToString();
        }
    }
}
