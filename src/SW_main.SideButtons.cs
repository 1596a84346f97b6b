/*
 * Handles the side-panel buttons of the main form: frequency calibration, baseline-point mode,
 * vertical scaling of measured and simulated traces, stepping through traces, blocks and slices,
 * horizontal zoom, and switching between 1D and 2D views. Every handler reads and writes the
 * shared state held in gp and in the parameter sets q, q_f1, q_f2, p, p_f1 and p_f2, then asks for
 * a repaint. Calibration and zoom read cursor positions from gp.new_freq1 and related fields, and
 * need gp.cursor_flag to show one or two cursors. Many handlers set cursor_flag back to 0, so
 * those commands need fresh cursors afterwards. fast_1D_redraw paints the same 1D picture on the
 * panel and on the grBm bitmap so the two stay matched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks {
public partial class SW_main : Form
{
        /// <summary>
        /// Needs exactly one cursor. The dialog is prefilled with the cursor position, and the
        /// direct-axis offset is then shifted by the difference between the entered value and that
        /// position, so the cursor point reads the new value. Example: cursor at 1000 Hz, entry 2.0
        /// ppm, SF 400 gives x = 800 Hz, so q.offset drops by 200 Hz.
        /// </summary>
        void CalButton_Click(object sender, System.EventArgs e) {
            double x, y;
            if (gp.cursor_flag != 1) {
                MessageBox.Show("You must define a calibration point with one cursor point first",
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            CalibrateDialog caldlg = new CalibrateDialog();
            if (gp.axis_unit == 1) {
                // In ppm mode the cursor frequency in Hz is divided by SF in MHz: 800 Hz / 400
                // shows as 2.000000.
                caldlg.ref_direct = String.Format(num_format, "{0:F6}", gp.new_freq1 / q.SF);
                // For 2D data, or 3D data with mode_3D 0, the indirect axis is q_f1. For 3D data
                // with mode_3D 1 it is q_f2. The same choice is made again for the labels and for
                // the indirect calibration below.
                if (q.data_mode == 1 || (q.data_mode == 2 && gp.mode_3D == 0)) {
                    caldlg.ref_indirect = String.Format(num_format, "{0:F6}", gp.new_freq1_indirect / q_f1.SF);
                }
                else if (q.data_mode == 2 && gp.mode_3D == 1) {
                    caldlg.ref_indirect = String.Format(num_format, "{0:F6}", gp.new_freq1_indirect / q_f2.SF);
                }
            }
            else {
                caldlg.ref_direct = String.Format(num_format, "{0:F3}", gp.new_freq1);
                caldlg.ref_indirect = String.Format(num_format, "{0:F3}", gp.new_freq1_indirect);
            }
            // The 1D view (display_mode 0) has no indirect axis to calibrate, so its input and
            // label are hidden.
            if (gp.display_mode == 0) {
                caldlg.Cal_indirect_TextBox.Visible = false;
                caldlg.F1_zero.Visible = false;
                caldlg.F1_label.Text = string.Empty;
            }
            // For 3D data (data_mode 2) the direct axis is named F3. Otherwise it is F2.
            if (gp.axis_unit == 0) {
                if (q.data_mode == 2)
                    caldlg.F2_label.Text = "F3(Hz):";
                else
                    caldlg.F2_label.Text = "F2(Hz):";
            }
            else {
                if (q.data_mode == 2)
                    caldlg.F2_label.Text = "F3(PPM):";
                else
                    caldlg.F2_label.Text = "F2(PPM):";
            }
            if (gp.axis_unit_indirect == 0) {
                if (q.data_mode == 1 || (q.data_mode == 2 && gp.mode_3D == 0))
                    caldlg.F1_label.Text = "F1(Hz):";
                else if (q.data_mode == 2 && gp.mode_3D == 1)
                    caldlg.F1_label.Text = "F2(Hz):";
            }
            else {
                if (q.data_mode == 1 || (q.data_mode == 2 && gp.mode_3D == 0))
                    caldlg.F1_label.Text = "F1(PPM):";
                else if (q.data_mode == 2 && gp.mode_3D == 1)
                    caldlg.F1_label.Text = "F2(PPM):";
            }

            if (caldlg.ShowDialog() == DialogResult.OK) {
                try{
                    // The text is parsed with num_format, the same culture used to fill it, so the
                    // decimal separator matches.
                    x = System.Convert.ToDouble(caldlg.ref_direct, num_format);
                }
                catch( Exception except) {
                    // A bad entry returns before any offset is changed.
                    util.show_and_log( "Bad F2 format", except.Message);
                    return;
                }
                if( gp.axis_unit == 1) {
                    // A ppm entry is turned back into Hz with the current SF before it is compared
                    // with the cursor frequency.
                    x *= q.SF;
                }
                // With interpolation on in the 1D view, the shift is measured from the peak
                // PeakPick.find_peak finds near the cursor, not from the raw cursor frequency. The
                // 2D view always uses the raw cursor.
                if (!gp.interp_on || gp.display_mode == 1) {
                    q.offset += x - gp.new_freq1;
                }
                else {
                    q.offset += x - PeakPick.find_peak(gp.new_freq1, 4, gp, q, sp);
                }
                // OFFSET holds the offset in ppm, which is the Hz offset divided by SF.
                p.OFFSET = (float)(q.offset / p.SF);
                q.OFFSET = p.OFFSET;

                // offset minus SF*SW/2 is the spectrum centre in Hz; dividing by 1e6 turns it into
                // MHz, and SF becomes SFO1 minus that. The old SF is used on the right. Example:
                // SFO1 400, offset 2400 Hz, SW 10, SF 400 gives a centre of 400 Hz and an SF of
                // 399.9996.
                q.SF = q.SFO1 - (q.offset - q.SF*q.SW / 2) / 1.0e6;
                p.SF = q.SF;

                // In the 1D view the simulated trace is rebuilt when calc_mode is 0, then rescaled
                // so its largest magnitude fills 80% of dysize. A maximum below 1.0 is replaced by
                // 1e7, so a near-empty simulation gets a small scale, not a huge one.
                if (gp.calc_array != null && gp.display_mode == 0) {
                    if (sp.calc_mode == 0) {
                        graph_util.genspec(gp, sp, q);
                    }
                    gp.calc_max = Math.Abs(util.dscan(gp.calc_array, q.SI, 0, q.SI));
                    if (gp.calc_max < 1.0) {
                        gp.calc_max = 1e7;
                    }
                    gp.calc_scale = gp.dysize * 0.8 / gp.calc_max;
                }

                // The indirect axis is calibrated only in the 2D view. It follows the same steps
                // as the direct axis.
                if (gp.display_mode == 1) {
                    if( q.data_mode == 1 || (q.data_mode == 2 && gp.mode_3D == 0) ){
                        // The offset before the shift is kept for data_type 1. For that type, SF
                        // is moved by the offset change in MHz instead of being recomputed from
                        // SFO1.
                        double offset_save = q_f1.offset;
                        try{
                            y = System.Convert.ToDouble( caldlg.ref_indirect, num_format);
                        }
                        catch( Exception except) {
                            // Returning here keeps the direct-axis calibration that was already
                            // applied above.
                            util.show_and_log( "Bad indirect format" + except.Message);
                            return;
                        }
                        if( gp.axis_unit_indirect == 1) {
                            y *= q_f1.SF;
                        }

                        q_f1.offset += y - gp.new_freq1_indirect;
                        p_f1.OFFSET = (float)(q_f1.offset / q_f1.SF);
                        q_f1.OFFSET = p_f1.OFFSET;

                        if( q.data_type != 1) {
                            q_f1.SF = q_f1.SFO1 - (q_f1.offset - q_f1.SF*q_f1.SW / 2) / 1.0e6;
                            p_f1.SF = q_f1.SF;
                        }
                        else {
                            // Example: an offset change of +200 Hz lowers SF by 0.0002 MHz.
                            p_f1.SF = p_f1.SF - (q_f1.offset - offset_save) / 1.0e6;
                            q_f1.SF = p_f1.SF;
                        }

                        // freq1 is the high edge (the offset) and offset - SW*SFO1 is the low
                        // edge. If the current window reaches past either edge on either axis,
                        // both axes are reset to full width.
                        if (gp.freq1 > q.offset || gp.freq2 < q.offset - q.SW*q.SFO1 ||
                                gp.freq1_indirect > q_f1.offset || gp.freq2_indirect < q_f1.offset - q_f1.SW * q_f1.SFO1) {
                            gp.freq1 = q.offset;
                            gp.freq2 = q.offset - q.SW*q.SFO1;
                            gp.freq1_indirect = q_f1.offset;
                            gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
                        }
                    }
                    // For 3D data with mode_3D 1 the indirect calibration works on q_f2. The steps
                    // are the same as for q_f1 above.
                    if (gp.display_mode == 1 && q.data_mode == 2 && gp.mode_3D == 1) {
                        double offset_save2 = q_f2.offset;
                        try{
                            y = System.Convert.ToDouble( caldlg.ref_indirect, num_format);
                        }
                        catch( Exception except2) {
                            util.show_and_log( "Bad indirect format" + except2.Message);
                            return;
                        }
                        if( gp.axis_unit_indirect == 1) {
                            y *= q_f2.SF;
                        }

                        q_f2.offset += y - gp.new_freq1_indirect;
                        p_f2.OFFSET = (float)(q_f2.offset / q_f2.SF);
                        q_f2.OFFSET = p_f2.OFFSET;

                        if( q.data_type != 1) {
                            q_f2.SF = q_f2.SFO1 - (q_f2.offset - q_f2.SF*q_f2.SW / 2) / 1.0e6;
                            p_f2.SF = q_f2.SF;
                        }
                        else {
                            p_f2.SF = p_f2.SF - (q_f2.offset - offset_save2) / 1.0e6;
                            q_f2.SF = p_f2.SF;
                        }
                        if (gp.freq1 > q.offset || gp.freq2 < q.offset - q.SW*q.SFO1 ||
                            gp.freq1_indirect > q_f2.offset || gp.freq2_indirect < q_f2.offset - q_f2.SW * q_f2.SFO1) {
                            gp.freq1 = q.offset;
                            gp.freq2 = q.offset - q.SW*q.SFO1;
                            gp.freq1_indirect = q_f2.offset;
                            gp.freq2_indirect = q_f2.offset - q_f2.SW * q_f2.SFO1;
                        }
                    }

                }

                if (q.data_type == 5) {
                    q.simpson_referenced = true;
                }

                gp.new_2D_view = true;
                util.check_order(gp);

                // With auto_save on, the new referencing is written out at once. 1D data saves
                // processed data and a spectrum.dx file; 2D and 3D data save their parameters.
                if (gp.auto_save && q.data_mode == 0) {
                    file_util.save_proc_1D(gp, q);
                    // The path is joined by plain concatenation, so data_folder must already end
                    // with a path separator.
                    string outpath = String.Format("{0}spectrum.dx", q.data_folder);
                    dx_util.write_jdx(outpath, gp, q);
                    StatusStripLabel2.Text = "Processed data saved";
                }

                if (gp.auto_save && q.data_mode == 1) {
                    file_util.save_proc_2D(true, gp, q, q_f1);
                    StatusStripLabel2.Text = "2D Parameters updated";
                }

                if (gp.auto_save && q.data_mode == 2) {
                    file_util_3D.save_par_3D(gp, q, q_f2, q_f1);
                    StatusStripLabel2.Text = "3D Parameters updated";
                }
                DrawingPanel.Invalidate();
            }
        }

        /// <summary>
        /// Switches baseline-point picking on or off. Nothing happens when no spectrum is loaded.
        /// </summary>
        void BL_PointButton_Click(object sender, System.EventArgs e) {
            if (gp.data_array == null) {
                return;
            }

            if (gp.bpt_mode == false) {
                gp.bpt_mode = true;
                // Entering the mode resets n_bl_pts, so every session starts a new set of baseline
                // points.
                gp.n_bl_pts = 0;
                BL_PointButton.Text = "Return";
                BL_PointButton.BackColor = Color.DeepPink;
                StatusStripLabel1.Text = "Define Baseline Points";
                StatusStripLabel2.Text = string.Empty;
            }
            else {
                gp.bpt_mode = false;
                BL_PointButton.Text = "BL Points";
                BL_PointButton.BackColor = Color.Yellow;
                StatusStripLabel1.Text = "Ready";
            }
        }


        /// <summary>
        /// Raises the vertical scale by one step in whichever view is active. Together with the
        /// minus button, 1.1 steps and the 1.2 and 0.83333 pair roughly undo each other.
        /// </summary>
        void ExptPlusButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 0) {
                if (gp.show_spectrum && gp.data_array != null) {

                    gp.expt_scale *= 1.1;
                    // spect_scale and the scaled event are static. Raising the event lets other
                    // listeners follow the new scale.
                    spect_scale = gp.expt_scale;
                    if (scaled != null) {
                        // The event is null when it has no subscribers, so it is checked before it
                        // is raised.
                        scaled(this, new System.EventArgs());
                    }

                    // The 1D view is repainted directly with fast_1D_redraw instead of through
                    // Invalidate.
                    fast_1D_redraw();
                }
            }
            else if(gp.display_mode == 3) {
                gp.fid_scale *= 1.1;
                DrawingPanel.Invalidate();
            }
            else {
                // In the 2D views the floor and the ceiling are both rescaled by the factor 1.2,
                // and the view is redrawn at once.
                util_2D.rescale_floor_2D(1.2, gp);
				util_2D.rescale_ceiling_2D(1.2, gp);
                gp.new_2D_view = true;
                // For 3D data with mode_3D 1 the indirect axis drawn is q_f2. Otherwise it is
                // q_f1.
                if( q.data_mode == 2 && gp.mode_3D == 1 ) {
                    graph_util_2D.draw_2D_view(gr, gp, q, q_f2, true);
                }
                else {
                    graph_util_2D.draw_2D_view(gr, gp, q, q_f1, true);
                }
            }
        }
        private void ExptPlusButton_MouseLeave(object sender, System.EventArgs e)
        {
            refresh_bitmap();
        }
        /// <summary>
        /// Mirror of the plus button: it divides by 1.1 in 1D and uses 0.83333, about 1/1.2, in the
        /// 2D views.
        /// </summary>
        void ExptMinusButton_Click(object sender, System.EventArgs e)
        {
            if (gp.display_mode == 0)
            {
                if (gp.show_spectrum && gp.data_array != null)
                {
                    gp.expt_scale /= 1.1;
                    SW_main.spect_scale = gp.expt_scale;
                    if (SW_main.scaled != null)
                    {
                        SW_main.scaled(this, new System.EventArgs());
                    }

                    fast_1D_redraw();

                }
            }
            else if(gp.display_mode == 3) {
                gp.fid_scale /= 1.1;
                DrawingPanel.Invalidate();
            }
            else {
                util_2D.rescale_floor_2D(0.83333, gp);
				util_2D.rescale_ceiling_2D(0.83333, gp);
                gp.new_2D_view = true;
                if( q.data_mode == 2 && gp.mode_3D == 1 ) {
                    graph_util_2D.draw_2D_view(gr, gp, q, q_f2, true);
                }
                else {
                    graph_util_2D.draw_2D_view(gr, gp, q, q_f1, true);
                }
            }
        }
        private void ExptMinusButton_MouseLeave(object sender, System.EventArgs e)
        {
            refresh_bitmap();
        }

        /// <summary>
        /// In the 1D view it raises the simulated trace scale. Otherwise it raises only the 2D
        /// ceiling, leaving the floor as it is. Either way, draw_2D_view follows.
        /// </summary>
        void SimPlusButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 0) {
                gp.calc_scale *= 1.1;
            }
            else {
				util_2D.rescale_ceiling_2D(1.2, gp);
                gp.new_2D_view = true;
            }
            if( q.data_mode == 2 && gp.mode_3D == 1 ) {
                graph_util_2D.draw_2D_view(gr, gp, q, q_f2, true);
            }
            else {
                graph_util_2D.draw_2D_view(gr, gp, q, q_f1, true);
            }
        }
        private void SimPlusButton_MouseLeave(object sender, System.EventArgs e)
        {
            refresh_bitmap();
        }
        /// <summary>
        /// Mirror of SimPlusButton: it divides calc_scale by 1.1, or rescales the ceiling by
        /// 0.8333.
        /// </summary>
        void SimMinusButton_Click(object sender, System.EventArgs e)
        {
            if (gp.display_mode == 0)
            {
                gp.calc_scale /= 1.1;
            }
            else
            {
                util_2D.rescale_ceiling_2D(0.8333, gp);
                gp.new_2D_view = true;
            }
            if( q.data_mode == 2 && gp.mode_3D == 1 ) {
                graph_util_2D.draw_2D_view(gr, gp, q, q_f2, true);
            }
            else {
                graph_util_2D.draw_2D_view(gr, gp, q, q_f1, true);
            }
        }
        private void SimMinusButton_MouseLeave(object sender, System.EventArgs e)
        {
            refresh_bitmap();
        }

        /// <summary>
        /// Only the first matching branch runs, in this order. First, the FID view of 2D data steps
        /// through indirect blocks. Next come stacked 1D traces, then 2D or 3D data without traces,
        /// then arrayed 1D data.
        /// </summary>
        void NextButton_Click(object sender, System.EventArgs e) {
            if( q.data_mode == 1 && gp.display_mode == 3 && gp.block_2D < q_f1.TD - 1) {
                gp.block_2D++;
            }
			// 1D Multiple traces:
            else if (q.data_type == 0 && gp.block_2D < gp.n_traces - 1 && gp.display_mode == 0 && gp.n_traces > 0) {
                gp.block_2D++;
                // The chosen stacked trace is copied point by point into the display arrays. Each
                // stack_trace entry must hold at least q.SI real and imaginary points.
                for (int k = 0; k < q.SI; k++) {
                    gp.data_array[k] = gp.stack_trace[gp.block_2D].data[k];
                    gp.i_data_array[k] = gp.stack_trace[gp.block_2D].idata[k];
                }
            }
            else if( (q.data_mode == 1 || q.data_mode == 2) && gp.n_traces == 0) {
				// In the 1D view of 2D or 3D data the next row is loaded, up to row q_f1.SI - 1.
				// Otherwise the active slice moves on, up to nslices - 1.
				if (gp.block_2D < q_f1.SI - 1 && gp.rows_real != null && gp.display_mode == 0) {
					gp.block_2D++;
					util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
				}
				else if( gp.active_slice < gp.nslices - 1) {
					gp.active_slice++;
				}
            }
			else if (q.data_type == 1 ||
				(q.data_type == 7 && gp.vblock < q.nblocks)) {
                gp.vblock++;
                // The next block is reprocessed with PH_mod set to 1 and the phasing toolbar set
                // to index 1 before proc_1D runs.
                p.PH_mod = 1;
                toolBarPhasing.SelectedIndex = 1;
                Proc_1D.proc_1D(gp, p, q);
			}
			DrawingPanel.Invalidate();
        }
		
        /// <summary>
        /// Mirror of NextButton. It steps back under the same branch order, with lower limits of 0
        /// for block_2D and active_slice.
        /// </summary>
        void PrevButton_Click(object sender, System.EventArgs e) {
            int k;
            if (q.data_mode == 1 && gp.display_mode == 3 && gp.block_2D > 0) {
                gp.block_2D--;
            }
			// 1D multiple traces:
			else if (q.data_type == 0 && gp.block_2D > 0 && gp.display_mode == 0 && gp.n_traces > 0) {
                gp.block_2D--;
                for (k = 0; k < q.SI; k++) {
                    gp.data_array[k] = gp.stack_trace[gp.block_2D].data[k];
                    gp.i_data_array[k] = gp.stack_trace[gp.block_2D].idata[k];
                }
            }
			else if ((q.data_mode == 1 || q.data_mode == 2) && gp.n_traces == 0) {
				if( gp.block_2D > 0 && gp.rows_real != null && gp.display_mode == 0) {
					gp.block_2D--;
					util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
				}
				else if( gp.active_slice > 0) {
					gp.active_slice--;
				}
			}
			else if( q.data_type == 1 ||
					(q.data_type == 7 && gp.vblock > 1)) {
                gp.vblock--;
                p.PH_mod = 1;
                toolBarPhasing.SelectedIndex = 1;
                Proc_1D.proc_1D(gp, p, q);
			}
			DrawingPanel.Invalidate();
        }
        
        /// <summary>
        /// In the 2D view it enlarges the active trace or row scale by 1.2. In the 1D and FID views
        /// it narrows the window. f_mid is the window width, not its midpoint.
        /// </summary>
        void ExpandButton_Click(object sender, System.EventArgs e) {

            if (gp.display_mode == 1) {
                if (gp.f1_trace_scale_active) {
                    gp.f1_trace_scale = gp.f1_trace_scale * 1.2;
                }
                else if( gp.f2_trace_scale_active) {
                    gp.f2_trace_scale = gp.f2_trace_scale * 1.2;
                }
                else {
                    gp.row_scale[gp.active_slice] = gp.row_scale[gp.active_slice] * 1.2;
                }
            }
            else if (gp.display_mode == 0) {
                double f_mid = gp.freq1 - gp.freq2;
                // Each edge moves inward by an eighth of the width, so the width becomes 3/4.
                // Example: 1000 to 0 Hz becomes 875 to 125 Hz. The new window is also stored as
                // the last window.
                gp.freq1 -= f_mid / 8.0;
                gp.freq2 += f_mid / 8.0;
                gp.last_freq1 = gp.freq1;
                gp.last_freq2 = gp.freq2;
            }
            else if (gp.display_mode == 3) {
                double f_mid = gp.t2 - gp.t1;
                gp.t1 += f_mid / 8.0;
                gp.t2 -= f_mid / 8.0;
            }
            // Cursors are cleared, so Zoom and Calibrate need new cursors after the view changes.
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Mirror of ExpandButton. The 1D window widens by a quarter (1000..0 Hz becomes 1125..-125
        /// Hz), with no clamp to the spectrum limits.
        /// </summary>
        void ShrinkButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 1) {
                if (gp.f1_trace_scale_active) {
                    gp.f1_trace_scale = gp.f1_trace_scale / 1.2;
                }
                else if (gp.f2_trace_scale_active) {
                    gp.f2_trace_scale = gp.f2_trace_scale / 1.2;
                }
                else {
                    gp.row_scale[gp.active_slice] = gp.row_scale[gp.active_slice] / 1.2;
                }
            }
            else if (gp.display_mode == 0) {
                double f_mid = gp.freq1 - gp.freq2;
                gp.freq1 += f_mid / 8.0;
                gp.freq2 -= f_mid / 8.0;
                gp.last_freq1 = gp.freq1;
                gp.last_freq2 = gp.freq2;
            }
            else if (gp.display_mode == 3) {
                double f_mid = gp.t2 - gp.t1;
                gp.t1 -= f_mid / 8.0;
                gp.t2 += f_mid / 8.0;
            }
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }
        /// <summary>
        /// In the 1D view the scale is set so the largest absolute point fills 80% of dysize. An
        /// all-zero spectrum leaves the scale unchanged. In the 2D view the maximum and the default
        /// contour levels are recomputed.
        /// </summary>
        void VResetButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 0) {
                gp.data_max = Math.Abs(util.dscan(gp.data_array, q.SI, 0, q.SI));
                if (gp.data_max > 0.0) {
                    gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
                }
            }
            else if (gp.display_mode == 1) {
                gp.data_max_2D = util_2D.max_2D(gp, q, q_f1);
                util_2D.calc_default_levels_2D(gp);
				gp.new_2D_view = true;
            }
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }
        /// <summary>
        /// Shows the full spectrum or FID. This does nothing in the 1D view when neither measured
        /// nor simulated data exists.
        /// </summary>
        void FullButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 0 && gp.data_array == null && gp.calc_array == null) {
                return;
            }

            if (gp.display_mode == 3) {
                gp.t1 = 0.0;
                // TD/2 is an integer division when TD is an integer. For example, TD 1025 gives
                // 512 complex points times dwell.
                gp.t2 = (q.TD / 2) * q.dwell;
            }
            else if (gp.display_mode == 0) {
                gp.freq1 = q.offset;
                gp.freq2 = q.offset - q.SFO1 * q.SW;
            }
            else if (gp.display_mode == 1) {
                gp.freq1 = q.offset;
                gp.freq2 = q.offset - q.SFO1 * q.SW;
                if (q.data_mode == 2 && gp.mode_3D == 1) {
                    gp.freq1_indirect = q_f2.offset;
                    gp.freq2_indirect = q_f2.offset - q_f2.SW * q_f2.SFO1;
                }
                else {
                    gp.freq1_indirect = q_f1.offset;
                    gp.freq2_indirect = q_f1.offset - q_f1.SFO1 * q_f1.SW;
                }
            }
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
            // 500 is the middle of the 0–1000 scroll range. A window centred on the spectrum gives
            // 500 in the formula used by ZoomButton.
            ScrollBar.Value = 500;
            gp.cursor_flag = 0;
        }

        /// <summary>
        /// Needs two cursors. It stores the current window in the last_* fields, which LastButton
        /// restores, and then shows the region between the cursors.
        /// </summary>
        void ZoomButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 0 && gp.data_array == null && gp.calc_array == null) {
                return;
            }

            if (gp.cursor_flag != 2) {
                MessageBox.Show("You must define a region with two cursors first", "Zoom Command",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (gp.display_mode == 1) {
                gp.last_freq1 = gp.freq1;
                gp.last_freq2 = gp.freq2;
                gp.last_freq1_indirect = gp.freq1_indirect;
                gp.last_freq2_indirect = gp.freq2_indirect;
                gp.freq1 = gp.new_freq1;
                gp.freq2 = gp.new_freq2;
                gp.freq1_indirect = gp.new_freq1_indirect;
                gp.freq2_indirect = gp.new_freq2_indirect;
                gp.new_2D_view = true;
            }
            else if( gp.display_mode == 0) {
                gp.last_freq1 = gp.freq1;
                gp.last_freq2 = gp.freq2;
                gp.freq1 = gp.new_freq1;
                gp.freq2 = gp.new_freq2;
                // The scroll position is 1000 times the distance of the window centre below the
                // offset, divided by the width in Hz. Example: offset 5000, width 4000, centre
                // 2000 gives 750.
                ScrollBar.Value = (int)(1000.0 * (q.offset - 0.5 * (gp.freq1 + gp.freq2)) / (q.SFO1 * q.SW));
            }
            else if (gp.display_mode == 3) {
                gp.t1 = gp.new_t1;
                gp.t2 = gp.new_t2;
                ScrollBar.Value = (int)(1000.0 * (gp.t1 + gp.t2) / 2.0 / (q.dwell * q.TD / 2));
            }
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Restores the window saved by ZoomButton, ExpandButton or ShrinkButton. Only one level is
        /// kept, so pressing it twice does not step back further.
        /// </summary>
        void LastButton_Click(object sender, System.EventArgs e) {
            if (gp.display_mode == 0 && gp.data_array == null && gp.calc_array == null) {
                return;
            }
            gp.freq1 = gp.last_freq1;
            gp.freq2 = gp.last_freq2;
            gp.freq1_indirect = gp.last_freq1_indirect;
            gp.freq2_indirect = gp.last_freq2_indirect;
            gp.new_2D_view = true;
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
            // The scroll position is recomputed with the same formula as in ZoomButton.
            ScrollBar.Value = (int)(1000.0 * (q.offset - 0.5 * (gp.freq1 + gp.freq2)) / (q.SFO1 * q.SW));
        }

        /// <summary>
        /// Any mode other than 1 switches to the 2D view. From the 2D view it returns to the 1D
        /// view, and the +/- and zoom button labels change to match.
        /// </summary>
        void Display2D_Button_Click(object sender, System.EventArgs e) {
            if (gp.display_mode != 1) {
                gp.display_mode = 1;
                Display2D_Button.Text = "1D Display";
                ShrinkButton.Text = "-";
                ExpandButton.Text = "+";
                DrawingPanel.Invalidate();
                ScrollBar.Visible = false;
            }
            else if (gp.display_mode != 0) {
                gp.display_mode = 0;
                Display2D_Button.Text = "2D Display";
                ShrinkButton.Text = "><";
                ExpandButton.Text = "<>";
                // On return to 1D, the row of the active slice is shown if it lies between 1 and
                // q_f1.SI - 1. Otherwise the last block_2D is kept.
                if (gp.slice_no[gp.active_slice] > 0 && gp.slice_no[gp.active_slice] < q_f1.SI) {
                    gp.block_2D = gp.slice_no[gp.active_slice];
                }
                util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
                DrawingPanel.Invalidate();
                ScrollBar.Visible = true;
            }
            set_tool_tips();
        }

        /// <summary>
        /// Switches between positive-only colours and positive/negative colours. The button text
        /// names the mode a click would switch to.
        /// </summary>
        void PosOnlyButton_Click(object sender, System.EventArgs e) {
            if (gp.pos_only) {
                gp.pos_only = false;
                PosOnlyButton.Text = "Pos Only";
                util_2D.calc_default_colors(gp);
            }
            else {
                gp.pos_only = true;
                PosOnlyButton.Text = "Pos/Neg";
                util_2D.calc_pos_only_colors(gp);
            }
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
            set_tool_tips();
        }

        /// <summary>
        /// display_2D switches between 0 and 1. The button text names the other mode.
        /// </summary>
        void ContourButton_Click(object sender, System.EventArgs e) {
            if (gp.display_2D == 1) {
                gp.display_2D = 0;
                ContourButton.Text = "Contour";
            }
            else {
                gp.display_2D = 1;
                ContourButton.Text = "Image";
            }
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
            set_tool_tips();
        }

        /// <summary>
        /// row_col cycles 0, 1, 2, then back to 0, setting the mouse action to row selection,
        /// column selection or peak labelling. The button names the next mode.
        /// </summary>
        void ColButton_Click(object sender, System.EventArgs e) {
            gp.row_col++;
            if (gp.row_col >= 3) {
                gp.row_col = 0;
            }
            if (gp.row_col == 0) {
                ColButton.Text = "Col";
                StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  Select Row)";
            }
            if (gp.row_col == 1) {
                ColButton.Text = "Label";
                StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  Select Column)";
            }
            if (gp.row_col == 2) {
                ColButton.Text = "Row";
                if (gp.rotate_2D) {
                    StatusStripLabel5.Text = "Can't label peaks in rotated mode!";
                }
                else {
                    StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  Label Peak)";
                }
            }
            // Existing slices and cursors are dropped, so slices chosen under the old mouse mode
            // are not kept.
            gp.nslices = 0;
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
            set_tool_tips();
        }

        void ClearButton_Click(object sender, System.EventArgs e) {
            gp.nslices = 0;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Paints the 1D view straight onto the panel, then paints it again on grBm. Without the
        /// second pass, a later repaint from the bitmap would show the old scale. Only the area
        /// above the axis is cleared, so the axis is left as it is.
        /// </summary>
        void fast_1D_redraw() {

            Font drawFont = new Font("Verdana", font_height, FontStyle.Regular, GraphicsUnit.Pixel);
            SolidBrush backBrush = new SolidBrush(gp.back_colour);
            SolidBrush axisBrush = new SolidBrush(gp.axis_colour);

            using (Graphics graphics = DrawingPanel.CreateGraphics()) {

                // draw to window coords
                graphics.FillRectangle(backBrush, 0, 0, gp.dxsize, gp.dysize - gp.axis_offset);
                if (gp.show_zero_line) {
                    graphics.DrawLine(Pens.Blue, 0, gp.dysize - gp.expt_y_offset, gp.dxsize, gp.dysize - gp.expt_y_offset);
                }

                graph_util.draw_spect(graphics, gp.freq1, gp.freq2, gp.expt_scale,
                    0, gp.expt_y_offset, gp.dxsize, gp.dysize, gp.data_array, 2,
                    gp.spect_colour, gp, q);
                double scale;
                // On screen, calc_mode 2 draws the simulation with the experimental scale.
                // Otherwise calc_scale is used.
                if (sp.calc_mode == 2) {
                    scale = gp.expt_scale;
                }
                else {
                    scale = gp.calc_scale;
                }
                if (gp.calc_array != null && gp.show_simulated) {
                    graph_util.draw_spect(graphics, gp.freq1, gp.freq2, scale, 0, gp.calc_y_offset, gp.dxsize, gp.dysize,
                        gp.calc_array, 2, System.Drawing.Color.CornflowerBlue, gp, q);
                }
                if (gp.data_array != null) {
                    if (gp.integ_mode || gp.show_integrals) {
                        graph_util.draw_integ(graphics, gp.freq1, gp.freq2, gp.integ_scale, 120, gp, q);
                    }
                }
                graph_util.draw_stack(graphics, gp);
                if (gp.match_on) {
                    graph_util.showmatch(graphics, gp, sp, q);
                    graph_util.draw_peaks(graphics, gp, q);
                }
                graphics.DrawString(gp.plot_title, drawFont, axisBrush, (float)3.0, (float)(10.0));
                if (gp.adjust_mi) {
                    // The threshold line sits at pp_thresh of the data maximum. Example: dysize
                    // 600, scale 0.001, data_max 400000, pp_thresh 0.5 and offset 50 give y = 350.
                    // The line is drawn only when it is more than 10 pixels from the top.
                    int loc = gp.dysize - (int)(gp.expt_scale * gp.data_max * gp.pp_thresh) - gp.expt_y_offset;
                    if (loc > 10 && gp.data_array != null) {
                        graphics.DrawLine(Pens.Magenta, 0, loc, gp.dxsize, loc);
                    }
                }
                if (!gp.integ_mode && !gp.phase_mode && gp.show_simulated && gp.calc_array != null) {
                    graph_util.set_cursor(gp.trans_index, graphics, gp, sp, q);
                }
                // The scale shown is expt_scale times 10000.
                graphics.DrawString(String.Format(num_format, "vertical scale = {0:G4}", gp.expt_scale * 10000.0),
                    drawFont, axisBrush, (float)3.0, (float)(gp.dysize - gp.axis_offset - 20));

            }

            // The same drawing steps are repeated on the grBm bitmap.
            grBm.FillRectangle(backBrush, 0, 0, gp.dxsize, gp.dysize - gp.axis_offset);
            if (gp.show_zero_line) {
                grBm.DrawLine(Pens.Blue, 0, gp.dysize - gp.expt_y_offset, gp.dxsize, gp.dysize - gp.expt_y_offset);
            }

            graph_util.draw_spect(grBm, gp.freq1, gp.freq2, gp.expt_scale,
                0, gp.expt_y_offset, gp.dxsize, gp.dysize, gp.data_array, 2,
                gp.spect_colour, gp, q);
            if (gp.calc_array != null && gp.show_simulated) {
                graph_util.draw_spect(grBm, gp.freq1, gp.freq2, gp.calc_scale, 0, gp.calc_y_offset, gp.dxsize, gp.dysize,
                    gp.calc_array, 2, System.Drawing.Color.CornflowerBlue, gp, q);
            }
            if (gp.data_array != null) {
                if (gp.integ_mode || gp.show_integrals) {
                    graph_util.draw_integ(grBm, gp.freq1, gp.freq2, gp.integ_scale, 120, gp, q);
                }
            }
            graph_util.draw_stack(grBm, gp);
            if (gp.match_on) {
                graph_util.showmatch(grBm, gp, sp, q);
                graph_util.draw_peaks(grBm, gp, q);
            }
            grBm.DrawString(gp.plot_title, drawFont, axisBrush, (float)3.0, (float)(10.0));
            if (gp.adjust_mi) {
                int loc = gp.dysize - (int)(gp.expt_scale * gp.data_max * gp.pp_thresh) - gp.expt_y_offset;
                if (loc > 10 && gp.data_array != null) {
                    grBm.DrawLine(Pens.Magenta, 0, loc, gp.dxsize, loc);
                }
            }
            if (!gp.integ_mode && !gp.phase_mode && gp.show_simulated && gp.calc_array != null) {
                graph_util.set_cursor(gp.trans_index, grBm, gp, sp, q);
            }
            grBm.DrawString(String.Format(num_format, "vertical scale = {0:G4}", gp.expt_scale * 10000.0), 
                drawFont, axisBrush, (float)3.0, (float)(gp.dysize - gp.axis_offset - 20));

            backBrush.Dispose();
        }

        /// <summary>
        /// When the Edit menu opens, Paste Structure is hidden and Binning Parameters is shown.
        /// </summary>
        void MenuEdit_DropDownOpened(Object sender, System.EventArgs e) {
			this.MenuEditPasteStructure.Visible = false;
            this.MenuEditBinningParameters.Visible = true;
        }

    }
}
