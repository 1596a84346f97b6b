/*
 * Handles the Simulation menu and the soft buttons of the main form. It runs the external DNMR3
 * and MEXICO programs, builds a deconvolution spectrum, edits and copies peak lists, and phases or
 * magnitude-calculates 1D and 2D data. Both external runs follow one pattern: validate the spin
 * system, choose file paths in the data folder or the scratch folder, start cmd.exe with its
 * output redirected, poll the process up to sp.time_out times, then read the result into
 * gp.calc_array and rescale it. Every handler works on the form's shared objects gp, sp, p and q
 * and their F1 counterparts. Most handlers end by invalidating DrawingPanel so the plot is redrawn
 * from the updated state.
 */
namespace SpinWorks
{
   using System;
   using System.Collections;
   using System.Windows.Forms;
   using System.Drawing;
   using System.Drawing.Drawing2D;
   using System.IO;
   using System.Diagnostics;
   using System.Threading;

   public partial class SW_main : Form
   {
      /// <summary>
      /// Runs DNMR3 as a child process and loads its simulated spectrum. The checks run in order:
      /// calc mode, Temp folder, input validity, then module folder. Any failure shows a message
      /// and returns before the process is started.
      /// </summary>
      private void MenuSimulationRunDNMR3_Click(Object sender, EventArgs e)
      {
         // calc_mode 1 is the only mode either external program accepts; the MEXICO handler opens
         // with the same guard.
         if(sp.calc_mode != 1)
         {
            util.show_and_log("Must be in DNMR/MEXICO mode (Spin System Menu)");
            return;
         }

         string localdata, datafile, cmdpath;
         int j, i;
         DirectoryInfo info;
        
         // A relative path, resolved against the current working directory rather than the module
         // or data folder.
         info = new DirectoryInfo("Temp");

         if(!info.Exists) {
            util.show_and_log("C:\\Temp (or ~/Temp) doesn't exist, DNMR3 aborted");
            return;
         }
           if (info.Attributes == FileAttributes.ReadOnly) 
           {
               util.show_and_log("C:\\Temp seems to be Read Only\nDNMR3 simulation aborted");            
               return;
           }

         // error_exit collects every failing check instead of returning at the first one, so the
         // user sees all problems before the single return below.
         bool error_exit = false;
         if(sp.mu)
         {
            // Configuration 1 is skipped: only rows 2 to nconfig of sp.ie are checked, over
            // columns 1 to nmes, so these arrays are used with 1-based indices. Each zero entry
            // raises its own message.
            for(i = 2; i <= sp.nconfig; i++)
            {
               for(j = 1; j <= sp.nmes; j++)
               {
                  if (sp.ie[i,j] == 0) 
                  {
                     util.show_and_log($"DNMR3: Permutation vector error\n pvec[{i},{j}] cannot be 0");						
                     error_exit = true;
                  }
               }
            }
         }

         // 65536 points is the inclusive upper bound: q.SI = 65536 passes and 131072 is refused.
         if(q.SI > 65536) 
         {
            util.show_and_log("Sorry, DNMR3 is currently limited to a max. size of 64K", "reduce size or try MEXICO");
            error_exit = true;
         }

         if(sp.n_shifts == 0)
         {
            util.show_and_log("The number of shifts seems to be 0, have you defined a spin system?");
            error_exit = true;
         }

         if(error_exit) return;

         // With data loaded, the files go next to it in q.data_folder, joined with no separator
         // added. Without data they go to the scratch folder, with sep inserted.
         if (gp.data_array != null)
         {
            localdata = $"{q.data_folder}sim_out.txt";     
            datafile = $"{q.data_folder}dnmr.mch";
         }
         else
         {
            localdata = $"{gp.scratch_folder}{sep}sim_out.txt";
            datafile = $"{gp.scratch_folder}{sep}dnmr.mch";
         }
 
         DirectoryInfo mdir = new DirectoryInfo(gp.module_folder);
         if(!mdir.Exists)
         {
            util.show_and_log("External module folder "+gp.module_folder+" does not exist");
            return;
         }

         // The quotes stay part of cmdpath so that a module folder containing spaces stays one
         // token on the cmd.exe command line.
         cmdpath = $"\"{gp.module_folder}{sep}dnmr3.exe\"";
         if(gp.log_on) util.log_error("DNMR3 cmd: "+cmdpath);

         // cmd.exe runs the module so that the < and > redirections are applied by the shell: the
         // input comes from datafile and the console output goes to localdata. The quotes around
         // cmdpath and each file keep a folder with spaces as one token.
         string arguments = $"/c{cmdpath} <\"{datafile}\" >\"{localdata}\"";
         if(gp.log_on) util.log_error("DNMR3 args: "+arguments);

         // FileInfo.Delete does nothing when the file is absent, so this catch only reports errors
         // such as a locked file or denied access. The run continues either way.
         try
         {
            FileInfo deletefile = new FileInfo($"Temp{sep}dnmr.out");
            deletefile.Delete();
         }
         catch (Exception ex)
         {
            util.show_and_log("DNMR3: deleteing old sim: ", ex.Message);
         }

         this.Cursor = Cursors.WaitCursor;

         try
         {
            // Process.Start returns as soon as cmd.exe is launched; the loop below does the
            // waiting.
            var r = Process.Start(@"cmd.exe", arguments);

            // Polls every 100 ms, so the limit is about sp.time_out × 0.1 s; for example, time_out
            // = 300 gives roughly 30 s. On the last pass (m = time_out - 1), a process still
            // running after that sleep is killed. Kill can throw if the process exits in between,
            // and that exception is only reported. With time_out of 0 or less the loop body never
            // runs.
            for (int m = 0; m < sp.time_out; m++)
            {
               if (!r.HasExited)
               {
                  r.Refresh();
                  Thread.Sleep(100);
               }
               else
               {
                  break;
               }

               if (m >= (sp.time_out-1))
               {
                  util.show_and_log("DNMR3 simulation timeout");
                  try
                  {
                     r.Kill();
                  }
                  catch(Exception ex)
                  {
                     util.show_and_log(ex.Message);
                  }
               }
            }

            // Close releases the Process object's resources but does not stop the program, so only
            // the Kill above ends a run that is still going.
            r.Close();
         }
         catch(Exception f)
         {
            util.show_and_log("DNMR3 raised the following  exception:  ", f.Message);
            return;
         }

         // get_sim loads the result into the shared arrays. A return of zero or less counts as
         // failure, and the status bar and cursor are reset before returning.
         if(ss_util.get_sim("C:"+sep+"Temp"+sep+"dnmr.out", gp, sp, p, q) <= 0)
         {
            util.show_and_log("Cannot read DNMR3 output file\nPossibly C:\\Temp (or ~/Temp) folder doesn't exist???");
               StatusStripLabel2.Text = "DNMR Simulation Failed";
               StatusStripLabel1.Text = "Ready";
               StatusStrip.Refresh();
               this.Cursor = Cursors.Default;
            return;
         }

         // Vertical scale: the magnitude of the util.dscan result over the q.SI points, floored at
         // 100, is mapped to 80% of the panel height. Example: dscan gives -40 and dysize is 500,
         // so calc_max becomes 100 and calc_scale = 400 / 100 = 4.
         gp.calc_max = Math.Abs(util.dscan(gp.calc_array, q.SI, 0, q.SI));
         if(gp.calc_max < 100.0) 
            gp.calc_max = 100.0;
         gp.calc_scale = (gp.dysize * 0.8) / gp.calc_max;

         DrawingPanel.Invalidate();
         StatusStripLabel2.Text = "DNMR Simulation Complete";

         if(gp.log_on) 
            util.log_error("DNMR Simulation Complete");

         StatusStripLabel1.Text = "Ready";
         StatusStrip.Refresh();
         this.Cursor = Cursors.Default;
      }


