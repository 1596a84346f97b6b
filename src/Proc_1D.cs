using System;

namespace SpinWorks
{
    // 1D processing of the FID into a spectrum (placeholder).
    static class Proc_1D
    {
        public static void proc_1D(global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }
    }
}
