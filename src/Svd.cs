using System;

namespace SpinWorks
{
    /// <summary>
    /// Real singular value decomposition A = U S V^T for the backward linear prediction, by
    /// one-sided Jacobi rotations: the columns of A are turned in pairs until they are
    /// orthogonal, the same rotations building V; the column lengths are then the singular
    /// values and the normalised columns U. Singular values come out largest first.
    /// </summary>
    static class Svd
    {
        const int max_sweeps = 60;
        const double eps = 1e-15;

        /// <summary>
        /// Decomposes the m x n matrix a; a is replaced by U (m x n), v (n x n) gets V and s the n
        /// singular values. False when the rotations do not converge.
        /// </summary>
        public static bool svd(double[,] a, double[,] v, double[] s, int m, int n)
        {
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    v[i, j] = i == j ? 1.0 : 0.0;

            bool converged = false;
            for (int sweep = 0; sweep < max_sweeps && !converged; sweep++)
            {
                converged = true;
                for (int j = 0; j < n - 1; j++)
                {
                    for (int k = j + 1; k < n; k++)
                    {
                        double alpha = 0.0, beta = 0.0, gamma = 0.0;
                        for (int i = 0; i < m; i++)
                        {
                            alpha += a[i, j] * a[i, j];
                            beta += a[i, k] * a[i, k];
                            gamma += a[i, j] * a[i, k];
                        }
                        if (gamma == 0.0 || Math.Abs(gamma) <= eps * Math.Sqrt(alpha * beta)) continue;
                        converged = false;
                        double c, sn;
                        rotation(alpha, beta, gamma, out c, out sn);
                        for (int i = 0; i < m; i++)
                        {
                            double t = a[i, j];
                            a[i, j] = c * t - sn * a[i, k];
                            a[i, k] = sn * t + c * a[i, k];
                        }
                        for (int i = 0; i < n; i++)
                        {
                            double t = v[i, j];
                            v[i, j] = c * t - sn * v[i, k];
                            v[i, k] = sn * t + c * v[i, k];
                        }
                    }
                }
            }

            for (int j = 0; j < n; j++)
            {
                double norm = 0.0;
                for (int i = 0; i < m; i++) norm += a[i, j] * a[i, j];
                s[j] = Math.Sqrt(norm);
                for (int i = 0; i < m; i++) a[i, j] = s[j] > 0.0 ? a[i, j] / s[j] : 0.0;
            }
            // largest first
            for (int j = 0; j < n - 1; j++)
            {
                int big = j;
                for (int k = j + 1; k < n; k++) if (s[k] > s[big]) big = k;
                if (big == j) continue;
                double t = s[j]; s[j] = s[big]; s[big] = t;
                for (int i = 0; i < m; i++) { t = a[i, j]; a[i, j] = a[i, big]; a[i, big] = t; }
                for (int i = 0; i < n; i++) { t = v[i, j]; v[i, j] = v[i, big]; v[i, big] = t; }
            }
            return converged;
        }

        /// <summary>
        /// Least squares solution of A coef = b from the decomposition (u = U, m x n): coef = V
        /// S^-1 U^T b, leaving out the singular values below cutoff times the largest.
        /// </summary>
        public static void svd_fit(double[,] a, double[,] v, double[] s, double[] coef, double[] b, double cutoff, int m, int n)
        {
            double smax = 0.0;
            for (int j = 0; j < n; j++) if (s[j] > smax) smax = s[j];
            double thresh = cutoff * smax;
            double[] w = new double[n];
            for (int j = 0; j < n; j++)
            {
                if (s[j] <= thresh || s[j] == 0.0) continue;
                double sum = 0.0;
                for (int i = 0; i < m; i++) sum += a[i, j] * b[i];
                w[j] = sum / s[j];
            }
            for (int i = 0; i < n; i++)
            {
                double sum = 0.0;
                for (int j = 0; j < n; j++) sum += v[i, j] * w[j];
                coef[i] = sum;
            }
        }

        /// <summary>
        /// The Jacobi rotation (c, s) that makes two columns with squared lengths alpha, beta
        /// and product gamma orthogonal.
        /// </summary>
        internal static void rotation(double alpha, double beta, double gamma, out double c, out double s)
        {
            double zeta = (beta - alpha) / (2.0 * gamma);
            double t = Math.Sign(zeta) / (Math.Abs(zeta) + Math.Sqrt(1.0 + zeta * zeta));
            if (zeta == 0.0) t = 1.0;
            c = 1.0 / Math.Sqrt(1.0 + t * t);
            s = c * t;
        }
    }
}
