using System;

namespace SpinWorks
{
    // JCAMP-DX reading and writing of FIDs, spectra, 2D slices and projections (placeholder).
    static class dx_util
    {
        public static int read_jdx_pars(string file_name, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void read_jdx_fid(string file_name, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void read_jdx_spect(string file_name, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static int read_jdx_f1(string file_name, global_par gp)
        {
            throw new NotImplementedException();
        }

        public static int read_jdx_f2(string file_name, global_par gp)
        {
            throw new NotImplementedException();
        }

        public static int write_jdx(string file_name, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static int write_jdx_f1(string file_name, int slice, global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static int write_jdx_f2(string file_name, int slice, global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void write_jdx_f1_proj(string file_name, global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void write_jdx_f2_proj(string file_name, global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }
    }
}
