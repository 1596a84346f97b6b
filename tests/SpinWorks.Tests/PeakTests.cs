/*
 * Builds synthetic 1D and 2D spectra with the same open and process commands a user runs, then
 * drives peak picking, integration and binning through menus, dialogs and simulated mouse clicks
 * on the drawing panel. Results are checked in gp's peak and integral lists and in the text files
 * written to the data folder. Spectrum and Spectrum2D put every line exactly on a point of the
 * transformed spectrum, so positions and ratios can be checked tightly. Clicks are turned from
 * frequencies into pixels with gp's current view, so the spectrum must have been drawn first. The
 * last tests call PeakPick and util_2D directly on small hand-made arrays to pin down the
 * arithmetic.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Peak picking, integration and binning: the Peaks and Integrals menu, the Integrate
    /// button's dialog and Edit > Edit Binning Parameters, then the rules underneath.
    /// </summary>
    public class PeakTests : IDisposable
    {
        /// <summary>A 2D test leaves the main window in 1D mode, where the other tests expect it.</summary>
        public void Dispose()
        {
            // Only display_mode 1 is switched back, by the window's private set1D; in any other
            // mode nothing is done.
            if (SW_main.gp == null || SW_main.gp.display_mode != 1) return;
            typeof(SW_main).GetMethod("set1D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Ui.Main, null);
            SW_main.gp.display_mode = 0;
            Application.DoEvents();
        }

        const double SF = 400.13;
        /// <summary>
        /// 4001.3 Hz, the 10 ppm sweep of every synthetic spectrum here.
        /// </summary>
        const double SwHz = 10.0 * SF;
        // three lines at 2.5, 1.25 and -2.5 ppm (on points of the spectrum) of amplitudes
        // 1 : 2 : 3 and the same decay
        static readonly double[] Ppm = { 2.5, 1.25, -2.5 };
        static readonly double[] Amplitudes = { 1.0e6, 2.0e6, 3.0e6 };

        static global_par gp { get { return SW_main.gp; } }
        static data_par q { get { return Ui.Get<data_par>("q"); } }

        /// <summary>
        /// From the program's start, a processed 1D spectrum: a Bruker FID (TD 2048, 10 ppm at
        /// 400.13 MHz, the carrier at 0 ppm) of lines at the given ppm, amplitudes and decay time
        /// t2 (s), opened as the user opens it and transformed with Processing > FT into SI 4096.
        /// Returns the data folder.
        /// </summary>
        internal static string Spectrum(double[] ppm, double[] amplitudes, string name, double t2 = 0.1, double noise = 0.0)
        {
            // Lines go in as ppm × SF Hz; with SI 4096 over 10 ppm, 2.5 ppm is 1024 points from
            // the centre and 1.25 ppm is 512, so each falls on a point.
            double[] fid = BrukerData.Decay(2048, SwHz, ppm.Select(v => v * SF).ToArray(), amplitudes, t2);
            // A fixed seed makes the noise, and so the picked peaks, the same on every run.
            Random random = new Random(1);
            // Each value moves by at most noise / 2 either way, a uniform spread centred on zero.
            for (int i = 0; i < fid.Length; i++) fid[i] += noise * (random.NextDouble() - 0.5);
            string path = BrukerData.Write1D(name, fid, 10.0, SF, si: 4096);
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
            Ui.Click("MenuProcessingFT");
            // Resets settings an earlier test may have changed, since gp is shared by the whole
            // run: threshold 0.05 of the maximum, no sensitivity filter, both signs.
            gp.cursor_flag = 0;
            gp.n_traces = 0;
            gp.pp_thresh = 0.05;
            gp.pp_sens = 0.0;
            gp.pp_sign = 0;
            // Draws the spectrum before any simulated click maps a frequency to a pixel.
            Ui.Main.Refresh();
            return q.data_folder;
        }

        /// <summary>A click of the given mouse button on the spectrum at a frequency (Hz).</summary>
        static void Click(double freq, MouseButtons button = MouseButtons.Left)
        {
            Panel panel = Ui.Get<Panel>("DrawingPanel");
            // Frequency falls from left to right, so the pixel column is (freq1 − freq) / hzperpix
            // from the left edge.
            int x = (int)Math.Round((gp.freq1 - freq) / gp.hzperpix);
            MouseEventArgs e = new MouseEventArgs(button, 1, x, gp.dysize / 2, 0);
            // OnMouseDown and OnMouseUp are protected, so they are invoked by reflection to raise
            // the panel's mouse events without a real pointer.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { e });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks a menu item that lists to a file and opens it; where the system has no program
        /// for it, the code's message box that says so is closed.
        /// </summary>
        static void ClickList(string name)
        {
            CloseModal(() => Ui.Click(name));
        }

        /// <summary>Does a click, closing a message box that it may raise.</summary>
        internal static void CloseModal(Action click)
        {
            // A Forms timer ticks on the UI thread, also inside the modal loop of a message box,
            // so it can close the box while click() is still blocked in it.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal) { timer.Stop(); f.Close(); return; }
            };
            timer.Start();
            click();
            // About a quarter second of pumping after the click returns, so a box raised late is
            // still caught before the timer stops.
            for (int i = 0; i < 5; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            timer.Stop();
        }

        /// <summary>The last lines of the program's log, where util.show_and_log writes.</summary>
        internal static string LastLogged()
        {
            string[] lines = File.ReadAllLines(Path.Combine(SW_main.gp.scratch_folder, "error_log.txt"));
            // Skip with a negative count skips nothing, so a log of fewer than three lines comes
            // back whole.
            return string.Join("\n", lines.Skip(lines.Length - 3));
        }

        /// <summary>
        /// Peak frequencies are kept in Hz; dividing by SF gives the ppm the tests compare.
        /// </summary>
        static double[] PeakPpm()
        {
            return Enumerable.Range(0, gp.n_peaks).Select(i => gp.peaks[i].freq / SF).ToArray();
        }

        [Fact]
        public void Pick_peaks_appends_the_peaks_of_the_displayed_region_and_saves_the_list()
        {
            string folder = Spectrum(Ppm, Amplitudes, "pick");
            Ui.Click("MenuPeakPickPosNeg");
            Ui.Click("MenuPeakPickPP");
            // Positions rounded to 3 decimals match Ppm exactly, and the heights keep the 1:2:3 of
            // the amplitudes.
            Assert.Equal(Ppm, PeakPpm().Select(v => Math.Round(v, 3)));
            Assert.InRange(gp.peaks[1].intensity / gp.peaks[0].intensity, 1.99, 2.01);
            Assert.InRange(gp.peaks[2].intensity / gp.peaks[0].intensity, 2.98, 3.02);

            // picking again over a zoomed region adds nothing twice
            gp.freq1 = 2.0 * SF;
            // The view 2 to −3 ppm holds the 1.25 and −2.5 ppm lines, which are already listed, so
            // picking again must add none of them.
            gp.freq2 = -3.0 * SF;
            Ui.Click("MenuPeakPickPP");
            Assert.Equal(3, gp.n_peaks);
            string[] lines = File.ReadAllLines(folder + "peaks.txt");
            // Three header lines and one per peak; lines[3] is the 2.5 ppm peak, first in the
            // list.
            Assert.Equal(3 + 3, lines.Length);
            Assert.Contains("2.5000", lines[3]);
        }

        [Fact]
        public void Sensitivity_keeps_the_noise_of_a_1D_spectrum_out_of_the_peaks()
        {
            Spectrum(Ppm, Amplitudes, "pick_noise", noise: 2.0e5);
            // the minimum at the noise's standard deviation, which many noise maxima pass
            double[] edge = gp.data_array.Take(400).ToArray();
            // The first 400 points lie between about 5 and 4 ppm, away from every line, so their
            // spread measures only the noise.
            double sd = Math.Sqrt(edge.Select(v => v * v).Average() - Math.Pow(edge.Average(), 2));
            // The threshold is a fraction of data_max, so sd / data_max puts the minimum at one
            // standard deviation.
            gp.pp_thresh = sd / gp.data_max;
            gp.pp_sens = 5.0;
            gp.pp_sign = 1;
            Ui.Click("MenuPeakPickPP");
            // Rounded to 2 decimals here, as the noise can shift a picked maximum slightly.
            Assert.Equal(Ppm, PeakPpm().Select(v => Math.Round(v, 2)));
        }

        [Fact]
        public void Sign_pos_only_skips_a_negative_peak_that_neg_only_finds()
        {
            // The middle line, at 1.25 ppm, is negative.
            Spectrum(Ppm, new[] { 1.0e6, -2.0e6, 3.0e6 }, "sign");
            Ui.Click("MenuPeakPickPosOnly");
            Ui.Click("MenuPeakPickPP");
            // Positive only leaves the 2.5 and −2.5 ppm lines.
            Assert.Equal(new[] { 2.5, -2.5 }, PeakPpm().Select(v => Math.Round(v, 3)));

            Ui.Click("MenuPeakPickClear");
            Assert.Equal(0, gp.n_peaks);
            Ui.Click("MenuPeakPickNegOnly");
            Ui.Click("MenuPeakPickPP");
            // Negative only finds the 1.25 ppm line alone, with its negative intensity.
            Assert.Equal(new[] { 1.25 }, PeakPpm().Select(v => Math.Round(v, 3)));
            Assert.True(gp.peaks[0].intensity < 0);
            Ui.Click("MenuPeakPickPosNeg");
        }

        [Fact]
        public void Clear_peaks_in_region_deletes_only_the_peaks_on_display()
        {
            Spectrum(Ppm, Amplitudes, "clear_region");
            Ui.Click("MenuPeakPickPP");
            gp.freq1 = 2.0 * SF;
            gp.freq2 = -3.0 * SF;
            // Only the 1.25 and −2.5 ppm peaks lie in the view; the 2.5 ppm peak outside it stays.
            Ui.Click("MenuPeakPickClearRegion");
            Assert.Equal(new[] { 2.5 }, PeakPpm().Select(v => Math.Round(v, 3)));
        }

        [Fact]
        public void List_peaks_writes_the_list_and_load_1D_peaks_reads_it_back()
        {
            string folder = Spectrum(Ppm, Amplitudes, "list");
            Ui.Click("MenuPeakPickPP");
            // Deleting first shows the file comes from the List command and not from the pick.
            File.Delete(folder + "peaks.txt");
            ClickList("MenuPeakPickList");
            Assert.Equal(3 + 3, File.ReadAllLines(folder + "peaks.txt").Length);

            Ui.Click("MenuPeakPickClear");
            // Two header lines and a blank line before the peak line; the reader takes 2001.000 as
            // its frequency and 12345 as its intensity.
            File.WriteAllText(folder + "peaks.txt", "header\nheader\n\n   1     2001.000     5.0010     1.0000         12345\n");
            Ui.Click("MenuPeakPickLoad_1D");
            Assert.Equal(1, gp.n_peaks);
            Assert.Equal(2001.0, gp.peaks[0].freq);
            Assert.Equal(12345.0, gp.peaks[0].intensity);
        }

        [Fact]
        public void Menu_shows_and_takes_back_the_minimum_and_sensitivity_and_toggles_interpolation_and_units()
        {
            Spectrum(Ppm, Amplitudes, "menu");
            gp.interp_on = false;
            gp.peak_unit = 0;
            ToolStripMenuItem menu = Ui.Get<ToolStripMenuItem>("MenuPeakPick_PickPeaks");
            // Opening the drop-down fills its text boxes from gp; closing it takes their text back
            // into gp.
            menu.ShowDropDown();
            Application.DoEvents();
            ToolStripTextBox mi = Ui.Get<ToolStripTextBox>("MenuPeakPick_MI_TextBox");
            // The threshold is shown with three decimals.
            Assert.Equal("0.050", mi.Text);
            Assert.True(Ui.Get<ToolStripMenuItem>("MenuPeakPickPosNeg").Checked);
            Assert.True(Ui.Get<ToolStripMenuItem>("MenuPeakPickHz").Checked);
            mi.Text = "0.7";
            Ui.Get<ToolStripTextBox>("MenuPeakPick_PC_TextBox").Text = "2";
            menu.HideDropDown();
            Application.DoEvents();
            Assert.Equal(0.7, gp.pp_thresh);
            Assert.Equal(2.0, gp.pp_sens);

            // a minimum of 0.7 of the largest line leaves only that line
            Ui.Click("MenuPeakPickPP");
            // Amplitudes 1:2:3 give heights of 1/3 and 2/3 of the largest, both below 0.7, so only
            // the −2.5 ppm line passes.
            Assert.Equal(new[] { -2.5 }, PeakPpm().Select(v => Math.Round(v, 3)));

            Ui.Click("MenuPeakPickInterpolation");
            Assert.True(gp.interp_on);
            Ui.Click("MenuPeakPickInterpolation");
            Assert.False(gp.interp_on);
            Ui.Click("MenuPeakPickPPM");
            Assert.Equal(1, gp.peak_unit);
            Ui.Click("MenuPeakPickHz");
            Assert.Equal(0, gp.peak_unit);
        }

        [Fact]
        public void Digits_for_peaks_and_integrals_are_asked_for()
        {
            Spectrum(Ppm, Amplitudes, "digits");
            // The digits dialog is answered through its first TextBox.
            Ui.Answer(f => { f.Controls.OfType<TextBox>().First().Text = "4"; f.DialogResult = DialogResult.OK; });
            Ui.Click("MenuPeakPickDigits");
            Assert.Equal(4, gp.pp_digits);
            Ui.Answer(f => { f.Controls.OfType<TextBox>().First().Text = "2"; f.DialogResult = DialogResult.OK; });
            Ui.Click("MenuPeakPickDigitsIntegrals");
            Assert.Equal(2, gp.int_digits);
        }

        [Fact]
        public void Calibrate_sets_the_shift_of_the_cursor()
        {
            Spectrum(Ppm, Amplitudes, "calibrate");
            gp.axis_unit = 1;
            gp.interp_on = false;
            Click(1.25 * SF);
            // The cursor's frequency after the click.
            double cursor = gp.new_freq1;
            double offset = q.offset;
            Ui.Answer(f =>
            {
                ((CalibrateDialog)f).ref_direct = "4.5";
                f.DialogResult = DialogResult.OK;
            });
            // Calibration moves q.offset, and the cursor's point moves with it; the assert checks
            // that point now lies at 4.5 × 400.13 = 1800.585 Hz.
            Ui.Click("MenuPeakPickCalibrate");
            // the point under the cursor now lies at 4.5 ppm
            Assert.Equal(4.5 * SF, cursor + (q.offset - offset), 6);
            // Puts axis_unit back for the later tests, since gp is shared.
            gp.axis_unit = 0;
        }

        [Fact]
        public void Integrals_drawn_over_three_lines_come_out_1_2_3_after_calibrating_the_first_to_1()
        {
            string folder = Spectrum(Ppm, Amplitudes, "integrate");
            Ui.Click("IntegrateButton");
            IntegDialog dialog = Ui.Get<IntegDialog>("integ_dialog");
            foreach (double ppm in Ppm)
            {
                // Two clicks 0.1 ppm either side of a line mark one integral region.
                Click((ppm + 0.1) * SF);
                Click((ppm - 0.1) * SF);
            }
            Assert.Equal(3, gp.n_integrals);
            Ui.Main.Refresh();

            // an empty calibration value is refused with the code's message (shown and logged)
            Ui.Answer(f => f.Close());
            // An empty calibration value; the handler armed above closes the message box this
            // raises.
            dialog.cal = "";
            Ui.Get<Button>(dialog, "CalibrateButton").PerformClick();
            Assert.Contains("integ_calibrate_event: number in wrong format", LastLogged());

            Click(2.5 * SF);           // selects the first integral
            Assert.Equal(0, gp.current_integral);
            dialog.cal = "1";
            Ui.Get<Button>(dialog, "CalibrateButton").PerformClick();
            Ui.Main.Refresh();
            // Calibrating the first region to 1 scales all three by the same factor, so the 1:2:3
            // amplitudes come out 1, 2 and 3.
            Assert.Equal(1.0, gp.integrals[0].scaled, 2);
            Assert.Equal(2.0, gp.integrals[1].scaled, 2);
            Assert.Equal(3.0, gp.integrals[2].scaled, 2);

            ClickList("MenuPeakPickListIntegrals");
            string[] list = File.ReadAllLines(folder + "integ.txt");
            Assert.Equal(3 + 4, list.Length);
            Assert.Equal(3.0, double.Parse(list[6].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[3],
                System.Globalization.CultureInfo.InvariantCulture), 2);

            dialog.Close();
            Application.DoEvents();
            // Closing the dialog ends integration mode and writes the regions to 1D_integ, one
            // line each.
            Assert.False(gp.integ_mode);
            Assert.Equal(3, File.ReadAllLines(folder + "1D_integ").Length);
        }

        [Fact]
        public void Integrate_dialog_scales_sets_bias_and_slope_deletes_and_reads_back()
        {
            string folder = Spectrum(Ppm, Amplitudes, "integ_dialog");
            gp.integ_calibrated = false;
            Ui.Click("IntegrateButton");
            IntegDialog dialog = Ui.Get<IntegDialog>("integ_dialog");
            Click(2.6 * SF);
            Click(2.4 * SF);
            Click(1.35 * SF);
            Click(1.15 * SF);
            Ui.Main.Refresh();

            double scale = gp.integ_scale;
            Ui.Get<Button>(dialog, "ScaleUpButton").PerformClick();
            // Scale up doubles the scale and scale down halves it back.
            Assert.Equal(2 * scale, gp.integ_scale);
            Ui.Get<Button>(dialog, "ScaleDownButton").PerformClick();
            Assert.Equal(scale, gp.integ_scale);

            Click(1.25 * SF);          // the second integral
            dialog.BiasTrackBar.Value = 10;
            // OnScroll is protected; invoking it raises the Scroll event the dialog handles, as
            // dragging the bar would.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog.BiasTrackBar, new object[] { EventArgs.Empty });
            Assert.Equal(10.0, gp.integrals[1].bias);   // 10 × sensitivity 1

            Ui.Get<Button>(dialog, "DeleteCurrentButton").PerformClick();
            // The deleted region keeps its slot with a start below −1e30, and on closing only the
            // other region is written to 1D_integ.
            Assert.True(gp.integrals[1].start < -1e30);
            dialog.Close();
            Application.DoEvents();
            Assert.Single(File.ReadAllLines(folder + "1D_integ"));

            // the saved regions are read back with their sums; the first is the reference
            File.WriteAllText(folder + "1D_integ", string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0:F3}  {1:F3}  0.0  0.0\n{2:F3}  {3:F3}  0.0  0.0\n", 2.6 * SF, 2.4 * SF, 1.35 * SF, 1.15 * SF));
            Ui.Click("IntegrateButton");
            dialog = Ui.Get<IntegDialog>("integ_dialog");
            // Read takes both regions from 1D_integ and sums them again: the first becomes exactly
            // 1.0, the second, over the line of twice the amplitude, about 2.
            Ui.Get<Button>(dialog, "ReadButton").PerformClick();
            Assert.Equal(2, gp.n_integrals);
            Assert.Equal(1.0, gp.integrals[0].scaled);
            Assert.Equal(2.0, gp.integrals[1].scaled, 2);
            Ui.Get<Button>(dialog, "DeleteAllButton").PerformClick();
            // Delete All empties the list.
            Assert.Equal(0, gp.n_integrals);
            dialog.Close();
            Application.DoEvents();
        }

        [Fact]
        public void Bin_data_lists_each_bins_share_of_the_total()
        {
            string folder = Spectrum(Ppm, Amplitudes, "bin");
            Ui.Answer(f =>
            {
                BinningDialog b = (BinningDialog)f;
                // Bins from 4 to −4 ppm, 2 ppm wide, with method 0, each bin's share of the total.
                b.bin_start = "4.0";
                b.bin_end = "-4.0";
                b.bin_width = "2.0";
                b.method = 0;
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuEditBinningParameters");
            Assert.Equal(2.0, gp.bin_width);
            // ClickList is used because the command opens the file it writes.
            ClickList("MenuPeakPickBinData");
            string[] rows = File.ReadAllLines(folder + Path.DirectorySeparatorChar + "bin_file.txt");
            // 4 to 2, 2 to 0 and 0 to -2 ppm: the lines at 2.5 and 1.25 ppm, none in the third
            Assert.Equal(4, rows.Length);
            // Column 2 of each row after the header is the share in percent, summing to 100; the
            // 1.25 ppm line, of twice the 2.5 ppm line's amplitude, gives the second bin about
            // twice the first's share.
            double[] share = rows.Skip(1).Select(r => double.Parse(r.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[2],
                System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(100.0, share.Sum(), 2);
            Assert.True(share[1] > 1.9 * share[0] && share[1] < 2.1 * share[0]);
        }

        [Fact]
        public void Stacked_array_is_peak_picked_integrated_and_binned_trace_by_trace()
        {
            string folder = Spectrum(Ppm, Amplitudes, "stack");
            for (int t = 0; t < 2; t++)
            {
                // Two stack traces built from the current data, the second multiplied by 2.
                gp.stack_trace[t] = new trace(gp, q);
                for (int i = 0; i < q.SI; i++) gp.stack_trace[t].data[i] *= t + 1;
            }
            gp.n_traces = 2;

            // one cursor: the height at the cursor in each trace
            Click(-2.5 * SF);
            // The cursor sits on the −2.5 ppm line; the last row of the list, the second trace's,
            // ends with 2.0000.
            ClickList("MenuPeakPickF2");
            string[] rows = File.ReadAllLines(folder + "stack_peaks.txt");
            Assert.EndsWith("2.0000", rows.Last().Trim());

            // the integral regions of the data set, in each trace
            gp.n_integrals = 2;
            // Regions 0.1 ppm either side of the 2.5 and 1.25 ppm lines.
            gp.integrals[0] = new integ_info { start = 2.6 * SF, end = 2.4 * SF };
            gp.integrals[1] = new integ_info { start = 1.35 * SF, end = 1.15 * SF };
            gp.integ_cal = 1.0;
            ClickList("MenuPeakPick_IntegrateStack");
            rows = File.ReadAllLines(folder + "stack_integ.txt");
            // The last two rows are the two traces; Skip(1) drops each row's first column, leaving
            // one value per region.
            double[] second = rows.Last().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            double[] first = rows[rows.Length - 2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // Region 1 in trace 2 against trace 1 gives the doubling; region 2 against region 1 in
            // trace 1 gives the 2:1 of the amplitudes.
            Assert.InRange(second[0] / first[0], 1.999, 2.001);
            Assert.InRange(first[1] / first[0], 1.99, 2.01);

            gp.bin_start = 4.0;
            gp.bin_end = -4.0;
            gp.bin_width = 2.0;
            // Method 1, the maximum of each bin, as the Bins test shows.
            gp.bin_method = 1;
            ClickList("MenuPeakPickBinArray");
            string text = File.ReadAllText(folder + "bin_array.txt");
            Assert.Contains("trace 2", text);
            // Back to no stacked traces, since gp is shared with later tests.
            gp.n_traces = 0;
        }

        // ---------------------------------------------------------------- 2D

        /// <summary>
        /// From the program's start, a processed 2D spectrum on the 2D display: a States data set
        /// (10 ppm both ways, 128 F2 values a FID, 64 increment pairs, SI 128 × 128) of two signals
        /// of amplitudes 1 and 0.5 at points [F1, F2] = [54, 54] and [69, 79], opened as the user
        /// opens it and processed with the Process button. Returns the data folder.
        /// </summary>
        static string Spectrum2D(string name)
        {
            // Offsets in points from the carrier at point 64 of 128: F2 points 54 and 79, F1
            // points 54 and 69.
            int[] f2_pts = { 10, -15 }, f1_pts = { 10, -5 };    // from the carrier, point 64
            double[] amps = { 1.0e6, 0.5e6 };
            double[][] rows = new double[128][];
            for (int k = 0; k < 64; k++)
            {
                // t1 steps by 1 / SwHz, the same dwell as F2.
                double t1 = k / SwHz;
                rows[2 * k] = new double[128];
                rows[2 * k + 1] = new double[128];
                for (int n = 0; n < 2; n++)
                {
                    // f × SwHz / 128 Hz puts each signal exactly on a point of the 128-point
                    // spectrum.
                    double[] fid = BrukerData.Decay(128, SwHz, new[] { f2_pts[n] * SwHz / 128 }, new[] { amps[n] }, 0.008);
                    double arg = 2 * Math.PI * f1_pts[n] * SwHz / 128 * t1, decay = Math.Exp(-t1 / 0.008);
                    for (int v = 0; v < 128; v++)
                    {
                        // The cosine and sine rows of each increment form a States pair, and both
                        // signals are summed into them.
                        rows[2 * k][v] += fid[v] * Math.Cos(arg) * decay;
                        rows[2 * k + 1][v] += fid[v] * Math.Sin(arg) * decay;
                    }
                }
            }
            string path = BrukerData.Write2D(name, rows, 10.0, 10.0, SF, SF, fnmode: 4, si: 128, si1: 128);
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
            Ui.Click("ProcessButton");
            Ui.Main.Refresh();
            Application.DoEvents();
            return q.data_folder;
        }

        /// <summary>A click of the given mouse button on the 2D plot at point [i (F1), j (F2)].</summary>
        static void Click2D(double i, double j, MouseButtons button = MouseButtons.Left)
        {
            data_par q = Ui.Get<data_par>("q"), q_f1 = Ui.Get<data_par>("q_f1");
            double f2 = q.offset - j * q.hzperpt, f1 = q_f1.offset - i * q_f1.hzperpt;
            // x is counted from the plot's left margin, y up from its bottom margin, since screen
            // y grows downward.
            int x = gp.left_2D + (int)Math.Round((gp.freq1 - f2) / gp.hzperpix);
            int y = gp.dysize - gp.bottom_2D - (int)Math.Round((gp.freq1_indirect - f1) / gp.hzperpix_f1);
            Panel panel = Ui.Get<Panel>("DrawingPanel");
            MouseEventArgs e = new MouseEventArgs(button, 1, x, y, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { e });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { e });
            Application.DoEvents();
        }

        [Fact]
        public void Load_2D_peak_assignments_reads_the_labelled_peaks_and_lists_them()
        {
            string folder = Spectrum2D("load_2D");
            File.WriteAllText(folder + "2D_peaks",
                "PEAK 125.0000  750.0000  100.0000 H1\nCOSY  2.50000 1.25000\nTOCSY\nNOESY  3.10000\nHMBC\n#\n" +
                "PEAK 1375.0000  -500.0000  50.0000 H7 b\nCOSY\nTOCSY  0.90000\nNOESY\nHMBC  120.50000\n#\n");
            Ui.Click("MenuPeakPick_Load_2D");
            Assert.Equal(2, gp.n_peaks);
            // The label keeps the space that follows the numbers on the PEAK line.
            Assert.Equal(" H1", gp.peaks[0].label);
            Assert.Equal(750.0, gp.peaks[0].freq_f1);
            // The two COSY shifts, counted by n_cosy; the NOESY line's one shift gives n_noesy 1.
            Assert.Equal(new[] { 2.5, 1.25 }, gp.peaks[0].cosy.Take(gp.peaks[0].n_cosy));
            Assert.Equal(1, gp.peaks[0].n_noesy);
            Assert.Equal(" H7 b", gp.peaks[1].label);
            Assert.Equal(120.5, gp.peaks[1].hmbc[0]);

            ClickList("MenuPeakPickList");
            string list = File.ReadAllText(folder + Path.DirectorySeparatorChar + "peaks_2D.txt");
            Assert.Contains("Assignment:  H1", list);
            // The list shows shifts with three decimals.
            Assert.Contains("COSY:    2.500  1.250", list);
            Assert.Contains("HMBC:    120.500", list);
        }

        [Fact]
        public void Pick_peaks_on_a_2D_spectrum_adds_nothing_and_says_so()
        {
            string folder = Spectrum2D("pick_2D");
            File.Delete(folder + "peaks.txt");
            int n = gp.n_peaks;
            // On the 2D display picking leaves the list as it was and writes no peaks.txt.
            Ui.Click("MenuPeakPickPP");
            Assert.Equal(n, gp.n_peaks);
            Assert.False(File.Exists(folder + "peaks.txt"));
            Assert.Equal("No peak picking in 2D", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);
        }

        [Fact]
        public void A_right_click_on_a_2D_peak_edits_its_assignments_and_elsewhere_adds_a_peak()
        {
            string folder = Spectrum2D("assign_2D");
            gp.row_col = 2;
            Ui.Answer(f =>
            {
                PeakAssignmentDlg d = (PeakAssignmentDlg)f;
                d.label = "H2";
                d.COSY_text = "4.10\r\n3.95\r\n";
                f.DialogResult = DialogResult.OK;
            });
            // Right-clicking the first signal at [54, 54] finds no peak there yet, so a new one is
            // added with that point's intensity and the dialog's assignments.
            Click2D(54, 54, MouseButtons.Right);
            Assert.Equal(1, gp.n_peaks);
            Assert.Equal(gp.rows_real[54, 54], gp.peaks[0].intensity);
            Assert.Equal(new[] { 4.10, 3.95 }, gp.peaks[0].cosy.Take(gp.peaks[0].n_cosy));

            // the same peak again: the dialog shows its assignments, and they are replaced
            string shown = null;
            Ui.Answer(f =>
            {
                PeakAssignmentDlg d = (PeakAssignmentDlg)f;
                shown = d.COSY_text;
                d.COSY_text = "";
                d.NOESY_text = "1.5";
                f.DialogResult = DialogResult.OK;
            });
            // The same point again finds the peak: the dialog shows its COSY shifts with four
            // decimals, one a line, and OK replaces them, leaving n_cosy 0.
            Click2D(54, 54, MouseButtons.Right);
            Assert.Equal("4.1000\r\n3.9500\r\n", shown);
            Assert.Equal(1, gp.n_peaks);
            Assert.Equal(0, gp.peaks[0].n_cosy);
            Assert.Equal(1.5, gp.peaks[0].noesy[0]);
            // The edit is written to 2D_peaks.
            Assert.Contains("NOESY  1.50000", File.ReadAllText(folder + "2D_peaks"));
            // Puts row_col back to 0 for the later tests.
            gp.row_col = 0;
        }

        [Fact]
        public void Two_dimensional_integrals_are_added_with_labels_scaled_to_the_first_and_read_back()
        {
            string folder = Spectrum2D("integrate_2D");
            Ui.Click("IntegrateButton");
            IntegDialog dialog = Ui.Get<IntegDialog>("integ_dialog");
            // The label is typed before each region, and the Integ2D button adds the region the
            // two corner clicks marked.
            Label2D(dialog, "A");
            // Corners [50, 50] and [58, 58] take 9 × 9 points around the signal at [54, 54].
            Click2D(50, 50);
            Click2D(58, 58);
            Ui.Get<Button>(dialog, "Integ2D_Button").PerformClick();
            Label2D(dialog, "B");
            // Corners [65, 75] and [73, 83] surround the half-amplitude signal at [69, 79].
            Click2D(65, 75);
            Click2D(73, 83);
            Ui.Get<Button>(dialog, "Integ2D_Button").PerformClick();
            Assert.Equal(2, gp.n_integrals);
            // the sum of the points of each region, the first the reference
            integ_info first = gp.integrals[0];
            // The first region's value is util_2D.integ_2D over its corners; as the reference it
            // scales to 1, so region B comes out near 0.5.
            Assert.Equal(util_2D.integ_2D(first.point1, first.point2, first.point1_f1, first.point2_f1, gp, q, Ui.Get<data_par>("q_f1")), first.value);
            Assert.Equal(9 * 9, (first.point2 - first.point1 + 1) * (first.point2_f1 - first.point1_f1 + 1));
            Assert.Equal(1.0, first.scaled);
            Assert.InRange(gp.integrals[1].scaled, 0.49, 0.51);
            Assert.Equal("B", gp.integrals[1].label);

            ClickList("MenuPeakPickListIntegrals");
            string[] row = File.ReadAllLines(folder + "integ.txt")[5].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("B", row.Last());
            Assert.InRange(double.Parse(row[5], System.Globalization.CultureInfo.InvariantCulture), 0.49, 0.51);
            dialog.Close();
            Application.DoEvents();
            // Closing the dialog writes 2D_integ, one line per region.
            Assert.Equal(2, File.ReadAllLines(folder + "2D_integ").Length);

            Ui.Click("IntegrateButton");
            dialog = Ui.Get<IntegDialog>("integ_dialog");
            Ui.Get<Button>(dialog, "DeleteAllButton").PerformClick();
            // After Delete All, Read restores both regions from 2D_integ with their labels and
            // scaling.
            Ui.Get<Button>(dialog, "ReadButton").PerformClick();
            Assert.Equal(2, gp.n_integrals);
            Assert.InRange(gp.integrals[1].scaled, 0.49, 0.51);
            Assert.Equal("A", gp.integrals[0].label);
            dialog.Close();
            Application.DoEvents();
        }

        static void Label2D(IntegDialog dialog, string label)
        {
            Ui.Get<TextBox>(dialog, "Label2D_TextBox").Text = label;
        }

        // ---------------------------------------------------------------- rules underneath

        static global_par Rules(double[] data, out data_par q)
        {
            // Point i lies at SI − 1 − i Hz with SF 1, so Hz and ppm agree and ten points run from
            // 9 down to 0.
            q = new data_par { SI = data.Length, offset = data.Length - 1, hzperpt = 1.0, SF = 1.0 };
            global_par gp = new global_par { data_array = data };
            // rescale sets gp.data_max, which the Bins test needs as 10 for its 0.3 and 0.6.
            util.rescale(gp, q);
            return gp;
        }

        [Fact]
        public void Find_peaks_interpolates_each_maximum_and_filters_by_sign_threshold_and_noise()
        {
            // points 0..9 at 9..0 Hz; a maximum at point 2 leaning toward point 3, a negative
            // line at point 6
            data_par q;
            global_par gp = Rules(new double[] { 0, 1, 3, 2, 0, 0, -1, -4, -1, 0 }, out q);

            // interpolation: the vertex of the parabola through points 1, 2, 3
            gp.pp_sign = 1;
            // 9 and 0 bound the region in Hz; the third argument is the noise setting and the
            // fourth the threshold, both 0 here; the return is the number of peaks added.
            Assert.Equal(1, PeakPick.find_peaks(9, 0, 0, 0, q.SI, gp, q));
            // Vertex offset = 0.5 × (y1 − y3) / (y1 − 2y2 + y3) = 0.5 × (1 − 2) / (1 − 6 + 2) =
            // 1/6, so the peak lies at 9 − 2.1667 = 6.8333 Hz.
            double shift = 0.5 * (1.0 - 2.0) / (1.0 - 2 * 3.0 + 2.0);      // 1/6 point toward point 3
            Assert.Equal(9.0 - (2 + shift), gp.peaks[0].freq, 9);
            // The intensity is the point's own value, 3, not the top of the parabola.
            Assert.Equal(3.0, gp.peaks[0].intensity);

            // sign: negative only finds the -4 line, auto finds both; each call appends
            gp.pp_sign = -1;
            Assert.Equal(1, PeakPick.find_peaks(9, 0, 0, 0, q.SI, gp, q));
            // The −4 value is at index 7, so 9 − 7 = 2 Hz.
            Assert.Equal(2.0, gp.peaks[1].freq, 9);
            gp.pp_sign = 0;
            // Auto finds the 3 and the −4 lines; each call appends, so the list holds 1 + 1 + 2 =
            // 4.
            Assert.Equal(2, PeakPick.find_peaks(9, 0, 0, 0, q.SI, gp, q));
            Assert.Equal(4, gp.n_peaks);

            // threshold is a fraction of the largest magnitude, noise a rise over the neighbours
            gp.n_peaks = 0;
            // Threshold 0.8 of the largest magnitude, 4, is 3.2, which only the −4 point passes.
            Assert.Equal(1, PeakPick.find_peaks(9, 0, 0, 0.8, q.SI, gp, q));
            gp.n_peaks = 0;
            gp.data_noise = 1.0;
            Assert.Equal(1, PeakPick.find_peaks(9, 0, 0.6, 0, q.SI, gp, q));
            // With data_noise 1 and noise setting 0.6, only the −4 line at 2 Hz is kept.
            Assert.Equal(2.0, gp.peaks[0].freq, 9);
        }

        [Fact]
        public void Sort_and_duplicate_and_region_deletion_keep_a_packed_descending_list()
        {
            // The view runs from 50 down to 20 Hz.
            global_par gp = new global_par { n_peaks = 4, freq1 = 50, freq2 = 20, display_mode = 0 };
            gp.peaks[0] = new peak_info { freq = 10 };
            gp.peaks[1] = new peak_info { freq = 40 };
            gp.peaks[2] = new peak_info { freq = 10 };
            gp.peaks[3] = new peak_info { freq = 60 };
            // One of the two 10 Hz peaks is removed; sort then packs and orders the list from high
            // to low and returns the new count.
            PeakPick.delete_duplicates(gp);
            gp.n_peaks = PeakPick.sort_peaks(gp.n_peaks, gp.peaks);
            Assert.Equal(new double[] { 60, 40, 10 }, Enumerable.Range(0, gp.n_peaks).Select(i => gp.peaks[i].freq));
            // delete_peaks removes the peaks inside the view, here the one at 40 Hz.
            PeakPick.delete_peaks(gp);
            gp.n_peaks = PeakPick.sort_peaks(gp.n_peaks, gp.peaks);
            Assert.Equal(new double[] { 60, 10 }, Enumerable.Range(0, gp.n_peaks).Select(i => gp.peaks[i].freq));
        }

        [Fact]
        public void Bins_hold_the_sum_mean_and_maximum_of_their_points()
        {
            // 1 Hz a point, SF 1: point i at 9 - i "ppm"
            data_par q;
            global_par gp = Rules(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, out q);
            // Runs bin_data from 9 to 0 Hz in steps of 3 into a memory stream and splits the
            // written text into lines.
            string[] Rows(int method)
            {
                using (StreamWriter sw = new StreamWriter(new MemoryStream()))
                {
                    MemoryStream ms = (MemoryStream)sw.BaseStream;
                    PeakPick.bin_data(gp.data_array, 9, 0, 3, method, q, gp.data_max, sw);
                    sw.Flush();
                    return System.Text.Encoding.UTF8.GetString(ms.ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            // Column col of every line after the header.
            double[] Column(string[] rows, int col)
            {
                return rows.Skip(1).Select(r => double.Parse(r.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[col],
                    System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            }
            // bins 9-6 and 6-3 (points 0-2 and 3-5); the last bin before the end is not written
            Assert.Equal(new[] { 28.5714, 71.4286 }, Column(Rows(0), 2));
            // Method 0 above gives the sums 1 + 2 + 3 = 6 and 4 + 5 + 6 = 15 as 6/21 and 15/21 of
            // their total, 28.5714 and 71.4286 percent; method 2 gives the means, 2 and 5.
            Assert.Equal(new[] { 2.0, 5.0 }, Column(Rows(2), 2));
            // Method 1 gives the maxima, 3 and 6, and the next column holds them over data_max 10.
            Assert.Equal(new[] { 3.0, 6.0 }, Column(Rows(1), 2));
            Assert.Equal(new[] { 0.3, 0.6 }, Column(Rows(1), 3));
        }

        [Fact]
        public void Assignments_are_parsed_a_shift_a_line_up_to_ten_and_replace_the_old_ones()
        {
            SW_main main = Ui.Main;    // a bad entry is logged to the program's scratch folder
            peak_info peak = new peak_info();
            // Type 1 fills the COSY list, one shift a line; both CRLF and LF end a line.
            PeakPick.parse_assignments("1.5\r\n2.25\r\n", peak, 1);
            Assert.Equal(2, peak.n_cosy);
            Assert.Equal(2.25, peak.cosy[1]);
            // A new call replaces the old list; after the bad entry x, the 4 is not kept either,
            // so only 3.5 remains.
            PeakPick.parse_assignments("3.5\nx\n4", peak, 1);
            Assert.Equal(1, peak.n_cosy);
            // Twelve shifts given as type 4, the HMBC list, are cut to ten, and the TOCSY list
            // stays empty.
            PeakPick.parse_assignments(string.Join("\n", Enumerable.Range(1, 12)), peak, 4);
            Assert.Equal(10, peak.n_hmbc);
            Assert.Equal(0, peak.n_tocsy);
        }
    }
}
