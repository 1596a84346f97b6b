using System;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// General helpers: the error log, the buffers held in global_par, the conversions between
    /// frequency, data point and screen pixel, and the 1D display scales.
    /// </summary>
    static class util
    {
        /// <summary>
        /// The log file, kept in the scratch folder. Lines are appended; Options > Clear Log File
        /// empties it.
        /// </summary>
        public const string log_name = "error_log.txt";

        //---------------------------------------------
        // logging

        /// <summary>
        /// Appends one line to the log in the scratch folder. It always writes; callers that log
        /// only with extended logging on check gp.log_on themselves.
        /// </summary>
        public static void log_error(string message)
        {
            log_error(message, SW_main.gp.scratch_folder);
        }

        /// <summary>
        /// Appends one line to the log in the given folder. Until the registry has been read no
        /// scratch folder is known, and the line is dropped. A log that cannot be written must not
        /// stop the program, so write errors are ignored.
        /// </summary>
        public static void log_error(string message, string folder)
        {
            if (folder == null) return;
            try
            {
                File.AppendAllText(Path.Combine(folder, log_name), message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the message in a message box and writes it to the log.
        /// </summary>
        public static void show_and_log(string message)
        {
            MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            log_error(message);
        }

        /// <summary>
        /// As above, with a detail (an exception's message, a file path) on a second line.
        /// </summary>
        public static void show_and_log(string message, string detail)
        {
            show_and_log(message + "\n" + detail);
        }

        //---------------------------------------------
        // buffers

        /// <summary>
        /// Allocates the real and imaginary spectrum arrays. The data takes the size asked for in
        /// p, so q.SI is set from p.SI first.
        /// </summary>
        public static void alloc_proc(global_par gp, data_par p, data_par q)
        {
            q.SI = p.SI;
            alloc_proc(gp, q.SI);
        }

        /// <summary>
        /// Allocates the real and imaginary spectrum arrays with n points each.
        /// </summary>
        public static void alloc_proc(global_par gp, int n)
        {
            gp.data_array = new double[n];
            gp.i_data_array = new double[n];
        }

        public static void free_proc(global_par gp)
        {
            gp.data_array = null;
            gp.i_data_array = null;
        }

        /// <summary>
        /// Allocates the real and imaginary arrays of the calculated spectrum, with q.SI set from
        /// p.SI first, as for alloc_proc.
        /// </summary>
        public static void alloc_calc(global_par gp, data_par p, data_par q)
        {
            q.SI = p.SI;
            gp.calc_array = new double[q.SI];
            gp.i_calc_array = new double[q.SI];
        }

        public static void free_calc(global_par gp)
        {
            gp.calc_array = null;
            gp.i_calc_array = null;
        }

        public static void free_fid(global_par gp)
        {
            gp.fid = null;
        }

        /// <summary>
        /// Allocates the processing buffer with size values (callers pass 2 * SI for complex data,
        /// 4 * SI for aq_mode 1).
        /// </summary>
        public static void alloc_proc_buffer(int size, global_par gp)
        {
            gp.proc_buffer = new double[size];
            gp.proc_buffer_size = size;
        }

        public static void free_proc_buffer(global_par gp)
        {
            gp.proc_buffer = null;
            gp.proc_buffer_size = 0;
        }

        public static void zero_proc_buffer(global_par gp)
        {
            Array.Clear(gp.proc_buffer, 0, gp.proc_buffer.Length);
        }

        //---------------------------------------------
        // frequency, point and pixel

        /// <summary>
        /// Puts the view limits in order, freq1 above freq2 on both axes, so the Hz per pixel
        /// worked out from them is positive.
        /// </summary>
        public static void check_order(global_par gp)
        {
            double temp;
            if (gp.freq1 < gp.freq2)
            {
                temp = gp.freq1;
                gp.freq1 = gp.freq2;
                gp.freq2 = temp;
            }
            if (gp.freq1_indirect < gp.freq2_indirect)
            {
                temp = gp.freq1_indirect;
                gp.freq1_indirect = gp.freq2_indirect;
                gp.freq2_indirect = temp;
            }
        }

        /// <summary>
        /// The data point nearest a frequency in Hz. Point i lies at q.offset - i * q.hzperpt, and
        /// the index is rounded as graph_util.cs does.
        /// </summary>
        public static int freq_to_index(double freq, data_par q)
        {
            return Convert.ToInt32((q.offset - freq) / q.hzperpt);
        }

        /// <summary>
        /// The frequency in Hz of a pixel column of the 1D display: freq1 at the left edge,
        /// falling by hzperpix per pixel.
        /// </summary>
        public static double pt_to_freq(int x, global_par gp)
        {
            return gp.freq1 - x * gp.hzperpix;
        }

        /// <summary>
        /// The index of the 2D peak nearest the point (f2, f1) in Hz, or -1 when none lies within
        /// tol pixels of it. Slots with a frequency of -1e9 or lower are unused.
        /// </summary>
        public static int closest_peak(global_par gp, double f2, double f1, int tol)
        {
            int n = -1;
            double best = tol;
            for (int j = 0; j < gp.n_peaks; j++)
            {
                if (gp.peaks[j].freq <= -1e9) continue;
                double dx = (gp.peaks[j].freq - f2) / gp.hzperpix;
                double dy = (gp.peaks[j].freq_f1 - f1) / gp.hzperpix_f1;
                double d = Math.Sqrt(dx * dx + dy * dy);
                if (d <= best)
                {
                    best = d;
                    n = j;
                }
            }
            return n;
        }

        //---------------------------------------------
        // scales

        /// <summary>
        /// The largest magnitude in array[start] .. array[end - 1], never reading past n points; 0
        /// where there is no array (a failed read releases it).
        /// </summary>
        public static double dscan(double[] array, int n, int start, int end)
        {
            double max = 0.0;
            if (array == null) return max;
            for (int i = start; i < end && i < n; i++)
            {
                if (Math.Abs(array[i]) > max) max = Math.Abs(array[i]);
            }
            return max;
        }

        /// <summary>
        /// Horizontal scale of the 1D display, as graph_util.cs works it out: pixel columns run
        /// from 0 to dxsize - 1 across freq1 .. freq2.
        /// </summary>
        public static void hscale(global_par gp)
        {
            gp.hzperpix = (gp.freq1 - gp.freq2) / (gp.dxsize - 1);
        }

        /// <summary>
        /// Sets data_max to the largest magnitude of the spectrum, which the callers then use to
        /// set the vertical scale, and data_noise, which peak picking cuts at.
        /// </summary>
        public static void rescale(global_par gp, data_par q)
        {
            if (gp.data_array != null)
            {
                gp.data_max = dscan(gp.data_array, q.SI, 0, q.SI);
                gp.data_noise = noise_1D(gp.data_array, Math.Min(q.SI, gp.data_array.Length));
            }
        }

        /// <summary>
        /// Noise of the spectrum, as util_2D.noise_2D finds it in 2D: the spectrum is cut into 64
        /// segments and the smallest standard deviation of a segment is taken, a segment without
        /// peaks holding noise only.
        /// </summary>
        public static double noise_1D(double[] data, int n)
        {
            const int segments = 64;
            double noise = double.MaxValue;
            for (int s = 0; s < segments; s++)
            {
                int i1 = s * n / segments, i2 = (s + 1) * n / segments;
                if (i2 - i1 < 2) continue;
                double sum = 0.0, sum2 = 0.0;
                for (int i = i1; i < i2; i++)
                {
                    sum += data[i];
                    sum2 += data[i] * data[i];
                }
                double mean = sum / (i2 - i1);
                double sd = Math.Sqrt(Math.Max(sum2 / (i2 - i1) - mean * mean, 0.0));
                if (sd < noise) noise = sd;
            }
            return noise == double.MaxValue ? 0.0 : noise;
        }

        //---------------------------------------------
        // comparison of the experimental and calculated spectra

        /// <summary>
        /// The RMS deviation between data_array and calc_array over the points from f1 to f2 (Hz).
        /// With scaled set, the calculated spectrum is first brought to the height it is drawn at
        /// against the experimental one (calc_scale against expt_scale, except in calc_mode 2 where
        /// both share expt_scale); otherwise the raw values are compared.
        /// </summary>
        public static double rms_dev(double f1, double f2, global_par gp, data_par q, bool scaled)
        {
            if (gp.data_array == null || gp.calc_array == null) return 0.0;
            int i1, i2;
            region(f1, f2, q, out i1, out i2);
            double factor = scaled ? calc_factor(gp) : 1.0;
            double sum = 0.0;
            for (int i = i1; i <= i2; i++)
            {
                double d = gp.data_array[i] - gp.calc_array[i] * factor;
                sum += d * d;
            }
            return Math.Sqrt(sum / (i2 - i1 + 1));
        }

        /// <summary>
        /// Chi squared of the calculated against the experimental spectrum over the points from f1
        /// to f2 (Hz): the sum of the squared differences over the sum of the squared experimental
        /// values, with the calculated spectrum at its drawn height as in rms_dev.
        /// </summary>
        public static double chi_squared(double f1, double f2, global_par gp, data_par q)
        {
            if (gp.data_array == null || gp.calc_array == null) return 0.0;
            int i1, i2;
            region(f1, f2, q, out i1, out i2);
            double factor = calc_factor(gp);
            double sum = 0.0;
            double norm = 0.0;
            for (int i = i1; i <= i2; i++)
            {
                double d = gp.data_array[i] - gp.calc_array[i] * factor;
                sum += d * d;
                norm += gp.data_array[i] * gp.data_array[i];
            }
            return sum / norm;
        }

        /// <summary>
        /// The points of f1 and f2 in order, clamped to 0 .. SI - 1.
        /// </summary>
        static void region(double f1, double f2, data_par q, out int i1, out int i2)
        {
            i1 = freq_to_index(f1, q);
            i2 = freq_to_index(f2, q);
            if (i1 > i2)
            {
                int temp = i1;
                i1 = i2;
                i2 = temp;
            }
            if (i1 < 0) i1 = 0;
            if (i2 >= q.SI) i2 = q.SI - 1;
        }

        /// <summary>
        /// The factor that brings calc_array to the scale data_array is drawn at (graph_util.cs
        /// draws the calculated spectrum with expt_scale in calc_mode 2, with calc_scale otherwise).
        /// </summary>
        static double calc_factor(global_par gp)
        {
            if (SW_main.sp.calc_mode == 2) return 1.0;
            return gp.calc_scale / gp.expt_scale;
        }
    }
}
