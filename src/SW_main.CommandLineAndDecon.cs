/*
 * Runs a typed command line and handles the peak-deconvolution dialog for the main form.
 * command_event splits the text in command_line into words and, according to the word count,
 * either calls the same handler a menu item or button uses or parses a value into p, p_f1 or gp.
 * The deconvolution handlers each take the DeconDialog as sender and change one entry of
 * gp.decon_peaks by its 1-based dlg.index. Most of them then follow the same steps:
 * DeconUtil.genspec(gp, q), then calc_max from gp.calc_array, then the rms shown in the dialog,
 * then DrawingPanel.Invalidate. list and dump write text files into q.data_folder, and dump also
 * writes one file for each trace built by stack.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace SpinWorks
{
   public partial class SW_main : System.Windows.Forms.Form
   {
      /// <summary>
      /// Does nothing unless q.data_type is 0. Then it branches on the word count: one word calls a
      /// handler, and two words set a value. Three words match a branch that does nothing, and four
      /// or more are ignored. Matching uses Equals, so it is case-sensitive, and "PHC0" works only
      /// in that exact capitalisation.
      /// </summary>
      void command_event (object sender, EventArgs e)
      {
         if (q.data_type != 0)
         {
            return;
         }

         char[] ch_arr = {' ', '='};
         // Splitting on both ' ' and '=' with RemoveEmptyEntries makes "lb=0.3", "lb 0.3" and "lb
         // = 0.3" all come out as the two words "lb" and "0.3".
         string[] args = command_line.Split (ch_arr, System.StringSplitOptions.RemoveEmptyEntries);

         if (args.Length == 0)
         {
            return;
         }
         // A single word passes the original sender and e straight on to the handler, so a command
         // behaves exactly like the matching menu click or button press.
         if (args.Length == 1)
         {
            if (args[0].Equals ("open"))
            {
               MenuFileOpen_Click (sender, e);
            }

            else if (args[0].Equals ("ft") ) //fourier transform
            {
               MenuProcessingFT_Click (sender, e);
            }

            else if (args[0].Equals ("ef") )  //exponential function
            {
               MenuProcessingWFT_Click (sender, e);
            }
            
            else if (args[0].Equals ("efp") || args[0].Equals ("wft") ) //exponential function and phase
            {
               MenuProcessingWFTPH_Click (sender, e);
            }

            else if (args[0].Equals ("process") || args[0].Equals ("proc"))
            {
               ProcessButton_Click (sender, e);
            }

            else if (args[0].Equals ("pk") || args[0].Equals ("phase") )
            {
               SoftButton3_Click (sender, e);
            }

            else if (args[0].Equals ("pk_f1") || args[0].Equals ("phase_f1") )
            {
               SoftButton4_Click (sender, e);
            }

            else if (args[0].Equals ("abs") ) //absolute value spectra
            {
               MenuProcessingABS_LS_Click (sender, e);
            }

            else if (args[0].Equals ("fabs") ) //full spectrum absolute value spectra
            {
               MenuProcessingFABS_Click (sender, e);
            }

            else if (args[0].Equals ("rev") )
            {
               MenuProcessingReverse1D_Click (sender, e);
            }

            else if (args[0].Equals ("hw") )  //hogwash
            {
               MenuProcessingHOGWASH_Click (sender, e);
            }

            else if (args[0].Equals ("sim") ) //NUMMRIT simulation
            {
               MenuSimulationRunNUMMRIT_Click (sender, e);
            }

            else if (args[0].Equals ("dnmr") )
            {
               MenuSimulationRunDNMR3_Click (sender, e);
            }

            else if (args[0].Equals ("mexico") )
            {
               MenuSimulationRunMexico_Click (sender, e);
            }

            else if (args[0].Equals ("edp") || args[0].Equals ("edproc") )
            {
               MenuEditProcessingParameters_Click (sender, e);
            }
            else if (args[0].Equals ("edplot") )
            {
               MenuEditPlotOptions_Click (sender, e);
            }
            else if (args[0].Equals ("edtitle") || args[0].Equals ("setti") )
            {
               MenuEditPlotTitle_Click (sender, e);
            }
            else if (args[0].Equals ("edshifts") )
            {
               MenuSpinSystemEditShifts_Click (sender, e);
            }
            else if (args[0].Equals ("edj") )
            {
               MenuSpinSystemEditJ_Click (sender, e);
            }
            else if (args[0].Equals ("edd") )
            {
               MenuSpinSystemEditD_Click (sender, e);
            }
            else if (args[0].Equals ("edsim") )
            {
               MenuSpinSystemEditOptions_Click (sender, e);
            }
            else
            {
               // Any word that matches none of the branches ends up here. Refresh repaints the
               // status strip at once instead of waiting for the message loop.
               StatusStripLabel2.Text = "Unknown Command";
               StatusStrip.Refresh ();
            }
         } 
         else if (args.Length == 2)
         {
            // Two words mean a name and a value. Each value is parsed with num_format, and a parse
            // failure shows the exception text and leaves the parameter as it was. These branches
            // only store the value and do no reprocessing; only vs, floor and range repaint.
            if (args[0].Equals ("size") || args[0].Equals ("si") || args[0].Equals ("fn") )
            {
               try
               {
                  // Convert.ToInt32 throws on text that is not an integer or does not fit in an
                  // int, so p.SI is assigned only when parsing succeeds.
                  p.SI = Convert.ToInt32 (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }
            else if (args[0].Equals ("lb") )
            {
               try
               {
                  p.LB = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }

            else if (args[0].Equals ("gf") )
            {
               try
               {
                  p.GB = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }

            else if (args[0].Equals ("ph0") || args[0].Equals ("phase0") || args[0].Equals ("PHC0") )
            {
               try
               {
                  p.PHC0 = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }

            else if (args[0].Equals ("ph1") || args[0].Equals ("phase1") || args[0].Equals ("PHC1") )
            {
               try
               {
                  p.PHC1 = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }
            else if (args[0].Equals ("ph0_f1") || args[0].Equals ("phase0_f1") || args[0].Equals ("PHC0_f1") )
            {
               try
               {
                  p_f1.PHC0 = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }

            else if (args[0].Equals ("ph1_f1") || args[0].Equals ("phase1_f1") || args[0].Equals ("PHC1_f1") )
            {
               try
               {
                  p_f1.PHC1 = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
            }

            else if (args[0].Equals ("vscale") || args[0].Equals ("vs") )
            {
               try
               {
                  // The typed number is divided by 10000, so "vs 5000" gives expt_scale 0.5.
                  // Invalidate sits outside the try block, so the panel repaints even when parsing
                  // failed.
                  gp.expt_scale = Convert.ToDouble (args[1], num_format) / 10000.0;
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
               }
               DrawingPanel.Invalidate ();
            }

            else if (args[0].Equals ("floor") )
            {
               // Unlike vs, a parse failure returns before anything is rescaled. On success the
               // same value goes to both the floor and the ceiling rescale, and new_2D_view is set
               // before the repaint.
               double floor_val = 1.0;
               try
               {
                  floor_val = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
                  return;
               }
               util_2D.rescale_floor_2D (floor_val, gp);
               util_2D.rescale_ceiling_2D (floor_val, gp);

               gp.new_2D_view = true;
               DrawingPanel.Invalidate ();
            }

            else if (args[0].Equals ("range") )
            {
               // range passes its value only to the ceiling rescale and leaves the floor alone.
               double range_val = 1.0;
               try
               {
                  range_val = Convert.ToDouble (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
                  return;
               }
               util_2D.rescale_ceiling_2D (range_val, gp);
               gp.new_2D_view = true;
               DrawingPanel.Invalidate ();
            }

            else if (args[0].Equals ("re") || args[0].Equals ("read"))
            {
               if (q.data_type != 0)
               {
                  return;
               }
               // The default of 1 is never used when parsing fails, because that path returns
               // first. "re 3" calls load_new_exno(3).
               int num = 1;
               try
               {
                  num = Convert.ToInt32 (args[1], num_format);
               }
               catch (Exception ex)
               {
                  MessageBox.Show (ex.Message);
                  return;
               }
               
               load_new_exno (num);
            }
            else
            {
               StatusStripLabel2.Text = "Unknown Command";
               StatusStrip.Refresh ();
            }
         }
         else if (args.Length == 3)
         {

         }
      }//command_event

      //+ ============================   deconvolution functions  ============================

      void index_changed (object sender, EventArgs e)
      {
         // The sender must be a DeconDialog, or the cast throws. An index outside 1..n_decon_peaks
         // returns without changing the text fields. The frequency is shown as the stored value
         // divided by q.SF, the same conversion list uses for its ppm column.
         DeconDialog dlg = (DeconDialog) sender;
         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            return;
         }
         
         dlg.frequency = string.Format (num_format, "{0:F3}", gp.decon_peaks[dlg.index - 1].freq / q.SF);
         dlg.amplitude = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].intensity);
         dlg.width = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].width);
         dlg.gauss = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].gauss);
      }

      /// <summary>
      /// The nudge is 1/400 of the displayed window width, so freq1 4000 and freq2 0 move the peak
      /// by 10. calc_max and rms are computed after genspec so that they reflect the changed peak.
      /// </summary>
      void frequency_plus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
    
         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (String.Format (num_format, "peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }
       
         gp.decon_peaks[dlg.index - 1].freq += (gp.freq1 - gp.freq2) / 400.0;
         dlg.frequency = string.Format (num_format, "{0:F3}", gp.decon_peaks[dlg.index - 1].freq / q.SF);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Subtracts the same 1/400-of-window step that frequency_plus adds, so one press of each
      /// puts the peak back where it was.
      /// </summary>
      void frequency_minus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }
       
         gp.decon_peaks[dlg.index - 1].freq -= (gp.freq1 - gp.freq2) / 400.0;
         dlg.frequency = string.Format (num_format, "{0:F3}", gp.decon_peaks[dlg.index - 1].freq / q.SF);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// The search step passed to optimize_freq is 1/200 of the window, twice the manual nudge: a
      /// 4000-wide window gives a step of 20. The frequency text is refreshed after genspec, from
      /// the optimized peak.
      /// </summary>
      void frequency_opt (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
         DeconUtil.optimize_freq (dlg.index - 1, 20, gp.freq1, gp.freq2, 
            (gp.freq1 - gp.freq2) / 200.0, gp, q);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.frequency = string.Format (num_format, "{0:F3}", gp.decon_peaks[dlg.index - 1].freq / q.SF);
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Multiplies the intensity by 1.02, and amplitude_minus divides by 1.02, so 100 becomes 102
      /// and then returns to 100, apart from rounding.
      /// </summary>
      void amplitude_plus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }
       
         gp.decon_peaks[dlg.index - 1].intensity *= 1.02;
         dlg.amplitude = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].intensity);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Reverses amplitude_plus by dividing by the same factor, so repeated presses shrink the
      /// amplitude geometrically and never reach zero or turn negative.
      /// </summary>
      void amplitude_minus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }

         gp.decon_peaks[dlg.index - 1].intensity /= 1.02;
         dlg.amplitude = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].intensity);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// The step passed to optimize_amp is a tenth of the peak's current intensity, so an
      /// intensity of 50 gives a step of 5. The step therefore shrinks or grows with the peak.
      /// </summary>
      void amplitude_opt (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
         DeconUtil.optimize_amp (dlg.index - 1, 20, gp.freq1, gp.freq2, 
            gp.decon_peaks[dlg.index - 1].intensity / 10.0, gp, q);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         dlg.amplitude = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].intensity);
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Widens the peak by 5% per press: a width of 2.00 becomes 2.10, and width_minus divides by
      /// the same 1.05.
      /// </summary>
      void width_plus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }

         gp.decon_peaks[dlg.index - 1].width *= 1.05;
         dlg.width = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].width);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Divides the width by 1.05, the exact inverse of width_plus, so the width stays positive
      /// however often it is pressed.
      /// </summary>
      void width_minus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }

         gp.decon_peaks[dlg.index - 1].width /= 1.05;
         dlg.width = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].width);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }
      
      /// <summary>
      /// As in amplitude_opt, the search step is a tenth of the current width, so a width of 3.0
      /// gives a step of 0.3.
      /// </summary>
      void width_opt (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
         DeconUtil.optimize_width (dlg.index - 1, 20, gp.freq1, gp.freq2, 
            gp.decon_peaks[dlg.index - 1].width / 10.0, gp, q);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         dlg.width = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].width);
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Adds 5 per press but refuses once the value is already at least 100. The check comes
      /// before the add, so a typed 97 becomes 102, while a start at 0 reaches exactly 100 after 20
      /// presses.
      /// </summary>
      void gauss_plus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }
         if (gp.decon_peaks[dlg.index - 1].gauss >= 100.0)
         {
            return;
         }

         gp.decon_peaks[dlg.index - 1].gauss += 5.0;
         dlg.gauss = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].gauss);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Subtracts 5 unless the value is already at or below 0. As with gauss_plus the check comes
      /// first, so 3 becomes -2.
      /// </summary>
      void gauss_minus (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;

         if ((dlg.index < 1) || (dlg.index > gp.n_decon_peaks))
         {
            MessageBox.Show (string.Format ("peak index out of range (1 - {0:F0})", gp.n_decon_peaks));
            return;
         }
         if (gp.decon_peaks[dlg.index - 1].gauss <= 0.0)
         {
            return;
         }

         gp.decon_peaks[dlg.index - 1].gauss -= 5.0;
         dlg.gauss = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].gauss);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Unlike the other optimize buttons, this one uses a fixed step of 10.0 rather than one
      /// derived from the peak or the window.
      /// </summary>
      void gauss_opt (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
         DeconUtil.optimize_gauss (dlg.index - 1, 20, gp.freq1, gp.freq2, 10.0, gp, q);
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         dlg.gauss = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].gauss);
         DrawingPanel.Invalidate ();
      }
      
      /// <summary>
      /// Copies all four text fields into the selected peak, in this order: frequency, amplitude,
      /// width, gauss. The frequency text is multiplied by q.SF, reversing the division used for
      /// display.
      /// </summary>
      void apply (object sender, EventArgs e)
      {
         if (gp.log_on)
         {
            util.log_error ("Decon. dialog   Apply pressed");
         }
         DeconDialog dlg = (DeconDialog) sender;

         // Each field has its own try block, and a failure returns at once. For example, a bad
         // width leaves the new frequency and amplitude already stored, with no genspec and no
         // repaint.
         try
         {
            gp.decon_peaks[dlg.index - 1].freq = Convert.ToDouble (dlg.frequency, num_format) * q.SF;
         }
         catch (Exception ex)
         {
            util.show_and_log ("Error converting frequency value", ex.Message);
            return;
         }
         try
         {
            gp.decon_peaks[dlg.index - 1].intensity = Convert.ToDouble (dlg.amplitude, num_format);
         }
         catch (Exception ex)
         {
            util.show_and_log ("Error converting amplitude value", ex.Message);
            return;
         }
         try
         {
            gp.decon_peaks[dlg.index - 1].width = Convert.ToDouble (dlg.width, num_format);
         }
         catch (Exception ex)
         {
            util.show_and_log ("Error converting width value", ex.Message);
            return;
         }
         try
         {
            gp.decon_peaks[dlg.index - 1].gauss = Convert.ToDouble (dlg.gauss, num_format);
         }
         catch (Exception ex)
         {
            util.show_and_log ("Error converting gauss value", ex.Message);
            return;
         }
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      void close (object sender, EventArgs e)
      {
      }

      /// <summary>
      /// Optimizes every peak in turn. Each peak is finished before the next starts, so later peaks
      /// are fitted against the earlier, already adjusted ones. Gauss is not optimized here, and a
      /// parameter is optimized only when its *_iterate flag is set on that peak.
      /// </summary>
      void optimize (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
         Cursor = Cursors.WaitCursor;
         if (gp.log_on)
         {
            util.log_error ("Decon.  optimizing all peaks");
         }
         for (int i = 0; i < gp.n_decon_peaks; i++)
         {
            // Five passes with steps that shrink as j grows. For a 4000-wide window the frequency
            // step runs 20, 10, 6.67, 5 and 4. The amplitude and width steps divide the peak's
            // current value by 10j, read afresh on each pass.
            for (int j = 1; j <= 5; j++)
            {
               if (gp.decon_peaks[i].freq_iterate)
               {
                  DeconUtil.optimize_freq (i, 20, gp.freq1, gp.freq2, (gp.freq1 - gp.freq2) / (j * 200.0), gp, q);
               }
               if (gp.decon_peaks[i].intensity_iterate)
               {
                  DeconUtil.optimize_amp (i, 20, gp.freq1, gp.freq2, gp.decon_peaks[i].intensity / (j * 10.0), gp, q);
               }
               if (gp.decon_peaks[i].width_iterate)
               {
                  DeconUtil.optimize_width (i, 20, gp.freq1, gp.freq2, gp.decon_peaks[i].width / (j * 10.0), gp, q);
               }
            }
            // The rms is updated and logged after each peak, so the log shows how the fit improves
            // peak by peak.
            dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2,
                                                gp, q, false));
            if (gp.log_on)
            {
               util.log_error (string.Format ("   peak {0}  rms = {1}", i + 1, dlg.rms));
            }
         }
         // After all peaks, genspec is run and the dialog fields are reloaded for the peak
         // selected by dlg.index, whatever peak was optimized last.
         DeconUtil.genspec (gp, q);
         Cursor = Cursors.Default;
         dlg.frequency = string.Format (num_format, "{0:F3}", gp.decon_peaks[dlg.index - 1].freq / q.SF);
         dlg.amplitude = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].intensity);
         dlg.width = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].width);
         dlg.gauss = string.Format (num_format, "{0:F2}", gp.decon_peaks[dlg.index - 1].gauss);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Rebuilds the stacked traces from scratch by resetting n_traces to 0, then creating and
      /// filling one trace per peak. Each trace is created before genspec(i, gp, q) runs for it,
      /// and it takes its yscale from gp.calc_scale.
      /// </summary>
      void stack (object sender, EventArgs e)
      {
         DeconDialog dlg = (DeconDialog) sender;
         gp.n_traces = 0;
         if (gp.log_on)
         {
            util.log_error ("Decon. generating stacked traces");
         }
         for (int i = 0; i < gp.n_decon_peaks; i++)
         {
            gp.stack_trace[i] = new trace (gp, q);
            DeconUtil.genspec (i, gp, q);
            gp.stack_trace[i].yscale = gp.calc_scale;
            gp.n_traces++;
         }
         // This call is the overload without a peak index, run after the per-peak calls so that
         // calc_max and rms are taken from the full calc_array.
         DeconUtil.genspec (gp, q);
         gp.calc_max = Math.Abs (util.dscan (gp.calc_array, q.SI, 0, q.SI));
         dlg.rms = string.Format (num_format, "{0:F5}", util.rms_dev (gp.freq1, gp.freq2, gp, q, false));
         DrawingPanel.Invalidate ();
      }

      /// <summary>
      /// Writes the peak table to peaks.txt in data_folder, joined with sep, and then hands the
      /// file name to Process.Start so the system opens it. A failure to create the file shows an
      /// error, logs it and returns before anything is written.
      /// </summary>
      void list (object sender, EventArgs e)
      {
         string fn = String.Format ("{0}{1}peaks.txt", q.data_folder, sep);
         if (gp.log_on)
         {
            util.log_error ("Decon. listing to: " + fn);
         }
         StreamWriter sw;
         try
         {
            sw = new StreamWriter (fn);
         }
         catch (Exception ex)
         {
            MessageBox.Show (String.Format ("list_peaks():\n{0}\n{1}", ex.Message, fn), "SpinWorks 4",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
            util.log_error ("list_peaks: " + ex.Message + fn);
            return;
         }
         // The total includes every peak, including rows skipped below. Relative intensity is
         // intensity divided by this total, and area(rel) is relative intensity times width:
         // intensities 30 and 10 with widths 2 and 4 give 0.75 and 1.5, then 0.25 and 1.0.
         double total_intensities = 0.0;
         for (int i = 0; i < gp.n_decon_peaks; i++)
         {
            total_intensities += gp.decon_peaks[i].intensity;
         }
         sw.WriteLine (String.Format ("SpinWorks peak peak deconvolution list for:    {0}", q.data_folder));
         sw.WriteLine ();
         sw.WriteLine (string.Format (" #   freq.(Hz) freq.(ppm) int.(rel) int.(abs) width(Hz) %Gauss  area(rel)"));
         sw.WriteLine ();

         for (int i = 0; i < gp.n_decon_peaks; i++)
         {
            // Rows whose frequency is exactly 0, or at or below -1e9, are left out of the table,
            // but their intensities still count in total_intensities. Row numbers keep the peak's
            // position, so gaps show where rows were skipped.
            if ((gp.decon_peaks[i].freq != 0.0) && (gp.decon_peaks[i].freq > -1000000000.0))
            {
               sw.WriteLine (String.Format (num_format, "{0:00}   {1:######.00}   {2:#####.0000}    {3:F3}     {4:E3}   {5:F2}    {6:F0}    {7:F3}",
                     i + 1, gp.decon_peaks[i].freq, gp.decon_peaks[i].freq / q.SF,
                     gp.decon_peaks[i].intensity / total_intensities, gp.decon_peaks[i].intensity,
                     gp.decon_peaks[i].width, gp.decon_peaks[i].gauss, 
                     (gp.decon_peaks[i].intensity / total_intensities) * gp.decon_peaks[i].width));
            }
         }
         sw.Close ();
         try
         {
            Process.Start (fn);
         }
         catch (Exception ex)
         {
            MessageBox.Show (string.Format("{0} \n {1}", ex.Message, fn), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
            util.log_error ("list_peaks: starting editor: " + ex.Message + fn);
         }
      }
      
      /// <summary>
      /// Writes the calculated spectrum over the displayed window as two-column X,Y text, with Y
      /// divided by 1000. util.check_order(gp) runs before freq1 and freq2 are turned into point
      /// indices.
      /// </summary>
      void dump (object sender, EventArgs e)
      {
         util.check_order (gp);
         // A point index is (offset - frequency) / hzperpt. With offset 5000, hzperpt 0.5 and
         // freq1 4000, pmin is 2000. Both ends are then clamped to 0..SI-1.
         int pmin = (int) ((q.offset - gp.freq1) / q.hzperpt);
         int pmax = (int) ((q.offset - gp.freq2) / q.hzperpt);
         if (pmin < 0)
         {
            pmin = 0;
         }
         if (pmax >= q.SI)
         {
            pmax = q.SI - 1;
         }
         StreamWriter sw;
         try
         {
            sw = new StreamWriter (q.data_folder + "decon_peaks.txt");
         }
         catch (Exception ex)
         {
            util.show_and_log ("error opening  decon_peaks.txt ", ex.Message);
            return;
         }
         sw.WriteLine ("ti: {0}", gp.plot_title);
         // After the title line comes q.SFO1 with seven decimals, followed by the data points in
         // the loop.
         sw.WriteLine ("##frequency {0:F7}", q.SFO1);
         try
         {
            for (int i = pmin; i <= pmax; i++)
            {
               // axis_unit 1 writes X divided by q.SF with five decimals; any other value writes
               // the raw frequency with three decimals.
               if (gp.axis_unit == 1)
               {
                  sw.WriteLine ("{0:F5}  {1:F3}",
                      (q.offset - i * q.hzperpt) / q.SF, gp.calc_array[i] / 1000.0);
               }
               else
               {
                  sw.WriteLine ("{0:F3}  {1:F3}",
                      (q.offset - i * q.hzperpt), gp.calc_array[i] / 1000.0);
               }
            }
         }
         catch (Exception ex)
         {
            util.show_and_log ("error writing decon_peaks.txt ", ex.Message);
            return;
         }
         sw.Close ();
         // One file is written per stacked trace, numbered from 1, using the traces built by the
         // last stack call and the same point range and X units as the summed file. An open or
         // write failure stops the remaining files through break.
         for (int k = 0; k < gp.n_traces; k++)
         {
            StreamWriter sw2;
            try
            {
               sw2 = new StreamWriter (string.Format ("{0}decon_peak_{1}.txt", q.data_folder, k + 1));
            }
            catch (Exception ex)
            {
               util.show_and_log ("error opening  decon_peak_#.txt ", ex.Message);
               break;
            }
            try
            {
               for (int i = pmin; i <= pmax; i++)
               {
                  if (gp.axis_unit == 1)
                  {
                     sw2.WriteLine ("{0:F5}  {1:F3}",
                         (q.offset - i * q.hzperpt) / q.SF, gp.stack_trace[k].data[i] / 1000.0);
                  }
                  else
                  {
                     sw2.WriteLine ("{0:F3}  {1:F3}",
                         (q.offset - i * q.hzperpt), gp.stack_trace[k].data[i] / 1000.0);
                  }
               }

            }
            catch (Exception ex)
            {
               util.show_and_log ("error writing to:  decon_peak_#.txt ", ex.Message);
               break;
            }
            if (gp.log_on)
            {
               util.log_error ("Decon peak X,Y file(s) written");
            }
            sw2.Close ();
         }
      }
      
      /// <summary>
      /// Makes calc_scale equal to expt_scale and repaints. It uses the vertical scale that vs sets
      /// for the experimental data.
      /// </summary>
      void rescale (object sender, EventArgs e)
      {
         gp.calc_scale = gp.expt_scale;
         DrawingPanel.Invalidate ();
      }
   }//SW_main
}//SpinWorks
