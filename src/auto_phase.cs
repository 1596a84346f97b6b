using System;

namespace SpinWorks
{
    /// <summary>
    /// Automatic phase correction of the 1D spectrum in data_array and i_data_array, two methods.
    /// Both find a zero and a first order phase in the convention of Fft.do_phase (point i is
    /// turned by ph0 + i / SI * ph1 degrees), apply it, and add it to the phase recorded in q;
    /// p then holds the new totals, as after Apply Ph.
    /// </summary>
    static class auto_phase
    {
        // weight of the negative part of the spectrum against the entropy
        const double penalty_weight = 50.0;

        /// <summary>
        /// Minimum entropy of the derivative of the real spectrum with a penalty on its negative
        /// part: a coarse search over the zero order phase, then a simplex search of both.
        /// </summary>
        public static void do_auto_phase(global_par gp, data_par p, data_par q)
        {
            if (gp.data_array == null || gp.i_data_array == null) return;
            int n = Math.Min(q.SI, Math.Min(gp.data_array.Length, gp.i_data_array.Length));
            if (n < 4) return;
            double[] re = gp.data_array;
            double[] im = gp.i_data_array;

            double best0 = 0.0;
            double best = double.MaxValue;
            for (double ph0 = -180.0; ph0 < 180.0; ph0 += 5.0)
            {
                double f = objective(re, im, n, ph0, 0.0);
                if (f < best)
                {
                    best = f;
                    best0 = ph0;
                }
            }
            double[] x = simplex(re, im, n, best0, 0.0);
            apply(gp, p, q, n, x[0], x[1]);
        }

        /// <summary>
        /// Peak by peak, for Lorentzian lines. A line h / (1 - i x), x running linearly with the
        /// point, has a reciprocal that is a straight line A + B k in the point k, and turned by
        /// the phase e its slope B turns by -e. Every line above a fifth of the largest is fitted
        /// so over the points above half its height, the fit repeated with the modelled tails of
        /// the other lines taken off; a straight line through the phases of the lines, weighted
        /// by their size, gives the zero and first order correction (one line: zero order only).
        /// Meant to refine a phase that is nearly right, as do_auto_phase leaves it.
        /// </summary>
        public static void do_auto_phase_2(global_par gp, data_par p, data_par q)
        {
            if (gp.data_array == null || gp.i_data_array == null) return;
            int n = Math.Min(q.SI, Math.Min(gp.data_array.Length, gp.i_data_array.Length));
            if (n < 4) return;
            double[] re = gp.data_array;
            double[] im = gp.i_data_array;
            double[] mag = new double[n];
            double max = 0.0;
            for (int i = 0; i < n; i++)
            {
                mag[i] = Math.Sqrt(re[i] * re[i] + im[i] * im[i]);
                if (mag[i] > max) max = mag[i];
            }
            if (max <= 0.0) return;

            // the lines: top point and the points above half height (at least one either side)
            System.Collections.Generic.List<int[]> lines = new System.Collections.Generic.List<int[]>();
            for (int i = 1; i < n - 1; i++)
            {
                if (mag[i] < 0.2 * max || mag[i] < mag[i - 1] || mag[i] <= mag[i + 1]) continue;
                double half = 0.5 * mag[i];
                int lo = i, hi = i;
                while (lo > 0 && mag[lo - 1] >= half && mag[lo - 1] <= mag[lo]) lo--;
                while (hi < n - 1 && mag[hi + 1] >= half && mag[hi + 1] <= mag[hi]) hi++;
                lines.Add(new[] { i, Math.Min(lo, i - 1), Math.Max(hi, i + 1) });
                i = hi;
            }
            if (lines.Count == 0) return;

            Complex[] a = new Complex[lines.Count];
            Complex[] b = new Complex[lines.Count];
            for (int pass = 0; pass < 3; pass++)
            {
                Complex[] na = new Complex[lines.Count];
                Complex[] nb = new Complex[lines.Count];
                for (int j = 0; j < lines.Count; j++)
                {
                    int lo = lines[j][1], hi = lines[j][2];
                    Complex[] z = new Complex[hi - lo + 1];
                    for (int k = lo; k <= hi; k++)
                    {
                        z[k - lo] = new Complex(re[k], im[k]);
                        // the tails of the other lines as fitted in the pass before
                        for (int l = 0; pass > 0 && l < lines.Count; l++)
                        {
                            if (l != j) z[k - lo] = z[k - lo] - new Complex(1.0, 0.0) / (a[l] + b[l] * new Complex(k, 0.0));
                        }
                    }
                    reciprocal_line(z, lo, out na[j], out nb[j]);
                }
                a = na;
                b = nb;
            }

            // weighted least squares of phase = ph0 + ph1 * position
            double sw = 0.0, sx = 0.0, sy = 0.0, sxx = 0.0, sxy = 0.0;
            int used = 0;
            for (int j = 0; j < lines.Count; j++)
            {
                int top = lines[j][0];
                // i * B, turned half a turn when that leaves the line negative (the sign of the
                // dispersion depends on the direction of the axis)
                double ph = Math.Atan2(b[j].r, -b[j].i);
                if (re[top] * Math.Cos(ph) - im[top] * Math.Sin(ph) < 0.0) ph += Math.PI;
                ph *= 180.0 / Math.PI;
                ph -= 360.0 * Math.Round(ph / 360.0);
                // a line the fit could not describe (no slope) is left out
                if (double.IsNaN(ph)) continue;
                used++;
                double w = mag[top];
                double pos = (double)top / n;
                sw += w;
                sx += w * pos;
                sy += w * ph;
                sxx += w * pos * pos;
                sxy += w * pos * ph;
            }
            if (used == 0) return;
            double ph0, ph1;
            double det = sw * sxx - sx * sx;
            if (used == 1 || Math.Abs(det) < 1e-12 * sw * sw)
            {
                ph0 = sy / sw;
                ph1 = 0.0;
            }
            else
            {
                ph1 = (sw * sxy - sx * sy) / det;
                ph0 = (sy - ph1 * sx) / sw;
            }
            apply(gp, p, q, n, ph0, ph1);
        }

