/*
 * Callers set opcion and IdBusca before ShowDialog, because the Load handler builds its query from
 * them only once. Any other pair leaves the query empty and the grid blank, so Aceptar has nothing
 * to return, and codigo and desc, read after the dialog closes, stay empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FentaNor.clases;

namespace FentaNor.forms
{
    /// <summary>
    /// The catalog search dialog: lists the code and description of the catalog that opcion and
    /// IdBusca name, read through clsBaseDatos, and hands back the row picked in codigo and desc.
    /// Both stay empty when the person cancels or there is nothing to pick. Opcion 19 with
    /// IdBusca "ISTMO" is the SAT catalog of the Isthmus development poles.
    /// </summary>
    public class FrmBusca : System.Windows.Forms.Form
    {
        private DataGridView dgvDatos;
        private Button btnAceptar;
        private Button btnCancelar;
        internal int opcion = 0;
        internal string IdBusca = "";
        internal string codigo = "";
        internal string desc = "";

        public FrmBusca()
        {
            InitializeComponent();
        }

        private void FrmBusca_Load(object sender, EventArgs e)
        {
            string sentencia = "";
            switch (opcion)
            {
                case 19:
                    if (IdBusca == "ISTMO")
                        sentencia = "SELECT CLAVE, DESCRIPCION FROM tblCatRegistroISTMO ORDER BY CLAVE";
                    break;
            }
            if (sentencia.Length > 0)
                dgvDatos.DataSource = new clsBaseDatos().datatableBD(sentencia);
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            if (dgvDatos.CurrentRow != null)
            {
                // Cells 0 and 1 follow the SELECT: CLAVE, then DESCRIPCION. A double-click on a
                // cell also reaches this point through PerformClick.
                codigo = dgvDatos.CurrentRow.Cells[0].Value.ToString();
                desc = dgvDatos.CurrentRow.Cells[1].Value.ToString();
            }
            Close();
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            // Escape also lands here, through CancelButton. The reset clears any pick left by an
            // earlier Aceptar on the same form.
            codigo = "";
            desc = "";
            Close();
        }

        private void InitializeComponent()
        {
            dgvDatos = new DataGridView();
            btnAceptar = new Button();
            btnCancelar = new Button();
            SuspendLayout();

            dgvDatos.AllowUserToAddRows = false;
            dgvDatos.AllowUserToDeleteRows = false;
            dgvDatos.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvDatos.Location = new Point(12, 12);
            dgvDatos.MultiSelect = false;
            dgvDatos.Name = "dgvDatos";
            dgvDatos.ReadOnly = true;
            dgvDatos.RowHeadersVisible = false;
            dgvDatos.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvDatos.Size = new Size(390, 250);
            dgvDatos.TabIndex = 0;
            dgvDatos.CellDoubleClick += new DataGridViewCellEventHandler((s, e) => btnAceptar.PerformClick());

            btnAceptar.BackColor = Color.DodgerBlue;
            btnAceptar.FlatStyle = FlatStyle.Flat;
            btnAceptar.ForeColor = Color.White;
            btnAceptar.Text = "Aceptar";
            btnAceptar.Image = FentaNor.Properties.Resources.Aceptar641;
            btnAceptar.Location = new Point(412, 12);
            btnAceptar.Name = "btnAceptar";
            btnAceptar.Size = new Size(85, 78);
            btnAceptar.TabIndex = 1;
            btnAceptar.UseVisualStyleBackColor = false;
            btnAceptar.Click += new EventHandler(btnAceptar_Click);

            btnCancelar.BackColor = Color.DodgerBlue;
            btnCancelar.FlatStyle = FlatStyle.Flat;
            btnCancelar.ForeColor = Color.White;
            btnCancelar.Text = "Cancelar";
            btnCancelar.Image = FentaNor.Properties.Resources.Cancelar641;
            btnCancelar.Location = new Point(412, 184);
            btnCancelar.Name = "btnCancelar";
            btnCancelar.Size = new Size(85, 78);
            btnCancelar.TabIndex = 2;
            btnCancelar.UseVisualStyleBackColor = false;
            btnCancelar.Click += new EventHandler(btnCancelar_Click);

            AcceptButton = btnAceptar;
            CancelButton = btnCancelar;
            BackColor = Color.DodgerBlue;
            ClientSize = new Size(509, 274);
            Controls.Add(dgvDatos);
            Controls.Add(btnAceptar);
            Controls.Add(btnCancelar);
            Name = "FrmBusca";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Buscar";
            Load += new EventHandler(FrmBusca_Load);
            ResumeLayout(false);
        }
    }
}
