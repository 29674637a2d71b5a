/*
 * Checks that the CFDi contract types survive a DataContractSerializer write-and-read while typed
 * only as their base class. Each request placed in an OperationRequest, and each result placed in
 * an OperationResponse, must come back as its own derived type. RoundTrip serializes for the
 * declared outer type, so the derived types, and the complements nested in the V3 request, must be
 * known to the contract. Later assertions read back chosen fields, including two enum values that
 * come back under other member names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using Xunit;

namespace CFDi.Tests
{
    public class ContractsTests
    {
        private static T RoundTrip<T>(T value)
        {
            // The serializer is built for the declared type T, not for the value's runtime type. A
            // derived type nested under a base-typed member is therefore written only if the
            // contract knows it; otherwise WriteObject throws a SerializationException and the
            // test fails.
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinds to the start of what WriteObject wrote; without it, ReadObject would
                // begin at the end of the stream and find no object.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void EveryRequestAndResultTravelsAsTheBaseTypeTheEngineDeclares()
        {
            var complemento = new Complemento();
            complemento.Complementos.Add(new NominaV2 { TipoNomina = "O", Receptor = new NominaReceptor { Sindicalizado = NominaReceptorSindicalizado.No } });
            complemento.Complementos.Add(new ComplementoINE { TipoProceso = "Ordinario", Entidad = new[] { new INEEntidad { ClaveEntidad = "JAL" } } });
            complemento.Complementos.Add(new CartaPorteComplemento { Version = "2.0", Ubicaciones = new List<UbicacionTraslado> { new UbicacionTraslado { IdUbicacion = "OR000001" } } });
            complemento.Complementos.Add(new RecepcionPagos { FormaPago = "03", DocumentoRelacionado = new List<DocumentoRelacionadoPago> { new DocumentoRelacionadoPago { Folio = "F1" } } });
            complemento.Complementos.Add(new ImpuestosLocales { RetencionesLocales = new List<ImpuestosLocalesRetencionesLocales> { new ImpuestosLocalesRetencionesLocales { ImpLocRetenido = "ISH" } } });

            var requests = new Request[]
            {
                new CFDiRequestV2 { Folio = "A1", TipoDeComprobante = TipoComprobante.ingreso, FormaDePago = FormaPago.PagoEnUnaSolaExhibicion, Receptor = new Receptor { RFC = "XAXX010101000" }, Conceptos = new List<Concepto> { new Concepto { Cantidad = 2 } } },
                new CFDiRequestV3 { Folio = "A2", TipoDeComprobantePS = TipoComprobante.NotaAnticipo, MetodoPago = c_MetodoPago.NA, Receptor = new ReceptorV3 { UsoCFDi = "G03" }, Complemento = complemento,
                    Conceptos = new List<ConceptoV33> { new ConceptoV33 { ClaveProdServ = "01010101", Impuestos = new List<ImpuestoConcepto> { new ImpuestoConcepto { Tipo = TipoImpuestos.Traslado, Tasa = 0.16m } } } },
                    Impuestos = new ComprobanteImpuestos { Traslados = new[] { new ComprobanteImpuestosTraslado { Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA } } },
                    CfdiRelacionados = new ComprobanteCfdiRelacionados { TipoRelacion = "07", CfdiRelacionado = new[] { new ComprobanteCfdiRelacionadosCfdiRelacionado { UUID = "U1" } } } },
                new CFDiRequestV4 { Folio = "A3", TipoDeComprobantePS = TipoComprobante.FacturaTraslado, Receptor = new ReceptorV4 { RegimenFiscalReceptor = "601" }, Conceptos = new List<ConceptoV4> { new ConceptoV4 { ObjetoImp = "02" } } },
                new CFDiTimbradoRequest { ComprobanteId = "P1", SelloDigital = "sello" },
                new ActivationRequest { SerialKey = "K1", Password = new byte[] { 1, 2 } },
                new CFDiExtraRequest { ComprobanteID = Guid.NewGuid(), Data = "PDF" },
                new CFDiCancelacionRequest { UUIDs = new List<Guid> { Guid.NewGuid() }, MotivoCancelCfdi = "02" },
                new CFDiCancelacionNuevoEsquemaRequest { UUIDs = new List<Guid> { Guid.NewGuid() }, UUIDRespuestas = new List<string> { "A" } },
                new ConsultaReactivacionUUIDRequest { UUID = "U2" }
            };
            foreach (var request in requests)
            {
                // Every request goes under the same header, so the Action check only shows that
                // the header survives alongside each request type.
                var sent = new OperationRequest { DataOperation = new OperationHeader { Action = Operacion.GenerarPrefactura, Version = 3, UserName = "u" }, RequestData = request };
                var received = RoundTrip(sent);
                Assert.IsType(request.GetType(), received.RequestData);
                Assert.Equal(Operacion.GenerarPrefactura, received.DataOperation.Action);
            }
            // Serializes requests[1], the CFDiRequestV3, again under a default header so that the
            // fields inside it can be checked, not just its type.
            var v3 = (CFDiRequestV3)RoundTrip(new OperationRequest { DataOperation = new OperationHeader(), RequestData = requests[1] }).RequestData;
            // The request was built with NotaAnticipo yet must read back as AplicacionAnticipo,
            // just as Traslado must read back as Transladados below; the test pins the second
            // member of each pair as the one that returns.
            Assert.Equal(TipoComprobante.AplicacionAnticipo, v3.TipoDeComprobantePS);
            // All five complements of different types added to Complemento.Complementos must still
            // be in the list after the round trip.
            Assert.Equal(5, v3.Complemento.Complementos.Count);
            Assert.Equal(TipoImpuestos.Transladados, v3.Conceptos[0].Impuestos[0].Tipo);
            Assert.Equal("U1", v3.CfdiRelacionados.CfdiRelacionado[0].UUID);

            // The stamped invoice travels as an XmlElement; reading its Folio attribute after the
            // round trip shows that the element's content survives, not only the response type.
            var factura = new XmlDocument();
            factura.LoadXml("<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Folio=\"7\"/>");
            var results = new OperationResult[]
            {
                new CFDiResponse { FolioPrefactura = "P1", TipoDeEmisor = TipoEmisor.PAC, Documento = new byte[] { 37 } },
                new CFDiTimbradoResponse { UUID = "U3", Factura = factura.DocumentElement, FechaFactura = DateTime.Now },
                new CFDiExtraResponse { EstatusOperacion = true, Data = "x" },
                new ActivationResponse { NumeroFolios = 10 },
                new ErrorResponse { ErrorID = "E1", Mensaje = "m" },
                new CFDiCancelacionResponse { Results = new List<CFDiCanceladoResult> { new CFDiCanceladoResult { XmlRespuesta = "<a/>" } } },
                new ConsultaReactivacionUUIDResponse { Results = new ConsultaReactivacionUUIDResult { CodigoError = 0, FolioInterno = "NV1" } }
            };
            // Each result sits under OperationResponse.Result, which is typed as OperationResult,
            // and must come back with its own runtime type.
            foreach (var result in results)
                Assert.IsType(result.GetType(), RoundTrip(new OperationResponse { Result = result }).Result);
            var timbrado = (CFDiTimbradoResponse)RoundTrip(new OperationResponse { Result = results[1] }).Result;
            Assert.Equal("7", timbrado.Factura.GetAttribute("Folio"));
        }
    }
}
