/*
 * Lays out the simulation options as one six-column table of three side-by-side sections and
 * exposes each control as a string or bool property that the caller fills before ShowDialog and
 * reads back after OK. InitializeComponent builds the sections through add_heading and add_row,
 * which share the per-section row counters in next_row, and box_row packs the population and
 * permutation boxes into single cells. Nothing is validated or converted here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the simulation options: line shape, the spectral window used when no data spectrum
    /// is loaded, the iteration limits and the exchange (DNMR) parameters. Numbers go in and out
    /// as text; the caller converts them.
    /// </summary>
    public class SimOptionsDialog : Form
    {
        private TableLayoutPanel table;
        private RadioButton lorentz_radio;
        private RadioButton gauss_radio;
        private TextBox linewidth_box;
        private TextBox group_linewidth_box;
        private TextBox trans_thresh_box;
        private TextBox offset_box;
        private TextBox sw_box;
        private TextBox sf_box;
        private TextBox size_box;
        private CheckBox optimize_check;
        private CheckBox autoassign_check;
        private CheckBox autoignore_check;
        private TextBox itrlim_box;
        private TextBox rmslim_box;
        private TextBox asnrms_box;
        private TextBox rngfra_box;
        private TextBox asnlim_box;
        private TextBox ignlim_box;
        private TextBox asnmod_box;
        private TextBox time_out_box;
        private TextBox t2_box;
        private CheckBox mu_check;
        private TextBox nconfig_box;
        private TextBox rc12_box;
        private TextBox rc13_box;
        private TextBox rc23_box;
        /// <summary>
        /// Sizes match pop1 to pop3 and pv21 to pv35, which read the boxes left to right; the boxes
        /// themselves are only created in InitializeComponent.
        /// </summary>
        private TextBox[] pop_box = new TextBox[3];
        private TextBox[] pv2_box = new TextBox[5];
        private TextBox[] pv3_box = new TextBox[5];
        /// <summary>
        /// Index 0 holds the line shape and spectrum section, 1 the iteration section and 2 the
        /// exchange section, in column pairs 0-1, 2-3 and 4-5.
        /// </summary>
        private int[] next_row = new int[3];  // next free table row of each section
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        /// <summary>
        /// spectrum is true when a data spectrum is loaded; its spectral window is then not
        /// editable here.
        /// </summary>
        public SimOptionsDialog(bool spectrum)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates these boxes; disabled boxes still
            // show and return whatever text the caller set.
            offset_box.Enabled = !spectrum;
            sw_box.Enabled = !spectrum;
            sf_box.Enabled = !spectrum;
            size_box.Enabled = !spectrum;
        }

        /// <summary>true = Lorentzian, false = Gaussian</summary>
        public bool lineshape { get => lorentz_radio.Checked; set { lorentz_radio.Checked = value; gauss_radio.Checked = !value; } }
        public string linewidth { get => linewidth_box.Text; set => linewidth_box.Text = value; }
        public string group_linewidth { get => group_linewidth_box.Text; set => group_linewidth_box.Text = value; }
        public string trans_thresh { get => trans_thresh_box.Text; set => trans_thresh_box.Text = value; }
        public string offset { get => offset_box.Text; set => offset_box.Text = value; }
        public string sw { get => sw_box.Text; set => sw_box.Text = value; }
        public string sf { get => sf_box.Text; set => sf_box.Text = value; }
        public string size { get => size_box.Text; set => size_box.Text = value; }
        public bool optimize { get => optimize_check.Checked; set => optimize_check.Checked = value; }
        public bool autoassign { get => autoassign_check.Checked; set => autoassign_check.Checked = value; }
        public bool autoignore { get => autoignore_check.Checked; set => autoignore_check.Checked = value; }
        public string itrlim { get => itrlim_box.Text; set => itrlim_box.Text = value; }
        public string rmslim { get => rmslim_box.Text; set => rmslim_box.Text = value; }
        public string asnrms { get => asnrms_box.Text; set => asnrms_box.Text = value; }
        public string rngfra { get => rngfra_box.Text; set => rngfra_box.Text = value; }
        public string asnlim { get => asnlim_box.Text; set => asnlim_box.Text = value; }
        public string ignlim { get => ignlim_box.Text; set => ignlim_box.Text = value; }
        public string asnmod { get => asnmod_box.Text; set => asnmod_box.Text = value; }
        public string time_out { get => time_out_box.Text; set => time_out_box.Text = value; }
        public string t2 { get => t2_box.Text; set => t2_box.Text = value; }
        public bool mu { get => mu_check.Checked; set => mu_check.Checked = value; }
        public string nconfig { get => nconfig_box.Text; set => nconfig_box.Text = value; }
        public string rc12 { get => rc12_box.Text; set => rc12_box.Text = value; }
        public string rc13 { get => rc13_box.Text; set => rc13_box.Text = value; }
        public string rc23 { get => rc23_box.Text; set => rc23_box.Text = value; }
        public string pop1 { get => pop_box[0].Text; set => pop_box[0].Text = value; }
        public string pop2 { get => pop_box[1].Text; set => pop_box[1].Text = value; }
        public string pop3 { get => pop_box[2].Text; set => pop_box[2].Text = value; }
        public string pv21 { get => pv2_box[0].Text; set => pv2_box[0].Text = value; }
        public string pv22 { get => pv2_box[1].Text; set => pv2_box[1].Text = value; }
        public string pv23 { get => pv2_box[2].Text; set => pv2_box[2].Text = value; }
        public string pv24 { get => pv2_box[3].Text; set => pv2_box[3].Text = value; }
        public string pv25 { get => pv2_box[4].Text; set => pv2_box[4].Text = value; }
        public string pv31 { get => pv3_box[0].Text; set => pv3_box[0].Text = value; }
        public string pv32 { get => pv3_box[1].Text; set => pv3_box[1].Text = value; }
        public string pv33 { get => pv3_box[2].Text; set => pv3_box[2].Text = value; }
        public string pv34 { get => pv3_box[3].Text; set => pv3_box[3].Text = value; }
        public string pv35 { get => pv3_box[4].Text; set => pv3_box[4].Text = value; }

        /// <summary>
        /// Within a section the order of add_row calls is the order on screen. Lorentzian starts
        /// checked, and the two radios are the only ones in the table, so they clear each other.
        /// The button panel goes at row RowCount, which ends as 13: section 1 fills rows 0 to 12
        /// with one heading and twelve rows, more than section 0 (11 rows) or section 2 (10), so OK
        /// and Cancel sit below the tallest column across all six columns.
        /// </summary>
        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel();
            this.lorentz_radio = new RadioButton();
            this.gauss_radio = new RadioButton();
            this.linewidth_box = new TextBox();
            this.group_linewidth_box = new TextBox();
            this.trans_thresh_box = new TextBox();
            this.offset_box = new TextBox();
            this.sw_box = new TextBox();
            this.sf_box = new TextBox();
            this.size_box = new TextBox();
            this.optimize_check = new CheckBox();
            this.autoassign_check = new CheckBox();
            this.autoignore_check = new CheckBox();
            this.itrlim_box = new TextBox();
            this.rmslim_box = new TextBox();
            this.asnrms_box = new TextBox();
            this.rngfra_box = new TextBox();
            this.asnlim_box = new TextBox();
            this.ignlim_box = new TextBox();
            this.asnmod_box = new TextBox();
            this.time_out_box = new TextBox();
            this.t2_box = new TextBox();
            this.mu_check = new CheckBox();
            this.nconfig_box = new TextBox();
            this.rc12_box = new TextBox();
            this.rc13_box = new TextBox();
            this.rc23_box = new TextBox();
            for (int i = 0; i < 3; i++)
            {
                this.pop_box[i] = new TextBox();
            }
            for (int i = 0; i < 5; i++)
            {
                this.pv2_box[i] = new TextBox();
                this.pv3_box[i] = new TextBox();
            }
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 6;
            this.table.Location = new Point(8, 8);

            // three sections side by side, each a caption column and a value column
            this.lorentz_radio.Text = "Lorentzian";
            this.lorentz_radio.AutoSize = true;
            this.lorentz_radio.Checked = true;
            this.gauss_radio.Text = "Gaussian";
            this.gauss_radio.AutoSize = true;
            add_heading(0, "Line shape");
            add_row(0, "", this.lorentz_radio);
            add_row(0, "", this.gauss_radio);
            add_row(0, "Line width (Hz):", this.linewidth_box);
            add_row(0, "Grouping line width (Hz):", this.group_linewidth_box);
            add_row(0, "Transition threshold:", this.trans_thresh_box);
            add_heading(0, "Spectrum (without data)");
            add_row(0, "Offset (Hz):", this.offset_box);
            add_row(0, "Spectral width (Hz):", this.sw_box);
            add_row(0, "Frequency (MHz):", this.sf_box);
            add_row(0, "Size (points):", this.size_box);

            this.optimize_check.Text = "Optimize";
            this.optimize_check.AutoSize = true;
            this.autoassign_check.Text = "Autoassign";
            this.autoassign_check.AutoSize = true;
            this.autoignore_check.Text = "Autoignore";
            this.autoignore_check.AutoSize = true;
            add_heading(1, "Iteration");
            add_row(1, "", this.optimize_check);
            add_row(1, "", this.autoassign_check);
            add_row(1, "", this.autoignore_check);
            add_row(1, "Iteration limit:", this.itrlim_box);
            add_row(1, "RMS limit:", this.rmslim_box);
            add_row(1, "Autoassign RMS:", this.asnrms_box);
            add_row(1, "Range fraction (%):", this.rngfra_box);
            add_row(1, "Assign limit:", this.asnlim_box);
            add_row(1, "Autoignore limit:", this.ignlim_box);
            add_row(1, "Assign mode:", this.asnmod_box);
            add_row(1, "Time out (s):", this.time_out_box);

            this.mu_check.Text = "Mutual exchange (MU)";
            this.mu_check.AutoSize = true;
            add_heading(2, "Exchange (DNMR)");
            add_row(2, "T2 (s):", this.t2_box);
            add_row(2, "", this.mu_check);
            add_row(2, "Configurations:", this.nconfig_box);
            add_row(2, "Rate 1-2 (1/s):", this.rc12_box);
            add_row(2, "Rate 1-3 (1/s):", this.rc13_box);
            add_row(2, "Rate 2-3 (1/s):", this.rc23_box);
            add_row(2, "Populations 1, 2, 3:", box_row(this.pop_box, 50));
            add_row(2, "Permutation 2:", box_row(this.pv2_box, 30));
            add_row(2, "Permutation 3:", box_row(this.pv3_box, 30));

            this.ok_button.Text = "OK";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Anchor = AnchorStyles.Right;
            this.button_panel.Controls.Add(this.ok_button);
            this.button_panel.Controls.Add(this.cancel_button);
            this.table.Controls.Add(this.button_panel, 0, this.table.RowCount);
            this.table.SetColumnSpan(this.button_panel, 6);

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
            this.Text = "Simulation Options";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Puts the title in the section's caption column, spanning both of its columns, and takes
        /// one row from next_row. Unlike add_row it does not raise table.RowCount, so a section
        /// ending with a heading would not push the button row down.
        /// </summary>
        private void add_heading(int section, string title)
        {
            Label heading = new Label { Text = title, AutoSize = true };
            this.table.Controls.Add(heading, 2 * section, next_row[section]++);
            this.table.SetColumnSpan(heading, 2);
        }

        /// <summary>
        /// Takes the section's next row, puts a left-anchored caption label in column 2 * section
        /// and the control in the column after it, then raises RowCount to at least row + 1. For
        /// example, the first add_row(2, ...) after its heading lands in row 1, columns 4 and 5. An
        /// empty caption still adds a label, keeping checkboxes and radios in the value column.
        /// </summary>
        private void add_row(int section, string caption, Control control)
        {
            int row = next_row[section]++;
            this.table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 2 * section, row);
            this.table.Controls.Add(control, 2 * section + 1, row);
            this.table.RowCount = Math.Max(this.table.RowCount, row + 1);
        }

        /// <summary>Puts several narrow boxes side by side for one row.</summary>
        private FlowLayoutPanel box_row(TextBox[] boxes, int width)
        {
            // Zero margin and no wrapping keep all the boxes on one line inside the value cell;
            // each box gets the same width, 50 for populations and 30 for permutations.
            FlowLayoutPanel flow = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0), WrapContents = false };
            foreach (TextBox box in boxes)
            {
                box.Width = width;
                flow.Controls.Add(box);
            }
            return flow;
        }
    }
}
