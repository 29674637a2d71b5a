/*
 * Models the payroll complement of a CFDi: employee and pay-period attributes on Nomina,
 * perceptions and deductions each as a list of items with gravado and exento totals, and optional
 * lists of incapacities and overtime. The types serialize through both DataContract and
 * XmlSerializer. Several optional attributes follow the XmlSerializer Specified convention, so a
 * caller must set the matching flag for them to be written. No total is computed from its items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    [KnownType(typeof(NominaPercepciones))]
    [KnownType(typeof(NominaDeducciones))]
    [KnownType(typeof(NominaIncapacidad))]
    [KnownType(typeof(NominaHorasExtra))]
    [KnownType(typeof(NominaHorasExtraTipoHoras))]
    public class Nomina : ComplementoCfdiBase, IComplementoCfdi
    {
        private string versionField;

        /// <summary>
        /// Presets Version to "1.1" for instances built in code or by XmlSerializer.
        /// DataContractSerializer skips constructors, so the required Version must be in its input.
        /// </summary>
        public Nomina()
        {
            this.versionField = "1.1";
        }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string Version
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
        /// Percepciones and Deducciones have no XML attribute, so XmlSerializer writes each as a
        /// child element named after the property and omits it when null.
        /// </summary>
        [DataMember]
        public NominaPercepciones Percepciones { get; set; }

        [DataMember]
        public NominaDeducciones Deducciones { get; set; }

        /// <summary>
        /// Without XmlArray, the list becomes a wrapper element Incapacidades holding items also
        /// named Incapacidades. HorasExtras below follows the same pattern.
        /// </summary>
        [XmlArrayItem(Type = typeof(NominaIncapacidad), ElementName = "Incapacidades")]
        [DataMember(IsRequired = false)]
        public List<NominaIncapacidad> Incapacidades { get; set; }

        [XmlArrayItem(Type = typeof(NominaHorasExtra), ElementName = "HorasExtras")]
        [DataMember(IsRequired = false)]
        public List<NominaHorasExtra> HorasExtras { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string RegistroPatronal { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string NumEmpleado { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public string CURP { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public int TipoRegimen { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string NumSeguridadSocial { get; set; }

        /// <summary>
        /// DataType date makes XmlSerializer write only the calendar date, as yyyy-MM-dd, and drop
        /// the time of day. The other period dates work the same way.
        /// </summary>
        [XmlAttribute(DataType = "date")]
        [DataMember(IsRequired = true)]
        public System.DateTime FechaPago { get; set; }

        [XmlAttribute(DataType = "date")]
        [DataMember(IsRequired = true)]
        public System.DateTime FechaInicialPago { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute(DataType = "date")]
        public System.DateTime FechaFinalPago { get; set; }

        /// <summary>
        /// Decimal, so a partial day such as 14.5 can be stated.
        /// </summary>
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal NumDiasPagados { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string Departamento { get; set; }

        /// <summary>
        /// Held as a string but mapped to the XML Schema integer type for XmlSerializer.
        /// </summary>
        [DataMember(IsRequired = true)]
        [XmlAttribute(DataType = "integer")]
        public string CLABE { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int Banco { get; set; }

        /// <summary>
        /// XmlSerializer writes Banco only when this flag is true, and sets the flag when reading
        /// finds the attribute. The flag defaults to false, so Banco is left out of XML unless the
        /// caller sets it. The data contract carries Banco regardless.
        /// </summary>
        [XmlIgnore]
        public bool BancoSpecified { get; set; }

        [XmlAttribute(DataType = "date")]
        [DataMember(IsRequired = true)]
        public System.DateTime FechaInicioRelLaboral { get; set; }

        /// <summary>
        /// Same Specified pairing for FechaInicioRelLaboral: unless this flag is set, the start
        /// date is not written to XML.
        /// </summary>
        [XmlIgnore]
        public bool FechaInicioRelLaboralSpecified { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int Antiguedad { get; set; }

        /// <summary>
        /// Controls whether Antiguedad is emitted. A value of 0 with the flag true is still
        /// written.
        /// </summary>
        [XmlIgnore]
        public bool AntiguedadSpecified { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string Puesto { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string TipoContrato { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string TipoJornada { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string PeriodicidadPago { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal SalarioBaseCotApor { get; set; }

        /// <summary>
        /// Gates SalarioBaseCotApor the same way. This flag is not a data member, so
        /// DataContractSerializer transfers the value but not the flag.
        /// </summary>
        [XmlIgnore()]
        public bool SalarioBaseCotAporSpecified { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int RiesgoPuesto { get; set; }

        /// <summary>
        /// Gates RiesgoPuesto in XML output.
        /// </summary>
        [XmlIgnore()]
        public bool RiesgoPuestoSpecified { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal SalarioDiarioIntegrado { get; set; }

        /// <summary>
        /// Gates SalarioDiarioIntegrado in XML output.
        /// </summary>
        [XmlIgnore()]
        public bool SalarioDiarioIntegradoSpecified { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public string PeriodoNomina { get; set; }
    }

    /// <summary>
    /// TotalGravado and TotalExento are stored as given and are not summed from the Percepcion
    /// items.
    /// </summary>
    [DataContract()]
    [KnownType(typeof(NominaPercepcionesPercepcion))]
    public class NominaPercepciones
    {
        /// <summary>
        /// Optional list, written as a wrapper element holding one Percepcion element per item.
        /// </summary>
        [XmlArrayItem(Type = typeof(NominaPercepcionesPercepcion), ElementName = "Percepcion")]
        [DataMember(IsRequired = false)]
        public List<NominaPercepcionesPercepcion> Percepcion { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalGravado { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalExento { get; set; }
    }

    [DataContract]
    public class NominaPercepcionesPercepcion
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int TipoPercepcion { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public string Clave { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public string Concepto { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal ImporteGravado { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public decimal ImporteExento { get; set; }
    }

    /// <summary>
    /// Mirrors NominaPercepciones for deductions, with the same wrapper-list layout and
    /// independently set totals.
    /// </summary>
    [DataContract]
    [KnownType(typeof(NominaDeduccionesDeduccion))]
    public class NominaDeducciones
    {
        [DataMember(IsRequired = false)]
        [XmlArrayItem(Type = typeof(NominaDeduccionesDeduccion), ElementName = "Deduccion")]
        public List<NominaDeduccionesDeduccion> Deduccion { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalGravado { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal TotalExento { get; set; }
    }

    [DataContract]
    public class NominaDeduccionesDeduccion
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int TipoDeduccion { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string Clave { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public string Concepto { get; set; }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public decimal ImporteGravado { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal ImporteExento { get; set; }
    }

    /// <summary>
    /// DiasIncapacidad is decimal, so fractional days can be represented. TipoIncapacidad is an
    /// integer code.
    /// </summary>
    [DataContract]
    public class NominaIncapacidad
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal DiasIncapacidad { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int TipoIncapacidad { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal Descuento { get; set; }
    }

    /// <summary>
    /// Every member is required in the data contract. TipoHoras is written as an attribute, and its
    /// type is also registered as a known type on Nomina.
    /// </summary>
    [DataContract]
    [KnownType(typeof(NominaHorasExtraTipoHoras))]
    public class NominaHorasExtra
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int Dias { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public NominaHorasExtraTipoHoras TipoHoras { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public int HorasExtra { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute()]
        public decimal ImportePagado { get; set; }
    }
}
