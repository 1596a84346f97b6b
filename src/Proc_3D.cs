/*
 * Performs the indirect-dimension Fourier processing of a 3D dataset held in the shared static
 * cube XYZ. load_XY_t and load_XZ_t fill the cube from per-plane binary float files. proc_Z and
 * proc_Y then visit every 1D column along the third or second index: load_fid_3D_* copies it into
 * gp.proc_buffer, then optional linear prediction, first-point scaling, windowing and FFT run.
 * post_proc_3D_* writes the real spectrum back into the cube and the imaginary part into temp_i,
 * where optional phase correction uses it. XYZ, temp_i and the progress-bar handlers must be set
 * up by the caller first, because none of them is allocated or null-checked here.
 */
using System;

using System.IO;
using System.Windows.Forms;


namespace SpinWorks

{
    class Proc_3D
    {
        /// <summary>
        /// Progress callbacks raised by proc_Z and proc_Y. They are invoked directly without a null
        /// check, so each must be assigned before processing starts or a NullReferenceException is
        /// thrown.
        /// </summary>
        public static EventHandler ProgressBarPerformStep;
        public static EventHandler ProgressBarPerformStepWithText;
        public static EventHandler ProgressBarInitialize;
        public static EventHandler ProgressBarReset;

        /// <summary>
        /// Data cube indexed [direct point, F2 index, F1 index]. Its third extent must cover both
        /// q_f1.TD (load_XY_t) and q_f1.SI (load_XZ_t, proc_Z), and its second extent both q_f2.TD
        /// and q_f2.SI.
        /// </summary>
        public static float[,,] XYZ;
        /// <summary>
        /// Imaginary half of the most recently transformed column only; each column overwrites it.
        /// It is meaningful only between post_proc_3D_* and do_pk_3D_* for the same column, and
        /// must hold at least SI floats of the dimension being processed.
        /// </summary>
        public static float[] temp_i;

        #region Load 3D F2, F1, Z subroutines =======================================
        /// <summary>
        /// Reads q_f1.TD plane files named 3D_XYt_rr.&lt;hi&gt;, each holding q_f2.SI rows of q.SI
        /// floats, into XYZ[.., .., hi]. Returns the byte count read, -1 if a file cannot be
        /// opened, and -2 if a read fails, for example on a short file. Example: q.SI=512,
        /// q_f2.SI=256, q_f1.TD=64 reads 33,554,432 bytes.
        /// </summary>
        public static int load_XY_t(global_par gp, data_par q, data_par q_f2,data_par q_f1)
        {
            string fn;
            BinaryReader br;
            FileStream fs;

            // Grows by 4 per float, so it counts bytes, not points.
            int ce = 0;

            for(int hi=0; hi<q_f1.TD; hi++)
            {
                fn = String.Format("{0}SW_3D{1}3D_XYt_rr.{2}", q.data_folder, SW_main.sep, hi);

                try
                {
                    // FileMode.Open throws when the file is missing; the catch turns that into the
                    // -1 result.
                    fs  = new FileStream(fn, FileMode.Open);
                    br = new BinaryReader(fs);
                }
                catch (Exception e)
                {
                    util.show_and_log(String.Format("load_plane_3D(): no real-real data???\n  {0}:  {1}", fn, e.Message));
                    return -1;
                }

                try
                {
                    // The direct index fx varies fastest, so each file is a run of rows of q.SI
                    // consecutive little-endian floats.
                    for(int fy=0; fy<q_f2.SI; fy++)
                    {
                        for(int fx=0; fx<q.SI; fx++)
                        {
                            XYZ[fx,fy,hi] = br.ReadSingle();
                            ce += 4;
                        }
                    }
                }
                catch (Exception e)
                {
                    util.show_and_log(String.Format("load_plane_3D():\n  {0}:  {1}", fn, e.Message));
                    return -2;
                }

                fs.Close();
                br.Close();
            }
            return ce;
        }


