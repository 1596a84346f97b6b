/*
 * Edits twelve shift slots in a dialog whose seven-column table holds, from row 2 down, one row of
 * controls per slot, with the frequency label and the Hz/ppm choice in row 0 and headers in row 1.
 * The slot properties read and write those controls directly, so values go in and come out as the
 * text shown. The caller builds the dialog with the spectrometer frequency and should set
 * shift_unit before filling the shift boxes. After that, every switch of the unit radios rewrites
 * the shift boxes through unit_CheckedChanged, which uses shown_unit to tell a real switch from
 * one made by the setter.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the twelve chemical shift slots of the spin system. A slot whose type is empty or
    /// "0" is unused. Shifts are in Hz or ppm as shift_unit says; switching the unit here converts
    /// the shown values with the spectrometer frequency passed in.
    /// </summary>
    public class ShiftDialog : Form
    {
        private const int N_SLOTS = 12;
        private double sfo1;            // MHz, for the Hz <-> ppm conversion
        private int shown_unit;         // unit the shift boxes are in: 0 = Hz, 1 = ppm
        private TableLayoutPanel table;
        public Label FreqLabel;
        private FlowLayoutPanel unit_panel;
        private RadioButton hz_radio;
        private RadioButton ppm_radio;
        /// <summary>
        /// Each control array is indexed by slot, 0 to N_SLOTS - 1, and filled in
        /// InitializeComponent. The public properties below reach slot k through index k.
        /// </summary>
        private ComboBox[] type_combo = new ComboBox[N_SLOTS];
        private TextBox[] label_box = new TextBox[N_SLOTS];
        private TextBox[] species_box = new TextBox[N_SLOTS];
        private ComboBox[] spin_combo = new ComboBox[N_SLOTS];
        private TextBox[] freq_box = new TextBox[N_SLOTS];
        private CheckBox[] iterate_check = new CheckBox[N_SLOTS];
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        public ShiftDialog(double sfo1)
        {
            // sfo1 is stored before the controls exist. shown_unit keeps its default 0, which
            // matches the Hz radio that InitializeComponent checks.
            this.sfo1 = sfo1;
            InitializeComponent();
        }

        /// <summary>
        /// Any value other than 0 or 1 leaves both radios unchecked, and the getter then reports 0
        /// (Hz).
        /// </summary>
        public int shift_unit
        {
            get => ppm_radio.Checked ? 1 : 0;
            set
            {
                // the caller loads the shifts in this unit, so nothing is converted
                shown_unit = value;
                hz_radio.Checked = value == 0;
                ppm_radio.Checked = value == 1;
            }
        }

        /// <summary>
        /// Type and shift are the raw box text, with the shift in the unit shown at that moment.
        /// Spin is the list index, and -1 means nothing is chosen. The spin list is DropDownList,
        /// so setting an index beyond the nine entries throws, while the type combo accepts any
        /// typed text.
        /// </summary>
        public string type_0 { get => type_combo[0].Text; set => type_combo[0].Text = value; }
        public string label_0 { get => label_box[0].Text; set => label_box[0].Text = value; }
        public string species_0 { get => species_box[0].Text; set => species_box[0].Text = value; }
        public int spin_0 { get => spin_combo[0].SelectedIndex; set => spin_combo[0].SelectedIndex = value; }
        public string freq_0 { get => freq_box[0].Text; set => freq_box[0].Text = value; }
        public bool iterate_0 { get => iterate_check[0].Checked; set => iterate_check[0].Checked = value; }
        public string type_1 { get => type_combo[1].Text; set => type_combo[1].Text = value; }
        public string label_1 { get => label_box[1].Text; set => label_box[1].Text = value; }
        public string species_1 { get => species_box[1].Text; set => species_box[1].Text = value; }
        public int spin_1 { get => spin_combo[1].SelectedIndex; set => spin_combo[1].SelectedIndex = value; }
        public string freq_1 { get => freq_box[1].Text; set => freq_box[1].Text = value; }
        public bool iterate_1 { get => iterate_check[1].Checked; set => iterate_check[1].Checked = value; }
        public string type_2 { get => type_combo[2].Text; set => type_combo[2].Text = value; }
        public string label_2 { get => label_box[2].Text; set => label_box[2].Text = value; }
        public string species_2 { get => species_box[2].Text; set => species_box[2].Text = value; }
        public int spin_2 { get => spin_combo[2].SelectedIndex; set => spin_combo[2].SelectedIndex = value; }
        public string freq_2 { get => freq_box[2].Text; set => freq_box[2].Text = value; }
        public bool iterate_2 { get => iterate_check[2].Checked; set => iterate_check[2].Checked = value; }
        public string type_3 { get => type_combo[3].Text; set => type_combo[3].Text = value; }
        public string label_3 { get => label_box[3].Text; set => label_box[3].Text = value; }
        public string species_3 { get => species_box[3].Text; set => species_box[3].Text = value; }
        public int spin_3 { get => spin_combo[3].SelectedIndex; set => spin_combo[3].SelectedIndex = value; }
        public string freq_3 { get => freq_box[3].Text; set => freq_box[3].Text = value; }
        public bool iterate_3 { get => iterate_check[3].Checked; set => iterate_check[3].Checked = value; }
        public string type_4 { get => type_combo[4].Text; set => type_combo[4].Text = value; }
        public string label_4 { get => label_box[4].Text; set => label_box[4].Text = value; }
        public string species_4 { get => species_box[4].Text; set => species_box[4].Text = value; }
        public int spin_4 { get => spin_combo[4].SelectedIndex; set => spin_combo[4].SelectedIndex = value; }
        public string freq_4 { get => freq_box[4].Text; set => freq_box[4].Text = value; }
        public bool iterate_4 { get => iterate_check[4].Checked; set => iterate_check[4].Checked = value; }
        public string type_5 { get => type_combo[5].Text; set => type_combo[5].Text = value; }
        public string label_5 { get => label_box[5].Text; set => label_box[5].Text = value; }
        public string species_5 { get => species_box[5].Text; set => species_box[5].Text = value; }
        public int spin_5 { get => spin_combo[5].SelectedIndex; set => spin_combo[5].SelectedIndex = value; }
        public string freq_5 { get => freq_box[5].Text; set => freq_box[5].Text = value; }
        public bool iterate_5 { get => iterate_check[5].Checked; set => iterate_check[5].Checked = value; }
        public string type_6 { get => type_combo[6].Text; set => type_combo[6].Text = value; }
        public string label_6 { get => label_box[6].Text; set => label_box[6].Text = value; }
        public string species_6 { get => species_box[6].Text; set => species_box[6].Text = value; }
        public int spin_6 { get => spin_combo[6].SelectedIndex; set => spin_combo[6].SelectedIndex = value; }
        public string freq_6 { get => freq_box[6].Text; set => freq_box[6].Text = value; }
        public bool iterate_6 { get => iterate_check[6].Checked; set => iterate_check[6].Checked = value; }
        public string type_7 { get => type_combo[7].Text; set => type_combo[7].Text = value; }
        public string label_7 { get => label_box[7].Text; set => label_box[7].Text = value; }
        public string species_7 { get => species_box[7].Text; set => species_box[7].Text = value; }
        public int spin_7 { get => spin_combo[7].SelectedIndex; set => spin_combo[7].SelectedIndex = value; }
        public string freq_7 { get => freq_box[7].Text; set => freq_box[7].Text = value; }
        public bool iterate_7 { get => iterate_check[7].Checked; set => iterate_check[7].Checked = value; }
        public string type_8 { get => type_combo[8].Text; set => type_combo[8].Text = value; }
        public string label_8 { get => label_box[8].Text; set => label_box[8].Text = value; }
        public string species_8 { get => species_box[8].Text; set => species_box[8].Text = value; }
        public int spin_8 { get => spin_combo[8].SelectedIndex; set => spin_combo[8].SelectedIndex = value; }
        public string freq_8 { get => freq_box[8].Text; set => freq_box[8].Text = value; }
        public bool iterate_8 { get => iterate_check[8].Checked; set => iterate_check[8].Checked = value; }
        public string type_9 { get => type_combo[9].Text; set => type_combo[9].Text = value; }
        public string label_9 { get => label_box[9].Text; set => label_box[9].Text = value; }
        public string species_9 { get => species_box[9].Text; set => species_box[9].Text = value; }
        public int spin_9 { get => spin_combo[9].SelectedIndex; set => spin_combo[9].SelectedIndex = value; }
        public string freq_9 { get => freq_box[9].Text; set => freq_box[9].Text = value; }
        public bool iterate_9 { get => iterate_check[9].Checked; set => iterate_check[9].Checked = value; }
        public string type_10 { get => type_combo[10].Text; set => type_combo[10].Text = value; }
        public string label_10 { get => label_box[10].Text; set => label_box[10].Text = value; }
        public string species_10 { get => species_box[10].Text; set => species_box[10].Text = value; }
        public int spin_10 { get => spin_combo[10].SelectedIndex; set => spin_combo[10].SelectedIndex = value; }
        public string freq_10 { get => freq_box[10].Text; set => freq_box[10].Text = value; }
        public bool iterate_10 { get => iterate_check[10].Checked; set => iterate_check[10].Checked = value; }
        public string type_11 { get => type_combo[11].Text; set => type_combo[11].Text = value; }
        public string label_11 { get => label_box[11].Text; set => label_box[11].Text = value; }
        public string species_11 { get => species_box[11].Text; set => species_box[11].Text = value; }
        public int spin_11 { get => spin_combo[11].SelectedIndex; set => spin_combo[11].SelectedIndex = value; }
        public string freq_11 { get => freq_box[11].Text; set => freq_box[11].Text = value; }
        public bool iterate_11 { get => iterate_check[11].Checked; set => iterate_check[11].Checked = value; }

        /// <summary>
        /// The layout fills row 0 with the frequency label and unit panel, row 1 with headers, and
        /// rows 2 to 13 with the slots. The OK and Cancel buttons go in row N_SLOTS + 2. Their
        /// DialogResult values close the form when it is shown modally, and Enter and Escape reach
        /// them through AcceptButton and CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel();
            this.FreqLabel = new Label();
            this.unit_panel = new FlowLayoutPanel();
            this.hz_radio = new RadioButton();
            this.ppm_radio = new RadioButton();
            for (int i = 0; i < N_SLOTS; i++)
            {
                this.type_combo[i] = new ComboBox();
                this.label_box[i] = new TextBox();
                this.species_box[i] = new TextBox();
                this.spin_combo[i] = new ComboBox();
                this.freq_box[i] = new TextBox();
                this.iterate_check[i] = new CheckBox();
            }
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 7;
            this.table.Location = new Point(8, 8);

            this.FreqLabel.AutoSize = true;
            this.FreqLabel.Anchor = AnchorStyles.Left;
            this.table.Controls.Add(this.FreqLabel, 0, 0);
            this.table.SetColumnSpan(this.FreqLabel, 3);
            this.hz_radio.Text = "Hz";
            this.hz_radio.AutoSize = true;
            this.hz_radio.Checked = true;
            this.ppm_radio.Text = "ppm";
            this.ppm_radio.AutoSize = true;
            this.ppm_radio.CheckedChanged += new EventHandler(this.unit_CheckedChanged);
            this.unit_panel.AutoSize = true;
            this.unit_panel.Controls.Add(new Label { Text = "Shift unit:", AutoSize = true, Margin = new Padding(3, 5, 3, 0) });
            this.unit_panel.Controls.Add(this.hz_radio);
            this.unit_panel.Controls.Add(this.ppm_radio);
            this.table.Controls.Add(this.unit_panel, 3, 0);
            this.table.SetColumnSpan(this.unit_panel, 4);

            string[] headers = { "#", "Type", "Label", "Species", "Spin I", "Shift", "Iterate" };
            for (int c = 0; c < headers.Length; c++)
            {
                this.table.Controls.Add(new Label { Text = headers[c], AutoSize = true, Anchor = AnchorStyles.Left }, c, 1);
            }
            for (int i = 0; i < N_SLOTS; i++)
            {
                this.type_combo[i].Width = 60;
                this.type_combo[i].Items.AddRange(new object[] { "0", "1", "2", "3", "4", "2*1", "2*2", "2*3" });
                this.label_box[i].Width = 60;
                this.species_box[i].Width = 60;
                this.spin_combo[i].Width = 60;
                this.spin_combo[i].DropDownStyle = ComboBoxStyle.DropDownList;
                // index k is the stored spin k + 1, i.e. I = (k + 1) / 2
                this.spin_combo[i].Items.AddRange(new object[] { "1/2", "1", "3/2", "2", "5/2", "3", "7/2", "4", "9/2" });
                this.freq_box[i].Width = 90;
                this.iterate_check[i].AutoSize = true;
                this.iterate_check[i].Anchor = AnchorStyles.None;
                this.table.Controls.Add(new Label { Text = (i + 1).ToString(), AutoSize = true, Anchor = AnchorStyles.Left }, 0, i + 2);
                this.table.Controls.Add(this.type_combo[i], 1, i + 2);
                this.table.Controls.Add(this.label_box[i], 2, i + 2);
                this.table.Controls.Add(this.species_box[i], 3, i + 2);
                this.table.Controls.Add(this.spin_combo[i], 4, i + 2);
                this.table.Controls.Add(this.freq_box[i], 5, i + 2);
                this.table.Controls.Add(this.iterate_check[i], 6, i + 2);
            }

            this.ok_button.Text = "OK";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Anchor = AnchorStyles.Right;
            this.button_panel.Controls.Add(this.ok_button);
            this.button_panel.Controls.Add(this.cancel_button);
            this.table.Controls.Add(this.button_panel, 0, N_SLOTS + 2);
            this.table.SetColumnSpan(this.button_panel, 7);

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
            this.Text = "Chemical Shifts";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Converts the shown shifts when the user switches between Hz and ppm, so that each
        /// value still means the same frequency.
        /// </summary>
        private void unit_CheckedChanged(object sender, EventArgs e)
        {
            // Only ppm_radio is wired, but it raises CheckedChanged whether it becomes checked or
            // unchecked, so both directions of a switch arrive here.
            int unit = shift_unit;
            // The shift_unit setter has already set shown_unit, so a change made by the caller
            // ends here without touching the boxes.
            if (unit == shown_unit)
            {
                return;
            }
            // Going to ppm divides by the frequency in MHz, and going to Hz multiplies by it. At
            // 400 MHz, 1234.5 Hz becomes 3.086250 ppm. sfo1 must be non-zero for this to give
            // finite values.
            double factor = (unit == 1) ? 1.0 / sfo1 : sfo1;
            for (int i = 0; i < N_SLOTS; i++)
            {
                double f;
                // Boxes that don't parse, such as empty unused slots, are left as they are.
                // Parsing and printing use the same number format, so a value can go back and
                // forth.
                if (double.TryParse(freq_box[i].Text, NumberStyles.Float, SW_main.num_format, out f))
                {
                    // F4 keeps four decimals, so a round trip can shift a value. With the numbers
                    // above, 3.0863 ppm returns as 1234.52 Hz, not 1234.5.
                    freq_box[i].Text = (f * factor).ToString("F4", SW_main.num_format);
                }
            }
            // Recording the new unit makes the next switch convert from it. Without this, a later
            // switch back would not be detected as a change.
            shown_unit = unit;
        }
    }
}
