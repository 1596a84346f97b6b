using System;

namespace SpinWorks
{
    // Deconvolution: spectrum of the decon peaks and optimization of their parameters (placeholder).
    static class DeconUtil
    {
        public static void genspec(global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void genspec(int peak, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void optimize_freq(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void optimize_amp(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void optimize_width(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void optimize_gauss(int peak, int n_iter, double f1, double f2, double step, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }
    }
}
