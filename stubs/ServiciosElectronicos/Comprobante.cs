using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace ServiciosElectronicos
{
    /// <summary>
    /// The data of a pre-invoice request, the same for the four request versions.
    /// </summary>
    internal sealed class Comprobante
    {
        public string Version, Serie, Folio, FormaPago, MetodoPago, CondicionesDePago, Moneda, TipoDeComprobante, LugarExpedicion;
        public decimal SubTotal, Descuento, Total, TotalTrasladados;
        public string EmisorRfc, EmisorNombre, EmisorRegimen, ReceptorRfc, ReceptorNombre, UsoCFDI, ReceptorCP, ReceptorRegimen;
        public List<Partida> Conceptos = new List<Partida>();
        public List<ComplementoCfdiBase> Complementos = new List<ComplementoCfdiBase>();
        public ComprobanteCfdiRelacionados Relacionados;
        public DateTime Fecha = DateTime.Now;

        internal sealed class Partida
        {
            public string Clave, ClaveProdServ, ClaveUnidad, Unidad, Descripcion, ObjetoImp;
            public List<ImpuestoConcepto> Impuestos = new List<ImpuestoConcepto>();
            public decimal Cantidad, ValorUnitario, Importe, Descuento;
        }

        /// <summary>
        /// Reads a request of the version the header names; null when the two do not match.
        /// </summary>
        public static Comprobante Desde(Request request, int version)
        {
            var v4 = request as CFDiRequestV4;
            var v3 = request as CFDiRequestV3;
            var v1 = request as CFDiRequest;
            if (version == 4 && v4 != null)
                return Desde(v4);
            if (version == 3 && v3 != null)
                return Desde(v3);
            if ((version == 2 && v1 is CFDiRequestV2) || (version == 1 && v1 != null && !(v1 is CFDiRequestV2)))
                return Desde(v1);
            return null;
        }

        private static Comprobante Desde(CFDiRequest r)
        {
            var v2 = r as CFDiRequestV2;
            var c = new Comprobante
            {
                Version = "3.2", Serie = r.Serie, Folio = r.Folio,
                MetodoPago = v2 != null ? v2.MetodoDePago : null, CondicionesDePago = r.CondicionesDePago, Moneda = r.Moneda,
                TipoDeComprobante = r.TipoDeComprobante.ToString(), LugarExpedicion = v2 != null ? v2.LugarDeExpedicion : null,
                SubTotal = r.SubTotal, Total = r.TotalFacturar,
                Descuento = r.InformacionDeDescuento != null ? r.InformacionDeDescuento.TotalDescuento : 0,
                TotalTrasladados = r.Impuestos != null ? r.Impuestos.TotalImpuestosTransladados : 0
            };
            c.Emisor(r.Emisor);
            c.Receptor(r.Receptor, null);
            foreach (Concepto p in r.Conceptos ?? new List<Concepto>())
                c.Conceptos.Add(new Partida { Clave = p.Clave, ClaveProdServ = p.Clave, Unidad = p.Unidad, Descripcion = p.Descripcion, Cantidad = p.Cantidad, ValorUnitario = p.ValorUnitario, Importe = p.Importe, Descuento = p.Descuento });
            if (v2 != null && v2.Complemento != null) c.Complementos.AddRange(v2.Complemento.Complementos);
            return c;
        }

        private static Comprobante Desde(CFDiRequestV3 r)
        {
            var c = new Comprobante
            {
                Version = "3.3", Serie = r.Serie, Folio = r.Folio, FormaPago = r.FormaPago, MetodoPago = r.MetodoPago.ToString(),
                CondicionesDePago = r.CondicionesDePago, Moneda = r.Moneda, TipoDeComprobante = r.TipoDeComprobante, LugarExpedicion = r.LugarExpedicion,
                SubTotal = r.SubTotal, Total = r.TotalFacturar,
                Descuento = r.InformacionDeDescuento != null ? r.InformacionDeDescuento.TotalDescuento : 0,
                TotalTrasladados = r.Impuestos != null ? r.Impuestos.TotalImpuestosTrasladados : 0
            };
            c.Emisor(r.Emisor);
            c.Receptor(r.Receptor, r.Receptor);
            c.Relacionados = r.CfdiRelacionados;
            foreach (ConceptoV33 p in r.Conceptos ?? new List<ConceptoV33>())
                c.Conceptos.Add(Partida33(p));
            if (r.Complemento != null) c.Complementos.AddRange(r.Complemento.Complementos);
            return c;
        }

        private static Comprobante Desde(CFDiRequestV4 r)
        {
            var c = new Comprobante
            {
                Version = "4.0", Serie = r.Serie, Folio = r.Folio, FormaPago = r.FormaPago, MetodoPago = r.MetodoPago.ToString(),
                CondicionesDePago = r.CondicionesDePago, Moneda = r.Moneda, TipoDeComprobante = r.TipoDeComprobante, LugarExpedicion = r.LugarExpedicion,
                SubTotal = r.SubTotal, Total = r.TotalFacturar,
                Descuento = r.InformacionDeDescuento != null ? r.InformacionDeDescuento.TotalDescuento : 0,
                TotalTrasladados = r.Impuestos != null ? r.Impuestos.TotalImpuestosTrasladados : 0
            };
            c.Emisor(r.Emisor);
            c.Receptor(r.Receptor, r.Receptor);
            c.Relacionados = r.CfdiRelacionados;
            if (r.Receptor != null) { c.ReceptorCP = r.Receptor.DomicilioFiscalReceptor; c.ReceptorRegimen = r.Receptor.RegimenFiscalReceptor; }
            foreach (ConceptoV4 p in r.Conceptos ?? new List<ConceptoV4>())
            {
                Partida partida = Partida33(p);
                partida.ObjetoImp = p.ObjetoImp;
                c.Conceptos.Add(partida);
            }
            if (r.Complemento != null) c.Complementos.AddRange(r.Complemento.Complementos);
            return c;
        }

        private static Partida Partida33(ConceptoV33 p)
        {
            return new Partida { Clave = p.Clave, ClaveProdServ = p.ClaveProdServ, ClaveUnidad = p.ClaveDeUnidad, Unidad = p.Unidad, Descripcion = p.Descripcion, Cantidad = p.Cantidad,
                ValorUnitario = p.ValorUnitario, Importe = p.Importe, Descuento = p.Descuento, Impuestos = p.Impuestos ?? new List<ImpuestoConcepto>() };
        }

        private void Emisor(Emisor e)
        {
            if (e == null) return;
            EmisorRfc = e.RFC;
            EmisorNombre = e.RazonSocial;
            EmisorRegimen = e.RegimenesFiscales != null ? e.RegimenesFiscales.FirstOrDefault() : null;
        }

        private void Receptor(Receptor r, ReceptorV3 v3)
        {
            if (r == null) return;
            ReceptorRfc = r.RFC;
            ReceptorNombre = r.RazonSocial;
            UsoCFDI = v3 != null ? v3.UsoCFDi : null;
        }

        /// <summary>
        /// The cadena original: the data of the comprobante in a fixed order, between "||".
        /// </summary>
        public string CadenaOriginal()
        {
            var campos = new List<string> { Version, Serie, Folio, Fecha.ToString("yyyy-MM-ddTHH:mm:ss"), FormaPago, Importe(SubTotal), Importe(Descuento), Moneda,
                Importe(Total), TipoDeComprobante, MetodoPago, LugarExpedicion, EmisorRfc, EmisorNombre, EmisorRegimen, ReceptorRfc, ReceptorNombre, ReceptorCP, ReceptorRegimen, UsoCFDI };
            foreach (Partida p in Conceptos)
                campos.AddRange(new[] { p.ClaveProdServ, Importe(p.Cantidad), p.ClaveUnidad, p.Unidad, p.Descripcion, Importe(p.ValorUnitario), Importe(p.Importe), p.ObjetoImp });
            return "||" + string.Join("|", campos.Where(campo => !string.IsNullOrEmpty(campo)).Select(campo => campo.Trim())) + "||";
        }

        public static string Importe(decimal valor)
        {
            return valor.ToString("0.00####", CultureInfo.InvariantCulture);
        }
    }
}
