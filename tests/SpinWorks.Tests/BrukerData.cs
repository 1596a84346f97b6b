using System;
using System.Globalization;
using System.IO;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Writes Bruker data sets in the layout that the readers in src/ expect: acqus (acqu2s and
    /// acqu3s for 2D and 3D), pdata/1/procs (proc2s, and proc and proc2 for 2D), a title, and a fid
    /// or ser of 32-bit little-endian integers, real and imaginary points interleaved.
    /// </summary>
    static class BrukerData
    {
        /// <summary>A new, empty experiment folder "name/expno" under the temporary folder.</summary>
        public static string Experiment(string name, int expno = 1)
        {
            string dir = Path.Combine(Path.GetTempPath(), "spinworks_tests", name, expno.ToString());
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "pdata", "1"));
            return dir;
        }

        /// <summary>A parameter file of "##$KEY= value" lines from key, value pairs.</summary>
        public static void Pars(string path, params object[] pairs)
        {
            using (StreamWriter w = new StreamWriter(path))
            {
                w.WriteLine("##TITLE= Parameter file");
                for (int i = 0; i < pairs.Length; i += 2)
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "##${0}= {1}", pairs[i], pairs[i + 1]));
                w.WriteLine("##END=");
            }
        }

        /// <summary>Points as rounded 32-bit little-endian integers.</summary>
        public static void Ints(string path, double[] points)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                foreach (double v in points) w.Write((int)Math.Round(v));
        }

        /// <summary>
        /// A complex FID of td/2 points (td values) with a decaying cosine and sine at each offset
        /// (Hz from the carrier), of the given amplitudes, phase (degrees) and decay time t2 (s).
        /// </summary>
        public static double[] Decay(int td, double sw_hz, double[] offsets, double[] amplitudes,
            double t2 = 0.1, double phase = 0.0)
        {
            double[] fid = new double[td];
            for (int k = 0; k < td / 2; k++)
            {
                double t = k / sw_hz;
                for (int n = 0; n < offsets.Length; n++)
                {
                    double arg = 2 * Math.PI * offsets[n] * t + phase * Math.PI / 180.0;
                    double a = amplitudes[n] * Math.Exp(-t / t2);
                    fid[2 * k] += a * Math.Cos(arg);
                    fid[2 * k + 1] += a * Math.Sin(arg);
                }
            }
            return fid;
        }

        /// <summary>
        /// A 1D data set: acqus, procs, title and fid. The points are interleaved real and
        /// imaginary values (td of them); sw is in ppm, sfo1 in MHz. Returns the fid's path.
        /// </summary>
        public static string Write1D(string name, double[] points, double sw = 10.0, double sfo1 = 400.13,
            string nucleus = "1H", string pulprog = "zg30", int si = 0, int expno = 1, string title = "test spectrum")
        {
            string dir = Experiment(name, expno);
            Pars(Path.Combine(dir, "acqus"), "TD", points.Length, "SW", sw, "SFO1", sfo1, "NUC1", "<" + nucleus + ">",
                "PULPROG", "<" + pulprog + ">", "BYTORDA", 0, "DTYPA", 0, "AQ_mod", 3, "DIGMOD", 0,
                "DECIM", 1, "DSPFVS", 0, "GRPDLY", 0, "NS", 8, "INSTRUM", "<test>");
            Pars(Path.Combine(dir, "pdata", "1", "procs"), "SI", si > 0 ? si : points.Length / 2, "SF", sfo1,
                "WDW", 0, "LB", 0, "GB", 0, "SSB", 0, "PHC0", 0, "PHC1", 0, "PH_mod", 0, "REVERSE", "no");
            File.WriteAllText(Path.Combine(dir, "pdata", "1", "title"), title);
            string fid = Path.Combine(dir, "fid");
            Ints(fid, points);
            return fid;
        }

        /// <summary>
        /// A 2D data set: acqus and acqu2s, pdata/1 proc(s) and proc2(s), title and ser. rows holds
        /// the FIDs of the increments, each of td2 interleaved values; sw and sw1 in ppm.
        /// fnmode is the indirect acquisition mode; si and si1 the spectrum sizes (by default one
        /// point a complex F2 point and one an increment). Returns the ser's path.
        /// </summary>
        public static string Write2D(string name, double[][] rows, double sw = 10.0, double sw1 = 10.0,
            double sfo1 = 400.13, double sfo1_f1 = 400.13, int fnmode = 5, string nucleus = "1H", string nucleus_f1 = "1H",
            int si = 0, int si1 = 0)
        {
            string dir = Experiment(name);
            int td2 = rows[0].Length;
            Pars(Path.Combine(dir, "acqus"), "TD", td2, "SW", sw, "SFO1", sfo1, "NUC1", "<" + nucleus + ">",
                "PULPROG", "<cosygpqf>", "BYTORDA", 0, "DTYPA", 0, "AQ_mod", 3, "DIGMOD", 0,
                "DECIM", 1, "DSPFVS", 0, "GRPDLY", 0, "NS", 8, "INSTRUM", "<test>");
            Pars(Path.Combine(dir, "acqu2s"), "TD", rows.Length, "SW", sw1, "SFO1", sfo1_f1, "NUC1", "<" + nucleus_f1 + ">",
                "FnMODE", fnmode);
            foreach (string f in new[] { "proc", "procs" })
                Pars(Path.Combine(dir, "pdata", "1", f), "SI", si > 0 ? si : td2 / 2, "SF", sfo1, "WDW", 0, "LB", 0, "GB", 0,
                    "SSB", 0, "PHC0", 0, "PHC1", 0, "PH_mod", 0);
            foreach (string f in new[] { "proc2", "proc2s" })
                Pars(Path.Combine(dir, "pdata", "1", f), "SI", si1 > 0 ? si1 : rows.Length, "SF", sfo1_f1, "WDW", 0, "LB", 0, "GB", 0,
                    "SSB", 0, "PHC0", 0, "PHC1", 0, "PH_mod", 0, "MC2", fnmode - 1);
            File.WriteAllText(Path.Combine(dir, "pdata", "1", "title"), "test 2D");
            string ser = Path.Combine(dir, "ser");
            using (BinaryWriter w = new BinaryWriter(File.Create(ser)))
                foreach (double[] row in rows)
                {
                    foreach (double v in row) w.Write((int)Math.Round(v));
                    // each row of a ser file fills whole blocks of 1024 bytes
                    for (int i = row.Length; i % 256 != 0; i++) w.Write(0);
                }
            return ser;
        }

        /// <summary>
        /// A 3D data set: acqus, acqu2s and acqu3s, pdata/1 proc(s), proc2(s) and proc3(s), title
        /// and ser. planes[k][i] is the FID of increment k of acqu2s and i of acqu3s; in the ser
        /// the acqu3s increments follow each other within an acqu2s increment, each row filling
        /// whole blocks of 1024 bytes. sw, sw2 and sw3 in ppm. Returns the ser's path.
        /// </summary>
        public static string Write3D(string name, double[][][] planes, double sw = 10.0, double sw2 = 30.0,
            double sw3 = 80.0, double sfo1 = 600.13, double sfo2 = 60.81, double sfo3 = 150.9)
        {
            string dir = Experiment(name);
            int td = planes[0][0].Length, td2 = planes.Length, td3 = planes[0].Length;
            Pars(Path.Combine(dir, "acqus"), "TD", td, "SW", sw, "SFO1", sfo1, "NUC1", "<1H>",
                "PULPROG", "<hncogp3d>", "BYTORDA", 0, "DTYPA", 0, "AQ_mod", 3, "DIGMOD", 0,
                "DECIM", 1, "DSPFVS", 0, "GRPDLY", 0, "NS", 4, "INSTRUM", "<test>");
            Pars(Path.Combine(dir, "acqu2s"), "TD", td2, "SW", sw2, "SFO1", sfo2, "NUC1", "<15N>", "FnMODE", 6);
            Pars(Path.Combine(dir, "acqu3s"), "TD", td3, "SW", sw3, "SFO1", sfo3, "NUC1", "<13C>", "FnMODE", 6);
            string[][] procs = { new[] { "proc", "procs" }, new[] { "proc2", "proc2s" }, new[] { "proc3", "proc3s" } };
            int[] si = { td / 2, td2, td3 };
            double[] sf = { sfo1, sfo2, sfo3 };
            for (int d = 0; d < 3; d++)
                foreach (string f in procs[d])
                    Pars(Path.Combine(dir, "pdata", "1", f), "SI", si[d], "SF", sf[d], "WDW", 0, "LB", 0, "GB", 0,
                        "SSB", 0, "PHC0", 0, "PHC1", 0, "PH_mod", 0, "MC2", 0);
            File.WriteAllText(Path.Combine(dir, "pdata", "1", "title"), "test 3D");
            string ser = Path.Combine(dir, "ser");
            using (BinaryWriter w = new BinaryWriter(File.Create(ser)))
                foreach (double[][] plane in planes)
                    foreach (double[] row in plane)
                    {
                        foreach (double v in row) w.Write((int)Math.Round(v));
                        for (int i = row.Length; i % 256 != 0; i++) w.Write(0);
                    }
            return ser;
        }
    }
}
