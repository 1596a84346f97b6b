/*
 * These tests run 2D processing through the main window as a user would. They write a synthetic
 * Bruker States data set with two signals at known point offsets in F2 and F1, open it through a
 * private method called by reflection, click the Process button, side buttons and menu items, and
 * check the matrices in the global parameters and the axis values of the data parameters. The last
 * tests call util_2D and Proc_2D directly on small hand-made matrices whose results can be worked
 * out by hand. Dispose puts the window back into 1D mode after every test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// 2D processing from the program's start: a States 2D data set whose two signals stand at
    /// known (F2, F1) frequencies, opened as the user opens it and processed with the side
    /// buttons and the Processing menu.
    /// </summary>
    public class Processing2DTests : IDisposable
    {
        /// <summary>
        /// Each test leaves the main window in 1D mode, as the other tests expect to find it:
        /// 2D mode hides the 1D side buttons. The projections drawn beside the plot go too.
        /// </summary>
        public void Dispose()
        {
            // set1D is private, so it is called by reflection; DoEvents lets the window process
            // the messages this raises before the next test.
            typeof(SW_main).GetMethod("set1D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Ui.Main, null);
            SW_main.gp.display_mode = 0;
            SW_main.gp.f1_trace_on = false;
            SW_main.gp.f2_trace_on = false;
            Application.DoEvents();
        }

        const int TD2 = 256;            // values of each F2 FID: 128 complex points
        const int TD1 = 128;            // increments: 64 States pairs
        const int SI = 256;             // both dimensions, zero filled
        const double SW = 10.0;
        const double SFO1 = 400.13;
        const double SW_HZ = SW * SFO1;
        /// <summary>
        /// With 4001.3 Hz over 256 points, one point is about 15.63 Hz on both axes.
        /// </summary>
        const double HZ_PT = SW_HZ / SI;

        // the two signals, in points from the carrier (positive = higher frequency)
        static readonly int[] F2_PTS = { 40, -60 };
        /// <summary>
        /// Through Point, signal 0 stands at row 88 and column 88 (on the diagonal), and signal 1
        /// stands at row 108 and column 188.
        /// </summary>
        static readonly int[] F1_PTS = { 40, 20 };
        static readonly double[] AMPS = { 1.0e6, 0.5e6 };

        /// <summary>
        /// The ser of the States data set: increment pair k holds the F2 FIDs times the cosine
        /// and the sine of each signal's F1 frequency at t1 = k / SW1.
        /// </summary>
        static string WriteStates(string name, double sfo1_f1 = SFO1, string nucleus_f1 = "1H")
        {
            // Rows come in States pairs: row 2k holds the cosine-modulated FIDs and row 2k+1 holds
            // the sine-modulated ones.
            double[][] rows = new double[TD1][];
            for (int k = 0; k < TD1 / 2; k++)
            {
                // The F1 dwell equals the F2 dwell, so the F1 transform has the same Hz per point
                // as F2.
                double t1 = k / SW_HZ;
                rows[2 * k] = new double[TD2];
                rows[2 * k + 1] = new double[TD2];
                for (int s = 0; s < AMPS.Length; s++)
                {
                    double[] fid = BrukerData.Decay(TD2, SW_HZ, new[] { F2_PTS[s] * HZ_PT }, new[] { AMPS[s] }, 0.05);
                    double arg = 2 * Math.PI * F1_PTS[s] * HZ_PT * t1;
                    // The t1 decay broadens the F1 lines, so that each peak has a width over a few
                    // rows.
                    double decay = Math.Exp(-t1 / 0.05);
                    for (int v = 0; v < TD2; v++)
                    {
                        rows[2 * k][v] += fid[v] * Math.Cos(arg) * decay;
                        rows[2 * k + 1][v] += fid[v] * Math.Sin(arg) * decay;
                    }
                }
            }
            // The F1 sweep width in ppm is scaled by SFO1 / sfo1_f1, so that it stays SW_HZ in Hz
            // for whatever F1 frequency is given.
            return BrukerData.Write2D(name, rows, SW, SW * SFO1 / sfo1_f1, SFO1, sfo1_f1, fnmode: 4,
                nucleus_f1: nucleus_f1, si: SI, si1: SI);
        }

        static void Open(string path)
        {
            // OpenSelectedFile is private; calling it with a path opens the data set without a
            // file dialog.
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        /// <summary>Opens the States data set and processes it with the Process button.</summary>
        static global_par OpenAndProcess(string name)
        {
            Open(WriteStates(name));
            Ui.Click("ProcessButton");
            return SW_main.gp;
        }

        /// <summary>
        /// These read the main window's fields by name each time they are used, so they give the
        /// parameters in effect after the last click.
        /// </summary>
        static data_par P { get { return Ui.Get<data_par>("p"); } }
        static data_par Q { get { return Ui.Get<data_par>("q"); } }
        static data_par Q_F1 { get { return Ui.Get<data_par>("q_f1"); } }

        // the point of a frequency given in points from the carrier
        static int Point(int from_carrier) { return SI / 2 - from_carrier; }

        // the point of the largest value of a trace
        static int Top(double[] trace)
        {
            // The comparison is strictly greater, so on a tie the earliest point wins; an empty
            // trace gives 0.
            int top = 0;
            for (int i = 1; i < trace.Length; i++)
                if (trace[i] > trace[top]) top = i;
            return top;
        }

        static float[,] Copy(float[,] a) { return (float[,])a.Clone(); }

        // points of a row (F2) or column (F1) through (i, j) at or above half of its value there
        static int Width(float[,] rows, int i, int j, bool along_f1)
        {
            // Every point of the line is counted, not only the ones next to (i, j), so any other
            // point at or above half the value adds to the width.
            int n = 0;
            for (int k = 0; k < SI; k++)
                if ((along_f1 ? rows[k, j] : rows[i, k]) >= 0.5 * rows[i, j]) n++;
            return n;
        }

        [Fact]
        public void Process_button_transforms_F2_then_F1_and_the_cross_peaks_stand_at_their_frequencies()
        {
            global_par gp = OpenAndProcess("p2d_process");

            // After Process, both dimensions are transformed and the display is in 2D mode.
            Assert.Equal(2, gp.dimensions_processed);
            Assert.Equal(1, gp.display_mode);
            Assert.Equal(SI, gp.rows_real.GetLength(0));
            Assert.Equal(SI, gp.rows_real.GetLength(1));
            for (int s = 0; s < AMPS.Length; s++)
            {
                // i is the row (F1) and j is the column (F2); for signal 1 these are 108 and 188.
                int i = Point(F1_PTS[s]), j = Point(F2_PTS[s]);
                // each signal is the largest point in its own neighbourhood
                for (int di = -3; di <= 3; di++)
                    for (int dj = -3; dj <= 3; dj++)
                        if (di != 0 || dj != 0)
                            Assert.True(gp.rows_real[i, j] > gp.rows_real[i + di, j + dj]);
                // and stands at its frequencies on both axes
                Assert.Equal(F2_PTS[s] * HZ_PT, Q.offset - j * Q.hzperpt, 6);
                Assert.Equal(F1_PTS[s] * HZ_PT, Q_F1.offset - i * Q_F1.hzperpt, 6);
            }
            // the strongest signal is the largest point of the spectrum, and nothing stands
            // where there is no signal
            Assert.Equal(gp.rows_real[Point(F1_PTS[0]), Point(F2_PTS[0])], gp.data_max_2D, 0);
            // Row 108 at column 88 is the F1 of signal 1 with the F2 of signal 0, a place where no
            // signal stands.
            Assert.True(Math.Abs(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[0])]) < 0.05 * gp.data_max_2D);
            // contour levels run up to the largest point
            Assert.Equal(gp.data_max_2D, gp.pos_level[gp.n_levels - 1].value, 3);
            Assert.True(gp.pos_level[0].value > 0 && gp.pos_level[0].value < gp.pos_level[1].value);
        }

        [Fact]
        public void F2_button_transforms_the_rows_only_and_F1_button_then_the_columns()
        {
            Open(WriteStates("p2d_steps"));
            global_par gp = SW_main.gp;

            // SoftButton1 transforms the rows only.
            Ui.Click("SoftButton1");
            Assert.Equal(1, gp.dimensions_processed);
            // increment 0 (cosine, t1 = 0) holds both F2 lines; the row shown as 1D is row 0
            Assert.Equal(Point(F2_PTS[0]), Top(gp.data_array));
            Assert.True(gp.rows_real[0, Point(F2_PTS[1])] > 0.3 * gp.rows_real[0, Point(F2_PTS[0])]);

            // SoftButton2 then transforms the columns of the rows already transformed.
            Ui.Click("SoftButton2");
            Assert.Equal(2, gp.dimensions_processed);
            Assert.Equal(gp.data_max_2D, gp.rows_real[Point(F1_PTS[0]), Point(F2_PTS[0])], 0);
            Assert.True(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[1])] > 0.3 * gp.data_max_2D);
        }

        [Fact]
        public void Symmetrize_makes_the_matrix_symmetric_about_the_diagonal()
        {
            global_par gp = OpenAndProcess("p2d_sym");
            // Signal 0 at (88, 88) is its own mirror, while the mirror of signal 1 at (188, 108)
            // is empty.
            Ui.Click("MenuProcessing2D_Sym");
            for (int i = 0; i < SI; i++)
                for (int j = 0; j < i; j++)
                    Assert.Equal(gp.rows_real[i, j], gp.rows_real[j, i]);
            // the diagonal signal stays, the one off the diagonal has no partner and goes
            Assert.True(gp.rows_real[Point(F1_PTS[0]), Point(F2_PTS[0])] > 0.5 * gp.data_max_2D);
            Assert.True(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[1])] < 0.05 * gp.data_max_2D);
        }

        [Fact]
        public void A_2D_job_in_1D_mode_gives_the_codes_own_message_and_changes_nothing()
        {
            Open(BrukerData.Write1D("p2d_one", BrukerData.Decay(512, SW_HZ, new[] { 100.0 }, new[] { 1.0e6 })));
            string text = null;
            Ui.Answer(f =>
            {
                // msgbox_text is read by name from the message form before the form is closed.
                text = Ui.Get<string>(f, "msgbox_text");
                f.Close();
            });
            Ui.Click("MenuProcessing2D_Sym");
            Assert.Contains("There are no processed 2D data", text);
            // The job leaves no 2D matrix in place.
            Assert.Null(SW_main.gp.rows_real);
        }

        [Fact]
        public void Smooth_averages_each_point_with_its_eight_neighbours()
        {
            global_par gp = OpenAndProcess("p2d_smooth");
            float[,] before = Copy(gp.rows_real);
            Ui.Click("MenuProcessing2DSmooth");
            int i = Point(F1_PTS[0]), j = Point(F2_PTS[0]);
            // The weights are 0.5 for the centre and 0.0625 for each of the eight neighbours,
            // which adds up to 1.
            double expected = 0.5 * before[i, j];
            for (int di = -1; di <= 1; di++)
                for (int dj = -1; dj <= 1; dj++)
                    if (di != 0 || dj != 0) expected += 0.0625 * before[i + di, j + dj];
            Assert.Equal(1.0, gp.rows_real[i, j] / expected, 6);
            // The centre is the peak, so averaging it with its lower neighbours brings it down.
            Assert.True(gp.rows_real[i, j] < before[i, j]);
        }

        [Fact]
        public void Projections_and_sums_peak_at_the_signals()
        {
            global_par gp = OpenAndProcess("p2d_proj");

            Ui.Click("MenuProcessing2D_F2Proj");
            Assert.True(gp.f2_trace_on);
            Assert.Equal(SI, gp.size_f2_trace);
            Assert.Equal(Point(F2_PTS[0]), Top(gp.f2_trace));
            // The projection keeps the largest value of each column, so at the strongest column it
            // equals the largest point of the spectrum.
            Assert.Equal(gp.data_max_2D, gp.f2_trace[Point(F2_PTS[0])], 0);
            Assert.Equal(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[1])], gp.f2_trace[Point(F2_PTS[1])], 0);

            Ui.Click("MenuProcessing2D_F1Proj");
            Assert.True(gp.f1_trace_on);
            Assert.Equal(Point(F1_PTS[0]), Top(gp.f1_trace));
            Assert.Equal(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[1])], gp.f1_trace[Point(F1_PTS[1])], 0);

            Ui.Click("MenuProcessing_2D_F2_Sum");
            Assert.Equal(Point(F2_PTS[0]), Top(gp.f2_trace));
            double sum = 0;
            // The sum adds every row of the column, since after processing the whole spectrum is
            // in view.
            for (int i = 0; i < SI; i++) sum += gp.rows_real[i, Point(F2_PTS[1])];
            Assert.Equal(sum, gp.f2_trace[Point(F2_PTS[1])], 0);

            Ui.Click("MenuProcessing_2D_F1_Sum");
            Assert.Equal(Point(F1_PTS[0]), Top(gp.f1_trace));
            Assert.True(gp.f1_trace[Point(F1_PTS[1])] > 0.2 * gp.f1_trace[Point(F1_PTS[0])]);
        }

        [Fact]
        public void Hilbert_transform_rebuilds_imaginary_data_that_phases_like_the_original()
        {
            global_par gp = OpenAndProcess("p2d_ht");
            float[,] imag = Copy(gp.rows_imag);
            float[,] iimag = Copy(gp.irows_real);

            Ui.Click("MenuProcessing2D_ClearImag");
            Assert.Null(gp.rows_imag);
            Assert.Null(gp.irows_real);
            // After the imaginary parts are cleared, the real matrix is on disk in the data
            // folder.
            Assert.True(File.Exists(Q.data_folder + "2D_rr"));

            Ui.Click("MenuProcessingHT_F2");
            Ui.Click("MenuProcessingHT_F1");
            // around each signal the rebuilt parts follow the original ones
            for (int s = 0; s < AMPS.Length; s++)
            {
                int i = Point(F1_PTS[s]), j = Point(F2_PTS[s]);
                for (int d = -4; d <= 4; d++)
                {
                    // The tolerance is 0.24 of the amplitude, for example 240000 for the 1e6
                    // signal.
                    Assert.Equal(imag[i, j + d], gp.rows_imag[i, j + d], 0.03 * AMPS[s] * 8);
                    Assert.Equal(iimag[i + d, j], gp.irows_real[i + d, j], 0.03 * AMPS[s] * 8);
                }
            }
        }

        [Fact]
        public void Tilt_J_resolved_shifts_each_row_by_its_distance_from_the_middle()
        {
            global_par gp = OpenAndProcess("p2d_tilt");
            int i = Point(F1_PTS[0]), j = Point(F2_PTS[0]);
            float peak = gp.rows_real[i, j];
            Ui.Click("MenuProcessing2DTiltJres");
            // equal Hz per point on both axes: the row moves by its distance from row SI/2
            Assert.Equal(peak, gp.rows_real[i, j + (i - SI / 2)]);
        }

        [Fact]
        public void Auto_reference_F1_sets_the_indirect_reference_for_each_solvent()
        {
            // The F1 axis is a 13C axis at 100.6237 MHz; its sweep width in Hz stays SW_HZ.
            Open(WriteStates("p2d_ref", 100.6237, "13C"));
            Ui.Click("ProcessButton");
            string[] items = { "MenuProcessingAutoRef13C_CDCl3", "MenuProcessingAutoRef13C_D2O_TSP",
                "MenuProcessingAutoRef13C_D2O_DSS", "MenuProcessingAutoRef13C_Acetone", "MenuProcessingAutoRef13C_DMSO",
                "MenuProcessingAutoRef13C_Benzene", "MenuProcessingAutoRef15N_D2O", "MenuProcessingAutoRef_Homonuclear" };
            // These are the expected ratios of the F1 reference frequency to the F2 one, in the
            // order of the items; the homonuclear item keeps the ratio 1.
            double[] ratios = { 0.251450188, 0.25144953, 0.25144953, 0.2514499771, 0.2514503388, 0.251450188,
                0.101329118, 1.0 };
            int row = Point(F1_PTS[0]);
            for (int k = 0; k < items.Length; k++)
            {
                Ui.Click(items[k]);
                data_par q_f1 = Q_F1;
                Assert.Equal(Q.SF * ratios[k], q_f1.SF, 9);
                // the signal's F1 frequency, counted from the new zero
                double expected = (q_f1.SFO1 - q_f1.SF) * 1.0e6 + F1_PTS[0] * (SW_HZ / SI);
                Assert.Equal(expected, q_f1.offset - row * q_f1.hzperpt, 3);
                // The indirect display start follows the new offset.
                Assert.Equal(q_f1.offset, SW_main.gp.freq1_indirect, 3);
            }
        }

        [Fact]
        public void HOGWASH_narrows_the_lines_of_a_1D_spectrum_with_the_parameters_of_its_dialog()
        {
            // two lines of the same shape, 16 Hz (4 points) wide, on the points 384 and 717
            const double HZ1 = SW_HZ / 1024;
            Open(BrukerData.Write1D("p2d_hw", BrukerData.Decay(2048, SW_HZ, new[] { 128 * HZ1, -205 * HZ1 },
                new[] { 1.0e6, 0.5e6 }, 0.02)));
            Ui.Click("MenuProcessingFT");
            global_par gp = SW_main.gp;
            double height = gp.data_array[384];

            Ui.Answer(f =>
            {
                HogwashDialog d = (HogwashDialog)f;
                d.loop_gain = "0.2";
                d.threshold = "0.01";
                d.rec_width = "0";
                d.synmask = false;
                // The mask is the frequency of the first line in Hz, written in the program's
                // number format.
                d.fmask = (128 * HZ1).ToString(SW_main.num_format);
                d.frange = "300";
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("editHOGWASHParametersToolStripMenuItem");
            Assert.Equal(0.2, gp.loop_gain);
            Assert.Equal(300.0, gp.frange);

            Func<int, int> width = c =>
            {
                int n = 0;
                // The window of ±20 points stays inside the spectrum for both 384 and 717.
                for (int k = c - 20; k <= c + 20; k++) if (gp.data_array[k] >= 0.5 * gp.data_array[c]) n++;
                return n;
            };
            Assert.True(width(384) >= 3 && width(717) >= 3);
            Ui.Click("MenuProcessingHOGWASH");
            // each line is one point wide, of the same height, where it stood
            Assert.Equal(1, width(384));
            Assert.Equal(1, width(717));
            Assert.Equal(384, Top(gp.data_array));
            // Both heights must be within 5% of the height of the first line before narrowing, and
            // the second line at half of it.
            Assert.Equal(height, gp.data_array[384], 0.05 * height);
            Assert.Equal(0.5 * height, gp.data_array[717], 0.05 * height);
        }

        [Fact]
        public void HOGWASH_F1_narrows_the_F1_lines_with_the_parameters_of_the_processing_editor()
        {
            global_par gp = OpenAndProcess("p2d_hwf1");
            Ui.Answer(f =>
            {
                ProcParameterEditor e = (ProcParameterEditor)f;
                e.loop_gain_f1 = "0.2";
                e.threshold_f1 = "0.01";
                e.mask_points_f1 = "60";
                e.rec_width_f1 = "0";
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuEditProcessingParameters");
            // The editor's text 60 is stored as the integer 60.
            Assert.Equal(60, gp.mask_points_f1);

            int i = Point(F1_PTS[0]), j = Point(F2_PTS[0]);
            float peak = gp.rows_real[i, j];
            int before = Width(gp.rows_real, i, j, true);
            Ui.Click("MenuProcessing2D_HW_F1");
            Assert.True(before >= 3);
            Assert.Equal(1, Width(gp.rows_real, i, j, true));
            // The peak keeps its height to within 10%.
            Assert.Equal(peak, gp.rows_real[i, j], 0.1 * peak);
            // the weaker signal stays where it stood
            Assert.True(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[1])] > 0.3 * peak);
        }

        [Fact]
        public void MQ_MAS_toolbox_sets_the_shear_and_the_shearing_transform_processes_with_it()
        {
            global_par gp = OpenAndProcess("p2d_mq");
            float[,] plain = Copy(gp.rows_real);

            Ui.Answer(f =>
            {
                ((TextBox)Ui.Get<TextBox>(f, "ShearTextBox")).Text = "0";
                Ui.Get<Button>(f, "OK_Button").PerformClick();
            });
            Ui.Click("MenuProcessingMQ_Toolbox");
            Assert.Equal(0.0, P.mq_shear_angle);
            Ui.Click("MenuProcessingMQShear");
            // no shear: the signals of the plain transform, where they stood
            for (int s = 0; s < AMPS.Length; s++)
            {
                int i = Point(F1_PTS[s]), j = Point(F2_PTS[s]);
                // With zero shear the ratio to the plain transform is 1 to one decimal place, and
                // each signal stays a maximum along F1.
                Assert.Equal(1.0, gp.rows_real[i, j] / plain[i, j], 1);
                Assert.True(gp.rows_real[i, j] > gp.rows_real[i + 1, j] && gp.rows_real[i, j] > gp.rows_real[i - 1, j]);
            }

            Ui.Answer(f =>
            {
                ((TextBox)Ui.Get<TextBox>(f, "ShearTextBox")).Text = "30";
                Ui.Get<Button>(f, "OK_Button").PerformClick();
            });
            Ui.Click("MenuProcessingMQ_Toolbox");
            Assert.Equal(30.0, P.mq_shear_angle);
            Ui.Click("MenuProcessingMQShear");
            Assert.Equal(1, gp.display_mode);
            // A shear of 30 changes the value at the off-diagonal signal.
            Assert.NotEqual(plain[Point(F1_PTS[1]), Point(F2_PTS[1])], gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[1])]);
        }

        [Fact]
        public void Convert_field_scales_the_frequencies_and_keeps_the_ppm_axis()
        {
            Open(BrukerData.Write1D("p2d_field", BrukerData.Decay(2048, SW_HZ, new[] { 500.0 }, new[] { 1.0e6 })));
            Ui.Click("MenuProcessingFT");
            data_par q = Q;
            int top = Top(SW_main.gp.data_array);
            // ppm is the frequency in Hz divided by SF in MHz.
            double ppm = (q.offset - top * q.hzperpt) / q.SF;

            string shown = null;
            Ui.Answer(f =>
            {
                FieldConverter c = (FieldConverter)f;
                shown = c.curr_freq;
                c.desired_freq = "600.195";
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuProcessingConvertField");

            // The current frequency is shown with six decimals.
            Assert.Equal("400.130000", shown);
            Assert.Equal(600.195, q.SFO1, 9);
            Assert.Equal(600.195, q.SF, 9);
            Assert.True(q.field_converted);
            Assert.Equal(ppm, (q.offset - top * q.hzperpt) / q.SF, 9);
            // 600.195 / 400.13 = 1.5, so the line at 500 Hz moves to 750 Hz while its ppm value
            // stays the same.
            Assert.Equal(500.0 * 1.5, q.offset - top * q.hzperpt, 0);
        }

        // ---- the rules underneath ----

        // a spectrum of rows (F1) by points (F2), 1 Hz a point, point 0 at 100 Hz on both axes
        static global_par Spectrum(float[,] rows, out data_par q, out data_par q_ind)
        {
            // q is the F2 axis (points) and q_ind is the F1 axis (rows); freq1/freq2 are set to
            // the first and last points, 100 and 100 - (n - 1), so the whole matrix is in view.
            q = new data_par { SI = rows.GetLength(1), offset = 100.0, hzperpt = 1.0 };
            q_ind = new data_par { SI = rows.GetLength(0), offset = 100.0, hzperpt = 1.0 };
            return new global_par
            {
                rows_real = rows,
                freq1 = 100.0, freq2 = 100.0 - (q.SI - 1),
                freq1_indirect = 100.0, freq2_indirect = 100.0 - (q_ind.SI - 1)
            };
        }

        [Fact]
        public void Projections_take_the_largest_value_and_sums_add_up_over_the_points_in_view()
        {
            data_par q, q_ind;
            global_par gp = Spectrum(new float[,] { { 1, -5, 2 }, { 4, 3, -6 }, { -2, 7, 1 }, { 0, 1, 9 } }, out q, out q_ind);

            util_2D.calc_F2_projection(gp, q, q_ind);
            // The column maxima are max(1, 4, -2, 0) = 4, max(-5, 3, 7, 1) = 7 and max(2, -6, 1,
            // 9) = 9.
            Assert.Equal(new double[] { 4, 7, 9 }, gp.f2_trace);
            Assert.Equal(100.0, gp.offset_f2_trace);
            Assert.Equal(1.0, gp.hzperpt_f2_trace);
            util_2D.calc_F2_sum(gp, q, q_ind);
            Assert.Equal(new double[] { 3, 6, 6 }, gp.f2_trace);
            util_2D.calc_F1_projection(gp, q, q_ind);
            Assert.Equal(new double[] { 2, 4, 7, 9 }, gp.f1_trace);
            util_2D.calc_F1_sum(gp, q, q_ind);
            // The row sums are 1 - 5 + 2 = -2, 4 + 3 - 6 = 1, -2 + 7 + 1 = 6 and 0 + 1 + 9 = 10.
            Assert.Equal(new double[] { -2, 1, 6, 10 }, gp.f1_trace);

            // zoomed in: F1 rows 1 and 2 (99 .. 98 Hz), F2 points 0 and 1 (100 .. 99 Hz)
            gp.freq1_indirect = 99.0; gp.freq2_indirect = 98.0;
            gp.freq1 = 100.0; gp.freq2 = 99.0;
            util_2D.calc_F2_projection(gp, q, q_ind);
            // Every column still gets a value, but only rows 1 and 2 count: column 2 gives max(-6,
            // 1) = 1.
            Assert.Equal(new double[] { 4, 7, 1 }, gp.f2_trace);
            util_2D.calc_F2_sum(gp, q, q_ind);
            Assert.Equal(new double[] { 2, 10, -5 }, gp.f2_trace);
            util_2D.calc_F1_projection(gp, q, q_ind);
            Assert.Equal(new double[] { 1, 4, 7, 1 }, gp.f1_trace);
            util_2D.calc_F1_sum(gp, q, q_ind);
            // Only points 0 and 1 are summed: for row 0 this is 1 - 5 = -4.
            Assert.Equal(new double[] { -4, 7, 5, 1 }, gp.f1_trace);
        }

        [Fact]
        public void Symmetrize_keeps_the_smaller_of_each_pair_signed_or_by_size()
        {
            data_par q, q_ind;
            float[,] a = { { 1, -5, 2 }, { 4, 3, -6 }, { -2, 7, 1 } };
            global_par gp = Spectrum((float[,])a.Clone(), out q, out q_ind);
            Proc_2D.sym_2D(0, gp, q, q, q_ind, q_ind);
            // With mode 0, each pair is set to its signed smaller value: (-5, 4) gives -5, (2, -2)
            // gives -2 and (-6, 7) gives -6; the diagonal is kept.
            Assert.Equal(new float[,] { { 1, -5, -2 }, { -5, 3, -6 }, { -2, -6, 1 } }, gp.rows_real);
            gp.rows_real = (float[,])a.Clone();
            Proc_2D.sym_2D(1, gp, q, q, q_ind, q_ind);
            // With mode 1 the value of smaller size is kept: (-5, 4) gives 4 and (-6, 7) gives -6,
            // and for the tie of 2 and -2 both become 2.
            Assert.Equal(new float[,] { { 1, 4, 2 }, { 4, 3, -6 }, { 2, -6, 1 } }, gp.rows_real);
        }

        [Fact]
        public void The_F1_transform_puts_a_signal_at_its_frequency_whatever_the_detection_mode()
        {
            // one column of 32 complex t1 points at +5 points from the middle of 64, as States
            // pairs, as States-TPPI (every other complex point negated) and, for two quadrant
            // (QF) detection, as one complex point an increment (real and imaginary rows)
            int[] modes = { 3, 4, 0 };
            foreach (int mc2 in modes)
            {
                // With QF detection, 32 rows hold one complex point each; the pair modes use 64
                // rows.
                int td = mc2 == 0 ? 32 : 64;
                data_par p = new data_par { SI = 1, data_mode = 2 };
                data_par q = new data_par { SI = 1, data_mode = 2 };
                data_par p_ind = new data_par { SI = 64, MC2 = mc2, fcor = 0.5 };
                // A sweep width of 1.0 ppm at 64 MHz is 64 Hz over 64 points, which gives the 1 Hz
                // per point asserted below.
                data_par q_ind = new data_par { SI = 64, TD = td, SW = 1.0, SFO1 = 64.0 };
                global_par gp = new global_par();
                // This sets up 64 rows of one point, with the imaginary rows used by the QF case.
                util_2D.alloc_rows(64, 1, gp, q, q_ind);
                for (int k = 0; k < 32; k++)
                {
                    // This is 5 cycles over 64 points, so the signal is +5 points from the middle.
                    double arg = 2 * Math.PI * 5 * k / 64.0;
                    double sign = mc2 == 4 && k % 2 == 1 ? -1 : 1;
                    if (mc2 == 0)
                    {
                        gp.rows_real[k, 0] = (float)Math.Cos(arg);
                        gp.rows_imag[k, 0] = (float)Math.Sin(arg);
                    }
                    else
                    {
                        gp.rows_real[2 * k, 0] = (float)(sign * Math.Cos(arg));
                        gp.rows_real[2 * k + 1, 0] = (float)(sign * Math.Sin(arg));
                    }
                }
                Assert.True(Proc_2D.proc_columns(gp, p, q, p_ind, q_ind));
                double[] column = new double[64];
                for (int i = 0; i < 64; i++) column[i] = gp.rows_real[i, 0];
                // Point 27 is 5 points from the middle of 64, by the same rule as Point.
                Assert.Equal(32 - 5, Top(column));
                Assert.Equal(1.0, q_ind.hzperpt, 9);
            }
        }
    }
}