        /// <summary>
        /// Same file format as load_XY_t, but planes are numbered by the F2 time index (q_f2.TD
        /// files named 3D_XZt_rr.&lt;hi&gt;) and each holds q_f1.SI rows. Values land in XYZ[fx,
        /// hi, fy], so the second index carries F2 time points while the third already spans
        /// q_f1.SI.
        /// </summary>
        public static int load_XZ_t(global_par gp, data_par q, data_par q_f2, data_par q_f1)
        {
            string fn;
            BinaryReader br;
            FileStream fs;

            int ce = 0;

            for (int hi = 0; hi < q_f2.TD; hi++)
            {
                fn = String.Format("{0}SW_3D{1}3D_XZt_rr.{2}", q.data_folder, SW_main.sep, hi);

                try
                {
                    fs = new FileStream(fn, FileMode.Open);
                    br = new BinaryReader(fs);
                }
                catch (Exception e)
                {
                    util.show_and_log(String.Format("load_plane_3D(): no real-real data???\n  {0}:  {1}", fn, e.Message));
                    return -1;
                }

                try
                {
                    for (int fy = 0; fy < q_f1.SI; fy++)
                    {
                        for (int fx = 0; fx < q.SI; fx++)
                        {
                            XYZ[fx,hi,fy] = br.ReadSingle();
                            ce += 4;
                        }
                    }
                }
                catch (Exception e)
                {
                    util.show_and_log(String.Format("load_plane_3D():\n  {0}:  {1}", fn, e.Message));
                    return -2;
                }

                fs.Close();
                br.Close();
            }
            return ce;
        }
        #endregion

        #region Proc 3D Z dimension subroutines =====================================
        /// <summary>
        /// Transforms every Z column XYZ[i, v, *] for i below q.SI and v below q_f2.SI, replacing
        /// it in place with its spectrum. Returns false on an unknown or magnitude detection mode,
        /// or when a column cannot be loaded.
        /// </summary>
        public static bool proc_Z(global_par gp, data_par p, data_par q, data_par p_f2, data_par q_f2, data_par p_f1, data_par q_f1)
        {
            // Modes 1 and 2 need a buffer of 4*SI values; modes 0, 3, 4 and 5 need 2*SI, i.e. SI
            // interleaved complex points.
            switch (p_f1.MC2)
            {
                case 0:
                case 3:
                case 4:
                case 5:
                    util.alloc_proc_buffer(2 * q_f1.SI, gp);
                    break;
                case 1:
                case 2:
                    util.alloc_proc_buffer(4 * q_f1.SI, gp);
                    break;
                default:
                    util.show_and_log("proc_Z(): unknown detection mode");
                    return false;
            }

            // Magnitude mode is rejected only after the buffer has been allocated above.
            if (p_f1.MC2 == 0)
            {
                MessageBox.Show(String.Format("Magnitude mode not supported in 3D"));
                return false;
            }

            // Set once before the loop, so it holds the Z-dimension length for every column
            // processed.
            gp.td_eff = q_f1.TD;	// total number of complex pairs in t2 - zero adjusted, not shifted

            SW_main.status_bar_step = 1;
            // One progress step per outer v iteration, so the bar reaches its maximum after
            // q_f2.SI steps.
            SW_main.status_bar_maximum = (q_f2.SI);

            ProgressBarInitialize(new Object(),new System.EventArgs());

            for (int v = 0; v < q_f2.SI; v++)
            {
                for (int i = 0; i < q.SI; i++)
                {
                    if (!load_fid_3D_Z(i, v, XYZ, gp, p_f1, q_f1))
                    {
                        util.log_error(String.Format("Cannot load Z column # {0}, {1}",v,i) + " fqt");
                        return false;
                    }

                    // The product equals 1 only for the first column (v=0, i=0), which gates the
                    // one-time log line below. Other values repeat: (0,1) and (1,0) both give 2.
                    SW_main.current_column = (v + 1) * (i + 1);
                    // LP modes 1, 2 and 5 all make the same call. When it returns false, break
                    // leaves only the inner i loop, so the remaining columns of this v are skipped
                    // and processing resumes at the next v.
                    if (p_f1.lp == 2 || p_f1.lp == 1)
                    {
                        if (!lp.do_ZhuBax_LP(1, gp, p, q, p_f1, q_f1)) break;
                    }
                    else if (p_f1.lp == 5)
                    {
                        if (!lp.do_ZhuBax_LP(1, gp, p, q, p_f1, q_f1)) break;
                    }

                    // Scales the first time point by fcor. For modes other than 1 and 2, both the
                    // real and imaginary values of the first complex pair are scaled; for modes 1
                    // and 2 only proc_buffer[0] is.
                    switch (p_f1.MC2)
                    {
                        case 2: 
                        case 1: 
                            gp.proc_buffer[0] = gp.proc_buffer[0] * p_f1.fcor;

                            break;
                        default: 
                            gp.proc_buffer[0] = gp.proc_buffer[0] * p_f1.fcor;
                            gp.proc_buffer[1] = gp.proc_buffer[1] * p_f1.fcor;
                            break;
                    }

                    if (gp.log_on && SW_main.current_column == 1)
                        util.log_error(String.Format("Windowing Z  4QT real wdw_fcn = {0}", p_f1.WDW));

                    // Windowing must act on the time-domain buffer, so it precedes the FFT.
                    Proc_2D.window_2D(1, gp, p, q, p_f1, q_f1);

                    Proc_2D.do_fft_ind(gp, p, q, p_f1, q_f1);

                    // Phase correction reads the real part from the cube and the imaginary part
                    // from temp_i, so it must follow post_proc for the same column.
                    post_proc_3D_Z(i, v, XYZ, temp_i, gp, p_f1, q_f1);

                    if (p_f1.PH_mod == 1)
                        do_pk_3D_Z(i, v, XYZ, temp_i, (int)q_f1.SI, p_f1.PHC0, p_f1.PHC1);
                }

                ProgressBarPerformStepWithText(new Object(),new System.EventArgs());
            }

            // update current display descriptors
            q_f1.WDW = p_f1.WDW;
            // Phase constants are copied only when phase mode 1 is active, so otherwise q_f1 keeps
            // its earlier PHC0 and PHC1.
            q_f1.PH_mod = p_f1.PH_mod;
            q_f1.MC2 = p_f1.MC2;
            if (q_f1.PH_mod == 1)
            {
                q_f1.PHC0 = p_f1.PHC0;
                q_f1.PHC1 = p_f1.PHC1;
            }

            // The buffer is released only on this success path.
            util.free_proc_buffer(gp);

            util_2D.free_rows(false, true, true, true, gp);	// hires, arr, fid, spec

            // Maximum and noise are recomputed from the processed cube using q and q_f1.
            gp.data_max_2D = util_2D.max_2D(gp, q, q_f1);
            gp.data_noise = util_2D.noise_2D(gp, q, q_f1);

            ProgressBarReset(new Object(),new System.EventArgs());

            return true;
        }
        #endregion

