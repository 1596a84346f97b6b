/*
 * Tests deconvolution end to end through the user interface, then tests the lineshape and
 * optimisers directly. The first three tests write a two-line spectrum with PeakTests.Spectrum and
 * work through menu items, the DeconDialog panel and the DeconPeaksDialog. They compare the fitted
 * lines with values worked out from the FID: the line frequencies, the width 1/(pi T2) and the
 * height from Height. These tests read and change the program's shared global_par and data_par
 * through gp and q, so each one starts by making its own spectrum. The last two tests build a
 * 512-point axis and their own global_par, and call DeconUtil.genspec and the optimize_ methods
 * with no user interface.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Deconvolution: the Simulation menu's deconvolution items and the interactive panel, then
    /// the rules underneath (DeconUtil's lineshape and optimisers).
    /// </summary>
    public class DeconTests
    {
        /// <summary>
        /// Spectrometer frequency in MHz, so ppm times SF gives Hz: 1.30 ppm is 520.17 Hz and 1.25
        /// ppm is 500.16 Hz.
        /// </summary>
        const double SF = 400.13;
        /// <summary>
        /// With T2 = 0.04 s the full width at half height is 1 / (pi 0.04), about 7.96 Hz, well
        /// under the 20 Hz between the lines.
        /// </summary>
        const double T2 = 0.04;                          // decay time of both lines, s
        static readonly double[] Ppm = { 1.30, 1.25 };   // 20 Hz apart
        static readonly double[] Amplitudes = { 0.6e6, 1.0e6 };

        /// <summary>
        /// Both getters read the running program's state on every use, so values seen here follow
        /// each menu click.
        /// </summary>
        static global_par gp { get { return SW_main.gp; } }
        static data_par q { get { return Ui.Get<data_par>("q"); } }

        /// <summary>The full width at half height of the lines, 1 / (pi T2) Hz.</summary>
        static readonly double Width = 1.0 / (Math.PI * T2);

        /// <summary>
        /// The height of a line of the given FID amplitude after FT: the sum of its 1024 decaying
        /// points, the first taken at half.
        /// </summary>
        static double Height(double amplitude)
        {
            // r is the decay over one point, taking a dwell of 1/(10 SF) s: 10 SF T2 is about
            // 160.05, so r is about 0.99377, and the geometric sum of 1024 points less the halved
            // first one comes to about 159.8 times the amplitude.
            double r = Math.Exp(-1.0 / (10.0 * SF * T2));
            return amplitude * ((1 - Math.Pow(r, 1024)) / (1 - r) - 0.5);
        }

        /// <summary>
        /// From the program's start, the spectrum of two overlapping Lorentzian lines (written as
        /// a FID and transformed), deconvolution mode, the view on the lines, the peaks picked
        /// and copied to the deconvolution list.
        /// </summary>
        static string Picked(string name)
        {
            // The lines go in at their ppm and share the decay time T2, so the fit has a known
            // answer.
            string folder = PeakTests.Spectrum(Ppm, Amplitudes, name, T2);
            Ui.Click("MenuSimulationDECON");
            // The view runs from 1.6 ppm (640.2 Hz) down to 0.95 ppm (380.1 Hz), with freq1 the
            // higher end, which takes in both lines.
            gp.freq1 = 1.6 * SF;
            gp.freq2 = 0.95 * SF;
            // Picking works on this view; the copy then seeds the deconvolution list that the
            // later tests assert on.
            Ui.Click("MenuPeakPickPP");
            Ui.Click("MenuSimulationCopyPicked");
            return folder;
        }

        static DeconDialog Panel()
        {
            Ui.Click("MenuSimulationDeconPanel");
            // The newest DeconDialog is the one this menu click opened.
            return Application.OpenForms.OfType<DeconDialog>().Last();
        }

        static void Press(DeconDialog dialog, string button)
        {
            Ui.Get<Button>(dialog, button).PerformClick();
            // Lets the window messages raised by the click run before the test reads the state.
            Application.DoEvents();
        }

        [Fact]
        public void Picked_peaks_copied_to_the_list_are_fitted_by_the_panels_optimise_all()
        {
            Picked("decon_fit");
            Assert.Equal((int)sim_types.DECON_MODE, SW_main.sp.calc_mode);
            Assert.Equal(2, gp.n_decon_peaks);
            Assert.Equal(1.0, gp.decon_peaks[0].width);
            Assert.Equal(gp.calc_scale, gp.expt_scale);
            // The misfit of the starting guess (width 1 Hz), kept so the optimised misfit can be
            // compared with it.
            double rms = util.rms_dev(gp.freq1, gp.freq2, gp, q, false);

            DeconDialog dialog = Panel();
            // Eight rounds of the panel's optimise-all, each refining every line in the list.
            for (int i = 0; i < 8; i++) Press(dialog, "OptimizeButton");
            for (int n = 0; n < 2; n++)
            {
                // A tolerance of 0.0002 ppm is about 0.08 Hz at 400.13 MHz.
                Assert.InRange(gp.decon_peaks[n].freq / SF, Ppm[n] - 0.0002, Ppm[n] + 0.0002);
                Assert.InRange(gp.decon_peaks[n].width / Width, 0.98, 1.02);
                Assert.InRange(gp.decon_peaks[n].intensity / Height(Amplitudes[n]), 0.98, 1.02);
            }
            // The fit must cut the rms deviation over the view to under a fiftieth of its start.
            Assert.True(util.rms_dev(gp.freq1, gp.freq2, gp, q, false) < rms / 50);
            // The panel shows the same rms as util.rms_dev, with five decimals in the program's
            // number format.
            Assert.Equal(dialog.rms, string.Format(SW_main.num_format, "{0:F5}", util.rms_dev(gp.freq1, gp.freq2, gp, q, false)));
            dialog.Close();
        }

        [Fact]
        public void Panel_buttons_step_the_current_line_and_apply_list_dump_stack_and_rescale()
        {
            string folder = Picked("decon_panel");
            DeconDialog dialog = Panel();
            peak_info first = gp.decon_peaks[0];
            double freq = first.freq, amp = first.intensity, width = first.width;
            Press(dialog, "FreqPlusButton");
            // The frequency step is 1/400 of the view: (640.2 - 380.1) / 400, about 0.65 Hz.
            Assert.Equal(freq + (gp.freq1 - gp.freq2) / 400.0, first.freq, 9);
            Press(dialog, "FreqMinusButton");
            Assert.Equal(freq, first.freq, 9);
            Press(dialog, "AmplitudeMinusButton");
            // Amplitude steps are by a factor of 1.02 and width steps by 1.05, so a minus undoes a
            // plus exactly.
            Assert.Equal(amp / 1.02, first.intensity, 6);
            Press(dialog, "WidthPlusButton");
            Assert.Equal(width * 1.05, first.width, 9);
            Press(dialog, "GaussPlusButton");
            Assert.Equal(5.0, first.gauss);
            // Each button recalculates the spectrum, so the calculated point under the line equals
            // the hand-worked sum of all lines there.
            Assert.Equal(DeconUtil_line(first, gp, q), gp.calc_array[util.freq_to_index(first.freq, q)], 6);

            // the second line, its width typed as text and then as a number
            Ui.Get<NumericUpDown>(dialog, "IndexUpDown").Value = 2;
            // The index is one-based: 2 selects decon_peaks[1], and the panel shows its frequency
            // in ppm to three decimals.
            Assert.Equal(string.Format(SW_main.num_format, "{0:F3}", gp.decon_peaks[1].freq / SF), dialog.frequency);
            dialog.width = "wide";
            // A width that will not parse brings up a message box; the width stays unset until a
            // number is applied.
            PeakTests.CloseModal(() => Press(dialog, "ApplyButton"));
            Assert.Contains("Error converting width value", PeakTests.LastLogged());
            dialog.width = "4.5";
            Press(dialog, "ApplyButton");
            Assert.Equal(4.5, gp.decon_peaks[1].width);

            Press(dialog, "StackButton");
            Assert.Equal(2, gp.n_traces);
            // Stacking writes one trace per line, so trace 1 holds the second line alone and peaks
            // at its intensity.
            Assert.Equal(gp.decon_peaks[1].intensity, gp.stack_trace[1].data[util.freq_to_index(gp.decon_peaks[1].freq, q)], 6);
            PeakTests.CloseModal(() => Press(dialog, "ListButton"));
            // peaks.txt holds four lines besides one per deconvolution line.
            Assert.Equal(4 + 2, File.ReadAllLines(folder + Path.DirectorySeparatorChar + "peaks.txt").Length);
            Press(dialog, "DumpButton");
            Assert.True(File.Exists(folder + "decon_peak_2.txt"));
            // decon_peaks.txt has two lines and then one per point of the view, inclusive; freq1
            // is the higher frequency, so it has the lower index.
            Assert.Equal(2 + util.freq_to_index(gp.freq2, q) - util.freq_to_index(gp.freq1, q) + 1,
                File.ReadAllLines(folder + "decon_peaks.txt").Length);
            gp.calc_scale = 1.0;
            // Rescale takes calc_scale back to the experimental scale after it was set to 1.
            Press(dialog, "RescaleButton");
            Assert.Equal(gp.expt_scale, gp.calc_scale);
            dialog.Close();
            // Clears the stacked traces so they are not left on the shared parameters.
            gp.n_traces = 0;
        }

        /// <summary>The sum of the lines at a peak's frequency, each worked out by hand.</summary>
        static double DeconUtil_line(peak_info peak, global_par gp, data_par q)
        {
            // f is the frequency of the point nearest the peak, not the peak's own frequency, so
            // the sum matches the point that calc_array holds.
            double f = q.offset - util.freq_to_index(peak.freq, q) * q.hzperpt, sum = 0.0;
            for (int j = 0; j < gp.n_decon_peaks; j++)
            {
                peak_info p = gp.decon_peaks[j];
                // x2 is 1 at half the width from the centre, where both 1/(1 + x2) and 2^-x2 give
                // one half; g is the Gaussian percentage as a fraction.
                double x2 = 4 * Math.Pow((f - p.freq) / p.width, 2), g = p.gauss / 100;
                sum += p.intensity * ((1 - g) / (1 + x2) + g * Math.Pow(2, -x2));
            }
            return sum;
        }

        [Fact]
        public void Edit_deconvolution_peaks_replaces_the_list_sorted_and_runs_the_deconvolution()
        {
            PeakTests.Spectrum(Ppm, Amplitudes, "decon_edit", T2);
            Ui.Click("MenuSimulationDECON");
            // Invariant culture keeps a dot as the decimal mark, whatever the machine's settings.
            string w = Width.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            // The rows go in with rising frequency and a non-numeric width on the second, so the
            // test checks both the rejection and the sorting.
            string[][] rows =
            {
                new[] { "1.250", Height(1.0e6).ToString("F0", System.Globalization.CultureInfo.InvariantCulture), w, "0" },
                new[] { "1.300", Height(0.6e6).ToString("F0", System.Globalization.CultureInfo.InvariantCulture), "narrow", "0" }
            };
            // Fills both rows of the dialog that the menu item opens, then accepts it.
            Ui.Answer(f =>
            {
                DeconPeaksDialog d = (DeconPeaksDialog)f;
                for (int i = 0; i < 2; i++)
                {
                    d.frequency[i].Text = rows[i][0];
                    d.amplitude[i].Text = rows[i][1];
                    d.width[i].Text = rows[i][2];
                    d.gaussian[i].Text = rows[i][3];
                }
                // the bad width raises the code's message after OK
                Ui.Answer(m => m.Close());
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuSimulationEditDecon");
            Assert.Contains("Problem converting values for peak 2", PeakTests.LastLogged());
            // Only the first row parsed, so the list keeps one line.
            Assert.Equal(1, gp.n_decon_peaks);

            rows[1][2] = w;
            Ui.Answer(f =>
            {
                DeconPeaksDialog d = (DeconPeaksDialog)f;
                for (int i = 0; i < 2; i++)
                {
                    d.frequency[i].Text = rows[i][0];
                    d.amplitude[i].Text = rows[i][1];
                    d.width[i].Text = rows[i][2];
                    d.gaussian[i].Text = rows[i][3];
                }
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuSimulationEditDecon");
            Assert.Equal(2, gp.n_decon_peaks);
            Assert.Equal(1.30 * SF, gp.decon_peaks[0].freq, 6);     // descending frequency
            // the deconvolution ran: its sum matches the spectrum the same lines made
            for (int i = util.freq_to_index(1.5 * SF, q); i < util.freq_to_index(1.0 * SF, q); i++)
                Assert.InRange(gp.calc_array[i] - gp.data_array[i], -0.005 * gp.data_max, 0.005 * gp.data_max);
        }
        // ---------------------------------------------------------------- rules underneath

        /// <summary>1 Hz a point from 511 Hz (point 0) down to 0 Hz.</summary>
        static data_par Axis()
        {
            // 512 points at 1 Hz each make frequencies in Hz read directly as axis positions.
            return new data_par { SI = 512, offset = 511.0, hzperpt = 1.0, SF = 1.0 };
        }

        static double At(global_par gp, data_par q, double f)
        {
            // Reads the calculated spectrum at the point of frequency f.
            return gp.calc_array[util.freq_to_index(f, q)];
        }

        [Fact]
        public void Genspec_sums_lines_of_the_given_height_and_width_at_half_height_lorentzian_to_gaussian()
        {
            data_par q = Axis();
            global_par gp = new global_par { n_decon_peaks = 1 };
            gp.decon_peaks[0] = new peak_info(200.0, 1000.0, 10.0, 0.0, null);
            DeconUtil.genspec(gp, q);
            Assert.Equal(1000.0, At(gp, q, 200), 9);
            Assert.Equal(500.0, At(gp, q, 205), 9);           // half height at half the width
            Assert.Equal(200.0, At(gp, q, 210), 9);           // Lorentzian: 1 / (1 + 4)
            // At 100 Hz off, x2 = 4 (100 / 10)^2 = 400, so the height is 1000 / 401.
            Assert.Equal(1000.0 / 401, At(gp, q, 300), 9);

            gp.decon_peaks[0].gauss = 100.0;
            DeconUtil.genspec(gp, q);
            Assert.Equal(500.0, At(gp, q, 195), 9);
            Assert.Equal(1000.0 / 16, At(gp, q, 210), 9);     // Gaussian: 2^-4
            // 2^-400 is far below 1e-9, so a fully Gaussian line has no tail at 100 Hz.
            Assert.True(At(gp, q, 300) < 1e-9);

            gp.decon_peaks[0].gauss = 40.0;
            DeconUtil.genspec(gp, q);
            // A 40 % Gaussian mix is 0.6 of the Lorentzian 200 plus 0.4 of the Gaussian 62.5,
            // which is 145.
            Assert.Equal(0.6 * 200.0 + 0.4 * 1000.0 / 16, At(gp, q, 210), 9);

            // lines add; one line alone goes to its stacked trace
            gp.n_decon_peaks = 2;
            // A negative intensity gives an inverted line that subtracts where it overlaps the
            // first.
            gp.decon_peaks[1] = new peak_info(210.0, -300.0, 4.0, 0.0, null);
            DeconUtil.genspec(gp, q);
            Assert.Equal(0.6 * 200.0 + 0.4 * 1000.0 / 16 - 300.0, At(gp, q, 210), 9);
            gp.stack_trace[1] = new trace(gp, q);
            DeconUtil.genspec(1, gp, q);
            Assert.Equal(-300.0, gp.stack_trace[1].data[util.freq_to_index(210, q)], 9);
            // 2 Hz off a 4 Hz wide Lorentzian gives x2 = 1, which is half of -300.
            Assert.Equal(-150.0, gp.stack_trace[1].data[util.freq_to_index(212, q)], 9);
        }

        [Fact]
        public void Each_optimiser_moves_its_parameter_to_the_line_in_the_data_and_leaves_the_others()
        {
            data_par q = Axis();
            // the data: two overlapping lines, the first 30 % Gaussian
            global_par truth = new global_par { n_decon_peaks = 2 };
            truth.decon_peaks[0] = new peak_info(250.3, 1000.0, 8.0, 30.0, null);
            truth.decon_peaks[1] = new peak_info(262.0, 600.0, 6.0, 0.0, null);
            // The true lines' sum becomes the data that gp is fitted to.
            DeconUtil.genspec(truth, q);

            global_par gp = new global_par { n_decon_peaks = 2, data_array = truth.calc_array };
            gp.decon_peaks[0] = new peak_info(250.3, 1000.0, 8.0, 30.0, null);
            gp.decon_peaks[1] = new peak_info(262.0, 600.0, 6.0, 0.0, null);
            peak_info p = gp.decon_peaks[0];

            p.freq = 253.0;
            // Each optimiser starts from one wrong parameter while the rest are already true: here
            // the frequency is 2.7 Hz off.
            DeconUtil.optimize_freq(0, 20, 300, 200, 0.5, gp, q);
            Assert.InRange(p.freq, 250.29, 250.31);

            p.intensity = 700.0;
            DeconUtil.optimize_amp(0, 20, 300, 200, 70.0, gp, q);
            Assert.InRange(p.intensity, 999.0, 1001.0);

            p.width = 5.0;
            DeconUtil.optimize_width(0, 20, 300, 200, 0.5, gp, q);
            Assert.InRange(p.width, 7.99, 8.01);

            p.gauss = 0.0;
            DeconUtil.optimize_gauss(0, 20, 300, 200, 10.0, gp, q);
            // The Gaussian share comes back to within half a percent of the true 30.
            Assert.InRange(p.gauss, 29.5, 30.5);

            // the other line and the other parameters stay as they were
            Assert.Equal(262.0, gp.decon_peaks[1].freq);
            Assert.Equal(600.0, gp.decon_peaks[1].intensity);

            // the Gauss fraction stays within 0 .. 100 and the width above 0
            gp.data_array = new double[q.SI];
            DeconUtil.optimize_gauss(0, 20, 300, 200, 50.0, gp, q);
            DeconUtil.optimize_width(0, 20, 300, 200, 100.0, gp, q);
            Assert.InRange(p.gauss, 0.0, 100.0);
            Assert.True(p.width > 0.0);
        }
    }
}
