using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Processing > FID Math Toolbox on FIDs opened through the program; its files are 32-bit
    /// integers in the data set's folder, like the fid and ser they come from.
    /// </summary>
    public class FidMathTests
    {
        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        /// <summary>
        /// A ser read into the main window by the readers that FileOpenBruker_2D calls, without
        /// the 2D display that opening it would also start.
        /// </summary>
        static void ReadSer(string path)
        {
            SW_main main = Ui.Main;
            data_par p = Ui.Get<data_par>("p"), q = Ui.Get<data_par>("q");
            data_par p_f1 = Ui.Get<data_par>("p_f1"), q_f1 = Ui.Get<data_par>("q_f1");
            q.data_folder = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            q.data_mode = global.Dim2;
            Assert.True(file_util.get_par(q.data_folder + "acqus", p, q, SW_main.gp));
            Assert.True(file_util.get_par(q.data_folder + "acqu2s", p_f1, q_f1, SW_main.gp));
            Assert.True(file_util.get_ser(path, SW_main.gp, p, q, p_f1, q_f1) > 0);
        }

        /// <summary>The toolbox as Processing > FID Math Toolbox opens it.</summary>
        static FID_MathDialog Toolbox()
        {
            Ui.Click("MenuProcessingFID_Math");
            return Application.OpenForms.OfType<FID_MathDialog>().Last();
        }

        static void Press(FID_MathDialog fmd, string button)
        {
            Ui.Get<Button>(fmd, button).PerformClick();
            Application.DoEvents();
        }

        static int[] Ints(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            int[] v = new int[b.Length / 4];
            Buffer.BlockCopy(b, 0, v, 0, b.Length);
            return v;
        }

        static int[] Round(double[] v)
        {
            return v.Select(x => (int)Math.Round(x)).ToArray();
        }

        [Fact]
        public void On_a_1D_fid_the_toolbox_adds_subtracts_phases_and_saves_and_refuses_to_overwrite_the_fid()
        {
            double[] a = BrukerData.Decay(256, 4000.0, new[] { 150.0 }, new[] { 20000.0 });
            double[] b = BrukerData.Decay(256, 4000.0, new[] { -420.0 }, new[] { 7000.0 }, 0.05, 30.0);
            string fid = BrukerData.Write1D("fidmath_1d", a);
            string dir = Path.GetDirectoryName(fid);
            BrukerData.Ints(Path.Combine(dir, "b"), b);
            Open(fid);
            int[] ia = Round(a), ib = Round(b);
            FID_MathDialog fmd = Toolbox();
            try
            {
                // the sum, then the difference through a multiplier of -1
                fmd.fid1 = "fid";
                fmd.fid2 = "b";
                fmd.fid_result = "sum";
                Ui.Answer(f => f.Close());   // the handler's "adding fids"
                Press(fmd, "AddSubButton");
                fmd.fid2_mult = "-1.0";
                fmd.fid_result = "diff";
                Ui.Answer(f => f.Close());
                Press(fmd, "AddSubButton");
                int[] sum = Ints(Path.Combine(dir, "sum")), diff = Ints(Path.Combine(dir, "diff"));
                Assert.Equal(256, sum.Length);
                for (int i = 0; i < 256; i++)
                {
                    Assert.Equal(ia[i] + ib[i], sum[i]);
                    Assert.Equal(ia[i] - ib[i], diff[i]);
                }

                // 90 degrees: the real part goes to the imaginary, the imaginary to minus the real
                fmd.phase0 = "90";
                fmd.phase_fid_output = "ph90";
                Press(fmd, "PhaseButton");
                int[] ph = Ints(Path.Combine(dir, "ph90"));
                Assert.Equal(256, ph.Length);
                for (int k = 0; k < 128; k++)
                {
                    Assert.InRange(ph[2 * k] + ia[2 * k + 1], -1, 1);
                    Assert.InRange(ph[2 * k + 1] - ia[2 * k], -1, 1);
                }

                // the FID in memory saved under a new name is the fid again, and can be added
                fmd.fid_output = "copy";
                Press(fmd, "SaveButton");
                Assert.Equal(ia, Ints(Path.Combine(dir, "copy")));

                // the acquisition data itself is not overwritten
                string message = null;
                fmd.fid_output = "fid";
                Ui.Answer(f => { message = Ui.Get<string>(f, "msgbox_text"); f.Close(); });
                Press(fmd, "SaveButton");
                Assert.Equal("Cannot overwrite acquisition data!", message);
                Assert.Equal(ia, Ints(fid));
            }
            finally
            {
                fmd.Close();
            }
        }

        [Fact]
        public void On_a_2D_ser_the_toolbox_splits_t1_phases_a_file_combines_phases_and_saves()
        {
            // 4 increments of 256 values: rows 0 and 2 are the cosine, 1 and 3 the sine parts
            double[][] rows = new double[4][];
            for (int r = 0; r < 4; r++)
                rows[r] = BrukerData.Decay(256, 4000.0, new[] { 100.0 + 50.0 * r }, new[] { 10000.0 + 1000.0 * r });
            string ser = BrukerData.Write2D("fidmath_2d", rows);
            string dir = Path.GetDirectoryName(ser);
            ReadSer(ser);
            int[][] ir = rows.Select(Round).ToArray();
            FID_MathDialog fmd = Toolbox();
            try
            {
                // split t1: the even rows to the real file, the odd rows to the imaginary file
                fmd.real_file = "cos";
                fmd.imag_file = "sin";
                Press(fmd, "SplitButton");
                Assert.Equal(ir[0].Concat(ir[2]).ToArray(), Ints(Path.Combine(dir, "cos")));
                Assert.Equal(ir[1].Concat(ir[3]).ToArray(), Ints(Path.Combine(dir, "sin")));

                // phase the rows of a file in place: row n by phase + n * increment
                fmd.phase0_file = "0";
                fmd.phase_incr_file = "90";
                fmd.phase_fid_file_inout = "sin";
                Press(fmd, "PhaseFileButton");
                int[] sin = Ints(Path.Combine(dir, "sin"));
                Assert.Equal(ir[1], sin.Take(256).ToArray());
                for (int k = 0; k < 128; k++)
                {
                    Assert.InRange(sin[256 + 2 * k] + ir[3][2 * k + 1], -1, 1);
                    Assert.InRange(sin[256 + 2 * k + 1] - ir[3][2 * k], -1, 1);
                }

                // a file that is not there is reported, and nothing is written
                string message = null;
                fmd.phase_fid_file_inout = "none";
                Ui.Answer(f => { message = Ui.Get<string>(f, "msgbox_text"); f.Close(); });
                Press(fmd, "PhaseFileButton");
                Assert.Contains("none", message);
                Assert.False(File.Exists(Path.Combine(dir, "none")));

                // combine: the first file back into the even rows, the second, times 2, into the odd
                fmd.fid1 = "cos";
                fmd.fid2 = "sin";
                fmd.fid2_mult = "2.0";
                fmd.fid_result = "comb";
                Press(fmd, "CombineButton");
                int[] comb = Ints(Path.Combine(dir, "comb"));
                Assert.Equal(4 * 256, comb.Length);
                Assert.Equal(ir[0], comb.Take(256).ToArray());
                Assert.Equal(sin.Take(256).Select(v => 2 * v).ToArray(), comb.Skip(256).Take(256).ToArray());
                Assert.Equal(ir[2], comb.Skip(512).Take(256).ToArray());

                // phase the ser in memory (now the combined one): each pair of rows by one more
                // increment, and write it out
                fmd.phase0 = "0";
                fmd.phase_incr = "90";
                fmd.phase_fid_output = "ph";
                Press(fmd, "PhaseButton");
                int[] ph = Ints(Path.Combine(dir, "ph"));
                Assert.Equal(comb.Take(512).ToArray(), ph.Take(512).ToArray());
                for (int k = 512; k < 1024; k += 2)
                {
                    Assert.InRange(ph[k] + comb[k + 1], -1, 1);
                    Assert.InRange(ph[k + 1] - comb[k], -1, 1);
                }

                // the phased ser in memory saved under a new name
                fmd.fid_output = "copy";
                Press(fmd, "SaveButton");
                Assert.Equal(ph, Ints(Path.Combine(dir, "copy")));
            }
            finally
            {
                fmd.Close();
                Ui.Get<data_par>("q").data_mode = global.Dim1;
            }
        }
    }
}