      /// <summary>
      /// Runs MEXICO the same way as DNMR3, but passes its files as arguments and reads the result
      /// back from the mex_1r path. No Temp folder check and no size check is made here.
      /// </summary>
      private void MenuSimulationRunMexico_Click(Object sender, EventArgs e)
      {
         if(sp.calc_mode != 1)
         {
            util.show_and_log("Must be in DNMR/MEXICO mode (Spin System Menu)");
            return;
         }

         string datafile, outfile, localdata, localdata2, cmdpath;
         int j;

         bool error_exit = false;
         // MEXICO accepts only one spin per group and at most two configurations, and only row 2
         // of sp.ie is checked. The nconfig test sits inside the j loop, so its message repeats
         // once per j and never appears when nmes is 0.
         for(j = 1; j <= sp.nmes; j++)
         {
            if (sp.ie[2,j] == 0) 
            {
               util.show_and_log($"Permutation vector error\n ie[2][{j}] cannot be 0");						
               error_exit = true;
            }
            if (sp.nnmes[j] > 1) 
            {
               util.show_and_log("MEXICO does not currently handle groups of more than 1 spin, Please use DNMR", $"nnmes[{j}] = {sp.nnmes[j]}");						
               error_exit = true;
            }
            if (sp.nconfig > 2) 
            {
               util.show_and_log("MEXICO does not currently handle  more than 2 configurations, Please use DNMR");						 
               error_exit = true;
            }
         }

         // An undefined spin system stops the run here, as it does for DNMR3.
         if(sp.n_shifts == 0)
         {
            util.show_and_log("The number of shifts seems to be 0, have you defined a spin system");
            error_exit = true;
         }

         if(error_exit) return;

         // Four paths share one folder choice: the input file, the output file, the 1r file read
         // back, and the console capture.
         if (gp.data_array != null)
         {
            localdata = $"{q.data_folder}sim_out.txt";
            datafile = $"{q.data_folder}mexico.mch";
            outfile = $"{q.data_folder}mex_out.txt";
            localdata2 = $"{q.data_folder}mex_1r";
         }
         else
         {
            localdata = $"{gp.scratch_folder}{sep}sim_out.txt";
            datafile = $"{gp.scratch_folder}{sep}mexico.mch";
            outfile = $"{gp.scratch_folder}{sep}mex_out.txt";
            localdata2 = $"{gp.scratch_folder}{sep}mex_1r";
         }

         DirectoryInfo mdir = new DirectoryInfo(gp.module_folder);
         if(!mdir.Exists)
         {
            util.show_and_log("MEXICO: External module folder: "+gp.module_folder+" does not exist");
            return;
         }

         cmdpath = $"\"{gp.module_folder}{sep}mexico.exe\"";

         if(gp.log_on) util.log_error("MEXICO cmd: "+cmdpath);
         // Unlike DNMR3, the input, output and 1r paths are passed to the module as arguments;
         // only the console output is redirected by the shell into localdata.
         string arguments = $"/c{cmdpath} \"{datafile}\" \"{outfile}\" \"{localdata2}\" >\"{localdata}\"";
         if(gp.log_on) util.log_error("MEXICO args: "+arguments);

         // The old 1r file is deleted first so a failed run cannot leave a previous result for
         // get_1r to read below. An absent file is not an error for FileInfo.Delete.
         try
         {
            FileInfo deletefile = new FileInfo(localdata2);
            deletefile.Delete();
         }
         catch (Exception ex)
         {
            util.show_and_log("MEXICO: " + ex.Message);
         }

         this.Cursor = Cursors.WaitCursor;

         try
         {
            var r = Process.Start(@"cmd.exe", arguments);

            // Same polling and kill logic as the DNMR3 run: sp.time_out steps of 100 ms.
            for (int m = 0; m < sp.time_out; m++)
            {
               if (!r.HasExited)
               {
                  r.Refresh();
                  Thread.Sleep(100);
               }
               else
               {
                  break;
               }

               if (m >= (sp.time_out-1))
               {
                  util.show_and_log("MEXICO simulation timeout");
                  try
                  {
                     r.Kill();
                  }
                  catch(Exception ex)
                  {
                     util.show_and_log(ex.Message);
                  }
               }
            }

            r.Close();
         }
         catch(Exception f)
         {
            util.show_and_log("MEXICO  exception: ", f.Message);
            return;
         }

         // get_1r reads the file named by localdata2, and zero or less means failure. That failure
         // is logged whether or not gp.log_on is set.
         if(ss_util.get_1r(localdata2, gp, p, q) <= 0)
         {
            util.show_and_log("Cannot read MEXICO output file\nPossibly C:\\Temp (or ~/Temp)folder doesn't exist???");
               StatusStripLabel2.Text = "MEXICO Simulation Failed";
               util.log_error("MEXICO Simulation Failed");
               StatusStripLabel1.Text = "Ready";
               StatusStrip.Refresh();
               this.Cursor = Cursors.Default;
            return;
         }

         // Same scaling as after DNMR3: a floor of 100, drawn at 80% of dysize.
         gp.calc_max = Math.Abs(util.dscan(gp.calc_array, q.SI, 0, q.SI));
         if(gp.calc_max < 100.0) 
            gp.calc_max = 100.0;
         gp.calc_scale = (gp.dysize * 0.8) / gp.calc_max;

         DrawingPanel.Invalidate();
         StatusStripLabel2.Text = "Mexico Simulation Complete";

         if(gp.log_on) 
            util.log_error("Mexico Simulation Complete");

         StatusStripLabel1.Text = "Ready";
         StatusStrip.Refresh();
         this.Cursor = Cursors.Default;
      }

