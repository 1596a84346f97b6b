/*
 * Turns a stored 2D data set into a spectrum in two passes over shared state held in gp. proc_rows
 * loads each direct-dimension FID into the scratch array gp.proc_buffer, windows and transforms
 * it, and writes it as one row of gp.rows_real and gp.rows_imag. proc_columns then reads each
 * column back out of those arrays, transforms it along the indirect dimension, and stores real and
 * imaginary results in the row arrays and in gp.irows_real and gp.irows_imag. proc_rows allocates
 * the arrays that proc_columns reads, so it has to run first. p and p_ind hold the settings to
 * apply, and q and q_ind receive the settings used after each pass. The remaining methods phase,
 * take magnitude or power, smooth, symmetrize or recompute imaginary parts of data already in the
 * row arrays, in place.
 */
using System;
using System.Windows.Forms;

namespace SpinWorks
{
  class Proc_2D
  {
    /// <summary>
    /// These are invoked with no null check whenever proc_rows or proc_columns run with q.data_mode
    /// other than 2, so a handler must be attached to all three first; the sender is a fresh object
    /// and carries nothing.
    /// </summary>
    public static EventHandler ProgressBarPerformStep;
    public static EventHandler ProgressBarInitialize;
    public static EventHandler ProgressBarReset;

    /// <summary>
    /// Returns false as soon as a row cannot be loaded, otherwise true. Each row goes through load,
    /// optional prediction, fp and bias, window, filter, optional circular shift, FFT, copy into
    /// the row arrays and phasing, in that order.
    /// </summary>
    public static bool proc_rows(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {

      int i;

      // Any earlier processing and all four row arrays are dropped before new ones are sized
      // p_ind.SI rows by p.SI points, so results of a previous run do not survive this call.
      util.free_proc(gp);
      util_2D.free_rows(true, true, true, true, gp);

      util_2D.alloc_rows(p_ind.SI, p.SI, gp, q, q_ind);

      // The echo/anti-echo sort rewrites gp.ser in place, so the ea_sort_done flag keeps a second
      // proc_rows call from recombining data that is already combined.
      if (p_ind.MC2 == 5)
      {
        if (!gp.ea_sort_done)
          sort_echo_antiecho(gp, p, q, p_ind, q_ind);
      }


      // Holds SI interleaved complex points for aq_mode 0, 2 or 3 and twice that for aq_mode 1;
      // with SI = 1024 that is 2048 or 4096 doubles. Other aq_mode values allocate nothing here.
      if (q.aq_mode == 0 || q.aq_mode == 2 || q.aq_mode == 3)
      {
        util.alloc_proc_buffer(2 * q.SI, gp);
      }
      else if (q.aq_mode == 1)
      {
        util.alloc_proc_buffer(4 * q.SI, gp);
      }

      if (q.data_mode != 2)
      {
        SW_main.status_bar_step = 1;
        SW_main.status_bar_maximum = q_ind.TD;
        ProgressBarInitialize(new object(), new EventArgs());
      }

      // Runs min(q_ind.TD, q_ind.SI) rows: with TD = 256 and SI = 128 only 128 rows are
      // transformed, and with TD < SI the rows from TD upward are not written here.
      for (i = 0; ((i < q_ind.TD) && (i < q_ind.SI)); i++)
      {
        // 1-based counter published on SW_main while the row is processed.
        SW_main.current_row = i + 1;
        if (q.data_mode != 2) ProgressBarPerformStep(new object(), new EventArgs());

        if (!util_2D.load_fid_2D_dir(i, gp, p, q))
        {
          util.show_and_log("Cannot read row # " + i);
          return false;
        }

        // lp 3 or 4 uses do_back_lp_f2 and lp 5 uses do_ZhuBax_LP with direction 2; any other
        // value skips prediction. Both run on the loaded time data before windowing.
        if (q.lp == 4 || q.lp == 3)
          lp.do_back_lp_f2(gp, p, q);
        else if (q.lp == 5)
          lp.do_ZhuBax_LP(2, gp, p, q, p_ind, q_ind);

        Fft.do_fp_and_bias(gp, p, q);

        // Logged for the first row only, so the log gets one line per run instead of one per row.
        if (gp.log_on && SW_main.current_row == 1)
          util.log_error("Windowing F2  wdw_fcn = " + Convert.ToString(p.WDW));

        Proc_2D.window_2D(2, gp, p, q, p_ind, q_ind);

        // The filter works on the gp.td_eff time-domain points after windowing and before the
        // transform.
        filter.do_filter(p.filter_type, p.filter_points, gp.td_eff, gp.proc_buffer);
        if (p.cls != 0) //circular LS
          Fft.circular_ls(gp, p, q);

        Fft.do_fft(gp.proc_buffer, gp.td_eff, q.SI, q.aq_mode);

        // post_proc_2D_f2 must come first: phasing reads row n of the row arrays, not proc_buffer.
        post_proc_2D_f2(i, gp, p, q, p_ind, q_ind);
        phase_2D_f2(i, gp, p, q, p_ind, q_ind);


      } // end of proc_rows for loop and calculations

      


      if (q.data_mode != 2) ProgressBarReset(new object(), new EventArgs());

      // The settings actually applied are recorded in q. Phase constants are copied only for
      // PH_mod 1, so for other modes q keeps whatever PHC0 and PHC1 it held before.
      q.WDW = p.WDW;
      q.PH_mod = p.PH_mod;
      if (q.PH_mod == 1) { q.PHC0 = p.PHC0; q.PHC1 = p.PHC1; }
      // For example SW = 10, SFO1 = 400 and SI = 4096 give 4000 / 4096 ≈ 0.977 per point.
      q.hzperpt = q.SW * q.SFO1 / q.SI;

      util.free_proc_buffer(gp);
      // Marks that only the first pass has been done.
      gp.dimensions_processed = 1;
      return true;

    }

    /// <summary>
    /// Transforms each of the q.SI columns along the indirect dimension. Returns false for an
    /// unknown MC2 or an unreadable column, otherwise true.
    /// </summary>
    public static bool proc_columns(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i;

      // MC2 1 and 2 need twice the space, because do_fft_ind spreads their points over a transform
      // of 2 × q_ind.SI complex points (4 × SI doubles).
      switch (p_ind.MC2)
      {
        case 0:
        case 3:
        case 4:
        case 5:
          util.alloc_proc_buffer(2 * q_ind.SI, gp);
          break;
        case 1:
        case 2:
          util.alloc_proc_buffer(4 * q_ind.SI, gp);
          break;
        default:
          util.show_and_log("proc_columns(): unknown detection mode");
          return false;
      }

      if (gp.log_on)
        util.log_error("Processing columns, size of proc buffer = " + gp.proc_buffer.Length.ToString() +
          " doubles");


      if (q.data_mode != 2)
      {
        SW_main.status_bar_step = 1;
        SW_main.status_bar_maximum = q.TD;
        ProgressBarInitialize(new object(), new EventArgs());
      }

      // Two-quadrant path: each column is loaded once, transformed once and stored as channel 0
      // only.
      if (p_ind.MC2 == 0)
      {
        if (gp.log_on)
          util.log_error("F1: two quadrant transform");
        // With q_ind.TD = 128 this gives td_eff = 256.
        gp.td_eff = 2 * q_ind.TD; //read #/2 points but 1st pt is 0, and this corresponds to adding  # of pts
        for (i = 0; i < q.SI; i++)
        {
          if (!util_2D.load_fid_2D_ind_QF(i, gp, p, q, p_ind, q_ind))
          {
            util.show_and_log("Cannot load column # " + i);
            return false;
          }
          SW_main.current_column = i + 1;
          if (q.data_mode != 2) ProgressBarPerformStep(new object(), new EventArgs());

          //lp
          if (p_ind.lp == 1 || p_ind.lp == 2)
          {
            if (!lp.do_ZhuBax_LP(1, gp, p, q, p_ind, q_ind))
              break;
          }
          else if (p_ind.lp == 5)
            if (!lp.do_ZhuBax_LP(1, gp, p, q, p_ind, q_ind))
              break;

          // Only the first complex point (real and imaginary parts) is scaled by fcor, before
          // windowing.
          gp.proc_buffer[0] = gp.proc_buffer[0] * p_ind.fcor;
          gp.proc_buffer[1] = gp.proc_buffer[1] * p_ind.fcor;

          if (gp.log_on && SW_main.current_column == 1)
            util.log_error("Windowing indirect  2QT wdw_fcn = " + Convert.ToString(p_ind.WDW));

          Proc_2D.window_2D(1, gp, p, q, p_ind, q_ind);

          q_ind.WDW = p_ind.WDW;

          Proc_2D.do_fft_ind(gp, p, q, p_ind, q_ind);
          post_proc_2D_ind(i, 0, gp, p, q, p_ind, q_ind);
          phase_2D_ind(i, 0, gp, p, q, p_ind, q_ind);

        }
      }
      else   //other detection modes
      {
        gp.td_eff = q_ind.TD;

        if (gp.log_on)
          util.log_error("Indirect Dimension 4 QT:  TD = " + gp.td_eff + "  SI = " + q_ind.SI);

        // Each column is processed twice: the data loaded from gp.rows_real goes to channel 0
        // (rows_real and irows_real), and the data loaded from gp.rows_imag goes to channel 1
        // (rows_imag and irows_imag).
        for (i = 0; i < q.SI; i++) // for each column for inverse FT do real and imaginary..
         {
          //for real channel we will store imaginary to irow
          if (!util_2D.load_fid_2D_ind(i, gp.rows_real, gp, p_ind, q_ind))
          {
            util.show_and_log("Cannot load column # " + i + " fqt");
            return false;
          }

          SW_main.current_column = i + 1;
          if (q.data_mode != 2) ProgressBarPerformStep(new object(), new EventArgs());

          if (p_ind.lp == 2 || p_ind.lp == 1)
          {
            if (!lp.do_ZhuBax_LP(1, gp, p, q, p_ind, q_ind))
              break;
          }
          else if (p_ind.lp == 5)
            if (!lp.do_ZhuBax_LP(1, gp, p, q, p_ind, q_ind))
              break;
          // For MC2 1 and 2 only the very first value is scaled. The other modes scale both the
          // real and imaginary parts of the first complex point.
          if (p_ind.MC2 == 2 || p_ind.MC2 == 1)  //PSYCHE(2) or COMP-TOCSY(1)
            gp.proc_buffer[0] *= p_ind.fcor;
          else
          {
            gp.proc_buffer[0] *= p_ind.fcor;
            gp.proc_buffer[1] *= p_ind.fcor;
          }


          if (gp.log_on && SW_main.current_column == 1)
            util.log_error("Windowing indirect  4QT real wdw_fcn = " + Convert.ToString(p_ind.WDW));

          Proc_2D.window_2D(1, gp, p, q, p_ind, q_ind);
          do_fft_ind(gp, p, q, p_ind, q_ind);
          post_proc_2D_ind(i, 0, gp, p, q, p_ind, q_ind);
          // With PH_mod 2 nothing is done to channel 0 here; the magnitude is taken once after
          // channel 1 is stored, from rows_real and irows_real.
          if (p_ind.PH_mod != 2) phase_2D_ind(i, 0, gp, p, q, p_ind, q_ind);

          // Loading the second channel overwrites proc_buffer, so channel 0 must already be stored
          // by post_proc_2D_ind.
          if (!util_2D.load_fid_2D_ind(i, gp.rows_imag, gp, p_ind, q_ind))
          {
            util.show_and_log("Cannot load column # " + i + " fqt");
            return false;
          }

          if (p_ind.lp == 2 || p_ind.lp == 1)
          {
            if (!lp.do_ZhuBax_LP(1, gp, p, q, p_ind, q_ind))
              break;
          }
          else if (p_ind.lp == 5)
            if (!lp.do_ZhuBax_LP(1, gp, p, q, p_ind, q_ind))
              break;

          if (p_ind.MC2 == 2 || p_ind.MC2 == 1)  //PSYCHE(2) or COMP-TOCSY(1)
            gp.proc_buffer[0] *= p_ind.fcor;
          else
          {
            gp.proc_buffer[0] *= p_ind.fcor;
            gp.proc_buffer[1] *= p_ind.fcor;
          }


          if (gp.log_on && SW_main.current_column == 1)
            util.log_error("Windowing indirect  4QT imag wdw_fcn = " + Convert.ToString(p_ind.WDW));

          Proc_2D.window_2D(1, gp, p, q, p_ind, q_ind);
          do_fft_ind(gp, p, q, p_ind, q_ind);
          post_proc_2D_ind(i, 1, gp, p, q, p_ind, q_ind);

          // For PH_mod 2 this takes the magnitude of channel 0 only; rows_imag and irows_imag keep
          // their phase-sensitive values.
          if (p_ind.PH_mod != 2)
          {
            phase_2D_ind(i, 1, gp, p, q, p_ind, q_ind);
          }
          else if(p_ind.PH_mod==2)
          {
            do_mc_2D_ind(i, gp, p, q, p_ind, q_ind);
          }
        }
      }


      if (q.data_mode != 2) ProgressBarReset(new object(), new EventArgs());

      // Records in q_ind the window, phase mode, detection mode and prediction settings used in
      // this pass.
      q_ind.WDW = p_ind.WDW;
      q_ind.PH_mod = p_ind.PH_mod;
      q_ind.MC2 = p_ind.MC2;

      q_ind.lp = p_ind.lp;
      q_ind.lp_coef = p_ind.lp_coef;
      q_ind.lp_cutoff = p_ind.lp_cutoff;
      q_ind.lp_input = p_ind.lp_input;
      q_ind.lp_pred = p_ind.lp_pred;

      if (q_ind.PH_mod == 1) { q_ind.PHC0 = p_ind.PHC0; q_ind.PHC1 = p_ind.PHC1; }

      util.free_proc_buffer(gp);

      // In the two-quadrant case this pass writes only rows_real and irows_real. free_rows is
      // called with these flags for that case alone.
      if (p_ind.MC2 == 0)
        util_2D.free_rows(false, true, false, true, gp);

      // Maximum and noise are computed after both passes, from the final arrays.
      gp.data_max_2D = util_2D.max_2D(gp, q, q_ind);
      gp.data_noise = util_2D.noise_2D(gp, q, q_ind);

      q_ind.hzperpt = q_ind.SW * q_ind.SFO1 / q_ind.SI;
      // Marks both dimensions as processed.
      gp.dimensions_processed = 2;
      return (true);
    }

    /// <summary>
    /// Applies p.PHC0 and p.PHC1 to every one of the q_ind.SI rows. The rotation is applied to the
    /// stored values, so calling this twice adds the angles.
    /// </summary>
    public static void phase_rows(global_par gp, data_par p, data_par q, data_par q_ind)
    {
      int i;

      if (gp.log_on)
        util.log_error(string.Format(SW_main.num_format, "Phase F2 with: ph0 = {0:F2}  ph1 = {1:F2}", p.PHC0, p.PHC1));

      for (i = 0; i < q_ind.SI; i++)
      {
        SW_main.current_row = i + 1;
        do_pk_2D_f2(i, gp, p, q);
      }
    }

    /// <summary>
    /// Rotates both channels of each of the q.SI columns by p_ind's constants; as with rows,
    /// repeated calls accumulate.
    /// </summary>
    public static void phase_columns(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {

      int i;
      if (gp.log_on)
        util.log_error(string.Format(SW_main.num_format, "Phase F1 with: ph0 = {0:F2}  ph1 = {1:F2}", p_ind.PHC0, p_ind.PHC1));

      for (i = 0; i < q.SI; i++)
      {
        SW_main.current_column = i + 1;
        do_pk_2D_f1(i, 0, gp, p, q, p_ind, q_ind);
        do_pk_2D_f1(i, 1, gp, p, q, p_ind, q_ind);
      }

    }

    /// <summary>
    /// Returns without changing anything if the user answers No. Otherwise it replaces rows_real in
    /// every column by the magnitude of rows_real and irows_real.
    /// </summary>
    public static void mc_columns(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i;
      DialogResult result = MessageBox.Show("Do F1 magnitide calculation ?", "SpinWorks", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
      if (result == DialogResult.No) return;
      for (i = 0; i < q.SI; i++)
      {
        SW_main.current_column = i + 1;
        do_mc_2D_ind(i, gp, p, q, p_ind, q_ind);
      }
      if (gp.log_on)
        util.log_error("F1 magnitude calculation complete");
    }

    /// <summary>
    /// dir 1 takes the window from p_ind and records into q_ind; any other dir uses p and q. WDW 0,
    /// or a value outside 1 to 7, applies no window and records nothing. After a window runs, its
    /// parameters are copied so q or q_ind shows what was applied.
    /// </summary>
    public static void window_2D(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int wdw_fcn;

      if (dir == 1)
        wdw_fcn = p_ind.WDW;
      else
        wdw_fcn = p.WDW;

      switch (wdw_fcn)
      {
        case 0:
          break;
        case 1:
          wfcn.do_em(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
            q_ind.LB = p_ind.LB;
          else
            q.LB = p.LB;
          break;
        case 2:
          wfcn.do_gm(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
          {
            q_ind.LB = p_ind.LB;
            q_ind.GB = p_ind.GB;
          }
          else
          {
            q.LB = p.LB;
            q.GB = p.GB;
          }
          break;
        case 3:
          wfcn.do_sine(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
          {
            q_ind.ssb = p_ind.ssb;
          }
          else
          {
            q.ssb = p.ssb;
          }
          break;
        case 4:
          wfcn.do_qsine(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
          {
            q_ind.ssb = p_ind.ssb;
          }
          else
          {
            q.ssb = p.ssb;
          }
          break;
        case 5:
          wfcn.do_traf(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
            q_ind.LB = p_ind.LB;
          else
            q.LB = p.LB;
          break;
        case 6:
          wfcn.do_trafs(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
            q_ind.LB = p_ind.LB;
          else
            q.LB = p.LB;
          break;
        case 7:
          wfcn.do_gaussian(dir, gp, p, q, p_ind, q_ind);
          if (dir == 1)
            q_ind.LB = p_ind.LB;
          else
            q.LB = p.LB;
          break;
      }
    }

    /// <summary>
    /// PH_mod 0 leaves the row alone, 1 phases it, 2 replaces rows_real with the magnitude, and 3
    /// replaces it with the scaled power. Any other value does nothing.
    /// </summary>
    public static void phase_2D_f2(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      switch (p.PH_mod)
      {
        case 0:
          break;
        case 1:
          do_pk_2D_f2(n, gp, p, q);
          break;
        case 2:
          do_mc_2D_f2(n, gp, p, q, p_ind, q_ind);
          break;
        case 3:
          do_ps_2D_f2(n, gp, p, q, p_ind, q_ind);
          break;
      }
    }

    /// <summary>
    /// Same dispatch for column n. quad matters only for mode 1; modes 2 and 3 always use rows_real
    /// and irows_real.
    /// </summary>
    public static void phase_2D_ind(int n, int quad, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      switch (p_ind.PH_mod)
      {
        case 0:
          break;
        case 1:
          do_pk_2D_f1(n, quad, gp, p, q, p_ind, q_ind);
          break;
        case 2:
          do_mc_2D_ind(n, gp, p, q, p_ind, q_ind);
          break;
        case 3:
          do_ps_2D_f1(n, gp, p, q, p_ind, q_ind);
          break;
      }
    }

    /// <summary>
    /// MC2 0, 3, 4 and 5 transform SI complex points as loaded. MC2 1 and 2 first spread the points
    /// over a transform of twice that length. Any other MC2 transforms nothing but still sets
    /// hzperpt.
    /// </summary>
    public static void do_fft_ind(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int pt;
      switch (p_ind.MC2)
      {
        case 0:  //2QT
        case 3:  //TPPI
        case 4:  //HSQC or P-COSY from non sensitive experiments
        case 5:  //absolute value
          Fft.fft(gp.proc_buffer, p_ind.SI, 1);
          break;
        case 1:  //comp-TOCSY case 3 of manual
        case 2:  //PSYCHE case 2 of manual
          int i;
          // Caps the number of moved values at 2 × SI; for example td_eff = 300 and SI = 128 gives
          // 256.
          if (gp.td_eff > 2 * q_ind.SI)
            i = 2 * q_ind.SI;
          else
            i = gp.td_eff;
          // Walking down from the top keeps each value from being overwritten before it is read,
          // since its target 2·pt lies above pt. For example [a, b, c] becomes [a, 0, b, 0, c].
          // Index 0 stays put.
          for (pt = i - 1; pt > 0; pt--) //move 1st half of points to real channel in 2nd  quad interleaved
          {
            gp.proc_buffer[2 * pt] = gp.proc_buffer[pt];
            gp.proc_buffer[pt] = 0.0; //pad imag points with 0 again interleaved
          }
          Fft.fft(gp.proc_buffer, 2 * q_ind.SI, 1);  //FT is twice as large
          break;
      }
      q_ind.hzperpt = q_ind.SW * q_ind.SFO1 / q_ind.SI;
    }

    /// <summary>
    /// Works on gp.ser in place, taking rows in pairs (0,1), (2,3), …, with each row holding q.TD
    /// interleaved real/imaginary values. The first row of a pair becomes the sum of the two,
    /// multiplied by i ((re, im) becomes (−im, re)); the second becomes second minus first. For
    /// example x1 = (1, 2) and x2 = (3, 4) give (−6, 4) and (2, 2).
    /// </summary>
    public static void sort_echo_antiecho(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      double[] temp_xy1 = new double[q.TD];
      double[] temp_xy2 = new double[q.TD];

      for (int i = 0; i < q_ind.TD; i += 2)
      {
        for (int k = 0; k < q.TD; k++)
        {
          temp_xy1[k] = gp.ser[i, k];
          temp_xy2[k] = gp.ser[i + 1, k];
        }

        for (int k = 0; k < q.TD; k += 2)
        {
          gp.ser[i, k] = -temp_xy2[k + 1] - temp_xy1[k + 1];
          gp.ser[i, k + 1] = temp_xy2[k] + temp_xy1[k];
          gp.ser[i + 1, k] = temp_xy2[k] - temp_xy1[k];
          gp.ser[i + 1, k + 1] = temp_xy2[k + 1] - temp_xy1[k + 1];
        }

      }

      // With data_mode 2 the flag stays false, so every proc_rows call sorts gp.ser again.
      if (q.data_mode != 2) gp.ea_sort_done = true;
      if (gp.log_on) util.log_error("Bruker  sort_echo_antiecho done");
    }

    /// <summary>
    /// For aq_mode 0, 2 or 3 the two halves are swapped. With SI = 8, rows[4..7] get points 0..3
    /// and rows[0..3] get points 4..7, so point 0 lands in the middle. For aq_mode 1 the first SI
    /// complex points of the 4 × SI buffer are stored in reverse order: i = 0 takes the values at
    /// 2·SI − 2 and 2·SI − 1, and i = SI − 1 takes those at 0 and 1.
    /// </summary>
    public static void post_proc_2D_f2(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i;

      //for complex data points
      if (q.aq_mode == 0 || q.aq_mode == 2 || q.aq_mode == 3)
      {
        for (i = q.SI / 2; i < q.SI; i++)
        {
          gp.rows_real[n, i] = (float)gp.proc_buffer[2 * (i - q.SI / 2)];
        }

        for (i = 0; i < q.SI / 2; i++)
        {
          gp.rows_real[n, i] = (float)gp.proc_buffer[2 * (i + q.SI / 2)];
        }

        for (i = q.SI / 2; i < q.SI; i++)
        {
          gp.rows_imag[n, i] = (float)gp.proc_buffer[2 * (i - q.SI / 2) + 1];
        }

        for (i = 0; i < q.SI / 2; i++)
        {
          gp.rows_imag[n, i] = (float)gp.proc_buffer[2 * (i + q.SI / 2) + 1];
        }

      }
      else if (q.aq_mode == 1)
      {
        for (i = 0; i < q.SI; i++)
        {
          gp.rows_real[n, i] = (float)gp.proc_buffer[2 * q.SI - 1 - (2 * i + 1)];
          gp.rows_imag[n, i] = (float)gp.proc_buffer[2 * q.SI - 1 - 2 * i];
        }
      }

      // The dsp_phase correction for aq_mode 2 and 3 runs on the stored row, after the halves are
      // arranged.
      if (q.aq_mode == 2 || q.aq_mode == 3)
        Fft.dsp_phase(n, gp, q);
    }

    /// <summary>
    /// Writes column n. quad 0 goes to rows_real (real parts) and irows_real (imaginary parts);
    /// quad 1 goes to rows_imag and irows_imag. Any other quad, or an MC2 outside 0 to 5, writes
    /// nothing.
    /// </summary>
    public static void post_proc_2D_ind(int n, int quad, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i;
      //for complex data points
      switch (p_ind.MC2)
      {
        case 0:
        case 3:
        case 4:
        case 5:
          // Same half swap as in post_proc_2D_f2, applied down the column.
          if (quad == 0)
          { //for 1st channel store imaginary to irow 

            for (i = q_ind.SI / 2; i < q_ind.SI; i++)
            {
              gp.rows_real[i, n] = (float)gp.proc_buffer[2 * (i - q_ind.SI / 2)];

            }
            for (i = 0; i < q_ind.SI / 2; i++)
            {
              gp.rows_real[i, n] = (float)gp.proc_buffer[2 * (i + q_ind.SI / 2)];

            }

            for (i = q_ind.SI / 2; i < q_ind.SI; i++)
            {
              gp.irows_real[i, n] = (float)gp.proc_buffer[2 * (i - q_ind.SI / 2) + 1];
            }

            for (i = 0; i < q_ind.SI / 2; i++)
            {
              gp.irows_real[i, n] = (float)gp.proc_buffer[2 * (i + q_ind.SI / 2) + 1];
            }


          }
          else if (quad == 1)
          { //for 2nd channel store imaginary to irow

            for (i = q_ind.SI / 2; i < q_ind.SI; i++)
            {
              gp.rows_imag[i, n] = (float)gp.proc_buffer[2 * (i - q_ind.SI / 2)];
            }

            for (i = 0; i < q_ind.SI / 2; i++)
            {
              gp.rows_imag[i, n] = (float)gp.proc_buffer[2 * (i + q_ind.SI / 2)];
            }

            for (i = q_ind.SI / 2; i < q_ind.SI; i++)
            {
              gp.irows_imag[i, n] = (float)gp.proc_buffer[2 * (i - q_ind.SI / 2) + 1];
            }

            for (i = 0; i < q_ind.SI / 2; i++)
            {
              gp.irows_imag[i, n] = (float)gp.proc_buffer[2 * (i + q_ind.SI / 2) + 1];
            }

          }


          break;
        // Here both the source and the target index run backwards, which cancels out: with j = SI
        // − 1 − i, rows_real[j] gets buffer[2j] and irows_real[j] gets buffer[2j + 1]. So the
        // first SI of the 2 × SI transformed points are copied in order, with no half swap.
        case 1:
        case 2:
          if (quad == 0)
          { //for 1st channel store imaginary to irow
            for (i = 0; i < q_ind.SI; i++)
            {
              gp.rows_real[q_ind.SI - 1 - i, n] = (float)gp.proc_buffer[2 * q_ind.SI - 1 - (2 * i + 1)];
              gp.irows_real[q_ind.SI - 1 - i, n] = (float)gp.proc_buffer[2 * q_ind.SI - 1 - 2 * i];
            }

          }
          else if (quad == 1)
          {//for 2nd channel store imaginary to irow
            for (i = 0; i < q_ind.SI; i++)
            {
              gp.rows_imag[q_ind.SI - 1 - i, n] = (float)gp.proc_buffer[2 * q_ind.SI - 1 - (2 * i + 1)];
              gp.irows_imag[q_ind.SI - 1 - i, n] = (float)gp.proc_buffer[2 * q_ind.SI - 1 - 2 * i];
            }
          }

          break;
      }


    }

    /// <summary>
    /// theta grows linearly across the row: PHC0 = 10, PHC1 = 90 and SI = 1024 give 10 + 0.5 × 90 =
    /// 55 degrees at i = 512. Each point (x, y) is multiplied by e^{iθ}. The irows pair is rotated
    /// too, but only if both irows arrays exist.
    /// </summary>
    public static void do_pk_2D_f2(int n, global_par gp, data_par p, data_par q)
    {
      int i = 0;
      double theta; double x; double y;

      for (; i < q.SI; i++)
      {
        theta = (Math.PI / 180.0) * (p.PHC0 + ((double)i / (double)q.SI) * p.PHC1);

        x = gp.rows_real[n, i];
        y = gp.rows_imag[n, i];
        gp.rows_real[n, i] = (float)(x * Math.Cos(theta) - y * Math.Sin(theta));
        gp.rows_imag[n, i] = (float)(y * Math.Cos(theta) + x * Math.Sin(theta));

      }

      if ((gp.irows_real == null) || (gp.irows_imag == null)) return;

      i = 0;
      for (; i < q.SI; i++)
      {

        theta = (Math.PI / 180.0) * (p.PHC0 + ((double)i / (double)q.SI) * p.PHC1);
        x = gp.irows_real[n, i];
        y = gp.irows_imag[n, i];
        gp.irows_real[n, i] = (float)(x * Math.Cos(theta) - y * Math.Sin(theta));
        gp.irows_imag[n, i] = (float)(y * Math.Cos(theta) + x * Math.Sin(theta));
      }

    }

    /// <summary>
    /// Same rotation down column n, using p_ind's constants. quad 0 pairs rows_real with
    /// irows_real, quad 1 pairs rows_imag with irows_imag, and other values change nothing.
    /// </summary>
    public static void do_pk_2D_f1(int n, int quad, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i;
      double theta;
      double x; double y;

      if (quad == 0)
      { // 1st channel of F1

        i = 0;
        for (; i < q_ind.SI; i++)
        {
          theta = (Math.PI / 180.0) * (p_ind.PHC0 + ((double)i / (double)q_ind.SI) * p_ind.PHC1);

          x = gp.rows_real[i, n];
          y = gp.irows_real[i, n];
          gp.rows_real[i, n] = (float)(x * Math.Cos(theta) - y * Math.Sin(theta));
          gp.irows_real[i, n] = (float)(y * Math.Cos(theta) + x * Math.Sin(theta));
        }

      }
      else if (quad == 1)
      { // PHASE MIX SIGNAL FROM OTHER CHANEL WITH LL

        i = 0;
        for (; i < q_ind.SI; i++)
        {

          theta = (Math.PI / 180.0) * (p_ind.PHC0 + ((double)i / (double)q_ind.SI) * p_ind.PHC1);

          x = gp.rows_imag[i, n];
          y = gp.irows_imag[i, n];
          gp.rows_imag[i, n] = (float)(x * Math.Cos(theta) - y * Math.Sin(theta));
          gp.irows_imag[i, n] = (float)(y * Math.Cos(theta) + x * Math.Sin(theta));
        }

      }

    }

    /// <summary>
    /// Only rows_real receives the magnitude, so (3, 4) becomes 5. rows_imag keeps its old values.
    /// </summary>
    public static void do_mc_2D_f2(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      double x; double y;
      if ((gp.rows_real == null) || (gp.rows_imag == null)) return;
      for (int i = 0; i < q.SI; i++)
      {
        x = gp.rows_real[n, i]; y = gp.rows_imag[n, i];
        gp.rows_real[n, i] = (float)Math.Sqrt(x * x + y * y);
      }
    }

    /// <summary>
    /// The magnitude is taken from rows_real and irows_real and written to rows_real; the imag
    /// arrays are not read.
    /// </summary>
    public static void do_mc_2D_ind(int n, global_par gp, data_par p, data_par q,
                                    data_par p_ind, data_par q_ind)
    {
      double x; double y;
      if ((gp.irows_real == null) || (gp.rows_real == null)) return;
      for (int i = 0; i < q_ind.SI; i++)
      {
        x = gp.rows_real[i, n]; y = gp.irows_real[i, n];
        gp.rows_real[i, n] = (float)Math.Sqrt(x * x + y * y);
      }
    }

    /// <summary>
    /// The power is divided by 100000, so (300, 400) gives 250000 / 100000 = 2.5 in rows_real.
    /// </summary>
    public static void do_ps_2D_f2(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      double x; double y;
      if ((gp.rows_real == null) || (gp.rows_imag == null)) return;
      for (int i = 0; i < q.SI; i++)
      {
        x = gp.rows_real[n, i]; y = gp.rows_imag[n, i];
        gp.rows_real[n, i] = (float)((x * x + y * y) / 100000);
      }
    }

    /// <summary>
    /// Same scaled power down column n, from rows_real and irows_real.
    /// </summary>
    public static void do_ps_2D_f1(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      double x; double y;
      if ((gp.rows_real == null) || (gp.irows_real == null)) return;
      for (int i = 0; i < q_ind.SI; i++)
      {
        x = gp.rows_real[i, n]; y = gp.irows_real[i, n];
        gp.rows_real[i, n] = (float)((x * x + y * y) / 100000);
      }
    }

    /// <summary>
    /// The copy makes every output read original neighbours, not already-smoothed ones. The 3×3
    /// weights (0.5 centre, 0.0625 for each of eight neighbours) sum to 1. A lone 16 among zeros
    /// becomes 8. The first and last rows and columns are left unchanged.
    /// </summary>
    public static void smooth_2D(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i, j;

      float[,] temp = new float[q_ind.SI, q.SI];
      for (i = 0; i < q_ind.SI; i++)
        for (j = 0; j < q.SI; j++)
        {
          temp[i, j] = gp.rows_real[i, j];
        }

      for (i = 1; i < q_ind.SI - 1; i++)
        for (j = 1; j < q.SI - 1; j++)
        {
          gp.rows_real[i, j] = (float)(0.5 * temp[i, j] + 0.0625 * temp[i + 1, j] + 0.0625 * temp[i - 1, j] +
                                        0.0625 * temp[i, j + 1] + 0.0625 * temp[i, j - 1] + 0.0625 * temp[i + 1, j + 1] +
                                        0.0625 * temp[i - 1, j - 1] + 0.0625 * temp[i + 1, j - 1] + 0.0625 * temp[i - 1, j + 1]);
        }
    }

    /// <summary>
    /// Visits the lower triangle of the leading q_ind.SI by q_ind.SI block and sets both elements
    /// of each mirrored pair to one value. Mode 0 takes the smaller value (5 and 3 give 3). Mode 1
    /// takes the value of smaller magnitude: with [i,j] = 5 and [j,i] = −3 both become −3, and ties
    /// keep [j,i]. Other modes do nothing.
    /// </summary>
    public static void sym_2D(int mode, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {
      int i, j;

      if (mode == 0)
      {
        for (i = 0; i < q_ind.SI; i++)
          for (j = 0; j < i; j++)
          {
            if (gp.rows_real[i, j] < gp.rows_real[j, i])
              gp.rows_real[j, i] = gp.rows_real[i, j];
            else
              gp.rows_real[i, j] = gp.rows_real[j, i];

          }
      }
      else if (mode == 1)
      {
        for (i = 0; i < q_ind.SI; i++)
          for (j = 0; j < i; j++)
          {
            if ((Math.Abs(gp.rows_real[i, j]) < Math.Abs(gp.rows_real[j, i])))
              gp.rows_real[j, i] = gp.rows_real[i, j];
            else
              gp.rows_real[i, j] = gp.rows_real[j, i];
          }
      }

    }

    /// <summary>
    /// A reduced proc_rows that adds a row-dependent linear phase. It reports a load error in a
    /// message box and returns −1, otherwise 1. It has no progress events, fp/bias, filter or
    /// circular shift, and it does not set gp.dimensions_processed.
    /// </summary>
    public static int proc_rows_shear(global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {

      int i;
      // The loop overwrites p.PHC0 and p.PHC1 with shear values, so the user's constants are kept
      // here. They are restored before each row's normal phasing and again after the loop.
      double ph1_i = (double)p.PHC0;
      double ph1_f = (double)p.PHC1;

      util.free_proc(gp);
      util_2D.free_rows(true, true, true, true, gp);

      util_2D.alloc_rows(p_ind.SI, p.SI, gp, q, q_ind);
      if (q.aq_mode == 0 || q.aq_mode == 2 || q.aq_mode == 3)
      {
        util.alloc_proc_buffer(2 * q.SI, gp);
      }
      else if (q.aq_mode == 1)
      {
        util.alloc_proc_buffer(4 * q.SI, gp);
      }

      for (i = 0; ((i < q_ind.TD) && (i < q_ind.SI)); i++)
      {

        SW_main.current_row = i + 1;

        if (!util_2D.load_fid_2D_dir(i, gp, p, q))
        {
          MessageBox.Show("proc_rows(): cannot load block # " + i, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return (-1);  //error
        }

        if (q.lp == 4 || q.lp == 3)
          lp.do_back_lp_f2(gp, p, q);

        window_2D(2, gp, p, q, p_ind, q_ind);

        q.WDW = p.WDW;

        Fft.do_fft(gp.proc_buffer, gp.td_eff, q.SI, q.aq_mode);

        post_proc_2D_f2(i, gp, p, q, p_ind, q_ind);

        p.PHC0 = ph1_i; p.PHC1 = ph1_f;
        phase_2D_f2(i, gp, p, q, p_ind, q_ind);

        // i / 2 is integer division, so rows come in pairs with the same shear. With
        // mq_shear_angle = 10 and i = 5 this gives PHC0 = −10 and PHC1 = 20. This phase is applied
        // on top of any phasing done by phase_2D_f2.
        p.PHC0 = i / 2 * p.mq_shear_angle / -2.0; p.PHC1 = i / 2 * p.mq_shear_angle;
        Proc_2D.do_pk_2D_f2(i, gp, p, q);

      } // end of proc_rows for loop and calculations

      p.PHC0 = ph1_i; p.PHC1 = ph1_f;

      q.WDW = p.WDW;
      q.PH_mod = p.PH_mod;
      q.WDW = p.WDW;
      q.PH_mod = p.PH_mod;

      util.free_proc_buffer(gp);
      return (1);

    }

    /// <summary>
    /// Recomputes row n's imaginary values from its real values alone. It undoes the half swap into
    /// the real slots and zeroes the imaginary slots, then inverse-transforms. It then clears the
    /// second half of the time data and halves the first point, transforms forward, and stores the
    /// result with the half swap. The same is then done from irows_real into irows_real and
    /// irows_imag, so both irows arrays must be allocated, and proc_buffer must hold at least 2 ×
    /// SI doubles.
    /// </summary>
    public static void do_ht_2D_f2(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {

      int i;

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.proc_buffer[2 * (i - q.SI / 2)] = gp.rows_real[n, i];
      }
      for (i = 0; i < q.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q.SI / 2)] = gp.rows_real[n, i];
      }

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.proc_buffer[2 * (i - q.SI / 2) + 1] = 0.0;
      }

      for (i = 0; i < q.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q.SI / 2) + 1] = 0.0;
      }

      Fft.fft(gp.proc_buffer, q.SI, -1);

      // Zeroes indices SI to 2·SI − 1, which are complex points SI/2 to SI − 1, the second half of
      // the time data.
      for (i = q.SI; i < 2 * q.SI; i++)
      {
        gp.proc_buffer[i] = 0.0;
      }

      gp.proc_buffer[0] = 0.5 * gp.proc_buffer[0];
      gp.proc_buffer[1] = 0.5 * gp.proc_buffer[1];

      Fft.fft(gp.proc_buffer, q.SI, 1);

      for (i = q.SI / 2; i < q.SI; i++)
      {
        // Results are divided by SI/2, for example by 512 when SI = 1024.
        gp.rows_real[n, i] = (float)(gp.proc_buffer[2 * (i - q.SI / 2)] / (q.SI / 2.0));
      }
      for (i = 0; i < q.SI / 2; i++)
      {
        gp.rows_real[n, i] = (float)(gp.proc_buffer[2 * (i + q.SI / 2)] / (q.SI / 2.0));
      }

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.rows_imag[n, i] = (float)(gp.proc_buffer[2 * (i - q.SI / 2) + 1] / (q.SI / 2.0));
      }

      for (i = 0; i < q.SI / 2; i++)
      {
        gp.rows_imag[n, i] = (float)(gp.proc_buffer[2 * (i + q.SI / 2) + 1] / (q.SI / 2.0));
      }

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.proc_buffer[2 * (i - q.SI / 2)] = gp.irows_real[n, i];
      }
      for (i = 0; i < q.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q.SI / 2)] = gp.irows_real[n, i];
      }

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.proc_buffer[2 * (i - q.SI / 2) + 1] = 0.0;
      }

      for (i = 0; i < q.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q.SI / 2) + 1] = 0.0;
      }

      Fft.fft(gp.proc_buffer, q.SI, -1);

      for (i = q.SI; i < 2 * q.SI; i++)
      {
        gp.proc_buffer[i] = 0.0;
      }

      gp.proc_buffer[0] = 0.5 * gp.proc_buffer[0];
      gp.proc_buffer[1] = 0.5 * gp.proc_buffer[1];

      Fft.fft(gp.proc_buffer, q.SI, 1);

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.irows_real[n, i] = (float)(gp.proc_buffer[2 * (i - q.SI / 2)] / (q.SI / 2.0));
      }
      for (i = 0; i < q.SI / 2; i++)
      {
        gp.irows_real[n, i] = (float)(gp.proc_buffer[2 * (i + q.SI / 2)] / (q.SI / 2.0));
      }