        /// <summary>
        /// The straight line A + B k through the reciprocals of the points z (z[0] at point
        /// first), by least squares weighted with |z|^2 (the reciprocal of a small point is the
        /// least certain).
        /// </summary>
        static void reciprocal_line(Complex[] z, int first, out Complex a, out Complex b)
        {
            double sw = 0.0, sk = 0.0;
            Complex sy = new Complex(0.0, 0.0);
            for (int k = 0; k < z.Length; k++)
            {
                double w = z[k].r * z[k].r + z[k].i * z[k].i;
                sw += w;
                sk += w * (first + k);
                // w * (1 / z) is the conjugate of z
                sy = sy + new Complex(z[k].r, -z[k].i);
            }
            if (sw <= 0.0)
            {
                a = new Complex(1.0, 0.0);
                b = new Complex(0.0, 0.0);
                return;
            }
            double kbar = sk / sw;
            Complex ybar = new Complex(sy.r / sw, sy.i / sw);
            double skk = 0.0;
            Complex sb = new Complex(0.0, 0.0);
            for (int k = 0; k < z.Length; k++)
            {
                double w = z[k].r * z[k].r + z[k].i * z[k].i;
                double d = first + k - kbar;
                skk += w * d * d;
                sb = sb + new Complex(d * (z[k].r - w * ybar.r), d * (-z[k].i - w * ybar.i));
            }
            b = skk > 0.0 ? new Complex(sb.r / skk, sb.i / skk) : new Complex(0.0, 0.0);
            a = ybar - b * new Complex(kbar, 0.0);
        }

        /// <summary>
        /// Entropy of the normalised absolute derivative of the real spectrum, plus the weighted
        /// share of the spectrum's power that lies below zero.
        /// </summary>
        static double objective(double[] re, double[] im, int n, double ph0, double ph1)
        {
            // the phase of each point by turning the one before by ph1 / n
            double a = Math.PI / 180.0 * ph0, step = Math.PI / 180.0 * ph1 / n;
            double c = Math.Cos(a), s = Math.Sin(a), dc = Math.Cos(step), ds = Math.Sin(step);
            double neg = 0.0, all = 0.0, sum = 0.0, dlogd = 0.0, last = 0.0;
            for (int i = 0; i < n; i++)
            {
                double r = re[i] * c - im[i] * s;
                double t = c * dc - s * ds;
                s = s * dc + c * ds;
                c = t;
                all += r * r;
                if (r < 0.0) neg += r * r;
                if (i > 0)
                {
                    // entropy of h = d / sum is log(sum) - sum(d log d) / sum
                    double d = Math.Abs(r - last);
                    sum += d;
                    if (d > 0.0) dlogd += d * Math.Log(d);
                }
                last = r;
            }
            if (all <= 0.0 || sum <= 0.0) return 0.0;
            double entropy = Math.Log(sum) - dlogd / sum;
            return entropy + penalty_weight * neg / all;
        }

