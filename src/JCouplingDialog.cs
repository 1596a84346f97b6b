/*
 * Builds a three-column table with a header row and n_rows rows of label, value box and iterate
 * check, exposed through public arrays. Array entry i sits in table row i + 1. On Load, rows with
 * empty labels are hidden and the form is sized to the rest, scrolling past a height cap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the scalar couplings of the spin system. The caller fills one row per coupling
    /// (label, value in Hz, iterate flag); rows whose label stays empty are hidden.
    /// </summary>
    public class JCouplingDialog : Form
    {
        private const int MAX_VISIBLE_HEIGHT = 480;
        private Panel scroll_panel;
        protected TableLayoutPanel table;
        public Label[] coupling_label;
        public TextBox[] coupling;
        public CheckBox[] coupling_iterate;
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        /// <summary>
        /// With n_rows of 0 the arrays are empty and only the header row is built.
        /// </summary>
        public JCouplingDialog(int n_rows)
        {
            coupling_label = new Label[n_rows];
            coupling = new TextBox[n_rows];
            coupling_iterate = new CheckBox[n_rows];
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.scroll_panel = new Panel();
            this.table = new TableLayoutPanel();
            for (int i = 0; i < coupling.Length; i++)
            {
                this.coupling_label[i] = new Label();
                this.coupling[i] = new TextBox();
                this.coupling_iterate[i] = new CheckBox();
            }
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.scroll_panel.SuspendLayout();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 3;
            this.table.Location = new Point(8, 8);
            this.table.Controls.Add(new Label { Text = "Coupling", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            this.table.Controls.Add(new Label { Text = "J (Hz)", AutoSize = true, Anchor = AnchorStyles.Left }, 1, 0);
            this.table.Controls.Add(new Label { Text = "Iterate", AutoSize = true, Anchor = AnchorStyles.Left }, 2, 0);
            for (int i = 0; i < coupling.Length; i++)
            {
                this.coupling_label[i].AutoSize = true;
                this.coupling_label[i].Anchor = AnchorStyles.Left;
                this.coupling[i].Width = 90;
                this.coupling_iterate[i].AutoSize = true;
                this.coupling_iterate[i].Anchor = AnchorStyles.None;
                this.table.Controls.Add(this.coupling_label[i], 0, i + 1);
                this.table.Controls.Add(this.coupling[i], 1, i + 1);
                this.table.Controls.Add(this.coupling_iterate[i], 2, i + 1);
            }
            this.scroll_panel.AutoScroll = true;
            this.scroll_panel.Dock = DockStyle.Fill;
            this.scroll_panel.Controls.Add(this.table);

            this.ok_button.Text = "OK";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Dock = DockStyle.Bottom;
            this.button_panel.FlowDirection = FlowDirection.RightToLeft;
            this.button_panel.Padding = new Padding(0, 0, 4, 4);
            this.button_panel.Controls.Add(this.cancel_button);
            this.button_panel.Controls.Add(this.ok_button);

            this.AcceptButton = this.ok_button;
            this.CancelButton = this.cancel_button;
            this.Controls.Add(this.scroll_panel);
            this.Controls.Add(this.button_panel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "J Couplings";
            this.Load += new EventHandler(this.JCouplingDialog_Load);
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.scroll_panel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Hides the rows the caller left unused and sizes the form to the rest, scrolling when
        /// they do not fit.
        /// </summary>
        private void JCouplingDialog_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < coupling.Length; i++)
            {
                // Visibility is decided once on Load, so labels must be set before the dialog is
                // shown.
                bool used = coupling_label[i].Text.Length > 0;
                coupling_label[i].Visible = used;
                coupling[i].Visible = used;
                coupling_iterate[i].Visible = used;
            }
            Size table_size = table.GetPreferredSize(Size.Empty);
            // Height is capped, e.g. a 600-pixel table gives 480 and AutoScroll reaches the rest.
            int height = Math.Min(table_size.Height, MAX_VISIBLE_HEIGHT);
            // Scroll-bar width is always reserved, even when no scrolling is needed.
            int width = Math.Max(table_size.Width + SystemInformation.VerticalScrollBarWidth, button_panel.GetPreferredSize(Size.Empty).Width);
            // The 16 pixels cover the table's 8-pixel offset on each side.
            ClientSize = new Size(width + 16, height + 16 + button_panel.Height);
        }
    }
}
