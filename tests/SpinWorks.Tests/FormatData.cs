using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Writes small data sets of the non-Bruker formats in the layouts that the readers in src/
    /// expect.
    /// </summary>
    static class FormatData
    {
        /// <summary>A new, empty folder under the temporary folder.</summary>
        public static string Folder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "spinworks_tests", name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string Num(double v)
        {
            return v.ToString("R", CultureInfo.InvariantCulture);
        }

        // ---------------------------------------------------------------- Varian / Agilent

        /// <summary>
        /// A procpar of name lines, each followed by its value line ("1 value"); values are
        /// numbers or strings (written in quotes, as VNMR does).
        /// </summary>
        public static void Procpar(string path, params object[] pairs)
        {
            using (StreamWriter w = new StreamWriter(path))
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    w.WriteLine(pairs[i] + " 1 1 1e+09 -1e+09 0 2 1 0 1 64");
                    object v = pairs[i + 1];
                    w.WriteLine("1 " + (v is string ? "\"" + v + "\"" : Num(Convert.ToDouble(v))));
                    w.WriteLine("0 ");
                }
        }

        static void WriteBE(BinaryWriter w, int v)
        {
            byte[] b = BitConverter.GetBytes(v);
            Array.Reverse(b);
            w.Write(b);
        }

        static void WriteBE(BinaryWriter w, short v)
        {
            byte[] b = BitConverter.GetBytes(v);
            Array.Reverse(b);
            w.Write(b);
        }

        /// <summary>
        /// A VNMR fid file: the 32-byte file header, then each FID as a block of a 28-byte block
        /// header and its points as big-endian 32-bit integers.
        /// </summary>
        public static void VarianFid(string path, double[][] blocks)
        {
            int np = blocks[0].Length;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                WriteBE(w, blocks.Length);      // nblocks
                WriteBE(w, 1);                  // ntraces
                WriteBE(w, np);                 // np
                WriteBE(w, 4);                  // ebytes
                WriteBE(w, np * 4);             // tbytes
                WriteBE(w, np * 4 + 28);        // bbytes
                WriteBE(w, (short)0);           // vers_id
                WriteBE(w, (short)0x45);        // status: data, complex, 32-bit integers
                WriteBE(w, 1);                  // nbheaders
                for (int b = 0; b < blocks.Length; b++)
                {
                    WriteBE(w, (short)0);       // scale
                    WriteBE(w, (short)0x45);    // status
                    WriteBE(w, (short)(b + 1)); // index
                    WriteBE(w, (short)0);       // mode
                    WriteBE(w, 8);              // ctcount
                    for (int k = 0; k < 4; k++) WriteBE(w, 0);  // lpval, rpval, lvl, tlt
                    foreach (double v in blocks[b]) WriteBE(w, (int)Math.Round(v));
                }
            }
        }

        /// <summary>
        /// A Varian 1D data set (procpar, text, fid) with sw in Hz and sfrq in MHz. Returns the
        /// fid's path.
        /// </summary>
        public static string Varian1D(string name, double[] points, double sw, double sfrq, string nucleus, string seqfil)
        {
            string dir = Folder(name);
            Procpar(Path.Combine(dir, "procpar"), "sfrq", sfrq, "tn", nucleus, "np", points.Length, "ct", 16,
                "fn", points.Length, "sw", sw, "rfl", sw / 2, "rfp", 0.0, "seqfil", seqfil, "rp", 0.0, "lp", 0.0);
            File.WriteAllText(Path.Combine(dir, "text"), "varian test");
            string fid = Path.Combine(dir, "fid");
            VarianFid(fid, new[] { points });
            return fid;
        }

        /// <summary>
        /// A Varian 2D or 3D data set (procpar, text, fid): the blocks are the FIDs in the
        /// order of the file; sw, sw1 and sw2 in Hz. ni2 above 0 makes it 3D, with the
        /// phase,phase2 array order; a 2D set is States (f1coef 1 0 0 0 0 0 -1 0).
        /// </summary>
        public static string VarianND(string name, double[][] blocks, double sw, double sfrq, double dfrq,
            int ni, double sw1, int ni2 = 0, double sw2 = 0, double dfrq2 = 0)
        {
            string dir = Folder(name);
            Procpar(Path.Combine(dir, "procpar"), "sfrq", sfrq, "dfrq", dfrq, "dfrq2", dfrq2, "tn", "H1",
                "np", blocks[0].Length, "ct", 8, "fn", blocks[0].Length, "fn1", 2 * ni, "fn2", 2 * ni2,
                "sw", sw, "sw1", sw1, "sw2", sw2, "ni", ni, "ni2", ni2, "rfl", sw / 2, "rfp", 0.0,
                "rfl1", sw1 / 2, "rfp1", 0.0, "rfl2", sw2 / 2, "rfp2", 0.0, "axis", ni2 > 0 ? "pd2" : "pd",
                "seqfil", ni2 > 0 ? "ghn_ca" : "gHSQC", "rp", 0.0, "lp", 0.0);
            if (ni2 > 0)
                File.AppendAllText(Path.Combine(dir, "procpar"), "array 4 2 0 0 0 2 1 0 1 64\n1 \"phase,phase2\"\n0 \n");
            else
                File.AppendAllText(Path.Combine(dir, "procpar"), "f1coef 4 2 0 0 0 2 1 0 1 64\n1 \"1 0 0 0 0 0 -1 0\"\n0 \n");
            File.WriteAllText(Path.Combine(dir, "text"), "varian nD test");
            string fid = Path.Combine(dir, "fid");
            VarianFid(fid, blocks);
            return fid;
        }

        // ---------------------------------------------------------------- NMRPipe

        /// <summary>
        /// An NMRPipe header: 512 little-endian floats, with the byte-order constant, the
        /// dimension count and the F2 (and F1) observe frequency, width, origin, carrier and size.
        /// </summary>
        public static float[] PipeHeader(int dims, int si, double sw, double obs, double orig, double car,
            int si_f1 = 0, double sw_f1 = 0, double obs_f1 = 0, double orig_f1 = 0, double car_f1 = 0)
        {
            float[] h = new float[512];
            h[2] = 2.345f;                  // FDFLTORDER
            h[9] = dims;                    // FDDIMCOUNT
            h[106] = 1;                     // FDQUADFLAG: real data
            h[119] = (float)obs;            // FDF2OBS
            h[100] = (float)sw;             // FDF2SW
            h[101] = (float)orig;           // FDF2ORIG
            h[66] = (float)car;             // FDF2CAR
            h[96] = si;                     // FDF2FTSIZE
            h[218] = (float)obs_f1;         // FDF1OBS
            h[229] = (float)sw_f1;          // FDF1SW
            h[249] = (float)orig_f1;        // FDF1ORIG
            h[67] = (float)car_f1;          // FDF1CAR
            h[98] = si_f1;                  // FDF1FTSIZE
            return h;
        }

        /// <summary>An NMRPipe file: the header, then the points as floats.</summary>
        public static void PipeFile(string path, float[] header, float[] points)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                foreach (float v in header) w.Write(v);
                foreach (float v in points) w.Write(v);
            }
        }

        // ---------------------------------------------------------------- Magritek

        /// <summary>
        /// A Magritek data set: acqu.par ("key = value" lines) and data.1d or data.2d. A 1D file
        /// holds an 8-word header, the time axis and then the complex points; a 2D file the
        /// header and the complex points of each step. The points are stored with the sign of
        /// the imaginary values turned, which the reader turns back. Returns the data file.
        /// </summary>
        public static string Magritek(string name, double[][] rows, double b1freq, double bandwidth_khz,
            double lowest_hz, string experiment)
        {
            string dir = Folder(name);
            bool two_d = rows.Length > 1;
            int npts = rows[0].Length / 2;
            using (StreamWriter w = new StreamWriter(Path.Combine(dir, "acqu.par")))
            {
                w.WriteLine("b1Freq = " + Num(b1freq));
                w.WriteLine("bandwidth = " + Num(bandwidth_khz));
                w.WriteLine("lowestFrequency = " + Num(lowest_hz));
                w.WriteLine("nrPnts = " + npts);
                w.WriteLine("nrScans = 4");
                w.WriteLine("experiment = \"" + experiment + "\"");
                w.WriteLine("graphTitle = \"magritek\"");
                if (two_d)
                {
                    w.WriteLine("nrSteps = " + rows.Length);
                    w.WriteLine("bandwidth2 = " + Num(bandwidth_khz / 10));
                }
            }
            string data = Path.Combine(dir, two_d ? "data.2d" : "data.1d");
            using (BinaryWriter w = new BinaryWriter(File.Create(data)))
            {
                for (int i = 0; i < 8; i++) w.Write(0);
                if (!two_d)
                    for (int i = 0; i < npts; i++) w.Write((float)(i * 1000.0 / bandwidth_khz));
                foreach (double[] row in rows)
                    for (int i = 0; i < row.Length; i += 2)
                    {
                        w.Write((float)row[i]);
                        w.Write((float)-row[i + 1]);
                    }
            }
            return data;
        }

        // ---------------------------------------------------------------- CDFF (Anasazi)

        /// <summary>
        /// A CDFF file: a 4104-byte header (magic word, header size 1024 words, block size,
        /// domain, sw and sf, reference shift, scans, pulse sequence, title) and then the complex
        /// points as float pairs, the imaginary sign turned as the reader expects. Rows are the
        /// blocks; sw_f1 above zero makes it 2D.
        /// </summary>
        public static string Cdff(string name, double[][] rows, double sw, double sf, double ref_shift,
            string sequence, double sw_f1 = 0.0, double sf_f1 = 0.0)
        {
            string path = Path.Combine(Folder(name), "data.cdf");
            byte[] head = new byte[4104];
            Action<int, int> i32 = (at, v) => BitConverter.GetBytes(v).CopyTo(head, at);
            Action<int, float> f32 = (at, v) => BitConverter.GetBytes(v).CopyTo(head, at);
            i32(0, 0x04030201);
            i32(4, 1024);
            i32(8, sw_f1 > 0 ? 2 : 1);
            i32(384, rows[0].Length / 2);               // block size in complex points
            i32(392, 0);                                // time domain
            f32(448, (float)sw);
            f32(452, (float)sf);
            f32(456, (float)ref_shift);
            f32(476, 1.0f);                             // line broadening
            i32(544, rows.Length > 1 ? 1 : 0);          // complex component: blocks follow
            f32(608, (float)sw_f1);
            f32(612, (float)sf_f1);
            i32(1036, 16);
            Encoding.ASCII.GetBytes(sequence).CopyTo(head, 1040);
            Encoding.ASCII.GetBytes("cdff test").CopyTo(head, 1200);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(head);
                foreach (double[] row in rows)
                    for (int i = 0; i < row.Length; i += 2)
                    {
                        w.Write((float)row[i]);
                        w.Write((float)-row[i + 1]);
                    }
            }
            return path;
        }

        // ---------------------------------------------------------------- JEOL .jdf

        static void PutBE(byte[] b, int at, byte[] v)
        {
            Array.Reverse(v);
            v.CopyTo(b, at);
        }

        /// <summary>
        /// One 64-byte parameter record: scaler and units, the value (big-endian, as the data
        /// of a file with endian byte 0), its type and the name.
        /// </summary>
        static byte[] JdfPar(string name, object value, short scaler = 0, bool hz = false)
        {
            byte[] r = new byte[64];
            BitConverter.GetBytes(scaler).CopyTo(r, 4);
            if (hz)
            {
                r[6] = 0x01;                            // units: Hz
                r[7] = 0x0d;
            }
            if (value is string)
            {
                Encoding.ASCII.GetBytes((string)value).CopyTo(r, 16);
                BitConverter.GetBytes(0u).CopyTo(r, 32);
            }
            else if (value is int)
            {
                PutBE(r, 16, BitConverter.GetBytes((int)value));
                BitConverter.GetBytes(1u).CopyTo(r, 32);
            }
            else
            {
                PutBE(r, 16, BitConverter.GetBytes(Convert.ToDouble(value)));
                BitConverter.GetBytes(2u).CopyTo(r, 32);
            }
            Encoding.ASCII.GetBytes(name.PadRight(28)).CopyTo(r, 36);
            return r;
        }

        /// <summary>
        /// A JEOL .jdf file with endian byte 0 (big-endian data). 1D: the reals and then the
        /// imaginaries of the FID. 2D (rows.Length > 1, magnitude type): the real parts of all
        /// rows and then the imaginary parts, each half stored in 32 x 32 tiles. x_freq in MHz
        /// (written in Hz), x_sweep in Hz, x_offset in ppm.
        /// </summary>
        public static string Jdf(string name, double[][] rows, double x_freq, double x_sweep, double x_offset,
            string experiment, double y_freq = 0, double y_sweep = 0)
        {
            bool two_d = rows.Length > 1;
            int nx = rows[0].Length / 2, ny = rows.Length;
            byte[][] pars = two_d
                ? new[] { JdfPar("X_FREQ", x_freq, 6, true), JdfPar("X_SWEEP", x_sweep), JdfPar("X_OFFSET", x_offset),
                    JdfPar("X_POINTS", nx), JdfPar("SCANS", 8), JdfPar("EXPERIMENT", experiment),
                    JdfPar("Y_FREQ", y_freq, 6, true), JdfPar("Y_SWEEP", y_sweep), JdfPar("Y_OFFSET", x_offset),
                    JdfPar("Y_POINTS", ny) }
                : new[] { JdfPar("X_FREQ", x_freq, 6, true), JdfPar("X_SWEEP", x_sweep), JdfPar("X_OFFSET", x_offset),
                    JdfPar("X_POINTS", nx), JdfPar("SCANS", 8), JdfPar("EXPERIMENT", experiment) };
            const int param_start = 1296;
            int data_start = param_start + 16 + 64 * pars.Length;
            int n = nx * ny * 2;
            byte[] file = new byte[data_start + 8 * n];
            Encoding.ASCII.GetBytes("JEOL.NMR").CopyTo(file, 0);
            file[8] = 0;                                // endian
            file[12] = (byte)(two_d ? 2 : 1);           // dimensions
            file[14] = (byte)(two_d ? 2 : 1);           // data type: 1D, 2D
            file[24] = 1;                               // axis types
            file[25] = 4;                               // F1: real-complex (magnitude, two sections)
            PutBE(file, 176, BitConverter.GetBytes((uint)nx));
            PutBE(file, 180, BitConverter.GetBytes((uint)ny));
            Encoding.ASCII.GetBytes("jeol test").CopyTo(file, 680);
            PutBE(file, 1212, BitConverter.GetBytes((uint)param_start));
            PutBE(file, 1216, BitConverter.GetBytes((uint)(64 * pars.Length)));
            PutBE(file, 1284, BitConverter.GetBytes((uint)data_start));
            PutBE(file, 1288, BitConverter.GetBytes((ulong)(8 * n)));
            for (int i = 0; i < pars.Length; i++) pars[i].CopyTo(file, param_start + 16 + 64 * i);
            // the real parts, then the imaginary parts; in 2D each half is tiled
            double[] values = new double[n];
            for (int part = 0; part < 2; part++)
                for (int y = 0; y < ny; y++)
                    for (int x = 0; x < nx; x++)
                    {
                        int at = two_d ? (y / 32) * nx * 32 + (x / 32) * 1024 + (y % 32) * 32 + x % 32 : x;
                        values[part * nx * ny + at] = rows[y][2 * x + part];
                    }
            for (int i = 0; i < n; i++) PutBE(file, data_start + 8 * i, BitConverter.GetBytes(values[i]));
            string path = Path.Combine(Folder(name), name + ".jdf");
            File.WriteAllBytes(path, file);
            return path;
        }

        // ---------------------------------------------------------------- Simpson

        /// <summary>
        /// A Simpson output file: NP, SW and TYPE, then after DATA one "a b" pair a line (real and
        /// imaginary values of a FID, or of a spectrum), then END.
        /// </summary>
        public static string Simpson(string name, double[] re, double[] im, double sw, bool fid)
        {
            string path = Path.Combine(Folder(name), fid ? "test.fid" : "test.spe");
            using (StreamWriter w = new StreamWriter(path))
            {
                w.WriteLine("SIMP");
                w.WriteLine("NP=" + re.Length);
                w.WriteLine("SW=" + Num(sw));
                w.WriteLine("TYPE=" + (fid ? "FID" : "SPE"));
                w.WriteLine("DATA");
                for (int i = 0; i < re.Length; i++) w.WriteLine(Num(re[i]) + " " + Num(im[i]));
                w.WriteLine("END");
            }
            return path;
        }
    }
}
