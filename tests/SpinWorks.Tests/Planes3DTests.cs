using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// 3D processing and the plane display from the program's start: a Bruker 3D ser (acqus,
    /// acqu2s, acqu3s) with one signal at a known frequency in each dimension, States in both
    /// indirect ones, opened as the user opens it and processed through Processing > 3D.
    /// </summary>
    public class Planes3DTests : IDisposable
    {
        const int TDX = 128;            // values of each X FID: 64 complex points
        const int TDY = 32;             // Y increments (acqu2s): 16 States pairs
        const int TDZ = 32;             // Z increments (acqu3s): 16 States pairs
        const int SIX = 64, SIY = 32, SIZ = 32;
        const double SW = 10.0;
        const double SFO1 = 400.13;
        const double SW_HZ = SW * SFO1;

        // the signal, in points from the carrier of each dimension's spectrum
        const int PX = 10, PY = 5, PZ = -6;

        /// <summary>
        /// A 3D data set: acqus, acqu2s and acqu3s, pdata/1 proc(s), proc2(s) and proc3(s), title
        /// and ser. The ser holds the X FIDs with X fastest, then Y (acqu2s), then Z (acqu3s)
        /// (AQSEQ 0), each FID filling whole blocks of 1024 bytes. fx, fy, fz in Hz from each
        /// carrier; sw in ppm in every dimension. Returns the ser's path.
        /// </summary>
        static string Write3D(string name, double fx, double fy, double fz)
        {
            string dir = BrukerData.Experiment(name);
            BrukerData.Pars(Path.Combine(dir, "acqus"), "TD", TDX, "SW", SW, "SFO1", SFO1, "NUC1", "<1H>",
                "PULPROG", "<noesyhsqc3d>", "BYTORDA", 0, "DTYPA", 0, "AQ_mod", 3, "DIGMOD", 0,
                "DECIM", 1, "DSPFVS", 0, "GRPDLY", 0, "NS", 4, "INSTRUM", "<test>", "AQSEQ", 0);
            foreach (string f in new[] { "acqu2s", "acqu3s" })
                BrukerData.Pars(Path.Combine(dir, f), "TD", f == "acqu2s" ? TDY : TDZ, "SW", SW, "SFO1", SFO1,
                    "NUC1", "<1H>", "FnMODE", 4);
            string pdata = Path.Combine(dir, "pdata", "1");
            foreach (string f in new[] { "proc", "procs" })
                BrukerData.Pars(Path.Combine(pdata, f), "SI", SIX, "SF", SFO1, "WDW", 0, "LB", 0, "GB", 0,
                    "SSB", 0, "PHC0", 0, "PHC1", 0, "PH_mod", 0);
            foreach (string f in new[] { "proc2", "proc2s", "proc3", "proc3s" })
                BrukerData.Pars(Path.Combine(pdata, f), "SI", f.StartsWith("proc2") ? SIY : SIZ, "SF", SFO1,
                    "WDW", 0, "LB", 0, "GB", 0, "SSB", 0, "PHC0", 0, "PHC1", 0, "PH_mod", 0, "MC2", 3);
            File.WriteAllText(Path.Combine(pdata, "title"), "test 3D");

            double[] fid = BrukerData.Decay(TDX, SW_HZ, new[] { fx }, new[] { 1.0e6 }, 0.02);
            string ser = Path.Combine(dir, "ser");
            using (BinaryWriter w = new BinaryWriter(File.Create(ser)))
            {
                for (int iz = 0; iz < TDZ; iz++)
                    for (int iy = 0; iy < TDY; iy++)
                    {
                        double a = States(iy, fy) * States(iz, fz);
                        foreach (double v in fid) w.Write((int)Math.Round(v * a));
                        for (int i = fid.Length; i % 256 != 0; i++) w.Write(0);
                    }
            }
            return ser;
        }

        // increment k of a States pair series: cosine, then sine, of the frequency at t = pair / SW
        static double States(int k, double f)
        {
            double t = (k / 2) / SW_HZ;
            double arg = 2 * Math.PI * f * t;
            return (k % 2 == 0 ? Math.Cos(arg) : Math.Sin(arg)) * Math.Exp(-t / 0.02);
        }

        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            Application.DoEvents();
        }

        static data_par Par(string name) { return Ui.Get<data_par>(name); }

        // cube indices of the signal: X, Y (acqu2s), Z (acqu3s)
        const int IX = SIX / 2 - PX, IY = SIY / 2 - PY, IZ = SIZ / 2 - PZ;

        /// <summary>Opens a new data set of the signal; the display starts with its first FID.</summary>
        static global_par Open3D(string name)
        {
            Open(Write3D(name, PX * SW_HZ / SIX, PY * SW_HZ / SIY, PZ * SW_HZ / SIZ));
            return SW_main.gp;
        }

        static int[] Max(float[,,] c)
        {
            int bi = 0, bj = 0, bk = 0;
            for (int i = 0; i < c.GetLength(0); i++)
                for (int j = 0; j < c.GetLength(1); j++)
                    for (int k = 0; k < c.GetLength(2); k++)
                        if (c[i, j, k] > c[bi, bj, bk]) { bi = i; bj = j; bk = k; }
            return new[] { bi, bj, bk };
        }

        static float Max(float[,] rows, out int bi, out int bj)
        {
            bi = 0; bj = 0;
            for (int i = 0; i < rows.GetLength(0); i++)
                for (int j = 0; j < rows.GetLength(1); j++)
                    if (rows[i, j] > rows[bi, bj]) { bi = i; bj = j; }
            return rows[bi, bj];
        }

        // the frequency of a point of an axis, and that of the signal in the same dimension
        static double Hz(data_par q, int point) { return q.offset - point * q.hzperpt; }

        /// <summary>
        /// Answers every modal message box until stop is called, keeping their texts.
        /// </summary>
        static Action Collect(System.Collections.Generic.List<string> texts)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal)
                    {
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        texts.Add(text == null ? f.Text : (string)text.GetValue(f));
                        f.Close();
                        return;
                    }
            };
            timer.Start();
            return () => { timer.Stop(); timer.Dispose(); };
        }

        static void Edit(Action<ProcParameterEditor> set)
        {
            Ui.Answer(f => { set((ProcParameterEditor)f); f.DialogResult = DialogResult.OK; });
            Ui.Click("EditParButton");
        }

        /// <summary>
        /// Tests that come later expect the 1D controls: a 3D test ends with a small 1D spectrum
        /// opened.
        /// </summary>
        public void Dispose()
        {
            Proc_3D.XYZ = null;
            if (Par("q").data_mode != 0)
                Open(BrukerData.Write1D("p3d_leave", BrukerData.Decay(256, SW_HZ, new[] { 0.0 }, new[] { 1e5 }), SW, SFO1));
        }

        [Fact]
        public void XY_planes_then_Z_put_the_peak_at_the_three_frequencies()
        {
            global_par gp = Open3D("p3d_xyz");
            Ui.Click("MenuProcessing3D_ProcessXY");
            Assert.Equal(2, gp.dimensions_processed);
            Assert.Equal(1, gp.mode_3D);
            Assert.Equal(1, gp.display_mode);
            for (int k = 0; k < TDZ; k++)
                Assert.True(File.Exists(Path.Combine(Par("q").data_folder, "SW_3D", "3D_XYt_rr." + k)));
            // plane 0 (the first Z increment) shows the signal at its X and Y points
            int i, j;
            Max(gp.rows_real, out i, out j);
            Assert.Equal(new[] { IY, IX }, new[] { i, j });

            Ui.Click("MenuProcessing3D_ProcessZ");
            Assert.Equal(3, gp.dimensions_processed);
            Assert.Equal(new[] { SIX, SIY, SIZ }, new[] { Proc_3D.XYZ.GetLength(0), Proc_3D.XYZ.GetLength(1), Proc_3D.XYZ.GetLength(2) });
            Assert.Equal(new[] { IX, IY, IZ }, Max(Proc_3D.XYZ));
            Assert.Equal(PX * SW_HZ / SIX, Hz(Par("q"), IX), 6);
            Assert.Equal(PY * SW_HZ / SIY, Hz(Par("q_f2"), IY), 6);
            Assert.Equal(PZ * SW_HZ / SIZ, Hz(Par("q_f1"), IZ), 6);
            // the display: XY plane 0 of the cube, Y across the indirect axis
            Assert.Equal(0, gp.current_plane);
            Assert.Equal(Par("q_f2").offset, gp.freq1_indirect);
            Assert.Equal(Proc_3D.XYZ[IX, IY, 0], gp.rows_real[IY, IX]);
        }

        [Fact]
        public void XZ_planes_then_Y_put_the_peak_at_the_three_frequencies()
        {
            global_par gp = Open3D("p3d_xzy");
            Ui.Click("MenuProcessing3D_ProcessXZ");
            Assert.Equal(2, gp.dimensions_processed);
            Assert.Equal(0, gp.mode_3D);
            for (int k = 0; k < TDY; k++)
                Assert.True(File.Exists(Path.Combine(Par("q").data_folder, "SW_3D", "3D_XZt_rr." + k)));
            int i, j;
            Max(gp.rows_real, out i, out j);
            Assert.Equal(new[] { IZ, IX }, new[] { i, j });

            Ui.Click("MenuProcessing3D_ProcessY");
            Assert.Equal(3, gp.dimensions_processed);
            Assert.Equal(new[] { IX, IY, IZ }, Max(Proc_3D.XYZ));
            Assert.Equal(PY * SW_HZ / SIY, Hz(Par("q_f2"), IY), 6);
            Assert.Equal(PZ * SW_HZ / SIZ, Hz(Par("q_f1"), IZ), 6);
            Assert.Equal(Par("q_f1").offset, gp.freq1_indirect);
            Assert.Equal(Proc_3D.XYZ[IX, 0, IZ], gp.rows_real[IZ, IX]);
        }

        [Fact]
        public void First_XY_and_first_XZ_plane_are_processed_and_shown_alone()
        {
            global_par gp = Open3D("p3d_first");
            string folder = Par("q").data_folder;
            int i, j;
            Ui.Click("MenuProcessing3D_FirstXY_Plane");
            Assert.Equal(1, gp.mode_3D);
            Assert.Equal(2, gp.dimensions_processed);
            Assert.True(File.Exists(Path.Combine(folder, "SW_3D", "3D_XYt_rr.0")));
            Assert.False(File.Exists(Path.Combine(folder, "SW_3D", "3D_XYt_rr.1")));
            Max(gp.rows_real, out i, out j);
            Assert.Equal(new[] { IY, IX }, new[] { i, j });

            Ui.Click("MenuProcessing3D_FirstXZ_Plane");
            Assert.Equal(0, gp.mode_3D);
            Assert.True(File.Exists(Path.Combine(folder, "SW_3D", "3D_XZt_rr.0")));
            Assert.False(File.Exists(Path.Combine(folder, "SW_3D", "3D_XZt_rr.1")));
            Max(gp.rows_real, out i, out j);
            Assert.Equal(new[] { IZ, IX }, new[] { i, j });
        }

        [Fact]
        public void Plane_buttons_step_through_the_planes_and_the_view_menu_turns_the_cube()
        {
            global_par gp = Open3D("p3d_planes");
            Ui.Click("MenuProcessing3D_ProcessXY");
            // planes on disk: + shows the next Z increment as saved
            Ui.Click("toolStripPlanePlus");
            Assert.Equal(1, gp.current_plane);
            byte[] saved = File.ReadAllBytes(Path.Combine(Par("q").data_folder, "SW_3D", "3D_XYt_rr.1"));
            Assert.Equal(BitConverter.ToSingle(saved, 4 * (IY * SIX + IX)), gp.rows_real[IY, IX]);

            Ui.Click("MenuProcessing3D_ProcessZ");
            float[,,] c = Proc_3D.XYZ;
            Ui.Click("toolStripPlaneMinus");        // at the first plane: stays
            Assert.Equal(0, gp.current_plane);
            for (int k = 0; k < IZ; k++) Ui.Click("toolStripPlanePlus");
            Assert.Equal(IZ, gp.current_plane);
            int i, j;
            Assert.Equal(c[IX, IY, IZ], Max(gp.rows_real, out i, out j));
            Assert.Equal(new[] { IY, IX }, new[] { i, j });
            Ui.Click("toolStripPlaneMinus");
            Assert.Equal(IZ - 1, gp.current_plane);
            for (int y = 0; y < SIY; y++)
                for (int x = 0; x < SIX; x++)
                    Assert.Equal(c[x, y, IZ - 1], gp.rows_real[y, x]);
            // leaving the button draws the whole view again
            ToolStripItem minus = Ui.Get<ToolStripItem>("toolStripPlaneMinus");
            typeof(ToolStripItem).GetMethod("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(minus, new object[] { EventArgs.Empty });
            Application.DoEvents();
            Assert.False(Ui.Get<bool>("plane_stepped"));
            for (int k = IZ - 1; k < SIZ + 3; k++) Ui.Click("toolStripPlanePlus");
            Assert.Equal(SIZ - 1, gp.current_plane);    // stops at the last

            // the same cube as XZ planes, one for each Y point
            gp.current_plane = 0;
            Ui.Click("MenuView_3D_XZ");
            Assert.Equal(0, gp.mode_3D);
            Assert.Equal(Par("q_f1").offset, gp.freq1_indirect);
            Assert.Equal(new[] { SIZ, SIX }, new[] { gp.rows_real.GetLength(0), gp.rows_real.GetLength(1) });
            for (int k = 0; k < IY; k++) Ui.Click("toolStripPlanePlus");
            Assert.Equal(c[IX, IY, IZ], Max(gp.rows_real, out i, out j));
            Assert.Equal(new[] { IZ, IX }, new[] { i, j });
            Ui.Click("MenuView_3D_XY");
            Assert.Equal(1, gp.mode_3D);
            Assert.Equal(IY, gp.current_plane);
            Assert.Equal(Par("q_f2").offset, gp.freq1_indirect);
            for (int x = 0; x < SIX; x++) Assert.Equal(c[x, 3, IY], gp.rows_real[3, x]);
        }

        [Fact]
        public void Phase_correct_planes_turns_the_cube_in_the_direct_and_the_current_indirect_dimension()
        {
            global_par gp = Open3D("p3d_phase");
            Ui.Click("MenuProcessing3D_ProcessXY");
            Ui.Click("MenuProcessing3D_ProcessZ");
            float top = Proc_3D.XYZ[IX, IY, IZ];

            // 90 degrees in X: the line turns to dispersion, -90 brings it back
            Edit(ed => ed.ph0 = "90");
            Ui.Click("MenuProcessing3D_PhasePlanesDirect");
            Assert.Equal(90.0, Par("q").PHC0);
            Assert.InRange(Math.Abs(Proc_3D.XYZ[IX, IY, IZ]), 0, 0.2 * top);
            Assert.True(Proc_3D.XYZ[IX - 1, IY, IZ] * Proc_3D.XYZ[IX + 1, IY, IZ] < 0);
            Edit(ed => ed.ph0 = "-90");
            Ui.Click("MenuProcessing3D_PhasePlanesDirect");
            Assert.InRange(Proc_3D.XYZ[IX, IY, IZ], 0.9 * top, 1.1 * top);

            // XY planes on display: the current indirect dimension is Y
            Edit(ed => { ed.ph0 = "0"; ed.ph0_f2 = "90"; });
            Ui.Click("MenuProcessing3D_PhasePlanesIndirect");
            Assert.Equal(90.0, Par("q_f2").PHC0);
            Assert.InRange(Math.Abs(Proc_3D.XYZ[IX, IY, IZ]), 0, 0.2 * top);
            Assert.True(Proc_3D.XYZ[IX, IY - 1, IZ] * Proc_3D.XYZ[IX, IY + 1, IZ] < 0);
            // Z untouched: its neighbours keep their sign
            Assert.True(Proc_3D.XYZ[IX, IY - 1, IZ - 1] * Proc_3D.XYZ[IX, IY - 1, IZ + 1] > 0);
        }

        [Fact]
        public void Hilbert_transform_of_a_plane_rebuilds_its_imaginary_parts()
        {
            global_par gp = Open3D("p3d_ht");
            Ui.Click("MenuProcessing3D_ProcessXY");
            Ui.Click("MenuProcessing3D_ProcessZ");
            for (int k = 0; k < IZ; k++) Ui.Click("toolStripPlanePlus");
            float top = gp.rows_real[IY, IX];
            gp.rows_imag = null;
            gp.irows_real = null;
            gp.irows_imag = null;

            Ui.Click("MenuProcessing3D_HilbertDirect");
            Assert.InRange(Math.Abs(gp.rows_imag[IY, IX]), 0, 0.2 * top);
            Assert.True(gp.rows_imag[IY, IX - 1] * gp.rows_imag[IY, IX + 1] < 0);
            Assert.True(Math.Abs(gp.rows_imag[IY, IX + 1]) > 0.2 * top);

            Ui.Click("MenuProcessing3D_HilbertIndirect");
            Assert.InRange(Math.Abs(gp.irows_real[IY, IX]), 0, 0.2 * top);
            Assert.True(gp.irows_real[IY - 1, IX] * gp.irows_real[IY + 1, IX] < 0);
            Assert.InRange(gp.rows_real[IY, IX], 0.9 * top, 1.1 * top);
        }

        [Fact]
        public void Free_items_delete_the_imaginary_planes_on_disk_and_Z_is_processed_from_the_rest()
        {
            global_par gp = Open3D("p3d_free");
            Ui.Click("MenuProcessing3D_ProcessXY");
            string dir = Path.Combine(Par("q").data_folder, "SW_3D");
            Assert.True(File.Exists(Path.Combine(dir, "3D_XYt_ii.0")));

            Ui.Click("MenuProcessing3D_Free_Planes");
            foreach (string part in new[] { "ri", "ir", "ii" })
                Assert.Empty(Directory.GetFiles(dir, "3D_XYt_" + part + ".*"));
            Assert.Equal(TDZ, Directory.GetFiles(dir, "3D_XYt_rr.*").Length);

            Ui.Click("MenuProcessing3D_ProcessZ");
            Ui.Click("MenuProcessing3D_Free_rri");
            Assert.Equal(new[] { IX, IY, IZ }, Max(Proc_3D.XYZ));
        }

        [Fact]
        public void Auto_reference_sets_the_current_indirect_axis_from_the_direct_one()
        {
            global_par gp = Open3D("p3d_ref");
            Ui.Click("MenuProcessing3D_ProcessXY");
            Ui.Click("MenuProcessing3D_ProcessZ");
            data_par q = Par("q"), q_f2 = Par("q_f2");
            double offset = q_f2.offset, view = gp.freq1_indirect;

            Ui.Click("Reference3D_15N_D2O");
            Assert.Equal(q.SF * 0.101329118, q_f2.SF, 9);
            Assert.Equal((q_f2.SFO1 - q_f2.SF) * 1.0e6 + q_f2.SW * q_f2.SFO1 / 2.0, q_f2.offset, 6);
            Assert.Equal(view + q_f2.offset - offset, gp.freq1_indirect, 6);
            Ui.Click("Reference3D_13C_D2O");
            Assert.Equal(q.SF * 0.25144953, q_f2.SF, 9);
            Ui.Click("Reference3D_Homonuclear");
            Assert.Equal(q.SF, q_f2.SF);
            Assert.Equal(offset, q_f2.offset, 6);
            Assert.Equal(view, gp.freq1_indirect, 6);

            // XZ planes: the reference goes to Z
            Ui.Click("MenuView_3D_XZ");
            Ui.Click("Reference3D_13C_D2O");
            Assert.Equal(q.SF * 0.25144953, Par("q_f1").SF, 9);
        }

        [Fact]
        public void Process_Z_before_the_XY_planes_gives_the_codes_own_messages()
        {
            Open3D("p3d_z_first");
            System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
            Action stop = Collect(texts);
            Ui.Click("MenuProcessing3D_ProcessZ");
            stop();
            Assert.StartsWith("get_par_3D():", texts[0]);
            Assert.Contains("3D_par", texts[0]);
            Assert.Contains(texts, t => t.StartsWith("load_plane_3D(): no real-real data???"));
        }

        [Fact]
        public void Planes_are_read_kept_and_put_back_by_their_number()
        {
            // the ser, Y (acqu2s) increments within each Z (acqu3s) increment, as the AQSEQ 0
            // readers take it: value = row number * 1000 + point
            const int td = 8, tdy = 4, tdz = 6;
            global_par gp = new global_par();
            data_par q = new data_par { TD = td, SI = td, data_type = 0, data_folder = Path.Combine(Path.GetTempPath(), "spinworks_tests", "p3d_rules") + Path.DirectorySeparatorChar };
            data_par q_f2 = new data_par { TD = tdy, SI = tdy }, q_f1 = new data_par { TD = tdz, SI = tdz };
            gp.ser_buffer = new byte[tdz * tdy * 256 * 4];
            for (int row = 0; row < tdz * tdy; row++)
                for (int v = 0; v < td; v++)
                    BitConverter.GetBytes(row * 1000 + v).CopyTo(gp.ser_buffer, (row * 256 + v) * 4);
            gp.ser = new double[tdy, td];
            file_util.get_ser_XY_321(3, gp, q, q_f1, q_f2);         // XY plane 3: the Y rows of Z increment 3
            for (int y = 0; y < tdy; y++) Assert.Equal((3 * tdy + y) * 1000 + 5, gp.ser[y, 5]);
            gp.ser = new double[tdz, td];
            file_util.get_ser_XZ_321(2, gp, q, q_f1, q_f2);         // XZ plane 2: the Z rows of Y increment 2
            for (int z = 0; z < tdz; z++) Assert.Equal((z * tdy + 2) * 1000 + 5, gp.ser[z, 5]);

            // planes of the cube [X, Y, Z]: XY plane z holds [y, x], XZ plane y holds [z, x]
            float[,,] cube = new float[td, tdy, tdz];
            for (int x = 0; x < td; x++)
                for (int y = 0; y < tdy; y++)
                    for (int z = 0; z < tdz; z++)
                        cube[x, y, z] = x + 100 * y + 10000 * z;
            util_3D.load_XY_plane(4, cube, gp, q, q_f2);
            Assert.Equal(new[] { tdy, td }, new[] { gp.rows_real.GetLength(0), gp.rows_real.GetLength(1) });
            Assert.Equal(7 + 100 * 3 + 40000, gp.rows_real[3, 7]);
            // made ready for the plane processing: the imaginary quadrants are there
            Assert.Equal(gp.rows_real.Length, gp.irows_imag.Length);
            gp.rows_real[3, 7] = -1;
            util_3D.store_XY_plane(4, cube, gp, q, q_f2);
            Assert.Equal(-1, cube[7, 3, 4]);
            Assert.Equal(7 + 100 * 3 + 30000, cube[7, 3, 3]);
            gp.rows_real = gp.rows_imag = gp.irows_real = gp.irows_imag = null;
            util_3D.load_XZ_plane(2, cube, gp, q, q_f1);
            Assert.Equal(new[] { tdz, td }, new[] { gp.rows_real.GetLength(0), gp.rows_real.GetLength(1) });
            Assert.Equal(1 + 200 + 50000, gp.rows_real[5, 1]);

            // a plane saved to disk comes back from the file of its number and kind
            Directory.CreateDirectory(q.data_folder);
            file_util_3D.save_plane_3D(0, 2, gp, q, q_f1);
            Assert.True(File.Exists(q.data_folder + Path.Combine("SW_3D", "3D_XZt_rr.2")));
            float[,] kept = (float[,])gp.rows_real.Clone();
            util_3D.load_XZ_plane(0, cube, gp, q, q_f1);
            Assert.NotEqual(kept, gp.rows_real);
            file_util_3D.load_plane_XZt(2, gp, q, q_f1);
            Assert.Equal(kept, gp.rows_real);
        }
    }
}
