/*
 * Pairs a document Guid, its folio and the issuer RFC with a free-form Data string. With no
 * XmlRoot, XmlSerializer uses the class name as the root element.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [Serializable]
    [DataContract]
    public sealed class CFDiExtraRequest : Request
    {
        [DataMember]
        public Guid ComprobanteID
        {
            get;
            set;
        }

        [DataMember]
        public string FolioComprobante
        {
            get;
            set;
        }

        [DataMember]
        public string RFCEmisor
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
