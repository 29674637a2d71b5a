/*
 * Extends CFDiRequest with payment method, account, the original fiscal folio with its date and
 * amount, place of issue, currency abbreviation, notes and a complement. It serializes under its
 * own root element and contract name, CFDiRequestV2.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{     
    /// <summary>
    /// Clase base del request de la petición de un CFDi.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "CFDiRequestV2")]
    [DataContract(Name = "CFDiRequestV2")]
    public class CFDiRequestV2 : CFDiRequest
    {
        [DataMember(IsRequired=true)]
        [XmlAttribute]
        public string FormaDePagoFactura { get; set; }

        [DataMember(IsRequired=false)]
        [XmlAttribute]
        public override String CondicionesDePago { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public String MetodoDePago { get; set; }

        [DataMember(IsRequired=false)]
        [XmlAttribute]
        public string NumeroCuentaPago { get; set; }

        [DataMember(IsRequired=false)]
        [XmlAttribute]
        public String FolioFiscalOriginal { get; set; }

        /// <summary>
        /// A DateTime is always serialized, so when it is not set this carries DateTime.MinValue.
        /// MontoFolioFiscalOriginal likewise goes out as 0.
        /// </summary>
        [DataMember(IsRequired=false)]
        [XmlAttribute]
        public DateTime FechaFolioFiscalOriginal { get; set; }

        [DataMember(IsRequired = false)]
        [XmlAttribute]
        public decimal MontoFolioFiscalOriginal { get; set; }

        [XmlAttribute]
        [DataMember(IsRequired = true)]
        public string LugarDeExpedicion 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// The XML attribute is named tipoMonedaAbrev with a lower-case t, and XmlSerializer
        /// matches names case-sensitively.
        /// </summary>
        [DataMember(IsRequired = false)]
        [XmlAttribute(AttributeName = "tipoMonedaAbrev")]
        public string TipoMonedaAbrev
        {
            get;
            set;
        }

        [XmlElement]
        [DataMember(IsRequired = false)]
        public string NotaFactura { get; set; }

        /// <summary>
        /// Each note becomes a NotaDeVenta child inside a NotaDeVentas element.
        /// </summary>
        [DataMember(IsRequired=false)]
        [XmlArrayItem(Type = typeof(string), ElementName = "NotaDeVenta")]
        public List<string> NotaDeVentas { get; set; }
    
        /// <summary>
        /// With IsNullable true, a null Complemento is written as an element marked xsi:nil rather
        /// than being dropped.
        /// </summary>
        [XmlElement(ElementName="Complemento",IsNullable=true)]
        [DataMember(IsRequired=false)]
        public Complemento Complemento { get; set; }
    }
}
