using System;

namespace SpinWorks
{
    // Real singular value decomposition for the backward linear prediction (placeholder).
    static class Svd
    {
        public static bool svd(double[,] a, double[,] v, double[] s, int m, int n)
        {
            throw new NotImplementedException();
        }

        public static void svd_fit(double[,] a, double[,] v, double[] s, double[] coef, double[] b, double cutoff, int m, int n)
        {
            throw new NotImplementedException();
        }
    }
}