      /// <summary>
      /// Rebuilds the calculated spectrum for the deconvolution peak list. The calc buffers are
      /// freed and reallocated before DeconUtil.genspec writes into them.
      /// </summary>
      private void MenuSimulationRunDeconvolution_Click(Object sender, EventArgs e)
      {		
         this.Cursor = Cursors.WaitCursor;

         util.free_calc(gp);
         util.alloc_calc(gp, p, q);

         DeconUtil.genspec(gp, q);
         gp.calc_max = Math.Abs(util.dscan(gp.calc_array, q.SI, 0, q.SI));
         // Unlike the simulations, the result reuses the experimental scale, so calculated and
         // measured curves are drawn at the same height; calc_max is still updated.
         gp.calc_scale = gp.expt_scale;
         StatusStripLabel2.Text = "Deconvolution Complete";
         StatusStripLabel1.Text = "Ready";
         StatusStrip.Refresh();
         this.Cursor = Cursors.Default;

         DrawingPanel.Invalidate();
      }

      private void MenuSimulationListOutput_Click(Object sender, EventArgs e)
      {
         string localdata;

         // data_type 4 sends the lookup to the scratch folder even when data is loaded.
         if (gp.data_array != null && q.data_type != 4)
         {
            localdata = $"{q.data_folder}sim_out.txt";
         }
         else
         {
            localdata = $"{gp.scratch_folder}{sep}sim_out.txt";
         }

         try
         {
            // Any failure to open the file, including a missing file, is reported. The log line
            // below is written either way.
            System.Diagnostics.Process.Start(localdata);
         }
         catch(System.Exception ex)
         {
            util.show_and_log("error showing file: "+localdata, ex.Message);
         }
         if(gp.log_on) util.log_error(localdata + " file displayed");
      }

