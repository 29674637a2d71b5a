/*
 * Exercises WelreTor jobs beyond plain invoicing: payroll, payment complements, INE, advances,
 * transfers, reprinting and e-mail, cancellation and status queries, licence and credits, the CSD
 * pair check, QR ticket printing and reactivating a ticket from a global invoice. Most tests first
 * stamp what they need through Issue, which asserts that GeneraFactura succeeded and returns the
 * stored UUID. They then call one job and check its files, table rows, return codes and messages.
 * A new WelreTor over the reset data is built for every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorroRo;
using Xunit;

namespace CFDi.Tests
{
    /// <summary>
    /// Every other WelreTor job, called as the point of sale calls it, on the sample data and the
    /// stand-in service; each group also checks one mistake the code itself reports.
    /// </summary>
    public class WelreTorJobsTests
    {
        /// <summary>
        /// This is one instance per test, since xUnit builds the class anew for each test.
        /// </summary>
        private readonly WelreTor welreTor;

        public WelreTorJobsTests()
        {
            Db.Reset();
            StandIn.Start();
            welreTor = new WelreTor(Db.Dsn, "");
        }

        private string Issue(string folio, byte tipo)
        {
            using (new Ui())
                Assert.True(welreTor.GeneraFactura("v3", folio, tipo, "a@b.mx", true, false, 0, false), welreTor.strErrorMessage);
            // An advance issued through GeneraFactura with type 7 is read back under
            // TIPO_COMPROBANTE 1, so 7 is mapped to 1 here. Type 7 rows are queried directly in
            // the advance test.
            return Uuid(folio, tipo == 7 ? 1 : tipo);
        }

        private static string Uuid(string folio, int tipo)
        {
            return (string)Db.Scalar("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + folio + "' AND TIPO_COMPROBANTE = " + tipo);
        }

        [Fact]
        public void PayrollStampsTheReceiptIntoTblRecibosEncAndItsFolder()
        {
            File.Delete("/tmp/cfdi/recibos/E001-202601.XML");
            using (var ui = new Ui())
            {
                // The v3 payroll run succeeds. The same receipt under v2 is refused, and so is an
                // unknown period.
                Assert.True(welreTor.GeneraNomina("v3", "E001", "202601", "e@b.mx"), welreTor.strErrorMessage);
                Assert.False(welreTor.GeneraNomina("v2", "E001", "202601", "e@b.mx"));
                Assert.False(welreTor.GeneraNomina("v3", "E001", "202699", "e@b.mx"));
                // The folio in the message is person and period joined by a hyphen, the same form
                // as the receipt file name E001-202601.
                Assert.Equal("No hay registros en folio: E001-202699", welreTor.strErrorMessage);
            }
            // The receipt's UUID is stored in tblRecibosEnc, keyed by person and by the period as
            // a number.
            string uuid = (string)Db.Scalar("SELECT TIMBRE_UUID FROM tblRecibosEnc WHERE ID_PERSONA = 'E001' AND ID_PERIODO = 202601");
            string xml = File.ReadAllText("/tmp/cfdi/recibos/E001-202601.XML");
            Assert.Contains(uuid, xml);
            Assert.Contains("ClaveEntFed=\"NUEVO LEON\"", xml);
            Assert.Contains("<SubsidioAlEmpleo SubsidioCausado=", xml);
            Assert.True(File.Exists("/tmp/cfdi/recibos/E001-202601.PDF"));
        }

        [Fact]
        public void PaymentsStampAComplementForThePaidInvoice()
        {
            // The invoice is stamped first so the payment complement has a document whose UUID it
            // can reference.
            string invoice = Issue("FA00005", 1);
            // Paid in two forms: 300 by card and 280 in cash.
            Db.Execute("UPDATE tblAuxCaja SET IMP_MBA = 300 WHERE REF_DOC = 'AB00001'");
            Db.Execute("INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA, COD_MON, REF_PAG) VALUES ('AB00001', 'EF', 280, 1, '')");
            using (new Ui())
            {
                // On failure the assertion shows the pending ERRORMSG, and + "" turns a null into
                // an empty string.
                Assert.True(welreTor.GeneraPagos("v3", "AB00001", 6, "a@b.mx", true, false, 0, null, null, false), Db.Scalar("SELECT ERRORMSG FROM tblFEPendientes") + "");
                Assert.False(welreTor.GeneraPagos("v3", "AB00009", 6, "a@b.mx", true, false, 0, null, null, false));
            }
            string xml = File.ReadAllText("/tmp/cfdi/xml/AB00001.XML");
            // IdDocumento carries the paid invoice's UUID in lower case.
            Assert.Contains("IdDocumento=\"" + invoice.ToLower() + "\"", xml);
            Assert.Contains("ImporteSaldoInsoluto=\"580.00\"", xml);
            // The updated 300 row is written with FormaPago 04, and the inserted EF row of 280
            // with FormaPago 01.
            Assert.Contains("FormaPago=\"04\" Moneda=\"MXN\" TipoDeCambio=\"0\" Monto=\"300.00\"", xml);
            Assert.Contains("FormaPago=\"01\" Moneda=\"MXN\" TipoDeCambio=\"0\" Monto=\"280.00\"", xml);
            // The complement is stored under type 4, although GeneraPagos was called with 6.
            Assert.NotNull(Uuid("AB00001", 4));
            // The unknown payment folio leaves an ERRORMSG row in the pending queue.
            Assert.NotNull(Db.Scalar("SELECT ERRORMSG FROM tblFEPendientes WHERE FOLIO = 'AB00009'"));
        }

        [Fact]
        public void IneStampsAnInvoiceWithTheComplement()
        {
            using (new Ui())
            {
                Assert.True(welreTor.GeneraINE("v3", "FA00001", "a@b.mx", false, false, "Ordinario", "", 0, "JAL", "Local", false, false), welreTor.strErrorMessage);
                // The second call fails because FA09999 has no rows. Its message is stored in the
                // pending queue, not only returned.
                Assert.False(welreTor.GeneraINE("v3", "FA09999", "a@b.mx", false, false, "Ordinario", "", 0, "JAL", "Local", false, false));
            }
            Assert.Contains("ClaveEntidad=\"JAL\"", File.ReadAllText("/tmp/cfdi/xml/FA00001.XML"));
            Assert.Equal("No hay registros en folio: FA09999", Db.Scalar("SELECT ERRORMSG FROM tblFEPendientes WHERE FOLIO = 'FA09999'"));
        }

        [Fact]
        public void AdvancesAreStampedAfterTheInvoiceThatAppliesThemAndOnTheirOwn()
        {
            string advance = Issue("AN00001", 7);
            // Stamping FA00006 also writes a type 7 row for it, and its XML cites the advance's
            // UUID.
            Issue("FA00006", 1);
            Assert.NotNull(Uuid("FA00006", 7));
            Assert.Contains("UUID=\"" + advance + "\"", File.ReadAllText("/tmp/cfdi/xml/FA00006.XML"));

            // Also on a database that refuses a column outside an aggregate (ONLY_FULL_GROUP_BY).
            var estricto = new WelreTor(Db.Dsn + "InitStmt=SET SESSION sql_mode='ONLY_FULL_GROUP_BY';", "");
            using (new Ui())
            {
                // On the strict session the advance job must still succeed with type 7. Called
                // with type 1 on the normal session, it fails.
                Assert.True(estricto.GeneraAnticipos("v3", "AN00001", 7, "a@b.mx"), estricto.strErrorMessage);
                Assert.False(welreTor.GeneraAnticipos("v3", "AN00001", 1, "a@b.mx"));
            }
            Assert.NotNull(Uuid("AN00001", 7));
        }

        [Fact]
        public void TransfersStampTheTypeNineDocument()
        {
            using (new Ui())
            {
                // Transfers use type 9, and their XML carries TipoDeComprobante T.
                Assert.True(welreTor.GeneraTraslados("v3", "TR00001", 9, "a@b.mx", 0, "PUE", "", false), welreTor.strErrorMessage);
                Assert.False(welreTor.GeneraTraslados("v3", "TR00009", 9, "a@b.mx", 0, "PUE", "", false));
            }
            Assert.Contains("TipoDeComprobante=\"T\"", File.ReadAllText("/tmp/cfdi/xml/TR00001.XML"));
            Assert.NotNull(Uuid("TR00001", 9));
            Assert.Equal("No hay registros en folio: TR00009", welreTor.strErrorMessage);
        }

        [Fact]
        public void ReprintOpensThePrintableVersionThatSendsItByEmail()
        {
            string uuid = Issue("FA00001", 1);
            using (var ui = new Ui())
            {
                // The handler fills txtEMail, presses btnEnviar to send, and then presses
                // btnAceptar.
                ui.Answer = form =>
                {
                    form.Controls.Find("txtEMail", true).Single().Text = "cliente@correo.mx";
                    Ui.Press(form, "btnEnviar");
                    Ui.Press(form, "btnAceptar");
                };
                welreTor.ReimpresionFE("FA00001");
                Assert.Equal("La factura se envió a cliente@correo.mx.", ui.Messages.Single());
                // txtArchivo holds the path of the printable file, which is read as ASCII and must
                // contain the invoice UUID.
                Assert.True(File.ReadAllText(ui.Forms.Single().Controls.Find("txtArchivo", true).Single().Text, System.Text.Encoding.ASCII).Contains(uuid));

                Assert.True(welreTor.ReEnviarFacturaEmail("FA00001", uuid, "otro@correo.mx"));
                Assert.False(welreTor.ReEnviarFacturaEmail("FA00001", uuid, ""));
                welreTor.ReimpresionFE("FA00002");
                // Messages[1] comes from the resend with no address, and Messages[2] from
                // reprinting FA00002, which was never stamped.
                Assert.Equal("Debe especificar un correo electrónico para enviar la factura.", ui.Messages[1]);
                Assert.Contains("no es un CFDI válido", ui.Messages[2]);
            }
        }

        [Fact]
        public void CancellationsCancelAtOnceOrWaitForTheReceiver()
        {
            string small = Issue("FA00001", 1), large = Issue("FA00004", 1), other = Issue("FA00003", 1);
            string mensaje;
            using (var ui = new Ui())
            {
                // FA00001 cancels at once, and its status query then reports 2.
                Assert.True(welreTor.CancelaFactura("FA00001", "1"));
                Assert.Equal(2, welreTor.ConsultarEstatusComprobante(small, true, out mensaje));

                // FA00004 returns 3 instead, and its ESTATUS_FE is left at 5 while it waits for
                // the receiver.
                Assert.Equal(3, welreTor.CancelaFactura("FA00004", "1", out mensaje));
                Assert.Equal(5, Convert.ToInt32(Db.Scalar("SELECT ESTATUS_FE FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FA00004'")));

                // A cancellation with reason "01" and no substitute UUID returns 0 and shows one
                // message.
                Assert.Equal(0, welreTor.CancelaFactura("FA00003", "1", out mensaje, "01", "Con errores", ""));
                Assert.Equal("Es necesario capturar el UUID relacionado válido que sustituye al CFDI que se cancela.", ui.Messages.Single());

                // The refused cancellation left FA00003 active, so the first reactivation-egress
                // cancel succeeds and the second reports it as already cancelled.
                Assert.True(welreTor.CancelarCFDiEgresoReactivacion(other, out mensaje));
                Assert.False(welreTor.CancelarCFDiEgresoReactivacion(other, out mensaje));
                Assert.StartsWith("El comprobante ya está cancelado", mensaje);
            }
        }

        [Fact]
        public void QueriesReportTheStatusAndTheReceiverAnswersItsRequests()
        {
            string small = Issue("FA00001", 1), large = Issue("FA00004", 1);
            string mensaje, total, folio;
            using (new Ui())
            {
                Assert.Equal(1, welreTor.ConsultarEstatusComprobante(small, true, out mensaje));
                // The reactivation query returns the invoice total as text with two decimals, plus
                // its internal folio.
                Assert.True(welreTor.ConsultaReactivacionUUID(small, out total, out folio, out mensaje));
                Assert.Equal("116.00", total);
                Assert.Equal("FA00001", folio);

                welreTor.CancelaFactura("FA00004", "1", out mensaje);
                Assert.Contains(large, welreTor.ConsultarPeticionesPendientes());
                // The answer is the UUID followed by ":A". FA00001 has no pending request, so its
                // answer starts with "1001:". FA00004 answers "0", then reports status 4 and
                // leaves the pending list.
                Assert.StartsWith("1001:", welreTor.ResponderSolicitudCancelacion(small + ":A"));
                Assert.Equal("0", welreTor.ResponderSolicitudCancelacion(large + ":A"));
                Assert.Equal(4, welreTor.ConsultarEstatusComprobante(large, true, out mensaje));
                Assert.Equal("Cancelado con aceptación", mensaje);
                Assert.DoesNotContain(large, welreTor.ConsultarPeticionesPendientes());
            }
        }

        [Fact]
        public void LicenceIsRefusedByTheServerAndCreditsComeFromIt()
        {
            using (var ui = new Ui())
            {
                // Correct credentials still get LIC-001 from the server, while a wrong password
                // gets CFDI-401.
                Assert.False(welreTor.ActivarLicencia("ABCD-1234", StandIn.User, StandIn.Password));
                Assert.Contains("ErrorID: LIC-001", ui.Messages[0]);
                Assert.False(welreTor.ActivarLicencia("ABCD-1234", StandIn.User, "otra"));
                Assert.Contains("ErrorID: CFDI-401", ui.Messages[1]);
            }
            Assert.Equal(0, welreTor.ConsultarFolios());
            // ConsultarFolios returns the static FoliosDisponibles. The finally block restores 0
            // so later tests see the starting value.
            ServiciosElectronicos.ServicioElectronicos.FoliosDisponibles = 25;
            try { Assert.Equal(25, welreTor.ConsultarFolios()); }
            finally { ServiciosElectronicos.ServicioElectronicos.FoliosDisponibles = 0; }
        }

        [Fact]
        public void CsdCheckAndBase64Helper()
        {
            using (var ui = new Ui())
            {
                // A matching certificate and key pass with no message, and a key from another pair
                // fails with one message.
                Assert.True(welreTor.ValidaDatosSAT(CryptoTests.KeyPassword, CryptoTests.B64("csd.cer"), CryptoTests.B64("csd.key")));
                Assert.Empty(ui.Messages);
                Assert.False(welreTor.ValidaDatosSAT(CryptoTests.KeyPassword, CryptoTests.B64("csd.cer"), CryptoTests.B64("otra.key")));
                Assert.Equal("No se pueden verificar firmas las llave no son pares", ui.Messages.Single());
            }
            Assert.Equal(CryptoTests.B64("csd.cer"), welreTor.HelperBase64Encode(CryptoTests.Data("csd.cer")));
        }

        [Fact]
        public void TheQrImageIsPrintedOnTheTicketPrinterNamedInTheIni()
        {
            Issue("FA00001", 1);
            string salida = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Files in the PDF folder of the user profile count the print jobs done.
            Func<int> impresos = () => Directory.Exists(salida) ? Directory.GetFiles(salida).Length : 0;
            string ini = Path.GetTempFileName();

            File.WriteAllText(ini, "[TICKET]\nPUERTO=Ticket.txt\n");
            int antes = impresos();
            welreTor.Imprimir_QRCodeImagen(ini);
            File.WriteAllText(ini, "[GENERAL]\nPUERTO=X\n[TICKET]\nPUERTO=TICKET\n");
            welreTor.Imprimir_QRCodeImagen(ini);
            // The poll waits up to 100 times 100 ms for a file that may appear after the call
            // returns. Expecting exactly one more file means only one of the two ini layouts
            // produced a print.
            for (int i = 0; i < 100 && impresos() == antes; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(antes + 1, impresos());
        }

        [Fact]
        public void ReactivatingATicketOfTheGlobalInvoiceStampsItsNote()
        {
            // The global invoice must be stamped before one of its tickets can be reactivated.
            Issue("FG00001", 1);
            // NV0007 also pays a local tax of 3%.
            Db.Execute("INSERT INTO tblImpuestos VALUES (4, 'ISH 3%', 3, 3, '', 0, 0, 0)");
            // NV0007's rows in FG00001 take tax code 4, so its note must carry ImpuestosLocales.
            Db.Execute("UPDATE tblFacturasRen SET COD2_IMP = 4, IMP2_ART = 3, IMP2_REG = 3 WHERE FOLIO_FAC = 'FG00001' AND FOLIO_NV = 'NV0007'");
            using (new Ui())
            {
                Assert.True(welreTor.ReactivarTicketEnGlobal("v3", "NV0007", "FG00001", 1, "a@b.mx"), welreTor.strErrorMessage);
                // Reactivating NV0001 from FA00001 fails and queues FA00001 as pending.
                Assert.False(welreTor.ReactivarTicketEnGlobal("v3", "NV0001", "FA00001", 1, "a@b.mx"));
            }
            Assert.NotNull(Db.Scalar("SELECT FOLIO FROM tblFEPendientes WHERE FOLIO = 'FA00001'"));
            Assert.NotNull(Uuid("NV0007", 1));
            string nota = File.ReadAllText("/tmp/cfdi/xml/NV0007.XML");
            Assert.Contains("TipoRelacion", nota);
            Assert.Contains("Total=\"119.00\"", nota);
            Assert.Contains("<ImpuestosLocales", nota);
            // The v4 builder does the same.
            using (new Ui())
                Assert.True(new CFDiBuilderV4(Db.Dsn, "").ReactivarTicketEnGlobal("NV0007", "FG00001", 1, "a@b.mx", false, false));
            // The v4 builder rewrites the same XML file, and the same total and local taxes are
            // expected there.
            nota = File.ReadAllText("/tmp/cfdi/xml/NV0007.XML");
            Assert.Contains("Total=\"119.00\"", nota);
            Assert.Contains("<ImpuestosLocales", nota);
        }
    }
}
