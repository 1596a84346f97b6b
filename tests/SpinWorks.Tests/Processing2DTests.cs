using System;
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
    public class Processing2DTests
    {
        const int TD2 = 256;            // values of each F2 FID: 128 complex points, SI 128
        const int TD1 = 128;            // increments: 64 States pairs, SI 128
        const double SW = 10.0;
        const double SFO1 = 400.13;
        const double SW_HZ = SW * SFO1;
        const double HZ_PT = SW_HZ / 128;

        // the two signals, in points from the carrier (positive = higher frequency)
        static readonly int[] F2_PTS = { 20, -30 };
        static readonly int[] F1_PTS = { 20, 10 };
        static readonly double[] AMPS = { 1.0e6, 0.5e6 };

        /// <summary>
        /// The ser of the States data set: increment pair k holds the F2 FIDs times the cosine
        /// and the sine of each signal's F1 frequency at t1 = k / SW1.
        /// </summary>
        static string WriteStates(string name)
        {
            double[][] rows = new double[TD1][];
            for (int k = 0; k < TD1 / 2; k++)
            {
                double t1 = k / SW_HZ;
                rows[2 * k] = new double[TD2];
                rows[2 * k + 1] = new double[TD2];
                for (int s = 0; s < AMPS.Length; s++)
                {
                    double[] fid = BrukerData.Decay(TD2, SW_HZ, new[] { F2_PTS[s] * HZ_PT }, new[] { AMPS[s] }, 0.05);
                    double arg = 2 * Math.PI * F1_PTS[s] * HZ_PT * t1;
                    double decay = Math.Exp(-t1 / 0.05);
                    for (int v = 0; v < TD2; v++)
                    {
                        rows[2 * k][v] += fid[v] * Math.Cos(arg) * decay;
                        rows[2 * k + 1][v] += fid[v] * Math.Sin(arg) * decay;
                    }
                }
            }
            return BrukerData.Write2D(name, rows, SW, SW, SFO1, SFO1, fnmode: 4);
        }

        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        /// <summary>Opens the States data set and processes it with the Process button.</summary>
        static void OpenAndProcess(string name)
        {
            Open(WriteStates(name));
            Ui.Click("ProcessButton");
        }

        static data_par Q { get { return Ui.Get<data_par>("q"); } }
        static data_par Q_F1 { get { return Ui.Get<data_par>("q_f1"); } }

        // the point of a frequency given in points from the carrier
        static int Point(int from_carrier) { return 64 - from_carrier; }

        // the point of the largest value of a trace
        static int Top(double[] trace)
        {
            int top = 0;
            for (int i = 1; i < trace.Length; i++)
                if (trace[i] > trace[top]) top = i;
            return top;
        }

        [Fact]
        public void Process_button_transforms_F2_then_F1_and_the_cross_peaks_stand_at_their_frequencies()
        {
            OpenAndProcess("p2d_process");
            global_par gp = SW_main.gp;

            Assert.Equal(2, gp.dimensions_processed);
            Assert.Equal(1, gp.display_mode);
            Assert.Equal(128, gp.rows_real.GetLength(0));
            Assert.Equal(128, gp.rows_real.GetLength(1));
            for (int s = 0; s < AMPS.Length; s++)
            {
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
            Assert.True(Math.Abs(gp.rows_real[Point(F1_PTS[1]), Point(F2_PTS[0])]) < 0.05 * gp.data_max_2D);
            // contour levels run up to the largest point
            Assert.Equal(gp.data_max_2D, gp.pos_level[gp.n_levels - 1].value, 3);
            Assert.True(gp.pos_level[0].value > 0 && gp.pos_level[0].value < gp.pos_level[1].value);
        }
    }
}
