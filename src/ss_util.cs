using System;

namespace SpinWorks
{
    // Spin system files and the results of the external simulation modules (placeholder).
    static class ss_util
    {
        public static void init_sim(int n_shifts, sim_par sp)
        {
            throw new NotImplementedException();
        }

        public static int old_index(string label, sim_par sp)
        {
            throw new NotImplementedException();
        }

        public static int write_spins(string file_name, global_par gp, sim_par sp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static int get_trans(string file_name, global_par gp, sim_par sp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static int put_trans(string file_name, global_par gp, sim_par sp)
        {
            throw new NotImplementedException();
        }

        public static int get_at_file(string file_name, global_par gp, sim_par sp)
        {
            throw new NotImplementedException();
        }

        public static void get_opt(string file_name, global_par gp, data_par q, sim_par sp)
        {
            throw new NotImplementedException();
        }

        public static int get_sim(string file_name, global_par gp, sim_par sp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static int get_1r(string file_name, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }
    }
}
