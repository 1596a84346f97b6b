using System;

namespace SpinWorks
{
    /// <summary>
    /// Deconvolution: the spectrum of the decon peaks and the optimisation of their parameters.
    /// A peak (gp.decon_peaks) has its frequency (Hz), amplitude (height in data units), width
    /// (full width at half height, Hz) and Gauss fraction g (percent); its line is
    /// (1 - g/100) × Lorentzian + g/100 × Gaussian, both of that height and width.
    /// </summary>
    static class DeconUtil
    {
        const double LN2 = 0.69314718055994530942;

        /// <summary>The height of a peak's line at frequency f (Hz).</summary>
        static double line(peak_info peak, double f)
        {
            double x = (f - peak.freq) / peak.width;
            double x2 = 4.0 * x * x;
            double g = peak.gauss / 100.0;
            return peak.intensity * ((1.0 - g) / (1.0 + x2) + g * Math.Exp(-LN2 * x2));
        }

        /// <summary>
        /// The sum of all decon peaks into gp.calc_array (made with q.SI points when missing).
        /// </summary>
        public static void genspec(global_par gp, data_par q)
        {
            if (gp.calc_array == null || gp.calc_array.Length < q.SI)
            {
                gp.calc_array = new double[q.SI];
                gp.i_calc_array = new double[q.SI];
            }
            for (int i = 0; i < q.SI; i++)
            {
                double f = q.offset - i * q.hzperpt;
                double sum = 0.0;
                for (int j = 0; j < gp.n_decon_peaks; j++)
                {
                    sum += line(gp.decon_peaks[j], f);
                }
                gp.calc_array[i] = sum;
            }
        }

        /// <summary>
        /// The line of one decon peak alone into its stacked trace, gp.stack_trace[peak].
        /// </summary>
        public static void genspec(int peak, global_par gp, data_par q)
        {
            trace t = gp.stack_trace[peak];
            for (int i = 0; i < t.size; i++)
            {
                t.data[i] = line(gp.decon_peaks[peak], t.offset - i * t.hzperpt);
            }
        }

        /// <summary>
        /// Moves the frequency of one peak to lower the squared difference between the spectrum
        /// and the sum of the decon peaks over the region f1 .. f2 (Hz); see optimize.
        /// </summary>
        public static void optimize_freq(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            peak_info p = gp.decon_peaks[peak];
            optimize(p, n_iter, f1, f2, step, gp, q, () => p.freq, v => { p.freq = v; return true; });
        }

        public static void optimize_amp(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            peak_info p = gp.decon_peaks[peak];
            optimize(p, n_iter, f1, f2, step, gp, q, () => p.intensity, v => { p.intensity = v; return true; });
        }

        /// <summary>As optimize_freq, for the width, which stays above zero.</summary>
        public static void optimize_width(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            peak_info p = gp.decon_peaks[peak];
            optimize(p, n_iter, f1, f2, step, gp, q, () => p.width,
                v => { if (v <= 0.0) return false; p.width = v; return true; });
        }

        /// <summary>As optimize_freq, for the Gauss fraction, which stays within 0 .. 100 %.</summary>
        public static void optimize_gauss(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            peak_info p = gp.decon_peaks[peak];
            optimize(p, n_iter, f1, f2, step, gp, q, () => p.gauss,
                v => { if (v < 0.0 || v > 100.0) return false; p.gauss = v; return true; });
        }

        /// <summary>
        /// A step search on one parameter of one peak, the others held: n_iter times the value is
        /// tried one step up and one step down; a trial that lowers the squared difference over
        /// the region is kept and the step grows by half, else the step is halved. set refuses
        /// (false) a value out of the parameter's range. gp.calc_array is then made again, so
        /// the RMS the caller shows is that of the new value.
        /// </summary>
        static void optimize(peak_info p, int n_iter, double f1, double f2, double step, global_par gp, data_par q,
                             Func<double> get, Func<double, bool> set)
        {
            if (gp.data_array == null) return;
            int i1 = util.freq_to_index(Math.Max(f1, f2), q);
            int i2 = util.freq_to_index(Math.Min(f1, f2), q);
            if (i1 < 0) i1 = 0;
            if (i2 >= q.SI) i2 = q.SI - 1;
            if (i2 < i1) return;

            // the spectrum less the other peaks, over the region
            double[] rest = new double[i2 - i1 + 1];
            for (int i = i1; i <= i2; i++)
            {
                double f = q.offset - i * q.hzperpt;
                double sum = 0.0;
                for (int j = 0; j < gp.n_decon_peaks; j++)
                {
                    if (gp.decon_peaks[j] != p) sum += line(gp.decon_peaks[j], f);
                }
                rest[i - i1] = gp.data_array[i] - sum;
            }

            double best = cost(p, rest, i1, q);
            for (int n = 0; n < n_iter; n++)
            {
                double value = get();
                bool better = false;
                foreach (double trial in new double[] { value + step, value - step })
                {
                    if (!set(trial)) continue;
                    double c = cost(p, rest, i1, q);
                    if (c < best)
                    {
                        best = c;
                        better = true;
                        break;
                    }
                    set(value);
                }
                step = better ? step * 1.5 : step * 0.5;
            }
            genspec(gp, q);
        }

        /// <summary>The squared difference of one peak's line and the rest, over the region.</summary>
        static double cost(peak_info p, double[] rest, int i1, data_par q)
        {
            double sum = 0.0;
            for (int i = 0; i < rest.Length; i++)
            {
                double d = rest[i] - line(p, q.offset - (i + i1) * q.hzperpt);
                sum += d * d;
            }
            return sum;
        }
    }
}
