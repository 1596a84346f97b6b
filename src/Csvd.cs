using System;

namespace SpinWorks
{
    // Complex singular value decomposition for the forward-backward linear prediction (placeholder).
    static class Csvd
    {
        public static bool csvdc_cs_split(Complex[,] x, int m, int n, Complex[] s, Complex[] e, Complex[,] u, Complex[,] v, int job, double tol)
        {
            throw new NotImplementedException();
        }

        public static void csvd_refine(Complex[] s, double cutoff, int n)
        {
            throw new NotImplementedException();
        }

        public static void csvd_fit(Complex[,] u, Complex[,] v, Complex[] s, Complex[] coef, Complex[] x, int m, int n, int offset)
        {
            throw new NotImplementedException();
        }
    }
}
