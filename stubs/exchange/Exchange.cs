// Exchange.cs: the lineshape computation shared by the replacements of DNMR3 and MEXICO
// (stubs/dnmr3, stubs/mexico), outside programs that cannot be had. It reads the exchange input
// the program writes (dnmr.mch, mexico.mch: keyword lines SPECTRUM, T2, LWIDTH, MU, NCONFIG,
// NMES, NNMES, SHIFTS, J, PVEC, RATE, POP, END) and computes the spectrum of spin-1/2 nuclei
// exchanging between configurations, from the density matrix equation of motion restricted to
// the single-quantum coherences:
//     d(rho)/dt = -i 2 pi [H, rho] - rho / T2 + exchange terms,
// solved in the frequency domain point by point (the cost grows with the cube of the number of
// coherences, so it suits systems of a few nuclei). In mutual exchange (MU 1) there is one spin
// system and each configuration k is the permutation PVEC k of its nuclei, reached at the rate
// RATE 1 k (and RATE 2 3 between 2 and 3). Otherwise configuration c has its own shifts and
// couplings (SHIFTS c, J c ...), its population POP c, and goes over to configuration d at RATE c d,
// the way back at the rate the populations balance; PVEC k maps the nuclei of configuration 1 to
// those of k. A group of NNMES equivalent nuclei is expanded into single nuclei.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;

static class Exchange
{
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    public class Input
    {
        public string title = "";
        public double offset, sw, t2, lwidth;
        public int si, nconfig = 1, nmes;
        public bool mu;
        public int[] nnmes = new int[0];
        public double[][] shifts = new double[4][];         // [configuration 1..3][group]
        public double[][,] j = new double[4][,];             // [configuration][group, group]
        public int[][] pvec = new int[4][];                  // [configuration 2..3][group], from 1
        public double[,] rate = new double[4, 4];
        public double[] pop = new double[4];
    }

