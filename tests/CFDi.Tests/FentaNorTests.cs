/*
 * Drives FentaNor's FrmISTMO dialog and its search dialogs through the Ui timer, and checks the
 * XML record the dialog leaves behind. It also checks clsBaseDatos against the sample catalog.
 * Show queues the poles to pick, presses the dialog's buttons, and answers every other form that
 * opens with the next pole or with a cancel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FentaNor.clases;
using FentaNor.forms;
using Xunit;

namespace CFDi.Tests
{
    /// <summary>
    /// FentaNor's ISTMO dialog as the transfer screens show it, with its search dialog on the
    /// catalog of the sample database, and clsBaseDatos over the DSN.
    /// </summary>
    public class FentaNorTests
    {
        /// <summary>
        /// Runs before each test, because xUnit builds a new instance per test. Each test therefore
        /// gets a freshly reset database, with clsBaseDatos pointed at the DSN before any form
        /// queries it.
        /// </summary>
        public FentaNorTests()
        {
            Db.Reset();
            clsBaseDatos.cxnBD = Db.Dsn;
        }

        /// <summary>
        /// Shows FrmISTMO with the given record; presses its buttons in turn, picking in each
        /// search dialog the next pole of the list ("" cancels the search).
        /// </summary>
        private static string Show(string xml, string[] buttons, params string[] poles)
        {
            // One entry is consumed per search dialog opened. The Assert.Empty after ShowDialog
            // checks that exactly as many searches opened as poles were given.
            var picks = new Queue<string>(poles);
            using (var ui = new Ui())
            {
                var dialog = new FrmISTMO { xmlITSMO = xml };
                ui.Answer = form =>
                {
                    if (form is FrmISTMO)
                        foreach (string button in buttons)
                            Ui.Press(form, button);
                    else
                    {
                        string pole = picks.Dequeue();
                        var grid = (DataGridView)form.Controls.Find("dgvDatos", true).Single();
                        if (pole.Length == 0)
                            Ui.Press(form, "btnCancelar");
                        else
                        {
                            // The row is chosen by its first cell equalling the pole. Single
                            // throws if the catalog has no such row or several.
                            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == pole).Cells[0];
                            Ui.Press(form, "btnAceptar");
                        }
                    }
                };
                dialog.ShowDialog();
                Assert.Empty(picks);
                return dialog.xmlITSMO;
            }
        }

        [Fact]
        public void AcceptWritesThePolesPickedAndIgnoresTheOriginAsDestination()
        {
            // Three searches answer 05, 05 and 02. The record keeps 05 as origin and 02 as
            // destination, so the repeated 05 is not written as the destination.
            string xml = Show("", new[] { "button3", "button2", "button2", "button10" }, "05", "05", "02");
            Assert.Equal("<ISTMO><RegistroISTMO UbicacionPoloOrigen=\"05\" DescUbicacionPoloOrigen=\"Salina Cruz\" UbicacionPoloDestino=\"02\" DescUbicacionPoloDestino=\"Coatzacoalcos II\" /></ISTMO>", xml);
        }

        [Fact]
        public void CancelKeepsTheRecordGivenWhateverWasPicked()
        {
            const string given = "<ISTMO><RegistroISTMO UbicacionPoloOrigen=\"01\" DescUbicacionPoloOrigen=\"Coatzacoalcos I\" UbicacionPoloDestino=\"05\" DescUbicacionPoloDestino=\"Salina Cruz\"/></ISTMO>";
            // Two searches run, one picking 03 and one cancelled, before button1 is pressed. The
            // returned XML must equal the given record character for character.
            Assert.Equal(given, Show(given, new[] { "button3", "button2", "button1" }, "03", ""));
        }

        [Fact]
        public void ClsBaseDatosReadsTheCatalogOverTheDsnAndReportsBadSql()
        {
            var db = new clsBaseDatos();
            Assert.Equal("S", db.TestConexion());
            // The sample catalog holds six rows, and stringValor's result for this query is
            // checked against 06.
            Assert.Equal(6, db.datatableBD("SELECT CLAVE, DESCRIPCION FROM tblCatRegistroISTMO").Rows.Count);
            Assert.Equal("06", db.stringValor("SELECT CLAVE FROM tblCatRegistroISTMO ORDER BY CLAVE"));
            // A failing statement makes ejecuta return false instead of throwing, and the server's
            // message, which names the table, is kept in mensaje.
            Assert.False(db.ejecuta("UPDATE tblNoExiste SET X = 1"));
            Assert.Contains("tblNoExiste", db.mensaje);
        }
    }
}
