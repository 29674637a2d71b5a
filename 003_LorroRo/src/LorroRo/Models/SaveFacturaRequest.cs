/*
 * Carries the text of one tblFacturaElectronica row for Repository.GuardarFacturaElectronica,
 * which doubles quotes in the strings and converts the type and status to bytes and the year to
 * Int32.
 */
namespace LorroRo.Models
{
    public class SaveFacturaRequest
    {
        public string FolioInterno { get; set; }

        public string TipoComprobante { get; set; }

        public string Status { get; set; }

        public string FolioFiscal { get; set; }

        public string SerieFiscal { get; set; }

        public string MessageError { get; set; }

        public string Sello { get; set; }

        public string AnioAprobacion { get; set; }

        public string NumeroAprobacion { get; set; }

        public string NumeroCertificado { get; set; }

        public string CadenaOriginal { get; set; }
    }
}
