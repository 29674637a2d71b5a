/*
 * Models the INE complement using XmlSerializer's Specified convention for optional values.
 * TipoComite, IdContabilidad and Ambito are written only when their matching Specified flag is
 * true. Reading XML sets the flag when the attribute is present.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Complemento INE: proceso, comité y entidades con sus contabilidades.
    /// </summary>
    [DataContract]
    public class ComplementoINE : ComplementoCfdiBase, IComplementoCfdi
    {
        [XmlAttribute]
        [DataMember]
        public string Version { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoProceso { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoComite { get; set; }

        /// <summary>
        /// The flags are XmlIgnore and not data members, so the data-contract serializer ignores
        /// them. It always sends TipoComite and IdContabilidad, and an unset IdContabilidad goes
        /// out as 0.
        /// </summary>
        [XmlIgnore]
        public bool TipoComiteSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public int IdContabilidad { get; set; }

        [XmlIgnore]
        public bool IdContabilidadSpecified { get; set; }

        /// <summary>
        /// Entities are written as repeated Entidad elements with no wrapper, and each entity's
        /// Contabilidad array is written the same way.
        /// </summary>
        [XmlElement("Entidad")]
        [DataMember]
        public INEEntidad[] Entidad { get; set; }
    }

    [DataContract]
    public class INEEntidad
    {
        [XmlAttribute]
        [DataMember]
        public string ClaveEntidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Ambito { get; set; }

        [XmlIgnore]
        public bool AmbitoSpecified { get; set; }

        [XmlElement("Contabilidad")]
        [DataMember]
        public INEEntidadContabilidad[] Contabilidad { get; set; }
    }

    [DataContract]
    public class INEEntidadContabilidad
    {
        [XmlAttribute]
        [DataMember]
        public int IdContabilidad { get; set; }
    }
}
