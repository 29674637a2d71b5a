using System;
using System.IO;
using System.Linq;
using LorroRo;
using Xunit;

namespace CFDi.Tests
{
    public class WelreTorInvoiceTests
    {
        public WelreTorInvoiceTests()
        {
            Db.Reset();
            StandIn.Start();
        }

        [Fact]
        public void GeneraFacturaV3StampsTheAcceptedPreviewStoresTheUuidAndWritesTheXml()
        {
            // The file is deleted first so the checks below read the XML from this run.
            File.Delete("/tmp/cfdi/xml/FA00001.XML");
            var welreTor = new WelreTor(Db.Dsn, "");
            using (var ui = new Ui())
            {
                Assert.True(welreTor.GeneraFactura("v3", "FA00001", 1, "a@b.mx", true, false, 0, false));
                // Both previews shown during the job were accepted.
                Assert.Equal(new[] { "Vista Previa", "Vista Previa" }, ui.Forms.Select(f => f.Text));
            }
            string uuid = (string)Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FA00001' AND TIPO_COMPROBANTE = 1");
            Assert.Contains("UUID=\"" + uuid + "\"", welreTor.strRespuestaXML);
            Assert.Contains(uuid, File.ReadAllText("/tmp/cfdi/xml/FA00001.XML"));
        }

        [Fact]
        public void GeneraFacturaV2StampsItsInvoiceAsCfdi32()
        {
            var welreTor = new WelreTor(Db.Dsn, "");
            using (new Ui())
                Assert.True(welreTor.GeneraFactura("v2", "FA00003", 1, "a@b.mx", true, false, 0, false));
            // Passing "v2" must produce a version 3.2 document.
            Assert.Contains("Version=\"3.2\"", File.ReadAllText("/tmp/cfdi/xml/FA00003.XML"));
            Assert.NotNull(Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FA00003'"));
        }

        [Fact]
        public void AnInvoiceWhoseCustomerHasNoRfcStopsInTheValidatorAndStaysPending()
        {
            var welreTor = new WelreTor(Db.Dsn, "");
            using (var ui = new Ui())
            {
                // The validator stops the job before any preview opens. The folio is left in
                // tblFEPendientes with its mail list, and no UUID is stored anywhere.
                Assert.False(welreTor.GeneraFactura("v3", "FA00002", 1, "a@b.mx", true, false, 0, false));
                Assert.Equal("Falta el dato: Receptor: RFC.", ui.Messages[0]);
                Assert.Empty(ui.Forms);
            }
            Assert.Equal("a@b.mx", Db.Scalar("SELECT LISTAEMAIL FROM tblFEPendientes WHERE FOLIO = 'FA00002'"));
            Assert.Null(Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica"));
        }
    }
}
