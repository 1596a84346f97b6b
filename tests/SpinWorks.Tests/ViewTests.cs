/*
 * Drives the View menu of the one shared main window on synthetic Bruker spectra and checks the
 * static global parameters, the data parameters q and the painted bitmap. Most tests start with
 * Spectrum, which resets the drawing size and the show and stack settings, writes and opens a
 * decaying FID, transforms it and deletes stacked traces, so no test inherits another's traces.
 * Items are clicked through View, which opens the menu first so their enabled state follows the
 * data. Modal dialogs and message boxes are answered by timers set before the click. Pixel checks
 * paint the panel and count or bound the pixels of one colour.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// The View menu on a transformed 1D spectrum: fixed scales and limits, what is shown,
    /// stacked traces, inset boxes, regions of interest and the command line; then the rules
    /// underneath (scale to range, stacking offsets, region recall).
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// The width in Hz is SwPpm times the spectrometer frequency, 10 * 400.13 = 4001.3 Hz, and
        /// is handed to Decay with each FID.
        /// </summary>
        const double Sfo1 = 400.13;
        const double SwPpm = 10.0;
        const double SwHz = SwPpm * Sfo1;

        /// <summary>
        /// Both are fetched at each use, the global parameters from SW_main's static and q by
        /// reflection from the window's field, rather than being kept.
        /// </summary>
        static global_par Gp => SW_main.gp;
        static data_par Q => Ui.Get<data_par>("q");

        /// <summary>
        /// Same call as Ui.Open: the private OpenSelectedFile that File &gt; Open runs once a file
        /// is chosen. Queued window messages are then processed before the test reads the state.
        /// </summary>
        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        /// <summary>
        /// A spectrum with lines at +500 and -1200 Hz from the carrier (amplitude scales the
        /// FID), opened and transformed with Processing > FT; the display is put back to its
        /// plain state first.
        /// </summary>
        static void Spectrum(string name, double amplitude = 1.0, int expno = 1)
        {
            Ui.Main.Show();
            // the drawing size follows the panel again, as after a resize (opening from the
            // command line sets it to 900 pixels)
            typeof(SW_main).GetMethod("SW_main_Resize", BindingFlags.Instance | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                .Invoke(Ui.Main, null);
            // The plain state: spectrum and simulation shown, stack offsets at zero and the stack
            // width automatic, so pixel and stack checks start alike.
            Gp.show_spectrum = true;
            Gp.show_simulated = true;
            Gp.stack_y_offset = 0;
            Gp.stack_x_offset = 0;
            Gp.stack_x_size_auto = true;
            // Two lines, 1e6 and 5e5 high, both times amplitude, are sampled at SwHz over 1024
            // points. Written with si 2048, the transform yields 2048 points, as the command line
            // test checks.
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { 500.0, -1200.0 }, new[] { 1e6 * amplitude, 5e5 * amplitude }, 0.05);
            Open(BrukerData.Write1D(name, fid, SwPpm, Sfo1, si: 2048, expno: expno));
            Ui.Get<ToolStripComboBox>("toolBarPhasing").SelectedIndex = 0;
            Ui.Click("MenuProcessingFT");
            // Clears traces left on the stack by an earlier test.
            View("MenuViewDeleteTraces");
        }

        /// <summary>Opens the View menu (its items are then enabled after the data) and clicks an item.</summary>
        static void View(string item)
        {
            // The dropdown is shown and hidden before the click because the items' enabled state
            // is set after the data when the menu opens. A disabled item does not raise its click.
            ToolStripMenuItem view = Ui.Get<ToolStripMenuItem>("viewToolStripMenuItem");
            view.ShowDropDown();
            Application.DoEvents();
            view.HideDropDown();
            Ui.Click(item);
        }

        /// <summary>Answers the next message box with OK and gives its text to got.</summary>
        static void AnswerMessage(Action<string> got)
        {
            // Ticks every 100 ms on the UI thread until a visible modal message box appears, reads
            // its text from the msgbox_text field and closes it. It passes over other modal
            // dialogs, so it can run alongside a Ui.Answer for a dialog that comes first. Until a
            // box shows, the timer keeps ticking.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Modal && f.Visible && f.GetType().Name == "MessageBoxForm")
                    {
                        timer.Stop();
                        got(Ui.Get<string>(f, "msgbox_text"));
                        f.Close();
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>A left click on the drawing panel at x, as the mouse gives it.</summary>
        static void ClickPanel(int x)
        {
            // Down and up at the same point, y 200, with a null sender, make one click. The
            // handlers are private, so they are invoked by reflection.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, 200, 0);
            foreach (string m in new[] { "DrawingPanel_MouseDown", "DrawingPanel_MouseUp" })
                typeof(SW_main).GetMethod(m, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Ui.Main, new object[] { null, e });
        }

        /// <summary>The drawing panel painted now, as the screen shows it.</summary>
        static Bitmap Painted()
        {
            // Refresh paints at once and DoEvents lets queued paints finish before SW_main.bitmap
            // is read.
            Ui.Get<Panel>("DrawingPanel").Refresh();
            Application.DoEvents();
            return SW_main.bitmap;
        }

        /// <summary>
        /// Counts pixels of exactly colour c in rows y0 up to but not including y1; a negative y1
        /// means down to the bottom. ARGB values are compared because Color equality also tells
        /// named and unnamed colours apart.
        /// </summary>
        static int Count(Bitmap b, Color c, int y0 = 0, int y1 = -1)
        {
            if (y1 < 0) y1 = b.Height;
            int n = 0;
            for (int y = y0; y < y1; y++)
                for (int x = 0; x < b.Width; x++)
                    if (b.GetPixel(x, y).ToArgb() == c.ToArgb()) n++;
            return n;
        }

        /// <summary>
        /// Midpoint of the two view limits, which a fixed scale is expected to keep.
        /// </summary>
        static double Centre => 0.5 * (Gp.freq1 + Gp.freq2);

        [Fact]
        public void Fixed_scales_and_surveys_set_the_width_of_the_view()
        {
            Spectrum("view_scales");
            // cm is the plot width counted in centimetres, so 10 Hz/cm spans ten times that many
            // Hz.
            double cm = Gp.plot_xsize / 10.0;
            double centre = Centre;
            Ui.Click("MenuView_10HzCm");
            Assert.Equal(10.0 * cm, Gp.freq1 - Gp.freq2, 6);
            Assert.Equal(centre, Centre, 6);
            Ui.Click("MenuView_1ppmCM");
            Assert.Equal(1.0 * Q.SF * cm, Gp.freq1 - Gp.freq2, 6);

            // user defined, in the units of the F2 axis
            if (Gp.axis_unit != 1) Ui.Click("MenuViewF2Units");
            // The user scale is read in the F2 axis unit, switched to ppm first (axis_unit 1), so
            // 2.5 becomes 2.5 * SF Hz per cm.
            Ui.Answer(f => { ((UserScaleDialog)f).scale = "2.5"; f.DialogResult = DialogResult.OK; });
            Ui.Click("MenuView_UserDefinedScale");
            Assert.Equal(2.5 * Q.SF * cm, Gp.freq1 - Gp.freq2, 6);
            // a scale left empty: the message, and the view stays
            string text = null;
            // Both timers run: Answer takes the scale dialog, and AnswerMessage takes only the
            // message box that follows it.
            Ui.Answer(f => { ((UserScaleDialog)f).scale = ""; f.DialogResult = DialogResult.OK; });
            AnswerMessage(t => text = t);
            Ui.Click("MenuView_UserDefinedScale");
            Assert.StartsWith("illegal scale entry", text);
            Assert.Equal(2.5 * Q.SF * cm, Gp.freq1 - Gp.freq2, 6);

            Ui.Click("MenuViewProtonSurvey");
            // The proton survey spans 9.5 to -0.5 ppm and the carbon survey starts at 210 ppm,
            // each ppm being SF Hz.
            Assert.Equal(9.5 * Q.SF, Gp.freq1, 6);
            Assert.Equal(-0.5 * Q.SF, Gp.freq2, 6);
            Ui.Click("MenuViewCarbonSurvey");
            Assert.Equal(210.0 * Q.SF, Gp.freq1, 6);
            // Last goes back to the survey before, Full to the whole spectrum
            Ui.Click("LastButton");
            // Last goes back to the proton survey, the view before carbon. Full puts freq1 at
            // q.offset, the frequency of the first point.
            Assert.Equal(9.5 * Q.SF, Gp.freq1, 6);
            Ui.Click("FullButton");
            Assert.Equal(Q.offset, Gp.freq1, 6);
        }

        [Fact]
        public void Show_items_hide_and_show_what_they_name_and_the_menu_checks_them()
        {
            Spectrum("view_show");
            // The zero line is switched off first, so its row starts with no blue.
            Gp.show_zero_line = false;
            Assert.True(Count(Painted(), Gp.spect_colour) > 100);
            View("MenuViewShowSpectrum");
            Assert.False(Gp.show_spectrum);
            Assert.Equal(0, Count(Painted(), Gp.spect_colour));

            // the zero line is drawn in blue across the panel at the spectrum's zero
            int zero = Gp.dysize - Gp.expt_y_offset;
            // The zero row is dysize - expt_y_offset from the top. Once switched on, the line
            // fills that whole row, dxsize pixels.
            Assert.Equal(0, Count(Painted(), Color.Blue, zero, zero + 1));
            View("MenuViewShowZeroLine");
            Assert.True(Gp.show_zero_line);
            Assert.Equal(Gp.dxsize, Count(Painted(), Color.Blue, zero, zero + 1));
            View("MenuViewShowSpectrum");
            Assert.True(Gp.show_spectrum);

            // Each flag is noted, toggled and compared inverted. The same four items are clicked
            // again at the end so the shared window gets its flags back.
            bool integrals = Gp.show_integrals, simulated = Gp.show_simulated, tracking = Gp.tracking_cursor, match = Gp.match_on;
            View("MenuViewShowIntegrals");
            View("MenuViewShowSimulated");
            View("MenuViewTrackingCursor");
            View("MenuViewPeaksAndMatch");
            Assert.Equal(!integrals, Gp.show_integrals);
            Assert.Equal(!simulated, Gp.show_simulated);
            Assert.Equal(!tracking, Gp.tracking_cursor);
            Assert.Equal(!match, Gp.match_on);

            // the FID and back to the spectrum
            View("MenuViewFID_Display");
            // 3 after the FID item, as after opening untransformed data, and 0 again once back on
            // the spectrum.
            Assert.Equal(3, Gp.display_mode);
            Assert.True(Gp.t2 > Gp.t1);
            Painted();

            // The menu is opened before the checks are read, as View opens it before clicking, so
            // the marks follow the current flags.
            ToolStripMenuItem view = Ui.Get<ToolStripMenuItem>("viewToolStripMenuItem");
            view.ShowDropDown();
            Application.DoEvents();
            Assert.True(Ui.Get<ToolStripMenuItem>("MenuViewShowZeroLine").Checked);
            Assert.True(Ui.Get<ToolStripMenuItem>("MenuViewShowSpectrum").Checked);
            Assert.True(Ui.Get<ToolStripMenuItem>("MenuViewFID_Display").Checked);
            Assert.Equal(Gp.show_integrals, Ui.Get<ToolStripMenuItem>("MenuViewShowIntegrals").Checked);
            Assert.Equal(Gp.show_simulated, Ui.Get<ToolStripMenuItem>("MenuViewShowSimulated").Checked);
            Assert.Equal(Gp.tracking_cursor, Ui.Get<ToolStripMenuItem>("MenuViewTrackingCursor").Checked);
            Assert.Equal(Gp.match_on, Ui.Get<ToolStripMenuItem>("MenuViewPeaksAndMatch").Checked);
            view.HideDropDown();

            View("MenuViewFID_Display");
            Assert.Equal(0, Gp.display_mode);
            // axis_unit flips between 0 and 1, and the item's text names the unit now shown: PPM
            // for 1, Hz for 0.
            int unit = Gp.axis_unit;
            View("MenuViewF2Units");
            Assert.Equal(1 - unit, Gp.axis_unit);
            Assert.Equal(Gp.axis_unit == 1 ? "F2 Axis:  PPM" : "F2 Axis:  Hz", Ui.Get<ToolStripMenuItem>("MenuViewF2Units").Text);

            View("MenuViewShowIntegrals");
            View("MenuViewShowSimulated");
            View("MenuViewTrackingCursor");
            View("MenuViewPeaksAndMatch");
            // The zero line, switched on above, is switched off again.
            View("MenuViewShowZeroLine");
        }

        [Fact]
        public void Stacked_traces_are_copied_set_up_and_deleted()
        {
            Spectrum("view_stack");
            // Three copies fill stack slots 0 to 2, each with the data array and the experiment's
            // y scale.
            View("MenuViewCopyExpt");
            View("MenuViewCopyExpt");
            View("MenuViewCopyExpt");
            Assert.Equal(3, Gp.n_traces);
            Assert.Equal(Gp.data_array, Gp.stack_trace[2].data);
            Assert.Equal(Gp.expt_scale, Gp.stack_trace[2].yscale);

            View("MenuViewStackProperties");
            // The stack dialog opened by the item is a field of the window. Its text fields take
            // strings, applied with its Apply button.
            StackDialog sd = Ui.Get<StackDialog>("stack_dlg");
            try
            {
                sd.offset_y = "40";
                sd.offset_x = "10";
                sd.label_type = 1;
                Ui.Get<Button>(sd, "ApplyButton").PerformClick();
                Assert.Equal(40, Gp.stack_y_offset);
                Assert.Equal(10, Gp.stack_x_offset);
                Assert.Equal(1, Gp.stack_label_type);
                double scale = Gp.stack_trace[0].yscale;
                // IndexUpDown counts traces from 1: index 1 scales trace 0 by 1.2 and leaves trace
                // 1 alone.
                Ui.Get<NumericUpDown>(sd, "IndexUpDown").Value = 1;
                Ui.Get<Button>(sd, "ScaleUpButton").PerformClick();
                Assert.Equal(scale * 1.2, Gp.stack_trace[0].yscale, 9);
                Assert.Equal(scale, Gp.stack_trace[1].yscale);
            }
            finally
            {
                // Closed even when an assertion fails, so the next test does not meet an open
                // dialog.
                sd.Close();
            }

            // Delete Trace removes the last trace and nulls its slot. Delete Traces then empties
            // the stack from slot 0.
            View("MenuViewDeleteTrace");
            Assert.Equal(2, Gp.n_traces);
            Assert.Null(Gp.stack_trace[2]);
            View("MenuViewDeleteTraces");
            Assert.Equal(0, Gp.n_traces);
            Assert.Null(Gp.stack_trace[0]);
        }

        [Fact]
        public void Simulated_and_experimental_are_copied_into_each_other_the_stack_and_back()
        {
            Spectrum("view_sim");
            // Kept aside because the later items write into data_array.
            double[] expt = (double[])Gp.data_array.Clone();
            View("MenuViewCopyExptToSim");
            Assert.Equal(expt, Gp.calc_array);
            Assert.Equal(Gp.expt_scale, Gp.calc_scale);

            // The simulation, now equal to the spectrum, goes to slot 0. Adding it again doubles
            // the trace, so point 100 becomes 2 * expt[100].
            View("MenuViewCopySimulated");
            Assert.Equal(1, Gp.n_traces);
            Assert.Equal(expt, Gp.stack_trace[0].data);
            View("MenuViewAddSimToStack");
            Assert.Equal(2 * expt[100], Gp.stack_trace[0].data[100], 6);

            // drawn at the same scale, the simulation adds its own height
            View("MenuViewAddSimToExpt");
            Assert.Equal(2 * expt[100], Gp.data_array[100], 6);
            // Copying the simulation back puts the original values into the experiment.
            View("MenuViewCopySimToExpt");
            Assert.Equal(expt, Gp.data_array);

            // Processing > Add / Subtract Stacked Trace with the one trace (twice the spectrum)
            ToolStripMenuItem processing = Ui.Get<ToolStripMenuItem>("processingToolStripMenuItem");
            // Opened and closed so its trace items are enabled for the data.
            processing.ShowDropDown();
            Application.DoEvents();
            processing.HideDropDown();
            // The one trace holds 2 * expt. Subtracting gives expt - 2 * expt = -expt at point
            // 100, and adding gives -expt + 2 * expt = expt back.
            Ui.Click("MenuProcessingSubtractTrace2");
            Assert.Equal(-expt[100], Gp.data_array[100], 6);
            Ui.Click("MenuProcessingAddTrace2");
            Assert.Equal(expt[100], Gp.data_array[100], 6);
            View("MenuViewDeleteTraces");
            // the Processing items back as the designer made them, for tests that click them unopened
            foreach (ToolStripItem item in processing.DropDownItems) item.Enabled = true;
        }

        [Fact]
        public void A_series_of_Bruker_experiment_numbers_goes_to_the_stack()
        {
            // experiments 1 to 3 of one data set, the lines 1, 2 and 3 times as high
            for (int n = 3; n >= 1; n--) Spectrum("view_exno", n, n);
            // The loop ran from 3 down, so experiment 1 is the one open, as the folder check
            // expects.
            Ui.Click("MenuProcessingBrukerExNo");     // processes and saves 1 to 3
            Assert.EndsWith("1" + Path.DirectorySeparatorChar, Q.data_folder);
            View("MenuViewCopyExNoToStack");
            Assert.Equal(3, Gp.n_traces);
            // Index of the tallest point of trace 0. There, traces from experiments 2 and 3 stand
            // 2 and 3 times as high, to two decimals.
            int top = 0;
            for (int i = 0; i < Gp.stack_trace[0].size; i++)
                if (Gp.stack_trace[0].data[i] > Gp.stack_trace[0].data[top]) top = i;
            Assert.Equal(2.0, Gp.stack_trace[1].data[top] / Gp.stack_trace[0].data[top], 2);
            Assert.Equal(3.0, Gp.stack_trace[2].data[top] / Gp.stack_trace[0].data[top], 2);
            // Each trace keeps the folder it came from, with experiment 3 last.
            Assert.EndsWith("3" + Path.DirectorySeparatorChar, Gp.stack_trace[2].folder);
            View("MenuViewDeleteTraces");
        }

        [Fact]
        public void Copy_to_inset_box_shows_the_region_between_the_cursors()
        {
            Spectrum("view_inset");
            Painted();
            // Two clicks set both cursors (cursor_flag 2) at pixels 100 and 300. Their frequencies
            // are freq1 less pixel times hzperpix, as in pt_to_freq.
            ClickPanel(100);
            ClickPanel(300);
            Assert.Equal(2, Gp.cursor_flag);
            double f1 = Gp.freq1 - 100 * Gp.hzperpix, f2 = Gp.freq1 - 300 * Gp.hzperpix;
            int boxes = Gp.n_boxes;
            // One more box, active with the cursor limits, and an inset_window among the main
            // window's controls.
            View("MenuViewCopyToInset");
            Assert.Equal(boxes + 1, Gp.n_boxes);
            inset_param ip = Gp.print_inset_box[boxes];
            Assert.True(ip.active);
            Assert.Equal(f1, ip.freq1, 6);
            Assert.Equal(f2, ip.freq2, 6);
            inset_window iw = null;
            // The last inset_window among the controls is taken. Closing it marks its box
            // inactive.
            foreach (Control c in Ui.Main.Controls) if (c is inset_window) iw = (inset_window)c;
            Assert.Equal(f1, iw.gp.freq1, 6);
            Assert.Equal(ip.box_width, iw.Width);
            Assert.True(ip.page_width > 0);
            iw.Close();
            Application.DoEvents();
            Assert.False(ip.active);
        }

        [Fact]
        public void Regions_of_interest_are_defined_in_ppm_and_recalled()
        {
            Spectrum("view_roi");
            // Row 0 gets 2.0 to 0.5 ppm and row 1 is left empty. Limits are stored in Hz, ppm
            // times SF.
            Ui.Answer(f =>
            {
                RoiDialog d = (RoiDialog)f;
                d.set_limit(0, 0, "2.0");
                d.set_limit(0, 1, "0.5");
                d.set_limit(1, 0, "");
                d.set_limit(1, 1, "");
                d.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuROI_Define");
            Assert.Equal(2.0 * Q.SF, Gp.roi_1_f2_left, 6);
            Ui.Click("MenuROI_1");
            Assert.Equal(2.0 * Q.SF, Gp.freq1, 6);
            Assert.Equal(0.5 * Q.SF, Gp.freq2, 6);
            Ui.Click("FullButton");

            // region 2 left empty is not defined: the message, and the view stays
            string text = null;
            AnswerMessage(t => text = t);
            // An undefined region shows the message and leaves the full view.
            Ui.Click("MenuROI_2");
            Assert.Equal("Region of interest 2 is not defined", text);
            Assert.Equal(Q.offset, Gp.freq1, 6);

            // the View menu's Define ROI opens the same regions, in ppm
            string shown = null;
            // Cancel keeps the regions. Row 0's second limit is shown back as 0.5 ppm, parsed with
            // the invariant culture.
            Ui.Answer(f => { shown = ((RoiDialog)f).get_limit(0, 1); f.DialogResult = DialogResult.Cancel; });
            View("MenuViewDefineROI");
            Assert.Equal(0.5, double.Parse(shown, System.Globalization.CultureInfo.InvariantCulture), 6);
        }

        [Fact]
        public void Command_line_runs_the_typed_commands()
        {
            // Opened without a transform, so the view is the FID (display_mode 3) until ft is
            // typed.
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { 500.0 }, new[] { 1e6 }, 0.05);
            Open(BrukerData.Write1D("view_command", fid, SwPpm, Sfo1, si: 2048));
            Assert.Equal(3, Gp.display_mode);
            View("MenuViewCommandLine");
            CommandLineWindow w = Ui.Get<CommandLineWindow>("command_window");
            try
            {
                // ft transforms to the 2048 points written with the data and switches to the
                // spectrum. After vs 500, expt_scale is 0.05 and the box is empty again.
                Type("ft", w);
                Assert.Equal(0, Gp.display_mode);
                Assert.Equal(2048, Gp.data_array.Length);
                Type("vs 500", w);
                Assert.Equal(0.05, Gp.expt_scale, 9);
                Assert.Equal("", Ui.Get<TextBox>(w, "CommandTextBox").Text);
            }
            finally
            {
                // Closed even when an assertion fails.
                w.Close();
            }
        }

        /// <summary>
        /// Sets the text and calls the private key handler with Enter, as pressing Enter in the box
        /// does.
        /// </summary>
        static void Type(string line, CommandLineWindow w)
        {
            Ui.Get<TextBox>(w, "CommandTextBox").Text = line;
            typeof(CommandLineWindow).GetMethod("CommandTextBox_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(w, new object[] { null, new KeyEventArgs(Keys.Enter) });
            Application.DoEvents();
        }

        // ---- rules underneath

        [Fact]
        public void Scale_gives_the_range_over_the_plot_width_about_the_centre()
        {
            // plot_xsize is changed for two widths and put back in finally, because the window is
            // shared.
            Spectrum("view_rule_scale");
            double old = Gp.plot_xsize;
            try
            {
                foreach (double width in new[] { 240.0, 280.0 })
                {
                    // The view starts at 1500 to -500 Hz, centred on 500. At 5 Hz/cm and width 240
                    // (24 cm) the range is 120 Hz, so 560 to 440.
                    Gp.plot_xsize = width;
                    Gp.freq1 = 1500.0;
                    Gp.freq2 = -500.0;
                    Ui.Click("MenuView_5HzCm");
                    Assert.Equal(500.0 + 2.5 * width / 10.0, Gp.freq1, 9);
                    Assert.Equal(500.0 - 2.5 * width / 10.0, Gp.freq2, 9);
                    // Only the width is checked here: 0.1 ppm/cm is 0.1 * SF Hz per centimetre of
                    // plot.
                    Ui.Click("MenuView_0p1ppmCM");
                    Assert.Equal(0.1 * Q.SF * width / 10.0, Gp.freq1 - Gp.freq2, 9);
                }
                // the scroll bar stays in its range when the view lies off the spectrum
                Ui.Click("MenuViewCarbonSurvey");
                // The carbon survey reaches 210 ppm, far past the 10 ppm spectrum, yet the scroll
                // bar value must stay within 0 to 1000.
                Assert.InRange(Ui.Get<HScrollBar>("ScrollBar").Value, 0, 1000);
            }
            finally
            {
                Gp.plot_xsize = old;
            }
        }

        [Fact]
        public void Stacked_traces_stand_one_offset_apart_and_dssh_puts_them_side_by_side()
        {
            Spectrum("view_rule_stack");
            // Scaled so the tallest point is 30 percent of the panel height, leaving room for the
            // traces above.
            Gp.expt_scale = Gp.dysize * 0.3 / Gp.data_max;
            Color[] colours = { Color.Red, Color.Lime, Color.Magenta };
            for (int i = 0; i < 3; i++)
            {
                View("MenuViewCopyExpt");
                // Each trace gets its own colour so Extent can find it apart from the spectrum.
                Gp.stack_trace[i].color = colours[i];
            }
            // full width traces 200 pixels apart, so that no line covers another's peak
            Gp.stack_y_offset = 40;
            Gp.stack_x_offset = 200;
            Gp.stack_x_size_auto = false;
            Gp.stack_x_size = Gp.dxsize;
            // each trace stands one offset above the one before, the first one above the
            // spectrum, and one x offset to the right
            Bitmap b = Painted();
            Rectangle spectrum = Extent(b, Gp.spect_colour);
            for (int i = 0; i < 3; i++)
            {
                Rectangle r = Extent(b, colours[i]);
                // Trace i, from 0, is 40 * (i + 1) above the spectrum's top with its left edge at
                // 200 * (i + 1); trace 2 is 120 up at x 600.
                Assert.Equal(spectrum.Top - 40 * (i + 1), r.Top);
                Assert.Equal(200 * (i + 1), r.Left);
            }

            // DSSH hides the spectrum and sets the x offset to a third of the panel, one slot per
            // trace. Integer division drops any remainder.
            View("MenuViewDSSH");
            Assert.False(Gp.show_spectrum);
            int w = Gp.dxsize / 3;
            Assert.Equal(w, Gp.stack_x_offset);
            // side by side: trace i fills the i-th third of the panel, all at one height
            b = Painted();
            // Expected top row of every trace: the peak's height, data_max * expt_scale, above the
            // zero row, and 50 more. One pixel either way is allowed.
            int peak = Gp.dysize - (int)(Gp.data_max * Gp.expt_scale) - Gp.expt_y_offset - 50;
            for (int i = 0; i < 3; i++)
            {
                Rectangle r = Extent(b, colours[i]);
                Assert.InRange(r.Left, i * w, i * w + 1);
                // Right is one past the last pixel, so a trace ending on a third's last pixel
                // gives (i + 1) * w.
                Assert.InRange(r.Right, (i + 1) * w - 2, (i + 1) * w);
                Assert.InRange(r.Top, peak - 1, peak + 1);
            }
            // Traces deleted and spectrum shown again for the tests that follow.
            View("MenuViewDeleteTraces");
            Gp.show_spectrum = true;
        }

        /// <summary>The smallest rectangle holding every pixel of a colour.</summary>
        static Rectangle Extent(Bitmap b, Color c)
        {
            // Starts empty so the first hit sets every bound. With no pixel of the colour, the
            // result is an inverted rectangle from int.MaxValue rather than an error.
            int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
            for (int y = 0; y < b.Height; y++)
                for (int x = 0; x < b.Width; x++)
                    if (b.GetPixel(x, y).ToArgb() == c.ToArgb())
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y);
                        x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
            // FromLTRB takes right and bottom as exclusive, hence the + 1.
            return Rectangle.FromLTRB(x0, y0, x1 + 1, y1 + 1);
        }
    }
}
