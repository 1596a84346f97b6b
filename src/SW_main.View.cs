using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // View menu for 1D: scales, what is shown, stacked traces, inset boxes, regions of
        // interest and the command line

        private CommandLineWindow command_window;

        //---------------------------------------------
        // scales and fixed limits

        /// <summary>
        /// Sets the view to hz_per_cm Hz per cm of the plot's width (gp.plot_xsize, in mm) about
        /// the centre of the present view; the view before is kept for Last.
        /// </summary>
        private void set_fixed_scale(double hz_per_cm)
        {
            if (gp.display_mode == 3 || (gp.data_array == null && gp.calc_array == null && gp.rows_real == null)) return;
            double range = hz_per_cm * gp.plot_xsize / 10.0;
            double centre = 0.5 * (gp.freq1 + gp.freq2);
            set_view(centre + 0.5 * range, centre - 0.5 * range);
        }

        /// <summary>
        /// Shows the F2 region from f1 to f2 (Hz), keeping the view before for Last, and moves the
        /// scroll bar to the centre of the region as Zoom does (held inside its range).
        /// </summary>
        private void set_view(double f1, double f2)
        {
            gp.last_freq1 = gp.freq1;
            gp.last_freq2 = gp.freq2;
            gp.freq1 = f1;
            gp.freq2 = f2;
            gp.cursor_flag = 0;
            gp.new_2D_view = true;
            int value = (int)(1000.0 * (q.offset - 0.5 * (gp.freq1 + gp.freq2)) / (q.SFO1 * q.SW));
            ScrollBar.Value = Math.Max(ScrollBar.Minimum, Math.Min(ScrollBar.Maximum, value));
            DrawingPanel.Invalidate();
        }

        private void MenuView_5HzCm_Click(object sender, EventArgs e)
        {
            set_fixed_scale(5.0);
        }

        private void MenuView_10HzCm_Click(object sender, EventArgs e)
        {
            set_fixed_scale(10.0);
        }

        private void MenuView_20HzCm_Click(object sender, EventArgs e)
        {
            set_fixed_scale(20.0);
        }

        private void MenuView_0p1ppmCM_Click(object sender, EventArgs e)
        {
            set_fixed_scale(0.1 * q.SF);
        }

        private void MenuView_1ppmCM_Click(object sender, EventArgs e)
        {
            set_fixed_scale(1.0 * q.SF);
        }

        private void MenuView_5ppmCM_Click(object sender, EventArgs e)
        {
            set_fixed_scale(5.0 * q.SF);
        }

        private void MenuView_10ppmCM_Click(object sender, EventArgs e)
        {
            set_fixed_scale(10.0 * q.SF);
        }

        /// <summary>
        /// A scale typed in the units of the F2 axis per cm of the plot: Hz/cm, or ppm/cm when the
        /// axis is in ppm. The dialog opens with the present scale.
        /// </summary>
        private void MenuView_UserDefinedScale_Click(object sender, EventArgs e)
        {
            if (gp.display_mode == 3 || (gp.data_array == null && gp.calc_array == null && gp.rows_real == null)) return;
            bool ppm = gp.axis_unit == global.PPM;
            double unit = ppm ? q.SF : 1.0;
            UserScaleDialog dlg = new UserScaleDialog();
            dlg.unit = ppm ? "ppm/cm" : "Hz/cm";
            dlg.scale = string.Format(num_format, "{0:G5}", Math.Abs(gp.freq1 - gp.freq2) / (gp.plot_xsize / 10.0) / unit);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            double scale;
            try
            {
                scale = Convert.ToDouble(dlg.scale, num_format);
                if (!(scale > 0.0)) throw new FormatException("The scale must be greater than 0.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("illegal scale entry \n" + ex.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            set_fixed_scale(scale * unit);
        }

        private void MenuViewProtonSurvey_Click(object sender, EventArgs e)
        {
            if (gp.display_mode == 3 || (gp.data_array == null && gp.calc_array == null && gp.rows_real == null)) return;
            set_view(9.5 * q.SF, -0.5 * q.SF);
        }

        private void MenuViewCarbonSurvey_Click(object sender, EventArgs e)
        {
            if (gp.display_mode == 3 || (gp.data_array == null && gp.calc_array == null && gp.rows_real == null)) return;
            set_view(210.0 * q.SF, -10.0 * q.SF);
        }

        //---------------------------------------------
        // regions of interest (Hz in gp; the F2 limits are kept with the processed 1D data)

        private void get_roi(int n, out double f2_left, out double f2_right, out double f1_left, out double f1_right)
        {
            if (n == 1)
            {
                f2_left = gp.roi_1_f2_left; f2_right = gp.roi_1_f2_right;
                f1_left = gp.roi_1_f1_left; f1_right = gp.roi_1_f1_right;
            }
            else if (n == 2)
            {
                f2_left = gp.roi_2_f2_left; f2_right = gp.roi_2_f2_right;
                f1_left = gp.roi_2_f1_left; f1_right = gp.roi_2_f1_right;
            }
            else
            {
                f2_left = gp.roi_3_f2_left; f2_right = gp.roi_3_f2_right;
                f1_left = gp.roi_3_f1_left; f1_right = gp.roi_3_f1_right;
            }
        }

        private void set_roi(int n, double f2_left, double f2_right, double f1_left, double f1_right)
        {
            if (n == 1)
            {
                gp.roi_1_f2_left = f2_left; gp.roi_1_f2_right = f2_right;
                gp.roi_1_f1_left = f1_left; gp.roi_1_f1_right = f1_right;
            }
            else if (n == 2)
            {
                gp.roi_2_f2_left = f2_left; gp.roi_2_f2_right = f2_right;
                gp.roi_2_f1_left = f1_left; gp.roi_2_f1_right = f1_right;
            }
            else
            {
                gp.roi_3_f2_left = f2_left; gp.roi_3_f2_right = f2_right;
                gp.roi_3_f1_left = f1_left; gp.roi_3_f1_right = f1_right;
            }
        }

        /// <summary>
        /// Shows region of interest n: its F2 limits, and on a 2D display its F1 limits when they
        /// are set. A region whose F2 limits are equal is not defined.
        /// </summary>
        private void show_roi(int n)
        {
            if (gp.display_mode == 3 || (gp.data_array == null && gp.calc_array == null && gp.rows_real == null)) return;
            double f2_left, f2_right, f1_left, f1_right;
            get_roi(n, out f2_left, out f2_right, out f1_left, out f1_right);
            if (f2_left == f2_right)
            {
                MessageBox.Show(string.Format("Region of interest {0} is not defined", n), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            gp.last_freq1_indirect = gp.freq1_indirect;
            gp.last_freq2_indirect = gp.freq2_indirect;
            if (gp.display_mode == 1 && f1_left != f1_right)
            {
                gp.freq1_indirect = f1_left;
                gp.freq2_indirect = f1_right;
            }
            set_view(f2_left, f2_right);
        }

        private void MenuROI_1_Click(object sender, EventArgs e)
        {
            show_roi(1);
        }

        private void MenuROI_2_Click(object sender, EventArgs e)
        {
            show_roi(2);
        }

        private void MenuROI_3_Click(object sender, EventArgs e)
        {
            show_roi(3);
        }

        /// <summary>
        /// The three regions typed in ppm; empty F2 boxes leave a region undefined. Nothing is
        /// kept when an entry is not a number.
        /// </summary>
        private void MenuROI_Define_Click(object sender, EventArgs e)
        {
            if (q.SF == 0.0) return;
            bool two_d = q.data_mode != global.Dim1;
            double sf_f1 = (two_d && q_f1.SF != 0.0) ? q_f1.SF : q.SF;
            RoiDialog dlg = new RoiDialog();
            dlg.f1_enabled = two_d;
            double[,] roi = new double[3, 4];
            for (int n = 0; n < 3; n++)
            {
                get_roi(n + 1, out roi[n, 0], out roi[n, 1], out roi[n, 2], out roi[n, 3]);
                for (int j = 0; j < 4; j++)
                {
                    bool set = j < 2 ? roi[n, 0] != roi[n, 1] : roi[n, 2] != roi[n, 3];
                    if (set) dlg.set_limit(n, j, string.Format(num_format, "{0:F4}", roi[n, j] / (j < 2 ? q.SF : sf_f1)));
                }
            }
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                for (int n = 0; n < 3; n++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        string s = dlg.get_limit(n, j).Trim();
                        roi[n, j] = s.Length == 0 ? 0.0 : Convert.ToDouble(s, num_format) * (j < 2 ? q.SF : sf_f1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("illegal region of interest entry \n" + ex.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            for (int n = 0; n < 3; n++)
            {
                set_roi(n + 1, roi[n, 0], roi[n, 1], roi[n, 2], roi[n, 3]);
            }
        }

        private void MenuViewDefineROI_Click(object sender, EventArgs e)
        {
            MenuROI_Define_Click(sender, e);
        }

        //---------------------------------------------
        // what is shown

        private void MenuViewShowSpectrum_Click(object sender, EventArgs e)
        {
            gp.show_spectrum = !gp.show_spectrum;
            DrawingPanel.Invalidate();
        }

        private void MenuViewShowSimulated_Click(object sender, EventArgs e)
        {
            gp.show_simulated = !gp.show_simulated;
            DrawingPanel.Invalidate();
        }

        private void MenuViewShowIntegrals_Click(object sender, EventArgs e)
        {
            gp.show_integrals = !gp.show_integrals;
            DrawingPanel.Invalidate();
        }

        private void MenuViewShowZeroLine_Click(object sender, EventArgs e)
        {
            gp.show_zero_line = !gp.show_zero_line;
            DrawingPanel.Invalidate();
        }

        /// <summary>The cursor line (1D) or cross-hair (2D) that follows the mouse.</summary>
        private void MenuViewTrackingCursor_Click(object sender, EventArgs e)
        {
            gp.tracking_cursor = !gp.tracking_cursor;
            DrawingPanel.Invalidate();
        }

        /// <summary>The peak labels and the lines from each assigned transition to its line.</summary>
        private void MenuViewPeaksAndMatch_Click(object sender, EventArgs e)
        {
            gp.match_on = !gp.match_on;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Between the FID (or the FIDs of a 2D data set) and the spectrum. The FID view opens on
        /// the whole FID at 80% of the panel height the first time.
        /// </summary>
        private void MenuViewFID_Display_Click(object sender, EventArgs e)
        {
            if (gp.display_mode == global.SIMP)
            {
                if (q.data_mode == global.Dim1 && gp.data_array != null)
                {
                    gp.display_mode = global.NMR;
                }
                else if (q.data_mode == global.Dim2 && gp.rows_real != null)
                {
                    gp.display_mode = global.M2D;
                    gp.new_2D_view = true;
                    ScrollBar.Visible = false;
                }
                else return;
            }
            else
            {
                if ((q.data_mode == global.Dim1 && gp.fid == null) || (q.data_mode == global.Dim2 && gp.ser == null)
                    || q.data_mode == global.Dim3)
                {
                    MessageBox.Show("No FID!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                if (gp.fid_scale == 0.0 || gp.t1 == gp.t2)
                {
                    gp.fid_scale = gp.dysize * 0.8 / gp.raw_max;
                    gp.t1 = 0;
                    gp.t2 = (q.TD / 2) * q.dwell;
                }
                gp.display_mode = global.SIMP;
                ScrollBar.Visible = true;
            }
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }

        private void MenuViewF2Units_Click(object sender, EventArgs e)
        {
            gp.axis_unit = gp.axis_unit == global.PPM ? 0 : global.PPM;
            MenuViewF2Units.Text = gp.axis_unit == global.PPM ? "F2 Axis:  PPM" : "F2 Axis:  Hz";
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        private void MenuViewF1Units_Click(object sender, EventArgs e)
        {
            gp.axis_unit_indirect = gp.axis_unit_indirect == global.PPM ? 0 : global.PPM;
            MenuViewF1Units.Text = gp.axis_unit_indirect == global.PPM ? "F1 Axis:  PPM" : "F1 Axis:  Hz";
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Check marks of what is shown, the axis units, and the items that need a spectrum, a
        /// simulation or stacked traces.
        /// </summary>
        private void viewToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
            MenuViewTrackingCursor.Checked = gp.tracking_cursor;
            MenuViewPeaksAndMatch.Checked = gp.match_on;
            MenuViewShowSpectrum.Checked = gp.show_spectrum;
            MenuViewShowSimulated.Checked = gp.show_simulated;
            MenuViewShowIntegrals.Checked = gp.show_integrals;
            MenuViewShowZeroLine.Checked = gp.show_zero_line;
            MenuViewFID_Display.Checked = gp.display_mode == global.SIMP;
            MenuViewRotate2D.Checked = gp.rotate_2D;
            MenuViewOverlay2D.Checked = gp.overlay_2D;
            MenuViewCommandLine.Checked = command_window != null && !command_window.IsDisposed;
            MenuViewF2Units.Text = gp.axis_unit == global.PPM ? "F2 Axis:  PPM" : "F2 Axis:  Hz";
            MenuViewF1Units.Text = gp.axis_unit_indirect == global.PPM ? "F1 Axis:  PPM" : "F1 Axis:  Hz";
            MenuViewF1Units.Enabled = q.data_mode != global.Dim1;

            bool spect = gp.data_array != null;
            bool sim = gp.calc_array != null;
            MenuViewCopyToInset.Enabled = spect && gp.display_mode == global.NMR;
            MenuViewCopyExpt.Enabled = spect;
            MenuViewCopyExptToSim.Enabled = spect;
            MenuViewCopySimulated.Enabled = sim;
            MenuViewAddSimToStack.Enabled = sim;
            MenuViewCopySimToExpt.Enabled = sim;
            MenuViewAddSimToExpt.Enabled = sim && spect;
            MenuViewCopyExNoToStack.Enabled = q.data_type == global.Bruker && q.data_mode == global.Dim1 && !string.IsNullOrEmpty(q.data_folder);
            MenuViewDSSH.Enabled = gp.n_traces > 0;
            MenuViewDeleteTrace.Enabled = gp.n_traces > 0;
            MenuViewDeleteTraces.Enabled = gp.n_traces > 0;
        }

        //---------------------------------------------
        // command line

        /// <summary>
        /// Opens the command line window (or brings it forward); each line typed there runs
        /// through command_event.
        /// </summary>
        private void MenuViewCommandLine_Click(object sender, EventArgs e)
        {
            if (command_window == null || command_window.IsDisposed)
            {
                command_window = new CommandLineWindow();
                command_window.Command += new EventHandler(command_event);
                command_window.Show(this);
            }
            else
            {
                command_window.Activate();
            }
        }

        //---------------------------------------------
        // inset boxes

        /// <summary>
        /// Copies the region between the two cursors into an inset window laid over the drawing
        /// panel above the region; its place, size and scales are kept in a new
        /// gp.print_inset_box for printing.
        /// </summary>
        private void MenuViewCopyToInset_Click(object sender, EventArgs e)
        {
            if (gp.data_array == null || gp.display_mode != global.NMR)
            {
                MessageBox.Show("No processed data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (gp.cursor_flag != 2)
            {
                MessageBox.Show("You must define a region with two cursors first", "Copy to Inset Box",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (gp.n_boxes >= MAX_BOXES)
            {
                MessageBox.Show(string.Format("Maximum number of {0} inset boxes exceeded", MAX_BOXES), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            int n = gp.n_boxes;
            inset_param ip = new inset_param();
            ip.active = true;
            ip.freq1 = Math.Max(gp.new_freq1, gp.new_freq2);
            ip.freq2 = Math.Min(gp.new_freq1, gp.new_freq2);
            ip.yscale = gp.expt_scale;
            ip.calc_yscale = gp.calc_scale;
            gp.print_inset_box[n] = ip;
            gp.n_boxes++;

            inset_window iw = new inset_window(gp, q, n);
            iw.gp.freq1 = ip.freq1;
            iw.gp.freq2 = ip.freq2;
            iw.TopLevel = false;
            iw.Sized += new EventHandler(inset_sized_event);
            iw.FormClosed += inset_closed_event;
            Controls.Add(iw);
            int width = Math.Min(300, gp.dxsize);
            int height = Math.Min(200, gp.dysize / 2);
            int x = Math.Max(0, Math.Min(Math.Min(cursor1_x, cursor2_x), gp.dxsize - width));
            iw.Bounds = new Rectangle(DrawingPanel.Left + x, DrawingPanel.Top + 20, width, height);
            iw.Show();
            iw.BringToFront();
            inset_sized_event(iw, EventArgs.Empty);
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }

        //---------------------------------------------
        // stacked traces

        private bool stack_full()
        {
            if (gp.n_traces < MAX_TRACES) return false;
            MessageBox.Show("Maximum number of 1024 traces exceeded", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return true;
        }

        /// <summary>The vertical scale the simulated spectrum is drawn at (graph_util.draw_1D_view).</summary>
        private double drawn_calc_scale()
        {
            return sp.calc_mode == 2 ? gp.expt_scale : gp.calc_scale;
        }

        private void MenuViewCopyExpt_Click(object sender, EventArgs e)
        {
            if (gp.data_array == null)
            {
                MessageBox.Show("No processed data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (stack_full()) return;
            gp.stack_trace[gp.n_traces] = new trace(gp, q);
            gp.n_traces++;
            DrawingPanel.Invalidate();
        }

        /// <summary>A stacked trace of the simulated spectrum, at the scale and colour it is drawn.</summary>
        private trace sim_trace()
        {
            trace t = new trace(gp, q);
            Array.Clear(t.data, 0, t.size);
            Array.Clear(t.idata, 0, t.size);
            Array.Copy(gp.calc_array, t.data, Math.Min(t.size, gp.calc_array.Length));
            if (gp.i_calc_array != null)
                Array.Copy(gp.i_calc_array, t.idata, Math.Min(t.size, gp.i_calc_array.Length));
            t.yscale = drawn_calc_scale();
            t.color = gp.sim_colour;
            t.print_color = gp.print_sim_colour;
            return t;
        }

        private void MenuViewCopySimulated_Click(object sender, EventArgs e)
        {
            if (gp.calc_array == null)
            {
                MessageBox.Show("No simulated spectrum!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (stack_full()) return;
            gp.stack_trace[gp.n_traces] = sim_trace();
            gp.n_traces++;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Adds the simulated spectrum to the first stacked trace, point by point at the same
        /// frequency, to combine simulations; with no stacked trace it becomes the first.
        /// </summary>
        private void MenuViewAddSimToStack_Click(object sender, EventArgs e)
        {
            if (gp.calc_array == null)
            {
                MessageBox.Show("No simulated spectrum!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (gp.n_traces == 0)
            {
                MenuViewCopySimulated_Click(sender, e);
                return;
            }
            trace t = gp.stack_trace[0];
            for (int i = 0; i < t.size; i++)
            {
                int j = (int)Math.Round((q.offset - (t.offset - i * t.hzperpt)) / q.hzperpt);
                if (j < 0 || j >= q.SI || j >= gp.calc_array.Length) continue;
                t.data[i] += gp.calc_array[j];
                if (gp.i_calc_array != null && j < gp.i_calc_array.Length) t.idata[i] += gp.i_calc_array[j];
            }
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Side by side display of the stacked traces (dssh): each takes an equal share of the
        /// width at one height (a stack y offset of 0), without the experimental spectrum.
        /// </summary>
        private void MenuViewDSSH_Click(object sender, EventArgs e)
        {
            if (gp.n_traces == 0)
            {
                MessageBox.Show("No stacked traces!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            gp.stack_x_offset = gp.dxsize / gp.n_traces;
            gp.stack_x_size = gp.stack_x_offset;
            gp.stack_x_size_auto = false;
            gp.stack_y_offset = 0;
            gp.show_spectrum = false;
            gp.cursor_flag = 0;
            if (stack_dlg != null && !stack_dlg.IsDisposed) fill_stack_dialog(stack_dlg);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Adds the processed spectra (saved by this program, 1D_par and 1D_real) of the current
        /// Bruker experiment number and the numbers after it, up to the first number without a
        /// fid, to the stack at the present vertical scale; the data on display stays.
        /// </summary>
        private void MenuViewCopyExNoToStack_Click(object sender, EventArgs e)
        {
            if (q.data_type != global.Bruker || q.data_mode != global.Dim1 || string.IsNullOrEmpty(q.data_folder)) return;
            Cursor = Cursors.WaitCursor;
            int cur_exno = file_util.get_ex_no(q.data_folder);
            data_par sq = (data_par)q.Clone();
            int copied = 0;
            for (int i = cur_exno; i > 0 && i < 999; i++)
            {
                if (!file_util.set_exno(i, sq, gp)) break;
                if (stack_full()) break;
                global_par tgp = new global_par();
                data_par tp = new data_par();
                data_par tq = new data_par();
                tq.data_type = q.data_type;
                tq.data_folder = sq.data_folder;
                tgp.auto_load = gp.auto_load;
                if (file_util.read_proc_1D(tgp, tp, tq) <= 0) break;
                trace t = new trace(tgp, tq);
                t.yscale = gp.expt_scale;
                t.color = gp.spect_colour;
                gp.stack_trace[gp.n_traces] = t;
                gp.n_traces++;
                copied++;
            }
            Cursor = Cursors.Default;
            StatusStripLabel2.Text = string.Format("{0} spectra copied to stack", copied);
            StatusStrip.Refresh();
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// The simulated spectrum becomes the experimental one (to integrate or peak pick it),
        /// drawn at the scale the simulation was drawn at.
        /// </summary>
        private void MenuViewCopySimToExpt_Click(object sender, EventArgs e)
        {
            if (gp.calc_array == null)
            {
                MessageBox.Show("No simulated spectrum!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            double scale = drawn_calc_scale();
            gp.data_array = (double[])gp.calc_array.Clone();
            gp.i_data_array = gp.i_calc_array != null ? (double[])gp.i_calc_array.Clone() : new double[gp.calc_array.Length];
            gp.expt_scale = scale;
            util.rescale(gp, q);
            gp.display_mode = global.NMR;
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Adds the simulated spectrum to the experimental one at the height it is drawn relative
        /// to it.
        /// </summary>
        private void MenuViewAddSimToExpt_Click(object sender, EventArgs e)
        {
            if (gp.calc_array == null || gp.data_array == null)
            {
                MessageBox.Show("No simulated spectrum!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            double factor = drawn_calc_scale() / gp.expt_scale;
            int n = Math.Min(gp.data_array.Length, gp.calc_array.Length);
            for (int i = 0; i < n; i++)
            {
                gp.data_array[i] += gp.calc_array[i] * factor;
                if (gp.i_data_array != null && gp.i_calc_array != null && i < gp.i_data_array.Length && i < gp.i_calc_array.Length)
                    gp.i_data_array[i] += gp.i_calc_array[i] * factor;
            }
            util.rescale(gp, q);
            DrawingPanel.Invalidate();
        }

        /// <summary>The experimental spectrum becomes the simulated one, drawn at the same scale.</summary>
        private void MenuViewCopyExptToSim_Click(object sender, EventArgs e)
        {
            if (gp.data_array == null)
            {
                MessageBox.Show("No processed data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            gp.calc_array = (double[])gp.data_array.Clone();
            gp.i_calc_array = gp.i_data_array != null ? (double[])gp.i_data_array.Clone() : new double[gp.data_array.Length];
            gp.calc_scale = gp.expt_scale;
            gp.calc_max = gp.data_max;
            DrawingPanel.Invalidate();
        }

        /// <summary>Deletes the last stacked trace.</summary>
        private void MenuViewDeleteTrace_Click(object sender, EventArgs e)
        {
            if (gp.n_traces == 0) return;
            gp.n_traces--;
            gp.stack_trace[gp.n_traces] = null;
            DrawingPanel.Invalidate();
        }

        private void MenuViewDeleteTraces_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < gp.n_traces; i++) gp.stack_trace[i] = null;
            gp.n_traces = 0;
            DrawingPanel.Invalidate();
        }

        private void fill_stack_dialog(StackDialog dlg)
        {
            dlg.offset_y = gp.stack_y_offset.ToString();
            dlg.offset_x = gp.stack_x_offset.ToString();
            dlg.size_x = (gp.stack_x_size > 0 ? gp.stack_x_size : gp.dxsize).ToString();
            dlg.x_size_auto = gp.stack_x_size_auto;
            dlg.label_type = Math.Max(0, Math.Min(3, gp.stack_label_type));
        }

        /// <summary>
        /// The modeless stacked trace dialog: offsets, size and labels of the stack, and the
        /// scale and colours of each trace, through the trace_* handlers.
        /// </summary>
        private void MenuViewStackProperties_Click(object sender, EventArgs e)
        {
            if (stack_dlg != null && !stack_dlg.IsDisposed)
            {
                fill_stack_dialog(stack_dlg);
                stack_dlg.Activate();
                return;
            }
            stack_dlg = new StackDialog();
            fill_stack_dialog(stack_dlg);
            stack_dlg.ScaleUp += new EventHandler(trace_scale_up);
            stack_dlg.ScaleDown += new EventHandler(trace_scale_down);
            stack_dlg.ScaleUpAll += new EventHandler(trace_scale_up_all);
            stack_dlg.ScaleDownAll += new EventHandler(trace_scale_down_all);
            stack_dlg.Rescale += new EventHandler(rescale_stack);
            stack_dlg.Apply += new EventHandler(trace_apply);
            stack_dlg.ColourApply += new EventHandler(display_colour_apply);
            stack_dlg.PrintColourApply += new EventHandler(print_colour_apply);
            stack_dlg.CloseDialog += new EventHandler(trace_dialog_close);
            stack_dlg.Show(this);
        }
  }
}
