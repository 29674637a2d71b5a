namespace FenveRex.Crypto
{
    /// <summary>
    /// Tipo de error de las operaciones PKI; PKIException guarda su número en CodeError.
    /// </summary>
    public enum TypeErrorASN1
    {
        ERR_UNKNOWN = 0,
        ERR_CERT_EXP = 1,
        ERR_BAD_PASSWORD = 2,
        ERR_FORMAT = 3,
        ERR_UNSUPPORTED_ALG = 4
    }
}
