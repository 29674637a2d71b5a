using System.Windows.Forms;

namespace LorroRo
{
    /// <summary>
    /// Marks the request validators.
    /// </summary>
    internal interface ICFDiValidator
    {
    }

    /// <summary>
    /// Base of the request validators: each missing value is reported to the user in its own
    /// message.
    /// </summary>
    public abstract class CFDiValidatorBase
    {
        /// <summary>
        /// False, after telling the user, when the field is present but blank. A null field is
        /// one the builders leave out of the document on purpose, and passes.
        /// </summary>
        protected bool ValidaMensaje(string valor, string campo)
        {
            if (valor == null || valor.Trim().Length > 0)
                return true;
            MessageBox.Show("Falta el dato: " + campo + ".", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }
    }
}
