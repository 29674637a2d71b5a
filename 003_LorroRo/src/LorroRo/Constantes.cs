namespace LorroRo
{
    /// <summary>
    /// SAT catalog keys the advance note uses.
    /// </summary>
    internal static class Constantes
    {
        /// <summary>Tipo de comprobante: egreso.</summary>
        public const string EGRESO = "E";
        /// <summary>Forma de pago 30: aplicación de anticipos.</summary>
        public const string FormaPago30_AnticipoOtros = "30";
        public const string MetodoPagoPUE = "PUE";
        /// <summary>Tipo de relación 07: CFDI por aplicación de anticipo.</summary>
        public const string RelacionAnticipos = "07";
        /// <summary>Clave de unidad ACT: actividad.</summary>
        public const string ClaveUnidadDifACT = "ACT";
        public const string UnidadDifACT = "ACT";
    }
}
