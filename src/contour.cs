using System;

namespace SpinWorks
{
    // Contour segments of the 2D display and the interpolated grid of the 2D image (placeholder).
    static class contour
    {
        public static void do_contours(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void do_contours(ovl_2D ovl, global_par gp)
        {
            throw new NotImplementedException();
        }

        public static void interpolate_2D(float[,] rows, float[,] db_array, int a_min, int a_max, int d_min, int d_max)
        {
            throw new NotImplementedException();
        }
    }
}
