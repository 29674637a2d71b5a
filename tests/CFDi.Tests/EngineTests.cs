/*
 * Tests the CFDi engine end to end: licence activation, building pre-invoices for the V3 and V4
 * request types, sealing and stamping them, printing, cancelling, querying status, and the error
 * paths. xUnit builds a new instance for each test, so the constructor's StandIn.Start() runs
 * before every test. Stamp feeds a pre-invoice's CadenaOriginal and FolioPrefactura into a seal
 * and a stamping request, so a pre-invoice must exist before it can be stamped. The long test
 * depends on its call order: printing, cancelling and the acknowledgement act on the UUID stamped
 * earlier in that test.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using Xunit;

namespace CFDi.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The same issuer RFC goes into the Emisor, the stamping request and every later print,
        /// cancel and query call.
        /// </summary>
        private const string Rfc = "AAA010101AAA";

        public EngineTests()
        {
            StandIn.Start();
        }

        /// <summary>
        /// Each call builds a fresh object, so one test's changes cannot reach another.
        /// </summary>
        private static Emisor Emisor()
        {
            return new Emisor { RFC = Rfc, RazonSocial = "EMPRESA DE PRUEBA", RegimenesFiscales = new List<string> { "601" } };
        }

        private static CFDiRequestV3 RequestV3()
        {
            // The one concept gives Cantidad 1 × ValorUnitario 100 = Importe 100, which equals
            // SubTotal. Folio "FA100" is the value the test later looks for in the CadenaOriginal.
            return new CFDiRequestV3
            {
                Folio = "FA100", Serie = "A", FormaPago = "01", MetodoPago = c_MetodoPago.PUE, Moneda = "MXN", TipoDeComprobante = "I", LugarExpedicion = "64000",
                SubTotal = 100m, TotalFacturar = 116m, Emisor = Emisor(), Receptor = new ReceptorV3 { RFC = "XAXX010101000", RazonSocial = "PUBLICO EN GENERAL", UsoCFDi = "G03" },
                Conceptos = new List<ConceptoV33> { new ConceptoV33 { ClaveProdServ = "01010101", Cantidad = 1, ClaveDeUnidad = "H87", Unidad = "PZA", Descripcion = "ARTICULO", ValorUnitario = 100m, Importe = 100m } }
            };
        }

        /// <summary>
        /// Signs the original string with csd.cer, csd.key and the encrypted key password. It then
        /// stamps the result under the pre-invoice's FolioPrefactura and the given folio.
        /// </summary>
        private static CFDiTimbradoResponse Stamp(LansaNix.Framework.CFDi.Engine.CFDi cfdi, CFDiResponse pre, string folio)
        {
            string seal = cfdi.GenerarSello(pre.CadenaOriginal, CryptoTests.B64("csd.cer"), CryptoTests.B64("csd.key"), CryptoTests.EncryptedPassword(CryptoTests.KeyPassword));
            var request = new CFDiTimbradoRequest { CadenaOriginal = pre.CadenaOriginal, CertificadoDigital = CryptoTests.B64("csd.cer"), ComprobanteId = pre.FolioPrefactura, FolioFactura = folio, RfcEmisor = Rfc, SelloDigital = seal };
            OperationResult result;
            // Asserting success here makes a failed stamp fail the test at this line. Without it,
            // the failure would only show up as a bad cast or a null below.
            Assert.True(cfdi.GenerarFactura(request, StandIn.User, StandIn.PasswordB64, out result));
            return (CFDiTimbradoResponse)result;
        }

        /// <summary>
        /// A refused activation must leave the credit count at zero, while the count query itself
        /// still succeeds.
        /// </summary>
        [Fact]
        public void LicenceActivationIsRefusedAndTheCreditsAreZero()
        {
            var service = new ActivationService();
            OperationResult result;
            Assert.False(service.ActivarLicencia("abcd-1234", StandIn.User, StandIn.PasswordB64, Rfc, "1", "MATRIZ", "Central Standard Time (Mexico)", out result));
            Assert.Contains("no es válido", ((ErrorResponse)result).Mensaje);

            Assert.True(service.ConsultarFolios(StandIn.User, StandIn.PasswordB64, Rfc, out result));
            Assert.Equal(0, ((ActivationResponse)result).NumeroFolios);
        }

        [Fact]
        public void V3AndV4PreInvoicesAreStampedPrintedCancelledAndQueried()
        {
            var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
            OperationResult result;
            Assert.True(cfdi.GenerarPrefacturaV3(RequestV3(), StandIn.User, StandIn.PasswordB64, out result));
            var pre3 = (CFDiResponse)result;
            // The original string is pipe-delimited, so the folio shows up as its own field,
            // "|FA100|".
            Assert.Contains("|FA100|", pre3.CadenaOriginal);
            // The first four bytes "%PDF" are the PDF file header.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pre3.Documento, 0, 4));
            CFDiTimbradoResponse stamped3 = Stamp(cfdi, pre3, "100");
            // A seal asked for with another key is signed with that key, not with the first caller's.
            string cer = CryptoTests.B64("csd.cer"), pwd = CryptoTests.EncryptedPassword(CryptoTests.KeyPassword);
            Assert.NotEqual(cfdi.GenerarSello(pre3.CadenaOriginal, cer, CryptoTests.B64("csd.key"), pwd), cfdi.GenerarSello(pre3.CadenaOriginal, cer, CryptoTests.B64("otra.key"), pwd));
            // The root element's namespace tells V3 apart from V4 (compare the V4 check further
            // down).
            Assert.Equal("http://www.sat.gob.mx/cfd/3", stamped3.Factura.NamespaceURI);
            // The UUID in the response must match the UUID attribute of the first
            // TimbreFiscalDigital element in the stamped XML.
            Assert.Equal(stamped3.UUID, stamped3.Factura.GetElementsByTagName("tfd:TimbreFiscalDigital")[0].Attributes["UUID"].Value);

            // Fifty plus tax-free concept gives Importe 50 = SubTotal. The V4 receptor adds
            // DomicilioFiscalReceptor and RegimenFiscalReceptor, and the test checks the latter
            // later.
            var v4 = new CFDiRequestV4
            {
                Folio = "FA101", FormaPago = "01", MetodoPago = c_MetodoPago.PUE, Moneda = "MXN", TipoDeComprobante = "I", LugarExpedicion = "64000", SubTotal = 50m, TotalFacturar = 58m,
                Emisor = Emisor(), Receptor = new ReceptorV4 { RFC = "XAXX010101000", UsoCFDi = "S01", DomicilioFiscalReceptor = "64000", RegimenFiscalReceptor = "616" },
                Conceptos = new List<ConceptoV4> { new ConceptoV4 { ClaveProdServ = "01010101", Cantidad = 1, Descripcion = "SERVICIO", ValorUnitario = 50m, Importe = 50m, ObjetoImp = "02" } }
            };
            Assert.True(cfdi.GenerarPrefacturaV4(v4, StandIn.User, StandIn.PasswordB64, out result));
            CFDiTimbradoResponse stamped4 = Stamp(cfdi, (CFDiResponse)result, "101");
            Assert.Equal("http://www.sat.gob.mx/cfd/4", stamped4.Factura.NamespaceURI);
            Assert.Equal("616", stamped4.Factura["cfdi:Receptor"].GetAttribute("RegimenFiscalReceptor"));

            string error;
            // On success, error is string.Empty, not null. The PDF carries the UUID as ASCII text.
            byte[] pdf = cfdi.GenerarVersionImpresa(StandIn.User, StandIn.PasswordB64, Rfc, stamped4.UUID, "101", out error);
            Assert.Equal(string.Empty, error);
            Assert.Contains(stamped4.UUID, Encoding.ASCII.GetString(pdf));

            // This overload returns a response object. A null MensajeError on the first result
            // marks that UUID as cancelled.
            var cancel = (CFDiCancelacionResponse)cfdi.CancelarFactura(StandIn.User, StandIn.PasswordB64, Rfc, stamped4.UUID, "101", "pwd", new byte[1], new byte[1]);
            Assert.Null(cancel.Results[0].MensajeError);
            var status = (CFDiCancelacionResponse)cfdi.ConsultarEstatusComprobante(StandIn.User, StandIn.PasswordB64, Rfc, stamped4.UUID, null, null, null);
            Assert.Contains("<estado>Cancelado</estado>", status.Results[0].XmlRespuesta);

            // The acknowledgement is asked for only after the cancellation above.
            byte[] acuse = cfdi.GenerarVersionImpresaAcuse(StandIn.User, StandIn.PasswordB64, Rfc, stamped4.UUID, "101", out error);
            Assert.Equal(string.Empty, error);
            Assert.Contains("ACUSE DE CANCELACION", Encoding.ASCII.GetString(acuse));
            // A Base64 password that does not match yields null plus the exact CFDI-401 message.
            Assert.Null(cfdi.GenerarVersionImpresaAcuse(StandIn.User, FenveRex.Crypto.Utils.Base64Encode("otra"), Rfc, stamped4.UUID, "101", out error));
            Assert.Equal("CFDI-401 Usuario o contraseña incorrectos", error);
        }

        /// <summary>
        /// The methods report failure in different ways: false with an ErrorResponse, null with an
        /// error string, false with an error string, or a bare false.
        /// </summary>
        [Fact]
        public void AWrongPasswordAndAnUnknownUuidEndInTheErrorPathOfEachMethod()
        {
            var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
            OperationResult result;
            Assert.False(cfdi.GenerarPrefacturaV3(RequestV3(), StandIn.User, FenveRex.Crypto.Utils.Base64Encode("otra"), out result));
            Assert.Equal("CFDI-401", ((ErrorResponse)result).ErrorID);

            // A freshly generated Guid names no invoice stamped in this test.
            string unknown = Guid.NewGuid().ToString(), error;
            Assert.Null(cfdi.GenerarVersionImpresa(StandIn.User, StandIn.PasswordB64, Rfc, unknown, "1", out error));
            Assert.StartsWith("CFDI-602 ", error);
            // This CancelarFactura overload returns a bool and writes its message to the out
            // string.
            Assert.False(cfdi.CancelarFactura(StandIn.User, StandIn.PasswordB64, Rfc, unknown, "1", out error));
            Assert.StartsWith("CFDI-602 ", error);
            // ReenviarFactura gives only a bool, so false is the only thing that can be checked.
            Assert.False(cfdi.ReenviarFactura(StandIn.User, StandIn.PasswordB64, Rfc, unknown, "1", "a@b.mx"));
        }
    }
}
