/*
 * Menu handlers for 1D and 2D spectrum processing, all reading and writing the shared state held
 * in gp (buffers, display arrays, stacked traces), p and p_f1 (the parameters requested for the
 * next run) and q and q_f1 (the parameters stored with the data, which handlers update after a
 * step so saved files record what was done). The 1D transforms run a fixed order: get_data,
 * optional backward linear prediction, do_fp_and_bias, optional window, filter, FFT, reallocation
 * of the output arrays, extraction, odd-sideband reversal, then rescaling. The array and series
 * handlers reuse the single-spectrum routines by copying each trace or experiment into
 * gp.data_array, processing it there and copying or saving the result. The 2D handlers first check
 * that gp.rows_real exists, work row by row or column by column, optionally save, then set
 * gp.new_2D_view and redraw.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace SpinWorks {
	public partial class SW_main : Form {
		// MENUS and BUTTONS

		private void MenuProcessingFT_Click(object sender, System.EventArgs e) {
			// Plain FT with no window function. If get_data fails, the cursor is restored and no
			// later step runs, so the previous spectrum is left as it was.
			Cursor = Cursors.WaitCursor;
			// need to copy data over from buffer
			if (!get_data(gp, p, q)) {
				util.show_and_log("FT: get_data() failed");
				Cursor = Cursors.Default;
				return;
			}
			// Backward linear prediction runs only for p.lp values 3 and 4, and before
			// do_fp_and_bias, so the predicted points go through the same first-point and bias
			// handling.
			if ((p.lp==4) ||(p.lp==3)) {
				lp.do_back_lp_f2(gp, p, q);                
			}
			Fft.do_fp_and_bias(gp, p, q);
			// The filter acts on gp.proc_buffer before the FFT, using the acquired size q.TD.
			filter.do_filter(p.filter_type, p.filter_points, q.TD, gp.proc_buffer);
			Fft.do_fft(gp.proc_buffer, gp.td_eff, q.SI, q.aq_mode);
			// The output arrays are freed and reallocated from p and q after the FFT, so
			// extract_data writes into arrays sized for the current q.SI.
			util.free_proc(gp);
			util.alloc_proc(gp, p, q);
			Fft.extract_data(gp.proc_buffer, gp.data_array, gp.i_data_array, q.SI, q.aq_mode);
			// reverse odd sideband dsp data sets
			if ((q.aq_mode==2) || (q.aq_mode==3)) {
				Fft.dsp_phase(-1, gp, q);
			}
			StatusStripLabel2.Text = "1D FT Processing Complete";
			StatusStripLabel1.Text = "Ready";
			StatusStrip.Refresh();
			// When gp.v_rescale is set, the largest point is drawn at 80% of the panel height:
			// dysize 500 and data_max 1e6 give expt_scale 4e-4, so the maximum sits 400 units
			// high. The flag is then cleared, so later runs keep the user's vertical scale.
			util.rescale(gp, q);
			if (gp.v_rescale) {
				gp.expt_scale=gp.dysize*0.8/gp.data_max;
			}
			gp.v_rescale=false;
			// Width of one spectrum point: SW 20 and SFO1 400 with SI 32768 give 8000/32768, about
			// 0.244 per point.
			q.hzperpt = (q.SW*q.SFO1)/q.SI;
			// Cursor mode and display mode are reset to 0 so the new spectrum is shown in the
			// default view.
			gp.cursor_flag = 0;
			gp.display_mode=0;
            Cursor = Cursors.Default;
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessingWFT_Click(object sender, System.EventArgs e) {
            // Window plus FT. LB and GB are read from the panel text boxes with num_format; a
            // value that does not parse shows a message but processing still continues with the
            // previous p value.
            Cursor = Cursors.WaitCursor;
			// set values from the panel
			try {
				p.LB = Convert.ToDouble(LB_textbox.Text, num_format);
			}
			catch (Exception ex) {
				MessageBox.Show(String.Format("Invalid LB value\n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
            try {
                p.GB = Convert.ToDouble(GB_textbox.Text, num_format);                
            }
            catch (Exception ex) {
				MessageBox.Show(String.Format("Invalid GF value\n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			// need to copy data over from buffer
			if (!get_data(gp, p, q)) {
                Cursor=Cursors.Default;
				util.show_and_log("WFT: get_data() failed");
				return;
			}
			// do backward linear prediction if required for real data
			if ((p.lp==4) ||(p.lp==3)) {
				lp.do_back_lp_f2(gp, p, q);                
			}
			Fft.do_fp_and_bias(gp, p, q);
			// do window function
			bool last_point_flag = false;
			if (q.aq_mode == 1) {
				last_point_flag = true;
			}
			// WDW codes: 1 exponential, 2 Gaussian-multiply (needs GB > 0 and LB < 0, otherwise no
			// window is applied), 5 and 6 the traf variants, 3 sine, 4 squared sine (both using
			// ssb), 7 Gaussian. Any other code applies no window.
			if (p.WDW == 1) {
				wfcn.do_em(gp.proc_buffer, gp.td_eff, p.LB, q.SF*q.SW, last_point_flag);
			}
			else if (p.WDW == 2) {
				if ((p.GB > 0.0) && (p.LB < 0.0)) {
					wfcn.do_gm(gp.proc_buffer, gp.td_eff, p.LB, p.GB, q.SW*q.SF, last_point_flag);
				}
				else {
					util.show_and_log("GB cannot be 0; LB must be < 0, continuing with no window");
				}
			}
			else if (p.WDW == 5) {
				wfcn.do_traf(gp.proc_buffer, gp.td_eff, p.LB, q.SF*q.SW, last_point_flag);
			}
			else if (p.WDW == 6) {
				wfcn.do_trafs(gp.proc_buffer, gp.td_eff, p.LB, q.SF*q.SW, last_point_flag);
			}
			else if (p.WDW == 3) {
				wfcn.do_sine(gp.proc_buffer, gp.td_eff, p.ssb);
			}
			else if (p.WDW == 4) {
				wfcn.do_qsine(gp.proc_buffer, gp.td_eff, p.ssb);
			}
			else if (p.WDW == 7) {
				wfcn.do_gaussian(gp.proc_buffer, gp.td_eff, p.LB, q.SW*q.SF, last_point_flag);
			}
			// q.WDW and the matching LB, GB or ssb are copied from p even when code 2 was skipped
			// for bad GB or LB, so the stored parameters describe the request rather than what
			// ran.
			q.WDW=p.WDW;
			// save in q
            if ((p.WDW == 5) || (p.WDW == 6) || (p.WDW == 1) || (p.WDW==7)) {
                q.LB = p.LB;
            }
			else if (p.WDW == 2) {
				q.GB = p.GB;
				q.LB = p.LB;
			}
			else if ((p.WDW == 3)||(p.WDW == 4)) {
				q.ssb = p.ssb;
			}				
			// do zero-filling
			filter.do_filter(p.filter_type, p.filter_points, q.TD, gp.proc_buffer);
			// From here the steps repeat the plain FT path: FFT, reallocation, extraction,
			// sideband reversal and rescale.
			Fft.do_fft(gp.proc_buffer, gp.td_eff, q.SI, q.aq_mode);
			util.free_proc(gp);
			util.alloc_proc(gp, p, q);
			Fft.extract_data(gp.proc_buffer, gp.data_array, gp.i_data_array, q.SI, q.aq_mode);
			// reverse odd sideband dsp data sets
			if ((q.aq_mode==2)||(q.aq_mode==3)) {
				Fft.dsp_phase(-1, gp, q);
			}
			util.rescale(gp, q);
			if (gp.v_rescale) {
				gp.expt_scale=gp.dysize*0.8/gp.data_max;
			}
			gp.v_rescale=false;
			q.hzperpt = (q.SW*q.SFO1)/q.SI;
			gp.cursor_flag = 0;
			gp.display_mode=0;
            // The cursor is restored before the status text is written; the order of these UI
            // updates has no effect on the data.
            Cursor = Cursors.Default;
			// final processing message
			StatusStripLabel2.Text = "1D Window + FT Processing Complete";
			StatusStripLabel1.Text = "Ready";
			StatusStrip.Refresh();
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessingWFTPH_Click(object sender, System.EventArgs e) {
			// Window, FT and phase is the same as the main Process button.
			ProcessButton_Click(sender, e);
		}
		private void MenuProcessingHT_Click(object sender, System.EventArgs e) {
			// Builds an imaginary spectrum from the real one. The real data are rotated by half
			// the size into interleaved complex form, transformed, the second half of the complex
			// points is zeroed and point 0 halved, then the inverse transform is rotated back and
			// divided by SI/2. Real data are required; without them the handler only logs and
			// returns.
			int i;
			if (gp.data_array == null) {
				util.show_and_log("Hilbert transform: no real data???");
				return;
			}
			// With no imaginary array yet, one of SI zeros is made so the results below have a
			// destination.
			if (gp.i_data_array == null) {
				// alloc and null proc array
				gp.i_data_array = new double[q.SI];
				for (i=0; i<q.SI; i++) {
					gp.i_data_array[i] = 0.0;
				}
			}
			// alloc proc buffer without so much data clearing
			util.alloc_proc_buffer(2 * q.SI, gp);
			// proc_buffer holds SI complex points as real/imag pairs. Data index i goes to complex
			// point (i - SI/2) mod SI: with SI 8, data[4] becomes point 0 and data[0] becomes
			// point 4.
			for (i=q.SI/2; i<q.SI; i++) {
				gp.proc_buffer[2*(i-q.SI/2)] = gp.data_array[i];
			}
			for (i=0; i<q.SI/2; i++) {
				gp.proc_buffer[2*(i+q.SI/2)] = gp.data_array[i];
			}
			// All imaginary parts are zeroed, so the input to the forward transform is purely
			// real.
			for (i=q.SI/2; i<q.SI; i++) {
				gp.proc_buffer[2*(i-q.SI/2)+1] = 0.0;
			}
			for (i=0; i<q.SI/2; i++) {
				gp.proc_buffer[2*(i+q.SI/2)+1] = 0.0;
			}
			// do a complex FT
			Fft.fft(gp.proc_buffer, q.SI, -1);
			// filter out the negative frequency peaks
			for (i=q.SI; i<2*q.SI; i++) {
				// Doubles SI to 2*SI-1 are complex points SI/2 to SI-1, so the second half of the
				// transformed points is cleared.
				gp.proc_buffer[i] = 0.0;
			}
			// Point 0 is halved, both real and imaginary parts.
			gp.proc_buffer[0] = 0.5*gp.proc_buffer[0];
			gp.proc_buffer[1] = 0.5*gp.proc_buffer[1];
			// do a complex IFT
			Fft.fft(gp.proc_buffer, q.SI, 1);
			// copy data back to real array
			for (i=q.SI/2; i<q.SI; i++) {
				// Reverses the rotation used on input and divides by SI/2; with SI 8 each value is
				// divided by 4.
				gp.data_array[i] = gp.proc_buffer[2*(i-q.SI/2)]/(q.SI/2.0);
			}
			for (i=0; i<q.SI/2; i++) {
				gp.data_array[i] = gp.proc_buffer[2*(i+q.SI/2)]/(q.SI/2.0);
			}
			// copy data back to imag. array
			for (i=q.SI/2; i<q.SI; i++) {
				gp.i_data_array[i] = gp.proc_buffer[2*(i-q.SI/2)+1]/(q.SI/2.0);
			}
			for (i=0; i<q.SI/2; i++) {
				gp.i_data_array[i] = gp.proc_buffer[2*(i+q.SI/2)+1]/(q.SI/2.0);
			}
			// data_max is the absolute value returned by dscan over all SI points. Unlike the FT
			// handlers, expt_scale is then reset every time, without checking gp.v_rescale.
			gp.data_max = Math.Abs(util.dscan(gp.data_array, q.SI, 0, q.SI));
			// do rescaling
			gp.expt_scale = (gp.dysize*0.8)/gp.data_max;
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessingProcessArrayBruker_Click(object sender, System.EventArgs e) {
			// kill last trace when process calls this routine
			gp.n_traces = 0;
			// loop over all traces and process
			Cursor = Cursors.WaitCursor;
			// The trace stack is restarted, phase mode 1 is selected in both p and the toolbar,
			// and proc_rows then processes every row; its results are read back from gp.rows_real.
			p.PH_mod = 1;
			toolBarPhasing.SelectedIndex= 1;
			Proc_2D.proc_rows(gp, p, q, p_f1, q_f1);
			// One stacked trace per row, q_f1.TD rows in all, each holding the SI real points of
			// that row.
			for (int i=0; i<q_f1.TD; i++) {
				gp.stack_trace[gp.n_traces] = new trace(gp, q);
				for (int j=0; j<q.SI; j++) {
					gp.stack_trace[gp.n_traces].data[j] = gp.rows_real[i, j];
				}
				gp.n_traces++;
			}
			// copy trace data to data_array
			util.alloc_proc(gp, p, q);
			for (int j=0; j<q.SI; j++) {
				gp.data_array[j] = gp.rows_real[0, j];
				gp.i_data_array[j] = gp.rows_imag[0, j];
			}
			PrevButton.Visible = true;
			NextButton.Visible = true;
			// rescale
			util.rescale(gp, q);
			if (gp.v_rescale) {
				gp.expt_scale=gp.dysize*0.8/gp.data_max;
			}
			// Every trace gets the same vertical scale as the displayed spectrum.
			for (int j=0; j<gp.n_traces; j++) {
				gp.stack_trace[j].yscale=gp.expt_scale;
			}
			gp.v_rescale=false;
			gp.block_2D = 0;
			gp.display_mode=0;
			DrawingPanel.Invalidate();
			this.Cursor = Cursors.Default;  
		}
		private void MenuProcessingBrukerExNo_Click(object sender, System.EventArgs e) {
			// DO NOT reset stack trace or show multi-plot
			Cursor = Cursors.WaitCursor;
			// Bruker, loop over ex.no.s 
			int i;
			// Processes the current experiment number and the following ones, stopping at the
			// first number set_exno rejects or at 998. The phase, window, LB, GB, SSB and SI
			// values are captured once before the loop (phase mode from p, the rest from q),
			// because each FileOpenBruker loads the next experiment's own parameters into q.
			int cur_exno = file_util.get_ex_no(q.data_folder);
			// save processing parameters from CURRENT experiment
			double old_PHC0 = q.PHC0;
			double old_PHC1 = q.PHC1;
			int old_PHMOD = p.PH_mod;
			int old_DEFMOD = q.WDW;
			double old_LB = q.LB;
			double old_GB = q.GB;
			int old_SSB = q.SSB;
			int old_SI = q.SI;
			for (i=cur_exno; i<999; i++) {
				// go to next expt no. with bruker data
				if (file_util.set_exno(i, q, gp) == false) {
					break;
				}
				// The captured values are written into p after each open, so every experiment is
				// processed by proc_1D with the same settings and then saved.
				FileOpenBruker (q.data_path);
				// restore parameters from CURRENT
				p.PHC0 = old_PHC0;
				p.PHC1 = old_PHC1;
				p.PH_mod = old_PHMOD;
				p.WDW = old_DEFMOD;
				p.LB = old_LB;
				p.GB = old_GB;
				p.SSB = old_SSB;
				p.SI = old_SI;
				Proc_1D.proc_1D(gp, p, q);
				file_util.save_proc_1D(gp, q);
			}
			// return to expt no. we started menu process command from
			if (file_util.set_exno(cur_exno, q, gp) == true) {              
				FileOpenBruker(q.data_path);
			}
			Cursor = Cursors.Default;
			StatusStripLabel1.Text = "Ready";
			StatusStripLabel2.Text = String.Format("{0} spectra processed", i-1);
			StatusStrip.Refresh();
			this.Text = SW_main.version + q.data_folder;
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessingProcessArrayVarian_Click(object sender, System.EventArgs e) {
			// check that maximum arrays not exceeded
			if (q.nblocks >= 1024) {
				MessageBox.Show("Maximum number of 1024 traces exceeded", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// kill last trace when process calls this routine
			gp.n_traces = 0;
			Cursor = Cursors.WaitCursor;
			p.PH_mod = 1;
			toolBarPhasing.SelectedIndex= 1;
			// do the same with Varian process all
			for (gp.vblock=1; gp.vblock<=q.nblocks; gp.vblock++) {
				// gp.vblock picks which block proc_1D processes; blocks run 1 to q.nblocks and
				// each result is copied into a new stacked trace.
				Proc_1D.proc_1D(gp, p, q);
				gp.stack_trace[gp.n_traces] = new trace(gp, q);
				for (int i=0; i<q.SI; i++) {
					gp.stack_trace[gp.n_traces].data[i] = gp.data_array[i];
				}
				gp.n_traces++;
			}
			// set up for closing multi-array window, display block 1
			gp.vblock =1;
			// Block 1 is processed again so the display arrays hold the first block rather than
			// the last one.
			Proc_1D.proc_1D(gp, p, q);
			this.DrawingPanel.Invalidate();
			this.Cursor = Cursors.Default;
		}
		// Baseline Correct Array of 1D spectra - LS
		private void MenuProcessingLS_BaselineCorrectArray_Click(object sender, System.EventArgs e) {
			// Least-squares baseline correction applied to every stacked trace. bl_corr works on
			// gp.data_array, so each trace is copied in, corrected and copied back.
			this.Cursor = Cursors.WaitCursor;
            for (int i=0; i<gp.n_traces; i++) {
                for (int j=0; j<q.SI; j++) {
                    gp.data_array[j] = gp.stack_trace[i].data[j];
                }
                baseline.bl_corr(gp, q);
                for (int j=0; j<q.SI; j++) {
                    gp.stack_trace[i].data[j] = gp.data_array[j];
                }
            }
            // array may not be the same size, so reload display...
            for (int j=0; j<q.SI; j++) {
                // The display array is then reloaded from trace 0.
                gp.data_array[j] = gp.stack_trace[0].data[j];
            }
            gp.block_2D = 0;
            this.Cursor = Cursors.Default;
            DrawingPanel.Invalidate();
		}
		// Baseline Correct Array of 1D spectra - Spline
		private void MenuProcessingSplineBaselineCorrectArray_Click(object sender, System.EventArgs e) {
			// Same round trip as the least-squares version, using the spline correction.
			this.Cursor = Cursors.WaitCursor;
            for (int i=0; i<gp.n_traces; i++) {
                for (int j=0; j<q.SI; j++) {
                    gp.data_array[j] = gp.stack_trace[i].data[j];
                }
                baseline.bl_corr_spline(gp, q);
                for (int j=0; j<q.SI; j++) {
                    gp.stack_trace[i].data[j] = gp.data_array[j];
                }
            }
            // array may not be the same size, so reload display...
            for (int j=0; j<q.SI; j++) {
                gp.data_array[j] = gp.stack_trace[0].data[j];
            }
            gp.block_2D = 0;
            this.Cursor = Cursors.Default;
            DrawingPanel.Invalidate();
		}
		private void MenuProcessingABC_Array_Click(object sender, System.EventArgs e) {
			// whittaker_bl takes both real and imaginary arrays, so each trace's idata is loaded
			// as well; only the real result is written back into the trace.
			this.Cursor = Cursors.WaitCursor;
            for (int i=0; i<gp.n_traces; i++) {
                for (int j=0; j<q.SI; j++) {
                    gp.data_array[j] = gp.stack_trace[i].data[j];
                }
                for (int j=0; j<q.SI; j++) {
                    gp.i_data_array[j] = gp.stack_trace[i].idata[j];
                }
                baseline.whittaker_bl(gp.data_array, gp.i_data_array, q.SI, p.baseline_filter, p.baseline_thresh, p.baseline_lambda);
                for (int j=0; j<q.SI; j++) {
                    gp.stack_trace[i].data[j] = gp.data_array[j];
                }
            }
            // array may not be the same size, so reload display...
            for (int j=0; j<q.SI; j++) {
                gp.data_array[j] = gp.stack_trace[0].data[j];
            }
            gp.block_2D = 0;
            this.Cursor = Cursors.Default;
            DrawingPanel.Invalidate();
		}
		private void MenuProcessingAutoBaseline_Series_Click(object sender, System.EventArgs e) {
			// Automatic baseline correction over consecutive experiment numbers, with the same
			// loop bounds as the experiment series above. The filter, threshold and lambda are
			// taken from p once before the loop so every experiment uses the values in effect when
			// the command started.
			Cursor = Cursors.WaitCursor;
			// Bruker, loop over ex.no.s 
			int i;
			int cur_exno = file_util.get_ex_no(q.data_folder);
            int old_filter = p.baseline_filter;
            double old_lambda = p.baseline_lambda;
            double old_thresh = p.baseline_thresh;
			for (i=cur_exno; i<999; i++) {
				// go to next expt no. with bruker data
				if (file_util.set_exno(i, q, gp) == false) {
					break;
				}
                FileOpenBruker(q.data_path);
                // Each experiment's saved processed spectrum is read, corrected, and the
                // parameters are copied into q before save_proc_1D so the saved file records them.
                file_util.read_proc_1D(gp, p, q);
                baseline.whittaker_bl(gp.data_array, gp.i_data_array, q.SI, old_filter, old_thresh, old_lambda);
                q.baseline_filter = old_filter;
                q.baseline_thresh = old_thresh;
                q.baseline_lambda = old_lambda;
				file_util.save_proc_1D(gp, q);
			}
			Cursor = Cursors.Default;
			StatusStripLabel1.Text = "Ready";
			StatusStripLabel2.Text = String.Format("{0} spectra processed", i-1);
			StatusStrip.Refresh();
			this.Text = SW_main.version + q.data_folder;
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessingDriftCorrect_Click(object sender, System.EventArgs e) {
			// Needs a processed spectrum; drift_corr then works in place on its SI points.
			if (gp.data_array == null) {
				MessageBox.Show("No Processed Data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			baseline.drift_corr(gp.data_array,  q.SI);
			this.DrawingPanel.Invalidate();
			StatusStripLabel2.Text="1D Drift Correction Complete";
		}
		private void MenuProcessingABS_Spline_Click(object sender, System.EventArgs e) {
			// Spline baseline correction on the current spectrum. With auto_save on, the processed
			// data and a JCAMP-DX file named spectrum.dx in the data folder are both written.
			Cursor = Cursors.WaitCursor;
			baseline.bl_corr_spline(gp, q);
			StatusStripLabel2.Text = "Baseline Correction Finished";
			if (gp.auto_save) {
				file_util.save_proc_1D(gp, q);
				// write a jcamp
				string dx_file = String.Format ("{0}spectrum.dx", q.data_folder);
				dx_util.write_jdx(dx_file, gp, q);
				StatusStripLabel2.Text = "Processed data saved";
			}
			Cursor = Cursors.Default;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessingABS_LS_Click(object sender, System.EventArgs e) {
			Cursor = Cursors.WaitCursor;
			// Least-squares variant; the save behaviour matches the spline handler.
			baseline.bl_corr(gp, q);
			StatusStripLabel2.Text = "Baseline Correction Finished";
			if (gp.auto_save) {
				file_util.save_proc_1D(gp, q);
				// write a jcamp
				string dx_file = String.Format ("{0}spectrum.dx", q.data_folder);
				dx_util.write_jdx(dx_file, gp, q);
				StatusStripLabel2.Text = "Processed data saved";
			}
			Cursor = Cursors.Default;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessingClearPoints_Click(object sender, System.EventArgs e) {
			// Only the count of selected baseline points is set to zero.
			gp.n_bl_pts = 0;
			StatusStripLabel2.Text = "Baseline Points Cleared";
		}
		private void MenuProcessingFABS_Click(object sender, System.EventArgs e) {
			// whittaker_bl needs an imaginary array, so the Hilbert transform is run first when
			// none exists. Afterwards the parameters used are copied from p into q so a save
			// records them.
			Cursor = Cursors.WaitCursor;
            // auto HT if required
            if (gp.i_data_array == null) {
                MenuProcessingHT_Click(sender, e);
            }
            baseline.whittaker_bl(gp.data_array, gp.i_data_array, q.SI, p.baseline_filter, p.baseline_thresh, p.baseline_lambda);
            q.baseline_filter = p.baseline_filter;
            q.baseline_thresh = p.baseline_thresh;
            q.baseline_lambda = p.baseline_lambda;
            StatusStripLabel2.Text = "auto. baseline correction complete";
			if (gp.auto_save) {
				file_util.save_proc_1D(gp, q);
				// write a jcamp
				string dx_file = String.Format ("{0}spectrum.dx", q.data_folder);
				dx_util.write_jdx(dx_file, gp, q);
				StatusStripLabel2.Text = "Processed data saved";
			}
			Cursor = Cursors.Default;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessingReverse1D_Click(object sender, System.EventArgs e) {
			// Reverses the 1D spectrum; an auto-save writes the processed data but no JCAMP-DX
			// file.
			Fft.rev_data(-1, gp, q, q_f1);
			StatusStripLabel2.Text = "Spectrum Reversed";
			if (gp.auto_save) {
				file_util.save_proc_1D(gp, q);
				StatusStripLabel2.Text = "Processed data saved";
			}
			DrawingPanel.Invalidate();
		}
		// HOGWASH1D
		private void MenuProcessingHOGWASH_Click(object sender, System.EventArgs e) {
			// The processed data are saved after the cursor is restored, when auto_save is on.
			Cursor = Cursors.WaitCursor;
			hogwash.do_hogwash(gp, q);
			StatusStripLabel2.Text = "HOGWASH enhancement complete";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			if (gp.auto_save) {
				file_util.save_proc_1D(gp, q);
			}
			// show new data
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_Sym_Click(object sender, System.EventArgs e) {
			// Symmetrization needs processed 2D data with the same size SI in F1 and F2; either
			// failure shows a message and changes nothing.
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			if (q.SI != q_f1.SI) {
				string msg = String.Format(" F1 size {0} does not equal F2 size {1}, Symmitrization aborted", q_f1.SI, q.SI);
				MessageBox.Show(msg, "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			StatusStripLabel1.Text = "Symmetrizing 2D Data";
			StatusStrip.Refresh();
			// After the change the scale factors are recomputed and row 0 is loaded into the
			// display arrays.
			Proc_2D.sym_2D(0, gp, p, q, p_f1, q_f1);
			// rescale
			util_2D.calc_scale_factors_2D(gp, q, q_f1);
			gp.block_2D = 0;
			util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}
			StatusStripLabel2.Text = "2D Symmetrization Complete";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2DSmooth_Click(object sender, System.EventArgs e) {
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			StatusStripLabel1.Text = "Performing 2D Smooth";
			StatusStrip.Refresh();
			// Same sequence as symmetrization, without the size check.
			Proc_2D.smooth_2D(gp, p, q, p_f1, q_f1);
			// rescale
			util_2D.calc_scale_factors_2D(gp, q, q_f1);
			gp.block_2D = 0;
			util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}
			StatusStripLabel2.Text = "2D Smooth Complete";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_BC_F2_Click(object sender, System.EventArgs e) {
			// whittaker baseline correct along F2
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			StatusStripLabel1.Text = "Performing Whittaker F2 baseline correction";
			StatusStrip.Refresh();
			// Each of the q_f1.SI rows is loaded into gp.data_array and gp.i_data_array,
			// corrected, and stored back into the 2D matrix.
			for (int i=0; i<q_f1.SI; i++) {
				util_2D.load_display_2D_direct(i, gp, p, q);
				baseline.whittaker_bl(gp.data_array, gp.i_data_array, q.SI, p.baseline_filter, p.baseline_thresh, p.baseline_lambda);
				util_2D.store_row_direct(i, gp, p, q);
			}
			// The F2 parameters are recorded in q before any save.
			q.baseline_filter = p.baseline_filter;
			q.baseline_thresh = p.baseline_thresh;
			q.baseline_lambda = p.baseline_lambda;
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}
			StatusStripLabel2.Text = "Whittaker F2 Baseline correction complete";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }
        private void MenuProcessing2D_BC_F1_Click(object sender, System.EventArgs e) {
			// whittaker baseline correct along F1
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// Refused when p_f1.MC2 is 0 after two dimensions have been processed, the case the
			// message calls magnitude mode.
			if ((p_f1.MC2 == 0) && (gp.dimensions_processed == 2)) {
				MessageBox.Show("command cannot be used on magnitude mode data", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			StatusStripLabel1.Text = "Performing Whittaker F1 baseline correction";
			StatusStrip.Refresh();
			// Each column of length q_f1.SI is copied into these double arrays, corrected, and
			// written back as float to both rows_real and irows_real.
			double[] data = new double[q_f1.SI];
			double[] idata = new double[q_f1.SI];
			// for each row
			for (int j=0; j<q.SI; j++)
			{
				// collect a complex arrays, even for mag mode
				for (int i=0; i<q_f1.SI; i++)
				{
					data[i] = gp.rows_real[i, j];
					idata[i] = gp.irows_real[i, j];
				}
				// do whittaker thing for this row only
				baseline.whittaker_bl(data, idata, q_f1.SI, p_f1.baseline_filter, p_f1.baseline_thresh, p_f1.baseline_lambda);
				// overwrite the corrected version
				for (int i=0; i<q_f1.SI; i++)
				{
					gp.rows_real[i, j] = (float)data[i];
					gp.irows_real[i, j] = (float)idata[i];
				}
			}
			// The F1 parameters come from p_f1 and are recorded in q_f1.
			q_f1.baseline_filter = p_f1.baseline_filter;
			q_f1.baseline_thresh = p_f1.baseline_thresh;
			q_f1.baseline_lambda = p_f1.baseline_lambda;
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}
			StatusStripLabel2.Text = "Whittaker F1 Baseline correction complete";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_DC_F2_Click(object sender, System.EventArgs e) {
			// polinomial drift correct along F2
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks",
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			// Row-by-row drift correction along F2, using the same load and store pair as the F2
			// baseline correction.
			for (int i=0; i<q_f1.SI; i++) {
				util_2D.load_display_2D_direct(i, gp, p, q);
				baseline.drift_corr(gp.data_array, q.SI);
				util_2D.store_row_direct(i, gp, p, q);
			}
			// Here the completion text comes before the optional save, so after a save the saved
			// message is the one left showing.
			StatusStripLabel2.Text = "drift correction (F2) finished";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_DC_F1_Click(object sender, System.EventArgs e) {
			// polinomial drift correct along F1
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			// Each of the q.SI columns is drift-corrected in place inside gp.rows_real over
			// q_f1.SI points.
			for (int i=0; i<q.SI; i++) {
				baseline.drift_corr(gp.rows_real, i, q_f1.SI);
			}
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}
			StatusStripLabel2.Text = "drift correction (F1) finished";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_HW_F1_Click(object sender, System.EventArgs e) {
			// HOGWASH along F1 only
			if (gp.rows_real == null) {
				MessageBox.Show("There are no processed 2D data", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Cursor = Cursors.WaitCursor;
			// The F1 HOGWASH step works directly on the shared 2D state; the rest follows the
			// other 2D handlers.
			hogwash.hogwash_f1(gp, q, p_f1, q_f1);
			// save file if required
			if (gp.auto_save) {
				file_util.save_proc_2D(false, gp, q, q_f1);
				StatusStripLabel2.Text = "2D Processed data saved";
				StatusStrip.Refresh();
			}           
			StatusStripLabel2.Text = "HOGWASH Processing (F1) finished";
			StatusStripLabel1.Text = "Ready";
			Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2DTiltJres_Click(object sender, System.EventArgs e) {
			// shear processed data along F2
			int j = 0;
			float[] rows = new float[q.SI];
			double slope = q.hzperpt/q_f1.hzperpt;
			Cursor = Cursors.WaitCursor;
			for (int i=0; i<q_f1.SI; i++) {
				// zero out row data to speed up processing
				for (j=0; j<q.SI; j++) 
				{
					// The row is copied out and zeroed first, so points with no source after the
					// shift stay zero.
					rows[j] = gp.rows_real[i,j];
					gp.rows_real[i,j] = 0;
				}
				for (j=0; j<q.SI; j++) 
				{
					// Example: slope 0.5, q_f1.SI 128, row 0 gives round(0.5 * -64) = -32, so
					// point j takes old point j+32. Only source indices from 1 to q.SI-1 are
					// copied.
					int row_index =  Convert.ToInt32(slope*(i-q_f1.SI/2));
					if ((j-row_index > 0) && (j-row_index < q.SI))
					{
						gp.rows_real[i, j] = rows[j-row_index];
					}
				}
			}         
			Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_F2Proj_Click(object sender, System.EventArgs e) {
			// integrate selected F2 region vs. F1
			util_2D.calc_F2_projection(gp, q, q_f1);
			string dx_file = String.Format ("{0}f2_proj.dx", q.data_folder);
			dx_util.write_jdx_f2_proj(dx_file, gp, q, q_f1);
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessing2D_F1Proj_Click(object sender, System.EventArgs e) {
			// integrate selected F1 region vs. F2
			util_2D.calc_F1_projection(gp, q, q_f1);
			string dx_file = String.Format ("{0}f1_proj.dx", q.data_folder);
			dx_util.write_jdx_f1_proj(dx_file, gp, q, q_f1);
			this.DrawingPanel.Invalidate();
		}
		private void MenuProcessing_2D_F2_Sum_Click(object sender, System.EventArgs e) {
			// sum selected F2 region vs. F1
			util_2D.calc_F2_sum(gp, q, q_f1);
			string dx_file = String.Format ("{0}f2_sum.dx", q.data_folder);
			dx_util.write_jdx_f2_proj(dx_file, gp, q, q_f1);
			DrawingPanel.Invalidate();
		}
		private void MenuProcessing_2D_F1_Sum_Click(object sender, System.EventArgs e) {
			// sum selected F1 region vs. F2
			util_2D.calc_F1_sum(gp, q, q_f1);
			string dx_file = String.Format ("{0}f1_sum.dx", q.data_folder);
			dx_util.write_jdx_f1_proj(dx_file, gp, q, q_f1);
			DrawingPanel.Invalidate();
		}
	}
}
