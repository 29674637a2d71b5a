using System;
using System.Configuration;
using System.IO;
using System.Linq;
using LorroRo;
using Xunit;

namespace CFDi.Tests
{
    /// <summary>
    /// GeneraTraslados takes its version from the address of the PSServiceUrl endpoint in the
    /// host's .config: these tests point it at the stand-in's cfdi40 address while they run.
    /// </summary>
    public class WelreTorTransferV4Tests : IDisposable
    {
        private readonly WelreTor welreTor;
        private readonly string config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;

        public WelreTorTransferV4Tests()
        {
            Db.Reset();
            StandIn.Start();
            // The whole file goes through plain text replacement, so every /cfdi33/ in it becomes
            // /cfdi40/, not only the endpoint's.
            File.WriteAllText(config, File.ReadAllText(config).Replace("/cfdi33/", "/cfdi40/"));
            welreTor = new WelreTor(Db.Dsn, "");
        }

        public void Dispose()
        {
            File.WriteAllText(config, File.ReadAllText(config).Replace("/cfdi40/", "/cfdi33/"));
        }

        [Fact]
        public void TransferV4StampsTheCartaPorteFromTheSampleRowsAndWarnsOfTheCertificateExpiry()
        {
            // The expiry is set ten days ahead. The message may therefore say 9 or 10 days, which
            // is why the pattern below accepts both.
            Db.Execute("UPDATE tblParametrosGenerales SET FE_VENCERT = CURDATE() + INTERVAL 10 DAY");
            using (var ui = new Ui())
            {
                // Stamped with the last argument false, the written XML has no CartaPorte. The
                // same folio stamped again with true overwrites the file, and the later checks
                // read that second version.
                Assert.True(welreTor.GeneraTraslados("v3", "TR00002", 9, "a@b.mx", 0, false), welreTor.strErrorMessage);
                Assert.DoesNotContain("CartaPorte", File.ReadAllText("/tmp/cfdi/xml/TR00002.XML"));

                Assert.True(welreTor.GeneraTraslados("v3", "TR00002", 9, "a@b.mx", 0, true), welreTor.strErrorMessage);
                // Distinct collapses repeated expiry warnings into one. Single then fails if any
                // other message box text appeared.
                Assert.Matches("^Faltan (9|10) días para el vencimiento de su certificado.$", ui.Messages.Distinct().Single());
            }
            string xml = File.ReadAllText("/tmp/cfdi/xml/TR00002.XML");
            Assert.Contains("xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\"", xml);
            Assert.Contains("TotalDistRec=\"230.5\"", xml);
            Assert.Contains("PlacaVM=\"NLE1234\"", xml);
            Assert.Contains("RFCFigura=\"PEMO800101AB2\"", xml);
            Assert.Contains("Descripcion=\"TORNILLO HEXAGONAL 1/4\" Cantidad=\"100\"", xml);
            Assert.Contains((string)Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'TR00002' AND TIPO_COMPROBANTE = 9"), xml);
        }

        [Fact]
        public void ATransferWhoseTruckIsNotRegisteredStopsWithTheMessage()
        {
            using (var ui = new Ui())
            {
                Assert.False(welreTor.GeneraTraslados("v3", "TR00003", 9, "a@b.mx", 0, true));
                // The unregistered truck shows up as an empty-table row error shown in a message
                // box. No stamp UUID is stored for the folio.
                Assert.Equal("There is no row at position 0.", ui.Messages.Single());
            }
            Assert.Null(Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'TR00003'"));
        }
    }
}