      private void MenuSimulationLoadOptimized_Click(Object sender, EventArgs e)
      {
         
         string localdata, opt_file2;

         // TRANS01 is looked up with the same folder choice as the simulation files.
         if (gp.data_array != null)
         {
            localdata = $"{q.data_folder}TRANS01";
         }
         else
         {
            localdata = $"{gp.scratch_folder}{sep}TRANS01";
         }

         if(gp.log_on) util.log_error("optimized values loaded from: "+localdata);
         // get_opt reads the optimized values and write_spins then saves the updated spin system,
         // so the two calls must run in this order.
         ss_util.get_opt(localdata, gp, q, sp);

         // Here sep is added after q.data_folder. A folder string shorter than two characters
         // falls back to the scratch folder.
         if (gp.data_array != null && q.data_folder.Length >= 2)
         {
            opt_file2 = $"{q.data_folder}{sep}spin_system";
         }
         else
         {
            opt_file2 = $"{gp.scratch_folder}{sep}spin_system";
         }

         ss_util.write_spins(opt_file2, gp, sp, q);
         if(gp.log_on) util.log_error("updated spin system savced to: "+opt_file2);

         DrawingPanel.Invalidate();
      }

      /// <summary>
      /// Re-picks the observed frequency of each calculated transition that lies both on screen and
      /// inside the data.
      /// </summary>
      private void MenuSimulationAutoAssignRegion_Click(Object sender, EventArgs e)
      {
         int i, j;

         for(i = 0; i < sp.n_trans; i++)
         {
            // j is the pixel column and k the data point index of the transition. Example: freq1 =
            // 3000, calc_freq = 2500 and hzperpix = 2 give j = 250; offset = 4000 and hzperpt =
            // 0.5 give k = 3000, used only if SI > 3000 and dxsize > 250. The int cast truncates
            // toward zero, so peaks within one pixel of freq1, or beyond it, give j ≤ 0 and are
            // skipped.
            j = (int)((gp.freq1 - gp.calc_peaks[i].calc_freq) / gp.hzperpix);
            int k = (int)((q.offset - gp.calc_peaks[i].calc_freq) / q.hzperpt);
            if(k >= 0 && k < q.SI && j > 0 && j < gp.dxsize)
            {
               gp.calc_peaks[i].obs_freq = PeakPick.auto_pick(gp.calc_peaks[i].calc_freq, gp, q, sp);
            }
         }

         if(gp.log_on) util.log_error("region autoassigned");
         StatusStripLabel2.Text = "region autoassigned";
         DrawingPanel.Invalidate();
      }

      /// <summary>
      /// Uses the same on-screen and in-data window as auto assign, but sets obs_freq to 0.0
      /// instead of picking.
      /// </summary>
      private void MenuSimulationDeleteAssignedInRegion_Click(Object sender, EventArgs e)
      {
         int i, j;

         for(i = 0; i < sp.n_trans; i++)
         {
            j = (int)((gp.freq1 - gp.calc_peaks[i].calc_freq) / gp.hzperpix);
            int k = (int)((q.offset - gp.calc_peaks[i].calc_freq) / q.hzperpt);
            if(k >= 0 && k < q.SI && j > 0 && j < gp.dxsize)
            {
               gp.calc_peaks[i].obs_freq = 0.0;
            }
         }

         if(gp.log_on) util.log_error("assigned peaks in displayed region deleted");
         StatusStripLabel2.Text = "assigned peaks in displayed region deleted";
         DrawingPanel.Invalidate();
      }

