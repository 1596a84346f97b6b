using System;

namespace SpinWorks
{
    // Time domain filters applied to the FID in the processing buffer (placeholder).
    static class filter
    {
        public static void do_filter(int filter_type, int filter_points, int n, double[] buffer)
        {
            throw new NotImplementedException();
        }
    }
}
