/*
 * Abstract base for the complement types; its KnownType list lets DataContract serialization
 * resolve the listed subtypes wherever this base type is declared.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [KnownType(typeof(NominaV2))]
    [KnownType(typeof(ComplementoCfdiBase))]
    [KnownType(typeof(ImpuestosLocales))]
    [KnownType(typeof(Nomina))]
    [KnownType(typeof(ComplementoINE))]
    [KnownType(typeof(RecepcionPagos))]
    [KnownType(typeof(CartaPorteComplemento))]
    [DataContract]
    public abstract class ComplementoCfdiBase : IComplementoCfdi
    {
        /// <summary>
        /// Protected, so only subclasses create instances.
        /// </summary>
        protected ComplementoCfdiBase()
        {
        }
    }
}
