/*
 * Lets the user edit processing settings in a modal ProcParameterEditor and applies the result. It
 * copies the three parameter sets p, p_f1 and p_f2, the acquisition values in q, q_f1 and q_f2,
 * and shared settings in gp into the editor, mostly as strings formatted with num_format. On OK it
 * parses each field back with num_format, giving each its own try block, so one bad entry shows
 * its error and keeps the old value while the others still apply. After the values are written it
 * recomputes reference frequencies, offsets and the gp axis limits, and updates the toolbar's
 * window, phasing, LB and GB controls to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks {
	public partial class SW_main : System.Windows.Forms.Form {
		private void MenuEditProcessingParameters_Click(object sender, System.EventArgs e) {

			// F1 spectral width in Hz (SW times SFO1), taken before anything is edited. Both F1
			// blocks at the end compare against it, so it must be read here rather than after the
			// dialog.
			double hold_sw = q_f1.SW * q_f1.SFO1;
			// Kept so that a change in the F2 point count can be detected after the dialog, which
			// decides whether the simulated spectrum has to be thrown away.
			int size_old = p.SI;					//store value
			// The editor receives only q.data_mode through its constructor. Every other value goes
			// in through its public fields below, before ShowDialog is called.
			ProcParameterEditor pedit = new ProcParameterEditor(q.data_mode);

			// For these two font heights the editor gets an 11 pt bold font. For any other height
			// it keeps its own font.
			if (font_height == 14 || font_height == 16)
				pedit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

			// In 1D mode the toolbar text boxes may hold LB and GB values that have not been
			// applied yet, so they are parsed into p first and the dialog shows them. A bad entry
			// is logged and the previous p value is shown instead.
			if (q.data_mode == 0) {				//change in case user has typed new values in / 1D only
				try {
					p.LB = System.Convert.ToDouble(LB_textbox.Text, num_format);
				} catch (System.Exception ex) {
					util.show_and_log("Invalid LB value in toolbar", ex.Message);
				}
				try {
					p.GB = System.Convert.ToDouble(GB_textbox.Text, num_format);
				} catch (System.Exception ex) {
					util.show_and_log("Invalid LB value in toolbar", ex.Message);
				}
			}
			// Turns the point count into the editor's size index, where index k stands for 2^(k+6)
			// points. For example, 1024 gives 4, any count of 64 or less gives 0, and any count of
			// 524288 or more gives 13. A count that is not one of the listed powers, such as 1000,
			// is reported and gets -1.
			if (p.SI <= 64)			//number of points
				pedit.size = 0;
			else if (p.SI == 128)
				pedit.size = 1;
			else if (p.SI == 256)
				pedit.size = 2;
			else if (p.SI == 512)
				pedit.size = 3;
			else if (p.SI == 1024)
				pedit.size = 4;
			else if (p.SI == 2048)
				pedit.size = 5;
			else if (p.SI == 4096)
				pedit.size = 6;
			else if (p.SI == 8192)
				pedit.size = 7;
			else if (p.SI == 16384)
				pedit.size = 8;
			else if (p.SI == 32768)
				pedit.size = 9;
			else if (p.SI == 65536)
				pedit.size = 10;
			else if (p.SI == 131072)
				pedit.size = 11;
			else if (p.SI == 262144)
				pedit.size = 12;
			else if (p.SI >= 524288) {
				// Counts of 524288 and above are all shown as the top index. Writing the size back
				// would then give 2^19 = 524288.
				pedit.size = 13;
			}
			else {
				System.Windows.Forms.MessageBox.Show(String.Format("Invalid F2 size value of {0}", (int)p.SI), "SpinWorks", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
				util.log_error(String.Format("Invalid F2 size value of {0}", (int)p.SI));
				pedit.size = -1;
			}
			// The same index mapping for p_f1; its error text refers to this axis as Z.
			if (p_f1.SI <= 64)			//number of points
				pedit.size_f1 = 0;
			else if (p_f1.SI == 128)
				pedit.size_f1 = 1;
			else if (p_f1.SI == 256)
				pedit.size_f1 = 2;
			else if (p_f1.SI == 512)
				pedit.size_f1 = 3;
			else if (p_f1.SI == 1024)
				pedit.size_f1 = 4;
			else if (p_f1.SI == 2048)
				pedit.size_f1 = 5;
			else if (p_f1.SI == 4096)
				pedit.size_f1 = 6;
			else if (p_f1.SI == 8192)
				pedit.size_f1 = 7;
			else if (p_f1.SI == 16384)
				pedit.size_f1 = 8;
			else if (p_f1.SI == 32768)
				pedit.size_f1 = 9;
			else if (p_f1.SI == 65536)
				pedit.size_f1 = 10;
			else if (p_f1.SI == 131072)
				pedit.size_f1 = 11;
			else if (p_f1.SI == 262144)
				pedit.size_f1 = 12;
			else if (p_f1.SI >= 524288) {
				pedit.size_f1 = 13;
			}
			else {
				System.Windows.Forms.MessageBox.Show(String.Format("Invalid Z size value of {0}", (int)p_f1.SI), "SpinWorks", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
				util.log_error(String.Format("Invalid Z size value of {0}", (int)p_f1.SI));
				pedit.size_f1 = -1;
			}
			// The same index mapping for p_f2; its error text refers to this axis as Y.
			if (p_f2.SI <= 64)			//number of points
				pedit.size_f2 = 0;
			else if (p_f2.SI == 128)
				pedit.size_f2 = 1;
			else if (p_f2.SI == 256)
				pedit.size_f2 = 2;
			else if (p_f2.SI == 512)
				pedit.size_f2 = 3;
			else if (p_f2.SI == 1024)
				pedit.size_f2 = 4;
			else if (p_f2.SI == 2048)
				pedit.size_f2 = 5;
			else if (p_f2.SI == 4096)
				pedit.size_f2 = 6;
			else if (p_f2.SI == 8192)
				pedit.size_f2 = 7;
			else if (p_f2.SI == 16384)
				pedit.size_f2 = 8;
			else if (p_f2.SI == 32768)
				pedit.size_f2 = 9;
			else if (p_f2.SI == 65536)
				pedit.size_f2 = 10;
			else if (p_f2.SI == 131072)
				pedit.size_f2 = 11;
			else if (p_f2.SI == 262144)
				pedit.size_f2 = 12;
			else if (p_f2.SI >= 524288) {
				pedit.size_f2 = 13;
			}
			else {
				System.Windows.Forms.MessageBox.Show(String.Format("Invalid Y size value of {0}", (int)p_f2.SI), "SpinWorks", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
				util.log_error(String.Format("Invalid Y size value of {0}", (int)p_f2.SI));
				pedit.size_f2 = -1;
			}
			// SF values are shown with seven decimals. When an untouched field is parsed back, it
			// differs from the stored value by at most 5e-8, which stays under the 1e-7 change
			// threshold used later, so an unedited SF is never treated as a change.
			pedit.sf = String.Format(num_format, "{0:F7}", q.SF);	//basics
			pedit.sf_f1 = String.Format(num_format, "{0:F7}", q_f1.SF);
			pedit.sf_f2 = String.Format(num_format, "{0:F7}", q_f2.SF);
			pedit.fpcor = String.Format(num_format, "{0:F4}", p.fcor);
			pedit.fpcor_f1 = String.Format(num_format, "{0:F4}", p_f1.fcor);
			pedit.fpcor_f2 = String.Format(num_format, "{0:F4}", p_f2.fcor);
			pedit.reverse = p.REVERSE;
			pedit.reverse_f1 = p_f1.REVERSE;
			pedit.reverse_f2 = p_f2.REVERSE;
			pedit.fid_bias = p.fid_bias;			//basics
			pedit.fid_bias_f1 = p_f1.fid_bias;
			pedit.fid_bias_f2 = p_f2.fid_bias;
			// The F2 detection mode comes from q.aq_mode, while the F1 and F2 indirect modes come
			// from MC2 in their parameter sets.
			pedit.det_mode = q.aq_mode;				//basics
			pedit.group_delay = String.Format(num_format, "{0:F4}", q.GRPDLY);
			pedit.det_mode_f1 = p_f1.MC2;
			pedit.det_mode_f2 = p_f2.MC2;
			// The acquisition sequence comes from AQORDER when data_type is 0, and from
			// varian_array minus one when data_type is 1. It is turned back by adding one on
			// write-back. For any other data type, aqseq is not set here.
			if (q.data_type == 0)
				pedit.aqseq = q.AQORDER;
			else {
				if (q.data_type == 1)
					pedit.aqseq = q.varian_array - 1;
			}
			pedit.left_shift = (p.left_shift).ToString();
			pedit.cls = (p.cls).ToString();
			pedit.abs_poly = (gp.abs_degree).ToString();
			pedit.peak_pick_mi = String.Format(num_format, "{0:F3}", gp.pp_thresh);
			pedit.peak_pick_pc = String.Format(num_format, "{0:F3}", gp.pp_sens);

			pedit.window = p.WDW;
			// LB, GB and SSB are given three, four and one decimals. After OK they are parsed back
			// at the same precision.
			pedit.lb = String.Format(num_format, "{0:F3}", p.LB);
			pedit.gb = String.Format(num_format, "{0:F4}", p.GB);
			pedit.ssb = String.Format(num_format, "{0:F1}", p.ssb);
			pedit.window_f1 = p_f1.WDW;
			pedit.lb_f1 = String.Format(num_format, "{0:F3}", p_f1.LB);
			pedit.gb_f1 = String.Format(num_format, "{0:F4}", p_f1.GB);
			pedit.ssb_f1 = String.Format(num_format, "{0:F1}", p_f1.ssb);
			pedit.window_f2 = p_f2.WDW;
			pedit.lb_f2 = String.Format(num_format, "{0:F3}", p_f2.LB);
			pedit.gb_f2 = String.Format(num_format, "{0:F4}", p_f2.GB);
			pedit.ssb_f2 = String.Format(num_format, "{0:F1}", p_f2.ssb);
			pedit.phasing = p.PH_mod;
			pedit.ph0 = String.Format(num_format, "{0:F2}", p.PHC0);
			pedit.ph1 = String.Format(num_format, "{0:F2}", p.PHC1);
			pedit.phasing_f1 = p_f1.PH_mod;
			pedit.ph0_f1 = String.Format(num_format, "{0:F2}", p_f1.PHC0);
			pedit.ph1_f1 = String.Format(num_format, "{0:F2}", p_f1.PHC1);
			pedit.phasing_f2 = p_f2.PH_mod;
			pedit.ph0_f2 = String.Format(num_format, "{0:F2}", p_f2.PHC0);
			pedit.ph1_f2 = String.Format(num_format, "{0:F2}", p_f2.PHC1);
			pedit.filter_type = p.filter_type;
			pedit.filter_points = (p.filter_points).ToString();
			// The baseline filter is an integer, so it is written without a fixed number of
			// decimals.
			pedit.abs_filter = String.Format(num_format, "{0}", p.baseline_filter);
			pedit.abs_threshold = String.Format(num_format, "{0:F3}", p.baseline_thresh);
			pedit.abs_lambda = String.Format(num_format, "{0:F0}", p.baseline_lambda);
			pedit.abs_filter_f1 = String.Format(num_format, "{0}", p_f1.baseline_filter);
			pedit.abs_threshold_f1 = String.Format(num_format, "{0:F3}", p_f1.baseline_thresh);
			pedit.abs_lambda_f1 = String.Format(num_format, "{0:F0}", p_f1.baseline_lambda);
			pedit.abs_filter_f2 = String.Format(num_format, "{0}", p_f2.baseline_filter);
			pedit.abs_threshold_f2 = String.Format(num_format, "{0:F3}", p_f2.baseline_thresh);
			pedit.abs_lambda_f2 = String.Format(num_format, "{0:F0}", p_f2.baseline_lambda);
			pedit.lp_type = p.lp;
			pedit.lp_coef = (p.lp_coef).ToString();
			pedit.lp_cutoff = String.Format(num_format, "{0:F4}", p.lp_cutoff);
			pedit.lp_input = (p.lp_input).ToString();
			pedit.lp_pred = (p.lp_pred).ToString();
			pedit.lp_type_f1 = p_f1.lp;
			pedit.lp_coef_f1 = (p_f1.lp_coef).ToString();
			pedit.lp_cutoff_f1 = String.Format(num_format, "{0:F4}", p_f1.lp_cutoff);
			pedit.lp_input_f1 = (p_f1.lp_input).ToString();
			pedit.lp_pred_f1 = (p_f1.lp_pred).ToString();
			pedit.lp_type_f2 = p_f2.lp;
			pedit.lp_coef_f2 = (p_f2.lp_coef).ToString();
			pedit.lp_cutoff_f2 = String.Format(num_format, "{0:F4}", p_f2.lp_cutoff);
			pedit.lp_input_f2 = (p_f2.lp_input).ToString();
			pedit.lp_pred_f2 = (p_f2.lp_pred).ToString();
			// SFO1, SFO2 and SFO3 go in as numbers, not strings. Nothing in this method reads them
			// back.
			pedit.sfo1 = q.SFO1;
			pedit.sfo2 = q.SFO2;
			pedit.sfo3 = q.SFO3;
			pedit.ref_freq_f1 = String.Format(num_format, "{0:F8}", q_f1.SFO1);
			// The F1 and F2 widths are shown in Hz (SFO1 times SW). sw_f1 is parsed back near the
			// end and compared with hold_sw.
			pedit.sw_f1 = String.Format(num_format, "{0:F4}", q_f1.SFO1 * q_f1.SW);
			pedit.ref_freq_f2 = String.Format(num_format, "{0:F8}", q_f2.SFO1);
			pedit.sw_f2 = String.Format(num_format, "{0:F4}", q_f2.SFO1 * q_f2.SW);
			pedit.loop_gain_f1 = String.Format(num_format, "{0:F5}", gp.loop_gain_f1);
			pedit.threshold_f1 = String.Format(num_format, "{0:F5}", gp.threshold_f1);
			pedit.mask_points_f1 = String.Format("{0}", gp.mask_points_f1);
			pedit.rec_width_f1 = String.Format(num_format, "{0:F3}", gp.rec_width_f1);
			pedit.hw_shape_f1 = gp.hw_shape_f1;
			pedit.loop_gain_f2 = String.Format(num_format, "{0:F5}", gp.loop_gain_f2);
			pedit.threshold_f2 = String.Format(num_format, "{0:F5}", gp.threshold_f2);
			pedit.mask_points_f2 = String.Format("{0}", gp.mask_points_f2);
			pedit.rec_width_f2 = String.Format(num_format, "{0:F3}", gp.rec_width_f2);
			pedit.hw_shape_f2 = gp.hw_shape_f2;
			// SFO1 is also given to the editor as a six-decimal string. It is parsed back into
			// q.SFO1 on every OK, edited or not.
			pedit.vsf = String.Format(num_format, "{0:F6}", q.SFO1);					//miscellaneous

			// Cancel leaves before any dialog value is read back.
			if (pedit.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
				return;

			// Undoes the index mapping: index 4 gives 2^10 = 1024 points. The 0.1 added before the
			// cast makes sure a result a hair below the whole number still truncates to it. If an
			// index came back as -1, the formula would give 2^5 = 32.
			p.SI = (int)(Math.Pow(2, pedit.size + 6) + 0.1);
			p_f1.SI = (int)(Math.Pow(2, pedit.size_f1 + 6) + 0.1);
			p_f2.SI = (int)(Math.Pow(2, pedit.size_f2 + 6) + 0.1);
			// The simulated spectrum was computed for the old point count, so once the F2 size
			// changes it is dropped and the user is told to recalculate it.
			if (p.SI != size_old && gp.calc_array != null) {	//need to delete calculated array
				gp.calc_array = null;
				MessageBox.Show("You have changed the size with simulation present\n You must now re-calculate simulated spectrum", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// new_sf receives the edited SF. It starts at the current value so that a parse
			// failure leaves it unchanged.
			double new_sf = q.SF;
			try {
				// The edited F2 SF string is parsed here, before any decision about it.
				new_sf = System.Convert.ToDouble(pedit.sf, num_format);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
			// q.SFO1 is written before the SF block below so that the offset formula there uses
			// the edited SFO1.
			try {
				q.SFO1 = System.Convert.ToDouble(pedit.vsf, num_format);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
			// The change test compares against p.SF. A difference of 1e-7 becomes 0.1 Hz once
			// scaled by 1,000,000, and a zero SF is ignored. Example: with SFO1 = 400.13, SF =
			// 400.129 and a width of 8000 Hz, the offset is 1000 + 4000 = 5000 Hz, giving freq1 =
			// 5000 and freq2 = -3000.
			if (Math.Abs(new_sf - p.SF) > 0.0000001 && new_sf != 0.0) {
				q.SF = new_sf;
				p.SF = q.SF;
				q.offset = (q.SFO1 - q.SF) * 1000000 + q.SW * q.SFO1 / 2.0;	//in Hz
				gp.freq1 = q.offset;
				gp.freq2 = q.offset - q.SW * q.SFO1;
				gp.new_2D_view = true;				//needed to recalculate gridx, etc.
			}
			// For data_type 5 this block runs on every OK, independent of the change test above.
			// It takes the width from SW_Hz and makes the axis limits symmetric (freq2 = -offset).
			if (q.data_type == 5) {	//1D only
				q.SF = new_sf;
				p.SF = q.SF;
				q.offset = (q.SFO1 - q.SF) * 1000000 + q.SW_Hz / 2.0;	//in Hz
				gp.freq1 = q.offset;
				gp.freq2 = -q.offset;
				q.simpson_referenced = true;
			}

			// The same SF handling for q_f1 and p_f1, with the indirect axis limits going into
			// gp.freq1_indirect and gp.freq2_indirect.
			double new_sf_f1 = q_f1.SF;	//repeat procedure for F1 or 2nd acq/proc
			try {
				new_sf_f1 = System.Convert.ToDouble(pedit.sf_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			if (Math.Abs(q_f1.SF - new_sf_f1) > 0.0000001 && new_sf_f1 != 0.0) {
				// For data types other than 1, the offset is rebuilt from scratch out of SFO1, SF
				// and SW, the same way as in F2.
				if (q.data_type != 1) {
					q_f1.SF = new_sf_f1;		//any changes has meaning in F1
					p_f1.SF = q_f1.SF;
					q_f1.offset = (q_f1.SFO1 - q_f1.SF) * 1000000 + q_f1.SW * q_f1.SFO1 / 2.0;	//in Hz
					// In 3D mode with mode_3D equal to 1, the indirect axis limits come from q_f2
					// instead of q_f1.
					if (q.data_mode == 2 && gp.mode_3D == 1) {	//when 3D and XZ plane selcted
						gp.freq1_indirect = q_f2.offset;
						gp.freq2_indirect = q_f2.offset - q_f2.SW * q_f2.SFO1;
					} else {
						gp.freq1_indirect = q_f1.offset;
						gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
					}
				} else {
					// For data_type 1 the existing offset is only shifted by the SF change in Hz,
					// using the old p_f1.SF. Example: raising SF by 0.0001 lowers the offset by
					// 100 Hz. This shift has to happen before p_f1.SF is overwritten.
					q_f1.offset = q_f1.offset - (new_sf_f1 - p_f1.SF) * 1000000;
					q_f1.SF = new_sf_f1;
					p_f1.SF = q_f1.SF;
					if (q.data_mode == 2 && gp.mode_3D == 1) {	//when 3D and XZ plane selcted
						gp.freq1_indirect = q_f2.offset;
						gp.freq2_indirect = q_f2.offset - q_f2.SW * q_f2.SFO1;
					} else {
						gp.freq1_indirect = q_f1.offset;
						gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
					}
				}
				gp.new_2D_view = true;
			}
			// The same procedure repeated for q_f2 and p_f2. It still picks which of the two sets
			// supplies the indirect limits by the same 3D test.
			double new_sf_f2 = q_f2.SF;	//F2 - first indirect - could be X2
			try {
				new_sf_f2 = System.Convert.ToDouble(pedit.sf_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			if (Math.Abs(q_f2.SF - new_sf_f2) > 0.0000001 && new_sf_f2 != 0.0) {
				if (q.data_type != 1) {
					q_f2.SF = new_sf_f2;		//any changes has meaning in F2
					p_f2.SF = q_f2.SF;
					q_f2.offset = (q_f2.SFO1 - q_f2.SF) * 1000000 + q_f2.SW * q_f2.SFO1 / 2.0;	//in Hz
					if (q.data_mode == 2 && gp.mode_3D == 1) {	//when 3D and XZ plane selcted
						gp.freq1_indirect = q_f2.offset;
						gp.freq2_indirect = q_f2.offset - q_f2.SW * q_f2.SFO1;
					} else {
						gp.freq1_indirect = q_f1.offset;
						gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
					}
				} else {
					q_f2.offset = q_f2.offset - (new_sf_f2 - p_f2.SF) * 1000000;
					q_f2.SF = new_sf_f2;
					p_f2.SF = q_f2.SF;
					if (q.data_mode == 2 && gp.mode_3D == 1) {	//when 3D and XZ plane selcted
						gp.freq1_indirect = q_f2.offset;
						gp.freq2_indirect = q_f2.offset - q_f2.SW * q_f2.SFO1;
					} else {
						gp.freq1_indirect = q_f1.offset;
						gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
					}
				}
				gp.new_2D_view = true;
			}
			// From here on, each dialog field is parsed back in its own try block. A failed parse
			// shows the exception message and leaves that parameter as it was.
			try {
				p.fcor = System.Convert.ToDouble(pedit.fpcor, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.fcor = System.Convert.ToDouble(pedit.fpcor_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.fcor = System.Convert.ToDouble(pedit.fpcor_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p.REVERSE = pedit.reverse;
			p_f1.REVERSE = pedit.reverse_f1;
			p_f2.REVERSE = pedit.reverse_f2;
			p.fid_bias = pedit.fid_bias;
			p_f1.fid_bias = pedit.fid_bias_f1;
			p_f2.fid_bias = pedit.fid_bias_f2;
			q.aq_mode = pedit.det_mode;
			// The reverse of the acquisition sequence mapping above. data_type 1 adds back the one
			// that was subtracted, and other data types leave both fields alone.
			if (q.data_type == 0)
				q.AQORDER = pedit.aqseq;
			else {
				if (q.data_type == 1)
					q.varian_array = pedit.aqseq + 1;
			}
			try {
				q.GRPDLY = System.Convert.ToDouble(pedit.group_delay, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f1.MC2 = pedit.det_mode_f1;
			p_f2.MC2 = pedit.det_mode_f2;
			try {
				p.left_shift = System.Convert.ToInt32(pedit.left_shift);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.cls = System.Convert.ToInt32(pedit.cls);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {			//convert
				gp.abs_degree = System.Convert.ToInt32(pedit.abs_poly);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.pp_thresh = System.Convert.ToDouble(pedit.peak_pick_mi, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.pp_sens = System.Convert.ToDouble(pedit.peak_pick_pc, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			// The degree is parsed first and then limited. An entry of 7, for example, is stored
			// as 5 after a warning.
			if (gp.abs_degree > 5) {
				MessageBox.Show("ABS polynomial degree limited to 5,\n reduced to 5", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				gp.abs_degree = 5;
			}
			p.WDW = pedit.window;
			// Keeps the toolbar window selector on the same index as p.WDW.
			toolBarWindow.SelectedIndex = pedit.window;
			try {
				p.LB = System.Convert.ToDouble(pedit.lb, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.GB = System.Convert.ToDouble(pedit.gb, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			// Copies the raw dialog text into the toolbar here. It is overwritten further down
			// with the parsed values.
			LB_textbox.Text = pedit.lb;		//so dialog box is consistent with toolbar
			GB_textbox.Text = pedit.gb;
			try {
				p.ssb = System.Convert.ToDouble(pedit.ssb, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f1.WDW = pedit.window_f1;
			try {
				p_f1.LB = System.Convert.ToDouble(pedit.lb_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.GB = System.Convert.ToDouble(pedit.gb_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.ssb = System.Convert.ToDouble(pedit.ssb_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f2.WDW = pedit.window_f2;
			try {
				p_f2.LB = System.Convert.ToDouble(pedit.lb_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.GB = System.Convert.ToDouble(pedit.gb_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.ssb = System.Convert.ToDouble(pedit.ssb_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p.PH_mod = pedit.phasing;
			// Keeps the toolbar phasing selector on the same index as p.PH_mod.
			toolBarPhasing.SelectedIndex = pedit.phasing;
			try {
				p.PHC0 = System.Convert.ToDouble(pedit.ph0, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.PHC1 = System.Convert.ToDouble(pedit.ph1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f1.PH_mod = pedit.phasing_f1;		//F1
			try {
				p_f1.PHC0 = System.Convert.ToDouble(pedit.ph0_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.PHC1 = System.Convert.ToDouble(pedit.ph1_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f2.PH_mod = pedit.phasing_f2;
			try {
				p_f2.PHC0 = System.Convert.ToDouble(pedit.ph0_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.PHC1 = System.Convert.ToDouble(pedit.ph1_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			// Numeric type codes are copied straight across; only the counts and thresholds below
			// need parsing.
			p.filter_type = pedit.filter_type;		//has meaning of 0 = no filter, 1 = MA and 2 = FF, 3 = diff baseline
			try {
				p.filter_points = System.Convert.ToInt32(pedit.filter_points);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.baseline_filter = System.Convert.ToInt32(pedit.abs_filter);	//ff filters for baseline
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.baseline_thresh = System.Convert.ToDouble(pedit.abs_threshold, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.baseline_lambda = System.Convert.ToDouble(pedit.abs_lambda, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.baseline_filter = System.Convert.ToInt32(pedit.abs_filter_f1);	//ff filters for baseline for F1
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.baseline_thresh = System.Convert.ToDouble(pedit.abs_threshold_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.baseline_lambda = System.Convert.ToDouble(pedit.abs_lambda_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.baseline_filter = System.Convert.ToInt32(pedit.abs_filter_f2);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.baseline_thresh = System.Convert.ToDouble(pedit.abs_threshold_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.baseline_lambda = System.Convert.ToDouble(pedit.abs_lambda_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p.lp = pedit.lp_type;		//linear prediction in F2
			try {
				p.lp_input = System.Convert.ToInt32(pedit.lp_input);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.lp_pred = System.Convert.ToInt32(pedit.lp_pred);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.lp_coef = System.Convert.ToInt32(pedit.lp_coef);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p.lp_cutoff = System.Convert.ToDouble(pedit.lp_cutoff, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f1.lp = pedit.lp_type_f1;			//same for F1
			try {
				p_f1.lp_input = System.Convert.ToInt32(pedit.lp_input_f1);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.lp_pred = System.Convert.ToInt32(pedit.lp_pred_f1);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.lp_coef = System.Convert.ToInt32(pedit.lp_coef_f1);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f1.lp_cutoff = System.Convert.ToDouble(pedit.lp_cutoff_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			p_f2.lp = pedit.lp_type_f2;
			try {
				p_f2.lp_input = System.Convert.ToInt32(pedit.lp_input_f2);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.lp_pred = System.Convert.ToInt32(pedit.lp_pred_f2);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.lp_coef = System.Convert.ToInt32(pedit.lp_coef_f2);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				p_f2.lp_cutoff = System.Convert.ToDouble(pedit.lp_cutoff_f2, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}

			// The edited F1 reference frequency is only parsed here. It is applied at the end,
			// after the other fields, by the block that compares it with q_f1.SFO1.
			double new_sfo1_f1 = q_f1.SFO1;		//F1/indirect
			try {
				new_sfo1_f1 = System.Convert.ToDouble(pedit.ref_freq_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.loop_gain_f1 = System.Convert.ToDouble(pedit.loop_gain_f1,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.threshold_f1 = System.Convert.ToDouble(pedit.threshold_f1,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.mask_points_f1 = System.Convert.ToInt32(pedit.mask_points_f1,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.rec_width_f1 = System.Convert.ToDouble(pedit.rec_width_f1,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			gp.hw_shape_f1=pedit.hw_shape_f1;
			try {
				gp.loop_gain_f2 = System.Convert.ToDouble(pedit.loop_gain_f2,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.threshold_f2 = System.Convert.ToDouble(pedit.threshold_f2,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.mask_points_f2 = System.Convert.ToInt32(pedit.mask_points_f2,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			try {
				gp.rec_width_f2 = System.Convert.ToDouble(pedit.rec_width_f2,num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			gp.hw_shape_f2=pedit.hw_shape_f2;
			// Rewrites the toolbar boxes from the parsed p values, so an entry that failed to
			// parse shows the value that was kept. GB is shown here with three decimals.
			LB_textbox.Text = String.Format(num_format, "{0:F3}", p.LB);
			GB_textbox.Text = String.Format(num_format, "{0:F3}", p.GB);

			// The tolerance of 1e-5 sits above the rounding of the eight-decimal display, so an
			// untouched field does not trigger this block. SF is set equal to SFO1, which makes
			// the (SFO1 - SF) term zero, and the width in Hz is kept. Example: with hold_sw = 8000
			// and a new SFO1 of 100.6, SW = 79.52, offset = 4000, and with 256 points hzperpt =
			// 31.25.
			if (Math.Abs(new_sfo1_f1 - q_f1.SFO1) > 0.00001 && new_sfo1_f1 != 0.0) {	//if ref freq has changed
				q_f1.SFO1 = new_sfo1_f1;
				p_f1.SFO1 = q_f1.SFO1;
				q_f1.SF = q_f1.SFO1;					//probably necessary
				p_f1.SF = q_f1.SF;
				q_f1.SW = hold_sw / q_f1.SFO1;
				p_f1.SW = q_f1.SW;
				q_f1.offset = hold_sw / 2.0;			//in Hz
				gp.freq1_indirect = q_f1.offset;
				gp.freq2_indirect = -q_f1.offset;
				q_f1.hzperpt = hold_sw / p_f1.SI;
				MessageBox.Show("ref freq in F1 manually changed,\nreference frequency set to transmitter,\nwidth in Hz in F1 retained");
			}
			// Holds the width in Hz that came back from the dialog. It stays 0.0 if parsing fails,
			// and the zero check below then skips the width update.
			double old_sw1 = 0.0;		//in F1
			try {
				old_sw1 = System.Convert.ToDouble(pedit.sw_f1, num_format);
			} catch (System.Exception ex) {
				MessageBox.Show(ex.Message);
			}
			// The 0.001 Hz tolerance is above the rounding of the four-decimal display, and the
			// SFO1 check keeps the division from using a near-zero frequency. Example: 10000 Hz at
			// SFO1 = 100.6 gives SW = 99.40 and offset = 5000; with 512 points hzperpt = 19.53. If
			// the reference block above also ran, this block uses the new SFO1.
			if (Math.Abs(hold_sw - old_sw1) > 0.001 && old_sw1 != 0.0 && q_f1.SFO1 > 0.001) {	//if width has changed
				q_f1.SW = old_sw1 / q_f1.SFO1;
				p_f1.SW = q_f1.SW;				//calculate generally
				q_f1.SF = q_f1.SFO1;
				p_f1.SF = q_f1.SF;
				q_f1.offset = old_sw1 / 2.0;	//in Hz
				gp.freq1_indirect = q_f1.offset;
				gp.freq2_indirect = -q_f1.offset;
				q_f1.hzperpt = old_sw1 / p_f1.SI;
				MessageBox.Show("SW in F1 manually changed,\nreference frequency set to transmitter");
			}
			// A form shown with ShowDialog is hidden, not disposed, when it closes, so the editor
			// is released here after all its values have been read.
			pedit.Dispose();
		}
	}
}
