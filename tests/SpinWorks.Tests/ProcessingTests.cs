/*
 * Runs 1D processing end to end through the main window and then checks the numerical routines
 * underneath. Each UI test writes synthetic FIDs of decaying complex exponentials with known
 * offsets, amplitudes and phases, opens them through the window's private open method and sets the
 * toolbar. It then clicks controls by name and reads the result from the shared static state:
 * SW_main.gp holds the spectrum, and the "p" and "q" parameter sets hold the parameters. Helpers
 * turn arrays into peak positions, half-height widths, magnitude tops and wiggle ratios, so
 * assertions can be stated in Hz to within one point. Every test shares one window and its static
 * state, so some put back what they change (P.lp, gp.n_traces, raw_max).
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// 1D processing: the jobs through the Process button and the Processing menu on Bruker FIDs
    /// written by the test, then the rules underneath.
    /// </summary>
    public class ProcessingTests
    {
        const double Sfo1 = 400.13;
        const double SwPpm = 10.0;
        /// <summary>
        /// The spectral width in Hz is the width in ppm times the spectrometer frequency in MHz: 10
        /// × 400.13 = 4001.3 Hz.
        /// </summary>
        const double SwHz = SwPpm * Sfo1;

        /// <summary>Opens a data file as the program does after File > Open.</summary>
        static void Open(string path)
        {
            // The method is a non-public instance member, so it is found by reflection and invoked
            // on the running main window.
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            // Lets pending window messages run, so the opened data is in place before any
            // assertion reads it.
            Application.DoEvents();
        }

        /// <summary>
        /// Both sets are looked up by field name on every access. Tests set P directly or through
        /// the editor, then assert on Q after a processing click.
        /// </summary>
        static data_par Q => Ui.Get<data_par>("q");
        static data_par P => Ui.Get<data_par>("p");

        /// <summary>Sets the toolbar's window, LB and phasing as the user does.</summary>
        static void Toolbar(int window, double lb, int phasing)
        {
            // Indexes as the tests use them: window 0 applies no broadening, and window 1 takes LB
            // (Q.WDW then reads 1). Phasing 0 leaves the phase, 1 keeps the phase constants, and 4
            // is Auto Phase.
            Ui.Get<ToolStripComboBox>("toolBarWindow").SelectedIndex = window;
            // The invariant culture keeps the decimal point a point whatever the machine's locale.
            // GB is zeroed, so only LB broadens the line.
            Ui.Get<ToolStripTextBox>("LB_textbox").Text = lb.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Ui.Get<ToolStripTextBox>("GB_textbox").Text = "0";
            Ui.Get<ToolStripComboBox>("toolBarPhasing").SelectedIndex = phasing;
        }

        /// <summary>Frequency (Hz from the carrier) of the largest point between two frequencies.</summary>
        static double PeakHz(double[] spectrum, data_par q, double from, double to)
        {
            int best = -1;
            for (int i = 0; i < q.SI; i++)
            {
                // Point 0 is the highest frequency and each later point lies hzperpt lower. At SI
                // 8192, hzperpt is 4001.3 / 8192 ≈ 0.488 Hz.
                double f = q.offset - i * q.hzperpt;
                // Either bound may come first, so a range can be written high to low, as the tests
                // do.
                if (f > Math.Max(from, to) || f < Math.Min(from, to)) continue;
                if (best < 0 || spectrum[i] > spectrum[best]) best = i;
            }
            // The answer is quantised to whole points, which is why callers allow ±hzperpt.
            return q.offset - best * q.hzperpt;
        }

        /// <summary>Full width at half height, in Hz, of the largest line of the real spectrum.</summary>
        static double WidthHz(double[] spectrum, data_par q)
        {
            int top = 0;
            // Only the largest line is measured. The walk outward below needs it away from both
            // ends of the array.
            for (int i = 0; i < q.SI; i++) if (spectrum[i] > spectrum[top]) top = i;
            // The walk stops at the last points still above half height on each side.
            double half = spectrum[top] / 2;
            int lo = top, hi = top;
            while (spectrum[lo - 1] > half) lo--;
            while (spectrum[hi + 1] > half) hi++;
            // interpolate the crossings
            double left = lo - (spectrum[lo] - half) / (spectrum[lo] - spectrum[lo - 1]);
            // Linear interpolation between the last point above half and the first below. For
            // example, with spectrum[hi] = 0.6, spectrum[hi+1] = 0.4 and half = 0.5, the crossing
            // is at hi + 0.5.
            double right = hi + (spectrum[hi] - half) / (spectrum[hi] - spectrum[hi + 1]);
            // Converts the width from points to Hz. Sub-point accuracy matters, because the
            // broadening test checks a 5 Hz change to within 0.3 Hz.
            return (right - left) * q.hzperpt;
        }

        [Fact]
        public void Process_button_windows_transforms_and_phases_a_FID_into_lines_at_its_offsets()
        {
            // two decaying cosines; the lines must stand at their offsets within a point
            double[] fid = BrukerData.Decay(2048, SwHz, new[] { 500.0, -1200.0 }, new[] { 1e6, 5e5 }, 0.05);
            // Decay counts interleaved doubles, so 2048 values are 1024 complex points,
            // zero-filled here to SI 8192.
            Open(BrukerData.Write1D("proc_two", fid, SwPpm, Sfo1, si: 8192));
            Toolbar(1, 0.0, 1);
            Ui.Click("ProcessButton");
            global_par gp = SW_main.gp;
            Assert.Equal(8192, Q.SI);
            Assert.Equal(0, gp.display_mode);
            // Each search range holds one of the two lines, so the larger line cannot be picked
            // for the other.
            Assert.InRange(PeakHz(gp.data_array, Q, 2000, -200) - 500.0, -Q.hzperpt, Q.hzperpt);
            Assert.InRange(PeakHz(gp.data_array, Q, -200, -2000) + 1200.0, -Q.hzperpt, Q.hzperpt);
            // The width without broadening is the reference for the broadened width.
            double natural = WidthHz(gp.data_array, Q);

            // exponential broadening of 5 Hz widens the Lorentzian line by 5 Hz
            Toolbar(1, 5.0, 1);
            Ui.Click("ProcessButton");
            Assert.Equal(5.0, Q.LB);
            Assert.Equal(1, Q.WDW);
            // Exponential multiplication convolves the Lorentzian with another Lorentzian, and
            // their widths add: about 6.4 + 5 Hz.
            Assert.InRange(WidthHz(gp.data_array, Q) - natural, 4.7, 5.3);
            // the natural width of a decay of 0.05 s is 1 / (pi 0.05) Hz
            Assert.InRange(natural, 6.0, 6.8);
        }

        [Fact]
        public void Processing_FT_menu_transforms_without_window_and_zero_fills_to_SI()
        {
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { -700.0 }, new[] { 1e6 }, 0.05);
            Open(BrukerData.Write1D("proc_ft", fid, SwPpm, Sfo1, si: 4096));
            // LB is set large on purpose, so any window applied by the FT menu would show as a
            // width far above 9 Hz.
            Toolbar(1, 50.0, 0);
            Ui.Click("MenuProcessingFT");
            global_par gp = SW_main.gp;
            // The spectrum length equals SI: 1024 doubles (512 complex points) zero-filled to
            // 4096.
            Assert.Equal(4096, gp.data_array.Length);
            // 4001.3 / 4096 ≈ 0.9769 Hz per point, checked to six decimals.
            Assert.Equal(SwHz / 4096, Q.hzperpt, 6);
            Assert.InRange(PeakHz(gp.data_array, Q, 2000, -2000) + 700.0, -Q.hzperpt, Q.hzperpt);
            // no window: about the natural width of 6.4 Hz, not 50 Hz more
            Assert.InRange(WidthHz(gp.data_array, Q), 6.0, 9.0);
        }

        [Fact]
        public void Window_FT_menu_applies_the_toolbar_window_and_leaves_the_phase()
        {
            // written with a 90 degree phase: without phasing the real part is dispersive
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { 300.0 }, new[] { 1e6 }, 0.05, 90.0);
            Open(BrukerData.Write1D("proc_wft", fid, SwPpm, Sfo1, si: 4096));
            // Phasing index 1 is set, yet the WFT menu must not phase, as the dispersive check
            // below shows.
            Toolbar(1, 10.0, 1);
            Ui.Click("MenuProcessingWFT");
            global_par gp = SW_main.gp;
            Assert.Equal(10.0, Q.LB);
            // The magnitude width does not depend on phase: 6.37 Hz natural plus 10 Hz LB gives ≈
            // 16.4 Hz.
            Assert.InRange(Magnitude.Width(gp, Q) - 16.4, -0.5, 0.5);
            int top = Magnitude.Top(gp, Q);
            // At the top of a 90° turned line, the real part is nearly zero and the imaginary part
            // carries the height. This shows no phase was applied.
            Assert.True(Math.Abs(gp.data_array[top]) < 0.05 * Math.Abs(gp.i_data_array[top]));

            // Window + FT + Phase with the constants: PHC0 -90 brings the line into absorption
            P.PHC0 = -90.0;
            P.PHC1 = 0.0;
            // This menu applies the phase constants just set in P, and Q reports them afterwards.
            Ui.Click("MenuProcessingWFTPH");
            Assert.Equal(-90.0, Q.PHC0);
            AssertAbsorption(gp, Q);
        }

        [Fact]
        public void Auto_phase_undoes_a_90_degree_phase_error_written_into_the_FID()
        {
            double[] fid = BrukerData.Decay(2048, SwHz, new[] { 800.0, -300.0 }, new[] { 1e6, 6e5 }, 0.05, 90.0);
            Open(BrukerData.Write1D("proc_auto", fid, SwPpm, Sfo1, si: 4096));
            // Window + FT + Phase with the toolbar's Auto Phase
            Toolbar(1, 1.0, 4);
            Ui.Click("ProcessButton");
            // The FID was written with +90°, so the phase found must be −90° to within half a
            // degree. No first-order error was written, so PHC1 stays near 0.
            Assert.InRange(Q.PHC0, -90.5, -89.5);
            Assert.InRange(Q.PHC1, -2.0, 2.0);
            AssertAbsorption(SW_main.gp, Q);

            // and the AutoPhase soft button on a spectrum transformed without phasing
            Toolbar(1, 1.0, 0);
            Ui.Click("ProcessButton");
            // With phasing 0, no phase is applied, so the soft button below starts from zero.
            Assert.Equal(0.0, Q.PHC0);
            Ui.Click("SoftButton4");
            Assert.InRange(Q.PHC0, -90.5, -89.5);
            // The phase found is copied into P as well as Q, so a later Process keeps it.
            Assert.Equal(Q.PHC0, P.PHC0);
            AssertAbsorption(SW_main.gp, Q);
        }

        /// <summary>Largest negative excursion of the real spectrum against its largest point.</summary>
        static double Wiggles(double[] spectrum, int n)
        {
            // Both start at 0, so only negative points raise the ratio. A pure absorption line
            // scores 0, while truncation sinc lobes dip below zero.
            double max = 0, min = 0;
            for (int i = 0; i < n; i++)
            {
                max = Math.Max(max, spectrum[i]);
                min = Math.Min(min, spectrum[i]);
            }
            return -min / max;
        }

        [Fact]
        public void Forward_linear_prediction_set_in_the_editor_removes_the_truncation_wiggles()
        {
            // 128 complex points of a line that has decayed only to 0.7: strongly truncated
            double[] fid = BrukerData.Decay(256, SwHz, new[] { 400.0 }, new[] { 1e6 }, 0.1);
            // Dwell time is 1 / 4001.3 Hz ≈ 0.25 ms, so 128 points last ≈ 32 ms and the line has
            // fallen to exp(−0.032 / 0.1) ≈ 0.73 when the FID ends.
            Open(BrukerData.Write1D("proc_lp", fid, SwPpm, Sfo1, si: 2048));
            // Window 0 adds no broadening, which would otherwise hide the truncation.
            Toolbar(0, 0.0, 1);
            // The FID was written with no phase error, so zero phases keep the lines in
            // absorption.
            P.PHC0 = P.PHC1 = 0.0;
            Ui.Click("ProcessButton");
            global_par gp = SW_main.gp;
            // Before prediction, the sinc lobes reach more than 10% of the line height.
            Assert.True(Wiggles(gp.data_array, Q.SI) > 0.1);

            // Forward (5), 8 coefficients, predicted out to the full 2048 complex points
            Ui.Answer(f =>
            {
                // Ui.Answer is registered before the click that shows the dialog. The handler
                // fills the fields and closes with OK.
                ProcParameterEditor ed = (ProcParameterEditor)f;
                ed.lp_type = 5;
                ed.lp_coef = "8";
                // 3840 more doubles plus the 256 measured make 4096 doubles, the 2048 complex
                // points that td_eff reports below.
                ed.lp_pred = "3840";
                ed.lp_cutoff = "0.0001";
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("EditParButton");
            Assert.Equal(5, P.lp);
            Ui.Click("ProcessButton");
            Assert.Equal(5, Q.lp);
            Assert.Equal(4096, gp.td_eff);
            // The continued FID decays almost to zero, so the negative lobes fall under 2% of the
            // line.
            Assert.True(Wiggles(gp.data_array, Q.SI) < 0.02);
            Assert.InRange(PeakHz(gp.data_array, Q, 2000, -2000) - 400.0, -Q.hzperpt, Q.hzperpt);
            // lp is reset, so the tests that follow in the same window do not run prediction.
            P.lp = 0;
        }

        [Fact]
        public void Phase_button_shows_the_trial_phase_and_applies_it_about_the_pivot()
        {
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { 600.0 }, new[] { 1e6 }, 0.05, 90.0);
            Open(BrukerData.Write1D("proc_phase", fid, SwPpm, Sfo1, si: 2048));
            Toolbar(1, 1.0, 0);
            Ui.Click("ProcessButton");
            global_par gp = SW_main.gp;
            // Overwritten before it is used: the snapshot that matters is taken again before the
            // Cancel case.
            double[] before = (double[])gp.data_array.Clone();
            bool shown = false;
            double trial0 = 0, trial1 = 0;
            Ui.Answer(f =>
            {
                PhaseDialog d = (PhaseDialog)f;
                // the pivot starts at the line: a first order phase leaves the line as it is
                d.ph0 = -90;
                d.ph1 = 50;
                // These are captured while the dialog is open, to show that the trial phase is
                // displayed live in gp and not only applied at OK.
                shown = gp.phase_mode;
                trial0 = gp.ph0;
                trial1 = gp.ph1;
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("PhaseButton");
            Assert.True(shown);
            // phase_mode is switched off again once the dialog closes.
            Assert.False(gp.phase_mode);
            int top = Magnitude.Top(gp, Q);
            Assert.Equal(50.0, trial1);
            // ph0 is moved to the pivot at the line, so the line keeps −90°. For a top at a
            // quarter of SI, trial0 = −90 − 50 × 0.25 = −102.5.
            Assert.Equal(-90.0 - 50.0 * top / Q.SI, trial0, 0.1);
            Assert.Equal(trial0, Q.PHC0, 6);
            Assert.Equal(50.0, Q.PHC1, 6);
            AssertAbsorption(gp, Q);

            // Cancel leaves the spectrum alone
            before = (double[])gp.data_array.Clone();
            Ui.Answer(f =>
            {
                ((PhaseDialog)f).ph0 = 45;
                f.DialogResult = DialogResult.Cancel;
            });
            Ui.Click("PhaseButton");
            // Cancel restores the data point for point and leaves the stored PHC1 at 50.
            Assert.Equal(before, gp.data_array);
            Assert.Equal(50.0, Q.PHC1, 6);
        }

        [Fact]
        public void Processing_parameters_editor_shows_and_sets_the_parameters_and_reports_an_empty_field()
        {
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { 600.0 }, new[] { 1e6 });
            Open(BrukerData.Write1D("proc_edit", fid, SwPpm, Sfo1, si: 2048));
            Toolbar(1, 2.0, 1);
            // Start values of −1 and null mean an assertion fails if the dialog never showed.
            int shown_size = -1;
            string shown_lb = null, message = null;
            Ui.Answer(f =>
            {
                ProcParameterEditor ed = (ProcParameterEditor)f;
                // The size field is an index over powers of two: 5 gives 2048 and 6 gives 4096, as
                // the assertions show.
                shown_size = ed.size;
                shown_lb = ed.lb;
                ed.size = 6;
                ed.window = 4;
                ed.ssb = "90";
                ed.phasing = 1;
                ed.ph0 = "30";
                ed.ph1 = "-10";
                ed.fpcor = "1.0";
                ed.left_shift = "2";
                ed.filter_type = 1;
                ed.filter_points = "8";
                ed.lp_type = 3;
                ed.lp_coef = "16";
                ed.lp_input = "200";
                ed.lp_pred = "4";
                ed.lb_f1 = "2.5";
                ed.window_f1 = 1;
                // the mistake: LB left empty
                ed.lb = "";
                // This second handler answers the message box raised while the editor's OK is
                // processed. It is registered inside the first handler, before the OK.
                Ui.Answer(m =>
                {
                    message = Texts(m);
                    m.Close();
                });
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuEditProcessingParameters");
            Assert.Equal(5, shown_size);            // 2048 points
            Assert.Equal("2.000", shown_lb);
            // The message carries the .NET format error text for the empty LB field.
            Assert.Contains("Input string was not in a correct format", message);
            // The bad LB keeps its old value, while every other field is still applied, as the
            // assertions that follow check.
            Assert.Equal(2.0, P.LB);                // kept
            Assert.Equal("2.000", Ui.Get<ToolStripTextBox>("LB_textbox").Text);
            // Size index 6 becomes SI 4096.
            Assert.Equal(4096, P.SI);
            Assert.Equal(4, P.WDW);
            Assert.Equal(4, Ui.Get<ToolStripComboBox>("toolBarWindow").SelectedIndex);
            Assert.Equal(90.0, P.ssb);
            Assert.Equal(1, Ui.Get<ToolStripComboBox>("toolBarPhasing").SelectedIndex);
            Assert.Equal(30.0, P.PHC0);
            Assert.Equal(-10.0, P.PHC1);
            Assert.Equal(1.0, P.fcor);
            Assert.Equal(2, P.left_shift);
            Assert.Equal(1, P.filter_type);
            Assert.Equal(8, P.filter_points);
            Assert.Equal(3, P.lp);
            Assert.Equal(16, P.lp_coef);
            Assert.Equal(200, P.lp_input);
            Assert.Equal(4, P.lp_pred);
            // F1 LB and window go into the separate p_f1 parameter set, not p.
            Assert.Equal(2.5, Ui.Get<data_par>("p_f1").LB);
            Assert.Equal(1, Ui.Get<data_par>("p_f1").WDW);

            // the process button uses them
            Ui.Click("ProcessButton");
            // Process copies the edited P into Q, so the new size, window, phase, filter and
            // prediction all take effect.
            Assert.Equal(4096, Q.SI);
            Assert.Equal(4, Q.WDW);
            Assert.Equal(90.0, Q.ssb);
            Assert.Equal(30.0, Q.PHC0);
            Assert.Equal(1, Q.filter_type);
            Assert.Equal(3, Q.lp);
        }

        /// <summary>The text of a message box (Mono's draws it from a private field).</summary>
        static string Texts(Form box)
        {
            // When the field is absent, the form's own Text is used instead.
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return text == null ? box.Text : (string)text.GetValue(box);
        }

        [Fact]
        public void Reverse_and_Hilbert_transform_menus_turn_the_spectrum_and_rebuild_its_imaginary_part()
        {
            double[] fid = BrukerData.Decay(2048, SwHz, new[] { 600.0, -900.0 }, new[] { 1e6, 4e5 }, 0.05);
            Open(BrukerData.Write1D("proc_rev", fid, SwPpm, Sfo1, si: 2048));
            Toolbar(1, 1.0, 1);
            Ui.Click("ProcessButton");
            global_par gp = SW_main.gp;
            double[] re = (double[])gp.data_array.Clone();
            double[] im = (double[])gp.i_data_array.Clone();
            int n = Q.SI;

            // Reverse mirrors both real and imaginary parts: point i takes point n − 1 − i.
            // Running it twice restores the spectrum exactly.
            Ui.Click("MenuProcessingReverse1D");
            for (int i = 0; i < n; i++)
            {
                Assert.Equal(re[n - 1 - i], gp.data_array[i]);
                Assert.Equal(im[n - 1 - i], gp.i_data_array[i]);
            }
            Ui.Click("MenuProcessingReverse1D");
            Assert.Equal(re, gp.data_array);

            // the imaginary part comes back from the real part alone
            Array.Clear(gp.i_data_array, 0, n);
            // Clearing the imaginary part first shows that the Hilbert transform rebuilds it from
            // the real part alone.
            Ui.Click("MenuProcessingHT");
            double err = 0, size = 0;
            // Only the middle three quarters are compared, points 256 to 1791 for n = 2048. The
            // error is judged against the largest imaginary value there.
            for (int i = n / 8; i < 7 * n / 8; i++)
            {
                err = Math.Max(err, Math.Abs(gp.i_data_array[i] - im[i]));
                size = Math.Max(size, Math.Abs(im[i]));
            }
            Assert.True(err < 0.05 * size, "Hilbert transform: " + err / size);
        }

        [Fact]
        public void Time_domain_filters_take_out_the_line_at_the_carrier_and_keep_the_others()
        {
            int np = 1024;
            for (int type = 1; type <= 3; type++)
            {
                // a broad line at the carrier, a line at 120 of 1024 points from it
                double[] buffer = new double[2 * np];
                // The carrier is a zero-frequency term five times as strong as the line, and both
                // decay over 300 points.
                for (int k = 0; k < np; k++)
                {
                    double carrier = 5.0 * Math.Exp(-k / 300.0);
                    double line = Math.Exp(-k / 300.0);
                    // The line sits at 120 / 1024 of the sampling rate, written as cos and sin
                    // into the interleaved real and imaginary slots.
                    buffer[2 * k] = carrier + line * Math.Cos(2 * Math.PI * 120 * k / np);
                    buffer[2 * k + 1] = line * Math.Sin(2 * Math.PI * 120 * k / np);
                }
                // The filter works in place over all 2 × np doubles of the interleaved buffer.
                filter.do_filter(type, 0, 2 * np, buffer);
                Fft.fft(buffer, np, -1);
                // point j of the transform holds the frequency j / np of the sampling rate
                double at_carrier = Math.Sqrt(buffer[0] * buffer[0] + buffer[1] * buffer[1]);
                // Complex point 120 is stored at doubles 240 and 241.
                double at_line = Math.Sqrt(buffer[240] * buffer[240] + buffer[241] * buffer[241]);
                // Unfiltered, the carrier peak would be 5 × Σexp(−k/300) ≈ 5 × 290. The filter
                // must cut it below 75.
                Assert.True(at_carrier < 0.05 * 5 * 300, "filter " + type + " leaves the carrier line");
                // The unfiltered line height is about 290, or 0.97 of 300. The filter may change
                // it by only a little.
                Assert.InRange(at_line / 300, 0.8, 1.1);
            }
            // type 0 leaves the data
            double[] same = { 1, 2, 3, 4 };
            // Type 0 must leave the buffer untouched.
            filter.do_filter(0, 4, 4, same);
            Assert.Equal(new double[] { 1, 2, 3, 4 }, same);
        }

        [Fact]
        public void Process_series_of_ExNo_processes_and_saves_every_experiment_with_the_current_parameters()
        {
            // experiments 1, 2 and 3 of one data set, of growing amplitude
            string first = null;
            for (int expno = 1; expno <= 3; expno++)
            {
                // Amplitudes 1e5, 2e5 and 3e5, so saved heights should stand in the ratio 1 : 2 :
                // 3.
                double[] fid = BrukerData.Decay(1024, SwHz, new[] { 500.0 }, new[] { expno * 1e5 }, 0.05);
                string path = BrukerData.Write1D("proc_exno", fid, SwPpm, Sfo1, si: 1024, expno: expno);
                // Only the first experiment is opened, and the series command processes the rest.
                if (expno == 1) first = path;
            }
            Open(first);
            Toolbar(1, 2.0, 1);
            Ui.Click("ProcessButton");
            Ui.Click("MenuProcessingBrukerExNo");
            // The status bar reports how many experiments were processed.
            Assert.Equal("3 spectra processed", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);
            double[] height = new double[4];
            for (int expno = 1; expno <= 3; expno++)
            {
                // Experiments are sibling folders: the parent of the first experiment's folder,
                // then the experiment number.
                string dir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(first)), expno.ToString());
                byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(dir, "1D_real"));
                // The saved real spectrum is SI doubles of 8 bytes: 1024 × 8.
                Assert.Equal(1024 * 8, bytes.Length);
                for (int i = 0; i < 1024; i++) height[expno] = Math.Max(height[expno], BitConverter.ToDouble(bytes, 8 * i));
                // saved with the window of the current experiment
                Assert.Contains("lb= 2.0", System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "1D_par")));
            }
            // Heights follow the written amplitudes, so the same window and scaling were applied
            // to every experiment.
            Assert.Equal(2.0, height[2] / height[1], 2);
            Assert.Equal(3.0, height[3] / height[1], 2);
            // back at the experiment it was started from
            Assert.Equal(System.IO.Path.GetDirectoryName(first) + System.IO.Path.DirectorySeparatorChar, Q.data_folder);
        }

        /// <summary>
        /// A Varian (Agilent) 1D data set of several blocks: procpar and a big-endian fid of
        /// 32-bit integers, each block behind its own header. Returns the fid's path.
        /// </summary>
        static string WriteVarian(string name, double[][] blocks, double sw_hz, double sfrq)
        {
            string dir = BrukerData.Experiment(name);
            // np counts the interleaved doubles of one block.
            int np = blocks[0].Length;
            using (System.IO.StreamWriter w = new System.IO.StreamWriter(System.IO.Path.Combine(dir, "procpar")))
            {
                foreach (string[] par in new[] {
                    new[] { "sfrq", sfrq.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                    new[] { "np", np.ToString() }, new[] { "fn", np.ToString() },
                    new[] { "sw", sw_hz.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                    new[] { "rfl", (sw_hz / 2).ToString(System.Globalization.CultureInfo.InvariantCulture) },
                    new[] { "rfp", "0" }, new[] { "ct", "8" }, new[] { "seqfil", "\"s2pul\"" } })
                {
                    // Each parameter is written as three lines: the name with its attribute
                    // fields, the value line "1 value", and a closing "0".
                    w.WriteLine(par[0] + " 1 1 0 0 0 2 1 0 1 64");
                    w.WriteLine("1 " + par[1]);
                    w.WriteLine("0");
                }
            }
            string fid = System.IO.Path.Combine(dir, "fid");
            using (System.IO.BinaryWriter w = new System.IO.BinaryWriter(System.IO.File.Create(fid)))
            {
                // BitConverter gives host byte order. Reversing gives big-endian on a
                // little-endian machine.
                Action<int> int32 = v => { byte[] b = BitConverter.GetBytes(v); Array.Reverse(b); w.Write(b); };
                Action<short> int16 = v => { byte[] b = BitConverter.GetBytes(v); Array.Reverse(b); w.Write(b); };
                // file header: nblocks, ntraces, np, ebytes, tbytes, bbytes, vers_id, status, nbheaders
                int32(blocks.Length); int32(1); int32(np); int32(4); int32(4 * np); int32(4 * np + 28);
                int16(0); int16(0x45); int32(1);
                // bbytes above is the block data plus a 28-byte block header: 2 + 2 + 2 + 2 + 4 +
                // 16 = 28.
                for (int b = 0; b < blocks.Length; b++)
                {
                    // block header: scale, status (data, 32-bit integers), index, mode, ctcount, 4 floats
                    int16(0); int16(0x05); int16((short)(b + 1)); int16(0); int32(8);
                    for (int k = 0; k < 4; k++) int32(0);
                    // Values are rounded to 32-bit integers, and amplitudes up to 3e5 fit with
                    // room to spare.
                    foreach (double v in blocks[b]) int32((int)Math.Round(v));
                }
            }
            return fid;
        }

        [Fact]
        public void Process_array_Varian_stacks_every_block_of_the_array()
        {
            double[][] blocks = new double[3][];
            for (int b = 0; b < 3; b++) blocks[b] = BrukerData.Decay(1024, SwHz, new[] { 700.0 }, new[] { (b + 1) * 1e5 }, 0.05);
            // a new data set is read from its first block (global_par leaves vblock at 0)
            Assert.NotNull(Ui.Main);
            // vblock is set to 1 before opening, so the test can see whether a newly read data set
            // returns to its first block.
            SW_main.gp.vblock = 1;
            Open(WriteVarian("proc_varian", blocks, SwHz, Sfo1));
            // The block count from the file header reaches Q.
            Assert.Equal(3, Q.nblocks);
            Toolbar(1, 1.0, 1);
            Ui.Click("MenuProcessingProcessArrayVarian");
            global_par gp = SW_main.gp;
            // One stacked trace is made for each of the three blocks.
            Assert.Equal(3, gp.n_traces);
            double[] height = new double[3];
            for (int t = 0; t < 3; t++)
            {
                // Each trace is a full spectrum of SI points.
                Assert.Equal(Q.SI, gp.stack_trace[t].data.Length);
                foreach (double v in gp.stack_trace[t].data) height[t] = Math.Max(height[t], v);
            }
            // Block amplitudes of 1e5, 2e5 and 3e5 give height ratios of 2 and 3, to two decimals.
            Assert.Equal(2.0, height[1] / height[0], 2);
            Assert.Equal(3.0, height[2] / height[0], 2);
            // the display is left at block 1
            Assert.Equal(1, gp.vblock);
            // The displayed spectrum's scan value matches the first trace's maximum, so the
            // display shows block 1.
            Assert.Equal(height[0], util.dscan(gp.data_array, Q.SI, 0, Q.SI), 6);
            // Clears the stack, so later tests in the shared state do not show traces.
            gp.n_traces = 0;
        }

        /// <summary>
        /// A spectrum of Lorentzian lines (absorption real, dispersion imaginary) at the given
        /// points, width w points, turned by -(ph0 + i / n * ph1) degrees.
        /// </summary>
        static global_par Lines(int n, double[] at, double[] height, double w, double ph0, double ph1)
        {
            global_par gp = new global_par { data_array = new double[n], i_data_array = new double[n] };
            for (int i = 0; i < n; i++)
            {
                double re = 0, im = 0;
                for (int k = 0; k < at.Length; k++)
                {
                    // x is the distance from the line centre in widths: absorption is 1/(1 + x²)
                    // and dispersion is x/(1 + x²).
                    double x = (i - at[k]) / w;
                    re += height[k] / (1 + x * x);
                    im += height[k] * x / (1 + x * x);
                }
                // The angle grows linearly across the spectrum. At i = n/2 with ph0 130 and ph1
                // 60, the line is turned by −160°.
                double phi = -(ph0 + (double)i / n * ph1) * Math.PI / 180;
                // This is a complex rotation of (re, im) by phi, so phasing by +ph0 and +ph1
                // brings it back.
                gp.data_array[i] = re * Math.Cos(phi) - im * Math.Sin(phi);
                gp.i_data_array[i] = im * Math.Cos(phi) + re * Math.Sin(phi);
            }
            return gp;
        }

        [Fact]
        public void Both_auto_phase_methods_find_zero_and_first_order_errors()
        {
            // The error pairs cover a large zero-order error with first order, negative errors,
            // and 170° with no first order.
            foreach (double[] err in new[] { new[] { 130.0, 60.0 }, new[] { -45.0, -90.0 }, new[] { 170.0, 0.0 } })
            {
                global_par gp = Lines(4096, new[] { 500.0, 1300.0, 2100.0, 3500.0 }, new[] { 1.0, 0.6, 0.8, 0.4 }, 4.0, err[0], err[1]);
                // Fresh parameter sets are used, with only SI given, so nothing from the window's
                // state takes part.
                data_par p = new data_par(), q = new data_par { SI = 4096 };
                // the entropy method comes close, the peak by peak one refines it, as Auto Phase
                // runs them at high field
                auto_phase.do_auto_phase(gp, p, q);
                // After the first method, ±2° zero order and ±5° first order are allowed. The
                // second method must narrow this to ±0.2° and ±0.3°.
                Assert.InRange(q.PHC0 - err[0], -2.0, 2.0);
                Assert.InRange(q.PHC1 - err[1], -5.0, 5.0);
                auto_phase.do_auto_phase_2(gp, p, q);
                Assert.InRange(q.PHC0 - err[0], -0.2, 0.2);
                Assert.InRange(q.PHC1 - err[1], -0.3, 0.3);
                // The first-order result is written to p as well as q.
                Assert.Equal(q.PHC1, p.PHC1);
            }
        }

        [Fact]
        public void Real_and_complex_SVD_reconstruct_the_matrix_with_orthonormal_vectors()
        {
            // A fixed seed keeps the matrices the same on every run.
            Random rnd = new Random(7);
            int m = 9, n = 5;
            double[,] a = new double[m, n], u = new double[m, n], v = new double[n, n];
            Complex[,] x = new Complex[m + 1, n], cu = new Complex[m + 1, n], cv = new Complex[n, n];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                {
                    a[i, j] = u[i, j] = rnd.NextDouble() - 0.5;
                    x[i, j] = new Complex(rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5);
                    // cu starts as a copy of x because the complex routine overwrites its input
                    // with the left vectors.
                    cu[i, j] = new Complex(x[i, j].r, x[i, j].i);
                }
            // the last column a copy of the first: rank n - 1
            for (int i = 0; i < m; i++) a[i, n - 1] = u[i, n - 1] = a[i, 0];
            double[] s = new double[n];
            // svd works in place: u goes in as the matrix and comes out as the left singular
            // vectors, with v and s filled.
            Assert.True(Svd.svd(u, v, s, m, n));
            Complex[] cs = new Complex[n], e = new Complex[n + 1];
            for (int j = 0; j < n; j++) { cs[j] = new Complex(0, 0); for (int k = 0; k < n; k++) cv[j, k] = new Complex(0, 0); }
            // u is also the input, as the linear prediction passes it
            Assert.True(Csvd.csvdc_cs_split(cu, m, n, cs, e, cu, cv, 21, 0.0));
            // Singular values must come out in descending order for both routines.
            for (int j = 1; j < n; j++)
            {
                Assert.True(s[j] <= s[j - 1]);
                Assert.True(cs[j].r <= cs[j - 1].r);
            }
            // The duplicated column makes the last singular value zero to ten decimals.
            Assert.Equal(0.0, s[n - 1], 10);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                {
                    double r = 0;
                    Complex c = new Complex(0, 0);
                    for (int k = 0; k < n; k++)
                    {
                        r += u[i, k] * s[k] * v[j, k];
                        // The reconstruction is U S Vᴴ, so each v entry is conjugated.
                        c = c + cu[i, k] * new Complex(cs[k].r, 0) * new Complex(cv[j, k].r, -cv[j, k].i);
                    }
                    Assert.Equal(a[i, j], r, 10);
                    Assert.Equal(x[i, j].r, c.r, 10);
                    Assert.Equal(x[i, j].i, c.i, 10);
                }
            // Checks that the columns of V, and of the complex U, are orthonormal: the Hermitian
            // products give the identity with zero imaginary part.
            for (int j = 0; j < n; j++)
                for (int k = 0; k < n; k++)
                {
                    double vv = 0, vr = 0, vi = 0, ur = 0, ui = 0;
                    for (int i = 0; i < n; i++)
                    {
                        vv += v[i, j] * v[i, k];
                        vr += cv[i, j].r * cv[i, k].r + cv[i, j].i * cv[i, k].i;
                        vi += cv[i, j].r * cv[i, k].i - cv[i, j].i * cv[i, k].r;
                    }
                    for (int i = 0; i < m; i++)
                    {
                        ur += cu[i, j].r * cu[i, k].r + cu[i, j].i * cu[i, k].i;
                        ui += cu[i, j].r * cu[i, k].i - cu[i, j].i * cu[i, k].r;
                    }
                    Assert.Equal(j == k ? 1.0 : 0.0, vv, 10);
                    Assert.Equal(j == k ? 1.0 : 0.0, vr, 10);
                    Assert.Equal(0.0, vi, 10);
                    Assert.Equal(j == k ? 1.0 : 0.0, ur, 10);
                    Assert.Equal(0.0, ui, 10);
                }

            // the fit solves the least squares problem: a consistent right side is met exactly
            double[] coef = new double[n], b = new double[m];
            // b is 2 × column 1 − column 2, which lies in the column space, so the least squares
            // fit can reproduce it exactly despite the zero singular value.
            for (int i = 0; i < m; i++) b[i] = 2 * a[i, 1] - a[i, 2];
            Svd.svd_fit(u, v, s, coef, b, 1e-10, m, n);
            for (int i = 0; i < m; i++)
            {
                double r = 0;
                for (int j = 0; j < n; j++) r += a[i, j] * coef[j];
                Assert.Equal(b[i], r, 10);
            }
        }

        [Fact]
        public void Linear_prediction_continues_a_pure_exponential_forward_and_backward()
        {
            // backward, on the interleaved real values of a decaying complex exponential
            int td = 256;
            double[] data = new double[td], exact = new double[td];
            // 128 complex points are stored interleaved as 256 doubles. The exact copy is kept for
            // comparison.
            for (int k = 0; k < td / 2; k++)
            {
                double amp = Math.Exp(-k / 40.0);
                exact[2 * k] = data[2 * k] = amp * Math.Cos(0.3 * k);
                exact[2 * k + 1] = data[2 * k + 1] = amp * Math.Sin(0.3 * k);
            }
            // The first 8 doubles (4 complex points) are zeroed, and backward prediction must
            // restore them.
            for (int k = 0; k < 8; k++) data[k] = 0.0;
            lp_cs.lp_back(data, 8, 100, 8, 1e-8);
            // Every point, including the rebuilt ones, must match to 1e−8.
            for (int k = 0; k < td; k++) Assert.Equal(exact[k], data[k], 1e-8);

            // forward (Zhu-Bax), complex: 64 points continued to 200
            SW_main.gp = SW_main.gp ?? new global_par();
            // Zhu_Bax_lp uses the shared gp's raw_max, so gp is created if needed and raw_max is
            // set to 1 and then put back.
            double raw_max = SW_main.gp.raw_max;
            SW_main.gp.raw_max = 1.0;
            Complex[] x = new Complex[200];
            // Only the first 64 points are known, and the 136 after them are left zero for the
            // prediction to fill.
            for (int k = 0; k < 200; k++) x[k] = new Complex(k < 64 ? Math.Exp(-k / 30.0) * Math.Cos(0.7 * k) : 0, k < 64 ? Math.Exp(-k / 30.0) * Math.Sin(0.7 * k) : 0);
            // A single damped complex exponential obeys a one-term recursion, so 6 coefficients
            // continue it exactly over the 136 points.
            Assert.True(lp_cs.Zhu_Bax_lp(x, 64, 6, 136, 1e-6));
            SW_main.gp.raw_max = raw_max;
            for (int k = 64; k < 200; k++)
            {
                Assert.Equal(Math.Exp(-k / 30.0) * Math.Cos(0.7 * k), x[k].r, 1e-6);
                Assert.Equal(Math.Exp(-k / 30.0) * Math.Sin(0.7 * k), x[k].i, 1e-6);
            }
        }

        /// <summary>The real part at the top of the largest line is all of its magnitude.</summary>
        static void AssertAbsorption(global_par gp, data_par q)
        {
            int top = Magnitude.Top(gp, q);
            double m = Math.Sqrt(gp.data_array[top] * gp.data_array[top] + gp.i_data_array[top] * gp.i_data_array[top]);
            // A real part above 0.995 of the magnitude means the phase at the top is within
            // acos(0.995) ≈ 5.7°.
            Assert.True(gp.data_array[top] > 0.995 * m, "the line is not in absorption");
        }

        /// <summary>Where the magnitude of the spectrum peaks, and its width.</summary>
        static class Magnitude
        {
            public static double[] Of(global_par gp, data_par q)
            {
                // The magnitude √(re² + im²) does not depend on phase, so the top and width found
                // from it are the same before and after phasing.
                double[] m = new double[q.SI];
                for (int i = 0; i < q.SI; i++)
                    m[i] = Math.Sqrt(gp.data_array[i] * gp.data_array[i] + gp.i_data_array[i] * gp.i_data_array[i]);
                return m;
            }

            public static int Top(global_par gp, data_par q)
            {
                double[] m = Of(gp, q);
                int top = 0;
                // On a tie, the first point wins.
                for (int i = 0; i < q.SI; i++) if (m[i] > m[top]) top = i;
                return top;
            }

            /// <summary>Width of the magnitude line at 1 / sqrt(2) height is that of the absorption at half height.</summary>
            public static double Width(global_par gp, data_par q)
            {
                // The squared magnitude of a Lorentzian is h²/(1 + x²), itself a Lorentzian of the
                // same width. Half of its height is where the magnitude is 1/√2 of its peak.
                double[] m = Of(gp, q);
                double[] sq = new double[q.SI];
                for (int i = 0; i < q.SI; i++) sq[i] = m[i] * m[i];
                return WidthHz(sq, q);
            }
        }
    }
}
