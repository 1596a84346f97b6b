/*
 * Keeps each phase slider and its text box in step and raises PhaseChanged on every edit, so the
 * owner can preview the trial phase. Typing in a box moves its slider to the rounded, clamped
 * value, and dragging a slider writes its whole-degree value into the box, which then runs the
 * same path. The properties read the boxes rather than the sliders, so typed decimals or values
 * beyond the slider range survive. Setting ph0 or ph1 from code also raises PhaseChanged through
 * the box.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Interactive phasing, started by the Phase button: the zero and first order phase in
    /// degrees (slider or typed), the pivot of the first order phase in ppm and, for 2D, the
    /// dimension phased. Every change raises PhaseChanged so the caller can redraw the spectrum
    /// with the trial phase; OK applies it, Cancel leaves the data as it was.
    /// </summary>
    public class PhaseDialog : Form
    {
        private TableLayoutPanel table;
        private TrackBar ph0_bar;
        private TextBox ph0_box;
        private TrackBar ph1_bar;
        private TextBox ph1_box;
        private TextBox pivot_box;
        private ComboBox dimension_combo;
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;
        /// <summary>
        /// Set while box_changed moves a slider, so a nested call during that update returns at
        /// once.
        /// </summary>
        private bool updating;

        public event EventHandler PhaseChanged;

        public PhaseDialog(bool two_d)
        {
            InitializeComponent();
            // For 1D data the combo stays on F2 and cannot be changed.
            dimension_combo.Enabled = two_d;
        }

        /// <summary>Zero order phase in degrees; 0 when the box does not hold a number.</summary>
        public double ph0 { get => parse(ph0_box.Text); set => ph0_box.Text = value.ToString("F1", CultureInfo.InvariantCulture); }
        /// <summary>First order phase in degrees across the whole spectrum.</summary>
        public double ph1 { get => parse(ph1_box.Text); set => ph1_box.Text = value.ToString("F1", CultureInfo.InvariantCulture); }
        /// <summary>Pivot in ppm, as text.</summary>
        public string pivot { get => pivot_box.Text; set => pivot_box.Text = value; }
        /// <summary>0 = F2 (direct), 1 = F1; 2D only.</summary>
        public int dimension { get => dimension_combo.SelectedIndex; set => dimension_combo.SelectedIndex = value; }

        private static double parse(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel();
            this.ph0_bar = new TrackBar();
            this.ph0_box = new TextBox();
            this.ph1_bar = new TrackBar();
            this.ph1_box = new TextBox();
            this.pivot_box = new TextBox();
            this.dimension_combo = new ComboBox();
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.table.SuspendLayout();
            this.SuspendLayout();

            this.table.AutoSize = true;
            this.table.ColumnCount = 3;
            this.table.Location = new Point(8, 8);
            this.ph0_bar.Minimum = -180;
            this.ph0_bar.Maximum = 180;
            this.ph0_bar.TickFrequency = 30;
            this.ph0_bar.Width = 300;
            this.ph1_bar.Minimum = -720;
            this.ph1_bar.Maximum = 720;
            this.ph1_bar.TickFrequency = 90;
            this.ph1_bar.Width = 300;
            this.ph0_box.Width = 70;
            this.ph1_box.Width = 70;
            this.pivot_box.Width = 70;
            this.ph0_box.Text = "0.0";
            this.ph1_box.Text = "0.0";
            this.dimension_combo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dimension_combo.Items.AddRange(new object[] { "F2", "F1" });
            this.dimension_combo.SelectedIndex = 0;
            add_row("PH0 (deg):", this.ph0_bar, this.ph0_box);
            add_row("PH1 (deg):", this.ph1_bar, this.ph1_box);
            add_row("Pivot (ppm):", this.pivot_box, null);
            add_row("Dimension:", this.dimension_combo, null);

            this.ph0_bar.Scroll += (s, e) => bar_moved(this.ph0_bar, this.ph0_box);
            this.ph1_bar.Scroll += (s, e) => bar_moved(this.ph1_bar, this.ph1_box);
            this.ph0_box.TextChanged += (s, e) => box_changed(this.ph0_bar, this.ph0_box);
            this.ph1_box.TextChanged += (s, e) => box_changed(this.ph1_bar, this.ph1_box);
            this.pivot_box.TextChanged += (s, e) => changed();
            this.dimension_combo.SelectedIndexChanged += (s, e) => changed();

            this.ok_button.Text = "Apply";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Anchor = AnchorStyles.Right;
            this.button_panel.Controls.Add(this.ok_button);
            this.button_panel.Controls.Add(this.cancel_button);
            this.table.Controls.Add(this.button_panel, 0, this.table.RowCount);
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
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Phase";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void bar_moved(TrackBar bar, TextBox box)
        {
            // Writing the box fires its TextChanged, so box_changed then syncs the slider and
            // raises PhaseChanged; a slider at -45 writes "-45.0".
            box.Text = bar.Value.ToString("F1", CultureInfo.InvariantCulture);
        }

        private void box_changed(TrackBar bar, TextBox box)
        {
            if (updating) return;
            updating = true;
            // Text that is not a number counts as 0, decimals round to a whole degree (12.6
            // becomes 13), and values outside the range clamp: 200 sets the PH0 slider to 180
            // while the box keeps 200.
            int value = (int)Math.Round(parse(box.Text));
            bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));
            updating = false;
            changed();
        }

        private void changed()
        {
            PhaseChanged?.Invoke(this, EventArgs.Empty);
        }

        private void add_row(string caption, Control control, Control extra)
        {
            // RowCount++ yields the old count, so rows stack in call order and the button panel
            // added afterwards lands in row 4.
            int row = this.table.RowCount++;
            this.table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            this.table.Controls.Add(control, 1, row);
            if (extra != null) this.table.Controls.Add(extra, 2, row);
        }
    }
}
