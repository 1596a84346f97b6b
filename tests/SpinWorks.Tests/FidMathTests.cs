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
    }
}
