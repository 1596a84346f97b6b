using System;
using System.Windows.Forms;

namespace SpinWorks
{
    // 2D helpers: row buffers, display loading, maxima, noise, scales, contour levels, projections (placeholder).
    static class util_2D
    {
        /// <summary>
        /// Makes the four quadrants of the 2D spectrum, each n_rows (F1) by n_points (F2):
        /// rows_real, rows_imag, irows_real and irows_imag. The sizes become q.SI and q_ind.SI,
        /// as util.alloc_proc sets q.SI for 1D.
        /// </summary>
        public static void alloc_rows(int n_rows, int n_points, global_par gp, data_par q, data_par q_ind)
        {
            q.SI = n_points;
            q_ind.SI = n_rows;
            try
            {
                gp.rows_real = new float[n_rows, n_points];
                gp.rows_imag = new float[n_rows, n_points];
                gp.irows_real = new float[n_rows, n_points];
                gp.irows_imag = new float[n_rows, n_points];
            }
            catch (Exception e1)
            {
                MessageBox.Show(string.Format("alloc_rows() allocation error\n{0}", e1.Message), "SpinWorks 4",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                util.log_error("alloc_rows: allocation error " + e1.Message);
            }
        }

        /// <summary>
        /// Releases the chosen quadrants, in the order rows_real, rows_imag, irows_real, irows_imag.
        /// </summary>
        public static void free_rows(bool hires, bool arr, bool fid, bool spec, global_par gp)
        {
            if (hires) gp.rows_real = null;
            if (arr) gp.rows_imag = null;
            if (fid) gp.irows_real = null;
            if (spec) gp.irows_imag = null;
        }

        public static void free_ser(global_par gp)
        {
            gp.ser = null;
        }

        public static void auto_ref_ind(global_par gp, data_par p_ind, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void calc_F1_projection(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void calc_F1_sum(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void calc_F2_projection(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void calc_F2_sum(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Colours of the contour levels with both signs shown: positive levels run from red to
        /// yellow, negative ones from blue to cyan, the lowest level darkest.
        /// </summary>
        public static void calc_default_colors(global_par gp)
        {
            for (int i = 0; i < SW_main.MAX_LEVELS; i++)
            {
                double f = (double)i / (SW_main.MAX_LEVELS - 1);
                set_colour(gp.pos_level[i], 60.0 * f, 0.6 + 0.4 * f);
                set_colour(gp.neg_level[i], 240.0 - 60.0 * f, 0.6 + 0.4 * f);
            }
        }

        /// <summary>
        /// With positive levels only, they take the whole range of hues, from blue to red.
        /// </summary>
        public static void calc_pos_only_colors(global_par gp)
        {
            for (int i = 0; i < SW_main.MAX_LEVELS; i++)
            {
                set_colour(gp.pos_level[i], 240.0 * (1.0 - (double)i / (SW_main.MAX_LEVELS - 1)), 1.0);
            }
        }

        // fully saturated colour of the given hue (degrees) and brightness (0..1)
        private static void set_colour(global_par.contour_level level, double hue, double value)
        {
            double h = hue / 60.0;
            double x = 1.0 - Math.Abs(h % 2.0 - 1.0);
            double r = 0, g = 0, b = 0;
            if (h < 1) { r = 1; g = x; }
            else if (h < 2) { r = x; g = 1; }
            else if (h < 3) { g = 1; b = x; }
            else if (h < 4) { g = x; b = 1; }
            else if (h < 5) { r = x; b = 1; }
            else { r = 1; b = x; }
            level.red = (int)(255 * r * value);
            level.green = (int)(255 * g * value);
            level.blue = (int)(255 * b * value);
        }

        public static void calc_default_levels_2D(global_par gp)
        {
            throw new NotImplementedException();
        }

        public static int calc_level(float value, global_par gp)
        {
            throw new NotImplementedException();
        }

        public static int calc_level(float value, ovl_2D ovl, int n_levels)
        {
            throw new NotImplementedException();
        }

        public static void calc_scale_factors_2D(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void copy_F1_to_trace(int index, global_par gp, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void copy_F2_to_trace(int index, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static double integ_2D(int start, int end, int start_ind, int end_ind, global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void load_display_2D_direct(int block, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static void load_display_2D_ser(int block, global_par gp, data_par q)
        {
            throw new NotImplementedException();
        }

        public static bool load_fid_2D_dir(int row, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }

        public static bool load_fid_2D_ind(int column, float[,] rows, global_par gp, data_par p_ind, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static bool load_fid_2D_ind_QF(int column, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static double max_2D(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Largest absolute value of the time domain data (gp.ser), 0 when none is loaded.
        /// </summary>
        public static double max_ser(global_par gp, data_par q, data_par q_ind)
        {
            double max = 0.0;
            if (gp.ser == null) return max;
            foreach (double v in gp.ser)
                if (Math.Abs(v) > max) max = Math.Abs(v);
            return max;
        }

        public static double noise_2D(global_par gp, data_par q, data_par q_ind)
        {
            throw new NotImplementedException();
        }

        public static void rescale_ceiling_2D(double factor, global_par gp)
        {
            throw new NotImplementedException();
        }

        public static void rescale_floor_2D(double factor, global_par gp)
        {
            throw new NotImplementedException();
        }

        public static void store_row_direct(int row, global_par gp, data_par p, data_par q)
        {
            throw new NotImplementedException();
        }
    }
}
