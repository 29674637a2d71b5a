using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Complemento de nómina 1.2. Los campos ...Specified indican a XmlSerializer si el atributo opcional se escribe.
    /// </summary>
    [DataContract]
    public class NominaV2 : ComplementoCfdiBase, IComplementoCfdi
    {
        [XmlAttribute]
        [DataMember]
        public string TipoNomina { get; set; }

        [XmlAttribute(DataType = "date")]
        [DataMember]
        public System.DateTime FechaPago { get; set; }

        [XmlAttribute(DataType = "date")]
        [DataMember]
        public System.DateTime FechaInicialPago { get; set; }

        [XmlAttribute(DataType = "date")]
        [DataMember]
        public System.DateTime FechaFinalPago { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal NumDiasPagados { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalPercepciones { get; set; }

        [XmlIgnore]
        public bool TotalPercepcionesSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalDeducciones { get; set; }

        [XmlIgnore]
        public bool TotalDeduccionesSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalOtrosPagos { get; set; }

        [XmlIgnore]
        public bool TotalOtrosPagosSpecified { get; set; }

        [XmlElement]
        [DataMember]
        public NominaEmisor Emisor { get; set; }

        [XmlElement]
        [DataMember]
        public NominaReceptor Receptor { get; set; }

        [XmlElement]
        [DataMember]
        public NominaPercepciones_v33 Percepciones { get; set; }

        [XmlElement]
        [DataMember]
        public NominaDeducciones_v33 Deducciones { get; set; }

        [XmlElement("OtrosPagos")]
        [DataMember]
        public NominaOtroPago[] OtrosPagos { get; set; }

        [XmlElement("Incapacidades")]
        [DataMember]
        public NominaIncapacidad_v33[] Incapacidades { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PeriodoNomina { get; set; }
    }

    [DataContract]
    public class NominaEmisor
    {
        [XmlAttribute]
        [DataMember]
        public string Curp { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RegistroPatronal { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RfcPatronOrigen { get; set; }

        [XmlIgnore]
        [DataMember]
        public object EntidadSNCF { get; set; }
    }

    [DataContract]
    public class NominaReceptor
    {
        [XmlAttribute]
        [DataMember]
        public string Curp { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumSeguridadSocial { get; set; }

        [XmlAttribute]
        [DataMember]
        public System.DateTime FechaInicioRelLaboral { get; set; }

        [XmlIgnore]
        public bool FechaInicioRelLaboralSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Antigüedad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoContrato { get; set; }

        [XmlAttribute]
        [DataMember]
        public NominaReceptorSindicalizado Sindicalizado { get; set; }

        [XmlIgnore]
        public bool SindicalizadoSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoJornada { get; set; }

        [XmlIgnore]
        public bool TipoJornadaSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoRegimen { get; set; }

        [XmlAttribute]
        [DataMember]
        public string NumEmpleado { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Departamento { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Puesto { get; set; }

        [XmlAttribute]
        [DataMember]
        public string RiesgoPuesto { get; set; }

        [XmlIgnore]
        public bool RiesgoPuestoSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public string PeriodicidadPago { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Banco { get; set; }

        [XmlIgnore]
        public bool BancoSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public string CuentaBancaria { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal SalarioBaseCotApor { get; set; }

        [XmlIgnore]
        public bool SalarioBaseCotAporSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal SalarioDiarioIntegrado { get; set; }

        [XmlIgnore]
        public bool SalarioDiarioIntegradoSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public string ClaveEntFed { get; set; }

        [XmlIgnore]
        [DataMember]
        public object SubContratacion { get; set; }
    }

    [DataContract]
    public class NominaPercepciones_v33
    {
        [XmlElement("Percepcion")]
        [DataMember]
        public NominaPercepcionesPercepcion_v33[] Percepcion { get; set; }

        [XmlElement]
        [DataMember]
        public NominaPercepcionesJubilacionPensionRetiro JubilacionPensionRetiro { get; set; }

        [XmlIgnore]
        [DataMember]
        public object SeparacionIndemnizacion { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalSueldos { get; set; }

        [XmlIgnore]
        public bool TotalSueldosSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalSeparacionIndemnizacion { get; set; }

        [XmlIgnore]
        public bool TotalSeparacionIndemnizacionSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalJubilacionPensionRetiro { get; set; }

        [XmlIgnore]
        public bool TotalJubilacionPensionRetiroSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalGravado { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalExento { get; set; }
    }

    [DataContract]
    public class NominaPercepcionesPercepcion_v33
    {
        [XmlAttribute]
        [DataMember]
        public string TipoPercepcion { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Clave { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Concepto { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImporteGravado { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImporteExento { get; set; }

        [XmlIgnore]
        [DataMember]
        public object AccionesOTitulos { get; set; }

        [XmlElement("HorasExtra")]
        [DataMember]
        public NominaPercepcionesPercepcionHorasExtra[] HorasExtra { get; set; }
    }

    [DataContract]
    public class NominaPercepcionesPercepcionHorasExtra
    {
        [XmlAttribute]
        [DataMember]
        public int Dias { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoHoras { get; set; }

        [XmlAttribute]
        [DataMember]
        public int HorasExtra { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImportePagado { get; set; }
    }

    [DataContract]
    public class NominaPercepcionesJubilacionPensionRetiro
    {
        [XmlAttribute]
        [DataMember]
        public decimal TotalUnaExhibicion { get; set; }

        [XmlIgnore]
        public bool TotalUnaExhibicionSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalParcialidad { get; set; }

        [XmlIgnore]
        public bool TotalParcialidadSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal MontoDiario { get; set; }

        [XmlIgnore]
        public bool MontoDiarioSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal IngresoAcumulable { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal IngresoNoAcumulable { get; set; }
    }

    [DataContract]
    public class NominaDeducciones_v33
    {
        [XmlElement("Deduccion")]
        [DataMember]
        public NominaDeduccionesDeduccion_v33[] Deduccion { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalOtrasDeducciones { get; set; }

        [XmlIgnore]
        public bool TotalOtrasDeduccionesSpecified { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TotalImpuestosRetenidos { get; set; }

        [XmlIgnore]
        public bool TotalImpuestosRetenidosSpecified { get; set; }
    }

    [DataContract]
    public class NominaDeduccionesDeduccion_v33
    {
        [XmlAttribute]
        [DataMember]
        public string TipoDeduccion { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Clave { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Concepto { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal Importe { get; set; }
    }

    [DataContract]
    public class NominaOtroPago
    {
        [XmlAttribute]
        [DataMember]
        public string TipoOtroPago { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Clave { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Concepto { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal Importe { get; set; }

        [XmlElement]
        [DataMember]
        public NominaOtroPagoSubsidioAlEmpleo SubsidioAlEmpleo { get; set; }

        [XmlIgnore]
        [DataMember]
        public object CompensacionSaldosAFavor { get; set; }
    }

    [DataContract]
    public class NominaOtroPagoSubsidioAlEmpleo
    {
        [XmlAttribute]
        [DataMember]
        public decimal SubsidioCausado { get; set; }
    }

    [DataContract]
    public class NominaIncapacidad_v33
    {
        [XmlAttribute]
        [DataMember]
        public int DiasIncapacidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public string TipoIncapacidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImporteMonetario { get; set; }

        [XmlIgnore]
        public bool ImporteMonetarioSpecified { get; set; }
    }

    [DataContract(Name="NominaReceptorSindicalizado", Namespace="http://schemas.datacontract.org/2004/07/LansaNix.Framework.CFDi.Business.Entity.Contract")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum NominaReceptorSindicalizado
    {
        [EnumMember] Sí,
        [EnumMember] No
    }

    [DataContract(Name="NominaHorasExtraTipoHoras", Namespace="http://schemas.datacontract.org/2004/07/LansaNix.Framework.CFDi.Business.Entity.Contract")]
    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    public enum NominaHorasExtraTipoHoras
    {
        [EnumMember] Dobles,
        [EnumMember] Triples
    }
}
