/*
 * Data-contract enum of the codes PUE, PPD and NA, which travel by member name.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [DataContract]
    public enum c_MetodoPago
    {
        [EnumMember]PUE = 0,
        [EnumMember]PPD =1,
        [EnumMember]NA = 2
    }
}
