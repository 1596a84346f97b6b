using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Baseline correction: the jobs from the program's start, then the rules of each correction.
    /// </summary>
    public class BaselineTests
    {
        // ---- jobs, from the program's start ----

        // A processed spectrum: a FID of three peaks (at points 410, 922 and 1536 of 2048) is
        // written, opened and transformed; clean is the spectrum then, and the data get a cubic
        // baseline of 5 % of the largest peak (or the baseline given, in units of that peak).
        static double[] Processed(string name, out double[] clean, Func<double, double> line = null, int expno = 1)
        {
            if (line == null) line = t => 0.05 * (1.0 - 1.6 * t + 2.4 * t * t - 1.2 * t * t * t);
            double[] fid = BrukerData.Decay(2048, 4001.3, new[] { -1000.0, 200.0, 1200.0 },
                new[] { 100000.0, 40000.0, 70000.0 }, 0.05);
            Random r = new Random(expno);
            for (int i = 0; i < fid.Length; i++) fid[i] += 100.0 * (r.NextDouble() - 0.5);
            string path = BrukerData.Write1D(name, fid, si: SI, expno: expno);
            Open(path);
            SW_main.gp.auto_save = false;
            Ui.Click("MenuProcessingFT");
            double[] data = SW_main.gp.data_array;
            clean = (double[])data.Clone();
            double max = 0.0;
            foreach (double v in data) max = Math.Max(max, Math.Abs(v));
            for (int i = 0; i < SI; i++) data[i] += max * line(i / (double)SI);
            return data;
        }

        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        // A small 1D data set opened after the 2D ones, so the window is left as other tests
        // expect it.
        static void Back1D()
        {
            Open(BrukerData.Write1D("bl_back", BrukerData.Decay(256, 4001.3, new[] { 100.0 }, new[] { 1.0e5 })));
        }

        // The corrected spectrum lies within 0.2 % of the largest peak of the clean one
        // everywhere: baseline near zero, peak heights kept.
        static void AssertCorrected(double[] data, double[] clean)
        {
            double max = 0.0;
            foreach (double v in clean) max = Math.Max(max, Math.Abs(v));
            AssertRemoved(data, clean, 0.002 * max);
        }

        // Baseline points picked as the user does: the BL Point button, a click on the spectrum
        // at each point, and the button again to return.
        static void Pick(params int[] points)
        {
            global_par gp = SW_main.gp;
            data_par q = Ui.Get<data_par>("q");
            Panel panel = Ui.Get<Panel>("DrawingPanel");
            MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo up = typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
            Ui.Click("BL_PointButton");
            Assert.True(gp.bpt_mode);
            foreach (int k in points)
            {
                int x = (int)Math.Round((gp.freq1 - (q.offset - k * q.hzperpt)) / gp.hzperpix);
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, 100, 0);
                down.Invoke(panel, new object[] { e });
                up.Invoke(panel, new object[] { e });
            }
            Ui.Click("BL_PointButton");
            Assert.False(gp.bpt_mode);
        }

        // The text of a message box (Mono keeps it in a field of its form).
        static string Said(Form box)
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return text == null ? box.Text : (string)text.GetValue(box);
        }

        static readonly int[] baseline_points = { 20, 200, 300, 650, 800, 1200, 1350, 1750, 2030 };

        [Fact]
        public void Points_picked_with_the_BL_Point_button_then_least_squares_correction()
        {
            Processed("bl_ls", out double[] clean);
            global_par gp = SW_main.gp;
            Pick(baseline_points);
            Assert.Equal(baseline_points.Length, gp.n_bl_pts);
            for (int k = 0; k < gp.n_bl_pts; k++)
                Assert.InRange(gp.baseline_x[k], baseline_points[k] - 2.0, baseline_points[k] + 2.0);
            Assert.Equal("BL Points", Ui.Get<Button>("BL_PointButton").Text);

            gp.abs_degree = 3;
            Ui.Click("MenuProcessingABS_LS");
            AssertCorrected(gp.data_array, clean);
            Assert.Equal("Baseline Correction Finished", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);
        }

        [Fact]
        public void Spline_correction_through_the_picked_points()
        {
            Processed("bl_spline", out double[] clean);
            global_par gp = SW_main.gp;
            Pick(baseline_points);
            Ui.Click("MenuProcessingABS_Spline");
            AssertCorrected(gp.data_array, clean);
        }

        [Fact]
        public void Cleared_points_leave_the_corrections_nothing_to_go_by_and_they_say_so()
        {
            Processed("bl_clear", out double[] clean);
            global_par gp = SW_main.gp;
            Pick(baseline_points);
            Ui.Click("MenuProcessingClearPoints");
            Assert.Equal(0, gp.n_bl_pts);
            double[] before = (double[])gp.data_array.Clone();
            string said = null;
            foreach (string item in new[] { "MenuProcessingABS_LS", "MenuProcessingABS_Spline" })
            {
                Ui.Answer(f => { said = Said(f); f.Close(); });
                Ui.Click(item);
                Assert.Contains("No baseline points defined", said);
                Assert.Equal(before, gp.data_array);
            }
        }

        [Fact]
        public void Fully_automatic_correction_of_a_curved_baseline()
        {
            Processed("bl_fabs", out double[] clean);
            global_par gp = SW_main.gp;
            Ui.Click("MenuProcessingFABS");
            AssertCorrected(gp.data_array, clean);
        }

        [Fact]
        public void Drift_correction_of_a_sloped_baseline()
        {
            Processed("bl_drift", out double[] clean, t => 0.04 - 0.07 * t);
            global_par gp = SW_main.gp;
            Ui.Click("MenuProcessingDriftCorrect");
            AssertCorrected(gp.data_array, clean);
        }

        // A stacked array: three rows of a ser (the peaks at 1, 2 and 3 times the height)
        // processed by Process Array (Bruker); clean keeps the traces, which then get an offset,
        // a slope and a cubic baseline. The spectrum shown is the first trace.
        static void Stacked(string name, out double[][] clean)
        {
            double[][] rows = new double[3][];
            for (int t = 0; t < 3; t++)
            {
                rows[t] = BrukerData.Decay(2048, 4001.3, new[] { -1000.0, 200.0, 1200.0 },
                    new[] { 100000.0 * (t + 1), 40000.0 * (t + 1), 70000.0 * (t + 1) }, 0.05);
                Random r = new Random(t);
                for (int i = 0; i < rows[t].Length; i++) rows[t][i] += 100.0 * (r.NextDouble() - 0.5);
            }
            Open(BrukerData.Write2D(name, rows));
            global_par gp = SW_main.gp;
            gp.auto_save = false;
            Ui.Click("MenuProcessingProcessArrayBruker");
            Assert.Equal(3, gp.n_traces);
            Func<double, double>[] lines = { t => 0.03, t => 0.04 - 0.07 * t, t => 0.05 * (1.0 - 1.6 * t + 2.4 * t * t - 1.2 * t * t * t) };
            clean = new double[3][];
            for (int t = 0; t < 3; t++)
            {
                double[] data = gp.stack_trace[t].data;
                clean[t] = (double[])data.Clone();
                double max = 0.0;
                foreach (double v in data) max = Math.Max(max, Math.Abs(v));
                for (int i = 0; i < data.Length; i++) data[i] += max * lines[t](i / (double)data.Length);
            }
            Array.Copy(gp.stack_trace[0].data, gp.data_array, gp.stack_trace[0].data.Length);
        }

        // every trace corrected, and the first one shown
        static void AssertStackCorrected(double[][] clean)
        {
            global_par gp = SW_main.gp;
            for (int t = 0; t < 3; t++)
                AssertCorrected(gp.stack_trace[t].data, clean[t]);
            Assert.Equal(gp.stack_trace[0].data, gp.data_array);
            gp.n_traces = 0;
            Back1D();
        }

        // the baseline points for SI 1024 (peaks at 205, 461 and 768)
        static readonly int[] array_points = { 10, 100, 150, 325, 400, 600, 675, 875, 1015 };

        [Fact]
        public void Least_squares_correction_of_a_stacked_array_with_the_points_picked_on_the_first_trace()
        {
            Stacked("bl_ls_array", out double[][] clean);
            Pick(array_points);
            SW_main.gp.abs_degree = 3;
            Ui.Click("MenuProcessingLS_BaselineCorrectArray");
            AssertStackCorrected(clean);
        }

        [Fact]
        public void Spline_correction_of_a_stacked_array()
        {
            Stacked("bl_spline_array", out double[][] clean);
            Pick(array_points);
            Ui.Click("MenuProcessingSplineBaselineCorrectArray");
            AssertStackCorrected(clean);
        }

        [Fact]
        public void Automatic_correction_of_a_stacked_array()
        {
            Stacked("bl_auto_array", out double[][] clean);
            Ui.Click("MenuProcessingABC_Series");
            AssertStackCorrected(clean);
        }

        [Fact]
        public void Automatic_correction_of_a_series_of_Bruker_experiments_saves_each_corrected()
        {
            // experiments 1 to 3 processed and saved by Process Series of ExNo; each saved
            // spectrum then gets a baseline
            string first = null;
            for (int expno = 1; expno <= 3; expno++)
            {
                double[] fid = BrukerData.Decay(2048, 4001.3, new[] { -1000.0, 200.0, 1200.0 },
                    new[] { 100000.0, 40000.0 * expno, 70000.0 }, 0.05);
                string path = BrukerData.Write1D("bl_series", fid, si: SI, expno: expno);
                if (expno == 1) first = path;
            }
            Open(first);
            SW_main.gp.auto_save = false;
            Ui.Click("MenuProcessingBrukerExNo");
            string set = Path.GetDirectoryName(Path.GetDirectoryName(first));
            double[][] clean = new double[4][];
            for (int expno = 1; expno <= 3; expno++)
            {
                double[] data = Saved(set, expno);
                clean[expno] = (double[])data.Clone();
                double max = 0.0;
                foreach (double v in data) max = Math.Max(max, Math.Abs(v));
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(set, expno.ToString(), "1D_real"))))
                    for (int i = 0; i < SI; i++) w.Write(data[i] + max * (0.02 * expno - 0.05 * i / SI));
            }

            Ui.Click("MenuProcessingAutoBaseline_Series");
            Assert.Equal("3 spectra processed", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);
            for (int expno = 1; expno <= 3; expno++)
                AssertCorrected(Saved(set, expno), clean[expno]);
        }

        static double[] Saved(string set, int expno)
        {
            byte[] bytes = File.ReadAllBytes(Path.Combine(set, expno.ToString(), "1D_real"));
            double[] data = new double[bytes.Length / 8];
            for (int i = 0; i < data.Length; i++) data[i] = BitConverter.ToDouble(bytes, 8 * i);
            return data;
        }

        // A processed 2D data set: States (FnMODE 4), 256 x 256 points, two signals (at rows 88
        // and 108, columns 88 and 188) and a little noise, processed with the Process button. clean keeps the matrix; the rows (along F2)
        // or the columns (along F1) then get a baseline of 3 % of the largest point, a line
        // or a cubic that grows from the first row (column) to the last.
        static void Processed2D(string name, bool along_f1, bool cubic, out float[,] clean)
        {
            const int td2 = 256, td1 = 128, si = 256;
            double sw_hz = 10.0 * 400.13;
            double[] f2 = { 40 * sw_hz / si, -60 * sw_hz / si }, f1 = { 40 * sw_hz / si, 20 * sw_hz / si }, amp = { 1.0e6, 0.5e6 };
            Random r = new Random(2);
            double[][] rows = new double[td1][];
            for (int k = 0; k < td1 / 2; k++)
            {
                rows[2 * k] = new double[td2];
                rows[2 * k + 1] = new double[td2];
                for (int n = 0; n < amp.Length; n++)
                {
                    double[] fid = BrukerData.Decay(td2, sw_hz, new[] { f2[n] }, new[] { amp[n] }, 0.006);
                    double arg = 2 * Math.PI * f1[n] * k / sw_hz, decay = Math.Exp(-k / sw_hz / 0.003);
                    for (int v = 0; v < td2; v++)
                    {
                        rows[2 * k][v] += fid[v] * Math.Cos(arg) * decay;
                        rows[2 * k + 1][v] += fid[v] * Math.Sin(arg) * decay;
                    }
                }
                for (int v = 0; v < td2; v++)
                {
                    rows[2 * k][v] += 200.0 * (r.NextDouble() - 0.5);
                    rows[2 * k + 1][v] += 200.0 * (r.NextDouble() - 0.5);
                }
            }
            Open(BrukerData.Write2D(name, rows, fnmode: 4, si: si, si1: si));
            global_par gp = SW_main.gp;
            gp.auto_save = false;
            Ui.Click("ProcessButton");
            Assert.Equal(2, gp.dimensions_processed);
            clean = (float[,])gp.rows_real.Clone();
            double max = 0.0;
            foreach (float v in clean) max = Math.Max(max, Math.Abs(v));
            for (int i = 0; i < si; i++)
                for (int j = 0; j < si; j++)
                {
                    double t = (along_f1 ? i : j) / (double)si, grow = 1.0 + (along_f1 ? j : i) / (double)si;
                    double line = cubic ? 1.0 - 1.6 * t + 2.4 * t * t - 1.2 * t * t * t : 0.5 - t;
                    gp.rows_real[i, j] += (float)(0.03 * max * grow * line);
                }
        }

        // Away from the rows and columns of the two signals the matrix lies within 0.3 % of the
        // largest point of zero, and the signals keep their heights to within 1 %.
        static void AssertCorrected2D(float[,] rows, float[,] clean)
        {
            int[] at_i = { 88, 108 }, at_j = { 88, 188 };
            double max = 0.0;
            foreach (float v in clean) max = Math.Max(max, Math.Abs(v));
            for (int i = 0; i < clean.GetLength(0); i++)
                for (int j = 0; j < clean.GetLength(1); j++)
                {
                    bool ridge = false;
                    for (int n = 0; n < 2; n++) ridge |= Math.Abs(i - at_i[n]) < 30 || Math.Abs(j - at_j[n]) < 30;
                    if (!ridge) Assert.True(Math.Abs(rows[i, j]) < 0.003 * max, $"point {i}, {j}: {rows[i, j]}");
                }
            for (int n = 0; n < 2; n++)
                Assert.InRange(rows[at_i[n], at_j[n]] / clean[at_i[n], at_j[n]], 0.99, 1.01);
        }

        [Fact]
        public void Baseline_correction_of_a_2D_spectrum_along_F2_and_along_F1()
        {
            Processed2D("bl_2d_f2", false, true, out float[,] clean);
            Ui.Click("MenuProcessing2D_BC_F2");
            AssertCorrected2D(SW_main.gp.rows_real, clean);

            Processed2D("bl_2d_f1", true, true, out clean);
            Ui.Click("MenuProcessing2D_BC_F1");
            AssertCorrected2D(SW_main.gp.rows_real, clean);
            Back1D();
        }

        [Fact]
        public void Drift_correction_of_a_2D_spectrum_along_F2_and_along_F1()
        {
            Processed2D("dc_2d_f2", false, false, out float[,] clean);
            Ui.Click("MenuProcessing2D_DC_F2");
            AssertCorrected2D(SW_main.gp.rows_real, clean);

            Processed2D("dc_2d_f1", true, false, out clean);
            Ui.Click("MenuProcessing2D_DC_F1");
            AssertCorrected2D(SW_main.gp.rows_real, clean);
            Back1D();
        }

        // ---- rules ----

        const int SI = 2048;
        static readonly int[] peak_at = { 500, 900, 1500 };
        static readonly double[] peak_height = { 1000.0, 400.0, 700.0 };

        // Lorentzians of 3 points half width: real (absorption) and imaginary (dispersion) parts,
        // with a little noise.
        static void Peaks(out double[] re, out double[] im, int seed = 1)
        {
            Random r = new Random(seed);
            re = new double[SI];
            im = new double[SI];
            for (int i = 0; i < SI; i++)
            {
                for (int k = 0; k < peak_at.Length; k++)
                {
                    double d = (i - peak_at[k]) / 3.0;
                    re[i] += peak_height[k] / (1.0 + d * d);
                    im[i] += peak_height[k] * d / (1.0 + d * d);
                }
                re[i] += r.NextDouble() - 0.5;
                im[i] += r.NextDouble() - 0.5;
            }
        }

        static double Cubic(int i)
        {
            double t = i / (double)SI;
            return 50.0 - 80.0 * t + 120.0 * t * t - 60.0 * t * t * t;
        }

        // The baseline is gone: every point lies within tol of the spectrum without it, so the
        // baseline regions lie near zero and the peaks keep their heights.
        static void AssertRemoved(double[] data, double[] clean, double tol)
        {
            Assert.Equal(clean.Length, data.Length);
            for (int i = 0; i < data.Length; i++)
                Assert.True(Math.Abs(data[i] - clean[i]) < tol, $"point {i}: {data[i]} for {clean[i]}");
        }

        static global_par Picked(double[] re, params int[] points)
        {
            global_par gp = new global_par { data_array = re, abs_degree = 3 };
            foreach (int x in points)
            {
                gp.baseline_x[gp.n_bl_pts] = x;
                gp.baseline_sig[gp.n_bl_pts] = 1.0;
                gp.n_bl_pts++;
            }
            return gp;
        }

        // The peaks with a baseline added to the real part; clean keeps them without it.
        static double[] With(Func<int, double> line, out double[] clean, out double[] im, int seed = 1)
        {
            Peaks(out clean, out im, seed);
            double[] re = new double[SI];
            for (int i = 0; i < SI; i++) re[i] = clean[i] + line(i);
            return re;
        }

        [Fact]
        public void Least_squares_and_spline_take_a_cubic_baseline_through_the_picked_points_away_and_keep_the_peaks()
        {
            data_par q = new data_par { SI = SI };
            // points in any order, two of them at the ends of the data
            int[] points = { 1200, 0, 300, 700, 2047, 1100, 1800, 1300, 2000, 100 };

            global_par gp = Picked(With(Cubic, out double[] clean, out _), points);
            baseline.bl_corr(gp, q);
            AssertRemoved(gp.data_array, clean, 1.0);

            gp = Picked(With(Cubic, out clean, out _), points);
            baseline.bl_corr_spline(gp, q);
            AssertRemoved(gp.data_array, clean, 1.0);

            // the degree is held to what the points allow: two points give a straight line
            gp = Picked(With(i => 20.0 - 0.01 * i, out clean, out _), 100, 1900);
            gp.abs_degree = 5;
            baseline.bl_corr(gp, q);
            AssertRemoved(gp.data_array, clean, 1.0);

            // one point: an offset
            gp = Picked(With(i => 20.0, out clean, out _), 1200);
            baseline.bl_corr_spline(gp, q);
            AssertRemoved(gp.data_array, clean, 1.0);
        }

        [Fact]
        public void Whittaker_finds_the_baseline_itself_and_takes_a_curved_baseline_away_keeping_the_peaks()
        {
            double[] re = With(Cubic, out double[] clean, out double[] im);
            double[] im_before = (double[])im.Clone();
            baseline.whittaker_bl(re, im, SI, 8, 3.0, 1.0e5);
            AssertRemoved(re, clean, 2.0);
            Assert.Equal(im_before, im);

            // unset parameters (0) take the defaults
            re = With(i => 30.0 + 0.02 * i, out clean, out im, 2);
            baseline.whittaker_bl(re, im, SI, 0, 0.0, 0.0);
            AssertRemoved(re, clean, 2.0);
        }

        [Fact]
        public void Drift_correction_takes_a_sloped_baseline_away_from_a_spectrum_and_from_a_column_of_rows()
        {
            double[] re = With(i => 40.0 - 0.03 * i, out double[] clean, out _);
            baseline.drift_corr(re, SI);
            AssertRemoved(re, clean, 0.5);

            // column 1 of 2048 rows of 3 points; columns 0 and 2 stay as they were
            re = With(i => -25.0 + 0.02 * i, out clean, out _);
            float[,] rows = new float[SI, 3];
            for (int i = 0; i < SI; i++)
            {
                rows[i, 0] = 7f;
                rows[i, 1] = (float)re[i];
                rows[i, 2] = 9f;
            }
            baseline.drift_corr(rows, 1, SI);
            double[] column = new double[SI];
            for (int i = 0; i < SI; i++)
            {
                column[i] = rows[i, 1];
                Assert.Equal(7f, rows[i, 0]);
                Assert.Equal(9f, rows[i, 2]);
            }
            AssertRemoved(column, clean, 0.5);
        }
    }
}