        #region Proc 3D Y dimension subroutines =====================================
        /// <summary>
        /// Mirror of proc_Z along the second index: it transforms every column XYZ[i, *, v] with v
        /// below q_f1.SI, using the F2 parameters p_f2 and q_f2. It has the same buffer sizing,
        /// magnitude rejection, step order and failure results.
        /// </summary>
        public static bool proc_Y(global_par gp, data_par p, data_par q, data_par p_f2, data_par q_f2, data_par p_f1, data_par q_f1)
        {
            switch (p_f2.MC2)
            {
                case 0:
                case 3:
                case 4:
                case 5:
                    util.alloc_proc_buffer(2 * q_f2.SI, gp);
                    break;
                case 1:
                case 2:
                    util.alloc_proc_buffer(4 * q_f2.SI, gp);
                    break;
                default:
                    util.show_and_log("proc_Y(): unknown detection mode");
                    return false;
            }

            if (p_f2.MC2 == 0)
            {
                MessageBox.Show(String.Format("Magnitude mode not supported in 3D"));
                return false;
            }

            gp.td_eff = q_f2.TD;	// total number of complex pairs in t2 - zero adjusted, not shifted

            SW_main.status_bar_step = 1;
            SW_main.status_bar_maximum = (q_f1.SI);

            ProgressBarInitialize(new Object(), new System.EventArgs());

            // The outer loop runs over the third index up to q_f1.SI, matching the layout
            // load_XZ_t writes.
            for (int v = 0; v < q_f1.SI; v++)
            {
                for (int i = 0; i < q.SI; i++)
                {
                    if (!load_fid_3D_Y(i, v, XYZ, gp, p_f2, q_f2))
                    {
                        util.show_and_log(String.Format("Cannot load Y column # {0}, {1}", v, i) + " fqt");
                        return false;
                    }

                    // As in proc_Z, the product is 1 only for the first column, which gates the
                    // one-time log line.
                    SW_main.current_column = (v + 1) * (i + 1);
                    if (p_f2.lp == 2 || p_f2.lp == 1)
                    {
                        if (!lp.do_ZhuBax_LP(1, gp, p, q, p_f2, q_f2)) break;
                    }
                    else if (p_f2.lp == 5)
                    {
                        if (!lp.do_ZhuBax_LP(1, gp, p, q, p_f2, q_f2)) break;
                    }

                    switch (p_f2.MC2)
                    {
                        case 2:
                        case 1:
                            gp.proc_buffer[0] = gp.proc_buffer[0] * p_f2.fcor;

                            break;
                        default:
                            gp.proc_buffer[0] = gp.proc_buffer[0] * p_f2.fcor;
                            gp.proc_buffer[1] = gp.proc_buffer[1] * p_f2.fcor;
                            break;
                    }

                    if (gp.log_on && SW_main.current_column == 1)
                        util.log_error(String.Format("Windowing Z  4QT real wdw_fcn = {0}", p_f2.WDW));

                    Proc_2D.window_2D(1, gp, p, q, p_f2, q_f2);

                    Proc_2D.do_fft_ind(gp, p, q, p_f2, q_f2);

                    // Writes the real spectrum into cube[i, *, v] and the imaginary part into
                    // temp_i, which do_pk_3D_Y reads next.
                    post_proc_3D_Y(i, v, XYZ, temp_i, gp, p_f2, q_f2);

                    if (p_f2.PH_mod == 1)
                        do_pk_3D_Y(i, v, XYZ, temp_i, (int)q_f2.SI, p_f2.PHC0, p_f2.PHC1);
                }

                ProgressBarPerformStepWithText(new Object(), new System.EventArgs());
            }

            // update current display descriptors
            q_f2.WDW = p_f2.WDW;
            q_f2.PH_mod = p_f2.PH_mod;
            q_f2.MC2 = p_f2.MC2;
            if (q_f2.PH_mod == 1)
            {
                q_f2.PHC0 = p_f2.PHC0;
                q_f2.PHC1 = p_f2.PHC1;
            }

            util.free_proc_buffer(gp);

            util_2D.free_rows(false, true, true, true, gp);	// hires, arr, fid, spec

            gp.data_max_2D = util_2D.max_2D(gp, q, q_f2);
            gp.data_noise = util_2D.noise_2D(gp, q, q_f2);

            ProgressBarReset(new Object(), new System.EventArgs());

            return true;
        }
        #endregion

