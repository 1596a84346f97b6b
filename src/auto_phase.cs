using System;

namespace SpinWorks
{
    // Automatic phase correction of 1D spectra, two methods (placeholder).
    static class auto_phase
    {
        public static void do_auto_phase(global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void do_auto_phase_2(global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }
    }
}
