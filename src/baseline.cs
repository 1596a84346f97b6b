using System;

namespace SpinWorks
{
    // Baseline correction: polynomial, spline, Whittaker smoother and drift correction (placeholder).
    static class baseline
    {
        public static void bl_corr(global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void bl_corr_spline(global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void drift_corr(double[] data, int n)
        {
            throw new NotImplementedException();
        }

        public static void drift_corr(float[,] rows, int column, int n)
        {
            throw new NotImplementedException();
        }

        public static void whittaker_bl(double[] data, double[] i_data, int n, int filter, double thresh, double lambda)
        {
            throw new NotImplementedException();
        }
    }
}
