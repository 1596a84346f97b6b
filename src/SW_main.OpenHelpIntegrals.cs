/*
 * Opens NMR data files in several formats, and also handles the help menu and the integral dialog
 * for the main form. Each loader records the file path and folder. It then fills the shared
 * parameter pairs from a format-specific reader: p/q for the direct dimension, p_f1/q_f1 for the
 * indirect one, and p_f2/q_f2 for the third dimension. Next it loads data into gp, sets the
 * frequency window gp.freq1 = offset and gp.freq2 = offset minus SW*SFO1 (in hertz), rescales the
 * view and marks the active workspace as holding data. The integral handlers all work on
 * gp.integrals, gp.n_integrals and gp.current_integral, and each ends by invalidating DrawingPanel
 * so the plot is redrawn.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;

namespace SpinWorks {
	public partial class SW_main: Form {

		/// <summary>
		/// Loads a 3D ser data set. It reads acquisition parameters from acqus into p/q, from
		/// acqu2s into p_f2/q_f2 and from acqu3s into p_f1/q_f1, then looks for processing
		/// parameters under pdata. Missing values are filled with defaults, and the first plane is
		/// loaded for a 2D-style display.
		/// </summary>
		private void FileOpenBruker_3D(string FileName) {
			// Reused for each acquisition-parameter read, so when it is tested after the reads it
			// reflects only the acqu3s result.
			bool f3_flag = false;
			bool f3_data = false;
			bool f2_flag = false;
			bool f1_flag = false;
			// Becomes true once a pdata folder's proc file is read; this stops the folder search.
			bool f1_read_f3 = false;

			/* -- free up old memory ----------- */
			util_2D.free_ser(gp);
			// The previous ser data and row buffers are released before anything new is read, so
			// they are gone even if this open fails later.
			util_2D.free_rows(true, true, true, true, gp);
			/* --------------------------------- */
			q.data_path = FileName;
			FileInfo fi = null;
			try {
				// FileInfo throws on a malformed path. The folder is stored with a trailing
				// separator so file names can be appended directly.
				fi = new FileInfo(q.data_path);
				q.data_folder = fi.DirectoryName + sep;
			}
			catch (Exception e) {
				util.show_and_log("FileOpenBruker_3D():, cannot open: " + FileName, e.Message);
				return;
			}
			// Mode 3 is the FID view, as the jdf loader's comment labels it.
			gp.display_mode = 3;
			p.REVERSE = false;
			p_f2.REVERSE = false;
			p_f1.REVERSE = false;
			q.par_path = q.data_folder + "acqus";
			f3_flag = file_util.get_par(q.par_path, p, q, gp);
			if (!f3_flag) {
				util.show_and_log("FileOpenBruker_3D(): cannot read 'acqus': " + q.par_path);
			}
			if (gp.log_on) {
				if (f3_flag) {
					util.log_error(q.par_path + " has been read");
				}
			}
			q.par_path= q.data_folder + "acqu2s";
			f3_flag = file_util.get_par(q.par_path, p_f2, q_f2, gp);
			if (!f3_flag) {
				util.show_and_log("FileOpenBruker_3D(): cannot read 'acqu2s': " + q.par_path);
			}
			if (gp.log_on) {
				if (f3_flag) {
					util.log_error(q.par_path + " has been read");
				}
			}
			q.par_path = q.data_folder + "acqu3s";
			f3_flag = file_util.get_par(q.par_path, p_f1, q_f1, gp);
			if (!f3_flag) {
				util.show_and_log("FileOpenBruker_3D(): cannot read 'acqu3s': " + q.par_path);
			}
			if (gp.log_on) {
				if (f3_flag) {
					util.log_error(q.par_path + " has been read");
				}
			}
			// Tries pdata/1, pdata/2 and pdata/3 in that order and stops at the first folder whose
			// proc file reads. For example, if only pdata/2/proc exists, i = 2 supplies every
			// processing file and the title.
			for (int i = 1; (f1_read_f3 == false) && (i <= 3); i++) {
				q.par_path= string.Format("{0}pdata{1}{2}{3}proc", q.data_folder, sep, i, sep);
				q.titlepath= string.Format("{0}pdata{1}{2}{3}title", q.data_folder, sep, i, sep);
				string procs_path = string.Format("{0}pdata{1}{2}{3}procs", q.data_folder, sep, i, sep);
				f1_read_f3 = file_util.get_par(q.par_path, p, q, gp);
				
				if (gp.log_on) {
					if (f1_read_f3) {
						util.log_error(q.par_path + " has been read");
					}
				}
				// The procs file is read on every pass, even when proc failed, so SF can be
				// updated from a folder that is then skipped.
				file_util.get_SF(procs_path, p, q, gp);
				
				// proc2 and proc3 are only attempted inside a folder whose proc was read. When no
				// folder qualifies, f2_flag and f1_flag stay false and all three dimensions get
				// defaults below.
				if (f1_read_f3) {
					// The proc2 and proc3 paths, like the proc2s and proc3s paths, follow the
					// folder found by the loop.
					q.par_path = q.data_folder + string.Format("pdata{0}{1}{2}proc2", sep, i, sep);
					string proc2s_path = string.Format("{0}pdata{1}{2}{3}proc2s", q.data_folder, sep, i, sep);

					f2_flag = file_util.get_par(q.par_path, p_f2, q_f2, gp);
					if (gp.log_on) {
						if (f1_read_f3) {
							util.log_error(q.par_path+" has been read");
						}
					}
					
					file_util.get_SF(proc2s_path, p_f2, q_f2, gp);
					if (!f2_flag) {
						util.show_and_log("FileOpenBruker_3D(): cannot read 'proc2': " + proc2s_path);
					}
					
					q.par_path = q.data_folder + string.Format("pdata{0}{1}{2}proc3", sep, i, sep);
					string proc3s_path = string.Format("{0}pdata{1}{2}{3}proc3s", q.data_folder, sep, i, sep);

					f1_flag = file_util.get_par(q.par_path, p_f1, q_f1, gp);
					if (gp.log_on) {
						if (f1_read_f3) {
							util.log_error(q.par_path+" has been read");
						}
					}
					file_util.get_SF(proc3s_path, p_f1, q_f1, gp);
					if (!f1_flag) {
						util.log_error("FileOpenBruker_3D(): cannot read 'proc3s': " + proc3s_path);
					}
					q.titlepath= string.Format("{0}pdata{1}{2}{3}title", q.data_folder, sep, i, sep);
					try {
						// Any failure to read the title leaves "no title" as the plot title and
						// logs the reason.
						System.IO.StreamReader titlef = new System.IO.StreamReader(q.titlepath);
						gp.plot_title = titlef.ReadToEnd();
						titlef.Close();
				    } 
					catch (Exception er) {
						gp.plot_title = "no title";
						util.log_error(er.Message, gp.scratch_folder);
					}
				}
			}
			// Default direct-dimension processing: SI = TD and SF = SFO1. Example: SW = 10, SF =
			// 400 and SI = 16384 give hzperpt = 4000/16384 ≈ 0.244 Hz and offset = 2000 Hz.
			if (!f1_read_f3) {
				util.show_and_log("FileOpenBruker_3D(): creating default X (F3) processing parameters");
				q.SI = q.TD;
				p.SI = q.SI;
				q.SF = q.SFO1;
				p.SF = q.SF;
				q.hzperpt = q.SW * p.SF / p.SI;
				q.offset = q.SW * q.SF/2.0;
				q.OFFSET = (float)(q.SW/2.0);
				p.OFFSET = q.OFFSET;
			}
			if (!f2_flag) {
				util.show_and_log("FileOpenBruker_3D(): creating default Z (F2) processing parameters");
				q_f2.SI= q_f2.TD;
				p_f2.SI= q_f2.SI;
				q_f2.SF= q_f2.SFO1;
				p_f2.SF= q_f2.SF;
				q_f2.offset = q_f2.SW * q_f2.SF/2.0;
				q_f2.OFFSET = (float)(q_f2.SW/2.0);
				p_f2.OFFSET = q_f2.OFFSET;
				q_f2.hzperpt = q_f2.SW*p_f2.SF / p_f2.SI;
			}
			if (!f1_flag) {
				util.show_and_log("FileOpenBruker_3D(): creating default Y (F1) processing parameters");
				q_f1.SI = q_f1.TD;
				p_f1.SI = q_f1.SI;
				q_f1.SF = q_f1.SFO1;
				p_f1.SF = q_f1.SF;
				q_f1.offset = q_f1.SW * q_f1.SF/2.0;
				q_f1.OFFSET = (float)(q_f1.SW/2.0);
				p_f1.OFFSET = q_f1.OFFSET;
				q_f1.hzperpt = q_f1.SW*p_f1.SF/p_f1.SI;
			}
			// When q.SI is nonzero, hzperpt is recomputed from the transmitter frequency SFO1
			// instead of SF, replacing any value set above.
			if (q.SI != 0) {
				q.hzperpt = q.SW * q.SFO1 / p.SI;
			}
			if (q_f2.SI != 0) {
				q_f2.hzperpt = q_f2.SW*q_f2.SFO1 / p_f2.SI;
			}
			if (q_f1.SI != 0) {
				q_f1.hzperpt = q_f1.SW*q_f1.SFO1 / p_f1.SI;
			}
			// (SFO1 - SF) is a difference in MHz, so the factor 1e6 turns it into hertz. Adding
			// half the sweep width in hertz gives the left edge. Example: SFO1 = 400.13, SF =
			// 400.10 and SW = 20 give 30000 + 4001.3 = 34001.3 Hz.
			q.offset = (q.SFO1 - p.SF) * 1.0e6 + q.SW*q.SFO1/2.0;
			q_f2.offset = (q_f2.SFO1 - p_f2.SF) * 1.0e6 + q_f2.SW*q_f2.SFO1/2.0;
			q_f1.offset = (q_f1.SFO1 - p_f1.SF) * 1.0e6 + q_f1.SW*q_f1.SFO1/2.0;
			/* -- check for veer values ----- */
			if (Math.Abs(q.SF-q.SFO1)/q.SFO1 > 0.1) {
				util.show_and_log("FileOpenBruker_3D(): reference frequency out of range (X dimension)!" + "\nmanual referencing required");
				q.SI = q.TD;
				p.SI = q.SI;
				q.SF = q.SFO1;
				p.SF = p.SFO1;
			}
			if (Math.Abs(q_f2.SF-q_f2.SFO1)/q_f2.SFO1 > 0.1) {
				util.show_and_log("FileOpenBruker_3D(): reference frequency out of range (Y dimension)!" + "\nmanual referencing required");
				q_f2.SF = q_f2.SFO1;
				p_f2.SF = p_f2.SFO1;
			}
			if (Math.Abs(q_f1.SF-q_f1.SFO1)/q_f1.SFO1 > 0.1) {
				util.show_and_log("FileOpenBruker_3D(): reference frequency out of range (Z dimension)!" + "\nmanual referencing required");
				q_f1.SF = q_f1.SFO1;
				p_f1.SF = p_f1.SFO1;
			}
			// Only a positive return counts as a successful read of the ser file.
			int error = file_util.get_ser_buffer(q.data_path, gp);
			if (error > 0) {
				f3_data = true;
			}
			if (!f3_data) {
				util.show_and_log("FileOpenBruker_3D(): cannot read 'ser': ", q.data_path);
				gp.display_mode = 3; /* set if par file not in right directory */
				return;
			}
		    try {
			// Holds one plane of q_f1.TD rows by q.TD points. An allocation failure ends the open
			// with a message.
			gp.ser = new double[q_f1.TD,q.TD];
		    } 
			catch (Exception e) {
				util.show_and_log("FileOpenBruker_3D(): allocation error " + e.Message);
				return;
			}
		    file_util.get_ser_XZ(0, gp, q, q_f1, q_f2);

			// A nonzero FnMODE sets MC2 to one less, so FnMODE 3 gives MC2 = 2; zero leaves MC2
			// unchanged.
			if (q_f2.FnMODE != 0) {
				p_f2.MC2 = q_f2.FnMODE - 1;
			}
			if (q_f1.FnMODE != 0) {
				p_f1.MC2 = q_f1.FnMODE - 1;
			}
			// f3_data is always true here, because a failed ser read has already returned. The
			// display setup therefore depends only on whether acqu3s was read.
			if (f3_data) {
				if (f3_flag) {
					util.free_proc(gp);
					util.alloc_proc(gp, p, q);
					util.free_calc(gp);
					util_2D.load_display_2D_ser(0, gp, q);
					gp.cursor_flag = 0;
					gp.freq1 = q.offset;
					gp.freq2 = q.offset - q.SW*q.SFO1;
					// The indirect axis of the displayed plane uses the acqu3s parameters (q_f1),
					// not the acqu2s ones.
					gp.freq1_indirect = q_f1.offset;
					gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
					util_2D.calc_scale_factors_2D(gp, q, q_f1);
				}
			}
			/* ------------------------------------------ */
			/* --- Bruker inverts phase, so reset it ---- */
			p_f2.PHC0 = -p_f2.PHC0;
			p_f2.PHC1 = -p_f2.PHC1;
			p_f1.PHC0 = -p_f1.PHC0;
			p_f1.PHC1 = -p_f1.PHC1;
			/* -------------------------------------------------------*/
			/* -- do not allow files to dominate over command line --*/
			q.PHC0 = 0.0;
			q_f2.PHC0 = 0.0;
			q_f1.PHC0 = 0.0;
			q.PHC1 = 0.0;
			q_f2.PHC1 = 0.0;
			q_f1.PHC1 = 0.0;
			p.lp = 0;
			p_f2.lp = 0;
			p_f1.lp = 0;
			p_f2.lp_pred = q_f2.TD; /* prepare New Linear Prediction server */
			// The predictor takes half of the time-domain points as input; TD = 256 gives lp_pred
			// = 256 and lp_input = 128.
			p_f2.lp_input = q_f2.TD / 2;
			p_f1.lp_pred = q_f1.TD;
			p_f1.lp_input = q_f1.TD / 2;
			// Short indirect dimensions (under 128 points) get 8 prediction coefficients; longer
			// ones keep their existing count.
			if (q_f2.TD < 128) {
				p_f2.lp_coef = 8;
			}
			if (q_f1.TD < 128) {
				p_f1.lp_coef = 8;
			}
			// The transform size is raised to at least TD/2; for example TD = 2048 with SI = 512
			// becomes SI = 1024.
			if (p.SI < (q.TD/2)) {
				 p.SI = q.TD/2;
			}
			/* --- set F1 view parameters -----*/
			if (p_f2.SI < (q_f2.TD/2)) {
				 p_f2.SI = q_f2.TD/2;
			}
			if (p_f1.SI < (q_f1.TD/2)) {
				 p_f1.SI = q_f1.TD/2;
			}
			/* ------------------------------------------ */
			if (gp.rows_real == null || (gp.auto_load == false)) {
				util.hscale(gp);
				util.rescale(gp, q);
				gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
			}
			// The plot width is capped at 260 on A4 paper and at 240 otherwise.
			if (gp.a4_paper) {
				if(gp.plot_xsize > 260) {
					 gp.plot_xsize = 260;
				}
			}
			else if(gp.plot_xsize > 240) {
					 gp.plot_xsize = 240;
			}
			StatusStripLabel2.Text = "File Opened";
			StatusStrip.Refresh();
			if (gp.log_on) {
				util.log_error(FileName + " Opened", gp.scratch_folder);
			}
		}

		/// <summary>
		/// Reads a one-dimensional jdf file. The return value of the parameter read selects the
		/// data reader: 2 reads an FID and 1 reads a spectrum, while zero or less aborts.
		/// </summary>
		private void FileOpenJEOL_1D(string FileName) {
			int error;

		/* -- load parameters -------------- */
			q.data_path= FileName;
			error = jdf_util.get_jdf_pars(q.data_path, gp, p, p_f1, q, q_f1);
			if(error <= 0) {
				util.show_and_log("FileOpenJEOL_1D(): cannot open JEOL parameter file: ", q.data_path);
				gp.display_mode = 0;
				// Each failure path restores the default cursor and resets the display mode before
				// returning.
				Cursor = Cursors.Default;
				return;
			}
		/* --- load data file --------------- */
			if (error == 2) {
				gp.display_mode = 3; /* FID */
				// Only the FID branch frees the old FID buffer before reading.
				util.free_fid(gp);
				error = jdf_util.get_jdf_fid_1D(q.data_path, gp, q);
				if (error <= 0) { /* no file error */
					util.show_and_log("FileOpenJEOL_1D(): cannot open JEOL fid file: ", q.data_path);
					gp.display_mode = 0;
					Cursor = Cursors.Default;
					return;
				} 
			}
			else if (error == 1) {
				gp.display_mode = 0; /* Spectrum */
				error = jdf_util.get_jdf_spect_1D(q.data_path, gp, q);
				if (error <= 0) {
					util.show_and_log("FileOpenJEOL_1D(): cannot open JEOL spectrum` file: ", q.data_path);
					gp.display_mode = 0;
					Cursor = Cursors.Default;
					return;
				} 
			}
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SFO1*q.SW;
			util.hscale(gp);
			util.rescale(gp, q);
			p.lp = 0;
			set1D();

			// Marks the current workspace as loaded, which the error returns above never reach.
			ws[active_ws].has_data = true;
			StatusStripLabel2.Text = "File Opened";
			if (gp.log_on) {
				util.log_error(FileName + " Opened", gp.scratch_folder);
			}
		}

		/// <summary>
		/// Reads a two-dimensional jdf file. Only a parameter result of 2 triggers the FID read;
		/// after that the first row block is loaded for display and the axes are scaled from q and
		/// q_f1.
		/// </summary>
		private void FileOpenJEOL_2D(string FileName) {
			int error;

			/* -- load parameters -------------- */
			q.data_path = FileName;
			error = jdf_util.get_jdf_pars(q.data_path, gp, p, p_f1, q, q_f1);
			if (error <= 0) {
				util.show_and_log("FileOpenJEOL_1D(): cannot open JEOL parameter file: ", q.data_path);
				gp.display_mode = 0;
				Cursor = Cursors.Default;
				return;
			}
			/* --- load data file --------------- */
			if (error == 2) {
				gp.display_mode = 3; /* FID */
				error = jdf_util.get_jdf_fid_2D(q.data_path, gp, q, q_f1);
				if (error <= 0) {
					util.show_and_log("FileOpenJEOL_2D(): cannot open JEOL fid file: ", q.data_path);
					gp.display_mode = 0;
					Cursor = Cursors.Default;
					return;
				}
			}
			/** ---- load data into scratch buffers sized for display ---**/
			util.alloc_proc(gp, p, q);
			util_2D.load_display_2D_ser(0, gp, q);
			gp.cursor_flag = 0;
			util_2D.calc_scale_factors_2D(gp, q, q_f1);
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SFO1 * q.SW;
			gp.freq1_indirect= q_f1.offset;
			gp.freq2_indirect= q_f1.offset - q_f1.SW * q_f1.SFO1;
			p.lp = 0;
			// The indirect frequency window is set before set2D, unlike the CDFF loader, which
			// sets it afterwards.
			set2D();

			ws[active_ws].has_data = true;
			StatusStripLabel2.Text = "File Opened";
			if (gp.log_on) {
				util.log_error(FileName + " Opened", gp.scratch_folder);
			}
		}

		/// <summary>
		/// Reads a JCAMP-DX file. A parameter-read result of 5 selects the FID reader and 3 selects
		/// the spectrum reader.
		/// </summary>
		private void FileOpenJDX(string FileName) {
			int error;
			/* -------------------------------------- */
			error = dx_util.read_jdx_pars(FileName, gp, p, q);
			if (error == 5) {
				dx_util.read_jdx_fid(FileName, gp, p, q);
			}
			else if (error == 3) {
				dx_util.read_jdx_spect(FileName, gp, p, q);
			}
			// Checked after dispatch: a result of zero or less matches neither reader code, so
			// nothing has been read when this returns.
			if (error <= 0) {
				gp.display_mode = 0;
				util.show_and_log("Cannot read: " + FileName, " Possible corrupt file");
				return;
			}
			q.data_path = FileName;
			// This status text is replaced by "File Opened" before the method ends.
			StatusStripLabel2.Text= string.Format("JDX Read: {0} points", error);
			gp.cursor_flag = 0;
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SW*q.SFO1;
			util.hscale(gp);
			util.rescale(gp, q);
			gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
			// Small data sets get a larger integral scale. For example, data_max = 50 multiplies
			// integ_scale by 1000, and data_max of 1000 or more leaves it as it is.
			if (gp.data_max < 10.0) {
				gp.integ_scale = gp.integ_scale * 10000.0;
			}
			else if (gp.data_max < 100.0) {
				gp.integ_scale = gp.integ_scale * 1000.0;
			}
			else if (gp.data_max < 1000.0) {
				gp.integ_scale = gp.integ_scale * 100.0;
			}
			set1D();
			DrawingPanel.Invalidate();
			StatusStripLabel2.Text = "File Opened";
			StatusStrip.Refresh();
			if (gp.log_on) {
				util.log_error(FileName + " Opened", gp.scratch_folder);
			}
		}

		/// <summary>
		/// Reads a CDFF type 2 file. domain_type and data_mode choose between a 1D FID, a ser data
		/// set and a spectrum; any other combination loads no data but still sets up the display.
		/// </summary>
		private void FileOpenCDFF(string FileName) {
		/* --------------------------------------- */
			int error;
		/* ----------------------------------- */
			q.data_path = FileName;
			error = file_util.get_cdff_type_2_pars(FileName, gp, p, q, p_f1, q_f1);
			if (error <= 0) {
				util.show_and_log("Cannot read: " + FileName, "possible corrupt file");
				return;
			}
			// The old fid, processing and calculation buffers are released and the processing
			// buffers are reallocated from p/q before the data is read.
			util.free_fid(gp);
			util.free_proc(gp);
			util.free_calc(gp);
			util.alloc_proc(gp, p, q);
			if (q.domain_type == 0 && q.data_mode == 0) {
				gp.display_mode = 3;
				file_util.get_cdff_type_2_fid(FileName, gp.vblock, gp, q);
			}
			else if (q.domain_type == 0 && q.data_mode == 1) {
				gp.display_mode = 3;
				file_util.get_cdff_type_2_ser(FileName, gp, q, q_f1);
			}
			else if (q.domain_type == 1) {
				gp.display_mode = 0;
				file_util.get_cdff_type_2_spect(FileName, gp.vblock, gp, q);
			}
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SFO1*q.SW;
			util.hscale(gp);
			util.rescale(gp, q);
			p.lp = 0;
			// data_mode 1 means two-dimensional data, so the indirect frequency window is set from
			// q_f1 only in that case.
			if (q.data_mode == 1) {
				set2D();
				gp.freq1_indirect = q_f1.offset;
				gp.freq2_indirect = q_f1.offset - q_f1.SFO1*q_f1.SW;
			} 
			else {
				 set1D();
			}
			
			ws[active_ws].has_data = true;
			StatusStripLabel2.Text = "File Opened";
			if (gp.log_on) {
				util.log_error(FileName + " Opened");
			}
		}

		/// <summary>
		/// Reads two-dimensional pipe data into gp, copies the sizes into p and p_f1, and then
		/// derives the maximum, the noise, the scale factors and the default contour levels, in
		/// that order, before showing the data as mode 1.
		/// </summary>
		private void FileOpenNMRPipe(string FileName) {
			int error;
		/* -------------------------------------------- */
		/* ------------------------------------------- */
			FileInfo fi = null;
			try {
				fi = new FileInfo(FileName);
				// The folder is derived here because the reader takes only the file name.
				q.data_folder = fi.DirectoryName + sep;
			}
			catch (Exception e) {
				util.show_and_log("FileOpenNMRPipe(): " + q.data_folder, e.Message);
				return;
			}
			error = NMRPipe.read_pipe_data(FileName, gp, q, q_f1);
			if (error <= 0) {
				util.show_and_log("cannot open: " + FileName, "possible corrupt file");
				return;
			}
			p.SI = q.SI;
			p_f1.SI = q_f1.SI;
			util.free_proc(gp);
			util.alloc_proc(gp, p, q);
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SW*q.SFO1;
			gp.freq1_indirect = q_f1.offset;
			gp.freq2_indirect = q_f1.offset - q_f1.SW*q_f1.SFO1;
			gp.cursor_flag = 0;
			gp.data_max_2D = util_2D.max_2D(gp, q, q_f1);
			gp.data_noise = util_2D.noise_2D(gp, q, q_f1);
			util_2D.calc_scale_factors_2D(gp, q, q_f1);
			util_2D.calc_default_levels_2D(gp);
			gp.display_mode = 1;
			set2D();
			// Flags a fresh 2D view for the drawing code.
			gp.new_2D_view = true;

			ws[active_ws].has_data = true;
			DrawingPanel.Invalidate();
			StatusStripLabel2.Text = "File Opened";
			StatusStrip.Refresh();
			if (gp.log_on) {
				util.log_error(FileName + " Opened", gp.scratch_folder);
			}
		}

		/// <summary>
		/// One-dimensional variant: reads only q, shows the data as a spectrum (mode 0) and scales
		/// the view to 80 % of the panel height.
		/// </summary>
		private void FileOpenNMRPipe_1D(string FileName) {
			int error;
		/* -------------------------------------------- */
		/* ------------------------------------------- */
			FileInfo fi = null;
			try {
				fi = new FileInfo(FileName);
				q.data_folder = fi.DirectoryName + sep;
			}
			catch (Exception e) {
				util.show_and_log("FileOpenNMRPipe_1D(): " + q.data_folder, e.Message);
				return;
			}
			error= NMRPipe.read_pipe_data_1D(FileName, gp, q);
			if (error <= 0) {
				util.show_and_log("cannot open: " + FileName, "possible corrupt file");
				return;
			}
			p.SI = q.SI;
			gp.display_mode = 0;
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SW*q.SFO1;
			gp.cursor_flag = 0;
			util.hscale(gp);
			util.rescale(gp, q);
			gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
			set1D();

			DrawingPanel.Invalidate();
			StatusStripLabel2.Text = "File Opened";
			StatusStrip.Refresh();
			if (gp.log_on) {
				util.log_error(FileName+ " Opened", gp.scratch_folder);
			}
		}

		/// <summary>
		/// Reads parameters from acqu.par in the data file's folder, then reads either a fid
		/// (data_mode 0) or a ser file (any other mode) from the chosen path.
		/// </summary>
		private void FileOpenMagritek(string FileName) {
			int error;

			q.data_path = FileName;
			FileInfo fi = null;
			try {
				fi = new FileInfo(FileName);
				q.data_folder = fi.DirectoryName + sep;
			}
			catch (Exception e) {
				util.show_and_log("FileOpenMagritek(): " + q.data_folder, e.Message);
				return;
			}
			string parfile = q.data_folder + "acqu.par";
			file_util_Magritek.get_par(parfile, gp, p, q, p_f1, q_f1);
			p.SI = q.SI;
			util.free_proc(gp);
			util.free_calc(gp);
			util.alloc_proc(gp, p, q);
			// Processing buffers are allocated from p/q before the data read, so a failed read
			// leaves them freshly allocated but empty.
			if (q.data_mode == 0) {
				error = file_util_Magritek.get_fid(q.data_path, q, gp);
				if (error <= 0) {
					util.show_and_log("FileMagritek(): cannot open Magritek fid file: ", q.data_path);
					Cursor= Cursors.Default;
					gp.display_mode = 0;
					return;
				}
			}
			else {
				error = file_util_Magritek.get_ser(q.data_path, q, q_f1, gp);
				if (error <= 0) {
					util.show_and_log("FileMagritek(): cannot open Magritek ser file: ", q.data_path);
					Cursor= Cursors.Default;
					gp.display_mode = 0;
					return;
				}
			}
			gp.freq1 = q.offset;
			gp.freq2 = q.offset - q.SW*q.SFO1;
			gp.cursor_flag = 0;
			// For 2D data the indirect size, window, maximum, noise, scale factors and contour
			// levels are set up before set2D.
			if (q.data_mode == 1) {
				p_f1.SI = q_f1.SI;
				gp.freq1_indirect = q_f1.offset;
				gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
				gp.data_max_2D = util_2D.max_2D(gp, q, q_f1);
				gp.data_noise = util_2D.noise_2D(gp, q, q_f1);
				util_2D.calc_scale_factors_2D(gp, q, q_f1);
				util_2D.calc_default_levels_2D(gp);
				gp.display_mode = 1;
				set2D();
				gp.new_2D_view = true;
			}
			else {
				util.hscale(gp);
				util.rescale(gp, q);
				gp.expt_scale = gp.dysize * 0.8/gp.data_max;
				set1D();
			}
			// Runs after both branches, so the final display mode is 3 even when the 2D branch set
			// it to 1.
			gp.display_mode = 3;
			ws[active_ws].has_data = true;
			DrawingPanel.Invalidate();
			StatusStripLabel2.Text = "File Opened";
			StatusStrip.Refresh();
			if (gp.log_on) {
				util.log_error(FileName + " Opened");
			}
		}

		/// <summary>
		/// Loads raw data into working buffers according to q.data_mode. It returns false if the
		/// load fails, leaving q's phase untouched. Otherwise it clears q's phase and returns true,
		/// including for a data_mode that loads nothing.
		/// </summary>
		public static bool get_data(global_par gp, data_par p, data_par q) {
			if (q.data_mode == 0) {
				if (!Fft.load_fid(gp, p, q)) {
					return false;
				}
			}
			else if (q.data_mode == 1) {
				// The 2D load needs a processing buffer; if none exists it allocates 4 * SI, for
				// example 32768 for SI = 8192.
				if (gp.proc_buffer == null || gp.proc_buffer_size == 0) {
					util.alloc_proc_buffer(4 * p.SI, gp);
				}
				if (!util_2D.load_fid_2D_dir(gp.block_2D, gp, p, q)) {
					return false;
				}	
			}	
			/* --- reset phase as it is now in clear ------- */
			q.PHC0 = 0.0;
			q.PHC1 = 0.0;
			return true;
		}

		/*============== command line open ==================*/
		private void OpenFromCommandLine(string file_name) {
			// Sets a 900 by 700 drawing size, disables linear prediction and sets fcor to 0.5
			// before opening the file named on the command line.
			if (gp.log_on) {
				util.log_error("Opening " + file_name + "from command line", gp.scratch_folder);
			}
			gp.dysize = 700;
			gp.dxsize = 900;
			p.lp= 0;
			p_f1.lp = 0;
			p.fcor= 0.5;
			OpenSelectedFile(file_name);

			/* ---- record base folder ------------ */
			FileInfo fi = new FileInfo(file_name);
			string file_short = fi.Name;
			if (q.data_type == 0) {
				if (file_short.Equals("fid") || file_short.Equals("ser")) {
					// Strips the last three characters of the data folder to get the base folder;
					// for example "C:\data\sample\10\" becomes "C:\data\sample\".
					gp.base_folder = q.data_folder.Remove(q.data_folder.Length - 3, 3);
				}
			}
			/* -------------------------------- */
			DrawingPanel.Invalidate();
		}

		/*======================================*/

		/*---- this is automatically called when toolstrip dropdown opens ---*/
		private void helpToolStripMenuItem_DropDownOpened(object sender, EventArgs e) {
		}

		/* ------------ About -------------------------------*/
		private void MenuHelpAbout_Click(object sender, EventArgs e) {
			// Shown modally, so the main form waits until the box closes.
			AboutBox about_box = new AboutBox();
			about_box.ShowDialog();
		}

		private void MenuHelpViewManual_Click(object sender, EventArgs e) {
			// Starts the PDF manual from the module folder with its associated program. A failure
			// is shown in a message box and always logged, whether or not logging is on.
			string help_path = gp.module_folder + sep + "SpinWorks_4.pdf";
			if (gp.log_on) {
				util.log_error(help_path);
			}
			try {
				System.Diagnostics.Process.Start(help_path);
			}
			catch (Exception err) {
				MessageBox.Show(string.Format("Cannot open PDF help file: \n{0} \n{1}", help_path, err.Message),
				                 "SpinWorks 4",
				                 MessageBoxButtons.OK,
				                 MessageBoxIcon.Error);
				util.log_error(string.Format("Cannot open PDF help file: \n   {0} \n   {1}", help_path, err.Message));
			}
		}

		private void MenuHelpViewManual_doc_Click(object sender, EventArgs e) {
			// Same as the PDF handler, but opens the .docx manual.
			string help_path = gp.module_folder + sep + "SpinWorks.docx";
			if (gp.log_on) {
				util.log_error(help_path);
			}
			try {
				System.Diagnostics.Process.Start(help_path);
			}
			catch (Exception err) {
				MessageBox.Show(string.Format("Cannot open Word (.docx) help file: \n{0} \n{1}", help_path, err.Message),
				                 "SpinWorks 4",
				                 MessageBoxButtons.OK,
				                 MessageBoxIcon.Error);
				util.log_error(string.Format("Cannot open Word (.docx) help file: \n   {0} \n   {1}", help_path, err.Message));
			}
		}

		private void helpToolStripButton_Click(object sender, EventArgs e) {
			// The toolbar help button opens the PDF manual.
			MenuHelpViewManual_Click(sender, e);
		}

		/// <summary>
		/// Opens a modeless integral dialog, at most once while integ_mode is set. It refuses in
		/// spectrum mode when there is no data array, shows the current calibration to five
		/// decimals and wires every dialog event to its handler.
		/// </summary>
		private void IntegrateButton_Click(object sender, EventArgs e) {
			if (gp.integ_mode) {
				return;
			}
			if (gp.display_mode == 0 && gp.data_array == null) {
				System.Windows.Forms.MessageBox.Show("No experimental data to integrate");
				return;
			}
			integ_dialog = new IntegDialog();
			integ_dialog.cal = String.Format(num_format, "{0:F5}", gp.int_cal_value);
			integ_dialog.Show();
			gp.integ_mode = true;
			gp.cursor_flag= 0;
			/* ------ use parent to close down if the parent closes -------- */
			DrawingPanel.Invalidate();
			// With the form as owner, the dialog closes together with the main window.
			integ_dialog.Owner= this;
			integ_dialog.Calibrate += new EventHandler(integ_calibrate_event);
			integ_dialog.DeleteCurrent += new EventHandler(integ_delete_current_event);
			integ_dialog.DeleteAll += new EventHandler(integ_delete_all_event);
			integ_dialog.List += new EventHandler(integ_list_event);
			integ_dialog.Read += new EventHandler(integ_read_event);
			integ_dialog.ScaleUp += new EventHandler(integ_scale_up_event);
			integ_dialog.ScaleDown += new EventHandler(integ_scale_down_event);
			integ_dialog.BiasChanged += new EventHandler(bias_changed_event);
			integ_dialog.SlopeChanged += new EventHandler(slope_changed_event);
			integ_dialog.Integ_2D += new EventHandler(integ_2D_event);
			integ_dialog.IntegClose += new EventHandler(integ_close_event);
		}

		/*---------- delete current integral ---------*/
		private void integ_delete_current_event(object sender, System.EventArgs e) {
			// Marks the integral as deleted by setting its start to -1.0e40 instead of removing
			// it, so the other indices stay valid; the listing skips such entries.
			if (gp.current_integral >= 0 && gp.current_integral < gp.n_integrals) {
				gp.integrals[gp.current_integral].start = -1.0e40;
				gp.cursor_flag= 0;
				gp.current_integral = -1;
			}
			DrawingPanel.Invalidate();
		}
  
		/*------- delete all integrals -------*/
		void integ_delete_all_event(object sender, System.EventArgs e) {
			// Only the count is reset; the old entries stay in the array until they are
			// overwritten.
			gp.n_integrals = 0;
			gp.current_integral = -1;
			DrawingPanel.Invalidate();
		}

		/*---------- integral scale up factor 2 -------*/
		private void integ_scale_up_event(object sender, System.EventArgs e) {
			// Doubles the drawn height of the integral curves.
			gp.integ_scale *= 2.0;
			DrawingPanel.Invalidate();
		}

		/*---------- integral scale down factor 2 -------*/
		private void integ_scale_down_event(object sender, System.EventArgs e) {
			// Halves the drawn height of the integral curves.
			gp.integ_scale *= 0.5;
			DrawingPanel.Invalidate();
		}

		/*----------  calibrate  --------*/
		private void integ_calibrate_event(object sender, System.EventArgs e) {
			// Parses the typed calibration using num_format and returns on a format error. In mode
			// 0 the selected integral's raw value divided by the entered number becomes the
			// factor; for example, 2500 with an entered 2 gives integ_cal = 1250. In mode 1 only
			// the entered value is stored.
			IntegDialog i = (IntegDialog) sender;
			try {
				 gp.int_cal_value = Convert.ToDouble(i.cal, num_format);
			}
			catch (Exception err) {
				util.show_and_log("integ_calibrate_event: number in wrong format" + err.Message);
				return;
			}
			if(gp.display_mode == 0) {	
				if (gp.current_integral >= 0 && gp.current_integral < gp.n_integrals) {
					gp.integ_cal = gp.integrals[gp.current_integral].value / gp.int_cal_value;
					gp.cursor_flag= 0;
					gp.integ_calibrated = true;
				}
				else {
					MessageBox.Show("You must select an integral \n with cursor first");
				}
			}
			else if (gp.display_mode == 1) {
			}
			DrawingPanel.Invalidate();
		}

		/*----------- list integrals in a sepearate file -----------*/
		private void integ_list_event(object sender, System.EventArgs e) {
			int i;
			string integ_path;
			// The list is written to integ.txt in the data folder and replaces any earlier list.
			integ_path = q.data_folder + "integ.txt";
			StreamWriter file;
			try {
				file= new StreamWriter(integ_path);
			}
			catch (Exception err) {
				util.show_and_log("integ_list_event(): " + integ_path, err.Message);
				return;
			}
			file.WriteLine("SpinWorks integral list for:    {0}", q.data_folder);
			file.WriteLine(string.Empty);
			if(gp.display_mode == 1) {
				file.WriteLine("peak #   start(F2 ppm)   end(F2 ppm)  start(F1 ppm)   end(F1 ppm)  intensity  intensity(Absolute)  Label");
			}
			else {
				file.WriteLine("peak #   start (ppm)   end (ppm)  intensity  intensity(Absolute)");
			}
			file.WriteLine(string.Empty);
			// Start and end values are divided by SF to print ppm, and the raw value is divided by
			// 1000. Numbers follow array positions, so deleting integral 2 of 3 prints peaks 1 and
			// 3.
			for (i = 0; i < gp.n_integrals; i++) {
				if (gp.display_mode == 1) {
					if (gp.integrals[i].start > -1.0e40) {
						file.WriteLine("{0,3}    {1,10:0.000}  {2,10:0.000}    {3,10:0.000}  {4,10:0.000}  {5,10:0.0000}   {6,10:0}  {7}",
						i + 1, 
						gp.integrals[i].start/q.SF, 
						gp.integrals[i].end/q.SF,
						gp.integrals[i].start_f1/q_f1.SF, 
						gp.integrals[i].end_f1 / q_f1.SF, 
						gp.integrals[i].scaled,
						gp.integrals[i].value/1000.0,
						gp.integrals[i].label);
					}		
				}
				else {
					if (gp.integrals[i].start > -1.0e40) {
						file.WriteLine("{0,3}    {1,10:0.000}  {2,10:0.000}  {3,10:0.0000}  {4,10:0}",
						i+1,
						gp.integrals[i].start/q.SF, 
						gp.integrals[i].end/q.SF, 
						gp.integrals[i].scaled,
						gp.integrals[i].value/1000.0);
					}
				}
			}
			// Closed before the file is handed to an editor, so the editor sees the complete list.
			file.Close();
			try {
				// Opens the list with the program associated with .txt files.
				System.Diagnostics.Process.Start(integ_path);
			}
			catch (Exception err) {
				util.show_and_log("cannot start editor on: " + integ_path, err.Message);
			}
		}
	}
}
