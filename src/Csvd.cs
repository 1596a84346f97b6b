using System;

namespace SpinWorks
{
    /// <summary>
    /// Complex singular value decomposition X = U S V^H for the forward-backward linear
    /// prediction, by one-sided Jacobi rotations as in Svd: each pair of columns is first made
    /// to have a real inner product (column k turned by the phase of that product) and then
    /// rotated as real columns. Singular values come out real, in the r part, largest first.
    /// </summary>
    static class Csvd
    {
        const int max_sweeps = 60;
        const double eps = 1e-15;

        /// <summary>
        /// Decomposes the m x n matrix x (rows 0 .. m - 1 are read, x and u may be the same
        /// array). s gets the n singular values, u the m x n left and v the n x n right singular
        /// vectors when job asks for them (tens digit non-zero: U, units digit non-zero: V), and e,
        /// the superdiagonal of a bidiagonal method, is cleared. Singular values below tol are
        /// split off as zero. False when the rotations do not converge.
        /// </summary>
        public static bool csvdc_cs_split(Complex[,] x, int m, int n, Complex[] s, Complex[] e, Complex[,] u, Complex[,] v, int job, double tol)
        {
            double[,] ar = new double[m, n];
            double[,] ai = new double[m, n];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                {
                    ar[i, j] = x[i, j].r;
                    ai[i, j] = x[i, j].i;
                }
            double[,] vr = new double[n, n];
            double[,] vi = new double[n, n];
            for (int i = 0; i < n; i++) vr[i, i] = 1.0;

            bool converged = false;
            for (int sweep = 0; sweep < max_sweeps && !converged; sweep++)
            {
                converged = true;
                for (int j = 0; j < n - 1; j++)
                {
                    for (int k = j + 1; k < n; k++)
                    {
                        // alpha = |a_j|^2, beta = |a_k|^2, g = a_j^H a_k
                        double alpha = 0.0, beta = 0.0, gr = 0.0, gi = 0.0;
                        for (int i = 0; i < m; i++)
                        {
                            alpha += ar[i, j] * ar[i, j] + ai[i, j] * ai[i, j];
                            beta += ar[i, k] * ar[i, k] + ai[i, k] * ai[i, k];
                            gr += ar[i, j] * ar[i, k] + ai[i, j] * ai[i, k];
                            gi += ar[i, j] * ai[i, k] - ai[i, j] * ar[i, k];
                        }
                        double gamma = Math.Sqrt(gr * gr + gi * gi);
                        if (gamma == 0.0 || gamma <= eps * Math.Sqrt(alpha * beta)) continue;
                        converged = false;
                        // column k times conj(g) / |g| makes the product real and positive
                        double pr = gr / gamma, pi = -gi / gamma;
                        turn(ar, ai, m, k, pr, pi);
                        turn(vr, vi, n, k, pr, pi);
                        double c, sn;
                        Svd.rotation(alpha, beta, gamma, out c, out sn);
                        rotate(ar, ai, m, j, k, c, sn);
                        rotate(vr, vi, n, j, k, c, sn);
                    }
                }
            }

            double[] sv = new double[n];
            for (int j = 0; j < n; j++)
            {
                double norm = 0.0;
                for (int i = 0; i < m; i++) norm += ar[i, j] * ar[i, j] + ai[i, j] * ai[i, j];
                sv[j] = Math.Sqrt(norm);
                if (sv[j] < tol) sv[j] = 0.0;
            }
            // largest first
            int[] order = new int[n];
            for (int j = 0; j < n; j++) order[j] = j;
            Array.Sort((double[])sv.Clone(), order);
            Array.Reverse(order);

            bool want_u = (job / 10) % 10 != 0;
            bool want_v = job % 10 != 0;
            for (int j = 0; j < n; j++)
            {
                int c = order[j];
                s[j].r = sv[c];
                s[j].i = 0.0;
                if (want_u)
                {
                    for (int i = 0; i < m; i++)
                    {
                        u[i, j] = sv[c] > 0.0 ? new Complex(ar[i, c] / sv[c], ai[i, c] / sv[c]) : new Complex(0.0, 0.0);
                    }
                }
                if (want_v)
                {
                    for (int i = 0; i < n; i++) v[i, j] = new Complex(vr[i, c], vi[i, c]);
                }
            }
            for (int j = 0; j < e.Length; j++) e[j] = new Complex(0.0, 0.0);
            return converged;
        }

        /// <summary>
        /// Sets the singular values below cutoff times the largest to zero, so that the fit
        /// leaves out the directions that hold only noise.
        /// </summary>
        public static void csvd_refine(Complex[] s, double cutoff, int n)
        {
            double smax = 0.0;
            for (int j = 0; j < n; j++) if (s[j].r > smax) smax = s[j].r;
            for (int j = 0; j < n; j++)
            {
                if (s[j].r < cutoff * smax)
                {
                    s[j].r = 0.0;
                    s[j].i = 0.0;
                }
            }
        }

        /// <summary>
        /// Least squares coefficients of X coef = b with b[i] = x[i + offset], i &lt; m: coef = V
        /// S^-1 U^H b over the non-zero singular values. coef[0 .. n - 1] are written.
        /// </summary>
        public static void csvd_fit(Complex[,] u, Complex[,] v, Complex[] s, Complex[] coef, Complex[] x, int m, int n, int offset)
        {
            double[] wr = new double[n];
            double[] wi = new double[n];
            for (int j = 0; j < n; j++)
            {
                if (s[j].r <= 0.0) continue;
                double sr = 0.0, si = 0.0;
                for (int i = 0; i < m; i++)
                {
                    // conj(u) * b
                    Complex b = x[i + offset];
                    sr += u[i, j].r * b.r + u[i, j].i * b.i;
                    si += u[i, j].r * b.i - u[i, j].i * b.r;
                }
                wr[j] = sr / s[j].r;
                wi[j] = si / s[j].r;
            }
            for (int i = 0; i < n; i++)
            {
                double cr = 0.0, ci = 0.0;
                for (int j = 0; j < n; j++)
                {
                    cr += v[i, j].r * wr[j] - v[i, j].i * wi[j];
                    ci += v[i, j].r * wi[j] + v[i, j].i * wr[j];
                }
                coef[i].r = cr;
                coef[i].i = ci;
            }
        }

        /// <summary>Multiplies column k by the unit number (pr, pi).</summary>
        static void turn(double[,] ar, double[,] ai, int rows, int k, double pr, double pi)
        {
            for (int i = 0; i < rows; i++)
            {
                double r = ar[i, k];
                ar[i, k] = r * pr - ai[i, k] * pi;
                ai[i, k] = r * pi + ai[i, k] * pr;
            }
        }

        /// <summary>The real rotation of columns j and k.</summary>
        static void rotate(double[,] ar, double[,] ai, int rows, int j, int k, double c, double s)
        {
            for (int i = 0; i < rows; i++)
            {
                double r = ar[i, j], im = ai[i, j];
                ar[i, j] = c * r - s * ar[i, k];
                ai[i, j] = c * im - s * ai[i, k];
                ar[i, k] = s * r + c * ar[i, k];
                ai[i, k] = s * im + c * ai[i, k];
            }
        }
    }
}