        #region Load 3D Z columns, Y rows ===========================================

        /// <summary>
        /// Copies column cube[m, n, *] into the zeroed proc_buffer as interleaved real/imaginary
        /// pairs, applying REVERSE and mode-4 sign changes. Returns false only if the cube or
        /// buffer is null.
        /// </summary>
        public static bool load_fid_3D_Z(int m, int n, float[,,] cube, global_par gp, data_par p_f1, data_par q_f1)
        {
            if (cube == null || gp.proc_buffer == null)
            {
                util.show_and_log("load_fid_3D_Z(): Space allocation error: cube or proc_buffer null");
                return false;
            }

            // Zeroing first makes every point past hi a zero fill.
            util.zero_proc_buffer(gp);

            int hi;
            // Copies at most SI values. Example: TD=128, SI=256 copies 128 values and leaves 128
            // zeros; TD=512, SI=256 truncates to 256.
            if (q_f1.TD <= q_f1.SI) hi = (int)q_f1.TD;
            else					  hi = (int)q_f1.SI;

            for (int i = 0; i < hi; i += 2)
            {
                gp.proc_buffer[i] = cube[m, n, i];

                // Negating every imaginary value conjugates the signal, which mirrors the
                // frequency axis after the FFT.
                if (p_f1.REVERSE)
                    gp.proc_buffer[i + 1] =			// -1 * imaginary data... 
                        -1.0f * (double)cube[m, n, i + 1];
                else
                    gp.proc_buffer[i + 1] = cube[m, n, i + 1];
            }

            // Negates the complex points at buffer offsets 2-3, 6-7, 10-11 and so on, i.e. every
            // second complex point is multiplied by -1.
            if (p_f1.MC2 == 4)	//negate imaginary data... 
            {
                for (int i = 0; i < hi; i += 4)
                {
                    gp.proc_buffer[i + 2] = -gp.proc_buffer[i + 2];
                    gp.proc_buffer[i + 3] = -gp.proc_buffer[i + 3];
                }
            }
            return true;
        }

