using System;

namespace SpinWorks
{
    /// <summary>
    /// HOGWASH resolution enhancement, of a 1D spectrum or of the F1 columns of a 2D one. The
    /// line shape of the data (the mask) is taken off the spectrum again and again at its largest
    /// point, a loop_gain part of that point each time, until the largest point left is below
    /// threshold (a part of the largest point at the start). Each part taken is then put back as
    /// a narrow line of the reconstruction width, on top of what is left.
    /// </summary>
    static class hogwash
    {
        // a limit for a loop gain or threshold that would never end the loop
        const int MAX_ITERATIONS = 20000;

        /// <summary>
        /// 1D HOGWASH of data_array with the parameters of Edit HOGWASH Parameters: the mask is
        /// the spectrum between fmask - frange/2 and fmask + frange/2 (Hz), scaled to 1 at its
        /// largest point, or with synmask a Lorentzian (hw_mask_shape 0) or Gaussian line of
        /// syn_mask_width Hz; the reconstruction line has that shape and rec_width Hz.
        /// </summary>
        public static void do_hogwash(global_par gp, data_par q)
        {
            if (gp.data_array == null) return;
            int n = Math.Min(q.SI, gp.data_array.Length);
            double[] mask;
            int centre;
            if (gp.synmask)
            {
                mask = line(gp.hw_mask_shape, gp.syn_mask_width / q.hzperpt, n, out centre);
            }
            else
            {
                int i1 = util.freq_to_index(gp.fmask + gp.frange / 2.0, q);
                int i2 = util.freq_to_index(gp.fmask - gp.frange / 2.0, q);
                if (i1 < 0) i1 = 0;
                if (i2 > n - 1) i2 = n - 1;
                if (i2 <= i1)
                {
                    util.show_and_log("HOGWASH: no mask, set the mask position and width first");
                    return;
                }
                int top = i1;
                for (int i = i1; i <= i2; i++)
                    if (Math.Abs(gp.data_array[i]) > Math.Abs(gp.data_array[top])) top = i;
                if (gp.data_array[top] == 0.0)
                {
                    util.show_and_log("HOGWASH: no mask, set the mask position and width first");
                    return;
                }
                mask = new double[i2 - i1 + 1];
                for (int i = i1; i <= i2; i++) mask[i - i1] = gp.data_array[i] / gp.data_array[top];
                centre = top - i1;
            }
            int rec_centre;
            double[] rec = line(gp.hw_mask_shape, gp.rec_width / q.hzperpt, n, out rec_centre);
            double[] data = new double[n];
            Array.Copy(gp.data_array, data, n);
            clean(data, mask, centre, gp.loop_gain, gp.threshold, rec, rec_centre);
            Array.Copy(data, gp.data_array, n);
        }

        /// <summary>
        /// HOGWASH of every F1 column of the 2D spectrum with the F1 parameters of the
        /// processing parameter editor (loop_gain_f1, threshold_f1, mask_points_f1, rec_width_f1
        /// in Hz, hw_shape_f1). The mask is the F1 line of a signal that does not decay, as the F1
        /// acquisition (q_ind.TD) and window of the last transform make it, mask_points_f1 points
        /// either side of its centre; the threshold is a part of the largest point of the whole
        /// spectrum.
        /// </summary>
        public static void hogwash_f1(global_par gp, data_par q, data_par p_ind, data_par q_ind)
        {
            if (gp.rows_real == null) return;
            int n = q_ind.SI;
            int half = gp.mask_points_f1 > 0 ? Math.Min(gp.mask_points_f1, n / 2 - 1) : n / 2 - 1;

            // the F1 line shape: a constant t1 signal of as many complex points as were acquired,
            // windowed as the columns were, transformed
            int n_t1 = Math.Min(q_ind.MC2 == 0 ? q_ind.TD : q_ind.TD / 2, n);
            util.alloc_proc_buffer(2 * n, gp);
            for (int k = 0; k < n_t1; k++) gp.proc_buffer[2 * k] = 1.0;
            gp.proc_buffer[0] = 0.5;
            gp.td_eff = 2 * n_t1;
            Proc_2D.window_2D(1, gp, q, q, q_ind, q_ind);
            Fft.fft(gp.proc_buffer, n, 1);
            double[] mask = new double[2 * half + 1];
            for (int d = -half; d <= half; d++)
                mask[d + half] = gp.proc_buffer[2 * ((d + n) % n)] / gp.proc_buffer[0];
            util.free_proc_buffer(gp);

            int rec_centre;
            double[] rec = line(gp.hw_shape_f1, gp.rec_width_f1 / q_ind.hzperpt, n, out rec_centre);
            double threshold = gp.threshold_f1 * util_2D.max_2D(gp, q, q_ind);
            double[] column = new double[n];
            for (int j = 0; j < q.SI; j++)
            {
                for (int i = 0; i < n; i++) column[i] = gp.rows_real[i, j];
                double max = util.dscan(column, n, 0, n);
                if (max > 0.0) clean(column, mask, half, gp.loop_gain_f1, threshold / max, rec, rec_centre);
                for (int i = 0; i < n; i++) gp.rows_real[i, j] = (float)column[i];
            }
            gp.data_max_2D = util_2D.max_2D(gp, q, q_ind);
        }

        /// <summary>
        /// The loop on data in place: mask[centre] is the top of the mask, rec[rec_centre] the
        /// top of the reconstruction line. It stops when the largest point left is below
        /// threshold times the largest point at the start.
        /// </summary>
        static void clean(double[] data, double[] mask, int centre, double gain, double threshold,
            double[] rec, int rec_centre)
        {
            int n = data.Length;
            double[] parts = new double[n];
            double stop = threshold * util.dscan(data, n, 0, n);
            for (int it = 0; it < MAX_ITERATIONS; it++)
            {
                int top = 0;
                for (int i = 1; i < n; i++)
                    if (Math.Abs(data[i]) > Math.Abs(data[top])) top = i;
                if (Math.Abs(data[top]) <= stop) break;
                double part = gain * data[top];
                if (part == 0.0) break;
                parts[top] += part;
                for (int k = 0; k < mask.Length; k++)
                {
                    int i = top + k - centre;
                    if (i >= 0 && i < n) data[i] -= part * mask[k];
                }
            }
            for (int p = 0; p < n; p++)
            {
                if (parts[p] == 0.0) continue;
                for (int k = 0; k < rec.Length; k++)
                {
                    int i = p + k - rec_centre;
                    if (i >= 0 && i < n) data[i] += parts[p] * rec[k];
                }
            }
        }

        /// <summary>
        /// A line of height 1 and width (at half height) width points: Lorentzian for shape 0,
        /// Gaussian otherwise; out to 20 widths either side, at most n points. A width below one
        /// point gives a single point.
        /// </summary>
        static double[] line(int shape, double width, int n, out int centre)
        {
            width = Math.Abs(width);
            if (width < 1.0)
            {
                centre = 0;
                return new double[] { 1.0 };
            }
            int half = (int)Math.Min(20.0 * width, n);
            double[] l = new double[2 * half + 1];
            for (int d = -half; d <= half; d++)
            {
                double x = d / width;
                l[d + half] = shape == 0 ? 1.0 / (1.0 + 4.0 * x * x) : Math.Exp(-4.0 * Math.Log(2.0) * x * x);
            }
            centre = half;
            return l;
        }
    }
}
