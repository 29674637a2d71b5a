/*
 * Tests of the LorroRo base layer: Repository reads and writes, CacheFacturacion lookups and when
 * they reload, the CFDiValidatorV3 required-field check, the sealing and stamping done by the
 * CFDiBuilder base class, and the image QRGenerator writes. xUnit builds a new instance for each
 * test, so the constructor runs Db.Reset and then StandIn.Start before every test. No test depends
 * on rows another test left behind. The builder test takes its preview from the engine's
 * GenerarPrefacturaV3 and reaches MostrarPrefactura through the private Builder subclass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo;
using Xunit;

namespace CFDi.Tests
{
    public class LorroRoBaseTests
    {
        /// <summary>
        /// A stamped 3.3 comprobante with a TimbreFiscalDigital complement. Its totals agree:
        /// SubTotal 100.00 minus Descuento 5.00 plus 15.20 of transferred taxes gives Total 110.20,
        /// the value the repository test later expects in TOT_DOC.
        /// </summary>
        private const string Stamped = "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" " +
            "Version=\"3.3\" Folio=\"9001\" Sello=\"SELLO\" NoCertificado=\"30001000000400002434\" SubTotal=\"100.00\" Descuento=\"5.00\" Total=\"110.20\" " +
            "MetodoPago=\"PUE\" FormaPago=\"01\"><cfdi:Impuestos TotalImpuestosTrasladados=\"15.20\"/><cfdi:Complemento><tfd:TimbreFiscalDigital " +
            "UUID=\"6F1D2C3B-0A1B-4C5D-8E9F-001122334455\" FechaTimbrado=\"2026-12-13T10:00:00\" SelloSAT=\"SAT\" NoCertificadoSAT=\"00001000000500000001\"/>" +
            "</cfdi:Complemento></cfdi:Comprobante>";

        public LorroRoBaseTests()
        {
            Db.Reset();
            StandIn.Start();
        }

        [Fact]
        public void RepositoryReadsParametersStoresAStampAndKeepsPendingInvoices()
        {
            var repository = new Repository(Db.Dsn, "");
            var parametros = repository.GetEmpresaParametrosGenerales();
            Assert.Equal("PRUEBA", parametros.FacturaElectronicaUsuario);
            // One GetEmpresaParametrosGenerales call returns both the stamping user and the
            // certificate expiry, so this checks a text column and a date column together.
            Assert.Equal(new DateTime(2036, 12, 10), parametros.CertificadoFechaVencimiento);

            // The header row has to exist before the stamp is stored. Its placeholder totals of 1
            // are replaced: TOT_DOC is expected to read 110.2 afterwards, taken from the Total
            // attribute of Stamped.
            Db.Execute("INSERT INTO tblFacturasEnc (FOLIO_FAC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC) VALUES ('FT9001', 'C001', 1, 1, 1)");
            // Storing the stamped XML with its cadena original has three effects checked below:
            // the UUID can be found by folio, the header total is updated, and the XML is written
            // to a file named after the folio.
            Assert.True(repository.GuardaEnTblFacturaElectronicaDesdeBroker(Stamped, "||cadena||", TipoComprobante.factura, "FT9001"));
            // The type is passed as the string "1" when reading back the invoice stored with
            // TipoComprobante.factura.
            Assert.Equal("6F1D2C3B-0A1B-4C5D-8E9F-001122334455", repository.ObtenerUUIDFactura("FT9001", "1"));
            Assert.Equal(110.2m, Convert.ToDecimal(Db.Scalar("SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = 'FT9001'")));
            Assert.True(File.Exists("/tmp/cfdi/xml/FT9001.XML"));

            repository.GuardaEntblFEPendientes("FT9002", "01", "a@b.mx", "Sin conexión");
            Assert.Equal("1", Db.Scalar("SELECT TIPO FROM tblFEPendientes WHERE FOLIO = 'FT9002'"));
            // The count must fall to zero, so deleting by folio removes the only pending row that
            // GuardaEntblFEPendientes added.
            repository.EliminarFacturaPendiente("FT9002");
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblFEPendientes")));
        }

        [Fact]
        public void CacheReturnsTheCredentialsAndTheCsd()
        {
            // The credentials come back as a pair: the stamping user as Key and the Base64
            // password as Value.
            var credenciales = CacheFacturacion.CredencialesFactura(Db.Dsn, "System.Data.Odbc");
            Assert.Equal("PRUEBA", credenciales.Key);
            Assert.Equal(StandIn.PasswordB64, credenciales.Value);
            // The CSD comes back as a dictionary whose "Certificado" and "LlavePrivada" entries
            // hold the Base64 of the csd.cer and csd.key test files.
            var csd = CacheFacturacion.ObtenerInfoCSD(Db.Dsn, "System.Data.Odbc");
            Assert.Equal(CryptoTests.B64("csd.cer"), csd["Certificado"]);
            Assert.Equal(CryptoTests.B64("csd.key"), csd["LlavePrivada"]);

            // Another connection string, whichever entry point sees it first, reloads the emitter too.
            CacheFacturacion.ObtenerEmisor(Db.Dsn, "System.Data.Odbc", "1");
            // The emitter was just loaded under Db.Dsn and is now renamed only in the table.
            // Reading OTRA EMPRESA below therefore shows that the data was read again and not
            // served from the copy loaded earlier.
            Db.Execute("UPDATE tblEmpresa SET NOM_EMP = 'OTRA EMPRESA'");
            CacheFacturacion.CredencialesFactura("Dsn=cfdi;", "System.Data.Odbc");
            Assert.Equal("OTRA EMPRESA", CacheFacturacion.ObtenerEmisor("Dsn=cfdi;", "System.Data.Odbc", "1").RazonSocial);
            // An emitter whose certificate could not be read is not kept.
            Db.Execute("UPDATE tblParametrosGenerales SET FE_CERTIFICADO = NULL");
            Assert.ThrowsAny<Exception>(() => CacheFacturacion.ObtenerEmisor(Db.Dsn, "System.Data.Odbc", "1"));
            Db.Reset();
            // A fresh certificate after Db.Reset shows that the failed load above left nothing
            // behind that this call would return.
            Assert.NotNull(CacheFacturacion.ObtenerEmisor(Db.Dsn, "System.Data.Odbc", "1").CertificadoDigital);
        }

        [Fact]
        public void ValidatorStopsARequestWithoutReceiverRfcAndPassesACompleteOne()
        {
            // The factory builds requests that differ only in the receiver RFC, so the two Execute
            // calls isolate that one required field. Every other required field is filled in.
            Func<string, CFDiRequestV3> request = rfc => new CFDiRequestV3
            {
                Folio = "1", FormaDePagoFactura = "01", CondicionesDePago = "CONTADO", MetodoDePago = "PUE", NumeroCuentaPago = "NO IDENTIFICADO", SubTotal = 1, TotalFacturar = 1.16m,
                Emisor = new Emisor { RFC = "AAA010101AAA", RazonSocial = "EMPRESA", RegimenesFiscales = new List<string> { "601" },
                    DomicilioFiscal = new DomicilioFiscal { Calle = "C", NumeroExterior = "1", Colonia = "C", CodigoPostal = "64000", Localidad = "L", Ciudad = "C", EntidadFederativa = "E", Pais = "MEX" } },
                Receptor = new ReceptorV3 { RFC = rfc, RazonSocial = "CLIENTE" },
                Conceptos = new List<ConceptoV33> { new ConceptoV33 { Clave = "A1", Unidad = "PZA", Descripcion = "ARTICULO" } }
            };
            // Both validations share one ui. The passing run leaves ui.Messages empty, so the
            // failing run's message is its first entry.
            using (var ui = new Ui())
            {
                Assert.True(new CFDiValidatorV3().Execute(request("CNO100101AB1")));
                Assert.Empty(ui.Messages);
                Assert.False(new CFDiValidatorV3().Execute(request("")));
                Assert.Equal("Falta el dato: Receptor: RFC.", ui.Messages[0]);
            }
        }

        /// <summary>
        /// Generar and GenerarNomina are overridden to return false. Only Timbrar is used, and it
        /// forwards a preview to MostrarPrefactura.
        /// </summary>
        private sealed class Builder : CFDiBuilder
        {
            public Builder() : base(Db.Dsn, "") { }
            public override bool Generar(string a, byte b, string c, bool d, bool e, byte f, string g, string h, bool i) { return false; }
            public override bool GenerarNomina(string a, string b, string c) { return false; }
            public LorroRo.Models.CFDiBuilderResponse Timbrar(CFDiResponse pre, string folio)
            {
                return MostrarPrefactura(TipoComprobante.factura, pre, pre.FolioPrefactura, folio, "AAA010101AAA", true);
            }
        }

        [Fact]
        public void TheBaseBuilderSealsTheCadenaOriginalWithTheCsdAndHasItStamped()
        {
            // One concept of 10 with a total of 11.6, which is 1.6 over the subtotal of 10.
            var request = new CFDiRequestV3
            {
                Folio = "FT9003", FormaPago = "01", MetodoPago = c_MetodoPago.PUE, Moneda = "MXN", TipoDeComprobante = "I", SubTotal = 10m, TotalFacturar = 11.6m,
                Emisor = new Emisor { RFC = "AAA010101AAA", RazonSocial = "EMPRESA DE PRUEBA SA DE CV" }, Receptor = new ReceptorV3 { RFC = "CNO100101AB1", UsoCFDi = "G03" },
                Conceptos = new List<ConceptoV33> { new ConceptoV33 { ClaveProdServ = "01010101", Cantidad = 1, Descripcion = "ARTICULO", ValorUnitario = 10m, Importe = 10m } }
            };
            OperationResult result;
            // The preview comes back through the out OperationResult and is cast to CFDiResponse.
            // The cast throws if any other type comes back.
            Assert.True(new LansaNix.Framework.CFDi.Engine.CFDi().GenerarPrefacturaV3(request, StandIn.User, StandIn.PasswordB64, out result));
            var pre = (CFDiResponse)result;
            // The header row is inserted after the preview and before Timbrar, so the stamped UUID
            // can afterwards be found under FT9003.
            Db.Execute("INSERT INTO tblFacturasEnc (FOLIO_FAC, COD_CLI) VALUES ('FT9003', 'C001')");

            LorroRo.Models.CFDiBuilderResponse response;
            using (var ui = new Ui())
                response = new Builder().Timbrar(pre, "FT9003");

            Assert.True(response.ProcesoExitoso, response.ErrorMessage);
            var factura = new XmlDocument();
            factura.LoadXml(response.XmlResponse);
            // The cast relies on PublicKey.Key returning an RSACryptoServiceProvider for an RSA
            // certificate, as it does on .NET Framework.
            var rsa = (RSACryptoServiceProvider)new X509Certificate2(CryptoTests.Data("csd.cer")).PublicKey.Key;
            // Sello must verify as an RSA signature with SHA-256 over the UTF-8 bytes of the
            // preview's cadena original. That proves the builder signed exactly that string with
            // the private key that pairs with csd.cer.
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(pre.CadenaOriginal), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(factura.DocumentElement.GetAttribute("Sello"))));
            Assert.NotNull(new Repository(Db.Dsn, "").ObtenerUUIDFactura("FT9003", "1"));
        }

        [Fact]
        public void QrGeneratorWritesTheSymbolOfItsData()
        {
            string path = Path.Combine(Path.GetTempPath(), "qr-test.jpg");
            new QRGenerator().GenerateAndSaveDisk("?re={AAA010101AAA}&rr={CNO100101AB1}&tt={116.00}&id={6F1D2C3B}", path);
            using (var image = new Bitmap(path))
            {
                // (45 + 8) * 3 is 159 pixels of width.
                Assert.Equal((45 + 8) * 3, image.Width);
                // Decoding with ZXing and comparing against the input string proves the image
                // carries exactly the data it was given.
                var reader = new ZXing.BarcodeReader();
                Assert.Equal("?re={AAA010101AAA}&rr={CNO100101AB1}&tt={116.00}&id={6F1D2C3B}", reader.Decode(image).Text);
            }
        }
    }
}
