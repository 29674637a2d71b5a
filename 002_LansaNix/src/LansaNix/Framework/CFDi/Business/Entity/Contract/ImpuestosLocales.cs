/*
 * Carries the local-taxes complement of a CFDi: a version, the retained and transferred totals,
 * and optional itemized lists of each. The type is shared by DataContract and XmlSerializer
 * serialization. The totals are stored as given, and nothing here sums the list items into them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// With no XmlArray attribute, each list is written as a wrapper element named after its
    /// property, with items named RetencionesLocales or TrasladosLocales. A null list is left out.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ImpuestosLocalesTrasladosLocales))]
    [KnownType(typeof(ImpuestosLocalesRetencionesLocales))]
    public sealed class ImpuestosLocales : ComplementoCfdiBase, IComplementoCfdi
    {
        private string versionField;

        /// <summary>
        /// XmlSerializer runs this constructor before reading, so input with no version attribute
        /// keeps "1.0". DataContractSerializer does not run constructors, so the required version
        /// must be present in its data.
        /// </summary>
        public ImpuestosLocales()
        {
            this.versionField = "1.0";
        }

        /// <summary>
        /// Versión del Complemento del CFDi.
        /// </summary>
        /// <remarks>Obligatorio.</remarks>
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <summary>
        /// Total de impuestos retenidos.
        /// </summary>
        /// <remarks>Obligatorio.</remarks>
        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public decimal TotaldeRetenciones { get; set; }

        /// <summary>
        /// Total de impuestos trasladados.
        /// </summary>
        /// <remarks>Obligatorio.</remarks>
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotaldeTraslados { get; set; }

        /// <summary>
        /// Desglose de los impuestos locales retenidos.
        /// </summary>
        [XmlArrayItem(Type = typeof(ImpuestosLocalesRetencionesLocales), ElementName = "RetencionesLocales")]
        [DataMember(IsRequired = false)]
        public List<ImpuestosLocalesRetencionesLocales> RetencionesLocales { get; set; }

        /// <summary>
        /// Desglose de los impuestos locales trasladados.
        /// </summary>
        [XmlArrayItem(Type = typeof(ImpuestosLocalesTrasladosLocales), ElementName = "TrasladosLocales")]
        [DataMember(IsRequired = false)]
        public List<ImpuestosLocalesTrasladosLocales> TrasladosLocales { get; set; }
    }
}
