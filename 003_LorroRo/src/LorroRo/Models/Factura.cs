/*
 * A plain invoice record holding company code, total, client code, issuer and receiver RFCs and
 * fiscal folio. Each value sits in a private field exposed through a get/set property, with no
 * checks or conversions.
 */
namespace LorroRo.Models
{
    class Factura
    {
        string codigoEmpresa;
        /// <summary>
        /// Defaults to 0 until set. The setter accepts any decimal, including negative values.
        /// </summary>
        decimal total;
        string codigoCliente;
        string emisorRFC;
        string receptorRFC;
        string folioFiscal;

        public string CodigoEmpresa
        {
            get
            {
                return codigoEmpresa;
            }
            set
            {
                codigoEmpresa = value;
            }
        }
        public decimal Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
            }
        }
        public string CodigoCliente
        {
            get
            {
                return codigoCliente;
            }
            set
            {
                codigoCliente = value;
            }
        }
        /// <summary>
        /// Reads and writes the emisorRFC field. The property names put RFC first, while the field
        /// names put it last.
        /// </summary>
        public string RFCEmisor
        {
            get
            {
                return emisorRFC;
            }
            set
            {
                emisorRFC = value;
            }
        }
        public string RFCReceptor
        {
            get
            {
                return receptorRFC;
            }
            set
            {
                receptorRFC = value;
            }
        }
        /// <summary>
        /// Null or empty strings are stored as given, like every other property here.
        /// </summary>
        public string FolioFiscal
        {
            get
            {
                return folioFiscal;
            }
            set
            {
                folioFiscal = value;
            }
        }

    }
}
