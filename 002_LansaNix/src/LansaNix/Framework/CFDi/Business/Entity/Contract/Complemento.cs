/*
 * Wraps a list of complement nodes in one comprobante so that both DataContract and XmlSerializer
 * can carry concrete subtypes of ComplementoCfdiBase in it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// These KnownType and XmlInclude lists tell each serializer which concrete subtypes a
    /// Complementos entry may hold.
    /// </summary>
    [KnownType(typeof(NominaV2))]
    [KnownType(typeof(CartaPorteComplemento))]
    [XmlInclude(typeof(CartaPorteComplemento))]
    [DataContract]
    [KnownType(typeof(ComplementoCfdiBase))]
    [KnownType(typeof(ImpuestosLocales))]
    [KnownType(typeof(Nomina))]
    [KnownType(typeof(RecepcionPagos))]
    [XmlInclude(typeof(ComplementoCfdiBase))]
    [XmlInclude(typeof(ImpuestosLocales))]
    [XmlInclude(typeof(Nomina))]
    [XmlInclude(typeof(NominaV2))]
    [XmlInclude(typeof(RecepcionPagos))]
    [XmlInclude(typeof(ComplementoINE))]
    public sealed class Complemento
    {
        public Complemento()
        {
            // The list starts empty rather than null, so callers can add complements right after
            // construction.
            Complementos = new List<ComplementoCfdiBase>();
        }

        [DataMember]
        [XmlArrayItem("Complementos")]
        public List<ComplementoCfdiBase> Complementos { get; set; }

	}

}
