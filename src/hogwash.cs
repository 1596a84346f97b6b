using System;

namespace SpinWorks
{
    // HOGWASH processing of 2D data, both dimensions or F1 only (placeholder).
    static class hogwash
    {
        public static void do_hogwash(global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void hogwash_f1(global_par gp, data_par q, data_par p_ind, data_par q_ind)
        {
            throw new NotImplementedException();
        }
    }
}
