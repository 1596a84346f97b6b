using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SpinWorks
{
    /// <summary>
    /// JCAMP-DX (version 5.01, with the NMR labels) reading and writing of 1D spectra, FIDs, 2D
    /// rows and columns and projections. Spectra are written as ##XYDATA= (X++(Y..Y)), FIDs as
    /// NTUPLES with a real and an imaginary page, both in plain fixed-column numbers. The reader
    /// takes those and the compressed forms spectrometers write (SQZ, DIF with its y check, DUP).
    /// The frequency axis is in Hz from the reference (0 ppm), point i at FIRSTX + i * DELTAX, as
    /// q.offset - i * q.hzperpt.
    /// </summary>
    static class dx_util
    {
        // what read_jdx_pars returns for the two kinds of file FileOpenJDX reads
        const int JDX_FID = 5;
        const int JDX_SPECTRUM = 3;

        // longest data line written
        const int LINE_LENGTH = 80;

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>One table of ordinates: XYDATA, or one page of NTUPLES.</summary>
        class jdx_table
        {
            public char symbol;             // Y for (X++(Y..Y)), R or I for real and imaginary pages
            public double firstx;           // abscissa of the first and last point, in x_units
            public double lastx;
            public string x_units;
            public int npoints;
            public double yfactor;
            public List<double> y = new List<double>();
        }

        /// <summary>The labels of the first block of a file and its data tables.</summary>
        class jdx_file
        {
            // label names without spaces, '-', '/' and '_', in capitals; a later one replaces an
            // earlier one, so inside a page the page's own values count
            public Dictionary<string, string> labels = new Dictionary<string, string>();
            public List<jdx_table> tables = new List<jdx_table>();

            public string get(string name)
            {
                string value;
                return labels.TryGetValue(name, out value) ? value.Trim() : null;
            }

            /// <summary>The real ordinates: the XYDATA table or the R page.</summary>
            public jdx_table real()
            {
                foreach (jdx_table t in tables)
                    if (t.symbol == 'Y' || t.symbol == 'R') return t;
                return null;
            }

            public jdx_table imag()
            {
                foreach (jdx_table t in tables)
                    if (t.symbol == 'I') return t;
                return null;
            }
        }

        //---------------------------------------------
        // reading

        /// <summary>
        /// Reads the header of a 1D file into q (and p): observe frequency, nucleus, pulse
        /// sequence, scans, title, and the frequency axis of a spectrum or the time axis of a FID.
        /// Returns 5 for a FID, 3 for a spectrum, -1 for a file that cannot be read, a garbled
        /// header, or another data type. Failures are only logged; FileOpenJDX tells the user.
        /// </summary>
        public static int read_jdx_pars(string file_name, global_par gp, data_par p, data_par q)
        {
            jdx_file f = parse(file_name);
            if (f == null) return -1;

            string type = f.get("DATATYPE");
            int kind = -1;
            if (type != null && type.ToUpper().Contains("FID")) kind = JDX_FID;
            else if (type != null && type.ToUpper().Contains("SPECTRUM")) kind = JDX_SPECTRUM;
            jdx_table re = f.real();
            // every number is read before q is changed, so a garbled one leaves q as it was
            double sfo1, sf, ns, grpdly, dspfvs, decim, aq_mod, si;
            try
            {
                sfo1 = number(f, ".OBSERVEFREQUENCY", 0.0);
                sf = number(f, "$SF", sfo1);
                ns = number(f, "$NS", q.NS);
                grpdly = number(f, "$GRPDLY", 0.0);
                dspfvs = number(f, "$DSPFVS", 0.0);
                decim = number(f, "$DECIM", 0.0);
                aq_mod = number(f, "$AQMOD", 0.0);
                si = number(f, "$SI", 0.0);
            }
            catch (Exception ex)
            {
                util.log_error(string.Format("read_jdx_pars(): {0}: {1}", file_name, ex.Message));
                return -1;
            }
            if (kind < 0 || re == null || re.npoints < 2 || !(sfo1 > 0.0)
                || (kind == JDX_FID && !(re.lastx > re.firstx)))
            {
                util.log_error(string.Format("read_jdx_pars(): {0}: no NMR FID or spectrum with an observe frequency", file_name));
                return -1;
            }

            q.SFO1 = sfo1;
            p.SFO1 = sfo1;
            q.NUC1 = text(f.get(".OBSERVENUCLEUS"));
            q.pulse_sequence = text(f.get(".PULSESEQUENCE") ?? f.get("$PULPROG"));
            q.NS = (int)ns;
            gp.plot_title = f.get("TITLE") ?? string.Empty;
            q.data_folder = Path.GetDirectoryName(Path.GetFullPath(file_name)) + SW_main.sep;
            q.data_mode = global.Dim1;
            int n = re.npoints;

            if (kind == JDX_FID)
            {
                // the time axis gives the dwell time, and the width is its inverse
                q.dwell = (re.lastx - re.firstx) / (n - 1);
                q.TD = 2 * n;
                double sw_hz = 1.0 / q.dwell;
                q.SW = sw_hz / sfo1;
                p.SW = q.SW;
                // without a reference frequency the carrier is the centre of the spectrum
                q.SF = sf;
                p.SF = sf;
                q.GRPDLY = grpdly;
                q.DSPFVS = (int)dspfvs;
                q.DECIM = (int)decim;
                q.AQ_mod = (int)aq_mod;
                // as get_par derives it from AQ_mod and DECIM
                if (q.AQ_mod == 2) q.aq_mode = 1;
                else if (q.AQ_mod == 1 || q.AQ_mod == 3) q.aq_mode = 0;
                if (q.DECIM > 1) q.aq_mode = 2;
                // the size to transform to: the file's, else the FID's points to the next power of 2
                p.SI = (int)si;
                if (p.SI < n)
                {
                    p.SI = 1;
                    while (p.SI < n) p.SI *= 2;
                }
                q.SI = p.SI;
                q.hzperpt = sw_hz / q.SI;
                q.offset = (q.SFO1 - q.SF) * 1.0e6 + sw_hz / 2.0;
                q.domain_type = 0;
            }
            else
            {
                double scale = hz_per_unit(re, sfo1);
                q.SI = n;
                p.SI = n;
                q.hzperpt = (re.firstx - re.lastx) * scale / (n - 1);
                double sw_hz = q.hzperpt * n;
                q.SW = sw_hz / sfo1;
                p.SW = q.SW;
                q.offset = re.firstx * scale;
                // the reference frequency that puts the left edge at offset, as the calibration
                // keeps it: offset = (SFO1 - SF) * 1e6 + SW_Hz / 2
                q.SF = q.SFO1 - (q.offset - sw_hz / 2.0) / 1.0e6;
                p.SF = q.SF;
                q.domain_type = 1;
            }
            q.SW_Hz = q.SW * q.SFO1;
            return kind;
        }

        /// <summary>
        /// Reads the FID of a file whose header read_jdx_pars has read: real and imaginary points
        /// interleaved into gp.fid (no imaginary page leaves zeros), an empty spectrum of p.SI
        /// points, and the FID display.
        /// </summary>
        public static void read_jdx_fid(string file_name, global_par gp, data_par p, data_par q)
        {
            jdx_file f = parse(file_name);
            jdx_table re = f == null ? null : f.real();
            if (re == null)
            {
                util.show_and_log("read_jdx_fid(): cannot read: " + file_name);
                return;
            }
            jdx_table im = f.imag();
            util.free_fid(gp);
            gp.fid = new double[q.TD];
            for (int i = 0; i < q.TD / 2; i++)
            {
                gp.fid[2 * i] = re.y[i];
                if (im != null && i < im.y.Count) gp.fid[2 * i + 1] = im.y[i];
            }
            util.free_proc(gp);
            util.free_calc(gp);
            util.alloc_proc(gp, p, q);
            gp.display_mode = global.SIMP;
            gp.t1 = 0.0;
            gp.t2 = (q.TD / 2) * q.dwell;
        }

        /// <summary>
        /// Reads the spectrum of a file whose header read_jdx_pars has read into gp.data_array.
        /// The imaginary part is read when the file has an imaginary page; otherwise there is none
        /// (the Hilbert transform makes it).
        /// </summary>
        public static void read_jdx_spect(string file_name, global_par gp, data_par p, data_par q)
        {
            jdx_file f = parse(file_name);
            jdx_table re = f == null ? null : f.real();
            if (re == null)
            {
                util.show_and_log("read_jdx_spect(): cannot read: " + file_name);
                return;
            }
            jdx_table im = f.imag();
            util.free_fid(gp);
            util.free_calc(gp);
            gp.data_array = re.y.GetRange(0, q.SI).ToArray();
            gp.i_data_array = (im != null && im.y.Count >= q.SI) ? im.y.GetRange(0, q.SI).ToArray() : null;
            gp.display_mode = global.NMR;
        }

        /// <summary>
        /// Reads a spectrum as the F1 trace drawn beside the 2D display. Returns its points, or -1
        /// after telling the user it cannot be read.
        /// </summary>
        public static int read_jdx_f1(string file_name, global_par gp)
        {
            double offset, hzperpt, scale;
            double[] y = read_trace(file_name, out offset, out hzperpt, out scale);
            if (y == null)
            {
                util.show_and_log("read_jdx_f1(): cannot read a spectrum from:", file_name);
                return -1;
            }
            gp.f1_trace = y;
            gp.size_f1_trace = y.Length;
            gp.offset_f1_trace = offset;
            gp.hzperpt_f1_trace = hzperpt;
            gp.f1_trace_scale = scale;
            return y.Length;
        }

        /// <summary>
        /// Reads a spectrum as the F2 trace drawn above the 2D display. Returns its points, or -1
        /// after telling the user it cannot be read.
        /// </summary>
        public static int read_jdx_f2(string file_name, global_par gp)
        {
            double offset, hzperpt, scale;
            double[] y = read_trace(file_name, out offset, out hzperpt, out scale);
            if (y == null)
            {
                util.show_and_log("read_jdx_f2(): cannot read a spectrum from:", file_name);
                return -1;
            }
            gp.f2_trace = y;
            gp.size_f2_trace = y.Length;
            gp.offset_f2_trace = offset;
            gp.hzperpt_f2_trace = hzperpt;
            gp.f2_trace_scale = scale;
            return y.Length;
        }

        /// <summary>
        /// The real points of a spectrum file, the Hz of its first point and Hz per point, and the
        /// scale that draws its largest point 100 pixels high, as the projections are drawn. Null
        /// when the file holds no spectrum.
        /// </summary>
        static double[] read_trace(string file_name, out double offset, out double hzperpt, out double scale)
        {
            offset = hzperpt = scale = 0.0;
            jdx_file f = parse(file_name);
            jdx_table re = f == null ? null : f.real();
            string type = f == null ? null : f.get("DATATYPE");
            if (re == null || re.npoints < 2 || type == null || !type.ToUpper().Contains("SPECTRUM")) return null;
            double hz;
            try
            {
                hz = hz_per_unit(re, number(f, ".OBSERVEFREQUENCY", 0.0));
            }
            catch (FormatException)
            {
                return null;
            }
            offset = re.firstx * hz;
            hzperpt = (re.firstx - re.lastx) * hz / (re.npoints - 1);
            double[] y = re.y.GetRange(0, re.npoints).ToArray();
            double max = util.dscan(y, y.Length, 0, y.Length);
            scale = max > 0.0 ? 100.0 / max : 1.0;
            return y;
        }

        // Hz per unit of the abscissa: 1 for Hz, the observe frequency for ppm
        static double hz_per_unit(jdx_table t, double sfo1)
        {
            return (t.x_units != null && t.x_units.ToUpper().Contains("PPM")) ? sfo1 : 1.0;
        }

        // a text value without the angle brackets and the isotope mark spectrometers put round it
        static string text(string value)
        {
            return value == null ? string.Empty : value.Trim().TrimStart('^').Trim('<', '>');
        }

        // a number label, or the fallback when the file has no such label; a label that is there
        // but no number throws, which parse turns into a garbled header
        static double number(jdx_file f, string name, double fallback)
        {
            string value = f.get(name);
            if (string.IsNullOrEmpty(value)) return fallback;
            return double.Parse(value.Trim('<', '>'), NumberStyles.Float, inv);
        }

        static string title(global_par gp)
        {
            return (gp.plot_title ?? string.Empty).Trim();
        }

        static string name_of(string label)
        {
            StringBuilder b = new StringBuilder();
            foreach (char c in label)
                if (c != ' ' && c != '-' && c != '/' && c != '_' && c != '\t') b.Append(char.ToUpperInvariant(c));
            return b.ToString();
        }

        /// <summary>
        /// Reads the labels and data tables of the first block of a file (up to its ##END=).
        /// Null, with the reason logged, when the file cannot be read, when it does not start as a
        /// JCAMP-DX file, when a number of the header is garbled or a table has fewer points than
        /// it says.
        /// </summary>
        static jdx_file parse(string file_name)
        {
            jdx_file f = new jdx_file();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file_name);
            }
            catch (Exception ex)
            {
                util.log_error(string.Format("dx_util: cannot read {0}: {1}", file_name, ex.Message));
                return null;
            }

            string name = null;
            jdx_table table = null;
            bool last_dif = false;
            int n_labels = 0;
            try
            {
                foreach (string raw in lines)
                {
                    string line = raw;
                    if (line.TrimStart().StartsWith("##$$")) continue;
                    int comment = line.IndexOf("$$");
                    if (comment >= 0) line = line.Substring(0, comment);
                    if (line.TrimStart().StartsWith("##"))
                    {
                        line = line.TrimStart();
                        int eq = line.IndexOf('=');
                        if (eq < 0) throw new FormatException("label without '=': " + raw);
                        name = name_of(line.Substring(2, eq - 2));
                        string value = line.Substring(eq + 1);
                        if (table != null) finish(table);
                        table = null;
                        // a JCAMP-DX file starts with its title
                        if (n_labels++ == 0 && name != "TITLE") throw new FormatException("no ##TITLE= first");
                        if (name == "END") break;
                        if (name == "XYDATA" || name == "DATATABLE")
                        {
                            table = new_table(f, name, value);
                            f.tables.Add(table);
                            last_dif = false;
                            continue;
                        }
                        f.labels[name] = value.Trim();
                    }
                    else if (table != null)
                    {
                        decode_line(line, table, ref last_dif);
                    }
                    else if (name != null && line.Trim().Length > 0)
                    {
                        // a value that runs on over more lines
                        f.labels[name] = f.labels[name] + "\n" + line.TrimEnd();
                    }
                }
                if (table != null) finish(table);
                if (f.get("JCAMPDX") == null) throw new FormatException("no ##JCAMP-DX=");
            }
            catch (Exception ex)
            {
                util.log_error(string.Format("dx_util: {0}: {1}", file_name, ex.Message));
                return null;
            }
            return f;
        }

        // A data table: its ordinate from the variable list "(X++(R..R))", and its axis, size and
        // factor from the XYDATA labels or, in NTUPLES, from the column of that symbol.
        static jdx_table new_table(jdx_file f, string name, string value)
        {
            jdx_table t = new jdx_table();
            int open = value.IndexOf("++(");
            if (open < 0) throw new FormatException("data table is not (X++(Y..Y)): " + value);
            t.symbol = char.ToUpperInvariant(value[open + 3]);
            if (name == "XYDATA")
            {
                t.firstx = number(f, "FIRSTX", double.NaN);
                t.lastx = number(f, "LASTX", double.NaN);
                t.npoints = (int)number(f, "NPOINTS", double.NaN);
                t.yfactor = number(f, "YFACTOR", 1.0);
                t.x_units = f.get("XUNITS");
                if (t.symbol != 'Y' && t.symbol != 'R' && t.symbol != 'I') t.symbol = 'Y';
                if (double.IsNaN(t.firstx) || double.IsNaN(t.lastx) || t.npoints < 1)
                    throw new FormatException("no ##FIRSTX=, ##LASTX= or ##NPOINTS= before ##XYDATA=");
                return t;
            }
            string[] symbols = column(f, "SYMBOL");
            int x = Array.IndexOf(symbols, "X");
            int s = Array.IndexOf(symbols, t.symbol.ToString());
            if (x < 0 || s < 0) throw new FormatException("no ##SYMBOL= column for " + value);
            t.firstx = double.Parse(column(f, "FIRST")[x], NumberStyles.Float, inv);
            t.lastx = double.Parse(column(f, "LAST")[x], NumberStyles.Float, inv);
            string[] factors = column(f, "FACTOR");
            t.yfactor = factors.Length > s && factors[s].Length > 0 ? double.Parse(factors[s], NumberStyles.Float, inv) : 1.0;
            string[] units = column(f, "UNITS");
            t.x_units = units.Length > x ? units[x] : null;
            // the page's own point count, else the size of the column
            string npoints = f.get("NPOINTS");
            t.npoints = npoints != null ? int.Parse(npoints, inv) : int.Parse(column(f, "VARDIM")[s], inv);
            return t;
        }

        // the comma separated values of an NTUPLES label, in capitals for the symbols
        static string[] column(jdx_file f, string name)
        {
            string value = f.get(name);
            if (value == null) return new string[0];
            string[] parts = value.Split(',');
            for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim().ToUpperInvariant();
            return parts;
        }

        static void finish(jdx_table t)
        {
            if (t.y.Count < t.npoints)
                throw new FormatException(string.Format("{0} points in the data, {1} in the header", t.y.Count, t.npoints));
            for (int i = 0; i < t.y.Count; i++) t.y[i] *= t.yfactor;
        }

        /// <summary>
        /// Adds the ordinates of one data line to the table. The first value of a line is its
        /// abscissa and is left out. Numbers are plain (AFFN, or PAC with the signs as
        /// separators) or compressed: SQZ (@ A-I a-i: a value's first digit and its sign), DIF
        /// (% J-R j-r: the difference to the value before) and DUP (S-Z s: the value or
        /// difference before counted that many times in all). After a line in DIF form the next
        /// line starts with the last value again (the y check), which is left out as well.
        /// </summary>
        static void decode_line(string line, jdx_table t, ref bool last_dif)
        {
            List<double> y = t.y;
            bool x_pending = true;
            bool check = last_dif;
            bool line_dif = false;
            bool diff = false;          // the token before was a difference
            double last_diff = 0.0;
            int i = 0;
            while (i < line.Length)
            {
                char c = line[i];
                if (c == ' ' || c == '\t' || c == ',' || c == ';')
                {
                    i++;
                    continue;
                }
                if (c == '?')
                {
                    // a missing value
                    i++;
                    if (x_pending) x_pending = false;
                    else { y.Add(0.0); diff = false; }
                    continue;
                }
                if (c >= 'S' && c <= 'Z' || c == 's')
                {
                    int count = (c == 's' ? 9 : c - 'S' + 1);
                    i++;
                    int start = i;
                    while (i < line.Length && char.IsDigit(line[i])) i++;
                    if (i > start) count = int.Parse(count + line.Substring(start, i - start), inv);
                    if (x_pending || y.Count == 0) throw new FormatException("DUP without a value before: " + line);
                    for (int k = 1; k < count; k++)
                        y.Add(diff ? y[y.Count - 1] + last_diff : y[y.Count - 1]);
                    continue;
                }
                int digit;
                bool is_dif = false;
                if (c == '@') digit = 0;
                else if (c >= 'A' && c <= 'I') digit = c - 'A' + 1;
                else if (c >= 'a' && c <= 'i') digit = -(c - 'a' + 1);
                else if (c == '%') { digit = 0; is_dif = true; }
                else if (c >= 'J' && c <= 'R') { digit = c - 'J' + 1; is_dif = true; }
                else if (c >= 'j' && c <= 'r') { digit = -(c - 'j' + 1); is_dif = true; }
                else if (char.IsDigit(c) || c == '.' || c == '+' || c == '-')
                {
                    // plain number: sign, digits, point, and an exponent only when a sign follows
                    // the E (an E before a digit is SQZ)
                    int start = i;
                    if (c == '+' || c == '-') i++;
                    while (i < line.Length && (char.IsDigit(line[i]) || line[i] == '.')) i++;
                    if (i + 1 < line.Length && (line[i] == 'E' || line[i] == 'e') && (line[i + 1] == '+' || line[i + 1] == '-'))
                    {
                        i += 2;
                        while (i < line.Length && char.IsDigit(line[i])) i++;
                    }
                    double v = double.Parse(line.Substring(start, i - start), NumberStyles.Float, inv);
                    add_value(v, y, ref x_pending, ref check);
                    diff = false;
                    continue;
                }
                else throw new FormatException("not a JCAMP-DX number: " + line);

                // SQZ or DIF: the first digit with its sign, then the other digits
                i++;
                int d_start = i;
                while (i < line.Length && char.IsDigit(line[i])) i++;
                double value = Math.Abs(digit);
                if (i > d_start) value = double.Parse(value + line.Substring(d_start, i - d_start), inv);
                if (digit < 0) value = -value;
                if (is_dif)
                {
                    if (y.Count == 0) throw new FormatException("DIF without a value before: " + line);
                    y.Add(y[y.Count - 1] + value);
                    last_diff = value;
                    diff = true;
                    line_dif = true;
                }
                else
                {
                    add_value(value, y, ref x_pending, ref check);
                    diff = false;
                }
            }
            last_dif = line_dif;
        }

        // an absolute value: the line's abscissa, the y check, or an ordinate
        static void add_value(double v, List<double> y, ref bool x_pending, ref bool check)
        {
            if (x_pending) x_pending = false;
            else if (check) check = false;
            else y.Add(v);
        }

        //---------------------------------------------
        // writing

        /// <summary>
        /// Writes the 1D data on display: the FID when the FID is shown, otherwise the real
        /// spectrum. Returns the points written, or -1 with no data or when the file cannot be
        /// written (logged; the callers tell the user).
        /// </summary>
        public static int write_jdx(string file_name, global_par gp, data_par q)
        {
            if (gp.display_mode == global.SIMP && gp.fid != null)
                return write_fid(file_name, gp, q);
            if (gp.data_array == null) return -1;
            return write_spect(file_name, gp.plot_title, gp.data_array, q.SI, q.offset, q.hzperpt, gp, q);
        }

        /// <summary>
        /// Writes column slice of the 2D spectrum (its F1 trace, one point per row) with the F1
        /// axis. Returns the points written, or -1.
        /// </summary>
        public static int write_jdx_f1(string file_name, int slice, global_par gp, data_par q, data_par q_ind)
        {
            if (gp.rows_real == null || slice < 0 || slice >= gp.rows_real.GetLength(1)) return -1;
            int n = Math.Min(q_ind.SI, gp.rows_real.GetLength(0));
            double[] y = new double[n];
            for (int i = 0; i < n; i++) y[i] = gp.rows_real[i, slice];
            return write_spect(file_name, string.Format("{0} column {1}", title(gp), slice),
                y, n, q_ind.offset, q_ind.hzperpt, gp, q_ind);
        }

        /// <summary>
        /// Writes row slice of the 2D spectrum (an F2 trace) with the F2 axis. Returns the points
        /// written, or -1.
        /// </summary>
        public static int write_jdx_f2(string file_name, int slice, global_par gp, data_par q, data_par q_ind)
        {
            if (gp.rows_real == null || slice < 0 || slice >= gp.rows_real.GetLength(0)) return -1;
            int n = Math.Min(q.SI, gp.rows_real.GetLength(1));
            double[] y = new double[n];
            for (int j = 0; j < n; j++) y[j] = gp.rows_real[slice, j];
            return write_spect(file_name, string.Format("{0} row {1}", title(gp), slice),
                y, n, q.offset, q.hzperpt, gp, q);
        }

        /// <summary>Writes the F1 projection or sum (gp.f1_trace) with the F1 axis.</summary>
        public static void write_jdx_f1_proj(string file_name, global_par gp, data_par q, data_par q_ind)
        {
            if (gp.f1_trace == null) return;
            if (write_spect(file_name, title(gp) + " F1 projection", gp.f1_trace, gp.size_f1_trace,
                    gp.offset_f1_trace, gp.hzperpt_f1_trace, gp, q_ind) <= 0)
                util.show_and_log("Could not write JCAMP_DX file to", file_name);
        }

        /// <summary>Writes the F2 projection or sum (gp.f2_trace) with the F2 axis.</summary>
        public static void write_jdx_f2_proj(string file_name, global_par gp, data_par q, data_par q_ind)
        {
            if (gp.f2_trace == null) return;
            if (write_spect(file_name, title(gp) + " F2 projection", gp.f2_trace, gp.size_f2_trace,
                    gp.offset_f2_trace, gp.hzperpt_f2_trace, gp, q) <= 0)
                util.show_and_log("Could not write JCAMP_DX file to", file_name);
        }

        // n points from Hz offset down by hzperpt as NMR SPECTRUM, XYDATA
        static int write_spect(string file_name, string title, double[] y, int n, double offset, double hzperpt,
            global_par gp, data_par q)
        {
            if (n < 2) return -1;
            double yfactor = factor(y, 0, 1, n);
            StreamWriter w;
            try
            {
                w = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                util.log_error(string.Format("write_jdx(): {0}: {1}", file_name, ex.Message));
                return -1;
            }
            using (w)
            {
                header(w, title, "NMR SPECTRUM", "XYDATA", q);
                w.WriteLine("##XUNITS= HZ");
                w.WriteLine("##YUNITS= ARBITRARY UNITS");
                w.WriteLine("##XFACTOR= 1");
                w.WriteLine("##YFACTOR= " + num(yfactor));
                w.WriteLine("##FIRSTX= " + num(offset));
                w.WriteLine("##LASTX= " + num(offset - (n - 1) * hzperpt));
                w.WriteLine("##DELTAX= " + num(-hzperpt));
                w.WriteLine("##NPOINTS= " + n);
                w.WriteLine("##FIRSTY= " + num(y[0]));
                w.WriteLine("##XYDATA= (X++(Y..Y))");
                lines(w, y, 0, 1, n, offset, -hzperpt, yfactor);
                w.WriteLine("##END=");
            }
            return n;
        }

        // the FID as NMR FID, NTUPLES: the time axis and a real and an imaginary page
        static int write_fid(string file_name, global_par gp, data_par q)
        {
            int n = Math.Min(q.TD, gp.fid.Length) / 2;
            if (n < 2) return -1;
            double yfactor = factor(gp.fid, 0, 1, 2 * n);
            double last = (n - 1) * q.dwell;
            StreamWriter w;
            try
            {
                w = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                util.log_error(string.Format("write_jdx(): {0}: {1}", file_name, ex.Message));
                return -1;
            }
            using (w)
            {
                header(w, gp.plot_title, "NMR FID", "NTUPLES", q);
                // what processing the FID needs besides its axis
                w.WriteLine("##$TD= " + (2 * n));
                w.WriteLine("##$SI= " + q.SI);
                w.WriteLine("##$AQ_mod= " + q.AQ_mod);
                w.WriteLine("##$DECIM= " + q.DECIM);
                w.WriteLine("##$DSPFVS= " + q.DSPFVS);
                w.WriteLine("##$GRPDLY= " + num(q.GRPDLY));
                w.WriteLine("##NTUPLES= NMR FID");
                w.WriteLine("##VAR_NAME= TIME, FID/REAL, FID/IMAG, PAGE NUMBER");
                w.WriteLine("##SYMBOL= X, R, I, N");
                w.WriteLine("##VAR_TYPE= INDEPENDENT, DEPENDENT, DEPENDENT, PAGE");
                w.WriteLine("##VAR_FORM= AFFN, AFFN, AFFN, AFFN");
                w.WriteLine(string.Format("##VAR_DIM= {0}, {0}, {0}, 2", n));
                w.WriteLine("##UNITS= SECONDS, ARBITRARY UNITS, ARBITRARY UNITS,");
                w.WriteLine(string.Format("##FIRST= 0, {0}, {1}, 1", num(gp.fid[0]), num(gp.fid[1])));
                w.WriteLine(string.Format("##LAST= {0}, {1}, {2}, 2", num(last), num(gp.fid[2 * n - 2]), num(gp.fid[2 * n - 1])));
                w.WriteLine(string.Format("##FACTOR= 1, {0}, {0}, 1", num(yfactor)));
                for (int page = 0; page < 2; page++)
                {
                    w.WriteLine("##PAGE= N=" + (page + 1));
                    w.WriteLine("##NPOINTS= " + n);
                    w.WriteLine(page == 0 ? "##DATA TABLE= (X++(R..R)), XYDATA" : "##DATA TABLE= (X++(I..I)), XYDATA");
                    lines(w, gp.fid, page, 2, n, 0.0, q.dwell, yfactor);
                }
                w.WriteLine("##END NTUPLES= NMR FID");
                w.WriteLine("##END=");
            }
            return n;
        }

        static void header(StreamWriter w, string title, string type, string data_class, data_par q)
        {
            // a title of more lines runs on, as a label value may, but no line may start a label
            string t = (title ?? string.Empty).Trim().Replace("\r\n", "\n").Replace("\n##", "\n  ##");
            w.WriteLine("##TITLE= " + t);
            w.WriteLine("##JCAMP-DX= 5.01");
            w.WriteLine("##DATA TYPE= " + type);
            w.WriteLine("##DATA CLASS= " + data_class);
            w.WriteLine("##ORIGIN= " + text(q.INSTRUM));
            w.WriteLine("##OWNER= ");
            w.WriteLine("##LONGDATE= " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", inv));
            w.WriteLine("##.OBSERVE FREQUENCY= " + num(q.SFO1));
            w.WriteLine("##.OBSERVE NUCLEUS= ^" + text(q.NUC1));
            w.WriteLine("##.PULSE SEQUENCE= " + text(q.pulse_sequence));
            w.WriteLine("##$SF= " + num(q.SF));
            w.WriteLine("##$NS= " + q.NS);
        }

        // The ordinates y[start], y[start + step] ... (n of them) as whole numbers of yfactor, each
        // line starting with the abscissa of its first point, as many as fit in 80 characters.
        static void lines(StreamWriter w, double[] y, int start, int step, int n, double firstx, double deltax, double yfactor)
        {
            StringBuilder line = new StringBuilder();
            int i = 0;
            while (i < n)
            {
                line.Length = 0;
                line.Append((firstx + i * deltax).ToString("G10", inv));
                int on_line = 0;
                while (i < n)
                {
                    string v = " " + Math.Round(y[start + i * step] / yfactor).ToString("F0", inv);
                    if (on_line > 0 && line.Length + v.Length > LINE_LENGTH) break;
                    line.Append(v);
                    on_line++;
                    i++;
                }
                w.WriteLine(line.ToString());
            }
        }

        // a power of ten that makes the largest ordinate 1e8 to 1e9 whole units
        static double factor(double[] y, int start, int step, int n)
        {
            double max = 0.0;
            for (int i = 0; i < n; i++) max = Math.Max(max, Math.Abs(y[start + i * step]));
            if (max == 0.0 || double.IsNaN(max) || double.IsInfinity(max)) return 1.0;
            return Math.Pow(10.0, Math.Ceiling(Math.Log10(max)) - 9.0);
        }

        static string num(double v)
        {
            return v.ToString("R", inv);
        }
    }
}
