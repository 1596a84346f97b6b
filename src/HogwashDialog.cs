/*
 * Lays out eight labeled editors in a two-column auto-sized table, one row per add_row call, with
 * the OK/Cancel panel spanning both columns in the row below them. The caller writes current
 * values through the text, bool and index properties before showing the dialog modally and reads
 * them back after an OK result. Nothing here parses or range-checks the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the 1D HOGWASH parameters. Numbers go in and out as text; the caller converts them.
    /// </summary>
    public class HogwashDialog : Form
    {
        private TableLayoutPanel table;
        private TextBox loop_gain_box;
        private TextBox threshold_box;
        private TextBox rec_width_box;
        private CheckBox synmask_check;
        private ComboBox mask_shape_combo;
        private TextBox fmask_box;
        private TextBox frange_box;
        private TextBox syn_mask_width_box;
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        public HogwashDialog()
        {
            InitializeComponent();
        }

        public string loop_gain { get => loop_gain_box.Text; set => loop_gain_box.Text = value; }
        public string threshold { get => threshold_box.Text; set => threshold_box.Text = value; }
        public string rec_width { get => rec_width_box.Text; set => rec_width_box.Text = value; }
        public bool synmask { get => synmask_check.Checked; set => synmask_check.Checked = value; }
        /// <summary>
        /// Index into the items added in InitializeComponent: 0 is Lorentzian, 1 is Gaussian. It
        /// reads -1 until something is selected, and setting a value outside -1..1 throws.
        /// </summary>
        public int hw_mask_shape { get => mask_shape_combo.SelectedIndex; set => mask_shape_combo.SelectedIndex = value; }
        public string fmask { get => fmask_box.Text; set => fmask_box.Text = value; }
        public string frange { get => frange_box.Text; set => frange_box.Text = value; }
        public string syn_mask_width { get => syn_mask_width_box.Text; set => syn_mask_width_box.Text = value; }

        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel();
            this.loop_gain_box = new TextBox();
            this.threshold_box = new TextBox();
            this.rec_width_box = new TextBox();
            this.synmask_check = new CheckBox();
            this.mask_shape_combo = new ComboBox();
            this.fmask_box = new TextBox();
            this.frange_box = new TextBox();
            this.syn_mask_width_box = new TextBox();
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 2;
            this.table.Location = new Point(8, 8);
            this.synmask_check.AutoSize = true;
            this.synmask_check.Text = "Use synthetic mask";
            this.mask_shape_combo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.mask_shape_combo.Items.AddRange(new object[] { "Lorentzian", "Gaussian" });
            add_row("Loop gain:", this.loop_gain_box);
            add_row("Threshold:", this.threshold_box);
            add_row("Reconstruction width:", this.rec_width_box);
            add_row("Mask shape:", this.mask_shape_combo);
            add_row("Mask position (Hz):", this.fmask_box);
            add_row("Mask width (Hz):", this.frange_box);
            add_row("", this.synmask_check);
            add_row("Synthetic mask width:", this.syn_mask_width_box);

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
            this.Text = "HOGWASH Parameters";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void add_row(string caption, Control control)
        {
            // Post-increment returns the old count, so the first call fills row 0 and the eighth
            // fills row 7; the button panel is then added at RowCount, 8, below them all.
            int row = this.table.RowCount++;
            this.table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            this.table.Controls.Add(control, 1, row);
        }
    }
}