        /// <summary>
        /// Same as load_fid_3D_Z, but it reads along the second index, cube[m, *, n], and uses the
        /// F2 parameters.
        /// </summary>
        public static bool load_fid_3D_Y(int m, int n, float[,,] cube, global_par gp, data_par p_f2, data_par q_f2)
        {
            if (cube == null || gp.proc_buffer == null)
            {
                util.show_and_log("load_fid_3D_Z(): Space allocation error: cube or proc_buffer null");
                return false;
            }

            util.zero_proc_buffer(gp);

            int hi;
            if (q_f2.TD <= q_f2.SI) hi = (int)q_f2.TD;
            else					  hi = (int)q_f2.SI;

            for (int i = 0; i < hi; i += 2)
            {
                gp.proc_buffer[i] = cube[m, i, n];

                if (p_f2.REVERSE)
                    gp.proc_buffer[i + 1] =			// -1 * imaginary data... 
                        -1.0f * (double)cube[m, i + 1, n];
                else
                    gp.proc_buffer[i + 1] = cube[m, i + 1, n];
            }

            if (p_f2.MC2 == 4)	//negate imaginary data... 
            {
                for (int i = 0; i < hi; i += 4)
                {
                    gp.proc_buffer[i + 2] = -gp.proc_buffer[i + 2];
                    gp.proc_buffer[i + 3] = -gp.proc_buffer[i + 3];
                }
            }
            return true;
        }
        #endregion
        #region Post-processing =====================================================
        /// <summary>
        /// Unpacks the FFT result from proc_buffer into cube[m, n, *] (real) and imag (imaginary).
        /// Detection modes other than 0-5 write nothing.
        /// </summary>
        public static void post_proc_3D_Z(int m, int n, float[,,] cube, float[] imag, global_par gp, data_par p_ind, data_par q_ind)
        {
            switch (p_ind.MC2)
            {
                case 0:
                case 3:
                case 4:
                case 5:
                    // Swaps halves: output index hi in the upper half takes complex point hi -
                    // SI/2, and the lower half takes hi + SI/2. Example SI=8: outputs 4..7 get
                    // points 0..3 and outputs 0..3 get points 4..7, placing point 0 at the centre.
                    for (int hi = q_ind.SI / 2; hi < q_ind.SI; hi++)
                    {	// swap halves
                        cube[m, n, hi] = (float)gp.proc_buffer[2 * ((int)hi - (int)q_ind.SI / 2)];
                    }

                    for (int hi = 0; hi < q_ind.SI / 2; hi++)
                    {
                        cube[m, n, hi] = (float)gp.proc_buffer[2 * ((int)hi + (int)q_ind.SI / 2)];
                    }

                    for (int hi = q_ind.SI / 2; hi < q_ind.SI; hi++)
                    {
                        imag[hi] = (float)gp.proc_buffer[2 * ((int)hi - (int)q_ind.SI / 2) + 1];
                    }

                    for (int hi = 0; hi < q_ind.SI / 2; hi++)
                    {
                        imag[hi] = (float)gp.proc_buffer[2 * ((int)hi + (int)q_ind.SI / 2) + 1];
                    }

                    break;
                case 1:
                case 2:
                    // With k = SI-1-hi, the source indices reduce to 2k and 2k+1. This is a
                    // straight copy with no half swap that uses only the first 2*SI of the 4*SI
                    // buffer.
                    for (int hi = 0; hi < q_ind.SI; hi++)
                    {
                        cube[m, n, (int)q_ind.SI - 1 - hi] = (float)gp.proc_buffer[2 * ((int)q_ind.SI) - 1 - (2 * hi + 1)];
                        imag[(int)q_ind.SI - 1 - hi] = (float)gp.proc_buffer[2 * ((int)q_ind.SI) - 1 - 2 * hi];
                    }

                    break;
            }
        }