      for (i = q.SI / 2; i < q.SI; i++)
      {
        gp.irows_imag[n, i] = (float)(gp.proc_buffer[2 * (i - q.SI / 2) + 1] / (q.SI / 2.0));
      }

      for (i = 0; i < q.SI / 2; i++)
      {
        gp.irows_imag[n, i] = (float)(gp.proc_buffer[2 * (i + q.SI / 2) + 1] / (q.SI / 2.0));
      }


    }

    /// <summary>
    /// Same recomputation down column n. rows_real yields new rows_real and irows_real, and
    /// rows_imag yields new rows_imag and irows_imag, so both row pairs must be allocated.
    /// </summary>
    public static void do_ht_2D_f1(int n, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
    {

      int i;

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.proc_buffer[2 * (i - q_ind.SI / 2)] = gp.rows_real[i, n];
      }
      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q_ind.SI / 2)] = gp.rows_real[i, n];
      }

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.proc_buffer[2 * (i - q_ind.SI / 2) + 1] = 0.0;
      }

      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q_ind.SI / 2) + 1] = 0.0;
      }

      Fft.fft(gp.proc_buffer, q_ind.SI, -1);

      for (i = q_ind.SI; i < 2 * q_ind.SI; i++)
      {
        gp.proc_buffer[i] = 0.0;
      }

      gp.proc_buffer[0] = 0.5 * gp.proc_buffer[0];
      gp.proc_buffer[1] = 0.5 * gp.proc_buffer[1];

      Fft.fft(gp.proc_buffer, q_ind.SI, 1);

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.rows_real[i, n] = (float)(gp.proc_buffer[2 * (i - q_ind.SI / 2)] / (q_ind.SI / 2.0));
      }
      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.rows_real[i, n] = (float)(gp.proc_buffer[2 * (i + q_ind.SI / 2)] / (q_ind.SI / 2.0));
      }

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.irows_real[i, n] = (float)(gp.proc_buffer[2 * (i - q_ind.SI / 2) + 1] / (q_ind.SI / 2.0));
      }

      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.irows_real[i, n] = (float)(gp.proc_buffer[2 * (i + q_ind.SI / 2) + 1] / (q_ind.SI / 2.0));
      }

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.proc_buffer[2 * (i - q_ind.SI / 2)] = gp.rows_imag[i, n];
      }
      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q_ind.SI / 2)] = gp.rows_imag[i, n];
      }

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.proc_buffer[2 * (i - q_ind.SI / 2) + 1] = 0.0;
      }

      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.proc_buffer[2 * (i + q_ind.SI / 2) + 1] = 0.0;
      }

      Fft.fft(gp.proc_buffer, q_ind.SI, -1);

      for (i = q_ind.SI; i < 2 * q_ind.SI; i++)
      {
        gp.proc_buffer[i] = 0.0;
      }

      gp.proc_buffer[0] = 0.5 * gp.proc_buffer[0];
      gp.proc_buffer[1] = 0.5 * gp.proc_buffer[1];

      Fft.fft(gp.proc_buffer, q_ind.SI, 1);

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.rows_imag[i, n] = (float)(gp.proc_buffer[2 * (i - q_ind.SI / 2)] / (q_ind.SI / 2.0));
      }
      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.rows_imag[i, n] = (float)(gp.proc_buffer[2 * (i + q_ind.SI / 2)] / (q_ind.SI / 2.0));
      }

      for (i = q_ind.SI / 2; i < q_ind.SI; i++)
      {
        gp.irows_imag[i, n] = (float)(gp.proc_buffer[2 * (i - q_ind.SI / 2) + 1] / (q_ind.SI / 2.0));
      }

      for (i = 0; i < q_ind.SI / 2; i++)
      {
        gp.irows_imag[i, n] = (float)(gp.proc_buffer[2 * (i + q_ind.SI / 2) + 1] / (q_ind.SI / 2.0));
      }


    }
  }
}