    public static Input read(TextReader r)
    {
        Input inp = new Input();
        string line;
        while ((line = r.ReadLine()) != null)
        {
            string[] s = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length == 0) continue;
            switch (s[0])
            {
                case "TITLE": inp.title = line.Substring(5).Trim(); break;
                case "SPECTRUM": inp.offset = num(s[1]); inp.sw = num(s[2]); inp.si = int.Parse(s[3], inv); break;
                case "T2": inp.t2 = num(s[1]); break;
                case "LWIDTH": inp.lwidth = num(s[1]); break;
                case "MU": inp.mu = s[1] == "1"; break;
                case "NCONFIG": inp.nconfig = int.Parse(s[1], inv); break;
                case "NMES":
                    inp.nmes = int.Parse(s[1], inv);
                    for (int c = 1; c <= 3; c++) { inp.shifts[c] = new double[inp.nmes]; inp.j[c] = new double[inp.nmes, inp.nmes]; }
                    break;
                case "NNMES":
                    inp.nnmes = new int[s.Length - 1];
                    for (int k = 1; k < s.Length; k++) inp.nnmes[k - 1] = int.Parse(s[k], inv);
                    break;
                case "SHIFTS":
                    {
                        int c = int.Parse(s[1], inv);
                        for (int k = 2; k < s.Length && k - 2 < inp.nmes; k++) inp.shifts[c][k - 2] = num(s[k]);
                        break;
                    }
                case "J":
                    {
                        int c = int.Parse(s[1], inv), a = int.Parse(s[2], inv) - 1, b = int.Parse(s[3], inv) - 1;
                        inp.j[c][a, b] = inp.j[c][b, a] = num(s[4]);
                        break;
                    }
                case "PVEC":
                    {
                        int c = int.Parse(s[1], inv);
                        inp.pvec[c] = new int[inp.nmes];
                        for (int k = 2; k < s.Length && k - 2 < inp.nmes; k++) inp.pvec[c][k - 2] = int.Parse(s[k], inv);
                        break;
                    }
                case "RATE": inp.rate[int.Parse(s[1], inv), int.Parse(s[2], inv)] = num(s[3]); break;
                case "POP": for (int k = 1; k < s.Length && k <= 3; k++) inp.pop[k] = num(s[k]); break;
            }
        }
        if (inp.nmes < 1) throw new Exception("no nuclei in the exchange input");
        if (inp.si < 1 || inp.sw <= 0.0) throw new Exception("no spectral window (offset, width, size) in the exchange input");
        return inp;
    }

    static double num(string s)
    {
        return double.Parse(s, NumberStyles.Float, inv);
    }

    /// <summary>
    /// The spectrum at SI points from the offset (Hz) down by SW / SI a point, in units where each
    /// nucleus has an area of about 1e6 (Hz x height).
    /// </summary>
    public static double[] spectrum(Input inp, TextWriter log)
    {
        // nuclei: group g holds nnmes[g] of them, in order
        int[] first = new int[inp.nmes];
        int n = 0;
        for (int g = 0; g < inp.nmes; g++)
        {
            first[g] = n;
            n += (g < inp.nnmes.Length && inp.nnmes[g] > 0) ? inp.nnmes[g] : 1;
        }
        if (n > 10) throw new Exception("too many nuclei for this module: " + n);
        int[] group_of = new int[n];
        for (int g = 0; g < inp.nmes; g++)
            for (int q = first[g]; q < (g + 1 < inp.nmes ? first[g + 1] : n); q++) group_of[q] = g;

        // single-quantum coherences |r><s| with M(s) = M(r) + 1; states are bit masks (1 = alpha)
        List<int> rows = new List<int>(), cols = new List<int>();
        for (int r = 0; r < 1 << n; r++)
            for (int s = 0; s < 1 << n; s++)
                if (bits(s) == bits(r) + 1) { rows.Add(r); cols.Add(s); }
        int nc = rows.Count;
        Dictionary<long, int> coherence = new Dictionary<long, int>();
        for (int k = 0; k < nc; k++) coherence[(long)rows[k] << 32 | (uint)cols[k]] = k;

        int sets = inp.mu ? 1 : Math.Max(1, inp.nconfig);
        int dim = sets * nc;
        if (dim > 400) throw new Exception("exchange problem too large: " + dim + " coherences");
        double t2 = inp.t2 > 0.0 ? inp.t2 : (inp.lwidth > 0.0 ? 1.0 / (Math.PI * inp.lwidth) : 1.0);
        Complex[,] a = new Complex[dim, dim];

        // evolution under each configuration's Hamiltonian, and relaxation
        for (int c = 0; c < sets; c++)
        {
            double[,] h = hamiltonian(inp, c + 1, n, group_of);
            int o = c * nc;
            for (int k = 0; k < nc; k++)
            {
                int r = rows[k], s = cols[k];
                // (H rho - rho H)_rs = sum_t H_rt rho_ts - rho_rt H_ts
                for (int t = 0; t < 1 << n; t++)
                {
                    long key;
                    int idx;
                    if (h[r, t] != 0.0 && coherence.TryGetValue(key = (long)t << 32 | (uint)s, out idx))
                        a[o + k, o + idx] += new Complex(0.0, -2.0 * Math.PI * h[r, t]);
                    if (h[t, s] != 0.0 && coherence.TryGetValue(key = (long)r << 32 | (uint)t, out idx))
                        a[o + k, o + idx] += new Complex(0.0, 2.0 * Math.PI * h[t, s]);
                }
                a[o + k, o + k] -= 1.0 / t2;
            }
        }

        // exchange
        double[] weight = new double[sets];
        if (inp.mu)
        {
            weight[0] = 1.0;
            for (int k = 2; k <= inp.nconfig && k <= 3; k++)
                add_transfer(a, 0, 0, inp.rate[1, k], nucleus_map(inp, identity(inp.nmes), inp.pvec[k], first, n), rows, cols, coherence);
            if (inp.nconfig >= 3)
                add_transfer(a, 0, 0, inp.rate[2, 3], nucleus_map(inp, inp.pvec[2], inp.pvec[3], first, n), rows, cols, coherence);
        }
        else
        {
            double total = 0.0;
            for (int c = 0; c < sets; c++) total += inp.pop[c + 1];
            for (int c = 0; c < sets; c++) weight[c] = total > 0.0 ? inp.pop[c + 1] / total : 1.0 / sets;
            for (int c = 1; c <= sets; c++)
                for (int d = c + 1; d <= sets; d++)
                {
                    double k = inp.rate[c, d];
                    int[] from = c == 1 ? identity(inp.nmes) : inp.pvec[c];
                    // c -> d at the given rate, d -> c at the rate that keeps the populations
                    add_transfer(a, c - 1, d - 1, k, nucleus_map(inp, from, inp.pvec[d], first, n), rows, cols, coherence, nc);
                    double back = weight[d - 1] > 0.0 ? k * weight[c - 1] / weight[d - 1] : 0.0;
                    add_transfer(a, d - 1, c - 1, back, nucleus_map(inp, inp.pvec[d], from, first, n), rows, cols, coherence, nc);
                }
        }

        // start from F- in each configuration, weighted by its population; detect with F+
        Complex[] rho0 = new Complex[dim];
        double[] detect = new double[dim];
        for (int c = 0; c < sets; c++)
            for (int k = 0; k < nc; k++)
            {
                int r = rows[k], s = cols[k];
                int diff = r ^ s;
                // F- connects s to r when they differ in one nucleus, alpha in s
                if (bits(diff) == 1 && (s & diff) != 0)
                {
                    rho0[c * nc + k] = weight[c];
                    detect[c * nc + k] = 1.0;
                }
            }

        double scale = 2.0e6 / (1 << (n - 1));
        double[] spec = new double[inp.si];
        Complex[,] m = new Complex[dim, dim];
        Complex[] x = new Complex[dim];
        for (int p = 0; p < inp.si; p++)
        {
            double nu = inp.offset - p * inp.sw / inp.si;
            for (int i = 0; i < dim; i++)
            {
                for (int k = 0; k < dim; k++) m[i, k] = -a[i, k];
                m[i, i] += new Complex(0.0, 2.0 * Math.PI * nu);
                x[i] = rho0[i];
            }
            solve(m, x);
            double sum = 0.0;
            for (int i = 0; i < dim; i++) sum += detect[i] * x[i].Real;
            spec[p] = sum * scale;
        }
        if (log != null)
        {
            log.WriteLine(string.Format(inv, "{0} nuclei, {1} configuration(s){2}, {3} coherences, T2 {4} s",
                n, inp.nconfig, inp.mu ? " (mutual exchange)" : "", dim, t2));
            for (int c = 1; c <= sets; c++)
            {
                string line = string.Format(inv, "configuration {0}: shifts (Hz)", c);
                for (int g = 0; g < inp.nmes; g++) line += string.Format(inv, " {0:F3}", inp.shifts[c][g]);
                log.WriteLine(line);
            }
            log.WriteLine(string.Format(inv, "rates (1/s): k12 {0}  k13 {1}  k23 {2}", inp.rate[1, 2], inp.rate[1, 3], inp.rate[2, 3]));
        }
        return spec;
    }

    static int bits(int v)
    {
        int c = 0;
        for (; v != 0; v &= v - 1) c++;
        return c;
    }

    static int[] identity(int n)
    {
        int[] p = new int[n];
        for (int i = 0; i < n; i++) p[i] = i + 1;
        return p;
    }

    /// <summary>Nucleus positions: the nucleus of group from[g] goes over to the same place in
    /// group to[g] (groups from 1, as in PVEC).</summary>
    static int[] nucleus_map(Input inp, int[] from, int[] to, int[] first, int n)
    {
        if (from == null || to == null) throw new Exception("permutation vector missing");
        int[] map = new int[n];
        for (int i = 0; i < n; i++) map[i] = i;
        for (int g = 0; g < inp.nmes; g++)
        {
            int a = from[g] - 1, b = to[g] - 1;
            if (a < 0 || b < 0 || a >= inp.nmes || b >= inp.nmes) throw new Exception("bad permutation vector");
            int size = (a + 1 < inp.nmes ? first[a + 1] : n) - first[a];
            for (int k = 0; k < size; k++) map[first[a] + k] = first[b] + k;
        }
        return map;
    }

    static int permute(int state, int[] map)
    {
        int t = 0;
        for (int i = 0; i < map.Length; i++)
            if ((state & (1 << i)) != 0) t |= 1 << map[i];
        return t;
    }

    /// <summary>Adds the exchange from configuration set "from" to set "to" at rate k: the
    /// coherences of "from" decay at k and reappear in "to" with the nuclei moved by map.</summary>
    static void add_transfer(Complex[,] a, int from, int to, double k, int[] map, List<int> rows, List<int> cols,
        Dictionary<long, int> coherence, int nc = 0)
    {
        if (k == 0.0) return;
        if (nc == 0) nc = rows.Count;
        for (int i = 0; i < nc; i++)
        {
            a[from * nc + i, from * nc + i] -= k;
            int r = permute(rows[i], map), s = permute(cols[i], map);
            int idx = coherence[(long)r << 32 | (uint)s];
            a[to * nc + idx, from * nc + i] += k;
        }
    }

    /// <summary>H in Hz in the product basis: shifts and J couplings of configuration c.</summary>
    static double[,] hamiltonian(Input inp, int c, int n, int[] group_of)
    {
        int size = 1 << n;
        double[,] h = new double[size, size];
        for (int s = 0; s < size; s++)
        {
            for (int a = 0; a < n; a++)
            {
                double ma = (s & (1 << a)) != 0 ? 0.5 : -0.5;
                h[s, s] += inp.shifts[c][group_of[a]] * ma;
                for (int b = a + 1; b < n; b++)
                {
                    if (group_of[a] == group_of[b]) continue;
                    double j = inp.j[c][group_of[a], group_of[b]];
                    if (j == 0.0) continue;
                    double mb = (s & (1 << b)) != 0 ? 0.5 : -0.5;
                    h[s, s] += j * ma * mb;
                    // flip-flop between a and b when they are antiparallel
                    if (ma != mb) h[s ^ (1 << a) ^ (1 << b), s] += j / 2.0;
                }
            }
        }
        return h;
    }

    /// <summary>Solves m x = b in place (b becomes x) by Gaussian elimination with partial
    /// pivoting.</summary>
    static void solve(Complex[,] m, Complex[] b)
    {
        int n = b.Length;
        for (int col = 0; col < n; col++)
        {
            int piv = col;
            for (int r = col + 1; r < n; r++)
                if (m[r, col].Magnitude > m[piv, col].Magnitude) piv = r;
            if (piv != col)
            {
                for (int k = 0; k < n; k++) { Complex t = m[col, k]; m[col, k] = m[piv, k]; m[piv, k] = t; }
                Complex tb = b[col]; b[col] = b[piv]; b[piv] = tb;
            }
            Complex d = m[col, col];
            if (d == Complex.Zero) continue;
            for (int r = col + 1; r < n; r++)
            {
                Complex f = m[r, col] / d;
                if (f == Complex.Zero) continue;
                for (int k = col; k < n; k++) m[r, k] -= f * m[col, k];
                b[r] -= f * b[col];
            }
        }
        for (int r = n - 1; r >= 0; r--)
        {
            Complex sum = b[r];
            for (int k = r + 1; k < n; k++) sum -= m[r, k] * b[k];
            b[r] = m[r, r] == Complex.Zero ? Complex.Zero : sum / m[r, r];
        }
    }
}