        /// <summary>
        /// Same unpacking as post_proc_3D_Z, writing the real part along the second index, cube[m,
        /// *, n].
        /// </summary>
        public static void post_proc_3D_Y(int m, int n, float[,,] cube, float[] imag, global_par gp, data_par p_ind, data_par q_ind)
        {
            switch (p_ind.MC2)
            {
                case 0:
                case 3:
                case 4:
                case 5:
                    for (int hi = q_ind.SI / 2; hi < q_ind.SI; hi++)
                    {	// swap halves
                        cube[m, hi, n] = (float)gp.proc_buffer[2 * ((int)hi - (int)q_ind.SI / 2)];
                    }

                    for (int hi = 0; hi < q_ind.SI / 2; hi++)
                    {
                        cube[m, hi, n] = (float)gp.proc_buffer[2 * ((int)hi + (int)q_ind.SI / 2)];
                    }

                    for (int hi = q_ind.SI / 2; hi < q_ind.SI; hi++)
                    {
                        imag[hi] = (float)gp.proc_buffer[2 * ((int)hi - (int)q_ind.SI / 2) + 1];
                    }

                    for (int hi = 0; hi < q_ind.SI / 2; hi++)
                    {
                        imag[hi] = (float)gp.proc_buffer[2 * ((int)hi + (int)q_ind.SI / 2) + 1];
                    }

                    break;
                case 1:
                case 2:
                    for (int hi = 0; hi < q_ind.SI; hi++)
                    {
                        cube[m, (int)q_ind.SI - 1 - hi, n] = (float)gp.proc_buffer[2 * ((int)q_ind.SI) - 1 - (2 * hi + 1)];
                        imag[(int)q_ind.SI - 1 - hi] = (float)gp.proc_buffer[2 * ((int)q_ind.SI) - 1 - 2 * hi];
                    }

                    break;
            }
        }
        #endregion

        #region Phase correction subroutines ========================================
        /// <summary>
        /// Applies zero- and first-order phase correction in place to SI points of column cube[m,
        /// n, *] and imag. The angle in degrees, phc0 + (hi/si)*phc1, is converted to radians by
        /// the factor 0.0174533 (π/180). Each point is then rotated as a complex multiply by
        /// e^(i*ph). Example: phc0=90, phc1=0 turns (r, i) = (1, 0) into about (0, 1).
        /// </summary>
        public static void do_pk_3D_Z(int m, int n, float[,,] cube, float[] imag, int si, double phc0, double phc1)
        {
            for (int hi = 0; hi < si; hi++)
            {
                // hi/si runs from 0 up to just below 1, so the last point receives nearly the full
                // phc0 + phc1.
                double ph = (double)(0.0174533 * (phc0 + (double)hi / (double)si * phc1));
                double r = (double)cube[m, n, hi];
                double i = (double)imag[hi];

                cube[m, n, hi] = (float)(r * Math.Cos(ph) - i * Math.Sin(ph));
                imag[hi] = (float)(i * Math.Cos(ph) + r * Math.Sin(ph));
            }
        }

        /// <summary>
        /// Same rotation as do_pk_3D_Z, applied along the second index, cube[m, *, n].
        /// </summary>
        public static void do_pk_3D_Y(int m, int n, float[,,] cube, float[] imag, int si, double phc0, double phc1)
        {
            for (int hi = 0; hi < si; hi++)
            {
                double ph = (double)(0.0174533 * (phc0 + (double)hi / (double)si * phc1));
                double r = (double)cube[m, hi, n];
                double i = (double)imag[hi];

                cube[m, hi, n] = (float)(r * Math.Cos(ph) - i * Math.Sin(ph));
                imag[hi] = (float)(i * Math.Cos(ph) + r * Math.Sin(ph));
            }
        }
        #endregion
    }
}