      /// <summary>
      /// Edits up to 20 deconvolution peaks in a modal table and writes the accepted rows back in
      /// order.
      /// </summary>
      private void MenuSimulationEditDecon_Click(Object sender, EventArgs e)
      {
         int i;

         DeconPeaksDialog dialog = new DeconPeaksDialog(20);

         if(font_height == 14 || font_height == 16)
         {
            dialog.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold , System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         }

         // Frequencies are shown divided by q.SF and multiplied back when read: 1200 with SF = 400
         // shows as 3.000.
         for(i = 0; i < gp.n_decon_peaks && i < 20; i++)
         {
            dialog.frequency[i].Text = String.Format(num_format, "{0:F3}", 
               gp.decon_peaks[i].freq / q.SF);
            dialog.amplitude[i].Text = String.Format(num_format, "{0:F2}", 
               gp.decon_peaks[i].intensity);
            dialog.width[i].Text     = String.Format(num_format, "{0:F2}", 
               gp.decon_peaks[i].width);
            dialog.gaussian[i].Text  = String.Format(num_format, "{0:F2}", 
               gp.decon_peaks[i].gauss);
            dialog.freq_iterate[i].Checked = gp.decon_peaks[i].freq_iterate;
            dialog.amp_iterate[i].Checked = gp.decon_peaks[i].intensity_iterate;
            dialog.width_iterate[i].Checked = gp.decon_peaks[i].width_iterate;
            dialog.gauss_iterate[i].Checked = gp.decon_peaks[i].gauss_iterate;
         }

         DialogResult dialogResult = dialog.ShowDialog();
         if(dialogResult == DialogResult.Cancel)
         {
            return;
         }

         // j counts only accepted rows, so blank rows are skipped and later peaks move up.
         // n_decon_peaks becomes j, which drops any peaks that were past row 20.
         int j = 0;
         for(i = 0; i < 20; i++)
         {
            if(!String.IsNullOrEmpty(dialog.frequency[i].Text))
            {
               try
               {
                  // The new entry is stored before parsing, so a row that fails conversion leaves
                  // a partly filled entry at j. Because j is not advanced, the next good row
                  // overwrites it.
                  gp.decon_peaks[j] = new peak_info();
                  gp.decon_peaks[j].freq = 
                     Convert.ToDouble(dialog.frequency[i].Text, num_format) * q.SF;
                  
                  gp.decon_peaks[j].intensity = 
                     Convert.ToDouble(dialog.amplitude[i].Text, num_format);
                  
                  gp.decon_peaks[j].width = 
                     Convert.ToDouble(dialog.width[i].Text, num_format);
                  
                  gp.decon_peaks[j].gauss = 
                     Convert.ToDouble(dialog.gaussian[i].Text, num_format);
                  
                  gp.decon_peaks[j].freq_iterate = dialog.freq_iterate[i].Checked;
                  gp.decon_peaks[j].intensity_iterate = dialog.amp_iterate[i].Checked;
                  gp.decon_peaks[j].width_iterate = dialog.width_iterate[i].Checked;
                  gp.decon_peaks[j].gauss_iterate = dialog.gauss_iterate[i].Checked;
                  j++;
               }
               catch(Exception ex)
               {
                  util.show_and_log(
                     $"Problem converting values for peak {i + 1}",
                     ex.Message);
               }
            }
         }

         // sort_peaks returns the count to keep, and that count replaces j.
         gp.n_decon_peaks = j;
         gp.n_decon_peaks = PeakPick.sort_peaks(gp.n_decon_peaks, gp.decon_peaks);
         if(gp.log_on) 
            util.log_error($"peaks added to decon list: {gp.n_decon_peaks}");

         StatusStripLabel2.Text = $"peaks added to decon list: {gp.n_decon_peaks}";

         dialog.Dispose();

         // A non-empty list is recalculated at once through the deconvolution handler, with sender
         // and e passed on unchanged.
         if(gp.n_decon_peaks != 0)
            MenuSimulationRunDeconvolution_Click(sender, e);
      }

      /// <summary>
      /// Replaces the deconvolution list with the picked peaks, giving each 1.0 and 0.0 as the two
      /// middle constructor arguments. The deconvolution spectrum is then built even when the list
      /// is empty.
      /// </summary>
      private void MenuSimulationCopyPicked_Click(Object sender, EventArgs e)
      {
         int i;

         for(i = 0; i < gp.n_peaks; i++)
         {
            gp.decon_peaks[i] = new peak_info(gp.peaks[i].freq, gp.peaks[i].intensity, 1.0, .0, gp.peaks[i].label);
         }
         gp.n_decon_peaks = gp.n_peaks;
         if(gp.log_on) util.log_error($"peaks copied to decon list: {gp.n_decon_peaks}");

         StatusStripLabel2.Text = $"peaks copied to decon list: {gp.n_decon_peaks}";
         MenuSimulationRunDeconvolution_Click(sender, e);
      }


