using System.ServiceModel;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Not a data contract; values are plain integers, so keep existing numbers stable where stored
    /// or compared.
    /// </summary>
    public enum TipoDeDocumentos
    {
        /// <summary>
        /// Indica que el contenido se encuentra en un documento pdf
        /// </summary>
        PDF =0,
        /// <summary>
        /// Indica que el contenido se encuentra en un reporte de CrystalReport
        /// </summary>
        CrystalReport = 1,

        /// <summary>
        /// Indica que el contenido de la representación impresa es un HTML
        /// </summary>
        Html =2,
        /// <summary>
        /// Contenido en Word
        /// </summary>
        MSOfficeWord =3,
        /// <summary>
        /// Contenido en Excel
        /// </summary>
        MSOfficeExcel=4
    }
}
