using System;
using System.Windows.Forms;

namespace SpinWorks
{
    // 2D helpers: row buffers, display loading, maxima, noise, scales, contour levels, projections.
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

        /// <summary>
        /// References the indirect axis after the caller has set q_ind.SF (the frequency of its
        /// zero, worked out from the direct one): the offset of the left edge follows, as the
        /// readers work it out, and the F1 view keeps the same points in sight.
        /// </summary>
        public static void auto_ref_ind(global_par gp, data_par p_ind, data_par q_ind)
        {
            double old_offset = q_ind.offset;
            p_ind.SF = q_ind.SF;
            q_ind.offset = (q_ind.SFO1 - q_ind.SF) * 1.0e6 + q_ind.SW * q_ind.SFO1 / 2.0;
            q_ind.OFFSET = (float)(q_ind.offset / q_ind.SF);
            gp.freq1_indirect += q_ind.offset - old_offset;
            gp.freq2_indirect += q_ind.offset - old_offset;
            gp.new_2D_view = true;
        }

        /// <summary>
        /// F1 projection: for each F1 row, the largest value over the F2 points in view. It
        /// becomes the F1 trace beside the 2D plot.
        /// </summary>
        public static void calc_F1_projection(global_par gp, data_par q, data_par q_ind)
        {
            project_f1(gp, q, q_ind, false);
        }

        /// <summary>
        /// F1 sum: for each F1 row, the sum over the F2 points in view.
        /// </summary>
        public static void calc_F1_sum(global_par gp, data_par q, data_par q_ind)
        {
            project_f1(gp, q, q_ind, true);
        }

        /// <summary>
        /// F2 projection: for each F2 point, the largest value over the F1 rows in view. It
        /// becomes the F2 trace above the 2D plot.
        /// </summary>
        public static void calc_F2_projection(global_par gp, data_par q, data_par q_ind)
        {
            project_f2(gp, q, q_ind, false);
        }

        /// <summary>
        /// F2 sum: for each F2 point, the sum over the F1 rows in view.
        /// </summary>
        public static void calc_F2_sum(global_par gp, data_par q, data_par q_ind)
        {
            project_f2(gp, q, q_ind, true);
        }

        private static void project_f2(global_par gp, data_par q, data_par q_ind, bool sum)
        {
            if (gp.rows_real == null) return;
            int i1, i2;
            view_points(gp.freq1_indirect, gp.freq2_indirect, q_ind, out i1, out i2);
            gp.f2_trace = new double[q.SI];
            for (int j = 0; j < q.SI; j++)
            {
                double v = sum ? 0.0 : gp.rows_real[i1, j];
                for (int i = i1; i <= i2; i++)
                {
                    if (sum) v += gp.rows_real[i, j];
                    else if (gp.rows_real[i, j] > v) v = gp.rows_real[i, j];
                }
                gp.f2_trace[j] = v;
            }
            gp.size_f2_trace = q.SI;
            gp.offset_f2_trace = q.offset;
            gp.hzperpt_f2_trace = q.hzperpt;
            gp.f2_trace_scale = trace_scale(gp.f2_trace);
            gp.f2_trace_on = true;
            gp.f2_from_scan = false;
            gp.new_2D_view = true;
        }

        private static void project_f1(global_par gp, data_par q, data_par q_ind, bool sum)
        {
            if (gp.rows_real == null) return;
            int j1, j2;
            view_points(gp.freq1, gp.freq2, q, out j1, out j2);
            gp.f1_trace = new double[q_ind.SI];
            for (int i = 0; i < q_ind.SI; i++)
            {
                double v = sum ? 0.0 : gp.rows_real[i, j1];
                for (int j = j1; j <= j2; j++)
                {
                    if (sum) v += gp.rows_real[i, j];
                    else if (gp.rows_real[i, j] > v) v = gp.rows_real[i, j];
                }
                gp.f1_trace[i] = v;
            }
            gp.size_f1_trace = q_ind.SI;
            gp.offset_f1_trace = q_ind.offset;
            gp.hzperpt_f1_trace = q_ind.hzperpt;
            gp.f1_trace_scale = trace_scale(gp.f1_trace);
            gp.f1_trace_on = true;
            gp.f1_from_scan = false;
            gp.new_2D_view = true;
        }