      /// <summary>
      /// Opens the interactive deconvolution panel without blocking; nothing happens when the list
      /// is empty.
      /// </summary>
      private void MenuSimulationDeconPanel_Click(Object sender, EventArgs e)
      {
         if(gp.n_decon_peaks == 0) return;
         DeconDialog dialog = new DeconDialog(gp.n_decon_peaks);
         // Setting Owner ties the modeless panel to the main form.
         dialog.Owner = (Form)this;

         if(font_height == 14 || font_height == 16)
         {
            dialog.Font = new Font("Microsoft Sans Serif", 
               11F, FontStyle.Bold , System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         }

         // The panel starts on peak 0, and the RMS shown is computed over gp.freq1 to gp.freq2.
         dialog.frequency = String.Format(num_format, "{0:F3}", gp.decon_peaks[0].freq / q.SF);
         dialog.amplitude = String.Format(num_format, "{0:F1}", gp.decon_peaks[0].intensity);
         dialog.width = String.Format(num_format, "{0:F3}", gp.decon_peaks[0].width);
         dialog.gauss = String.Format(num_format, "{0:F1}", gp.decon_peaks[0].gauss);
         dialog.rms = String.Format(num_format, "{0:F5}", util.rms_dev(gp.freq1, gp.freq2, gp, q, false));
         
         // Show returns immediately; each panel event is then routed to a handler of this form.
         dialog.Show();
         dialog.IndexChanged += index_changed;
         dialog.FreqPlus += frequency_plus;
         dialog.FreqMinus += frequency_minus;
         dialog.FreqOpt += frequency_opt;
         dialog.AmplitudePlus += amplitude_plus;
         dialog.AmplitudeMinus += amplitude_minus;
         dialog.AmplitudeOpt += amplitude_opt;
         dialog.WidthPlus += width_plus;
         dialog.WidthMinus += width_minus;
         dialog.WidthOpt += width_opt;
         dialog.GaussPlus += gauss_plus;
         dialog.GaussMinus += gauss_minus;
         dialog.GaussOpt += gauss_opt;
         dialog.Apply += apply;
         dialog.CloseDialog += close;
         dialog.Optimize += optimize;
         dialog.Stack += stack;
         dialog.List += list;
         dialog.Dump += dump;
         dialog.Rescale += rescale;
      }
        /// <summary>
        /// Both statistics cover gp.freq1 to gp.freq2. They are computed again for the log line, so
        /// logging repeats the work.
        /// </summary>
        private void MenuSimulationCalc_RMS_Click(Object sender, EventArgs e)
        {
            MessageBox.Show(
                String.Format("Chi Squared = {0:F6}   RMS = {1:F6}",
                    util.chi_squared( gp.freq1, gp.freq2, gp, q),
                    util.rms_dev(gp.freq1, gp.freq2, gp, q, true)),
                    "SpinWorks3",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            if(gp.log_on)
                    util.log_error(String.Format("Chi Squared = {0:F6}   RMS = {1:F6}",
                         util.chi_squared( gp.freq1, gp.freq2, gp, q),
                        util.rms_dev(gp.freq1, gp.freq2, gp, q, true)));
        }

        /// <summary>
        /// In 1D mode this button only repaints. Otherwise it processes the rows, resets the
        /// display to block 0, recomputes scale factors and default levels, sets display_mode to 1
        /// and hides the scroll bar; SoftButton2 does the same for columns.
        /// </summary>
        private void SoftButton1_Click(Object sender, EventArgs e)
        {
            if (q.data_mode == 0)
            {
                DrawingPanel.Invalidate();
                return;
            }

            // The status text is refreshed before the call because processing runs on the UI
            // thread and no painting happens until it returns.
            StatusStripLabel1.Text = string.Empty;
            StatusStripLabel2.Text = "Processing Rows:";
            StatusStrip.Refresh();

            Proc_2D.proc_rows(gp, p, q, p_f1, q_f1);

            StatusStripLabel2.Text = "2D Processing Complete";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
              
            gp.block_2D = 0;
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
            util_2D.calc_scale_factors_2D (gp, q, q_f1);
            gp.display_mode = 1;
            gp.new_2D_view = true;
            set_tool_tips();
            ScrollBar.Visible = false;
            util_2D.calc_default_levels_2D (gp);
            DrawingPanel.Invalidate();
        }

        private void SoftButton2_Click(Object sender, EventArgs e)
        {
            if (q.data_mode == 0)
            {
                DrawingPanel.Invalidate();
                return;
            }

            StatusStripLabel1.Text = string.Empty;
            StatusStripLabel2.Text = "Processing Columns:";
            StatusStrip.Refresh();

            Proc_2D.proc_columns(gp, p, q, p_f1, q_f1);

            StatusStripLabel2.Text = "2D Processing Complete";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();

            gp.block_2D = 0;
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
            util_2D.calc_scale_factors_2D (gp, q, q_f1);
            gp.display_mode = 1;
            gp.new_2D_view = true;
            set_tool_tips();
            ScrollBar.Visible = false;
            util_2D.calc_default_levels_2D (gp);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// In 1D mode, applies the current phase correction to the data; in 2D mode, phases the
        /// rows after three checks.
        /// </summary>
        private void SoftButton3_Click(Object sender, EventArgs e)
        {
            if (q.data_mode == 0)
            {
                if (gp.data_array != null)
                {
                    // p.PHC0 and p.PHC1 are applied as an increment, then added to the totals in q
                    // and copied back to p. Example: q.PHC0 = 10 and p.PHC0 = 5 phase the data by
                    // 5 and leave both values at 15.
                    Fft.do_phase(gp.data_array, gp.i_data_array, 
                        q.SI, p.PHC0, p.PHC1);	
                    q.PHC0 = p.PHC0 + q.PHC0;
                    q.PHC1 = p.PHC1 + q.PHC1;
                    p.PHC0 = q.PHC0;
                    p.PHC1 = q.PHC1;
                  }
                  // Auto-save runs even when no data array is present. It writes the processed 1D
                  // data and a copy through dx_util.write_jdx named spectrum.dx in q.data_folder.
                  if(gp.auto_save)
                  {
                     file_util.save_proc_1D(gp, q);

                     string proc_jdx = $"{q.data_folder}spectrum.dx";
                     dx_util.write_jdx(proc_jdx, gp, q);
                     StatusStripLabel2.Text = "1D Processed data saved";
                     StatusStrip.Refresh();
                   }
             }
             else // 2D
             {
                if(gp.rows_real == null)
                {
                    MessageBox.Show("No processed data!", "SpinWorks 4",
                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                   return;
                }
             
                // With both dimensions processed, p_f1.MC2 == 0 stops row phasing; with one
                // dimension processed the test is skipped.
                if(p_f1.MC2 == 0 && gp.dimensions_processed == 2)
                {
                   MessageBox.Show("Can't phase magnitude mode data!", 
                        "SpinWorks 4", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                   return;
                }

                if(gp.rows_imag == null) 
                {
                  MessageBox.Show("No imaginary data!", 
                        "SpinWorks 4",
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                  return;
                }

                StatusStripLabel1.Text = string.Empty;

                StatusStripLabel2.Text = "Phasing rows";
                StatusStrip.Refresh();
                this.Cursor = Cursors.WaitCursor;
    
                // Scale factors are recomputed after phasing, then block 0 is reloaded for
                // display.
                Proc_2D.phase_rows(gp, p, q, q_f1);
                util_2D.calc_scale_factors_2D(gp, q, q_f1);

                gp.block_2D = 0;
                util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

                StatusStripLabel2.Text = "F2 phasing complete";
                StatusStripLabel1.Text = "Ready";

                gp.new_2D_view = true;

                if(gp.auto_save)
                {
                   file_util.save_proc_2D(false,gp, q, q_f1);

                   StatusStripLabel2.Text = "2D Processed data saved";
                   StatusStrip.Refresh();
                }
             }
             // Common tail for both modes: rescale the view, clear v_rescale and cursor_flag, and
             // restore the cursor.
             util.rescale(gp, q);
             gp.v_rescale = false;
             this.Cursor = Cursors.Default;
             gp.cursor_flag = 0;
             DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Runs automatic phasing in 1D. In 2D it phases the columns, which needs both dimensions
        /// processed, p_f1.MC2 not 0, and imaginary column data.
        /// </summary>
        private void SoftButton4_Click(Object sender, EventArgs e)
        {
            if (q.data_mode == 0)
            {
                   auto_phase.do_auto_phase(gp,p, q);
                   // The second pass runs only when q.SFO1 exceeds 298; at 298 or below the first
                   // pass stands alone.
                   if(q.SFO1 > 298.0) 
                      auto_phase.do_auto_phase_2(gp, p, q);
                  DrawingPanel.Invalidate();
                  return;
            } 

            // 2D mode

            if (gp.rows_real == null)  
                {
                    MessageBox.Show("No processed data!", 
                        "SpinWorks 4",
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                    return;
                }
             
                // Column phasing is refused while dimensions_processed is 1.
                if(gp.dimensions_processed == 1)
                 {
                    MessageBox.Show("F1 is not yet processed!", "SpinWorks 4",
                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                   return;
             }
                if(p_f1.MC2 == 0)
                {
                    MessageBox.Show("Can't phase magnitude mode data!", 
                        "SpinWorks 4",
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                   return;
                }

                // This check is on gp.irows_imag, while row phasing checks gp.rows_imag.
                if(gp.irows_imag == null) 
                {
 
                  MessageBox.Show("No imaginary data", "SpinWorks 4", 
                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                  return;
                }

                StatusStripLabel1.Text = string.Empty;

                StatusStripLabel2.Text = "Phasing columns";
                StatusStrip.Refresh();

                Proc_2D.phase_columns(gp, p, q, p_f1, q_f1);
                util_2D.calc_scale_factors_2D (gp, q, q_f1);

                gp.block_2D = 0;
                util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

                StatusStripLabel2.Text = "F1 phasing complete";
                StatusStripLabel1.Text = "Ready";

                gp.new_2D_view = true;

                if(gp.auto_save)
                {
                   file_util.save_proc_2D(false, gp, q, q_f1);

                   StatusStripLabel2.Text = "2D Processed data saved";
                   StatusStrip.Refresh();
                }

             DrawingPanel.Invalidate();
        }
        /// <summary>
        /// Runs a magnitude calculation: in 1D over the whole data array, in 2D on the columns
        /// after checking rows_real and irows_real.
        /// </summary>
        private void SoftButton5_Click(Object sender, EventArgs e)
        {
            if (q.data_mode == 0)
            {
                  if(gp.data_array != null)
                   {
                      Fft.do_mc(gp.data_array, gp.i_data_array, q.SI);
                   }
                  // Saves only the processed 1D data here; unlike the phasing button, no
                  // spectrum.dx is written.
                  if(gp.auto_save)
                  {
                    file_util.save_proc_1D(gp, q);

                     StatusStripLabel2.Text = "1D Processed data saved";
                     StatusStrip.Refresh();
                   }
                   util.rescale (gp, q);
                   gp.v_rescale = false;
                   this.Cursor = Cursors.Default;
                   gp.cursor_flag = 0;
                  DrawingPanel.Invalidate();
                   return;
            } 

            // 2D mode

            if (gp.rows_real == null)
                {
                    MessageBox.Show("No processed data!", 
                        "SpinWorks 4",
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                    return;
                }

                 if(gp.irows_real == null) 
                {
                  MessageBox.Show("No imaginary data!", "SpinWorks 4", 
                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                  return;
                }

               StatusStripLabel1.Text = string.Empty;

                StatusStripLabel2.Text = "Doing magnitude calculation of F1";
                StatusStrip.Refresh();
                this.Cursor = Cursors.WaitCursor;

                Proc_2D.mc_columns(gp, p, q, p_f1, q_f1);
                util_2D.calc_scale_factors_2D (gp, q, q_f1);

                gp.block_2D = 0;
                util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

                StatusStripLabel2.Text = "F1 MC complete";
                StatusStripLabel1.Text = "Ready";

                gp.new_2D_view = true;

                if(gp.auto_save)
                {
                   file_util.save_proc_2D(false, gp, q, q_f1);

                   StatusStripLabel2.Text = "2D Processed data saved";
                   StatusStrip.Refresh();
                }

                util.rescale(gp, q);
                gp.v_rescale = false;
             this.Cursor = Cursors.Default;
             gp.cursor_flag = 0;

             DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Toggles the mode for setting the peak-pick minimum, and reacts only in 1D mode. The
        /// first press marks the button and draws the current threshold; the second restores the
        /// button and reports the value.
        /// </summary>
        private void SoftButton6_Click(Object sender, EventArgs e)
        {
            if (q.data_mode == 0) 
            {
                  if(!gp.adjust_mi)
                  {
                     gp.adjust_mi = true;
                     SoftButton6.BackColor = Color.DeepPink;
                     SoftButton6.Text = "Return";
                     StatusStripLabel1.Text = "Click at desired PP minimum"; 
                     // Screen y of the threshold, counted from the top. Example: dysize = 600,
                     // expt_scale = 0.5, data_max = 1000, pp_thresh = 0.2 and expt_y_offset = 50
                     // give 600 - 100 - 50 = 450. The line is drawn only when it lies more than 10
                     // pixels from the top and data is loaded.
                     int int_y = gp.dysize - 
                               (int)(gp.expt_scale * gp.data_max * gp.pp_thresh)
                              - gp.expt_y_offset;
                     if(int_y > 10 && gp.data_array != null)
                     {
                        Font MyFont = new Font("Verdana", 24, FontStyle.Regular, GraphicsUnit.Pixel);

                        // The prompt and the line are drawn directly rather than through a
                        // repaint, so they show at once.
                        gr.DrawString("Click at Desired Peak Pick Minimum", MyFont, Brushes.Magenta, 10, 200);
                        grBm.DrawString("Click at Desired Peak Pick Minimum", MyFont, Brushes.Magenta, 10, 200);
                        gr.DrawLine(Pens.Magenta, 0, int_y, gp.dxsize, int_y);
                        grBm.DrawLine(Pens.Magenta, 0, int_y, gp.dxsize, int_y);
                     }
                  }
                  else
                  {
                     gp.adjust_mi = false;
                     SoftButton6.BackColor = Color.FromArgb(128,255,128);
                     SoftButton6.Text = "PP Min.";
                     StatusStripLabel1.Text = "Ready"; 
                     StatusStripLabel2.Text = 
                        String.Format(num_format, "Peak Pick Minimum = {0:F4}", gp.pp_thresh);
                     DrawingPanel.Invalidate();
                  }
            } 
         }

        /// <summary>
        /// Enables the spin system edit items for the current mode when the menu opens: mode 0
        /// enables all four, mode 1 all but EditD, and mode 2 none. Any other mode leaves them as
        /// they were.
        /// </summary>
        private void spinSystemToolStripMenuItem_DropDownOpened(Object sender, EventArgs e)
        {
            if(sp.calc_mode == 1)
            {
                this.MenuSpinSystemEditShifts.Enabled = true;
                this.MenuSpinSystemEditJ.Enabled = true;
                this.MenuSpinSystemEditD.Enabled = false;
                this.MenuSpinSystemEditOptions.Enabled = true;
            }
            else if(sp.calc_mode == 0)
            {
                this.MenuSpinSystemEditShifts.Enabled = true;
                this.MenuSpinSystemEditJ.Enabled = true;
                this.MenuSpinSystemEditD.Enabled = true;
                this.MenuSpinSystemEditOptions.Enabled = true;
            }
            else if(sp.calc_mode == 2)
            {
                this.MenuSpinSystemEditShifts.Enabled = false;
                this.MenuSpinSystemEditJ.Enabled = false;
                this.MenuSpinSystemEditD.Enabled = false;
                this.MenuSpinSystemEditOptions.Enabled = false;
            }
        }
    }
}
