/*
 * Local transferred tax line with a tax name, rate and amount, each a required XML attribute. The
 * two decimals cannot be null, so an unset one is written as 0.
 */
#region USING DIRECTIVES

using System.Xml.Serialization;
using System.Runtime.Serialization;

#endregion USING DIRECTIVES
namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public class ImpuestosLocalesTrasladosLocales
    {
        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public string ImpLocTrasladado { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal TasadeTraslado { get; set; }

        [DataMember(IsRequired = true)]
        [XmlAttribute]
        public decimal Importe { get; set; }
    }
}
