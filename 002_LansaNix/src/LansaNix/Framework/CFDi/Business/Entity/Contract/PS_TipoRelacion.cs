/*
 * Maps three relation kinds to the XML codes "01" to "03", which XmlSerializer writes in place of
 * the member names.
 */
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    public enum PS_TipoRelacion
    {
        [XmlEnum("01")] NotaCredito = 0,
        [XmlEnum("02")] NotaDebido = 1,
        [XmlEnum("03")] Devolucion = 2
    }
}
