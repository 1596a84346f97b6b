/*
 * Exposes each print option as a property that reads or writes its control directly: check boxes
 * as bools, sizes and font heights as raw text, and colours as the back colour of swatch buttons.
 * The caller fills the properties, shows the dialog modally and reads them back. Nothing is parsed
 * or range-checked here, and edits remain visible through the getters after Cancel, so the
 * DialogResult decides whether to use them. Clicking a swatch opens a colour picker that recolours
 * only that swatch.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the printed plot layout: what is drawn, sizes, font heights and print colours.
    /// Check boxes are in the left column, sizes and colours on the right.
    /// </summary>
    public class PlotParDialog : Form
    {
        private TableLayoutPanel table;
        private CheckBox spectrum_check;
        private CheckBox simulated_check;
        private CheckBox axis_check;
        private CheckBox frame_check;
        private CheckBox grid_check;
        private CheckBox integrals_check;
        private CheckBox integral_values_check;
        private CheckBox peaks_check;
        private CheckBox parameters_check;
        private CheckBox par_on_right_check;
        private CheckBox title_check;
        private CheckBox colour_contour_check;
        private TextBox plot_width_box;
        private TextBox plot_height_box;
        private TextBox trace_offset_box;
        private TextBox pen_thickness_box;
        private TextBox axis_font_box;
        private TextBox integ_font_box;
        private TextBox par_font_box;
        private TextBox peak_font_box;
        private TextBox title_font_box;
        private Button spect_colour_button;
        private Button sim_colour_button;
        private Button axis_colour_button;
        private Button integ_colour_button;
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        public PlotParDialog()
        {
            InitializeComponent();
        }

        public bool spectrum { get => spectrum_check.Checked; set => spectrum_check.Checked = value; }
        public bool simulated { get => simulated_check.Checked; set => simulated_check.Checked = value; }
        public bool axis { get => axis_check.Checked; set => axis_check.Checked = value; }
        public bool frame { get => frame_check.Checked; set => frame_check.Checked = value; }
        public bool grid { get => grid_check.Checked; set => grid_check.Checked = value; }
        public bool integrals { get => integrals_check.Checked; set => integrals_check.Checked = value; }
        public bool integral_values { get => integral_values_check.Checked; set => integral_values_check.Checked = value; }
        public bool peaks { get => peaks_check.Checked; set => peaks_check.Checked = value; }
        public bool parameters { get => parameters_check.Checked; set => parameters_check.Checked = value; }
        public bool par_on_right { get => par_on_right_check.Checked; set => par_on_right_check.Checked = value; }
        public bool title { get => title_check.Checked; set => title_check.Checked = value; }
        public bool colour_contour { get => colour_contour_check.Checked; set => colour_contour_check.Checked = value; }
        /// <summary>
        /// Text comes back as typed, including empty or non-numeric text, for the caller to
        /// convert; the captions give cm for plot width, height and trace offset and mm for pen
        /// thickness and font heights.
        /// </summary>
        public string plot_width { get => plot_width_box.Text; set => plot_width_box.Text = value; }
        public string plot_height { get => plot_height_box.Text; set => plot_height_box.Text = value; }
        public string trace_offset { get => trace_offset_box.Text; set => trace_offset_box.Text = value; }
        public string spect_pen_thichness { get => pen_thickness_box.Text; set => pen_thickness_box.Text = value; }
        public string axis_font_height { get => axis_font_box.Text; set => axis_font_box.Text = value; }
        public string integ_font_height { get => integ_font_box.Text; set => integ_font_box.Text = value; }
        public string par_font_height { get => par_font_box.Text; set => par_font_box.Text = value; }
        public string peak_font_height { get => peak_font_box.Text; set => peak_font_box.Text = value; }
        public string title_font_height { get => title_font_box.Text; set => title_font_box.Text = value; }
        /// <summary>
        /// A colour exists only as its swatch's BackColor, so setting it both stores and displays
        /// the colour.
        /// </summary>
        public Color spect_colour { get => spect_colour_button.BackColor; set => spect_colour_button.BackColor = value; }
        public Color sim_colour { get => sim_colour_button.BackColor; set => sim_colour_button.BackColor = value; }
        public Color axis_colour { get => axis_colour_button.BackColor; set => axis_colour_button.BackColor = value; }
        public Color integ_colour { get => integ_colour_button.BackColor; set => integ_colour_button.BackColor = value; }

        /// <summary>
        /// Lays out a three-column table. Check boxes fill column 0 in rows 0 to 11, and captions
        /// with fields sit in columns 1 and 2 in rows 0 to 8. Colour swatches take rows 9 to 12,
        /// and the OK/Cancel panel spans all three columns in row 13, below both.
        /// </summary>
        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel();
            this.spectrum_check = new CheckBox();
            this.simulated_check = new CheckBox();
            this.axis_check = new CheckBox();
            this.frame_check = new CheckBox();
            this.grid_check = new CheckBox();
            this.integrals_check = new CheckBox();
            this.integral_values_check = new CheckBox();
            this.peaks_check = new CheckBox();
            this.parameters_check = new CheckBox();
            this.par_on_right_check = new CheckBox();
            this.title_check = new CheckBox();
            this.colour_contour_check = new CheckBox();
            this.plot_width_box = new TextBox();
            this.plot_height_box = new TextBox();
            this.trace_offset_box = new TextBox();
            this.pen_thickness_box = new TextBox();
            this.axis_font_box = new TextBox();
            this.integ_font_box = new TextBox();
            this.par_font_box = new TextBox();
            this.peak_font_box = new TextBox();
            this.title_font_box = new TextBox();
            this.spect_colour_button = new Button();
            this.sim_colour_button = new Button();
            this.axis_colour_button = new Button();
            this.integ_colour_button = new Button();
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 3;
            this.table.Location = new Point(8, 8);
            add_check(0, "Spectrum", this.spectrum_check);
            add_check(1, "Simulated spectrum", this.simulated_check);
            add_check(2, "Axis", this.axis_check);
            add_check(3, "Frame", this.frame_check);
            add_check(4, "Grid", this.grid_check);
            add_check(5, "Integrals", this.integrals_check);
            add_check(6, "Integral values", this.integral_values_check);
            add_check(7, "Peak labels", this.peaks_check);
            add_check(8, "Parameters", this.parameters_check);
            add_check(9, "Parameters on right", this.par_on_right_check);
            add_check(10, "Title", this.title_check);
            add_check(11, "Colour contours", this.colour_contour_check);
            add_field(0, "Plot width (cm):", this.plot_width_box);
            add_field(1, "Plot height (cm):", this.plot_height_box);
            add_field(2, "Trace offset (cm):", this.trace_offset_box);
            add_field(3, "Pen thickness (mm):", this.pen_thickness_box);
            add_field(4, "Axis font height (mm):", this.axis_font_box);
            add_field(5, "Integral font height (mm):", this.integ_font_box);
            add_field(6, "Parameter font height (mm):", this.par_font_box);
            add_field(7, "Peak font height (mm):", this.peak_font_box);
            add_field(8, "Title font height (mm):", this.title_font_box);
            add_colour(9, "Spectrum colour:", this.spect_colour_button);
            add_colour(10, "Simulated colour:", this.sim_colour_button);
            add_colour(11, "Axis colour:", this.axis_colour_button);
            add_colour(12, "Integral colour:", this.integ_colour_button);

            this.ok_button.Text = "OK";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Anchor = AnchorStyles.Right;
            this.button_panel.Controls.Add(this.ok_button);
            this.button_panel.Controls.Add(this.cancel_button);
            this.table.Controls.Add(this.button_panel, 0, 13);
            this.table.SetColumnSpan(this.button_panel, 3);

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
            this.Text = "Plot Parameters";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The row is given explicitly, so the check column and the field columns fill
        /// independently of each other.
        /// </summary>
        private void add_check(int row, string caption, CheckBox check)
        {
            check.Text = caption;
            check.AutoSize = true;
            this.table.Controls.Add(check, 0, row);
        }

        private void add_field(int row, string caption, Control control)
        {
            this.table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 1, row);
            this.table.Controls.Add(control, 2, row);
        }

        private void add_colour(int row, string caption, Button swatch)
        {
            // A fixed size and the flat style make the button read as a colour patch filled by its
            // BackColor.
            swatch.Size = new Size(60, 23);
            swatch.FlatStyle = FlatStyle.Flat;
            // All four swatches share one handler, which finds its button through sender.
            swatch.Click += new EventHandler(this.swatch_Click);
            add_field(row, caption, swatch);
        }

        private void swatch_Click(object sender, EventArgs e)
        {
            // The cast holds because only swatch buttons subscribe to this handler, in add_colour.
            Button swatch = (Button)sender;
            using (ColorDialog cd = new ColorDialog())
            {
                // The picker opens on the current colour and only OK writes a new one back; the
                // using block disposes the picker after either outcome.
                cd.Color = swatch.BackColor;
                if (cd.ShowDialog(this) == DialogResult.OK)
                {
                    swatch.BackColor = cd.Color;
                }
            }
        }
    }
}
