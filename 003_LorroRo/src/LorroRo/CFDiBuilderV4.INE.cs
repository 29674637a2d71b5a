/*
 * Builds a CFDI version 4 invoice request for a folio and attaches an INE complement describing
 * one entity with one accounting entry. The invoice itself comes from GeneraFactura_PACIFIC, and
 * the INE data is then added to that request's complement list. A plain result-holder class is
 * also declared here.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        CFDiRequestV4 GeneraINE_PACIFIC(string strFacturaFolio, string strEmails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglozarIEPS)
        {
            CFDiRequestV4 CFDIReq = new CFDiRequestV4();
            // The request created just above is replaced by the one GeneraFactura_PACIFIC returns,
            // so only that result is extended and returned.
            CFDIReq = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, bDescuentoDesglosado, "", "", bImprimirNotasVenta, 
                integrarImptos,desglozarIEPS);
            LorroRo.Models.ParametrosGenerales GEN = Repository.GetEmpresaParametrosGenerales();
            string TipoAmbito = string.Empty;
            ComplementoINE INE = new ComplementoINE();
            INE.Version = "1.1";
            INE.TipoProceso = tipoProceso;
            INE.TipoComite = tipoComite;
            // An empty committee marks the value as not specified, and a zero accounting id on the
            // next lines does the same, so neither counts as present.
            INE.TipoComiteSpecified = (tipoComite.Equals(string.Empty) ? false : true);
            INE.IdContabilidad = idContabilidad;
            INE.IdContabilidadSpecified = (idContabilidad.Equals(0) ? false : true);
            INE.Entidad = new LansaNix.Framework.CFDi.Business.Entity.Contract.INEEntidad[1];
            INEEntidadContabilidad[] Contabilidad = new INEEntidadContabilidad[1];
            Contabilidad[0] = new INEEntidadContabilidad();
            Contabilidad[0].IdContabilidad = idContabilidad;
            // A null ambito becomes empty so the Equals checks below cannot throw, and trimming
            // makes an all-whitespace ambito count as absent.
            if (ambito == null)
                ambito = string.Empty;
            else
                ambito = ambito.Trim();

            INE.Entidad[0] = new INEEntidad();
            INE.Entidad[0].ClaveEntidad = claveEntidad;
            INE.Entidad[0].Ambito = (ambito.Equals(string.Empty) ? string.Empty : ambito);
            INE.Entidad[0].AmbitoSpecified = (ambito.Equals(string.Empty) ? false : true);
            INE.Entidad[0].Contabilidad = Contabilidad;

            //=====================================================================
            //  Se agrega el complemento INE al comprobante
            //=====================================================================
            Complemento CFDiComplemento = new Complemento();
            // An existing complement is kept, so INE is added alongside any complements the
            // invoice already carries.
            if (CFDIReq.Complemento == null)
                CFDIReq.Complemento = CFDiComplemento;

            CFDIReq.Complemento.Complementos.Add(INE);
            return CFDIReq;
        }
    }

    #region "Clases auxiliares"

    public class fnRetVal
    {
        public int EstatusOperacion { get; set; }
        public int EjercicioActual { get; set; }
        public String StartDate { get; set; }
        public int CantidadRegistros { get; set; }
        public String DescripcionEjercicio { get; set; }
        public string Error { get; set; }
    }
    #endregion
}
