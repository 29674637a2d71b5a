using System;
using System.IO;
using System.ServiceModel;
using LorroRo;
using Xunit;

namespace CFDi.Tests
{
    /// <summary>
    /// The web-invoicing jobs of WelreTor against the stand-in: the branch's tickets, their upload,
    /// their invoicing on the portal and download, the pending-operations log and the issuer data.
    /// </summary>
    public class WelreTorWebTests
    {
        private readonly WelreTor welreTor;

        public WelreTorWebTests()
        {
            // A WinForms context left by an earlier test's windows could make a synchronous WCF
            // reply wait on this same thread. Clearing it first prevents that.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Db.Reset();
            StandIn.Start();
            welreTor = new WelreTor(Db.Dsn, "");
            Assert.True(welreTor.LimpiarTickets(), welreTor.strErrorMessage);
        }

        private string[] Tickets(string folios)
        {
            Assert.True(welreTor.ObtenerTicketsConEstatusArreglo(folios), welreTor.strErrorMessage);
            Assert.Equal(welreTor.iCantidadRegistros, welreTor.strArregloTickets.Length);
            return welreTor.strArregloTickets;
        }

        /// <summary>What the web portal does when a customer invoices a ticket with its key.</summary>
        private static string Invoice(string folio, string key)
        {
            var portal = new ChannelFactory<ServiciosElectronicos.IFacturacionWeb>(new BasicHttpBinding(), "http://127.0.0.1:18080/PSServicioCFDi").CreateChannel();
            return portal.FW_FacturarTicket(StandIn.User, StandIn.Password, "AAA010101AAA", folio, key, "CNO100101AB1", "COMERCIAL DEL NORTE SA DE CV", "G03");
        }

        [Fact]
        public void TicketsAreSavedMarkedValidatedAndDeleted()
        {
            // The key for a folio has 15 characters and stays the same once the ticket has been
            // saved.
            string key = welreTor.GenerarTicketsClave("NV0101");
            Assert.Equal(15, key.Length);
            Assert.True(welreTor.GuardarTicket("NV0101", DateTime.Now.Year, "0", "-N/A-"), welreTor.strErrorMessage);
            Assert.Equal(key, welreTor.GenerarTicketsClave("NV0101"));
            Assert.True(welreTor.ObtenerTicketsPorFacturar());
            Assert.Equal(new[] { "NV0101" }, welreTor.strArregloTickets);

            // No saved ticket has status 3, so the array comes back empty and the count is zero,
            // rather than the call failing.
            Assert.True(welreTor.ObtenerTicketsPorEstatus(3), welreTor.strErrorMessage);
            Assert.Empty(welreTor.strArregloTickets);
            Assert.Equal(0, welreTor.iCantidadRegistros);

            // After NV0101 is marked with status 2, the lookup returns only that folio with its
            // new status, since NV0102 was never saved. Marking an unknown folio fails and names
            // it in strErrorMessage.
            Assert.True(welreTor.MarcarTicketsArreglo("NV0101", 2), welreTor.strErrorMessage);
            Assert.Equal(new[] { "NV0101@2" }, Tickets("NV0101;NV0102"));
            Assert.False(welreTor.MarcarTicket("NV9999", 2));
            Assert.Equal("No existen los tickets: NV9999", welreTor.strErrorMessage);
            Assert.True(welreTor.ValidarFacturacionTickets("NV0101;NV0102"), welreTor.strErrorMessage);

            // Once deleted, the ticket no longer appears in a lookup, and a second delete returns
            // false.
            Assert.True(welreTor.EliminarTicketsArreglo("NV0101"), welreTor.strErrorMessage);
            Assert.Empty(Tickets("NV0101"));
            Assert.False(welreTor.EliminarTicket("NV0101"));
        }

        [Fact]
        public void AWrongWebPasswordIsReportedByEachCall()
        {
            // The stand-in reads its users from its .config at each call: this one no longer accepts the till's password.
            string config = new Uri(typeof(ServiciosElectronicos.Program).Assembly.CodeBase).LocalPath + ".config";
            File.WriteAllText(config, File.ReadAllText(config).Replace("PRUEBA:Prueba2024", "PRUEBA:Otra"));
            try
            {
                Assert.False(welreTor.GuardarTicket("NV0101", DateTime.Now.Year, "0", "-N/A-"));
                Assert.Equal("Usuario o contraseña incorrectos", welreTor.strErrorMessage);
                Assert.False(welreTor.ObtenerTicketsPorFacturar());
                Assert.Equal("Usuario o contraseña incorrectos", welreTor.strErrorMessage);
                Assert.Empty(welreTor.strArregloTickets);
                // ConsultarPeticionesPendientes returns an empty string on this failure, and the
                // credential message is only contained in strErrorMessage, not equal to it.
                Assert.Equal("", welreTor.ConsultarPeticionesPendientes());
                Assert.Contains("Usuario o contraseña incorrectos", welreTor.strErrorMessage);
            }
            finally
            {
                File.WriteAllText(config, File.ReadAllText(config).Replace("PRUEBA:Otra", "PRUEBA:Prueba2024"));
            }
        }

        [Fact]
        public void UploadSendsTheOpenTicketsOfTheYearButThoseFullyReturned()
        {
            // Setting the returned quantity to the sold quantity makes NV0102 fully returned. The
            // upload then sends NV0101 with status 1 and sets its FACTWEB_STS to 1, while NV0102
            // stays at 0. NV0103 is not among the tickets held either.
            Db.Execute("UPDATE tblRenVentas SET CAN_DEV = CAN_ART WHERE REF_DOC = 'NV0102'");
            Assert.True(welreTor.WindowsService_TriggerUpload(), welreTor.strErrorMessage);
            Assert.Equal(new[] { "NV0101@1" }, Tickets("NV0101;NV0102;NV0103"));
            Assert.Equal(1, Db.Scalar("SELECT FACTWEB_STS FROM tblGralVentas WHERE REF_DOC = 'NV0101'"));
            Assert.Equal(0, Db.Scalar("SELECT FACTWEB_STS FROM tblGralVentas WHERE REF_DOC = 'NV0102'"));
        }

