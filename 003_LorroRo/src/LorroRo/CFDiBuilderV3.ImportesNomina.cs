/*
 * Private static one-line readers, each returning one decimal amount from a payroll incapacity,
 * deduction, other-payment or perception item.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        #region Nómina

        private static decimal ImporteMonetario(NominaIncapacidad_v33 p) => p.ImporteMonetario;


        private static decimal Importe(NominaDeduccionesDeduccion_v33 P) => P.Importe;

        private static decimal Importe(NominaOtroPago P) => P.Importe;

        /// <summary>
        /// A perception's taxed and exempt amounts sit in separate fields, so each gets its own
        /// reader.
        /// </summary>
        private static decimal ImporteGravado(NominaPercepcionesPercepcion_v33 P) => P.ImporteGravado;

        private static decimal ImporteExento(NominaPercepcionesPercepcion_v33 P) => P.ImporteExento;


        /// <summary>
        /// Reads the same Importe field as the deduction Importe reader above, as does
        /// ImporteDeduccionTerciario.
        /// </summary>
        private static decimal ImporteDeduccionSecundario(NominaDeduccionesDeduccion_v33 P) => P.Importe;


        private static decimal ImporteDeduccionTerciario(NominaDeduccionesDeduccion_v33 P) => P.Importe;



        #endregion
    }
}
