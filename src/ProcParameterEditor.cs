/*
 * Builds a tabbed editor whose rows hold one control per dimension, kept in three-element arrays
 * indexed 0 for the direct dimension and 1 and 2 for the indirect ones, plus single controls for
 * one-off values. The constructor's data mode decides which columns are enabled. The public
 * properties read or write the controls directly; the caller fills them and the sfo fields before
 * showing the dialog, and reads them back after OK. The Load handler then fills the read-only
 * frequency boxes and sizes the tab control to its largest page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the processing parameters of all dimensions. Per-dimension values sit in three
    /// columns: F2 (direct), F1 / Z and Y; the indirect columns are enabled only for 2D (F1) and
    /// 3D (both) data. Numbers go in and out as text and list choices as indexes; the caller
    /// converts them.
    /// </summary>
    public class ProcParameterEditor : Form
    {
        /// <summary>
        /// dim_row reads this as i &lt;= data_mode: 0 enables only the direct column, 1 also column
        /// [1], and 2 all three. A value above 2 enables all and a negative one none. It also gates
        /// the acquisition order combo, which is enabled only for 2.
        /// </summary>
        private int data_mode;          // 0 = 1D, 1 = 2D, 2 = 3D
        private TableLayoutPanel outer_table;
        /// <summary>
        /// Each TabPage added by new_page holds exactly one table as its first control, which the
        /// Load handler measures.
        /// </summary>
        private TabControl tabs;
        // per-dimension controls: [0] = F2 (direct), [1] = F1 / Z, [2] = Y; [0] stays null for
        // the indirect-only ones (ref_freq to hw_shape)
        private ComboBox[] size_combo = new ComboBox[3];
        private TextBox[] sf_box = new TextBox[3];
        private TextBox[] fpcor_box = new TextBox[3];
        private CheckBox[] reverse_check = new CheckBox[3];
        private CheckBox[] fid_bias_check = new CheckBox[3];
        /// <summary>
        /// new_combos fills only indexes 1 and 2, and index [0] gets a separate list. Both must
        /// exist before the Basics page is built, since dim_row leaves a null cell empty.
        /// </summary>
        private ComboBox[] det_mode_combo = new ComboBox[3];
        private ComboBox[] window_combo = new ComboBox[3];
        private TextBox[] lb_box = new TextBox[3];
        private TextBox[] gb_box = new TextBox[3];
        private TextBox[] ssb_box = new TextBox[3];
        private ComboBox[] phasing_combo = new ComboBox[3];
        private TextBox[] ph0_box = new TextBox[3];
        private TextBox[] ph1_box = new TextBox[3];
        private TextBox[] abs_filter_box = new TextBox[3];
        private TextBox[] abs_threshold_box = new TextBox[3];
        private TextBox[] abs_lambda_box = new TextBox[3];
        private ComboBox[] lp_type_combo = new ComboBox[3];
        private TextBox[] lp_coef_box = new TextBox[3];
        private TextBox[] lp_cutoff_box = new TextBox[3];
        private TextBox[] lp_input_box = new TextBox[3];
        private TextBox[] lp_pred_box = new TextBox[3];
        /// <summary>
        /// No property reaches index 0 of these indirect-only arrays, so the null slot is never
        /// read.
        /// </summary>
        private TextBox[] ref_freq_box = new TextBox[3];
        private TextBox[] sw_box = new TextBox[3];
        private TextBox[] loop_gain_box = new TextBox[3];
        private TextBox[] threshold_box = new TextBox[3];
        private TextBox[] mask_points_box = new TextBox[3];
        private TextBox[] rec_width_box = new TextBox[3];
        private ComboBox[] hw_shape_combo = new ComboBox[3];
        /// <summary>
        /// These are single controls, not one per dimension; single_row never disables them, so
        /// they stay editable in any data mode.
        /// </summary>
        private TextBox group_delay_box;
        private ComboBox aqseq_combo;
        private ComboBox filter_type_combo;
        private TextBox filter_points_box;
        private TextBox abs_poly_box;
        private TextBox left_shift_box;
        private TextBox cls_box;
        private TextBox peak_pick_mi_box;
        private TextBox peak_pick_pc_box;
        private TextBox vsf_box;
        // read-only display of the transmitter frequencies
        private TextBox[] sfo_box = new TextBox[3];
        private FlowLayoutPanel button_panel;
        private Button ok_button;
        private Button cancel_button;

        // transmitter frequencies in MHz, shown read-only
        public double sfo1;
        /// <summary>
        /// These are plain fields that only the Load handler reads, so values set after the dialog
        /// has first been shown do not reach the display.
        /// </summary>
        public double sfo2;
        public double sfo3;

        public ProcParameterEditor(int data_mode)
        {
            // Stored before InitializeComponent because dim_row and the acquisition-order combo
            // read it while the layout is built.
            this.data_mode = data_mode;
            InitializeComponent();
        }

        /// <summary>
        /// Index properties return SelectedIndex, which is -1 until something is selected because
        /// new_combo selects nothing. A size index k stands for 64 shifted left k times, so 4 means
        /// 1024 points and 13 means 524288.
        /// </summary>
        public int size { get => size_combo[0].SelectedIndex; set => size_combo[0].SelectedIndex = value; }
        /// <summary>
        /// The _f1 suffix reads column [1] (F1 / Z) and _f2 reads column [2] (Y); the unsuffixed
        /// name reads the direct F2 column [0].
        /// </summary>
        public int size_f1 { get => size_combo[1].SelectedIndex; set => size_combo[1].SelectedIndex = value; }
        public int size_f2 { get => size_combo[2].SelectedIndex; set => size_combo[2].SelectedIndex = value; }
        /// <summary>
        /// Numeric values pass through as raw text in both directions, so empty or malformed input
        /// reaches the caller unchanged.
        /// </summary>
        public string sf { get => sf_box[0].Text; set => sf_box[0].Text = value; }
        public string sf_f1 { get => sf_box[1].Text; set => sf_box[1].Text = value; }
        public string sf_f2 { get => sf_box[2].Text; set => sf_box[2].Text = value; }
        public string fpcor { get => fpcor_box[0].Text; set => fpcor_box[0].Text = value; }
        public string fpcor_f1 { get => fpcor_box[1].Text; set => fpcor_box[1].Text = value; }
        public string fpcor_f2 { get => fpcor_box[2].Text; set => fpcor_box[2].Text = value; }
        /// <summary>
        /// Check-box values exist for all three columns, since new_checks fills every slot.
        /// </summary>
        public bool reverse { get => reverse_check[0].Checked; set => reverse_check[0].Checked = value; }
        public bool reverse_f1 { get => reverse_check[1].Checked; set => reverse_check[1].Checked = value; }
        public bool reverse_f2 { get => reverse_check[2].Checked; set => reverse_check[2].Checked = value; }
        public bool fid_bias { get => fid_bias_check[0].Checked; set => fid_bias_check[0].Checked = value; }
        public bool fid_bias_f1 { get => fid_bias_check[1].Checked; set => fid_bias_check[1].Checked = value; }
        public bool fid_bias_f2 { get => fid_bias_check[2].Checked; set => fid_bias_check[2].Checked = value; }
        /// <summary>
        /// det_mode indexes follow the direct list (Simultaneous to Digital with group delay, 0 to
        /// 3), while det_mode_f1 and det_mode_f2 follow the indirect list, QF to Echo-Antiecho, 0
        /// to 5.
        /// </summary>
        public int det_mode { get => det_mode_combo[0].SelectedIndex; set => det_mode_combo[0].SelectedIndex = value; }
        public int det_mode_f1 { get => det_mode_combo[1].SelectedIndex; set => det_mode_combo[1].SelectedIndex = value; }
        public int det_mode_f2 { get => det_mode_combo[2].SelectedIndex; set => det_mode_combo[2].SelectedIndex = value; }
        /// <summary>
        /// Window indexes follow the windows array, so 3 is Sine and 7 is Gaussian; likewise
        /// phasing 4 is Auto Phase and lp_type 0 is None.
        /// </summary>
        public int window { get => window_combo[0].SelectedIndex; set => window_combo[0].SelectedIndex = value; }
        public int window_f1 { get => window_combo[1].SelectedIndex; set => window_combo[1].SelectedIndex = value; }
        public int window_f2 { get => window_combo[2].SelectedIndex; set => window_combo[2].SelectedIndex = value; }
        public string lb { get => lb_box[0].Text; set => lb_box[0].Text = value; }
        public string lb_f1 { get => lb_box[1].Text; set => lb_box[1].Text = value; }
        public string lb_f2 { get => lb_box[2].Text; set => lb_box[2].Text = value; }
        public string gb { get => gb_box[0].Text; set => gb_box[0].Text = value; }
        public string gb_f1 { get => gb_box[1].Text; set => gb_box[1].Text = value; }
        public string gb_f2 { get => gb_box[2].Text; set => gb_box[2].Text = value; }
        public string ssb { get => ssb_box[0].Text; set => ssb_box[0].Text = value; }
        public string ssb_f1 { get => ssb_box[1].Text; set => ssb_box[1].Text = value; }
        public string ssb_f2 { get => ssb_box[2].Text; set => ssb_box[2].Text = value; }
        public int phasing { get => phasing_combo[0].SelectedIndex; set => phasing_combo[0].SelectedIndex = value; }
        public int phasing_f1 { get => phasing_combo[1].SelectedIndex; set => phasing_combo[1].SelectedIndex = value; }
        public int phasing_f2 { get => phasing_combo[2].SelectedIndex; set => phasing_combo[2].SelectedIndex = value; }
        public string ph0 { get => ph0_box[0].Text; set => ph0_box[0].Text = value; }
        public string ph0_f1 { get => ph0_box[1].Text; set => ph0_box[1].Text = value; }
        public string ph0_f2 { get => ph0_box[2].Text; set => ph0_box[2].Text = value; }
        public string ph1 { get => ph1_box[0].Text; set => ph1_box[0].Text = value; }
        public string ph1_f1 { get => ph1_box[1].Text; set => ph1_box[1].Text = value; }
        public string ph1_f2 { get => ph1_box[2].Text; set => ph1_box[2].Text = value; }
        public string abs_filter { get => abs_filter_box[0].Text; set => abs_filter_box[0].Text = value; }
        public string abs_filter_f1 { get => abs_filter_box[1].Text; set => abs_filter_box[1].Text = value; }
        public string abs_filter_f2 { get => abs_filter_box[2].Text; set => abs_filter_box[2].Text = value; }
        public string abs_threshold { get => abs_threshold_box[0].Text; set => abs_threshold_box[0].Text = value; }
        public string abs_threshold_f1 { get => abs_threshold_box[1].Text; set => abs_threshold_box[1].Text = value; }
        public string abs_threshold_f2 { get => abs_threshold_box[2].Text; set => abs_threshold_box[2].Text = value; }
        public string abs_lambda { get => abs_lambda_box[0].Text; set => abs_lambda_box[0].Text = value; }
        public string abs_lambda_f1 { get => abs_lambda_box[1].Text; set => abs_lambda_box[1].Text = value; }
        public string abs_lambda_f2 { get => abs_lambda_box[2].Text; set => abs_lambda_box[2].Text = value; }
        public int lp_type { get => lp_type_combo[0].SelectedIndex; set => lp_type_combo[0].SelectedIndex = value; }
        public int lp_type_f1 { get => lp_type_combo[1].SelectedIndex; set => lp_type_combo[1].SelectedIndex = value; }
        public int lp_type_f2 { get => lp_type_combo[2].SelectedIndex; set => lp_type_combo[2].SelectedIndex = value; }
        public string lp_coef { get => lp_coef_box[0].Text; set => lp_coef_box[0].Text = value; }
        public string lp_coef_f1 { get => lp_coef_box[1].Text; set => lp_coef_box[1].Text = value; }
        public string lp_coef_f2 { get => lp_coef_box[2].Text; set => lp_coef_box[2].Text = value; }
        public string lp_cutoff { get => lp_cutoff_box[0].Text; set => lp_cutoff_box[0].Text = value; }
        public string lp_cutoff_f1 { get => lp_cutoff_box[1].Text; set => lp_cutoff_box[1].Text = value; }
        public string lp_cutoff_f2 { get => lp_cutoff_box[2].Text; set => lp_cutoff_box[2].Text = value; }
        public string lp_input { get => lp_input_box[0].Text; set => lp_input_box[0].Text = value; }
        public string lp_input_f1 { get => lp_input_box[1].Text; set => lp_input_box[1].Text = value; }
        public string lp_input_f2 { get => lp_input_box[2].Text; set => lp_input_box[2].Text = value; }
        public string lp_pred { get => lp_pred_box[0].Text; set => lp_pred_box[0].Text = value; }
        public string lp_pred_f1 { get => lp_pred_box[1].Text; set => lp_pred_box[1].Text = value; }
        public string lp_pred_f2 { get => lp_pred_box[2].Text; set => lp_pred_box[2].Text = value; }
        public string ref_freq_f1 { get => ref_freq_box[1].Text; set => ref_freq_box[1].Text = value; }
        public string ref_freq_f2 { get => ref_freq_box[2].Text; set => ref_freq_box[2].Text = value; }
        public string sw_f1 { get => sw_box[1].Text; set => sw_box[1].Text = value; }
        public string sw_f2 { get => sw_box[2].Text; set => sw_box[2].Text = value; }
        public string loop_gain_f1 { get => loop_gain_box[1].Text; set => loop_gain_box[1].Text = value; }
        public string loop_gain_f2 { get => loop_gain_box[2].Text; set => loop_gain_box[2].Text = value; }
        public string threshold_f1 { get => threshold_box[1].Text; set => threshold_box[1].Text = value; }
        public string threshold_f2 { get => threshold_box[2].Text; set => threshold_box[2].Text = value; }
        public string mask_points_f1 { get => mask_points_box[1].Text; set => mask_points_box[1].Text = value; }
        public string mask_points_f2 { get => mask_points_box[2].Text; set => mask_points_box[2].Text = value; }
        public string rec_width_f1 { get => rec_width_box[1].Text; set => rec_width_box[1].Text = value; }
        public string rec_width_f2 { get => rec_width_box[2].Text; set => rec_width_box[2].Text = value; }
        public int hw_shape_f1 { get => hw_shape_combo[1].SelectedIndex; set => hw_shape_combo[1].SelectedIndex = value; }
        public int hw_shape_f2 { get => hw_shape_combo[2].SelectedIndex; set => hw_shape_combo[2].SelectedIndex = value; }
        public string group_delay { get => group_delay_box.Text; set => group_delay_box.Text = value; }
        /// <summary>
        /// Index 0 is 3-2-1 and 1 is 3-1-2; the combo is disabled unless data_mode is 2, but the
        /// property still reads and writes it.
        /// </summary>
        public int aqseq { get => aqseq_combo.SelectedIndex; set => aqseq_combo.SelectedIndex = value; }
        /// <summary>
        /// filter_type runs 0 to 3 in the order None, Moving average, FF, Baseline difference.
        /// </summary>
        public int filter_type { get => filter_type_combo.SelectedIndex; set => filter_type_combo.SelectedIndex = value; }
        public string filter_points { get => filter_points_box.Text; set => filter_points_box.Text = value; }
        public string abs_poly { get => abs_poly_box.Text; set => abs_poly_box.Text = value; }
        public string left_shift { get => left_shift_box.Text; set => left_shift_box.Text = value; }
        public string cls { get => cls_box.Text; set => cls_box.Text = value; }
        public string peak_pick_mi { get => peak_pick_mi_box.Text; set => peak_pick_mi_box.Text = value; }
        public string peak_pick_pc { get => peak_pick_pc_box.Text; set => peak_pick_pc_box.Text = value; }
        public string vsf { get => vsf_box.Text; set => vsf_box.Text = value; }

        /// <summary>
        /// Builds every control first, then the pages in tab order; rows appear in the order of the
        /// dim_row and single_row calls because each call appends at RowCount.
        /// </summary>
        private void InitializeComponent()
        {
            object[] sizes = new object[14];
            for (int k = 0; k < sizes.Length; k++)
            {
                sizes[k] = (64 << k).ToString();     // index k is 2^(k+6) points
            }
            object[] windows = { "No Window", "Lorentz", "Lorentz to Gauss", "Sine", "Sine Squared", "TRAF", "TRAFS", "Gaussian" };
            object[] phasings = { "No Phasing", "Last Constants", "Magnitude", "Power", "Auto Phase" };
            object[] lp_types = { "None", "Forward (1)", "Forward (2)", "Backward (3)", "Backward (4)", "Forward (5)" };
            object[] hw_shapes = { "Lorentzian", "Gaussian" };

            this.outer_table = new TableLayoutPanel();
            this.tabs = new TabControl();
            new_combos(this.size_combo, 0, sizes);
            new_boxes(this.sf_box, 0);
            new_boxes(this.fpcor_box, 0);
            new_checks(this.reverse_check);
            new_checks(this.fid_bias_check);
            new_combos(this.det_mode_combo, 1, new object[] { "QF", "QSEQ", "TPPI", "States", "States-TPPI", "Echo-Antiecho" });
            new_combos(this.window_combo, 0, windows);
            new_boxes(this.lb_box, 0);
            new_boxes(this.gb_box, 0);
            new_boxes(this.ssb_box, 0);
            new_combos(this.phasing_combo, 0, phasings);
            new_boxes(this.ph0_box, 0);
            new_boxes(this.ph1_box, 0);
            new_boxes(this.abs_filter_box, 0);
            new_boxes(this.abs_threshold_box, 0);
            new_boxes(this.abs_lambda_box, 0);
            new_combos(this.lp_type_combo, 0, lp_types);
            new_boxes(this.lp_coef_box, 0);
            new_boxes(this.lp_cutoff_box, 0);
            new_boxes(this.lp_input_box, 0);
            new_boxes(this.lp_pred_box, 0);
            new_boxes(this.ref_freq_box, 1);
            new_boxes(this.sw_box, 1);
            new_boxes(this.loop_gain_box, 1);
            new_boxes(this.threshold_box, 1);
            new_boxes(this.mask_points_box, 1);
            new_boxes(this.rec_width_box, 1);
            new_combos(this.hw_shape_combo, 1, hw_shapes);
            new_boxes(this.sfo_box, 0);
            // the direct dimension has its own detection modes
            this.det_mode_combo[0] = new_combo(new object[] { "Simultaneous", "Sequential", "Digital", "Digital (group delay)" });
            this.group_delay_box = new TextBox();
            this.aqseq_combo = new_combo(new object[] { "3-2-1", "3-1-2" });
            this.filter_type_combo = new_combo(new object[] { "None", "Moving average", "FF", "Baseline difference" });
            this.filter_points_box = new TextBox();
            this.abs_poly_box = new TextBox();
            this.left_shift_box = new TextBox();
            this.cls_box = new TextBox();
            this.peak_pick_mi_box = new TextBox();
            this.peak_pick_pc_box = new TextBox();
            this.vsf_box = new TextBox();
            this.button_panel = new FlowLayoutPanel();
            this.ok_button = new Button();
            this.cancel_button = new Button();
            this.outer_table.SuspendLayout();
            this.tabs.SuspendLayout();
            this.SuspendLayout();

            TableLayoutPanel page = new_page("Basics", true);
            dim_row(page, "Size (points):", this.size_combo);
            dim_row(page, "SF (MHz):", this.sf_box);
            dim_row(page, "First point correction:", this.fpcor_box);
            dim_row(page, "Reverse:", this.reverse_check);
            dim_row(page, "FID bias correction:", this.fid_bias_check);
            dim_row(page, "Detection mode:", this.det_mode_combo);
            single_row(page, "Group delay (points):", this.group_delay_box);
            single_row(page, "3D acquisition order:", this.aqseq_combo);
            this.aqseq_combo.Enabled = data_mode == 2;

            page = new_page("Window", true);
            dim_row(page, "Window function:", this.window_combo);
            dim_row(page, "LB (Hz):", this.lb_box);
            dim_row(page, "GB:", this.gb_box);
            dim_row(page, "SSB (deg):", this.ssb_box);

            page = new_page("Phase", true);
            dim_row(page, "Phasing:", this.phasing_combo);
            dim_row(page, "PH0 (deg):", this.ph0_box);
            dim_row(page, "PH1 (deg):", this.ph1_box);

            page = new_page("Baseline", true);
            single_row(page, "FID filter:", this.filter_type_combo);
            single_row(page, "FID filter points:", this.filter_points_box);
            single_row(page, "ABS polynomial degree:", this.abs_poly_box);
            dim_row(page, "Baseline filter:", this.abs_filter_box);
            dim_row(page, "Baseline threshold:", this.abs_threshold_box);
            dim_row(page, "Baseline lambda:", this.abs_lambda_box);

            page = new_page("Prediction", true);
            dim_row(page, "Prediction:", this.lp_type_combo);
            dim_row(page, "Coefficients:", this.lp_coef_box);
            dim_row(page, "Cutoff:", this.lp_cutoff_box);
            dim_row(page, "Input points:", this.lp_input_box);
            dim_row(page, "Predicted points:", this.lp_pred_box);

            page = new_page("Indirect", true);
            dim_row(page, "Reference frequency (MHz):", this.ref_freq_box);
            dim_row(page, "Spectral width (Hz):", this.sw_box);
            dim_row(page, "HOGWASH loop gain:", this.loop_gain_box);
            dim_row(page, "HOGWASH threshold:", this.threshold_box);
            dim_row(page, "HOGWASH mask points:", this.mask_points_box);
            dim_row(page, "HOGWASH reconstruction width:", this.rec_width_box);
            dim_row(page, "HOGWASH shape:", this.hw_shape_combo);

            page = new_page("Miscellaneous", false);
            single_row(page, "SFO1, direct (MHz):", this.vsf_box);
            single_row(page, "Left shift (points):", this.left_shift_box);
            single_row(page, "Circular left shift (points):", this.cls_box);
            single_row(page, "Peak pick minimum intensity:", this.peak_pick_mi_box);
            single_row(page, "Peak pick sensitivity:", this.peak_pick_pc_box);
            for (int i = 0; i < 3; i++)
            {
                this.sfo_box[i].ReadOnly = true;
                single_row(page, String.Format("Transmitter SFO{0} (MHz):", i + 1), this.sfo_box[i]);
            }

            this.ok_button.Text = "OK";
            this.ok_button.DialogResult = DialogResult.OK;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.DialogResult = DialogResult.Cancel;
            this.button_panel.AutoSize = true;
            this.button_panel.Anchor = AnchorStyles.Right;
            this.button_panel.Controls.Add(this.ok_button);
            this.button_panel.Controls.Add(this.cancel_button);
            this.outer_table.AutoSize = true;
            this.outer_table.ColumnCount = 1;
            this.outer_table.Location = new Point(8, 8);
            this.outer_table.Controls.Add(this.tabs, 0, 0);
            this.outer_table.Controls.Add(this.button_panel, 0, 1);

            this.AcceptButton = this.ok_button;
            this.CancelButton = this.cancel_button;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Padding = new Padding(0, 0, 8, 8);
            this.Controls.Add(this.outer_table);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Processing Parameters";
            this.Load += new EventHandler(this.ProcParameterEditor_Load);
            this.tabs.ResumeLayout(false);
            this.outer_table.ResumeLayout(false);
            this.outer_table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows the transmitter frequencies and sizes the tabs to the largest page, once the
        /// caller has set the values and the font.
        /// </summary>
        private void ProcParameterEditor_Load(object sender, EventArgs e)
        {
            // Seven decimals in SW_main.num_format, so 400.13 shows as 400.1300000 with a point
            // separator.
            sfo_box[0].Text = String.Format(SW_main.num_format, "{0:F7}", sfo1);
            sfo_box[1].Text = String.Format(SW_main.num_format, "{0:F7}", sfo2);
            sfo_box[2].Text = String.Format(SW_main.num_format, "{0:F7}", sfo3);
            // Takes the largest preferred width and height over all pages separately, so pages of
            // 420 by 300 and 380 by 340 need 420 by 340.
            Size need = Size.Empty;
            foreach (TabPage tab in tabs.TabPages)
            {
                // Controls[0] is the table new_page put on the tab, the page's only control.
                Size s = tab.Controls[0].GetPreferredSize(Size.Empty);
                need = new Size(Math.Max(need.Width, s.Width), Math.Max(need.Height, s.Height));
            }
            // The difference between the tab control's size and its display rectangle is the room
            // taken by headers and borders. Adding it and a 16-pixel margin makes the largest page
            // fit, and since the form and outer table auto-size, the dialog grows with it.
            tabs.Size = need + (tabs.Size - tabs.DisplayRectangle.Size) + new Size(16, 16);
            // wide enough for all tab headers in one row
            Rectangle last = tabs.GetTabRect(tabs.TabCount - 1);
            // This only widens, so the page-based width stands when the headers already fit; there
            // are seven tabs, so TabCount - 1 is a valid index.
            tabs.Width = Math.Max(tabs.Width, last.Right + 8);
        }

        /// <summary>Adds a tab page holding a table; dimension pages get column headers.</summary>
        private TableLayoutPanel new_page(string title, bool dimensions)
        {
            TabPage tab = new TabPage(title);
            // Four columns: the caption in 0 and one per dimension in 1 to 3; pages without
            // dimension headers use only columns 0 and 1.
            TableLayoutPanel page = new TableLayoutPanel { AutoSize = true, ColumnCount = 4, Location = new Point(8, 8) };
            if (dimensions)
            {
                page.Controls.Add(new Label { Text = "F2 (direct)", AutoSize = true }, 1, 0);
                page.Controls.Add(new Label { Text = "F1 / Z", AutoSize = true }, 2, 0);
                page.Controls.Add(new Label { Text = "Y", AutoSize = true }, 3, 0);
                // Starting at 1 puts the first dim_row under the headers; a page without headers
                // starts at row 0.
                page.RowCount = 1;
            }
            tab.Controls.Add(page);
            this.tabs.TabPages.Add(tab);
            return page;
        }

        /// <summary>
        /// Adds a row with one control per dimension column; a null entry leaves its cell empty.
        /// Columns of dimensions the data does not have are disabled.
        /// </summary>
        private void dim_row(TableLayoutPanel page, string caption, Control[] controls)
        {
            // RowCount++ returns the old count and grows the table by one, so each call claims the
            // next free row.
            int row = page.RowCount++;
            page.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            for (int i = 0; i < 3; i++)
            {
                // Null slots come from arrays filled from index 1, and they leave the F2 cell
                // empty on the Indirect page.
                if (controls[i] != null)
                {
                    // With data_mode 1 (2D), columns 0 and 1 are enabled and column 2 is disabled;
                    // disabled controls still keep and return their values.
                    controls[i].Enabled = i <= data_mode;
                    page.Controls.Add(controls[i], i + 1, row);
                }
            }
        }

        private void single_row(TableLayoutPanel page, string caption, Control control)
        {
            int row = page.RowCount++;
            page.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            // The control goes in column 1, under the F2 header, and keeps whatever Enabled state
            // it already has.
            page.Controls.Add(control, 1, row);
        }

        private void new_boxes(TextBox[] boxes, int first)
        {
            // Starting at first lets indirect-only arrays keep a null index 0; every box gets the
            // same 110-pixel width.
            for (int i = first; i < boxes.Length; i++)
            {
                boxes[i] = new TextBox { Width = 110 };
            }
        }

        private void new_checks(CheckBox[] checks)
        {
            for (int i = 0; i < checks.Length; i++)
            {
                checks[i] = new CheckBox { AutoSize = true };
            }
        }

        private void new_combos(ComboBox[] combos, int first, object[] items)
        {
            for (int i = first; i < combos.Length; i++)
            {
                // Each slot gets its own new combo and item collection, though the items are added
                // from the same array.
                combos[i] = new_combo(items);
            }
        }

        private ComboBox new_combo(object[] items)
        {
            // DropDownList allows only the listed items, so an index property maps to one of these
            // entries or to -1.
            ComboBox combo = new ComboBox { Width = 110, DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(items);
            return combo;
        }
    }
}