        [Fact]
        public void DownloadWritesTheTicketInvoicedOnThePortalIntoTheLocalTables()
        {
            Assert.True(welreTor.GuardarTicket("NV0102", DateTime.Now.Year, "0", "-N/A-"), welreTor.strErrorMessage);
            // The portal refuses a wrong key. The accepted call below uses the key from
            // GenerarTicketsClave and comes after GuardarEmisor has sent the issuer data.
            Assert.StartsWith("{\"Respuesta\": false", Invoice("NV0102", "otra-clave"));
            Assert.True(welreTor.GuardarEmisor("ACT001", "VENTA", "01010101"), welreTor.strErrorMessage);
            string reply = Invoice("NV0102", welreTor.GenerarTicketsClave("NV0102"));
            Assert.StartsWith("{\"Respuesta\": true", reply);
            string uuid = reply.Split('"')[5];
            Assert.True(welreTor.ObtenerTicketsFacturados_SoloWindowsService());
            Assert.Equal(new[] { "NV0102" }, welreTor.strArregloTickets);

            // The download gives the local invoice a folio starting with W. Its totals come from
            // the sample sale: 500 before tax plus 80 of tax at 16 percent gives 580.
            Assert.True(welreTor.WindowsService_TriggerDownload());
            string folio = (string)Db.Scalar("SELECT FOLIO_INTERNO FROM tblFacturaElectronica WHERE TIMBRE_UUID = '" + uuid + "'");
            Assert.StartsWith("W", folio);
            Assert.Equal(580m, Db.Scalar("SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folio + "'"));
            Assert.Equal(80m, Db.Scalar("SELECT IVA_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folio + "'"));
            Assert.Equal("NV0102", Db.Scalar("SELECT FOLIO_NV FROM tblFacturasRen WHERE FOLIO_FAC = '" + folio + "'"));
            // The invoice's line matched the sale's: its amount and expiry date come from tblRenVentas.
            Assert.Equal(500m, Db.Scalar("SELECT IMP_SINDESC FROM tblFacturasRen WHERE FOLIO_FAC = '" + folio + "'"));
            Assert.Equal(new DateTime(1800, 1, 1), Db.Scalar("SELECT FEC_CAD FROM tblFacturasRen WHERE FOLIO_FAC = '" + folio + "'"));
            Assert.Equal("IVA 16%", Db.Scalar("SELECT DES_IMP FROM tblFacturasRen JOIN tblImpuestos ON COD_IMP = COD1_IMP WHERE FOLIO_FAC = '" + folio + "'"));
            Assert.Equal(folio, Db.Scalar("SELECT FOLIO_FACT FROM tblNotasPorFactura WHERE FOLIO_NV = 'NV0102'"));
            Assert.Equal(3, Db.Scalar("SELECT STS_DOC FROM tblGralVentas WHERE REF_DOC = 'NV0102'"));
            Assert.Empty(Tickets("NV0102"));
        }

        [Fact]
        public void TheLogSendsEachPendingEntryAndKeepsThoseItCannot()
        {
            Db.Execute("INSERT INTO tblBitacoraFactWeb VALUES ('FA00001', 1, 'NV0101,NV0102', CURDATE() + INTERVAL 15 HOUR, 'SIST', 1, '01', 0)");
            Assert.False(welreTor.EnviarBitacora_FacturaWeb());
            Assert.Equal(new[] { "NV0103@1" }, Tickets("NV0101;NV0102;NV0103"));
            Assert.Equal("FA00001", Db.Scalar("SELECT FOL_FACT FROM tblBitacoraFactWeb"));
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM tblBitacoraFactWeb"));
        }

        [Fact]
        public void IssuerDataGoesUpOnlyWithAValidCsdAndItsRequiredFields()
        {
            using (var ui = new Ui())
            {
                // An empty concept is reported in a message box, whose text Ui captures, and the
                // call returns false.
                Assert.False(welreTor.GuardarEmisor("ACT001", "", "01010101"));
                Assert.Equal("El Concepto no puede ser NULL o Vacío.", ui.Messages[0]);
            }
            Assert.True(welreTor.GuardarEmisor("ACT001", "VENTA", "01010101"), welreTor.strErrorMessage);
            // Replacing the stored key password makes the CSD check fail. The same call that
            // succeeded just before now returns false with that reason.
            Db.Execute("UPDATE tblParametrosGenerales SET FE_LLAVEPWD = 'bm9lc2xhY2xhdmU='");
            Assert.False(welreTor.GuardarEmisor("ACT001", "VENTA", "01010101"));
            Assert.StartsWith("El CSD del emisor no es válido", welreTor.strErrorMessage);

            // The next web folio starts with W, like the folios the download writes. Of the two
            // time zone texts tried, the UTC-06:00 one is accepted and the UTC+01:00 one refused.
            Assert.StartsWith("W", welreTor.ObtenerSiguienteFolioWeb());
            Assert.True(welreTor.ActualizarSucursalZonaHoraria("UTC(-06:00) - Guadalajara, Ciudad de México, Monterrey"), welreTor.strErrorMessage);
            Assert.False(welreTor.ActualizarSucursalZonaHoraria("UTC(+01:00) - Madrid"));
        }
    }
}
