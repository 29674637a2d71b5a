/*
 * Runs WelreTor.GeneraFactura end to end for a v3 invoice, for three v2 documents and for a
 * customer without an RFC. Each test checks the effects: the UUID row in tblFacturaElectronica,
 * the XML file per folio, what ui records, and the pending queue. The constructor resets the same
 * way before every test.
 */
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
            // File.Delete does nothing when the file is missing, and removing it first means the
            // later read proves this run wrote it.
            File.Delete("/tmp/cfdi/xml/FA00001.XML");
            var welreTor = new WelreTor(Db.Dsn, "");
            using (var ui = new Ui())
            {
                Assert.True(welreTor.GeneraFactura("v3", "FA00001", 1, "a@b.mx", true, false, 0, false));
                // The successful run records two forms in ui.Forms, both titled Vista Previa.
                Assert.Equal(new[] { "Vista Previa", "Vista Previa" }, ui.Forms.Select(f => f.Text));
            }
            string uuid = (string)Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FA00001' AND TIPO_COMPROBANTE = 1");
            // strRespuestaXML holds the stamped XML, carrying the same UUID that was stored for
            // folio FA00001 and type 1.
            Assert.Contains("UUID=\"" + uuid + "\"", welreTor.strRespuestaXML);
            Assert.Contains(uuid, File.ReadAllText("/tmp/cfdi/xml/FA00001.XML"));
        }

        [Fact]
        public void GeneraFacturaV2StampsItsInvoiceAsCfdi32()
        {
            var welreTor = new WelreTor(Db.Dsn, "");
            // A charge note of 174 with IVA 24 over two detail rows, 116 and 58.
            Db.Execute("INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CLI, COD_CON, CON_GRL, CON_CEP, FEC_DOC, HORA_DOC, IMP_DOC, IVA_DOC, POR_IMP) " +
                "VALUES ('CA00001', 'CA00001', 'C001', 'ACLI', 'ACLI', 'ACLI', CURDATE(), '10:00:00', 174, 24, 16)");
            Db.Execute("INSERT INTO tblRenCargosAbonos (FOL_DOC, FOL_GRL, IMP_DOC, CON_GRL, CON_CEP) VALUES ('CA00001', 'CA00001', 116, 'ACLI', 'ACLI'), ('CA00001', 'CA00001', 58, 'ACLI', 'ACLI')");
            // FG00001 as a v2 global invoice, the general public's sales of the day (VTADIA), wholly discounted.
            Db.Execute("INSERT INTO tblCatArticulos VALUES ('VTADIA', 'VENTA DEL DIA', 'VENTA DEL DIA', '01010101', 'ACT')");
            Db.Execute("UPDATE tblFacturasRen SET COD1_ART = 'VTADIA', DCTO_GRAL = 100 WHERE FOLIO_FAC = 'FG00001'");
            using (new Ui())
            {
                Assert.True(welreTor.GeneraFactura("v2", "FA00003", 1, "a@b.mx", true, false, 0, false));
                // The charge note is issued with type 2, while the invoice and the global folio
                // use type 1. The global call is the only one with the sixth argument true.
                Assert.True(welreTor.GeneraFactura("v2", "CA00001", 2, "a@b.mx", true, false, 0, false));
                Assert.True(welreTor.GeneraFactura("v2", "FG00001", 1, "a@b.mx", true, true, 0, false));
            }
            Assert.Contains("Version=\"3.2\"", File.ReadAllText("/tmp/cfdi/xml/FA00003.XML"));
            Assert.NotNull(Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FA00003'"));
            // Each row takes off its own share of the IVA.
            string cargo = File.ReadAllText("/tmp/cfdi/xml/CA00001.XML");
            // With POR_IMP 16 the two rows give 116 / 1.16 = 100.00 and 58 / 1.16 = 50.00. Their
            // IVA shares of 16 and 8 add up to the header's 24.
            Assert.Contains("Importe=\"100.00\"", cargo);
            Assert.Contains("Importe=\"50.00\"", cargo);
        }

        [Fact]
        public void AnInvoiceWhoseCustomerHasNoRfcStopsInTheValidatorAndStaysPending()
        {
            var welreTor = new WelreTor(Db.Dsn, "");
            using (var ui = new Ui())
            {
                // The validator stops the run before any preview opens, which is why ui.Forms
                // stays empty.
                Assert.False(welreTor.GeneraFactura("v3", "FA00002", 1, "a@b.mx", true, false, 0, false));
                Assert.Equal("Falta el dato: Receptor: RFC.", ui.Messages[0]);
                Assert.Empty(ui.Forms);
            }
            // The refused folio is queued in tblFEPendientes with the e-mail given to
            // GeneraFactura.
            Assert.Equal("a@b.mx", Db.Scalar("SELECT LISTAEMAIL FROM tblFEPendientes WHERE FOLIO = 'FA00002'"));
            // No row in the whole table has a UUID, so nothing was stamped.
            Assert.Null(Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica"));
        }
    }
}
