/*
 * Callers set the flags and the strEMail_ fields, then show the form. OnLoad applies the two
 * visibility flags once, at first load, so changing them later does nothing. Aceptar and Cancelar
 * each set boolReturnPreviewWindow and close the form; closing it any other way leaves the flag as
 * it was, which is false on a new form. Enviar passes the strEMail_ fields and the typed address
 * to the CFDi engine's ReenviarFactura and shows a message built from the boolean it returns.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace LorroRo
{
    /// <summary>
    /// Preview of a pre-invoice or of a stamped document: it shows the PDF at the path it is given
    /// (opened in the system's viewer on request), and closes with Aceptar or Cancelar, which
    /// boolReturnPreviewWindow reports. With boolShowEmailSent it also sends the stamped invoice
    /// by e-mail through the stamping service.
    /// </summary>
    public class frmPreviewRPT : Form
    {
        public bool boolShowCancelBttn;
        public bool boolShowEmailSent;
        public bool boolReturnPreviewWindow;
        public string strEMail_User;
        public string strEMail_PassEnc;
        public string strEMail_RFCEmisor;
        public string strEMail_TimbreUUID;
        public string strEMail_FacturaFolio;

        private readonly string _pdfPath;
        /// <summary>
        /// These four controls are kept as fields, unlike the other controls, because OnLoad must
        /// reach them to hide or show them.
        /// </summary>
        private readonly Button btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", Location = new Point(400, 70), Size = new Size(90, 28) };
        private readonly Label lblEMail = new Label { Text = "Enviar por correo a:", Location = new Point(12, 112), AutoSize = true };
        private readonly TextBox txtEMail = new TextBox { Name = "txtEMail", Location = new Point(140, 109), Size = new Size(254, 22) };
        private readonly Button btnEnviar = new Button { Name = "btnEnviar", Text = "Enviar", Location = new Point(400, 106), Size = new Size(90, 28) };

        public frmPreviewRPT(string pdfPath)
        {
            _pdfPath = pdfPath;
            Text = "Vista Previa";
            ClientSize = new Size(504, 150);
            StartPosition = FormStartPosition.CenterScreen;
            var txtArchivo = new TextBox { Name = "txtArchivo", Text = pdfPath, ReadOnly = true, Location = new Point(12, 30), Size = new Size(382, 22) };
            var btnAbrir = new Button { Name = "btnAbrir", Text = "Abrir", Location = new Point(400, 27), Size = new Size(90, 28) };
            var btnAceptar = new Button { Name = "btnAceptar", Text = "Aceptar", Location = new Point(304, 70), Size = new Size(90, 28) };
            // The stored path goes to Process.Start as it is, with no check that the file still
            // exists.
            btnAbrir.Click += (s, e) => Process.Start(_pdfPath);
            btnAceptar.Click += (s, e) => { boolReturnPreviewWindow = true; Close(); };
            btnCancelar.Click += (s, e) => { boolReturnPreviewWindow = false; Close(); };
            btnEnviar.Click += (s, e) => EnviarCorreo();
            Controls.AddRange(new Control[] { new Label { Text = "Documento:", Location = new Point(12, 10), AutoSize = true }, txtArchivo, btnAbrir, btnAceptar, btnCancelar, lblEMail, txtEMail, btnEnviar });
            // Enter presses Aceptar. No CancelButton is set, so Escape does not close the form.
            AcceptButton = btnAceptar;
        }

        protected override void OnLoad(EventArgs e)
        {
            btnCancelar.Visible = boolShowCancelBttn;
            lblEMail.Visible = txtEMail.Visible = btnEnviar.Visible = boolShowEmailSent;
            base.OnLoad(e);
        }

        private void EnviarCorreo()
        {
            // The form waits until the service answers. The address goes as typed, with no check,
            // even when it is empty, and a false reply only changes the message shown.
            bool enviado = new LansaNix.Framework.CFDi.Engine.CFDi().ReenviarFactura(strEMail_User, strEMail_PassEnc, strEMail_RFCEmisor,
                                                                                    strEMail_TimbreUUID, strEMail_FacturaFolio, txtEMail.Text);
            MessageBox.Show(enviado ? "La factura se envió a " + txtEMail.Text + "." : "La factura no pudo enviarse a " + txtEMail.Text + ".", Text);
        }
    }
}
