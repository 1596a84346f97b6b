using System;

namespace SpinWorks
{
    /// <summary>
    /// 1D processing of the FID into a spectrum: the FID is loaded into the processing buffer
    /// (size SI, left shift, reverse), linear prediction, first point and FID bias, window, time
    /// domain filter, circular shift, FT, digital filter phase and the phasing chosen in PH_mod.
    /// What was applied is recorded in q.
    /// </summary>
    static class Proc_1D
    {
        public static void proc_1D(global_par gp, data_par p, data_par q)
        {
            // load_fid zero-fills the buffer to 2*SI, applies the left shift and reverse, and
            // clears the phase in q (the data is now as acquired)
            if (!SW_main.get_data(gp, p, q))
            {
                util.show_and_log("proc_1D(): get_data() failed");
                return;
            }

            // linear prediction on the raw FID: backward (3, 4) replaces the first points,
            // forward (1, 2, 5) extends the FID
            if (p.lp == 3 || p.lp == 4)
            {
                lp.do_back_lp_f2(gp, p, q);
            }
            else if (p.lp == 1 || p.lp == 2 || p.lp == 5)
            {
                lp.do_ZhuBax_LP(2, gp, p, q);
            }
            q.lp = p.lp;
            q.lp_coef = p.lp_coef;
            q.lp_cutoff = p.lp_cutoff;
            q.lp_input = p.lp_input;
            q.lp_pred = p.lp_pred;

            Fft.do_fp_and_bias(gp, p, q);

            window(gp, p, q);

            filter.do_filter(p.filter_type, p.filter_points, gp.td_eff, gp.proc_buffer);
            q.filter_type = p.filter_type;
            q.filter_points = p.filter_points;

            if (p.cls != 0)
            {
                Fft.circular_ls(gp, p, q);
            }

            Fft.do_fft(gp.proc_buffer, gp.td_eff, q.SI, q.aq_mode);
            util.free_proc(gp);
            util.alloc_proc(gp, p, q);
            Fft.extract_data(gp.proc_buffer, gp.data_array, gp.i_data_array, q.SI, q.aq_mode);
            // digital filter (group delay) phase
            if (q.aq_mode == 2 || q.aq_mode == 3)
            {
                Fft.dsp_phase(-1, gp, q);
            }
            q.hzperpt = q.SW * q.SFO1 / q.SI;
            q.REVERSE = p.REVERSE;

            phase(gp, p, q);

            util.rescale(gp, q);
            if (gp.v_rescale)
            {
                gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
            }
            gp.v_rescale = false;
            gp.cursor_flag = 0;
            gp.display_mode = 0;
        }

        /// <summary>
        /// The window function WDW on the processing buffer, as Window + FT applies it; the
        /// parameters that the window used are recorded in q.
        /// </summary>
        static void window(global_par gp, data_par p, data_par q)
        {
            // sequential (real) data is weighted point by point
            bool real = q.aq_mode == 1;
            double sw_hz = q.SW * q.SF;
            switch (p.WDW)
            {
                case 1:
                    wfcn.do_em(gp.proc_buffer, gp.td_eff, p.LB, sw_hz, real);
                    q.LB = p.LB;
                    break;
                case 2:
                    if (p.GB > 0.0 && p.LB < 0.0)
                    {
                        wfcn.do_gm(gp.proc_buffer, gp.td_eff, p.LB, p.GB, sw_hz, real);
                    }
                    else
                    {
                        util.show_and_log("GB cannot be 0; LB must be < 0, continuing with no window");
                    }
                    q.LB = p.LB;
                    q.GB = p.GB;
                    break;
                case 3:
                    wfcn.do_sine(gp.proc_buffer, gp.td_eff, p.ssb);
                    q.ssb = p.ssb;
                    break;
                case 4:
                    wfcn.do_qsine(gp.proc_buffer, gp.td_eff, p.ssb);
                    q.ssb = p.ssb;
                    break;
                case 5:
                    wfcn.do_traf(gp.proc_buffer, gp.td_eff, p.LB, sw_hz, real);
                    q.LB = p.LB;
                    break;
                case 6:
                    wfcn.do_trafs(gp.proc_buffer, gp.td_eff, p.LB, sw_hz, real);
                    q.LB = p.LB;
                    break;
                case 7:
                    wfcn.do_gaussian(gp.proc_buffer, gp.td_eff, p.LB, sw_hz, real);
                    q.LB = p.LB;
                    break;
            }
            q.WDW = p.WDW;
        }

        /// <summary>
        /// PH_mod 0 leaves the spectrum, 1 applies the constants PHC0 and PHC1, 2 takes the
        /// magnitude, 3 the power spectrum and 4 phases automatically.
        /// </summary>
        static void phase(global_par gp, data_par p, data_par q)
        {
            switch (p.PH_mod)
            {
                case 1:
                    Fft.do_phase(gp.data_array, gp.i_data_array, q.SI, p.PHC0, p.PHC1);
                    q.PHC0 = p.PHC0;
                    q.PHC1 = p.PHC1;
                    break;
                case 2:
                    Fft.do_mc(gp.data_array, gp.i_data_array, q.SI);
                    break;
                case 3:
                    Fft.do_ps(gp.data_array, gp.i_data_array, q.SI);
                    break;
                case 4:
                    auto_phase.do_auto_phase(gp, p, q);
                    // the second (peak by peak) method only at fields where lines are resolved
                    if (q.SFO1 > 298.0)
                    {
                        auto_phase.do_auto_phase_2(gp, p, q);
                    }
                    break;
            }
            q.PH_mod = p.PH_mod;
        }
    }
}