        /// <summary>Nelder-Mead search of (ph0, ph1) from the start point given.</summary>
        static double[] simplex(double[] re, double[] im, int n, double ph0, double ph1)
        {
            double[][] pt = { new[] { ph0, ph1 }, new[] { ph0 + 10.0, ph1 }, new[] { ph0, ph1 + 30.0 } };
            double[] f = new double[3];
            for (int k = 0; k < 3; k++) f[k] = objective(re, im, n, pt[k][0], pt[k][1]);
            for (int iter = 0; iter < 400; iter++)
            {
                // order best .. worst
                for (int a = 0; a < 2; a++)
                    for (int b = a + 1; b < 3; b++)
                        if (f[b] < f[a])
                        {
                            double tf = f[a]; f[a] = f[b]; f[b] = tf;
                            double[] tp = pt[a]; pt[a] = pt[b]; pt[b] = tp;
                        }
                double size = Math.Max(Math.Abs(pt[1][0] - pt[0][0]) + Math.Abs(pt[1][1] - pt[0][1]),
                    Math.Abs(pt[2][0] - pt[0][0]) + Math.Abs(pt[2][1] - pt[0][1]));
                if (size < 0.01) break;
                double[] c = { (pt[0][0] + pt[1][0]) / 2.0, (pt[0][1] + pt[1][1]) / 2.0 };
                double[] xr = { 2 * c[0] - pt[2][0], 2 * c[1] - pt[2][1] };
                double fr = objective(re, im, n, xr[0], xr[1]);
                if (fr < f[0])
                {
                    double[] xe = { 3 * c[0] - 2 * pt[2][0], 3 * c[1] - 2 * pt[2][1] };
                    double fe = objective(re, im, n, xe[0], xe[1]);
                    if (fe < fr) { pt[2] = xe; f[2] = fe; }
                    else { pt[2] = xr; f[2] = fr; }
                }
                else if (fr < f[1])
                {
                    pt[2] = xr; f[2] = fr;
                }
                else
                {
                    double[] xc = { (c[0] + pt[2][0]) / 2.0, (c[1] + pt[2][1]) / 2.0 };
                    double fc = objective(re, im, n, xc[0], xc[1]);
                    if (fc < f[2])
                    {
                        pt[2] = xc; f[2] = fc;
                    }
                    else
                    {
                        // shrink towards the best point
                        for (int k = 1; k < 3; k++)
                        {
                            pt[k] = new[] { (pt[0][0] + pt[k][0]) / 2.0, (pt[0][1] + pt[k][1]) / 2.0 };
                            f[k] = objective(re, im, n, pt[k][0], pt[k][1]);
                        }
                    }
                }
            }
            int bestk = 0;
            for (int k = 1; k < 3; k++) if (f[k] < f[bestk]) bestk = k;
            return pt[bestk];
        }

        /// <summary>
        /// Applies the correction and adds it to the phase in q; p takes the totals, and the zero
        /// order total is kept within -180 .. 180 degrees.
        /// </summary>
        static void apply(global_par gp, data_par p, data_par q, int n, double ph0, double ph1)
        {
            Fft.do_phase(gp.data_array, gp.i_data_array, n, ph0, ph1);
            double total = q.PHC0 + ph0;
            total -= 360.0 * Math.Round(total / 360.0);
            q.PHC0 = total;
            q.PHC1 = q.PHC1 + ph1;
            p.PHC0 = q.PHC0;
            p.PHC1 = q.PHC1;
            if (gp.log_on)
            {
                util.log_error(string.Format(SW_main.num_format, "auto phase: ph0 = {0:F2}  ph1 = {1:F2}", q.PHC0, q.PHC1));
            }
        }
    }
}
