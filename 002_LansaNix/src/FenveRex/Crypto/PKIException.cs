#region Using
using System;
#endregion

namespace FenveRex.Crypto
{
    /// <summary>
    /// Clase base de exception para el PKI operations
    /// </summary>
    public sealed class PKIException : System.Exception
    {
        /// <summary>
        /// Codigo de error
        /// </summary>
        public int CodeError { get; private set; }

        /// <summary>
        /// Tipo de error
        /// </summary>
        public TypeErrorASN1 TypeError { get; private set; }
        /// <summary>
        /// Leaves CodeError at 0 and TypeError at the enum's default value.
        /// </summary>
        public PKIException()
            : base()
        {

        }
        /// <summary>
        /// Genera una nueva instancia de la clase PKIException
        /// </summary>
        /// <param name="message">error a mostrar</param>
        /// <param name="errorType">tipo de error</param>
        public PKIException(string message, TypeErrorASN1 errorType)
            : base(message)
        {
            // CodeError is always the numeric value of TypeError when built through this
            // constructor.
            CodeError = (int)errorType;
            TypeError = errorType;
        }
    }
}
