using System;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Baseline correction of the real part of a spectrum: a least squares polynomial or a cubic
    /// spline through the picked baseline points (gp.baseline_x), the automatic Whittaker
    /// smoother, and drift correction of a sloped baseline.
    /// </summary>
    static class baseline
    {
        /// <summary>
        /// The baseline level at each picked point, as the mouse click takes it: the mean of the
        /// data over +/- SI/1024 points (at least 8) around the point. It is taken again from the
        /// data now held, so an array of spectra is corrected with the same points. x gets the
        /// centre of the window actually averaged (it moves inwards at the ends of the data).
        /// </summary>
        static int point_levels(global_par gp, data_par q, double[] x, double[] y)
        {
            int n1 = q.SI / 1024;
            if (n1 < 8)
                n1 = 8;
            for (int k = 0; k < gp.n_bl_pts; k++)
            {
                int jmin = System.Convert.ToInt32(gp.baseline_x[k]) - n1;
                if (jmin < 0)
                    jmin = 0;
                int jmax = System.Convert.ToInt32(gp.baseline_x[k]) + n1;
                if (jmax > q.SI - 1)
                    jmax = q.SI - 1;
                double sum = 0.0;
                for (int j = jmin; j <= jmax; j++)
                    sum += gp.data_array[j];
                x[k] = 0.5 * (jmin + jmax);
                y[k] = sum / (jmax - jmin + 1);
            }
            return gp.n_bl_pts;
        }

        static bool no_points(global_par gp)
        {
            if (gp.n_bl_pts > 0)
                return false;
            MessageBox.Show("No baseline points defined", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return true;
        }

        /// <summary>
        /// Least squares baseline correction: a polynomial of degree gp.abs_degree (fewer when
        /// there are not enough points), weighted by 1/baseline_sig^2, is fitted to the baseline
        /// points and subtracted from gp.data_array.
        /// </summary>
        public static void bl_corr(global_par gp, data_par q)
        {
            if (no_points(gp))
                return;
            double[] x = new double[gp.n_bl_pts];
            double[] y = new double[gp.n_bl_pts];
            int n = point_levels(gp, q, x, y);

            int degree = gp.abs_degree;
            if (degree > n - 1)
                degree = n - 1;
            if (degree < 0)
                degree = 0;
            int m = degree + 1;

            // normal equations in t = -1 ... +1 across the spectrum, which keeps them well
            // conditioned for the higher degrees
            double half = 0.5 * (q.SI - 1);
            if (half <= 0.0)
                half = 1.0;
            double[,] a = new double[m, m + 1];
            double[] tp = new double[m];
            for (int k = 0; k < n; k++)
            {
                double w = 1.0 / (gp.baseline_sig[k] * gp.baseline_sig[k]);
                double t = x[k] / half - 1.0;
                tp[0] = 1.0;
                for (int i = 1; i < m; i++)
                    tp[i] = tp[i - 1] * t;
                for (int i = 0; i < m; i++)
                {
                    for (int j = 0; j < m; j++)
                        a[i, j] += w * tp[i] * tp[j];
                    a[i, m] += w * tp[i] * y[k];
                }
            }
            double[] c = solve(a, m);

            for (int i = 0; i < q.SI; i++)
            {
                double t = i / half - 1.0;
                double b = c[m - 1];
                for (int j = m - 2; j >= 0; j--)
                    b = b * t + c[j];
                gp.data_array[i] -= b;
            }
        }

        // Gaussian elimination with partial pivoting of the m x (m+1) augmented matrix a.
        static double[] solve(double[,] a, int m)
        {
            for (int col = 0; col < m; col++)
            {
                int piv = col;
                for (int r = col + 1; r < m; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col]))
                        piv = r;
                for (int j = 0; j <= m; j++)
                {
                    double tmp = a[col, j];
                    a[col, j] = a[piv, j];
                    a[piv, j] = tmp;
                }
                for (int r = col + 1; r < m; r++)
                {
                    double f = a[r, col] / a[col, col];
                    for (int j = col; j <= m; j++)
                        a[r, j] -= f * a[col, j];
                }
            }
            double[] c = new double[m];
            for (int r = m - 1; r >= 0; r--)
            {
                double s = a[r, m];
                for (int j = r + 1; j < m; j++)
                    s -= a[r, j] * c[j];
                c[r] = s / a[r, r];
            }
            return c;
        }

        /// <summary>
        /// Spline baseline correction: a natural cubic spline through the baseline points is
        /// subtracted from gp.data_array. Beyond the outer points the baseline goes on as a
        /// straight line with the spline's end slope; one point gives a constant.
        /// </summary>
        public static void bl_corr_spline(global_par gp, data_par q)
        {
            if (no_points(gp))
                return;
            double[] px = new double[gp.n_bl_pts];
            double[] py = new double[gp.n_bl_pts];
            point_levels(gp, q, px, py);
            // points are picked in any order: sort them, and keep one of any at the same place
            Array.Sort(px, py);
            int n = 0;
            for (int k = 0; k < px.Length; k++)
            {
                if (n > 0 && px[k] == px[n - 1])
                    continue;
                px[n] = px[k];
                py[n] = py[k];
                n++;
            }

            // second derivatives, zero at both ends (tridiagonal system)
            double[] y2 = new double[n];
            double[] u = new double[n];
            for (int k = 1; k < n - 1; k++)
            {
                double sig = (px[k] - px[k - 1]) / (px[k + 1] - px[k - 1]);
                double p = sig * y2[k - 1] + 2.0;
                y2[k] = (sig - 1.0) / p;
                u[k] = (py[k + 1] - py[k]) / (px[k + 1] - px[k]) - (py[k] - py[k - 1]) / (px[k] - px[k - 1]);
                u[k] = (6.0 * u[k] / (px[k + 1] - px[k - 1]) - sig * u[k - 1]) / p;
            }
            if (n > 1)
                y2[n - 1] = 0.0;
            for (int k = n - 2; k >= 0; k--)
                y2[k] = y2[k] * y2[k + 1] + u[k];

            int seg = 0;
            for (int i = 0; i < q.SI; i++)
            {
                double b;
                if (n == 1)
                {
                    b = py[0];
                }
                else if (i <= px[0])
                {
                    double h = px[1] - px[0];
                    double slope = (py[1] - py[0]) / h - h * (2.0 * y2[0] + y2[1]) / 6.0;
                    b = py[0] + slope * (i - px[0]);
                }
                else if (i >= px[n - 1])
                {
                    double h = px[n - 1] - px[n - 2];
                    double slope = (py[n - 1] - py[n - 2]) / h + h * (y2[n - 2] + 2.0 * y2[n - 1]) / 6.0;
                    b = py[n - 1] + slope * (i - px[n - 1]);
                }
                else
                {
                    while (i > px[seg + 1])
                        seg++;
                    double h = px[seg + 1] - px[seg];
                    double a = (px[seg + 1] - i) / h;
                    double c = (i - px[seg]) / h;
                    b = a * py[seg] + c * py[seg + 1]
                        + ((a * a * a - a) * y2[seg] + (c * c * c - c) * y2[seg + 1]) * h * h / 6.0;
                }
                gp.data_array[i] -= b;
            }
        }

        /// <summary>
        /// Drift correction of n points: the straight line through the mean levels of the first
        /// and the last sixteenth of the data (each at its centre) is subtracted.
        /// </summary>
        public static void drift_corr(double[] data, int n)
        {
            int m = n / 16;
            if (m < 1)
                m = 1;
            double left = 0.0, right = 0.0;
            for (int i = 0; i < m; i++)
            {
                left += data[i];
                right += data[n - 1 - i];
            }
            left /= m;
            right /= m;
            double x_left = 0.5 * (m - 1);
            double x_right = n - 1 - x_left;
            double slope = (x_right > x_left) ? (right - left) / (x_right - x_left) : 0.0;
            for (int i = 0; i < n; i++)
                data[i] -= left + slope * (i - x_left);
        }

        /// <summary>
        /// Drift correction of column number column of rows (n rows), as drift_corr of a 1D
        /// spectrum.
        /// </summary>
        public static void drift_corr(float[,] rows, int column, int n)
        {
            double[] data = new double[n];
            for (int i = 0; i < n; i++)
                data[i] = rows[i, column];
            drift_corr(data, n);
            for (int i = 0; i < n; i++)
                rows[i, column] = (float)data[i];
        }

        // sum[k] = y[0] + ... + y[k-1]
        static double[] running_sum(double[] y, int n)
        {
            double[] sum = new double[n + 1];
            for (int i = 0; i < n; i++)
                sum[i + 1] = sum[i] + y[i];
            return sum;
        }

        // The Haar derivative of width w at point i, sum over k = 1..w of y[i+k] - y[i-k], less
        // what the mean slope over 4 w points either side gives it, so that a smooth baseline
        // does not count as signal. Near the ends both widths shrink to the points there are.
        static double derivative(double[] sum, int i, int n, int w)
        {
            int e = Math.Min(i, n - 1 - i);
            int ww = Math.Min(w, e);
            int ll = Math.Min(4 * w, e);
            if (ll == 0)
                return 0.0;
            double d = (sum[i + 1 + ww] - sum[i + 1]) - (sum[i] - sum[i - ww]);
            double slope = ((sum[i + 1 + ll] - sum[i + 1]) - (sum[i] - sum[i - ll])) / ll / (ll + 1);
            return d - ww * (ww + 1) * slope;
        }

        /// <summary>
        /// Fully automatic baseline correction of the real part data (n points), with the
        /// imaginary part i_data helping to find the baseline; i_data is not changed.
        /// Baseline points are found from the power of the smoothed first derivative of the
        /// complex spectrum: the derivative at point i is the sum over k = 1..filter of
        /// y[i+k] - y[i-k] (a Haar wavelet of width filter), less the part the mean slope around
        /// the point gives it, for the real and the imaginary part.
        /// A point whose derivative amplitude is above thresh times its noise level (taken from
        /// the median power) is a signal point, and so are the filter points on either side of
        /// it. A Whittaker smoother with smoothing lambda, fitted to the baseline points only,
        /// then gives the baseline that is subtracted:
        /// minimum of sum w_i (y_i - z_i)^2 + lambda * sum (z_i - 2 z_(i+1) + z_(i+2))^2.
        /// Values of 0 or less take the defaults: filter 8 points, thresh 3, and lambda (n/64)^4
        /// (at least 100), which smooths over about n/64 points (1048576 for 2048 points).
        /// </summary>
        public static void whittaker_bl(double[] data, double[] i_data, int n, int filter, double thresh, double lambda)
        {
            if (filter <= 0)
                filter = 8;
            if (thresh <= 0.0)
                thresh = 3.0;
            if (lambda <= 0.0)
                lambda = Math.Max(100.0, Math.Pow(n / 64.0, 4));
            if (n < 3)
                return;

            // derivative power
            double[] power = new double[n];
            double[] sum_r = running_sum(data, n);
            double[] sum_i = running_sum(i_data, n);
            for (int i = 0; i < n; i++)
            {
                double dr = derivative(sum_r, i, n, filter);
                double di = derivative(sum_i, i, n, filter);
                power[i] = dr * dr + di * di;
            }
            // the noise power is spread like a chi-squared of two degrees of freedom, whose mean
            // is its median / ln 2
            double[] sorted = (double[])power.Clone();
            Array.Sort(sorted);
            double noise = sorted[n / 2] / Math.Log(2.0);
            double limit = thresh * thresh * noise;

            // weights: 1 on the baseline, 0 on and around the signals
            double[] w = new double[n];
            for (int i = 0; i < n; i++)
                w[i] = 1.0;
            for (int i = 0; i < n; i++)
            {
                if (power[i] > limit)
                {
                    int lo = Math.Max(i - filter, 0);
                    int hi = Math.Min(i + filter, n - 1);
                    for (int j = lo; j <= hi; j++)
                        w[j] = 0.0;
                }
            }
            int n_base = 0;
            for (int i = 0; i < n; i++)
                if (w[i] > 0.0)
                    n_base++;
            if (n_base < 2)
                return;

            // (W + lambda D'D) z = W y, D the second differences: a symmetric band matrix with
            // the diagonal d0, and d1, d2 at one and two places off it
            double[] d0 = new double[n];
            double[] d1 = new double[n];
            double[] d2 = new double[n];
            for (int i = 0; i < n; i++)
                d0[i] = w[i];
            for (int r = 0; r < n - 2; r++)
            {
                d0[r] += lambda;
                d0[r + 1] += 4.0 * lambda;
                d0[r + 2] += lambda;
                d1[r] += -2.0 * lambda;
                d1[r + 1] += -2.0 * lambda;
                d2[r] += lambda;
            }

            // L D L' factors: l1[i] = L[i, i-1], l2[i] = L[i, i-2]
            double[] dd = new double[n];
            double[] l1 = new double[n];
            double[] l2 = new double[n];
            for (int i = 0; i < n; i++)
            {
                double a = d0[i];
                if (i >= 2)
                {
                    l2[i] = d2[i - 2] / dd[i - 2];
                    a -= l2[i] * l2[i] * dd[i - 2];
                }
                if (i >= 1)
                {
                    double b = d1[i - 1];
                    if (i >= 2)
                        b -= l2[i] * l1[i - 1] * dd[i - 2];
                    l1[i] = b / dd[i - 1];
                    a -= l1[i] * l1[i] * dd[i - 1];
                }
                dd[i] = a;
            }
            double[] z = new double[n];
            for (int i = 0; i < n; i++)
            {
                double s = w[i] * data[i];
                if (i >= 1)
                    s -= l1[i] * z[i - 1];
                if (i >= 2)
                    s -= l2[i] * z[i - 2];
                z[i] = s;
            }
            for (int i = 0; i < n; i++)
                z[i] /= dd[i];
            for (int i = n - 1; i >= 0; i--)
            {
                if (i + 1 < n)
                    z[i] -= l1[i + 1] * z[i + 1];
                if (i + 2 < n)
                    z[i] -= l2[i + 2] * z[i + 2];
            }

            for (int i = 0; i < n; i++)
                data[i] -= z[i];
        }
    }
}
