/*
 * A modal picker for an origin and a destination location that exchanges its state with the caller
 * through the xmlITSMO string. On load, any XML already in xmlITSMO fills the private id and
 * description fields and the two text boxes. The two small buttons open FrmBusca to pick each end,
 * and each refuses a code equal to the one already chosen for the other end. Accept rebuilds
 * xmlITSMO from the fields and closes. Cancel closes without touching it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace FentaNor.forms
{
    public class FrmISTMO : System.Windows.Forms.Form
    {
        private Button button1;
        private TextBox txtOrigen;
        private TextBox txtDestino;
        private Label lblDoc;
        private Label label1;
        private Button button10;
        private Button button3;
        private Button button2;
        private string idOrigen = "";
        private string descOrigen = "";
        private string idDestino = "";
        private string descDestino = "";
        /// <summary>
        /// Holds XML shaped as &lt;ISTMO&gt;&lt;RegistroISTMO .../&gt;&lt;/ISTMO&gt;. The caller
        /// sets it before showing the form to prefill the form, and reads it after the form closes.
        /// </summary>
        internal string xmlITSMO = "";
        private IContainer components = null;

        public FrmISTMO()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks the origin through FrmBusca. When a destination is shown, a returned code equal to
        /// idDestino is ignored without any message, so both ends cannot be the same code. For
        /// example, with destination "A", picking "A" here leaves the origin unchanged. An empty
        /// codigo changes nothing.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            FrmBusca fb = new FrmBusca();
            fb.opcion = 19;
            fb.IdBusca = "ISTMO";
            fb.ShowDialog();
            if (fb.codigo.Length > 0)
            {
                if (txtDestino.Text.Length == 0)
                {
                    idOrigen = fb.codigo;
                    descOrigen = fb.desc;
                    txtOrigen.Text = descOrigen;
                }
                else
                {
                    if (idDestino != fb.codigo)
                    {
                        idOrigen = fb.codigo;
                        descOrigen = fb.desc;
                        txtOrigen.Text = descOrigen;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of button3_Click for the destination, checked against idOrigen only when the
        /// origin box has text.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            FrmBusca fb = new FrmBusca();
            fb.opcion = 19;
            fb.IdBusca = "ISTMO";
            fb.ShowDialog();
            if (fb.codigo.Length > 0)
            {
                if (txtOrigen.Text.Length == 0)
                {
                    idDestino = fb.codigo;
                    descDestino = fb.desc;
                    txtDestino.Text = descDestino;
                }
                else
                {
                    if (idOrigen != fb.codigo)
                    {
                        idDestino = fb.codigo;
                        descDestino = fb.desc;
                        txtDestino.Text = descDestino;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the picked values but not xmlITSMO, so the caller still sees the string it passed
        /// in.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            idOrigen = "";
            descOrigen = "";
            idDestino = "";
            descDestino = "";
            Close();
        }

        /// <summary>
        /// Each end is written with its stored id and description only when its text box is
        /// non-empty. If the user clears a box by hand, that end is written as empty attributes,
        /// even though a code was picked.
        /// </summary>
        private void button10_Click(object sender, EventArgs e)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<ISTMO></ISTMO>");
            XmlElement xmlElement = xmlDocument.CreateElement("RegistroISTMO");
            if (txtOrigen.Text.Length > 0)
            {
                xmlElement.SetAttribute("UbicacionPoloOrigen", idOrigen);
                xmlElement.SetAttribute("DescUbicacionPoloOrigen", descOrigen);
            }
            else
            {
                xmlElement.SetAttribute("UbicacionPoloOrigen", "");
                xmlElement.SetAttribute("DescUbicacionPoloOrigen", "");
            }
            if (txtDestino.Text.Length > 0)
            {
                xmlElement.SetAttribute("UbicacionPoloDestino", idDestino);
                xmlElement.SetAttribute("DescUbicacionPoloDestino", descDestino);
            }
            else
            {
                xmlElement.SetAttribute("UbicacionPoloDestino", "");
                xmlElement.SetAttribute("DescUbicacionPoloDestino", "");
            }
            xmlDocument.DocumentElement.AppendChild(xmlElement);
            xmlITSMO = xmlDocument.InnerXml.ToString();
            Close();
        }

        private void FrmISTMO_Load(object sender, EventArgs e)
        {
            if (xmlITSMO.Length > 0)
            {
                XmlDocument xmlDocument = new XmlDocument();
                // A malformed xmlITSMO makes LoadXml throw here, during the form's Load.
                xmlDocument.LoadXml(xmlITSMO);
                XmlNode xmlNode = xmlDocument.SelectSingleNode("/ISTMO/RegistroISTMO");
                if (xmlNode != null)
                {
                    // A missing attribute yields null, which leaves the field null and the text
                    // box empty.
                    string value = xmlNode.Attributes["UbicacionPoloOrigen"]?.Value;
                    string value2 = xmlNode.Attributes["DescUbicacionPoloOrigen"]?.Value;
                    string value3 = xmlNode.Attributes["UbicacionPoloDestino"]?.Value;
                    string value4 = xmlNode.Attributes["DescUbicacionPoloDestino"]?.Value;
                    idOrigen = value;
                    descOrigen = value2;
                    idDestino = value3;
                    descDestino = value4;
                    txtOrigen.Text = descOrigen;
                    txtDestino.Text = descDestino;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the Load handler, so the prefill from xmlITSMO depends on
        /// this call in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmISTMO));
            button1 = new Button();
            txtOrigen = new TextBox();
            txtDestino = new TextBox();
            lblDoc = new Label();
            label1 = new Label();
            button10 = new Button();
            button3 = new Button();
            button2 = new Button();
            SuspendLayout();

            button1.BackColor = Color.DodgerBlue;
            button1.FlatAppearance.BorderColor = Color.Gray;
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            button1.ForeColor = Color.White;
            button1.Image = FentaNor.Properties.Resources.Cancelar641;
            button1.Location = new Point(505, 11);
            button1.Name = "button1";
            button1.Size = new Size(85, 78);
            button1.TabIndex = 62;
            button1.UseVisualStyleBackColor = false;
            button1.Click += new EventHandler(button1_Click);

            txtOrigen.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            txtOrigen.Location = new Point(161, 67);
            txtOrigen.Name = "txtOrigen";
            txtOrigen.Size = new Size(245, 26);
            txtOrigen.TabIndex = 63;

            txtDestino.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            txtDestino.Location = new Point(161, 121);
            txtDestino.Name = "txtDestino";
            txtDestino.Size = new Size(245, 26);
            txtDestino.TabIndex = 64;

            lblDoc.AutoSize = true;
            lblDoc.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblDoc.ForeColor = Color.White;
            lblDoc.Location = new Point(50, 69);
            lblDoc.Name = "lblDoc";
            lblDoc.Size = new Size(102, 20);
            lblDoc.TabIndex = 65;
            lblDoc.Text = "Polo Origen";

            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.ForeColor = Color.White;
            label1.Location = new Point(44, 124);
            label1.Name = "label1";
            label1.Size = new Size(111, 20);
            label1.TabIndex = 66;
            label1.Text = "Polo Destino";

            button10.BackColor = Color.DodgerBlue;
            button10.FlatAppearance.BorderColor = Color.Gray;
            button10.FlatStyle = FlatStyle.Flat;
            button10.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            button10.ForeColor = Color.White;
            button10.Image = FentaNor.Properties.Resources.Aceptar641;
            button10.Location = new Point(505, 139);
            button10.Name = "button10";
            button10.Size = new Size(85, 74);
            button10.TabIndex = 67;
            button10.UseVisualStyleBackColor = false;
            button10.Click += new EventHandler(button10_Click);

            button3.BackColor = Color.DodgerBlue;
            button3.BackgroundImage = (Image)resources.GetObject("button3.BackgroundImage");
            button3.BackgroundImageLayout = ImageLayout.Stretch;
            button3.Location = new Point(411, 61);
            button3.Name = "button3";
            button3.Size = new Size(36, 38);
            button3.TabIndex = 68;
            button3.UseVisualStyleBackColor = false;
            button3.Click += new EventHandler(button3_Click);

            button2.BackColor = Color.DodgerBlue;
            button2.BackgroundImage = (Image)resources.GetObject("button2.BackgroundImage");
            button2.BackgroundImageLayout = ImageLayout.Stretch;
            button2.Location = new Point(411, 116);
            button2.Name = "button2";
            button2.Size = new Size(36, 39);
            button2.TabIndex = 69;
            button2.UseVisualStyleBackColor = false;
            button2.Click += new EventHandler(button2_Click);

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.DodgerBlue;
            ClientSize = new Size(600, 223);
            Controls.Add(button2);
            Controls.Add(button3);
            Controls.Add(button10);
            Controls.Add(label1);
            Controls.Add(lblDoc);
            Controls.Add(txtDestino);
            Controls.Add(txtOrigen);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(2);
            Name = "FrmISTMO";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FrmISTMO";
            Load += new EventHandler(FrmISTMO_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
