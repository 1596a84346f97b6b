// sim_main.exe: a small working replacement of the NUMMRIT simulation module, an outside program
// that cannot be had. It is started with the path of "sim_file", which names four files, one a
// line: the spin system (as the program writes it), the output listing, the transitions (TRANS01)
// and the assigned transitions. It computes the spectrum of the spin system with the parameters
// given: the Hamiltonian of the shifts (Hz) and the scalar (J) and dipolar (D) couplings is
// diagonalised in the product basis, block by block of total Fz, and the transitions of the
// nuclei of the first shift's species are listed with their frequencies (Hz) and intensities.
// Equivalent nuclei ("1".."4") and pairs of groups ("2*n") are expanded into single nuclei;
// nuclei of another species couple through Iz Iz only. Transitions closer than the grouping
// line width are merged. No iterative fitting to the assigned transitions is done: the
// parameters written back are those given, and the listing shows how far the assigned
// frequencies lie from the calculated ones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

static class Program
{
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;
    const int MAX_BLOCK = 400;

    class Shift { public string type = "1", label = "", species = ""; public int spin = 1; public double freq; public bool iterate; }
    class Nucleus { public int shift, half, two_i; public double freq; public bool observed; }
    class Transition { public double freq, intensity; }

    static List<Shift> shifts = new List<Shift>();
    static double[,] J = new double[12, 12], D = new double[12, 12];
    static bool[,] j_iterate = new bool[12, 12], d_iterate = new bool[12, 12];
    static string title = "";
    static bool optimize;
    static double group_width;

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: sim_main sim_file");
            return 1;
        }
        string[] paths = File.ReadAllLines(args[0]);
        if (paths.Length < 4)
        {
            Console.Error.WriteLine("sim_file must name four files");
            return 1;
        }
        using (StreamWriter list = new StreamWriter(paths[1].Trim()))
        {
            try
            {
                read_spin_system(paths[0].Trim());
                List<Nucleus> nuclei = expand();
                List<Transition> trans = spectrum(nuclei);
                write_trans(paths[2].Trim(), trans);
                write_listing(list, nuclei, trans, paths[3].Trim());
            }
            catch (Exception ex)
            {
                list.WriteLine("simulation failed: " + ex.Message);
                Console.Error.WriteLine("simulation failed: " + ex.Message);
                return 2;
            }
        }
        return 0;
    }

    /// <summary>The sections of the spin system file, in the order and by the rules the program
    /// reads them: options, title, shifts (ended by two blank lines), couplings, parameters.</summary>
    static void read_spin_system(string path)
    {
        int mode = 0;
        string prev = "";
        string species = "";
        int spin = 1;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.TrimEnd();
            if (line.Length == 0 && mode != 2) mode++;
            else if (line.Length == 0 && prev.Length == 0 && mode == 2) mode = 3;
            prev = line;
            if (line.Length == 0 || line.StartsWith("##")) continue;
            string[] s = line.TrimStart('#').Split(new[] { ' ', '\t', '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length == 0) continue;
            if (mode == 0 && s.Length == 2)
            {
                if (s[0] == "optimize") optimize = s[1] == "yes";
                if (s[0] == "linewidth") group_width = num(s[1]);
            }
            else if (mode == 1)
            {
                title = line;
            }
            else if (mode == 2)
            {
                if (s[0] == "species")
                {
                    if (s.Length > 1) species = s[1];
                    if (s.Length > 3 && s[2] == "spin") spin = int.Parse(s[3], inv);
                    else if (s.Length > 2) spin = 1;
                }
                else if (char.IsDigit(s[0][0]) && s.Length > 1)
                {
                    Shift sh = new Shift { type = s[0], freq = num(s[1]), species = species, spin = spin };
                    if (s.Length > 3 && s[2] == "name") sh.label = s[3];
                    shifts.Add(sh);
                }
            }
            else if (mode == 3 && s.Length > 1)
            {
                int a, b;
                if (pair(s[0], out a, out b, out char kind))
                {
                    if (kind == 'd') D[Math.Min(a, b), Math.Max(a, b)] = num(s[1]);
                    else J[a, b] = num(s[1]);
                }
            }
            else if (mode == 4)
            {
                int a, b;
                if (s[0].StartsWith("v(")) { int i = index(s[0].Substring(2).TrimEnd(')')); if (i >= 0) shifts[i].iterate = true; }
                else if (s[0].Length == 1 && char.IsDigit(s[0][0])) shifts[s[0][0] - '1'].iterate = true;
                else if (pair(s[0], out a, out b, out char kind))
                {
                    if (kind == 'd') d_iterate[Math.Min(a, b), Math.Max(a, b)] = true;
                    else j_iterate[a, b] = true;
                }
            }
        }
        if (shifts.Count == 0) throw new Exception("no shifts in " + path);
    }

    /// <summary>j(a,b), d(a,b) or the two-digit form "ab" of a J coupling; shifts from 0.</summary>
    static bool pair(string token, out int a, out int b, out char kind)
    {
        a = b = -1;
        kind = 'j';
        if ((token.StartsWith("j(") || token.StartsWith("d(")) && token.EndsWith(")"))
        {
            kind = token[0];
            string[] labels = token.Substring(2, token.Length - 3).Split(',');
            if (labels.Length != 2) return false;
            a = index(labels[0]);
            b = index(labels[1]);
        }
        else if (token.Length == 2 && char.IsDigit(token[0]) && char.IsDigit(token[1]))
        {
            a = token[0] - '1';
            b = token[1] - '1';
        }
        return a >= 0 && b >= 0 && a < shifts.Count && b < shifts.Count;
    }

    static int index(string label)
    {
        return shifts.FindIndex(s => s.label == label);
    }

    static double num(string s)
    {
        return double.Parse(s, NumberStyles.Float, inv);
    }

    /// <summary>One nucleus for each of the equivalent nuclei a shift stands for.</summary>
    static List<Nucleus> expand()
    {
        List<Nucleus> nuclei = new List<Nucleus>();
        string observed = shifts[0].species;
        for (int i = 0; i < shifts.Count; i++)
        {
            string type = shifts[i].type;
            bool pair_type = type.StartsWith("2*");
            int n = int.Parse(pair_type ? type.Substring(2) : type, inv);
            for (int half = 0; half < (pair_type ? 2 : 1); half++)
                for (int k = 0; k < n; k++)
                    nuclei.Add(new Nucleus { shift = i, half = half, two_i = Math.Max(1, shifts[i].spin), freq = shifts[i].freq, observed = shifts[i].species == observed });
        }
        return nuclei;
    }

    /// <summary>The J coupling between two nuclei as the spin system holds it: a "2*" shift
    /// with itself between its halves, two "2*" shifts [i,j] between like halves and [j,i]
    /// between unlike ones, any other pair [i,j] with i &lt; j.</summary>
    static double coupling_j(Nucleus x, Nucleus y)
    {
        int i = x.shift, j = y.shift;
        bool pi = shifts[i].type.StartsWith("2*"), pj = shifts[j].type.StartsWith("2*");
        if (i == j) return (pi && x.half != y.half) ? J[i, i] : 0.0;
        int lo = Math.Min(i, j), hi = Math.Max(i, j);
        if (pi && pj)
        {
            bool like = x.half == y.half;
            return like ? J[lo, hi] : J[hi, lo];
        }
        return J[lo, hi] != 0.0 ? J[lo, hi] : J[hi, lo];
    }

    static double coupling_d(Nucleus x, Nucleus y)
    {
        int i = x.shift, j = y.shift;
        if (i == j && shifts[i].type.StartsWith("2*")) return 0.0;
        return D[Math.Min(i, j), Math.Max(i, j)];
    }

    /// <summary>Transitions of the observed nuclei, from the eigenstates of each Fz block.</summary>
    static List<Transition> spectrum(List<Nucleus> nuclei)
    {
        int n = nuclei.Count;
        // product basis: the m values (as 2m) of every nucleus
        List<int[]> basis = new List<int[]> { new int[0] };
        foreach (Nucleus nu in nuclei)
        {
            List<int[]> next = new List<int[]>();
            foreach (int[] state in basis)
                for (int m2 = nu.two_i; m2 >= -nu.two_i; m2 -= 2)
                {
                    int[] s = new int[state.Length + 1];
                    state.CopyTo(s, 0);
                    s[state.Length] = m2;
                    next.Add(s);
                }
            basis = next;
            if (basis.Count > 1 << 16) throw new Exception("spin system too large");
        }
        // blocks of total 2M
        SortedDictionary<int, List<int[]>> blocks = new SortedDictionary<int, List<int[]>>();
        foreach (int[] s in basis)
        {
            int m = 0;
            foreach (int v in s) m += v;
            if (!blocks.ContainsKey(m)) blocks[m] = new List<int[]>();
            blocks[m].Add(s);
        }
        Dictionary<int, double[]> energies = new Dictionary<int, double[]>();
        Dictionary<int, double[,]> vectors = new Dictionary<int, double[,]>();
        foreach (var b in blocks)
        {
            if (b.Value.Count > MAX_BLOCK) throw new Exception("spin system too large: a block of " + b.Value.Count + " states");
            double[,] h = hamiltonian(nuclei, b.Value);
            double[] e;
            double[,] v;
            jacobi(h, out e, out v);
            energies[b.Key] = e;
            vectors[b.Key] = v;
        }
        List<Transition> all = new List<Transition>();
        foreach (var b in blocks)
        {
            int m = b.Key;
            if (!blocks.ContainsKey(m - 2)) continue;
            List<int[]> upper = b.Value, lower = blocks[m - 2];
            Dictionary<string, int> lower_index = new Dictionary<string, int>();
            for (int k = 0; k < lower.Count; k++) lower_index[key(lower[k])] = k;
            // F- of the observed nuclei in the product basis: [lower, upper]
            double[,] fminus = new double[lower.Count, upper.Count];
            for (int u = 0; u < upper.Count; u++)
                for (int a = 0; a < n; a++)
                {
                    if (!nuclei[a].observed || upper[u][a] == -nuclei[a].two_i) continue;
                    int[] s = (int[])upper[u].Clone();
                    double mm = s[a] / 2.0, ii = nuclei[a].two_i / 2.0;
                    s[a] -= 2;
                    fminus[lower_index[key(s)], u] += Math.Sqrt(ii * (ii + 1) - mm * (mm - 1));
                }
            double[,] vu = vectors[m], vl = vectors[m - 2];
            double[] eu = energies[m], el = energies[m - 2];
            for (int p = 0; p < upper.Count; p++)
            {
                // F- applied to eigenstate p of the upper block
                double[] f = new double[lower.Count];
                for (int r = 0; r < lower.Count; r++)
                    for (int u = 0; u < upper.Count; u++)
                        f[r] += fminus[r, u] * vu[u, p];
                for (int q = 0; q < lower.Count; q++)
                {
                    double amp = 0.0;
                    for (int r = 0; r < lower.Count; r++) amp += vl[r, q] * f[r];
                    if (amp * amp > 1e-8) all.Add(new Transition { freq = eu[p] - el[q], intensity = amp * amp });
                }
            }
        }
        // merge transitions closer than the grouping width, highest frequency first
        all.Sort((x, y) => y.freq.CompareTo(x.freq));
        List<Transition> merged = new List<Transition>();
        double width = Math.Max(group_width, 1e-4);
        foreach (Transition t in all)
        {
            Transition last = merged.Count > 0 ? merged[merged.Count - 1] : null;
            if (last != null && last.freq - t.freq < width)
            {
                double sum = last.intensity + t.intensity;
                last.freq = (last.freq * last.intensity + t.freq * t.intensity) / sum;
                last.intensity = sum;
            }
            else merged.Add(new Transition { freq = t.freq, intensity = t.intensity });
        }
        return merged;
    }

    static string key(int[] s)
    {
        return string.Join(",", s);
    }

    /// <summary>H = sum v Iz + sum J I.I + sum D (3 IzIz - I.I), in Hz; between nuclei of
    /// different species only the Iz Iz parts (J + 2D) remain.</summary>
    static double[,] hamiltonian(List<Nucleus> nuclei, List<int[]> states)
    {
        int n = states.Count, k = nuclei.Count;
        double[,] h = new double[n, n];
        Dictionary<string, int> index_of = new Dictionary<string, int>();
        for (int r = 0; r < n; r++) index_of[key(states[r])] = r;
        for (int r = 0; r < n; r++)
        {
            int[] s = states[r];
            for (int a = 0; a < k; a++)
            {
                h[r, r] += nuclei[a].freq * s[a] / 2.0;
                for (int b = a + 1; b < k; b++)
                {
                    double j = coupling_j(nuclei[a], nuclei[b]);
                    double d = coupling_d(nuclei[a], nuclei[b]);
                    bool same = shifts[nuclei[a].shift].species == shifts[nuclei[b].shift].species;
                    double zz = s[a] * s[b] / 4.0;
                    if (!same)
                    {
                        h[r, r] += (j + 2.0 * d) * zz;
                        continue;
                    }
                    // homonuclear: (J + 2D) IzIz + (J - D) (I+I- + I-I+) / 2
                    h[r, r] += (j + 2.0 * d) * zz;
                    double flip = (j - d) / 2.0;
                    if (flip == 0.0) continue;
                    double ia = nuclei[a].two_i / 2.0, ib = nuclei[b].two_i / 2.0;
                    double ma = s[a] / 2.0, mb = s[b] / 2.0;
                    // I+(a) I-(b)
                    if (s[a] < nuclei[a].two_i && s[b] > -nuclei[b].two_i)
                    {
                        int[] t = (int[])s.Clone();
                        t[a] += 2;
                        t[b] -= 2;
                        double c = Math.Sqrt(ia * (ia + 1) - ma * (ma + 1)) * Math.Sqrt(ib * (ib + 1) - mb * (mb - 1));
                        int col = index_of[key(t)];
                        h[col, r] += flip * c;
                        h[r, col] += flip * c;
                    }
                }
            }
        }
        return h;
    }

    /// <summary>Eigenvalues (ascending) and eigenvectors (columns) of a symmetric matrix, by
    /// cyclic Jacobi rotations.</summary>
    static void jacobi(double[,] a, out double[] e, out double[,] v)
    {
        int n = a.GetLength(0);
        v = new double[n, n];
        for (int i = 0; i < n; i++) v[i, i] = 1.0;
        for (int sweep = 0; sweep < 100; sweep++)
        {
            double off = 0.0, all = 0.0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    all += a[i, j] * a[i, j];
                    if (i != j) off += a[i, j] * a[i, j];
                }
            if (off <= 1e-24 * Math.Max(all, 1e-300)) break;
            for (int p = 0; p < n - 1; p++)
                for (int q = p + 1; q < n; q++)
                {
                    if (Math.Abs(a[p, q]) < 1e-300) continue;
                    double theta = (a[q, q] - a[p, p]) / (2.0 * a[p, q]);
                    double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                    if (theta == 0.0) t = 1.0;
                    double c = 1.0 / Math.Sqrt(t * t + 1.0), s = t * c;
                    for (int k = 0; k < n; k++)
                    {
                        double akp = a[k, p], akq = a[k, q];
                        a[k, p] = c * akp - s * akq;
                        a[k, q] = s * akp + c * akq;
                    }
                    for (int k = 0; k < n; k++)
                    {
                        double apk = a[p, k], aqk = a[q, k];
                        a[p, k] = c * apk - s * aqk;
                        a[q, k] = s * apk + c * aqk;
                    }
                    for (int k = 0; k < n; k++)
                    {
                        double vkp = v[k, p], vkq = v[k, q];
                        v[k, p] = c * vkp - s * vkq;
                        v[k, q] = s * vkp + c * vkq;
                    }
                }
        }
        e = new double[n];
        for (int i = 0; i < n; i++) e[i] = a[i, i];
        // ascending order
        int[] order = new int[n];
        for (int i = 0; i < n; i++) order[i] = i;
        double[] ec = (double[])e.Clone();
        Array.Sort(ec, order);
        double[,] vs = new double[n, n];
        for (int i = 0; i < n; i++)
            for (int k = 0; k < n; k++) vs[k, i] = v[k, order[i]];
        e = ec;
        v = vs;
    }

    static void write_trans(string path, List<Transition> trans)
    {
        using (StreamWriter w = new StreamWriter(path))
        {
            w.WriteLine("TRANS01 " + title);
            w.WriteLine(string.Format(inv, "##SHIFTS {0}", shifts.Count));
            for (int i = 0; i < shifts.Count; i++) w.WriteLine(string.Format(inv, "{0} {1:F6}", i + 1, shifts[i].freq));
            w.WriteLine("##JCOUPLINGS");
            for (int i = 0; i < shifts.Count; i++)
                for (int j = 0; j < shifts.Count; j++)
                    if (J[i, j] != 0.0) w.WriteLine(string.Format(inv, "{0} {1} {2:F6}", i + 1, j + 1, J[i, j]));
            w.WriteLine("##DCOUPLINGS");
            for (int i = 0; i < shifts.Count; i++)
                for (int j = i; j < shifts.Count; j++)
                    if (D[i, j] != 0.0) w.WriteLine(string.Format(inv, "{0} {1} {2:F6}", i + 1, j + 1, D[i, j]));
            w.WriteLine(string.Format(inv, "##TRANSITIONS {0}", trans.Count));
            for (int k = 0; k < trans.Count; k++)
                w.WriteLine(string.Format(inv, "{0} {1:F6} {2:F6} 1.0", k + 1, trans[k].freq, trans[k].intensity));
        }
    }

    static void write_listing(StreamWriter w, List<Nucleus> nuclei, List<Transition> trans, string assigned)
    {
        w.WriteLine("Spin system simulation (replacement module: no iteration, parameters as given)");
        w.WriteLine(title);
        // Unlike the module this imitates, which fits the parameters to the assigned transitions,
        // optimize is only reported here. Nothing is fitted, and the values written back are those
        // read.
        if (optimize) w.WriteLine("optimization asked for: not done by this module, parameters unchanged");
        w.WriteLine();
        w.WriteLine(string.Format(inv, "{0} shifts, {1} nuclei", shifts.Count, nuclei.Count));
        for (int i = 0; i < shifts.Count; i++)
            w.WriteLine(string.Format(inv, "  v({0}) {1,-8} type {2,-4} {3,-5} {4,14:F4} Hz{5}", i + 1, shifts[i].label, shifts[i].type,
                shifts[i].species, shifts[i].freq, shifts[i].iterate ? "  (iterate)" : ""));
        for (int i = 0; i < shifts.Count; i++)
            for (int j = 0; j < shifts.Count; j++)
            {
                if (J[i, j] != 0.0) w.WriteLine(string.Format(inv, "  J({0},{1}) {2,14:F4} Hz{3}", i + 1, j + 1, J[i, j], j_iterate[i, j] ? "  (iterate)" : ""));
                if (D[i, j] != 0.0) w.WriteLine(string.Format(inv, "  D({0},{1}) {2,14:F4} Hz{3}", i + 1, j + 1, D[i, j], d_iterate[i, j] ? "  (iterate)" : ""));
            }
        w.WriteLine();
        w.WriteLine(string.Format(inv, "{0} transitions", trans.Count));
        w.WriteLine("   no       freq (Hz)     intensity");
        for (int k = 0; k < trans.Count; k++)
            w.WriteLine(string.Format(inv, "{0,5} {1,15:F4} {2,13:F6}", k + 1, trans[k].freq, trans[k].intensity));
        if (!File.Exists(assigned)) return;
        w.WriteLine();
        w.WriteLine("assigned transitions");
        w.WriteLine("   no        obs (Hz)       calc (Hz)     obs - calc");
        double sum = 0.0;
        int n = 0;
        foreach (string line in File.ReadAllLines(assigned))
        {
            string[] s = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length < 2) continue;
            int k = int.Parse(s[0], inv) - 1;
            if (k < 0 || k >= trans.Count) continue;
            double obs = num(s[1]), diff = obs - trans[k].freq;
            w.WriteLine(string.Format(inv, "{0,5} {1,15:F4} {2,15:F4} {3,14:F4}", k + 1, obs, trans[k].freq, diff));
            sum += diff * diff;
            n++;
        }
        if (n > 0) w.WriteLine(string.Format(inv, "RMS deviation {0:F4} Hz over {1} transitions", Math.Sqrt(sum / n), n));
    }
}
