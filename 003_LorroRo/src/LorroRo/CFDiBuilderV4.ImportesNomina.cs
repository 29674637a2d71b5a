/*
 * Small static selectors that each return one decimal amount from a payroll entity (incapacity,
 * deduction, other payment, taxed or exempt perception), and two matchers that decide whether a
 * customs DataRow belongs to a document row. Both matchers compare the article code as text. One
 * also compares the movement number, and the other compares the row's line number against the
 * customs movement number.
 */
using System;
using System.Data;
using LansaNix.Framework.CFDi.Business.Entity.Contract;


namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        private static decimal GetImporteIncapacidad(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaIncapacidad_v33 p) =>
            p.ImporteMonetario;

        private static decimal GetImporteDeduccion(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaDeduccionesDeduccion_v33 P) =>
            P.Importe;

        private static decimal GetImporteOtroPago(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaOtroPago P) =>
            P.Importe;

        private static decimal GetImporteGravado(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaPercepcionesPercepcion_v33 P) => P.ImporteGravado;
        private static decimal GetImporteExento(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaPercepcionesPercepcion_v33 P) => P.ImporteExento;
        private static decimal GetImporteDeduccionOtros(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaDeduccionesDeduccion_v33 P) => P.Importe;
        private static decimal GetImporteDeduccionTotal(LansaNix.Framework.CFDi.Business.Entity.Contract.NominaDeduccionesDeduccion_v33 P) => P.Importe;
        private sealed class AduanaPorMovimiento
        {
            public DataRow row;

            /// <summary>
            /// The cast unboxes row["NUM_MOV"] directly, so that column must hold a boxed short or
            /// the cast throws InvalidCastException. The customs row is read through
            /// Field&lt;short&gt; under the same rule.
            /// </summary>
            public bool Coincide(DataRow aduana) => aduana.Field<string>("COD1_ART") == this.row["COD1_ART"].ToString() && aduana.Field<short>("NUM_MOV") == (short)this.row["NUM_MOV"];
        }

        private sealed class AduanaPorRenglon
        {
            public DataRow row;

            /// <summary>
            /// NUM_REN goes through ToString and Convert.ToInt32, so it may be stored as any type
            /// whose text is an integer. For example, a NUM_REN of 3 matches a customs row whose
            /// NUM_MOV is 3 and whose COD1_ART is the same.
            /// </summary>
            public bool Coincide(DataRow aduana) => ((string)aduana.Field<string>("COD1_ART")) == this.row["COD1_ART"].ToString() && ((int)aduana.Field<short>("NUM_MOV")) == Convert.ToInt32(this.row["NUM_REN"].ToString());
        }
    }
}
