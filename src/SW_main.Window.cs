/*
 * Handles the main SpinWorks form's shift dialog, inset windows, stacked-trace dialogs, progress
 * events, start-up and layout. The constructor creates the shared parameter objects (gp, sp and
 * the p/q families) and seven workspaces before InitializeComponent, then allocates the drawing
 * bitmap and pixel pools, loads registry settings, subscribes the progress-bar handlers to Proc_2D
 * and Proc_3D, checks the scratch folder and sizes the window. Painting is double-buffered:
 * DrawingPanel_Paint renders into an off-screen bitmap through grBm according to gp.display_mode,
 * then copies it onto the panel through gr. Resizing recreates bitmap, grBm and gr at the new
 * panel size and records that size in gp; most handlers change gp fields and then invalidate the
 * panel to trigger a repaint.
 */
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Drawing.Printing;
using System;
using System.Globalization;

namespace SpinWorks
{
    /// <summary>
    /// Summary description for SW_main.
    /// </summary>
    public partial class SW_main : System.Windows.Forms.Form
    {
        /// <summary>
        /// Rebuilds sp.shifts from the dialog's twelve rows, packing the enabled rows to the front
        /// in dialog order. For example, if rows 0 and 2 are set and row 1 has type "0", slot 0
        /// comes from row 0, slot 1 from row 2, and n_shifts ends at 2. If the count shrank, the J
        /// and D coupling matrices are then remapped to the new slot order by label.
        /// </summary>
        private void get_shifts(ShiftDialog dlg)
        {
            // Keeps the previous count so the remap at the end can tell whether shifts were
            // removed.
            int n_change = sp.n_shifts;

            // Copies the current labels into sp.temp_label before the slots are overwritten; sp,
            // holding these old labels, is what ss_util.old_index receives during the remap.
            for (int i = 0; i < sp.n_shifts; i++)
            {
                sp.temp_label[i] = sp.shifts[i].label;
            }

            // Each accepted row below writes to slot n_shifts and then increments it, so this
            // reset makes filling start at slot 0.
            sp.n_shifts = 0;

            // Clears type, label, species and freq in all twelve slots so that slots beyond the
            // new count hold none of these old values; spin and iterate are not reset here.
            for (int i = 0; i < 12; i++)
            {
                sp.shifts[i].type = string.Empty;
                sp.shifts[i].label = string.Empty;
                sp.shifts[i].species = string.Empty;
                sp.shifts[i].freq = 0.0;
            }

            // A row is accepted only when its type is non-empty and not "0"; the eleven blocks
            // that follow repeat this pattern for rows 1 to 11.
            if (!string.IsNullOrEmpty(dlg.type_0) && dlg.type_0 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_0;
                sp.shifts[sp.n_shifts].label = dlg.label_0;
                // The default label follows the dialog row number, not the slot. If row 0 is off
                // and row 1 has a blank label, slot 0 gets "_2".
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_1";
                sp.shifts[sp.n_shifts].species = dlg.species_0;
                // Spin is stored one above the dialog value; for example, a dialog value of 0 is
                // stored as 1.
                sp.shifts[sp.n_shifts].spin = dlg.spin_0 + 1;
                // The frequency is parsed with num_format, which uses "." as the decimal separator
                // whatever the culture. On failure the message is shown and freq keeps the 0.0 set
                // by the clearing loop, but the row is still counted.
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_0, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_0;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_1) && dlg.type_1 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_1;
                sp.shifts[sp.n_shifts].label = dlg.label_1;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_2";
                sp.shifts[sp.n_shifts].species = dlg.species_1;
                sp.shifts[sp.n_shifts].spin = dlg.spin_1 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_1, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_1;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_2) && dlg.type_2 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_2;
                sp.shifts[sp.n_shifts].label = dlg.label_2;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_3";
                sp.shifts[sp.n_shifts].species = dlg.species_2;
                sp.shifts[sp.n_shifts].spin = dlg.spin_2 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_2, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_2;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_3) && dlg.type_3 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_3;
                sp.shifts[sp.n_shifts].label = dlg.label_3;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_4";
                sp.shifts[sp.n_shifts].species = dlg.species_3;
                sp.shifts[sp.n_shifts].spin = dlg.spin_3 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_3, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_3;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_4) && dlg.type_4 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_4;
                sp.shifts[sp.n_shifts].label = dlg.label_4;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_5";
                sp.shifts[sp.n_shifts].species = dlg.species_4;
                sp.shifts[sp.n_shifts].spin = dlg.spin_4 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_4, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_4;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_5) && dlg.type_5 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_5;
                sp.shifts[sp.n_shifts].label = dlg.label_5;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_6";
                sp.shifts[sp.n_shifts].species = dlg.species_5;
                sp.shifts[sp.n_shifts].spin = dlg.spin_5 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_5, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_5;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_6) && dlg.type_6 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_6;
                sp.shifts[sp.n_shifts].label = dlg.label_6;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_7";
                sp.shifts[sp.n_shifts].species = dlg.species_6;
                sp.shifts[sp.n_shifts].spin = dlg.spin_6 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_6, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_6;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_7) && dlg.type_7 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_7;
                sp.shifts[sp.n_shifts].label = dlg.label_7;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_8";
                sp.shifts[sp.n_shifts].species = dlg.species_7;
                sp.shifts[sp.n_shifts].spin = dlg.spin_7 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_7, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_7;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_8) && dlg.type_8 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_8;
                sp.shifts[sp.n_shifts].label = dlg.label_8;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_9";
                sp.shifts[sp.n_shifts].species = dlg.species_8;
                sp.shifts[sp.n_shifts].spin = dlg.spin_8 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_8, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_8;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_9) && dlg.type_9 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_9;
                sp.shifts[sp.n_shifts].label = dlg.label_9;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_10";
                sp.shifts[sp.n_shifts].species = dlg.species_9;
                sp.shifts[sp.n_shifts].spin = dlg.spin_9 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_9, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_9;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_10) && dlg.type_10 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_10;
                sp.shifts[sp.n_shifts].label = dlg.label_10;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_11";
                sp.shifts[sp.n_shifts].species = dlg.species_10;
                sp.shifts[sp.n_shifts].spin = dlg.spin_10 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_10, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_10;
                sp.n_shifts++;
            }

            if (!string.IsNullOrEmpty(dlg.type_11) && dlg.type_11 != "0")
            {
                sp.shifts[sp.n_shifts].type = dlg.type_11;
                sp.shifts[sp.n_shifts].label = dlg.label_11;
                if (string.IsNullOrEmpty(sp.shifts[sp.n_shifts].label)) sp.shifts[sp.n_shifts].label = "_12";
                sp.shifts[sp.n_shifts].species = dlg.species_11;
                sp.shifts[sp.n_shifts].spin = dlg.spin_11 + 1;
                try { sp.shifts[sp.n_shifts].freq = Convert.ToDouble(dlg.freq_11, num_format); } catch (Exception e) { MessageBox.Show(e.Message); }
                sp.shifts[sp.n_shifts].iterate = dlg.iterate_11;
                sp.n_shifts++;
            }

            // The remap runs only when there are fewer shifts than before. For each new pair (i,
            // j), the old indices are found from the labels and both coupling values are copied
            // across; a pair is skipped when either lookup is negative. Example: old labels _1,
            // _2, _3 with _2 removed gives new slots _1, _3, so value[1,1] takes value[2,2] and
            // value[0,1] takes value[0,2].
            if (sp.n_shifts < n_change)
            {
                for (int i = 0; i < sp.n_shifts; i++)
                {
                    for (int j = 0; j < sp.n_shifts; j++)
                    {
                        int old1 = ss_util.old_index(sp.shifts[i].label, sp);
                        int old2 = ss_util.old_index(sp.shifts[j].label, sp);
                        if (old1 >= 0 && old2 >= 0)
                        {
                            sp.j_coupling.value[i, j] = sp.j_coupling.value[old1, old2];
                            sp.d_coupling.value[i, j] = sp.d_coupling.value[old1, old2];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the inset window's position from form coordinates to DrawingPanel-relative
        /// coordinates by subtracting the panel's location. It then updates the print_inset_box
        /// entry chosen by box_number with the size and y-scale, and copies the main integral
        /// settings into the inset's own gp.
        /// </summary>
        private void inset_sized_event(object sender, System.EventArgs e)
        {
            inset_window iw = (inset_window)sender;

            gp.print_inset_box[iw.box_number].calc_sizes(gp, iw.Location.X - DrawingPanel.Location.X, iw.Location.Y - DrawingPanel.Location.Y, iw.Width, iw.Height);
            gp.print_inset_box[iw.box_number].yscale = iw.yscale;
            gp.print_inset_box[iw.box_number].calc_yscale = iw.calc_yscale;

            iw.gp.integ_mode = gp.integ_mode;
            iw.gp.integ_scale = gp.integ_scale;
            iw.gp.n_integrals = gp.n_integrals;
        }

        /// <summary>
        /// Marks the inset's print box inactive when its window closes; box_number links the window
        /// to its entry.
        /// </summary>
        private void inset_closed_event(object sender, System.EventArgs e)
        {
            inset_window iw = (inset_window)sender;

            gp.print_inset_box[iw.box_number].active = false;

        }

        /// <summary>
        /// sd.index is 1-based: valid values run from 1 to n_traces and select stack_trace[sd.index
        /// - 1]. An out-of-range index is shown and logged, and nothing changes.
        /// </summary>
        private void trace_scale_up(object sender, System.EventArgs e)
        {
            StackDialog sd = (StackDialog)sender;
            if (sd.index < 1 || sd.index > gp.n_traces)
            {
                MessageBox.Show(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
                util.log_error(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
            }
            else
            {
                // Each press multiplies the scale by 1.2. trace_scale_down divides by the same
                // factor, so an up followed by a down returns the value apart from floating-point
                // rounding.
                gp.stack_trace[sd.index - 1].yscale *= 1.2;
                DrawingPanel.Invalidate();
            }
        }
        private void trace_scale_down(object sender, System.EventArgs e)
        {
            StackDialog sd = (StackDialog)sender;
            if (sd.index < 1 || sd.index > gp.n_traces)
            {
                MessageBox.Show(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
                util.log_error(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
            }
            else
            {
                gp.stack_trace[sd.index - 1].yscale /= 1.2;
                DrawingPanel.Invalidate();
            }
        }
        /// <summary>
        /// Applies the same 1.2 factor to every stacked trace, with no index check because the loop
        /// is bounded by n_traces.
        /// </summary>
        private void trace_scale_up_all(object sender, System.EventArgs e)
        {
            for (int i = 0; i < gp.n_traces; i++)
            {
                gp.stack_trace[i].yscale *= 1.2;
            }
            DrawingPanel.Invalidate();
        }
        private void trace_scale_down_all(object sender, System.EventArgs e)
        {
            for (int i = 0; i < gp.n_traces; i++)
            {
                gp.stack_trace[i].yscale /= 1.2;
            }
            DrawingPanel.Invalidate();
        }
        /// <summary>
        /// Resets every trace's yscale to gp.expt_scale, discarding the per-trace adjustments made
        /// by the up and down handlers.
        /// </summary>
        private void rescale_stack(object sender, System.EventArgs e)
        {
            for (int i = 0; i < gp.n_traces; i++)
            {
                gp.stack_trace[i].yscale = gp.expt_scale;
            }
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// The three values are parsed in order with the current culture. On a failure the error is
        /// shown and the method returns before the label type and auto-size are applied, but
        /// offsets parsed before the failing one stay assigned. For example, an invalid size_x
        /// leaves the new y and x offsets in place.
        /// </summary>
        private void trace_apply(object sender, System.EventArgs e)
        {
            StackDialog sd = (StackDialog)sender;
            try
            {
                gp.stack_y_offset = Convert.ToInt32(sd.offset_y);
                gp.stack_x_offset = Convert.ToInt32(sd.offset_x);
                gp.stack_x_size = Convert.ToInt32(sd.size_x);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            };

            gp.stack_label_type = sd.label_type;
            gp.stack_x_size_auto = sd.x_size_auto;
            // cursor_flag is set to 0 before the repaint, as the colour handlers and the
            // dialog-close handler also do.
            gp.cursor_flag = 0;

            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Sets the on-screen colour of one stacked trace, using the same 1-based index check as
        /// the scale handlers.
        /// </summary>
        private void display_colour_apply(object sender, System.EventArgs e)
        {
            StackDialog sd = (StackDialog)sender;
            if (sd.index < 1 || sd.index > gp.n_traces)
            {
                MessageBox.Show(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
                util.log_error(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
            }
            else
            {
                gp.stack_trace[sd.index - 1].color = sd.color;
                gp.cursor_flag = 0;
                DrawingPanel.Invalidate();
            }
        }

        /// <summary>
        /// Sets only print_color and leaves the display colour alone, using the same index check.
        /// </summary>
        private void print_colour_apply(object sender, System.EventArgs e)
        {
            StackDialog sd = (StackDialog)sender;
            if (sd.index < 1 || sd.index > gp.n_traces)
            {
                MessageBox.Show(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
                util.log_error(string.Format("Staked trace index out of range (1 - {0:F0})", gp.n_traces));
            }
            else
            {
                gp.stack_trace[sd.index - 1].print_color = sd.print_color;
                gp.cursor_flag = 0;
                DrawingPanel.Invalidate();
            }
        }

        private void trace_dialog_close(object sender, System.EventArgs e)
        {
            gp.cursor_flag = 0;
            if (gp.log_on) util.log_error("trace dialog closed");
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Subscribed to ProgressBarInitialize of both Proc_2D and Proc_3D, so status_bar_maximum
        /// and status_bar_step must hold the intended values before those events are raised.
        /// </summary>
        private void initialize(Object sender, EventArgs e)
        {
            StatusStripProgressBar.Maximum = status_bar_maximum;
            StatusStripProgressBar.Step = status_bar_step;
        }

        private void perform_step(Object sender, EventArgs e)
        {
            StatusStripProgressBar.PerformStep();
        }
        /// <summary>
        /// Subscribed only to Proc_3D. It shows current_column out of the product of the two sizes
        /// plus one: for mode_3D 1 the F2 size is used, for 0 the F1 size. For example, q.SI = 1023
        /// and q_f2.SI = 127 give a total of 1024 × 128 = 131072. Any other mode_3D value leaves
        /// the label unchanged.
        /// </summary>
        private void perform_step_with_text(Object sender, EventArgs e)
        {
            StatusStripProgressBar.PerformStep();
            if (gp.mode_3D == 1)
            {
                StatusStripLabel2.Text = string.Format("Z: ({0} of {1})", current_column, (q.SI + 1) * (q_f2.SI + 1));
            }

            if (gp.mode_3D == 0)
            {
                StatusStripLabel2.Text = string.Format("Y: ({0} of {1})", current_column, (q.SI + 1) * (q_f1.SI + 1));
            }

            // Refresh forces the status strip to repaint at once, so the progress shows while
            // processing is still running.
            StatusStrip.Refresh();
        }

        /// <summary>
        /// Returns the progress bar to 0 and clears the block/fid label that DrawingPanel_Paint
        /// also writes to.
        /// </summary>
        private void reset(Object sender, EventArgs e)
        {
            StatusStripProgressBar.Value = 0;
            StatusStripLabel3.Text = string.Empty;
        }


        /// <summary>
        /// Each of the seven workspaces is built from the same gp, p, q, p_f1, q_f1 and sp
        /// instances created here and starts with has_data false. p_f2 and q_f2 are created but not
        /// passed to them.
        /// </summary>
        public SW_main(string[] args)
        {
            Console.WriteLine("*** Starting "+version);
            Console.WriteLine(Application.StartupPath);
            Console.WriteLine(Application.CurrentCulture);
            Console.WriteLine(Application.CurrentInputLanguage);

            if (BIG_ENDIAN) Console.WriteLine("Processor byte order is BIGENDIAN !");

            gp = new global_par();
            sp = new sim_par();

            p = new data_par();
            q = new data_par();

            p_f2 = new data_par();
            q_f2 = new data_par();

            p_f1 = new data_par();
            q_f1 = new data_par();

            ws = new WorkSpace[7];
            int i;

            for (i = 0; i < 7; i++)
            {
                ws[i] = new WorkSpace(gp, p, q, p_f1, q_f1, sp);
                ws[i].has_data = false;
            }

            Console.WriteLine("   workspace, p, q, gp and sp objects created");

            InitializeComponent();

            Console.WriteLine("   InitializeComponent() completed");

            this.Text = version;


            // The first bitmap uses the designer's panel size; SW_main_Resize() near the end of
            // the constructor replaces it at the real size.
            bitmap = new Bitmap(DrawingPanel.Width, DrawingPanel.Height);
            grBm = Graphics.FromImage(bitmap);
            gr = this.DrawingPanel.CreateGraphics();


            // Two pools of 300000 pixel_2D objects are allocated up front for graph_util_2D.pix
            // and ovl_pix.
            graph_util_2D.pix = new pixel_2D[300000];
            for (i = 0; i < 300000; i++) graph_util_2D.pix[i] = new pixel_2D();

            graph_util_2D.ovl_pix = new pixel_2D[300000];
            for (i = 0; i < 300000; i++) graph_util_2D.ovl_pix[i] = new pixel_2D();

            util_2D.calc_default_colors(gp);
            print_util.master_pdoc = new System.Drawing.Printing.PrintDocument();
            print_util.master_pdoc.DefaultPageSettings.Landscape = true;



            util.log_error(" *** Starting " + version + "");

            // Must come before the mouse pen, which uses gp.cursor_colour, and before base_folder
            // and scratch_folder are read below.
            registry_util.load_registry_values(gp, q);
            Console.WriteLine("   registry values read");
            
            mouse_pen = new Pen(gp.cursor_colour);
            mouse_font = new Font("Verdana", font_height, FontStyle.Regular, GraphicsUnit.Pixel);

            set1D();

            update_toolbar();
            ScrollBar.Value = 500;

            Console.WriteLine("   graphics objects created");
            Console.WriteLine();

            // Type.GetType returns null when the Mono.Runtime type is absent; the result is only
            // logged and does not change behaviour.
            Type t = Type.GetType("Mono.Runtime");
            if (t != null)
            {
                Console.WriteLine("You are running under the Mono VM");
                util.log_error("You are running under the Mono VM");
            }

            else
            {
                util.log_error("You are (probably) running under Microsoft .NET");
            }

            // The recent-files list is created with capacity 8; a failure loading it from the
            // registry is logged and start-up continues.
            file_obj = new recent_files(8);

            Proc_2D.ProgressBarInitialize += new EventHandler(initialize);
            Proc_2D.ProgressBarPerformStep += new EventHandler(perform_step);
            Proc_2D.ProgressBarReset += new EventHandler(reset);

            Proc_3D.ProgressBarInitialize += new EventHandler(initialize);
            Proc_3D.ProgressBarPerformStep += new EventHandler(perform_step);
            Proc_3D.ProgressBarPerformStepWithText += new EventHandler(perform_step_with_text);
            Proc_3D.ProgressBarReset += new EventHandler(reset);

            try
            {
                registry_util.get_mru_reg(file_obj);
            }
            catch (Exception e)
            {
                Console.WriteLine("exception getting most recent files object: " + e.Message);
                util.log_error("exception getting most recent files object: " + e.Message);
            }

            saveToolStripButton.Enabled = false;

            // This culture-independent format with "." as the decimal separator is what get_shifts
            // uses to parse frequencies.
            num_format = new NumberFormatInfo();
            num_format.NumberDecimalSeparator = ".";

            base_folder = gp.base_folder;

            // scratch folder

            DirectoryInfo d_info = new DirectoryInfo(gp.scratch_folder);
            // If the scratch folder is missing, the user is asked whether to create it. Answering
            // No leaves it missing and start-up continues; a failed create is reported and logged.
            if (!d_info.Exists)
            {
                if (MessageBox.Show(string.Format("Scratch folder {0} doesn't seem to exist\n Do you want to create it?", gp.scratch_folder), "SpinWorks 4", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    try
                    {
                        d_info.Create();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("Cannot create: {0}\n {1}", gp.scratch_folder, e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("failed to create: " + gp.scratch_folder);
                    }
                    if (d_info.Exists) util.log_error("created : " + gp.scratch_folder);
                }
            }

            // size of the window itself

            if (SW_main.window_height > 400 && SW_main.window_width > 600)
            {
                // A saved size is used only when the height exceeds 400 and the width exceeds 600.
                // The window is then centred horizontally at the top of the primary screen; for
                // example, width 1000 on a 1920-pixel working area gives X = 460.
                this.Height = SW_main.window_height;
                this.Width = SW_main.window_width;
                this.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width / 2 - this.Width / 2, 0);
                this.StartPosition = FormStartPosition.Manual;
            }
            else if (SW_main.window_height < 0 || SW_main.window_width < 0)
            {
                // A negative saved height or width maximizes the window; other values, such as 0
                // or a small positive size, keep the designer size.
                this.WindowState = FormWindowState.Maximized;
            }

            // The parameterless resize lays out the panel for the size just chosen and recreates
            // the bitmap and graphics objects.
            SW_main_Resize();

            // Only the first command-line argument is opened.
            if (args.Length != 0)
            {
                OpenFromCommandLine(args[0]);
                util.log_error("command line open: " + args[0]);
            }
        }

        /// <summary>
        /// Drawing is skipped while the form is minimized or before the bitmap and graphics exist.
        /// Mode 0 draws the 1D view, mode 3 the FID view, and mode 1 the 2D view for data_mode 1 or
        /// 2. Any other combination draws nothing new but still copies the existing bitmap and sets
        /// "Ready".
        /// </summary>
        private void DrawingPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

            if (this.WindowState == FormWindowState.Minimized || bitmap == null || gr == null || grBm == null)
            {
                return;
            }

            DrawingPanel.BackColor = gp.back_colour;

            if (gp.display_mode == 0)
            {
                // An empty frequency range returns without copying the bitmap or resetting the
                // status text and cursor.
                if (gp.freq1 == gp.freq2)
                    return;

                graph_util.draw_1D_view(grBm, gp, sp, q, q_f1);
                // spect_scale records gp.expt_scale after the 1D view has been drawn.
                spect_scale = gp.expt_scale;

                // The block number is shown for data_type 1, or for data_type 7 when there is more
                // than one block.
                if (q.data_type == 1 || (q.data_type == 7 && q.nblocks > 1))
                {
                    StatusStripLabel3.Text = string.Format("   Block {0}", gp.vblock);
                }

                if (gp.calc_array != null)
                {
                    StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  assign line)";
                }
                else
                {
                    StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  pick nearest peak)";
                }

            }
            else if (gp.display_mode == 3)
            {
                graph_util.draw_FID_view(grBm, gp, p, q, q_f1);

                // Prev/Next are made visible here for multi-block 1D FIDs; nothing in this method
                // hides them again.
                if (q.data_type == 1 && q.data_mode == 0 && q.nblocks > 1)
                {
                    StatusStripLabel3.Text = string.Format("   Block {0}", gp.vblock);
                    PrevButton.Visible = true;
                    NextButton.Visible = true;
                }
                else if (q.data_mode == 1)
                {
                    StatusStripLabel3.Text = string.Format("   Fid {0}", gp.block_2D);
                }
                ShrinkButton.Visible = true;
                ExpandButton.Visible = true;
            }

            else if (gp.display_mode == 1 && q.data_mode == 1)
            {
                // The wait cursor set here is reset to the default after the bitmap is copied at
                // the end of the method.
                update_2D_trace_buttons();
                StatusStripLabel1.Text = "re-drawing 2D";
                StatusStrip.Refresh();
                this.Cursor = Cursors.WaitCursor;
                graph_util_2D.draw_2D_view(grBm, gp, q, q_f1, false);
            }
            else if (gp.display_mode == 1 && q.data_mode == 2)
            {
                update_2D_trace_buttons();
                StatusStripLabel1.Text = "re-drawing 2D";
                StatusStrip.Refresh();
                this.Cursor = Cursors.WaitCursor;

                // mode_3D decides whether the F1 or the F2 parameters supply the second axis of
                // the 2D plane.
                if (gp.mode_3D == 0)
                    graph_util_2D.draw_2D_view(grBm, gp, q, q_f1, false);
                else if (gp.mode_3D == 1)
                    graph_util_2D.draw_2D_view(grBm, gp, q, q_f2, false);
            }

            // Copies the off-screen bitmap to the panel in one step, then restores the status text
            // and both cursors changed during the 2D redraw.
            gr.DrawImageUnscaled(bitmap, 0, 0, DrawingPanel.Width, DrawingPanel.Height);
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
            this.Cursor = Cursors.Default;
            DrawingPanel.Cursor = Cursors.Default;

        }


        /// <summary>
        /// The panel fills the window minus fixed margins of 135 px in width and 140 px in height.
        /// For example, a 1000×800 window gives an 865×660 panel at (10, 59) with the scrollbar at
        /// y = 720. A height of exactly 0 becomes 100. The old bitmap and graphics objects are
        /// disposed before new ones are made at the new size.
        /// </summary>
        private void SW_main_Resize(object sender, System.EventArgs e)
        {
            DrawingPanel.Height = this.Height - 140;
            DrawingPanel.Width = this.Width - 135;
            DrawingPanel.Location = new Point(10, 59);
            if (DrawingPanel.Height == 0) DrawingPanel.Height = 100;

            ScrollBar.Width = DrawingPanel.Width;
            ScrollBar.Location = new Point(10, this.Height - 80);

            StatusStrip.Width = this.Width;

            if (bitmap != null) bitmap.Dispose();
            bitmap = new Bitmap(DrawingPanel.Width, DrawingPanel.Height);
            if (grBm != null) grBm.Dispose();
            grBm = Graphics.FromImage(bitmap);
            if (gr != null) gr.Dispose();
            gr = this.DrawingPanel.CreateGraphics();
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            grBm.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

            gp.dxsize = DrawingPanel.Width;
            gp.dysize = DrawingPanel.Height;

            StatusStrip.Size = new Size(DrawingPanel.Width + 10, 22);

            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Same body as the event handler above, called directly from the constructor; the two must
        /// be kept in step.
        /// </summary>
        private void SW_main_Resize()
        {
            DrawingPanel.Height = this.Height - 140;
            DrawingPanel.Width = this.Width - 135;
            DrawingPanel.Location = new Point(10, 59);
            if (DrawingPanel.Height == 0) DrawingPanel.Height = 100;

            ScrollBar.Width = DrawingPanel.Width;
            ScrollBar.Location = new Point(10, this.Height - 80);

            StatusStrip.Width = this.Width;

            if (bitmap != null) bitmap.Dispose();
            bitmap = new Bitmap(DrawingPanel.Width, DrawingPanel.Height);
            if (grBm != null) grBm.Dispose();
            grBm = Graphics.FromImage(bitmap);
            if (gr != null) gr.Dispose();
            gr = this.DrawingPanel.CreateGraphics();
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            grBm.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

            gp.dxsize = DrawingPanel.Width;
            gp.dysize = DrawingPanel.Height;

            StatusStrip.Size = new Size(DrawingPanel.Width + 10, 22);

            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// In 2D mode, finishing a resize sets new_2D_view and triggers a repaint.
        /// </summary>
        private void SW_main_ResizeEnd(object sender, System.EventArgs e)
        {
            if (gp.display_mode == 1)
            {
                gp.new_2D_view = true;
                DrawingPanel.Invalidate();
            }
        }

        /// <summary>
        /// A move in 2D mode also sets new_2D_view and repaints, just as ResizeEnd does.
        /// </summary>
        private void SW_main_Move(object sender, System.EventArgs e)
        {
            if (gp.display_mode == 1)
            {
                gp.new_2D_view = true;
                DrawingPanel.Invalidate();
            }
        }

    }

}
