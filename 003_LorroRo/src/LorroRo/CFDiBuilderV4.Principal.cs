using System;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    /// <summary>
    /// Main part of the CFDi 4.0 builder: its state, the entry points and the stamp flow that the
    /// pieces CFDiBuilderV4.*.cs feed.
    /// </summary>
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        private readonly string _connectionStringDSN;
        private readonly string _connectionStringAsistencia;
        private readonly DatabaseHelper _databaseHelper;
        private string activeDir = string.Empty;

        /// <summary>Set by an invoice that applies an advance: its advance note is issued next.</summary>
        public bool boolGenerarCFDIAnticipo;
        public string strAnticipos_FolioFactura;

        public CFDiBuilderV4(string connectionStringDSN, string connectionStringAsistencia)
            : base(connectionStringDSN, connectionStringAsistencia)
        {
            _connectionStringDSN = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
            _databaseHelper = new DatabaseHelper(connectionStringDSN, string.IsNullOrEmpty(connectionStringAsistencia) ? connectionStringDSN : connectionStringAsistencia);
            _cfDiValidatorV4 = new CFDiValidatorV4();
        }

        /// <summary>
        /// Issues the invoice (1), return (4) or charge/credit document of a folio as CFDi 4.0.
        /// </summary>
        public override bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado,
            byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            return Timbrar(strFacturaFolio, "0" + strTipoDocto, strEmails, true, () => GeneraFactura_PACIFIC(strFacturaFolio, "0" + strTipoDocto, strEmails,
                bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta, false, false));
        }

        /// <summary>
        /// Issues the transfer of a folio (type 9, totals 0) from tbltraslados with its goods and,
        /// with cartaPorte, the Carta Porte complement. metodoPago, when given, is the SAT method
        /// of payment; bOrigenDatos is not used.
        /// </summary>
        public bool GenerarTraslados(string strFacturaFolio, byte strTipoDocto, string strEmails, byte bOrigenDatos, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            return Timbrar(strFacturaFolio, "0" + strTipoDocto, strEmails, false, () => GeneraTraslados_PACIFIC(strFacturaFolio, "0" + strTipoDocto, strEmails,
                metodoPago, cuentaPago, cartaPorte));
        }

        /// <summary>
        /// Issues the payroll receipt of a person for a period; its folio is "person-period". The
        /// receipt is stamped without a preview and stored in tblRecibosEnc.
        /// </summary>
        public override bool GenerarNomina(string strPersona, string strPeriodo, string strEmails)
        {
            string folio = strPersona + "-" + strPeriodo;
            CFDiRequestV4 request = Construir(folio, "05", strEmails, () => GeneraNomina_PACIFIC(strPersona, strPeriodo, strEmails, folio), r => _cfDiValidatorV4.Execute(r, true), ref strErrorMessage);
            if (request == null)
                return false;
            CFDiBuilderResponse respuesta = Prefacturar(request, folio, "05", strEmails,
                pre => MostrarPrerecibo(strPersona, strPeriodo, pre, pre.FolioPrefactura, folio, request.Emisor.RFC));
            strRespuestaXML = respuesta.XmlResponse;
            strErrorMessage = respuesta.ErrorMessage;
            return respuesta.ProcesoExitoso;
        }

        /// <summary>
        /// Builds and validates a request, then pre-invoices, previews, seals, stamps and stores it
        /// and writes its QR image. A request that can't be built (the reason is shown) or
        /// validated is left pending.
        /// </summary>
        private bool Timbrar(string folio, string tipoDocto, string emails, bool validarTotales, Func<CFDiRequestV4> construir)
        {
            CFDiRequestV4 request = Construir(folio, tipoDocto, emails, construir, r => _cfDiValidatorV4.Execute(r, validarTotales), ref strErrorMessage);
            if (request == null)
                return false;
            CFDiBuilderResponse respuesta = Prefacturar(request, folio, tipoDocto, emails,
                pre => MostrarPrefactura(request.TipoDeComprobantePS, pre, pre.FolioPrefactura, folio, request.Emisor.RFC));
            if (respuesta.ProcesoExitoso)
                Generar_QRCodeImagen(folio);
            strRespuestaXML = respuesta.XmlResponse;
            strErrorMessage = respuesta.ErrorMessage;
            return respuesta.ProcesoExitoso;
        }
    }
}