        // the points of a view from f1 to f2 (Hz), in order and inside 0 .. SI - 1
        private static void view_points(double f1, double f2, data_par q, out int i1, out int i2)
        {
            i1 = (int)Math.Round((q.offset - Math.Max(f1, f2)) / q.hzperpt);
            i2 = (int)Math.Round((q.offset - Math.Min(f1, f2)) / q.hzperpt);
            if (i1 < 0) i1 = 0;
            if (i2 > q.SI - 1) i2 = q.SI - 1;
            if (i1 > i2) i1 = i2;
        }

        // a trace beside the 2D plot is drawn 100 pixels high at its largest point
        private static double trace_scale(double[] trace)
        {
            double max = util.dscan(trace, trace.Length, 0, trace.Length);
            return max > 0.0 ? 100.0 / max : 1.0;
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

        /// <summary>
        /// Contour levels for new data: n_levels positive levels in equal ratios from the floor
        /// up to the largest point, the negative levels their mirror, and the default colours. The
        /// floor is five times the noise, but no lower than 1/1000 of the largest point.
        /// </summary>
        public static void calc_default_levels_2D(global_par gp)
        {
            double floor = Math.Max(5.0 * gp.data_noise, gp.data_max_2D / 1000.0);
            if (floor >= gp.data_max_2D) floor = gp.data_max_2D / 10.0;
            set_levels(gp.pos_level, gp.neg_level, gp.n_levels, floor, gp.data_max_2D);
            if (gp.pos_only)
                calc_pos_only_colors(gp);
            else
                calc_default_colors(gp);
            gp.new_2D_view = true;
        }

        /// <summary>
        /// The contour level a value reaches: the highest level whose size it reaches (positive
        /// levels for positive values, negative ones otherwise), or -1 below the lowest.
        /// </summary>
        public static int calc_level(float value, global_par gp)
        {
            return find_level(value, gp.pos_level, gp.neg_level, gp.n_levels);
        }

        public static int calc_level(float value, ovl_2D ovl, int n_levels)
        {
            return find_level(value, ovl.pos_level, ovl.neg_level, n_levels);
        }

        private static int find_level(float value, global_par.contour_level[] pos, global_par.contour_level[] neg,
            int n_levels)
        {
            global_par.contour_level[] levels = value > 0 ? pos : neg;
            double v = Math.Abs(value);
            for (int j = n_levels - 1; j >= 0; j--)
            {
                if (v >= Math.Abs(levels[j].value)) return j;
            }
            return -1;
        }

        // n levels from floor to ceiling in equal ratios; the negative ones mirror them
        private static void set_levels(global_par.contour_level[] pos, global_par.contour_level[] neg, int n,
            double floor, double ceiling)
        {
            double ratio = n > 1 ? Math.Pow(ceiling / floor, 1.0 / (n - 1)) : 1.0;
            for (int i = 0; i < n; i++)
            {
                pos[i].value = floor * Math.Pow(ratio, i);
                neg[i].value = -pos[i].value;
            }
        }

        /// <summary>
        /// After the 2D spectrum changes: its largest point (data_max_2D) and the vertical scale
        /// that draws it at 80% of the window, the same for every row shown as 1D.
        /// </summary>
        public static void calc_scale_factors_2D(global_par gp, data_par q, data_par q_ind)
        {
            if (gp.rows_real == null) return;
            gp.data_max_2D = max_2D(gp, q, q_ind);
            if (gp.data_max_2D > 0.0) gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;
        }

        /// <summary>
        /// Column index of the spectrum as the F1 trace beside the plot (a trace taken from a scan
        /// of the data).
        /// </summary>
        public static void copy_F1_to_trace(int index, global_par gp, data_par q_ind)
        {
            if (gp.rows_real == null || index < 0 || index >= gp.rows_real.GetLength(1)) return;
            if (gp.f1_trace == null || gp.f1_trace.Length != q_ind.SI) gp.f1_trace = new double[q_ind.SI];
            for (int i = 0; i < q_ind.SI; i++) gp.f1_trace[i] = gp.rows_real[i, index];
            gp.size_f1_trace = q_ind.SI;
            gp.offset_f1_trace = q_ind.offset;
            gp.hzperpt_f1_trace = q_ind.hzperpt;
        }

        /// <summary>
        /// Row index of the spectrum as the F2 trace above the plot.
        /// </summary>
        public static void copy_F2_to_trace(int index, global_par gp, data_par q)
        {
            if (gp.rows_real == null || index < 0 || index >= gp.rows_real.GetLength(0)) return;
            if (gp.f2_trace == null || gp.f2_trace.Length != q.SI) gp.f2_trace = new double[q.SI];
            for (int j = 0; j < q.SI; j++) gp.f2_trace[j] = gp.rows_real[index, j];
            gp.size_f2_trace = q.SI;
            gp.offset_f2_trace = q.offset;
            gp.hzperpt_f2_trace = q.hzperpt;
        }

        /// <summary>
        /// Sum of the spectrum over a box of points: F2 points start .. end and F1 rows start_ind
        /// .. end_ind, either way round, the ends included, cut to the spectrum.
        /// </summary>
        public static double integ_2D(int start, int end, int start_ind, int end_ind, global_par gp, data_par q, data_par q_ind)
        {
            double sum = 0.0;
            if (gp.rows_real == null) return sum;
            int j1 = Math.Max(Math.Min(start, end), 0);
            int j2 = Math.Min(Math.Max(start, end), q.SI - 1);
            int i1 = Math.Max(Math.Min(start_ind, end_ind), 0);
            int i2 = Math.Min(Math.Max(start_ind, end_ind), q_ind.SI - 1);
            for (int i = i1; i <= i2; i++)
                for (int j = j1; j <= j2; j++)
                    sum += gp.rows_real[i, j];
            return sum;
        }

        /// <summary>
        /// Row block of the 2D spectrum into the 1D display arrays (data_array, i_data_array).
        /// Without imaginary rows the imaginary part is zero.
        /// </summary>
        public static void load_display_2D_direct(int block, global_par gp, data_par p, data_par q)
        {
            if (gp.rows_real == null || block < 0 || block >= gp.rows_real.GetLength(0)) return;
            if (gp.data_array == null || gp.data_array.Length != q.SI || gp.i_data_array == null
                || gp.i_data_array.Length != q.SI)
                util.alloc_proc(gp, q.SI);
            for (int j = 0; j < q.SI; j++)
            {
                gp.data_array[j] = gp.rows_real[block, j];
                gp.i_data_array[j] = gp.rows_imag != null ? gp.rows_imag[block, j] : 0.0;
            }
        }

        /// <summary>
        /// The reverse of load_display_2D_direct: the 1D display arrays back into row row.
        /// </summary>
        public static void store_row_direct(int row, global_par gp, data_par p, data_par q)
        {
            if (gp.rows_real == null || gp.data_array == null || row < 0 || row >= gp.rows_real.GetLength(0)) return;
            for (int j = 0; j < q.SI; j++)
            {
                gp.rows_real[row, j] = (float)gp.data_array[j];
                if (gp.rows_imag != null && gp.i_data_array != null)
                    gp.rows_imag[row, j] = (float)gp.i_data_array[j];
            }
        }

        /// <summary>
        /// FID block of the time domain data into the display arrays: real points into
        /// data_array, imaginary ones into i_data_array, as many as both hold.
        /// </summary>
        public static void load_display_2D_ser(int block, global_par gp, data_par q)
        {
            if (gp.ser == null || gp.data_array == null || gp.i_data_array == null) return;
            if (block < 0 || block >= gp.ser.GetLength(0)) return;
            int n = Math.Min(gp.ser.GetLength(1) / 2, Math.Min(gp.data_array.Length, gp.i_data_array.Length));
            Array.Clear(gp.data_array, 0, gp.data_array.Length);
            Array.Clear(gp.i_data_array, 0, gp.i_data_array.Length);
            for (int k = 0; k < n; k++)
            {
                gp.data_array[k] = gp.ser[block, 2 * k];
                gp.i_data_array[k] = gp.ser[block, 2 * k + 1];
            }
        }

        /// <summary>
        /// FID row of the time domain data (gp.ser) into the processing buffer, which the caller
        /// has made: as Fft.load_fid does for a 1D FID, td_eff values (TD, at most 2 * SI), moved
        /// by p.left_shift, the imaginary points negated for the formats and the REVERSE flag
        /// that load_fid negates them for, and the sequential (aq_mode 1) sign pattern. False
        /// when there is no such row.
        /// </summary>
        public static bool load_fid_2D_dir(int row, global_par gp, data_par p, data_par q)
        {
            if (gp.ser == null || gp.proc_buffer == null || row < 0 || row >= gp.ser.GetLength(0)) return false;

            util.zero_proc_buffer(gp);
            int n_ser = gp.ser.GetLength(1);
            gp.td_eff = Math.Min(q.TD, 2 * p.SI);
            if (gp.td_eff > gp.proc_buffer.Length) gp.td_eff = gp.proc_buffer.Length;

            int shift = p.left_shift;
            for (int k = 0; k < gp.td_eff; k++)
            {
                int src = k + shift;
                if (src >= 0 && src < n_ser && src < q.TD) gp.proc_buffer[k] = gp.ser[row, src];
            }

            if (q.data_type == 1 || q.data_type == 3 || q.data_type == 2 || p.REVERSE)
            {
                for (int k = 1; k < gp.td_eff; k += 2) gp.proc_buffer[k] = -gp.proc_buffer[k];
            }
            if (q.aq_mode == 1)
            {
                for (int k = 0; k + 2 < gp.td_eff; k += 4)
                {
                    gp.proc_buffer[k + 1] = -gp.proc_buffer[k + 1];
                    gp.proc_buffer[k + 2] = -gp.proc_buffer[k + 2];
                }
            }
            q.left_shift = p.left_shift;
            return true;
        }

        /// <summary>
        /// Column column of the F2 transformed rows as the F1 time domain signal, into the
        /// processing buffer: the rows in order, gp.td_eff values (set by proc_columns) or as many
        /// as there are rows. States pairs (cosine row, sine row) give complex points; States-TPPI
        /// negates every other complex point, QSEQ the middle two of each four real points, as
        /// load_fid does for sequential F2 data; REVERSE negates the imaginary points.
        /// </summary>
        public static bool load_fid_2D_ind(int column, float[,] rows, global_par gp, data_par p_ind, data_par q_ind)
        {
            if (rows == null || gp.proc_buffer == null || column < 0 || column >= rows.GetLength(1)) return false;

            util.zero_proc_buffer(gp);
            int n = Math.Min(gp.td_eff, Math.Min(rows.GetLength(0), gp.proc_buffer.Length));
            for (int k = 0; k < n; k++) gp.proc_buffer[k] = rows[k, column];

            if (p_ind.MC2 == 4)
            {
                for (int k = 2; k + 1 < n; k += 4)
                {
                    gp.proc_buffer[k] = -gp.proc_buffer[k];
                    gp.proc_buffer[k + 1] = -gp.proc_buffer[k + 1];
                }
            }
            else if (p_ind.MC2 == 1)
            {
                for (int k = 0; k + 2 < n; k += 4)
                {
                    gp.proc_buffer[k + 1] = -gp.proc_buffer[k + 1];
                    gp.proc_buffer[k + 2] = -gp.proc_buffer[k + 2];
                }
            }
            if (p_ind.REVERSE && p_ind.MC2 != 1 && p_ind.MC2 != 2)
            {
                for (int k = 1; k < n; k += 2) gp.proc_buffer[k] = -gp.proc_buffer[k];
            }
            return true;
        }

        /// <summary>
        /// Column column for the two quadrant (QF) transform: each increment is one complex t1
        /// point, the real and imaginary F2 rows as its two parts.
        /// </summary>
        public static bool load_fid_2D_ind_QF(int column, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            if (gp.rows_real == null || gp.rows_imag == null || gp.proc_buffer == null) return false;
            if (column < 0 || column >= gp.rows_real.GetLength(1)) return false;

            util.zero_proc_buffer(gp);
            int n = Math.Min(q_ind.TD, Math.Min(gp.rows_real.GetLength(0), gp.proc_buffer.Length / 2));
            for (int k = 0; k < n; k++)
            {
                gp.proc_buffer[2 * k] = gp.rows_real[k, column];
                gp.proc_buffer[2 * k + 1] = gp.rows_imag[k, column];
            }
            if (p_ind.REVERSE)
            {
                for (int k = 0; k < n; k++) gp.proc_buffer[2 * k + 1] = -gp.proc_buffer[2 * k + 1];
            }
            return true;
        }

        /// <summary>
        /// Largest absolute value of the real spectrum (rows_real), 0 when there is none.
        /// </summary>
        public static double max_2D(global_par gp, data_par q, data_par q_ind)
        {
            double max = 0.0;
            if (gp.rows_real == null) return max;
            int n_rows = Math.Min(q_ind.SI, gp.rows_real.GetLength(0));
            int n_points = Math.Min(q.SI, gp.rows_real.GetLength(1));
            for (int i = 0; i < n_rows; i++)
                for (int j = 0; j < n_points; j++)
                    if (Math.Abs(gp.rows_real[i, j]) > max) max = Math.Abs(gp.rows_real[i, j]);
            return max;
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

        /// <summary>
        /// Noise of the real spectrum: the spectrum is cut into 8 x 8 tiles and the smallest
        /// standard deviation of a tile is taken, a tile without peaks holding noise only.
        /// </summary>
        public static double noise_2D(global_par gp, data_par q, data_par q_ind)
        {
            if (gp.rows_real == null) return 0.0;
            int n_rows = Math.Min(q_ind.SI, gp.rows_real.GetLength(0));
            int n_points = Math.Min(q.SI, gp.rows_real.GetLength(1));
            const int tiles = 8;
            double noise = double.MaxValue;
            for (int a = 0; a < tiles; a++)
                for (int b = 0; b < tiles; b++)
                {
                    int i1 = a * n_rows / tiles, i2 = (a + 1) * n_rows / tiles;
                    int j1 = b * n_points / tiles, j2 = (b + 1) * n_points / tiles;
                    int n = (i2 - i1) * (j2 - j1);
                    if (n < 2) continue;
                    double sum = 0.0, sum2 = 0.0;
                    for (int i = i1; i < i2; i++)
                        for (int j = j1; j < j2; j++)
                        {
                            sum += gp.rows_real[i, j];
                            sum2 += (double)gp.rows_real[i, j] * gp.rows_real[i, j];
                        }
                    double mean = sum / n;
                    double sd = Math.Sqrt(Math.Max(sum2 / n - mean * mean, 0.0));
                    if (sd < noise) noise = sd;
                }
            return noise == double.MaxValue ? 0.0 : noise;
        }

        /// <summary>
        /// Divides the highest contour level by factor and spaces the levels again in equal
        /// ratios from the lowest: a factor above 1 brings the top levels down.
        /// </summary>
        public static void rescale_ceiling_2D(double factor, global_par gp)
        {
            int n = gp.n_levels;
            set_levels(gp.pos_level, gp.neg_level, n, gp.pos_level[0].value, gp.pos_level[n - 1].value / factor);
        }

        /// <summary>
        /// Divides the lowest contour level by factor and spaces the levels again up to the
        /// highest: a factor above 1 shows weaker signals.
        /// </summary>
        public static void rescale_floor_2D(double factor, global_par gp)
        {
            int n = gp.n_levels;
            set_levels(gp.pos_level, gp.neg_level, n, gp.pos_level[0].value / factor, gp.pos_level[n - 1].value);
        }
    }
}
