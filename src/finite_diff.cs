/*
 * Smooths a series y with weights w by solving (W + lambda * P) z = W y, where W is the diagonal
 * of w and P penalises first or second differences of z. A larger lambda gives a smoother z, and a
 * zero weight lets z fill that point from its neighbours. Each method runs one forward elimination
 * over the banded matrix, keeping factors in local arrays and partial results in z, then
 * back-substitutes into z; y and w are only read.
 */
namespace SpinWorks
{
	class finite_diff
	{

		/// <summary>
		/// First-difference version with 1-based indexing: only elements 1..n are used, so arrays
		/// need length n + 1. The tridiagonal matrix has diagonal w + lambda at the ends, w + 2
		/// lambda inside, and -lambda off the diagonal.
		/// </summary>
		public static void fdiff_1(double[] w, double[] y, double[] z, double lambda, int n)
		{

			double[] C = new double[n + 1], D = new double[n + 1];
			int i, j;
			D[1] = w[1] + lambda;
			C[1] = -lambda / D[1];
			z[1] = w[1] * y[1];
			for (i = 2; i < n; i++)
			{
				j = i - 1;
				D[i] = w[i] + 2.0 * lambda - C[j] * C[j] * D[j];
				C[i] = -lambda / D[i];
				z[i] = w[i] * y[i] - C[j] * z[j];
			}
			D[n] = w[n] + lambda - C[n - 1] * C[n - 1] * D[n - 1];
			z[n] = (w[n] * y[n] - C[n - 1] * z[n - 1]) / D[n];
			for (i = (n - 1); i >= 1; i--)
			{
				z[i] = z[i] / D[i] - C[i] * z[i + 1];
			}
		}



		/// <summary>
		/// Same tridiagonal solve with 0-based indices 0..n-1; n must be at least 2 for the end
		/// rows.
		/// </summary>
		public static void fdiff_1a(double[] w, double[] y, double[] z, double lambda,
										int n)
		{
			double[] C = new double[n], D = new double[n];
			int i, j;

			D[0] = w[0] + lambda;
			C[0] = -lambda / D[0];
			z[0] = w[0] * y[0];
			for (i = 1; i < (n - 1); i++)
			{
				j = i - 1;
				D[i] = w[i] + 2.0 * lambda - C[j] * C[j] * D[j];
				C[i] = -lambda / D[i];
				z[i] = w[i] * y[i] - C[j] * z[j];
			}
			D[n - 1] = w[n - 1] + lambda - C[n - 2] * C[n - 2] * D[n - 2];
			z[n - 1] = (w[n - 1] * y[n - 1] - C[n - 2] * z[n - 2]) / D[n - 1];
			for (i = (n - 2); i >= 0; i--)
			{
				z[i] = z[i] / D[i] - C[i] * z[i + 1];
			}
		}


		/// <summary>
		/// Second-difference version. The pentadiagonal penalty has diagonal 1, 5, 6, ..., 6, 5, 1
		/// times lambda, first off-diagonal -2, -4, ..., -4, -2 and second off-diagonal 1. That is
		/// why the first two and last two rows are handled outside the loop, and m must be at least
		/// 4.
		/// </summary>
		public static void fdiff_2(double[] w, double[] y, double[] z, double lambda, int m)
		{
			double[] d = new double[m], e = new double[m], c = new double[m];
			int i, j, k;
			e[0] = w[0] + lambda;
			d[0] = -2.0 * lambda / e[0];
			c[0] = lambda / e[0];            // sign change
			z[0] = w[0] * y[0];
			e[1] = w[1] + 5.0 * lambda - e[0] * d[0] * d[0];
			d[1] = (-4.0 * lambda - e[0] * d[0] * c[0]) / e[1];   // sign change
			c[1] = lambda / e[1];           // sign change
			z[1] = w[1] * y[1] - d[0] * z[0];
			for (i = 2; i < (m - 2); i++)
			{
				j = i - 1; k = i - 2;
				e[i] = w[i] + 6.0 * lambda - d[j] * d[j] * e[j] - c[k] * c[k] * e[k];
				d[i] = (-4.0 * lambda - e[j] * d[j] * c[j]) / e[i];
				c[i] = lambda / e[i];
				z[i] = w[i] * y[i] - d[j] * z[j] - c[k] * z[k];
			}
			j = m - 3; k = m - 4;
			e[m - 2] = w[m - 2] + 5.0 * lambda - d[j] * d[j] * e[j] - c[k] * c[k] * e[k];
			d[m - 2] = (-2.0 * lambda - e[j] * d[j] * c[j]) / e[m - 2];
			z[m - 2] = w[m - 2] * y[m - 2] - d[j] * z[j] - c[k] * z[k];
			j = m - 2; k = m - 3;
			e[m - 1] = w[m - 1] + lambda - d[j] * d[j] * e[j] - c[k] * c[k] * e[k];
			z[m - 1] = (w[m - 1] * y[m - 1] - d[j] * z[j] - c[k] * z[k]) / e[m - 1];
			// The last two rows are finished here before the loop, since each remaining row needs
			// the two values after it.
			z[m - 2] = z[m - 2] / e[m - 2] - d[m - 2] * z[m - 1];
			for (i = (m - 3); i >= 0; i--)
			{
				z[i] = z[i] / e[i] - d[i] * z[i + 1] - c[i] * z[i + 2];
			}
		}

	} // end of class finite_diff

} // end of namespace SpinWorks
