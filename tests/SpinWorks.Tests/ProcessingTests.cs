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
        const double SwHz = SwPpm * Sfo1;

        /// <summary>Opens a data file as the program does after File > Open.</summary>
        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        static data_par Q => Ui.Get<data_par>("q");
        static data_par P => Ui.Get<data_par>("p");

        /// <summary>Sets the toolbar's window, LB and phasing as the user does.</summary>
        static void Toolbar(int window, double lb, int phasing)
        {
            Ui.Get<ToolStripComboBox>("toolBarWindow").SelectedIndex = window;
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
                double f = q.offset - i * q.hzperpt;
                if (f > Math.Max(from, to) || f < Math.Min(from, to)) continue;
                if (best < 0 || spectrum[i] > spectrum[best]) best = i;
            }
            return q.offset - best * q.hzperpt;
        }

        /// <summary>Full width at half height, in Hz, of the largest line of the real spectrum.</summary>
        static double WidthHz(double[] spectrum, data_par q)
        {
            int top = 0;
            for (int i = 0; i < q.SI; i++) if (spectrum[i] > spectrum[top]) top = i;
            double half = spectrum[top] / 2;
            int lo = top, hi = top;
            while (spectrum[lo - 1] > half) lo--;
            while (spectrum[hi + 1] > half) hi++;
            // interpolate the crossings
            double left = lo - (spectrum[lo] - half) / (spectrum[lo] - spectrum[lo - 1]);
            double right = hi + (spectrum[hi] - half) / (spectrum[hi] - spectrum[hi + 1]);
            return (right - left) * q.hzperpt;
        }

        [Fact]
        public void Process_button_windows_transforms_and_phases_a_FID_into_lines_at_its_offsets()
        {
            // two decaying cosines; the lines must stand at their offsets within a point
            double[] fid = BrukerData.Decay(2048, SwHz, new[] { 500.0, -1200.0 }, new[] { 1e6, 5e5 }, 0.05);
            Open(BrukerData.Write1D("proc_two", fid, SwPpm, Sfo1, si: 8192));
            Toolbar(1, 0.0, 1);
            Ui.Click("ProcessButton");
            global_par gp = SW_main.gp;
            Assert.Equal(8192, Q.SI);
            Assert.Equal(0, gp.display_mode);
            Assert.InRange(PeakHz(gp.data_array, Q, 2000, -200) - 500.0, -Q.hzperpt, Q.hzperpt);
            Assert.InRange(PeakHz(gp.data_array, Q, -200, -2000) + 1200.0, -Q.hzperpt, Q.hzperpt);
            double natural = WidthHz(gp.data_array, Q);

            // exponential broadening of 5 Hz widens the Lorentzian line by 5 Hz
            Toolbar(1, 5.0, 1);
            Ui.Click("ProcessButton");
            Assert.Equal(5.0, Q.LB);
            Assert.Equal(1, Q.WDW);
            Assert.InRange(WidthHz(gp.data_array, Q) - natural, 4.7, 5.3);
            // the natural width of a decay of 0.05 s is 1 / (pi 0.05) Hz
            Assert.InRange(natural, 6.0, 6.8);
        }

        [Fact]
        public void Processing_FT_menu_transforms_without_window_and_zero_fills_to_SI()
        {
            double[] fid = BrukerData.Decay(1024, SwHz, new[] { -700.0 }, new[] { 1e6 }, 0.05);
            Open(BrukerData.Write1D("proc_ft", fid, SwPpm, Sfo1, si: 4096));
            Toolbar(1, 50.0, 0);
            Ui.Click("MenuProcessingFT");
            global_par gp = SW_main.gp;
            Assert.Equal(4096, gp.data_array.Length);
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
            Toolbar(1, 10.0, 1);
            Ui.Click("MenuProcessingWFT");
            global_par gp = SW_main.gp;
            Assert.Equal(10.0, Q.LB);
            Assert.InRange(Magnitude.Width(gp, Q) - 16.4, -0.5, 0.5);
            int top = Magnitude.Top(gp, Q);
            Assert.True(Math.Abs(gp.data_array[top]) < 0.05 * Math.Abs(gp.i_data_array[top]));

            // Window + FT + Phase with the constants: PHC0 -90 brings the line into absorption
            P.PHC0 = -90.0;
            P.PHC1 = 0.0;
            Ui.Click("MenuProcessingWFTPH");
            top = Magnitude.Top(gp, Q);
            Assert.Equal(-90.0, Q.PHC0);
            Assert.True(gp.data_array[top] > 0.99 * Math.Sqrt(gp.data_array[top] * gp.data_array[top] + gp.i_data_array[top] * gp.i_data_array[top]));
        }

        [Fact]
        public void Auto_phase_undoes_a_90_degree_phase_error_written_into_the_FID()
        {
            double[] fid = BrukerData.Decay(2048, SwHz, new[] { 800.0, -300.0 }, new[] { 1e6, 6e5 }, 0.05, 90.0);
            Open(BrukerData.Write1D("proc_auto", fid, SwPpm, Sfo1, si: 4096));
            // Window + FT + Phase with the toolbar's Auto Phase
            Toolbar(1, 1.0, 4);
            Ui.Click("ProcessButton");
            Assert.InRange(Q.PHC0, -90.5, -89.5);
            Assert.InRange(Q.PHC1, -2.0, 2.0);
            AssertAbsorption(SW_main.gp, Q);

            // and the AutoPhase soft button on a spectrum transformed without phasing
            Toolbar(1, 1.0, 0);
            Ui.Click("ProcessButton");
            Assert.Equal(0.0, Q.PHC0);
            Ui.Click("SoftButton4");
            Assert.InRange(Q.PHC0, -90.5, -89.5);
            Assert.Equal(Q.PHC0, P.PHC0);
            AssertAbsorption(SW_main.gp, Q);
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
                    double x = (i - at[k]) / w;
                    re += height[k] / (1 + x * x);
                    im += height[k] * x / (1 + x * x);
                }
                double phi = -(ph0 + (double)i / n * ph1) * Math.PI / 180;
                gp.data_array[i] = re * Math.Cos(phi) - im * Math.Sin(phi);
                gp.i_data_array[i] = im * Math.Cos(phi) + re * Math.Sin(phi);
            }
            return gp;
        }

        [Fact]
        public void Both_auto_phase_methods_find_zero_and_first_order_errors()
        {
            foreach (double[] err in new[] { new[] { 130.0, 60.0 }, new[] { -45.0, -90.0 }, new[] { 170.0, 0.0 } })
            {
                global_par gp = Lines(4096, new[] { 500.0, 1300.0, 2100.0, 3500.0 }, new[] { 1.0, 0.6, 0.8, 0.4 }, 4.0, err[0], err[1]);
                data_par p = new data_par(), q = new data_par { SI = 4096 };
                // the entropy method comes close, the peak by peak one refines it, as Auto Phase
                // runs them at high field
                auto_phase.do_auto_phase(gp, p, q);
                Assert.InRange(q.PHC0 - err[0], -2.0, 2.0);
                Assert.InRange(q.PHC1 - err[1], -5.0, 5.0);
                auto_phase.do_auto_phase_2(gp, p, q);
                Assert.InRange(q.PHC0 - err[0], -0.2, 0.2);
                Assert.InRange(q.PHC1 - err[1], -0.3, 0.3);
                Assert.Equal(q.PHC1, p.PHC1);
            }
        }

        /// <summary>The real part at the top of the largest line is all of its magnitude.</summary>
        static void AssertAbsorption(global_par gp, data_par q)
        {
            int top = Magnitude.Top(gp, q);
            double m = Math.Sqrt(gp.data_array[top] * gp.data_array[top] + gp.i_data_array[top] * gp.i_data_array[top]);
            Assert.True(gp.data_array[top] > 0.995 * m, "the line is not in absorption");
        }

        /// <summary>Where the magnitude of the spectrum peaks, and its width.</summary>
        static class Magnitude
        {
            public static double[] Of(global_par gp, data_par q)
            {
                double[] m = new double[q.SI];
                for (int i = 0; i < q.SI; i++)
                    m[i] = Math.Sqrt(gp.data_array[i] * gp.data_array[i] + gp.i_data_array[i] * gp.i_data_array[i]);
                return m;
            }

            public static int Top(global_par gp, data_par q)
            {
                double[] m = Of(gp, q);
                int top = 0;
                for (int i = 0; i < q.SI; i++) if (m[i] > m[top]) top = i;
                return top;
            }

            /// <summary>Width of the magnitude line at 1 / sqrt(2) height is that of the absorption at half height.</summary>
            public static double Width(global_par gp, data_par q)
            {
                double[] m = Of(gp, q);
                double[] sq = new double[q.SI];
                for (int i = 0; i < q.SI; i++) sq[i] = m[i] * m[i];
                return WidthHz(sq, q);
            }
        }
    }
}
