using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{   
    /// <summary>
    /// Adds a success flag and a free-form Data string to OperationResult. A bool is always
    /// serialized, so an unset flag reads as false.
    /// </summary>
    [DataContract]
    public sealed class CFDiExtraResponse : OperationResult
    {
        [DataMember]
        public Boolean EstatusOperacion
        {
            get;
            set;
        }

        [DataMember]
        public string Data
        {
            get;
            set;
        }
    }
}
