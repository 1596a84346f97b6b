/*
 * Multiplies time-domain sample buffers in place by weighting functions: exponential, exponential
 * times Gaussian, two TRAF forms, shifted sine, squared sine and Gaussian. Each weighting has two
 * overloads. One reads LB, GB, SW, SF or ssb from the parameter objects chosen by dir and works on
 * gp.proc_buffer up to gp.td_eff. The other takes a bare buffer, a point count and the values
 * directly. The time-based forms take a sample's time as its index times 1/(2·SW), times SF in the
 * parameter overloads, and give interleaved pairs the weight of their even index. After weighting,
 * most parameter overloads copy the LB (and GB) they used from p or p_ind into q or q_ind.
 */
using System;

namespace SpinWorks
{
    static class wfcn
    {
        /// <summary>
        /// Takes the dwell from q when dir is 2 and from q_ind for any other dir, and LB from p or
        /// p_ind on the same side, then multiplies each sample by exp(-π·LB·t).
        /// </summary>
        public static void do_em(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            // lbcoef is the exponent step per index. With LB 1 and SW·SF 500 it is π/1000, so
            // index 1000 is scaled by e^-π, about 0.043.
            double lbcoef;
            if (dir == 2)
                lbcoef = p.LB * Math.PI / (2.0 * q.SW * q.SF);
            else
                lbcoef = p_ind.LB * Math.PI / (2.0 * q_ind.SW * q_ind.SF);

            int xm1;
            // One sample per point is used only when dir is 2 with q.aq_mode 1, or dir is 1 with
            // p_ind.MC2 2. Every other combination is handled as interleaved pairs.
            if ((dir == 2 && q.aq_mode == 1) || (dir == 1 && p_ind.MC2 == 2))
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    gp.proc_buffer[xm1] *= Math.Exp(-(double)xm1 * lbcoef);
                    ++xm1;
                }
            }
            else
            {
                // Both members of a pair get the weight of the even index. Because the step is
                // half a pair's dwell, index 2k stands for time k/(SW·SF).
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    gp.proc_buffer[xm1] *= Math.Exp(-(double)xm1 * lbcoef);
                    gp.proc_buffer[xm1 + 1] *= Math.Exp(-(double)xm1 * lbcoef);
                    xm1 += 2;
                }
            }
            // Copies the applied LB to the q side, so q carries the value just used.
            if (dir == 2)
                q.LB = p.LB;
            else
                q_ind.LB = p_ind.LB;
        }


        /// <summary>
        /// Same exponential without parameter objects. real selects one sample per point; otherwise
        /// samples are handled as pairs, and sw alone sets the dwell.
        /// </summary>
        public static void do_em(double[] buffer, int td, double lb, double sw, bool real)
        {
            double lbcoef;
            lbcoef = lb * Math.PI / (2.0 * sw);

            int xm1;
            if (real)
            {
                xm1 = 0;
                while ((xm1 < td) && (xm1 < buffer.Length))
                {
                    buffer[xm1] *= Math.Exp(-(double)xm1 * lbcoef);
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                // The td - 1 and Length - 1 bounds keep xm1 + 1 inside the buffer. With an odd td,
                // the last sample is left unweighted.
                while ((xm1 < td - 1) && (xm1 < (buffer.Length - 1)))
                {
                    buffer[xm1] *= Math.Exp(-(double)xm1 * lbcoef);
                    buffer[xm1 + 1] *= Math.Exp(-(double)xm1 * lbcoef);
                    xm1 += 2;
                }
            }
        }


        /// <summary>
        /// Multiplies by exp(-π·LB·t + π·LB·t²/(2·GB·tmax)). The exponent is flat at t = GB·tmax.
        /// For example, LB -1, GB 0.5 and tmax 1 give a weight of 1 at both ends and e^(π/4), about
        /// 2.19, at t 0.5. GB must be nonzero, since it divides gbcoef.
        /// </summary>
        public static void do_gm(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            int xm1;
            double lbcoef, gbcoef, tval, dt, tmax;
            if (dir == 2)
            {
                dt = 1.0 / (2.0 * q.SW * q.SF);
                // tmax is the whole span: td_eff samples at half-pair spacing. In pair mode that
                // equals the number of pairs over SW·SF.
                tmax = dt * gp.td_eff;
                lbcoef = Math.PI * p.LB;
                gbcoef = (-lbcoef) / (2.0 * p.GB * tmax);
            }
            else
            {
                dt = 1.0 / (2.0 * q_ind.SW * q_ind.SF);
                tmax = dt * gp.td_eff;
                lbcoef = Math.PI * p_ind.LB;
                gbcoef = (-lbcoef) / (2.0 * p_ind.GB * tmax);
            }

            if ((dir == 2 && q.aq_mode == 1) || (dir == 1 && p_ind.MC2 == 2))
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    tval = xm1 * dt;
                    gp.proc_buffer[xm1] *= Math.Exp(-lbcoef * tval - gbcoef * tval * tval);
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    tval = xm1 * dt;
                    gp.proc_buffer[xm1] *= Math.Exp(-lbcoef * tval - gbcoef * tval * tval);
                    gp.proc_buffer[xm1 + 1] *= Math.Exp(-lbcoef * tval - gbcoef * tval * tval);
                    xm1 += 2;
                }
            }
            // Both LB and GB are copied, so the q side records the pair that shaped the data.
            if (dir == 2)
            {
                q.LB = p.LB;
                q.GB = p.GB;
            }
            else
            {
                q_ind.LB = p_ind.LB;
                q_ind.GB = p_ind.GB;
            }
        }


        /// <summary>
        /// Bare-buffer form of do_gm. gf plays the role of GB, and tmax comes from td and sw.
        /// </summary>
        public static void do_gm(double[] buffer, int td, double lb, double gf, double sw, bool real)
        {
            int xm1;
            double lbcoef, gbcoef, tval, dt, tmax;
            dt = 1.0 / (2.0 * sw);
            tmax = dt * td;
            lbcoef = Math.PI * lb;
            gbcoef = (-lbcoef) / (2.0 * gf * tmax);

            if (real)
            {
                xm1 = 0;
                while ((xm1 < td) && (xm1 < buffer.Length))
                {
                    tval = xm1 * dt;
                    buffer[xm1] *= Math.Exp(-lbcoef * tval - gbcoef * tval * tval);
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < td - 1) && (xm1 < (buffer.Length - 1)))
                {
                    tval = xm1 * dt;
                    buffer[xm1] *= Math.Exp(-lbcoef * tval - gbcoef * tval * tval);
                    buffer[xm1 + 1] *= Math.Exp(-lbcoef * tval - gbcoef * tval * tval);
                    xm1 += 2;
                }
            }
        }


        /// <summary>
        /// Weights by e/(e²+E²), where e = exp(-π·LB·t) and E = exp(π·LB·(t - tmax)). Near t 0 with
        /// a large LB·tmax, E is tiny and the weight is close to 1. With LB 0, e and E are both 1,
        /// so every weight is 0.5.
        /// </summary>
        public static void do_traf(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            int xm1;
            double dt, tmax, expval, expval2, lb;
            if (dir == 2)
            {
                dt = 1.0 / (2.0 * q.SW * q.SF);
                tmax = dt * gp.td_eff;
                lb = p.LB;
            }
            else
            {
                dt = 1.0 / (2.0 * q_ind.SW * q_ind.SF);
                tmax = dt * gp.td_eff;
                lb = p_ind.LB;
            }

            if ((dir == 2 && q.aq_mode == 1) || (dir == 1 && p_ind.MC2 == 2))
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    // As in do_em, LB is read from the same side as the dwell time chosen by
                    // dir.
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    // E rises from exp(-π·LB·tmax) at t 0 to 1 at tmax, while e falls from 1. At t
                    // = tmax/2 the two are equal, and the weight becomes 1/(2e).
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    gp.proc_buffer[xm1] *= expval / ((expval * expval) + (expval2 * expval2));
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    gp.proc_buffer[xm1] *= expval / ((expval * expval) + (expval2 * expval2));
                    gp.proc_buffer[xm1 + 1] *= expval / ((expval * expval) + (expval2 * expval2));
                    xm1 += 2;
                }
            }
            if (dir == 2)
                q.LB = p.LB;
            else
                q_ind.LB = p_ind.LB;
        }


        /// <summary>
        /// Bare-buffer TRAF, with tmax equal to td times the dwell 1/(2·sw).
        /// </summary>
        public static void do_traf(double[] buffer, int td, double lb, double sw, bool real)
        {
            int xm1;
            double dt, tmax, expval, expval2;
            dt = 1.0 / (2.0 * sw);
            tmax = dt * td;

            if (real)
            {
                xm1 = 0;
                while ((xm1 < td) && (xm1 < buffer.Length))
                {
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    buffer[xm1] *= expval / ((expval * expval) + (expval2 * expval2));
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < td - 1) && (xm1 < (buffer.Length - 1)))
                {
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    buffer[xm1] *= expval / ((expval * expval) + (expval2 * expval2));
                    buffer[xm1 + 1] *= expval / ((expval * expval) + (expval2 * expval2));
                    xm1 += 2;
                }
            }
        }


        /// <summary>
        /// TRAF-S form e^2(e+E)/(e^3+E^3); with LB 0 every weight is 1, and LB is taken from the
        /// same side as the dwell time, like do_traf.
        /// </summary>
        public static void do_trafs(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            int xm1;
            double dt, tmax, expval, lb;
            double expval2;
            if (dir == 2)
            {
                dt = 1.0 / (2.0 * q.SW * q.SF);
                tmax = dt * gp.td_eff;
                lb = p.LB;
            }
            else
            {
                dt = 1.0 / (2.0 * q_ind.SW * q_ind.SF);
                tmax = dt * gp.td_eff;
                lb = p_ind.LB;
            }

            if ((dir == 2 && q.aq_mode == 1) || (dir == 1 && p_ind.MC2 == 2))
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    // At t = tmax/2, e equals E, so the weight is e²·2e/(2e³) = 1 for any LB.
                    gp.proc_buffer[xm1] *= (expval * expval * (expval + expval2)) / ((expval * expval * expval) + (expval2 * expval2 * expval2));
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    expval = (xm1 * dt) * lb * 3.1415926;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    gp.proc_buffer[xm1] *= (expval * expval * (expval + expval2)) / ((expval * expval * expval) + (expval2 * expval2 * expval2));
                    gp.proc_buffer[xm1 + 1] *= (expval * expval * (expval + expval2)) / ((expval * expval * expval) + (expval2 * expval2 * expval2));
                    xm1 += 2;
                }
            }
            if (dir == 2)
                q.LB = p.LB;
            else
                q_ind.LB = p_ind.LB;
        }


        /// <summary>
        /// Bare-buffer TRAF-S. The real flag and the pair bounds work as in the other bare-buffer
        /// overloads.
        /// </summary>
        public static void do_trafs(double[] buffer, int td, double lb, double sw, bool real)
        {
            int xm1;
            double dt, tmax, expval;
            double expval2;

            dt = 1.0 / (2.0 * sw);
            tmax = dt * td;

            if (real)
            {
                xm1 = 0;
                while ((xm1 < td) && (xm1 < buffer.Length))
                {
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    buffer[xm1] *= (expval * expval * (expval + expval2)) / ((expval * expval * expval) + (expval2 * expval2 * expval2));
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < td - 1) && (xm1 < (buffer.Length - 1)))
                {
                    expval = (xm1 * dt) * lb * Math.PI;
                    expval = Math.Exp(-expval);
                    expval2 = ((xm1 * dt) - tmax) * lb * Math.PI;
                    expval2 = Math.Exp(expval2);
                    buffer[xm1] *= (expval * expval * (expval + expval2)) / ((expval * expval * expval) + (expval2 * expval2 * expval2));
                    buffer[xm1 + 1] *= (expval * expval * (expval + expval2)) / ((expval * expval * expval) + (expval2 * expval2 * expval2));
                    xm1 += 2;
                }
            }
        }


        /// <summary>
        /// Takes ssb from p_ind when dir is 1 and from p for any other dir, which reverses the
        /// default used by the exponential forms. It always works on pairs whatever the acquisition
        /// mode, and uses no dwell time: the weight depends only on the index over td_eff.
        /// </summary>
        public static void do_sine(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            double sine_i, ssb_local;
            if (dir == 1)
                ssb_local = (180.0 - p_ind.ssb) / 180.0;
            else
                ssb_local = (180.0 - p.ssb) / 180.0;

            // Walks pairs backward from the end. i 0 scales the last two samples by sin 0 = 0, and
            // the first samples end near sin(π·ssb/180). If td_eff exceeds the buffer length, the
            // test fails at i 0 and nothing is weighted. With an odd td_eff, index 0 is not
            // touched.
            for (int i = 0; (i < gp.td_eff - 1) && ((gp.td_eff - 1 - i) < gp.proc_buffer.Length); i += 2)
            {
                // For td_eff 8 and ssb 90, the pairs from the end get 0, 0.383, 0.707 and 0.924.
                sine_i = Math.Sin((double)i / (double)gp.td_eff * Math.PI * ssb_local);
                gp.proc_buffer[gp.td_eff - 1 - i] *= sine_i;
                gp.proc_buffer[gp.td_eff - 2 - i] *= sine_i;
            }
        }


        /// <summary>
        /// Bare-buffer sine with the same backward pair walk. There is no sw, because the weight
        /// depends only on the index and td.
        /// </summary>
        public static void do_sine(double[] buffer, int td, double ssb)
        {
            double sine_i, ssb_local;
            ssb_local = (180.0 - ssb) / 180.0;

            for (int i = 0; (i < td - 1) && ((td - 1 - i) < buffer.Length); i += 2)
            {
                sine_i = Math.Sin((double)i / (double)td * Math.PI * ssb_local);
                buffer[td - 1 - i] *= sine_i;
                buffer[td - 2 - i] *= sine_i;
            }
        }


        /// <summary>
        /// Same backward walk and ssb choice as do_sine, but the sine is squared, so weights stay
        /// between 0 and 1. With td_eff 8 and ssb 90, the pairs from the end get 0, 0.146, 0.5 and
        /// 0.854. No parameter is copied afterwards.
        /// </summary>
        public static void do_qsine(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            double qsine_i, ssb_local;
            if (dir == 1)
                ssb_local = (180.0 - p_ind.ssb) / 180.0;
            else
                ssb_local = (180.0 - p.ssb) / 180.0;

            for (int i = 0; (i < gp.td_eff - 1) && ((gp.td_eff - 1 - i) < gp.proc_buffer.Length); i += 2)
            {
                qsine_i = Math.Sin((double)i / (double)gp.td_eff * Math.PI * ssb_local) *
                        Math.Sin((double)i / (double)gp.td_eff * Math.PI * ssb_local);
                gp.proc_buffer[gp.td_eff - 1 - i] *= qsine_i;
                gp.proc_buffer[gp.td_eff - 2 - i] *= qsine_i;
            }
        }


        /// <summary>
        /// Bare-buffer squared sine, driven only by td and ssb.
        /// </summary>
        public static void do_qsine(double[] buffer, int td, double ssb)
        {
            double qsine_i, ssb_local;
            ssb_local = (180.0 - ssb) / 180.0;

            for (int i = 0; (i < td - 1) && ((td - 1 - i) < buffer.Length); i += 2)
            {
                qsine_i = Math.Sin((double)i / (double)td * Math.PI * ssb_local) *
                        Math.Sin((double)i / (double)td * Math.PI * ssb_local);
                buffer[td - 1 - i] *= qsine_i;
                buffer[td - 2 - i] *= qsine_i;
            }
        }


        /// <summary>
        /// Weights by exp(-t²/lbcoef). lbcoef works out to about 0.5/LB², giving exp(-2·LB²·t²), so
        /// the sign of LB does not matter. LB 0 makes lbcoef infinite, and t² over negative
        /// infinity is zero, so every weight is 1.
        /// </summary>
        public static void do_gaussian(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            int xm1;
            double lbcoef, dt, tvalue;
            if (dir == 2)
            {
                dt = 1.0 / (2.0 * q.SW * q.SF);
                // For example, LB 10 and SW·SF 1000 give lbcoef 0.005 and dt 0.0005. Index 200 (t
                // 0.1) is then scaled by e^-2, about 0.135.
                lbcoef = 0.707107 / (double)p.LB * (0.707107 / (double)p.LB);
            }
            else
            {
                dt = 1.0 / (2.0 * q_ind.SW * q_ind.SF);
                lbcoef = 0.707107 / (double)p_ind.LB * (0.707107 / (double)p_ind.LB);
            }

            if ((dir == 2 && q.aq_mode == 1) || (dir == 1 && p_ind.MC2 == 2))
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    tvalue = xm1 * dt;
                    gp.proc_buffer[xm1] *= Math.Exp(tvalue * tvalue / -lbcoef);
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < gp.td_eff) && (xm1 < gp.proc_buffer.Length))
                {
                    tvalue = xm1 * dt;
                    gp.proc_buffer[xm1] *= Math.Exp(tvalue * tvalue / -lbcoef);
                    gp.proc_buffer[xm1 + 1] *= Math.Exp(tvalue * tvalue / -lbcoef);
                    xm1 += 2;
                }
            }
            // Records the LB used on the q side, as the other time-based forms do.
            if (dir == 2)
                q.LB = p.LB;
            else
                q_ind.LB = p_ind.LB;
        }


        /// <summary>
        /// Bare-buffer Gaussian. The real flag, the pair rule and the td - 1 bound work as in the
        /// other bare-buffer forms.
        /// </summary>
        public static void do_gaussian(double[] buffer, int td, double lb, double sw, bool real)
        {
            int xm1;
            double lbcoef, dt, tvalue;

            dt = 1.0 / (2.0 * sw);
            // Same lbcoef as the parameter form: roughly 0.5/lb², and infinite when lb is 0.
            lbcoef = 0.707107 / lb * (0.707107 / lb);

            if (real)
            {
                xm1 = 0;
                while ((xm1 < td) && (xm1 < buffer.Length))
                {
                    tvalue = xm1 * dt;
                    buffer[xm1] *= Math.Exp(tvalue * tvalue / -lbcoef);
                    ++xm1;
                }
            }
            else
            {
                xm1 = 0;
                while ((xm1 < td - 1) && (xm1 < (buffer.Length - 1)))
                {
                    tvalue = xm1 * dt;
                    buffer[xm1] *= Math.Exp(tvalue * tvalue / -lbcoef);
                    buffer[xm1 + 1] *= Math.Exp(tvalue * tvalue / -lbcoef);
                    xm1 += 2;
                }
            }
        }



    }
}
