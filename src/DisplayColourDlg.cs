/*
 * Keeps each colour only in its swatch button's BackColor. add_row puts a caption and a swatch in
 * the next row of an auto-sized two-column table, swatch_Click lets the user pick again, and the
 * properties read and write the swatches directly. A pick stays on its swatch even if the dialog
 * then ends with Cancel, so the caller checks DialogResult before reading the properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the screen display colours. Each colour is shown on a swatch button that opens a
    /// ColorDialog.
    /// </summary>
    public class DisplayColourDlg : Form
    {
        private TableLayoutPanel table;
        private Button back_button;
        private Button spect_button;
        private Button sim_button;
        private Button axis_button;
        private Button integ_button;
        private Button cursor_button;
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        public DisplayColourDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting a property before showing the dialog also sets the colour the picker opens on
        /// for that swatch.
        /// </summary>
        public Color back_colour { get => back_button.BackColor; set => back_button.BackColor = value; }
        public Color spect_colour { get => spect_button.BackColor; set => spect_button.BackColor = value; }
        public Color sim_colour { get => sim_button.BackColor; set => sim_button.BackColor = value; }
        public Color axis_colour { get => axis_button.BackColor; set => axis_button.BackColor = value; }
        public Color integ_colour { get => integ_button.BackColor; set => integ_button.BackColor = value; }
        public Color cursor_colour { get => cursor_button.BackColor; set => cursor_button.BackColor = value; }

        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel();
            this.back_button = new Button();
            this.spect_button = new Button();
            this.sim_button = new Button();
            this.axis_button = new Button();
            this.integ_button = new Button();
            this.cursor_button = new Button();
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 2;
            this.table.Location = new Point(8, 8);
            add_row("Background:", this.back_button);
            add_row("Spectrum:", this.spect_button);
            add_row("Simulated spectrum:", this.sim_button);
            add_row("Axis:", this.axis_button);
            add_row("Integrals:", this.integ_button);
            add_row("Cursor:", this.cursor_button);

            this.ok_button.Text = "OK";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Anchor = AnchorStyles.Right;
            this.button_panel.Controls.Add(this.ok_button);
            this.button_panel.Controls.Add(this.cancel_button);
            this.table.Controls.Add(this.button_panel, 0, this.table.RowCount);
            this.table.SetColumnSpan(this.button_panel, 2);

            this.AcceptButton = this.ok_button;
            this.CancelButton = this.cancel_button;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Padding = new Padding(0, 0, 8, 8);
            this.Controls.Add(this.table);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Display Colours";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void add_row(string caption, Button swatch)
        {
            // The postfix ++ yields the old count, so the first call fills row 0 and leaves the
            // count at 1. After six calls the OK/Cancel panel goes into row 6.
            int row = this.table.RowCount++;
            swatch.Size = new Size(60, 23);
            swatch.FlatStyle = FlatStyle.Flat;
            swatch.Click += new EventHandler(this.swatch_Click);
            this.table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            this.table.Controls.Add(swatch, 1, row);
        }

        private void swatch_Click(object sender, EventArgs e)
        {
            Button swatch = (Button)sender;
            using (ColorDialog cd = new ColorDialog())
            {
                cd.Color = swatch.BackColor;
                // Only OK copies the pick back; cancelling the picker leaves the swatch unchanged.
                if (cd.ShowDialog(this) == DialogResult.OK)
                {
                    swatch.BackColor = cd.Color;
                }
            }
        }
    }
}
