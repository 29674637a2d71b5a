/*
 * Describes the document that a payment settles, for both serializers, as attributes carrying its
 * identifier, series, folio, currency, exchange rate, installment number and the balance before,
 * the amount paid and the balance left. RetencionP and TrasladoP model withheld and transferred
 * payment taxes for XmlSerializer only.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Documento que un complemento de pago salda total o parcialmente.
    /// </summary>
    [DataContract]
    public class DocumentoRelacionadoPago
    {
        [XmlAttribute]
        [DataMember]
        public Guid IdDocumento { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Serie { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Folio { get; set; }

        [XmlAttribute]
        [DataMember]
        public string Moneda { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal TipoCambio { get; set; }

        [XmlAttribute]
        [DataMember]
        public string MetodoDePago { get; set; }

        /// <summary>
        /// An int attribute is always written, so an unset installment number goes out as 0.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public int NumeroParcialidad { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImporteSaldoAnterior { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImportePagado { get; set; }

        [XmlAttribute]
        [DataMember]
        public decimal ImporteSaldoInsoluto { get; set; }
    }

    /// <summary>
    /// These two types carry no DataContract or DataMember, so they are shaped only for
    /// XmlSerializer, which writes each of their properties as an attribute.
    /// </summary>
    public class RetencionP
    {
        [XmlAttribute()]
        public string ImpuestoP { get; set; }

        [XmlAttribute()]
        public decimal ImporteP { get; set; }
    }

    public class TrasladoP
    {
        [XmlAttribute()]
        public decimal BaseP { get; set; }

        [XmlAttribute()]
        public string ImpuestoP { get; set; }

        [XmlAttribute()]
        public string TipoFactorP { get; set; }

        [XmlAttribute()]
        public decimal TasaOCuotaP { get; set; }

        [XmlAttribute()]
        public decimal ImporteP { get; set; }
    }
}
