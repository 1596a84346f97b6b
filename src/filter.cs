using System;

namespace SpinWorks
{
    /// <summary>
    /// Time domain filters applied to the FID in the processing buffer before the FT. All three
    /// take out the slowly varying part of the FID, the signal at the carrier (a solvent line set
    /// on resonance), and leave the rest:
    /// 1 moving average: subtracts the running mean over 2 * filter_points + 1 points;
    /// 2 FF (Fourier filter): transforms the FID, clears filter_points points either side of the
    ///   carrier and transforms back;
    /// 3 baseline difference: subtracts a least squares polynomial of degree filter_points (at
    ///   most 9) fitted through the whole FID.
    /// The buffer holds n values, real and imaginary interleaved; each part is filtered on its own.
    /// A filter_points of 0 or less takes the default of each filter.
    /// </summary>
    static class filter
    {
        const int default_points = 16;
        const int default_degree = 3;

        public static void do_filter(int filter_type, int filter_points, int n, double[] buffer)
        {
            if (filter_type < 1 || filter_type > 3) return;
            if (n > buffer.Length) n = buffer.Length;
            int np = n / 2;                 // complex points
            if (np < 2) return;
            double[] re = new double[np];
            double[] im = new double[np];
            for (int k = 0; k < np; k++)
            {
                re[k] = buffer[2 * k];
                im[k] = buffer[2 * k + 1];
            }
            switch (filter_type)
            {
                case 1:
                    moving_average(re, filter_points > 0 ? filter_points : default_points);
                    moving_average(im, filter_points > 0 ? filter_points : default_points);
                    break;
                case 2:
                    fourier_filter(re, im, filter_points > 0 ? filter_points : default_points);
                    break;
                case 3:
                    int degree = filter_points > 0 ? Math.Min(filter_points, 9) : default_degree;
                    polynomial(re, degree);
                    polynomial(im, degree);
                    break;
            }
            for (int k = 0; k < np; k++)
            {
                buffer[2 * k] = re[k];
                buffer[2 * k + 1] = im[k];
            }
        }

        /// <summary>
        /// Subtracts the mean of the points within half_width of each point; near the ends the
        /// window holds only the points there are.
        /// </summary>
        static void moving_average(double[] x, int half_width)
        {
            int n = x.Length;
            double[] sum = new double[n + 1];       // running sums
            for (int k = 0; k < n; k++) sum[k + 1] = sum[k] + x[k];
            for (int k = 0; k < n; k++)
            {
                int lo = Math.Max(0, k - half_width);
                int hi = Math.Min(n - 1, k + half_width);
                x[k] -= (sum[hi + 1] - sum[lo]) / (hi - lo + 1);
            }
        }

        /// <summary>
        /// Clears the band of half_width points either side of zero frequency in the spectrum of
        /// the FID (zero-filled to a power of two) and returns the FID that is left.
        /// </summary>
        static void fourier_filter(double[] re, double[] im, int half_width)
        {
            int np = re.Length;
            int size = 1;
            while (size < np) size *= 2;
            double[] data = new double[2 * size];
            for (int k = 0; k < np; k++)
            {
                data[2 * k] = re[k];
                data[2 * k + 1] = im[k];
            }
            Fft.fft(data, size, 1);
            // zero frequency is point 0, negative frequencies wrap to the end
            for (int k = -half_width; k <= half_width; k++)
            {
                int j = (k + size) % size;
                data[2 * j] = 0.0;
                data[2 * j + 1] = 0.0;
            }
            Fft.fft(data, size, -1);
            for (int k = 0; k < np; k++)
            {
                re[k] = data[2 * k] / size;
                im[k] = data[2 * k + 1] / size;
            }
        }

        /// <summary>
        /// Subtracts the least squares polynomial of the given degree through all points, with
        /// the abscissa scaled to -1 .. 1 so the normal equations stay well conditioned.
        /// </summary>
        static void polynomial(double[] x, int degree)
        {
            int n = x.Length;
            int m = degree + 1;
            if (n < m) return;
            double[,] a = new double[m, m + 1];     // normal equations with the right-hand side
            double[] powers = new double[2 * m];
            for (int k = 0; k < n; k++)
            {
                double t = 2.0 * k / (n - 1) - 1.0;
                double tp = 1.0;
                for (int i = 0; i < 2 * m - 1; i++)
                {
                    powers[i] = tp;
                    tp *= t;
                }
                for (int i = 0; i < m; i++)
                {
                    for (int j = 0; j < m; j++) a[i, j] += powers[i + j];
                    a[i, m] += powers[i] * x[k];
                }
            }
            // Gauss-Jordan with partial pivoting
            for (int c = 0; c < m; c++)
            {
                int best = c;
                for (int r = c + 1; r < m; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[best, c])) best = r;
                for (int j = 0; j <= m; j++)
                {
                    double tmp = a[c, j];
                    a[c, j] = a[best, j];
                    a[best, j] = tmp;
                }
                if (a[c, c] == 0.0) return;
                for (int r = 0; r < m; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c] / a[c, c];
                    for (int j = c; j <= m; j++) a[r, j] -= f * a[c, j];
                }
            }
            for (int k = 0; k < n; k++)
            {
                double t = 2.0 * k / (n - 1) - 1.0;
                double y = 0.0;
                for (int i = m - 1; i >= 0; i--) y = y * t + a[i, m] / a[i, i];
                x[k] -= y;
            }
        }
    }
}
