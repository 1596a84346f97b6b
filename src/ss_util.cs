using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Spin system files and the files exchanged with the external simulation modules.
    ///
    /// The spin system file is the one read_spins reads: an options section, a title, the shifts
    /// (in Hz, after "species" lines), two blank lines, the couplings, a blank line, the
    /// parameters to iterate, and "##$" keys for the exchange (DNMR) options. In DNMR mode the
    /// exchange input of DNMR3 and MEXICO (dnmr.mch, mexico.mch) is written beside it.
    ///
    /// The NUMMRIT module writes TRANS01: "##SHIFTS n" and n lines "k freq" (Hz), "##JCOUPLINGS"
    /// and "##DCOUPLINGS" with lines "i j value" (shift numbers from 1), then "##TRANSITIONS n"
    /// and n lines "number freq intensity relative_width". Assigned transitions are lines
    /// "number observed_freq calculated_freq". DNMR3 writes its spectrum as text (a line
    /// "##POINTS n", then one intensity a line from the left edge); MEXICO as 32-bit
    /// little-endian integers.
    /// </summary>
    static class ss_util
    {
        const int MAX_SHIFTS = 12;
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        static readonly char[] delim = { ' ', '\t', '=' };

        /// <summary>
        /// Empties the first n_shifts shift slots and all couplings, forgets the calculated
        /// transitions, and sets the simulation and exchange options to their defaults.
        /// </summary>
        public static void init_sim(int n_shifts, sim_par sp)
        {
            for (int i = 0; i < n_shifts && i < MAX_SHIFTS; i++)
            {
                sp.shifts[i] = new sim_par.shift();
                sp.shifts[i].species = "1H";
            }
            sp.j_coupling = new sim_par.coupling();
            sp.d_coupling = new sim_par.coupling();
            sp.n_trans = 0;

            sp.lineshape = 0;
            sp.linewidth = 1.0;
            sp.group_linewidth = 0.1;
            sp.trans_thresh = 0.001;

            sp.optmiz = 0;
            sp.autasn = 0;
            sp.autdel = 0;
            sp.itrlim = 50;
            sp.rmslim = 0.001;
            sp.asnrms = 0.5;
            sp.asnlim = 1.0;
            sp.ignlim = 2.0;
            sp.rngfra = 0.1;
            sp.asnmod = 0;
            sp.time_out = 300;

            // two configurations exchanging the first two nuclei at equal populations
            sp.t2 = 0.3;
            sp.rc = new double[4, 4];
            sp.rc[1, 2] = 10.0;
            sp.mu = true;
            sp.nconfig = 2;
            sp.ie = new int[4, 13];
            for (int j = 1; j < 13; j++)
            {
                sp.ie[2, j] = j;
                sp.ie[3, j] = j;
            }
            sp.ie[2, 1] = 2;
            sp.ie[2, 2] = 1;
            sp.pop = new double[4];
            sp.pop[1] = 0.5;
            sp.pop[2] = 0.5;
        }

        /// <summary>
        /// The index the shift with this label had before the shifts were edited (the labels saved
        /// in temp_label), or -1.
        /// </summary>
        public static int old_index(string label, sim_par sp)
        {
            for (int i = 0; i < MAX_SHIFTS; i++)
            {
                if (sp.temp_label[i] != null && sp.temp_label[i].Length > 0 && sp.temp_label[i] == label)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes the spin system file, and in DNMR mode the exchange input beside it. Shifts held
        /// in ppm are written in Hz at q.SFO1. Returns 1, or -1 when the file cannot be written.
        /// </summary>
        public static int write_spins(string file_name, global_par gp, sim_par sp, data_par q)
        {
            count_groups(sp);
            try
            {
                using (StreamWriter w = new StreamWriter(file_name))
                {
                    w.WriteLine("optimize " + yes_no(sp.optmiz));
                    w.WriteLine("autoassign " + yes_no(sp.autasn));
                    w.WriteLine("autoignore " + yes_no(sp.autdel));
                    w.WriteLine(string.Format(inv, "linewidth {0}", sp.group_linewidth));
                    w.WriteLine(string.Format(inv, "iterations {0}", sp.itrlim));
                    w.WriteLine(string.Format(inv, "rmslimit {0}", sp.rmslim));
                    w.WriteLine(string.Format(inv, "assignrms {0}", sp.asnrms));
                    w.WriteLine(string.Format(inv, "assignlimit {0}", sp.asnlim));
                    w.WriteLine(string.Format(inv, "ignorelimit {0}", sp.ignlim));
                    w.WriteLine(string.Format(inv, "rangefraction {0}", sp.rngfra));
                    w.WriteLine(string.Format(inv, "assignmod {0}", sp.asnmod));
                    w.WriteLine();
                    // a blank title would end the title section early
                    w.WriteLine(title(gp));
                    w.WriteLine();

                    string species = string.Empty;
                    int spin = 1;
                    for (int i = 0; i < sp.n_shifts; i++)
                    {
                        sim_par.shift s = sp.shifts[i];
                        if (s.species.Length > 0 && (s.species != species || s.spin != spin))
                        {
                            w.WriteLine(string.Format(inv, "species {0} spin {1}", s.species, s.spin));
                            species = s.species;
                            spin = s.spin;
                        }
                        string line = string.Format(inv, "{0} {1:F6}", s.type, hz(sp, q, s.freq));
                        if (s.label.Length > 0) line += " name " + s.label;
                        w.WriteLine(line);
                    }
                    w.WriteLine();
                    w.WriteLine();

                    for (int i = 0; i < sp.n_shifts; i++)
                    {
                        for (int j = 0; j < sp.n_shifts; j++)
                        {
                            if (j_written(sp, i, j))
                            {
                                write_pair(w, sp, 'j', i, j, string.Format(inv, " {0:F6}", sp.j_coupling.value[i, j]));
                            }
                        }
                    }
                    for (int i = 0; i < sp.n_shifts; i++)
                    {
                        for (int j = i; j < sp.n_shifts; j++)
                        {
                            if (sp.d_coupling.value[i, j] != 0.0 || sp.d_coupling.iterate[i, j])
                            {
                                write_pair(w, sp, 'd', i, j, string.Format(inv, " {0:F6}", sp.d_coupling.value[i, j]));
                            }
                        }
                    }
                    w.WriteLine();

                    for (int i = 0; i < sp.n_shifts; i++)
                    {
                        if (!sp.shifts[i].iterate) continue;
                        if (sp.shifts[i].label.Length > 0) w.WriteLine("v(" + sp.shifts[i].label + ")");
                        else if (i < 9) w.WriteLine(string.Format("{0}", i + 1));
                    }
                    for (int i = 0; i < sp.n_shifts; i++)
                    {
                        for (int j = 0; j < sp.n_shifts; j++)
                        {
                            if (sp.j_coupling.iterate[i, j] && j_written(sp, i, j)) write_pair(w, sp, 'j', i, j, string.Empty);
                            if (sp.d_coupling.iterate[i, j] && j >= i) write_pair(w, sp, 'd', i, j, string.Empty);
                        }
                    }
                    w.WriteLine();

                    w.WriteLine(string.Format(inv, "##$LWIDTH= {0}", sp.linewidth));
                    w.WriteLine(string.Format(inv, "##$T2= {0}", sp.t2));
                    w.WriteLine(string.Format(inv, "##$MU= {0}", sp.mu ? 1 : 0));
                    w.WriteLine(string.Format(inv, "##$NCONFIG= {0}", sp.nconfig));
                    w.WriteLine(string.Format(inv, "##$RC[1][2]= {0}", sp.rc[1, 2]));
                    w.WriteLine(string.Format(inv, "##$RC[1][3]= {0}", sp.rc[1, 3]));
                    w.WriteLine(string.Format(inv, "##$RC[2][3]= {0}", sp.rc[2, 3]));
                    w.WriteLine(string.Format(inv, "##$POP[1]= {0}", sp.pop[1]));
                    w.WriteLine(string.Format(inv, "##$POP[2]= {0}", sp.pop[2]));
                    w.WriteLine(string.Format(inv, "##$POP[3]= {0}", sp.pop[3]));
                    for (int k = 2; k <= 3; k++)
                    {
                        w.WriteLine(string.Format(inv, "##$PVEC{0}= {1} {2} {3} {4} {5}", k,
                            sp.ie[k, 1], sp.ie[k, 2], sp.ie[k, 3], sp.ie[k, 4], sp.ie[k, 5]));
                    }
                }
            }
            catch (Exception ex)
            {
                util.show_and_log("cannot write spin system file: " + file_name, ex.Message);
                return -1;
            }

            if (sp.calc_mode == (int)sim_types.DNMR3_MODE)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(file_name));
                if (write_exchange(Path.Combine(folder, "dnmr.mch"), gp, sp, q) < 0) return -1;
                if (write_exchange(Path.Combine(folder, "mexico.mch"), gp, sp, q) < 0) return -1;
            }
            return 1;
        }

        /// <summary>
        /// Reads the transitions of TRANS01 into gp.calc_peaks (sp.n_trans of them), leaving out
        /// those weaker than sp.trans_thresh times the strongest. Returns their number, or -1 when
        /// the file cannot be read.
        /// </summary>
        public static int get_trans(string file_name, global_par gp, sim_par sp, data_par p, data_par q)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file_name);
            }
            catch (Exception ex)
            {
                util.show_and_log("cannot read transition file: " + file_name, ex.Message);
                return -1;
            }
            int start = section(lines, "##TRANSITIONS");
            if (start < 0)
            {
                util.show_and_log("no transitions in file: " + file_name);
                return -1;
            }
            global_par.calc_peak[] all = new global_par.calc_peak[lines.Length];
            int n = 0;
            double max = 0.0;
            try
            {
                for (int k = start + 1; k < lines.Length && !lines[k].StartsWith("##"); k++)
                {
                    string[] s = lines[k].Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length < 3) continue;
                    global_par.calc_peak c = new global_par.calc_peak();
                    c.trans_no = int.Parse(s[0], inv);
                    c.calc_freq = double.Parse(s[1], inv);
                    c.intensity = double.Parse(s[2], inv);
                    c.rel_width = s.Length > 3 ? double.Parse(s[3], inv) : 1.0;
                    all[n++] = c;
                    max = Math.Max(max, Math.Abs(c.intensity));
                }
            }
            catch (Exception ex)
            {
                util.show_and_log("conversion error: transition file: " + file_name, ex.Message);
                return -1;
            }
            sp.n_trans = 0;
            for (int k = 0; k < n; k++)
            {
                if (Math.Abs(all[k].intensity) >= sp.trans_thresh * max)
                {
                    all[sp.n_trans++] = all[k];
                }
            }
            gp.calc_peaks = new global_par.calc_peak[sp.n_trans];
            Array.Copy(all, gp.calc_peaks, sp.n_trans);
            gp.trans_index = 0;
            return sp.n_trans;
        }

        /// <summary>
        /// Writes the assigned transitions (those with an observed frequency). Returns their
        /// number, or -1 when the file cannot be written.
        /// </summary>
        public static int put_trans(string file_name, global_par gp, sim_par sp)
        {
            int n = 0;
            try
            {
                using (StreamWriter w = new StreamWriter(file_name))
                {
                    for (int i = 0; i < sp.n_trans; i++)
                    {
                        global_par.calc_peak c = gp.calc_peaks[i];
                        if (c.obs_freq == 0.0) continue;
                        w.WriteLine(string.Format(inv, "{0} {1:F6} {2:F6}", c.trans_no, c.obs_freq, c.calc_freq));
                        n++;
                    }
                }
            }
            catch (Exception ex)
            {
                util.show_and_log("cannot write assigned transitions: " + file_name, ex.Message);
                return -1;
            }
            return n;
        }

        /// <summary>
        /// Reads assigned transitions and sets the observed frequency of the calculated
        /// transition of each number; numbers that are not among them are passed over. A missing
        /// file (nothing assigned yet) gives 0. Returns the number of assignments made.
        /// </summary>
        public static int get_at_file(string file_name, global_par gp, sim_par sp)
        {
            if (!File.Exists(file_name)) return 0;
            int n = 0;
            try
            {
                foreach (string line in File.ReadAllLines(file_name))
                {
                    string[] s = line.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length < 2) continue;
                    int number = int.Parse(s[0], inv);
                    double obs = double.Parse(s[1], inv);
                    for (int i = 0; i < sp.n_trans; i++)
                    {
                        if (gp.calc_peaks[i].trans_no == number)
                        {
                            gp.calc_peaks[i].obs_freq = obs;
                            n++;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                util.show_and_log("cannot read assigned transitions: " + file_name, ex.Message);
                return -1;
            }
            return n;
        }

        /// <summary>
        /// Loads the shifts and couplings that the module wrote to TRANS01 into the spin system,
        /// the shifts converted to ppm when the spin system is held in ppm.
        /// </summary>
        public static void get_opt(string file_name, global_par gp, data_par q, sim_par sp)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file_name);
            }
            catch (Exception ex)
            {
                util.show_and_log("cannot read optimized parameters: " + file_name, ex.Message);
                return;
            }
            try
            {
                int start = section(lines, "##SHIFTS");
                for (int k = start + 1; start >= 0 && k < lines.Length && !lines[k].StartsWith("##"); k++)
                {
                    string[] s = lines[k].Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length < 2) continue;
                    int i = int.Parse(s[0], inv) - 1;
                    double f = double.Parse(s[1], inv);
                    if (i >= 0 && i < sp.n_shifts) sp.shifts[i].freq = (sp.shift_unit == 1) ? f / q.SFO1 : f;
                }
                read_couplings(lines, "##JCOUPLINGS", sp.j_coupling, sp);
                read_couplings(lines, "##DCOUPLINGS", sp.d_coupling, sp);
            }
            catch (Exception ex)
            {
                util.show_and_log("conversion error: optimized parameters: " + file_name, ex.Message);
            }
        }

        /// <summary>
        /// Reads the DNMR3 spectrum (text) into a new calculated spectrum of q.SI points. Returns
        /// the number of points read, or -1 when the file cannot be read.
        /// </summary>
        public static int get_sim(string file_name, global_par gp, sim_par sp, data_par p, data_par q)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file_name);
            }
            catch (Exception ex)
            {
                util.log_error("get_sim: " + ex.Message);
                return -1;
            }
            int start = section(lines, "##POINTS");
            if (start < 0) return -1;
            util.free_calc(gp);
            util.alloc_calc(gp, p, q);
            int n = 0;
            try
            {
                for (int k = start + 1; k < lines.Length && n < q.SI; k++)
                {
                    if (lines[k].Trim().Length == 0) continue;
                    gp.calc_array[n++] = double.Parse(lines[k].Trim(), inv);
                }
            }
            catch (Exception ex)
            {
                util.log_error("get_sim: " + ex.Message);
                return -1;
            }
            return n;
        }

        /// <summary>
        /// Reads the MEXICO spectrum (32-bit little-endian integers) into a new calculated
        /// spectrum of q.SI points. Returns the number of points read, or -1 when the file cannot
        /// be read.
        /// </summary>
        public static int get_1r(string file_name, global_par gp, data_par p, data_par q)
        {
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(file_name);
            }
            catch (Exception ex)
            {
                util.log_error("get_1r: " + ex.Message);
                return -1;
            }
            util.free_calc(gp);
            util.alloc_calc(gp, p, q);
            int n = Math.Min(bytes.Length / 4, q.SI);
            for (int i = 0; i < n; i++)
            {
                gp.calc_array[i] = bytes[4 * i] | (bytes[4 * i + 1] << 8) | (bytes[4 * i + 2] << 16) | (bytes[4 * i + 3] << 24);
            }
            return n;
        }

        //---------------------------------------------

        /// <summary>
        /// The exchange input of DNMR3 and MEXICO: the spectral window, T2, the configurations and
        /// their rates, populations and permutations, and the nuclei (groups of equivalent nuclei)
        /// of each configuration with their shifts (Hz) and couplings. In mutual exchange every
        /// configuration is the one spin system; otherwise configuration c holds shifts
        /// (c - 1) * nmes + 1 .. c * nmes.
        /// </summary>
        static int write_exchange(string file_name, global_par gp, sim_par sp, data_par q)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(file_name))
                {
                    w.WriteLine("TITLE " + title(gp));
                    w.WriteLine(string.Format(inv, "SPECTRUM {0} {1} {2}", q.offset, q.SW * q.SFO1, q.SI));
                    w.WriteLine(string.Format(inv, "T2 {0}", sp.t2));
                    w.WriteLine(string.Format(inv, "LWIDTH {0}", sp.linewidth));
                    w.WriteLine(string.Format(inv, "MU {0}", sp.mu ? 1 : 0));
                    w.WriteLine(string.Format(inv, "NCONFIG {0}", sp.nconfig));
                    w.WriteLine(string.Format(inv, "NMES {0}", sp.nmes));
                    string groups = "NNMES";
                    for (int j = 1; j <= sp.nmes; j++) groups += " " + sp.nnmes[j];
                    w.WriteLine(groups);
                    int n_sets = sp.mu ? 1 : sp.nconfig;
                    for (int c = 0; c < n_sets; c++)
                    {
                        string line = string.Format(inv, "SHIFTS {0}", c + 1);
                        for (int j = 0; j < sp.nmes; j++) line += string.Format(inv, " {0}", hz(sp, q, sp.shifts[c * sp.nmes + j].freq));
                        w.WriteLine(line);
                        for (int i = 0; i < sp.nmes; i++)
                        {
                            for (int j = i + 1; j < sp.nmes; j++)
                            {
                                w.WriteLine(string.Format(inv, "J {0} {1} {2} {3}", c + 1, i + 1, j + 1,
                                    sp.j_coupling.value[c * sp.nmes + i, c * sp.nmes + j]));
                            }
                        }
                    }
                    for (int k = 2; k <= sp.nconfig && k <= 3; k++)
                    {
                        string line = string.Format(inv, "PVEC {0}", k);
                        for (int j = 1; j <= sp.nmes; j++) line += string.Format(inv, " {0}", sp.ie[k, j]);
                        w.WriteLine(line);
                    }
                    w.WriteLine(string.Format(inv, "RATE 1 2 {0}", sp.rc[1, 2]));
                    w.WriteLine(string.Format(inv, "RATE 1 3 {0}", sp.rc[1, 3]));
                    w.WriteLine(string.Format(inv, "RATE 2 3 {0}", sp.rc[2, 3]));
                    w.WriteLine(string.Format(inv, "POP {0} {1} {2}", sp.pop[1], sp.pop[2], sp.pop[3]));
                    w.WriteLine("END");
                }
            }
            catch (Exception ex)
            {
                util.show_and_log("cannot write exchange input: " + file_name, ex.Message);
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// The nuclei of the exchange: all shifts in mutual exchange, otherwise those of one
        /// configuration; each holds as many nuclei as its type says ("2*n" holds 2n).
        /// </summary>
        static void count_groups(sim_par sp)
        {
            int configs = Math.Max(1, sp.nconfig);
            sp.nmes = sp.mu ? sp.n_shifts : sp.n_shifts / configs;
            if (sp.nmes > 12) sp.nmes = 12;
            for (int j = 1; j <= sp.nmes; j++)
            {
                string type = sp.shifts[j - 1].type;
                int n;
                if (type.StartsWith("2*") && int.TryParse(type.Substring(2), out n)) n *= 2;
                else if (!int.TryParse(type, out n)) n = 1;
                sp.nnmes[j] = n;
            }
        }

        /// <summary>J couplings the spin system holds: each pair once, a "2*" shift with itself,
        /// and both orders for two "2*" shifts.</summary>
        static bool j_written(sim_par sp, int i, int j)
        {
            bool pair_i = sp.shifts[i].type.StartsWith("2*");
            bool pair_j = sp.shifts[j].type.StartsWith("2*");
            if (i < j) return true;
            if (i == j) return pair_i;
            return pair_i && pair_j;
        }

        /// <summary>Writes j(label,label) or d(label,label) and the rest of the line; unnamed
        /// shifts take the numeric form of j couplings when both numbers have one digit.</summary>
        static void write_pair(StreamWriter w, sim_par sp, char kind, int i, int j, string rest)
        {
            string a = sp.shifts[i].label, b = sp.shifts[j].label;
            if (a.Length > 0 && b.Length > 0)
            {
                w.WriteLine(string.Format("{0}({1},{2}){3}", kind, a, b, rest));
            }
            else if (kind == 'j' && i < 9 && j < 9)
            {
                w.WriteLine(string.Format("{0}{1}{2}", i + 1, j + 1, rest));
            }
        }

        static void read_couplings(string[] lines, string name, sim_par.coupling c, sim_par sp)
        {
            int start = section(lines, name);
            for (int k = start + 1; start >= 0 && k < lines.Length && !lines[k].StartsWith("##"); k++)
            {
                string[] s = lines[k].Split(delim, StringSplitOptions.RemoveEmptyEntries);
                if (s.Length < 3) continue;
                int i = int.Parse(s[0], inv) - 1;
                int j = int.Parse(s[1], inv) - 1;
                if (i >= 0 && j >= 0 && i < sp.n_shifts && j < sp.n_shifts) c.value[i, j] = double.Parse(s[2], inv);
            }
        }

        static int section(string[] lines, string name)
        {
            for (int k = 0; k < lines.Length; k++)
            {
                if (lines[k].StartsWith(name)) return k;
            }
            return -1;
        }

        static double hz(sim_par sp, data_par q, double freq)
        {
            return (sp.shift_unit == 1) ? freq * q.SFO1 : freq;
        }

        static string yes_no(int flag)
        {
            return flag == 1 ? "yes" : "no";
        }

        static string title(global_par gp)
        {
            string t = (gp.plot_title ?? string.Empty).Trim();
            return t.Length > 0 ? t : "spin system";
        }
    }
}
