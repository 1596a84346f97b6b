/*
 * Works out what kind of spectrum data a chosen file holds and loads it into the form's shared
 * objects (q, p, gp and their f1/f2 counterparts). get_data_type sets q.data_type and may switch
 * the view between one, two and three dimensions. The loader methods follow much the same order:
 * derive the data folder, read parameter files, read the raw data, read a title, free and
 * reallocate work buffers, optionally read saved processed data, then compute frequency limits and
 * scaling and update the status bar. gp.display_mode is set to 3 while a load runs, and several
 * failure paths put it back to 0.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;

namespace SpinWorks			
{
	public partial class SW_main : Form	
	{

		/// <summary>
		/// Sets q.data_type in two stages. It first matches the text after the last dot: dx and jdx
		/// give 4, ft, ft2 and ft3 give 6 with data_mode 0, 1 and 2, and jdf gives 2 and reads its
		/// parameters. If none of these match and the CDF parameter reader returns a positive
		/// count, it gives 7. Otherwise it looks for acqus or procpar beside the file. If neither
		/// exists, q.data_type keeps its value from before the call.
		/// </summary>
		void get_data_type(string FileName)
		// get data type from file name
		// old method dependent only on file suffix, now checks contents of directory
		{
			// With no dot in the name, Split returns the whole name, so ext is the full path and
			// none of the extension tests match.
			string[] fname = FileName.Split(new char[] {'.'});
			string ext = fname[fname.Length-1];

			if (ext.Equals("dx")) {
				q.data_type = 4;
				q.data_mode = 0;
				if (gp.log_on) util.log_error("data type from extension: dx");
				return;
			}
			if (ext.Equals("jdx")) {
				q.data_type = 4;
				q.data_mode = 0;
				if (gp.log_on) util.log_error("data type from extension: jdx");
				return;
			}
			if (ext.Equals("ft")) {
				q.data_type = 6;
				q.data_mode = 0;
				if (gp.log_on) util.log_error("data type from extension: ft");
				return;
			}
			if (ext.Equals("ft2")) {
				q.data_type = 6;
				q.data_mode = 1;
				if (gp.log_on) util.log_error("data type from extension: ft2");
				return;
			}
			if (ext.Equals("ft3")) {
				q.data_type = 6;
				q.data_mode = 2;
				if (gp.log_on) util.log_error("data type from extension: ft3");
				return;
			}
			if (ext.Equals("jdf")) {
				q.data_type = 2;
				jdf_util.get_jdf_pars(FileName, gp, p, p_f1, q, q_f1);
				if (gp.log_on) util.log_error("data type from extension: jdf");
				return;
			}
			// This call reads parameters as a side effect. A positive result both identifies the
			// type and fills p, q, p_f1 and q_f1.
			if (file_util.get_cdff_type_2_pars(FileName, gp, p, q, p_f1, q_f1) > 0) {
				q.data_type = 7;
				if (gp.log_on) util.log_error ("data type: CDF");
				return;
			}

		// find directory

			int n_char = FileName.Length-1;
			// Scans back from the last character to the final separator. For "/d/exp/fid" (length
			// 10) the separator is at index 6, so remove is 10-6-1 = 3 and the Remove calls leave
			// "/d/exp/", to which each parameter file name is appended.
			for (; n_char > 0; n_char --) {
				if (FileName[n_char] == sep) break;
			}
			int remove = FileName.Length-n_char-1;

			string varian_npar = FileName.Remove(FileName.Length-remove, remove)
				+ "acqus";
			string bruk_npar = FileName.Remove(FileName.Length-remove, remove)
				+ "acqu3s";
			string bruk3D_npar = FileName.Remove(FileName.Length-remove, remove)
				+ "procpar";

			FileInfo fd = null;
			FileInfo var_par = null;
			FileInfo brk_par = null;
			FileInfo brk3D_par = null;

		// extension not dx, ft, jdf or ser
		// not a binary file

			try {
				fd = new FileInfo(FileName);
				var_par = new FileInfo(varian_npar);
				brk_par = new FileInfo(bruk_npar);
				brk3D_par = new FileInfo(bruk3D_npar);
			}
			catch (Exception exc) {	
				util.show_and_log("get_data_type(): Error getting FileInfo " + FileName, exc.Message);
			}
			// The acqus test comes first, so a folder holding both acqus and procpar is treated as
			// type 0.
			if (var_par.Exists) q.data_type = 0;
			else if (brk3D_par.Exists) q.data_type = 1;

			if (q.data_type == 0) {
                // For type 0 the bare file name chooses the dimension. The fid variants and the
                // 1D_real or 1D_imag results give 1D. The ser variants and 2D_rr give 2D, except
                // plain "ser" with an acqu3s file beside it, which gives 3D.
                if (fd.Name.Equals("fid") ||
                    fd.Name.Equals("fid1") ||
                    fd.Name.Equals("fid2") ||
                    fd.Name.Equals("fid3") ||
                    fd.Name.Equals("1D_real") ||
                    fd.Name.Equals("1D_imag")) {
		        	set1D();                   
				}
				else if (fd.Name.Equals("ser") ||
                         fd.Name.Equals("ser1") ||
                         fd.Name.Equals("ser2") ||
                         fd.Name.Equals("ser3") ||
                         fd.Name.Equals("2D_rr")) {
                    if (fd.Name.Equals("ser") && brk_par.Exists)
		    			set3D();
		    		else
		    			set2D();
				}
				else {
					MessageBox.Show ("Selected name doesn't appear to correspond to a known data type");
					util.log_error("Selected name doesn't appear to correspond to a known data type");
				}
			}
			else if (q.data_type == 1)  {
				// check_mode_varian reads procpar and returns 1, 2 or 3. The user is asked to
				// switch only when data_mode is not already the matching one, with data_mode 0, 1
				// and 2 paired with set1D, set2D and set3D as in the ft branches above.
				if (file_util.check_mode_varian(bruk3D_npar) == 1) {
					if (q.data_mode == 1 || q.data_mode == 2) {
						if (MessageBox.Show ("This appears to 1D data.  Switch to 1D mode?",
							"SpinWorks 4", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) set1D();
					}
				}
				else if (file_util.check_mode_varian(bruk3D_npar) == 2) {
					if (q.data_mode == 0 || q.data_mode == 2) {
						if (MessageBox.Show ("This appears to 2D data.  Switch to 2D mode?",
							"SpinWorks 4", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) set2D();
					}
				}
				else if (file_util.check_mode_varian(bruk3D_npar) == 3) {
					if (q.data_mode == 0 || q.data_mode == 1) {
						if (MessageBox.Show ("This appears to be 3D data.  Switch to 3D mode?",
							"SpinWorks 4", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) set3D();
					}
				}
			}

		}


		/// <summary>
		/// Loads a 1D fid with its procpar parameters from the file's folder. Choosing 1D_real or
		/// 1D_imag reloads the raw fid from the same folder and forces the saved processed spectrum
		/// to be read as well.
		/// </summary>
		void FileOpenVarian(string FileName)
		// load Varian 1D files
		{

			q.data_path = FileName;

			bool do_rdc = false;
			FileInfo fd;

			try {
				fd = new FileInfo(FileName);
				q.data_folder = fd.DirectoryName + sep;
				q.par_path = q.data_folder + "procpar";
			}
			catch (Exception exc) {
				util.show_and_log("FileOpenVarian(): " + q.par_path, exc.Message);
				return;
			}

			if (fd.Name.Equals("1D_real") || fd.Name.Equals("1D_imag")) {
				do_rdc = true;
				q.data_path = q.data_folder + "fid";
			}

			// While the load runs, display_mode stays at 3. Each failure exit sets it back to 0
			// and restores the default cursor.
			gp.display_mode = 3;
			if (!file_util.get_varian_pars(q.par_path, p, p_f1, p_f2, q, q_f1, q_f2)) {
				util.show_and_log("FileOpenVarian(): cannot open Varian parameters, File Open aborted", q.par_path);
				Cursor = Cursors.Default;
				gp.display_mode = 0;
				return;
			}

        	// The old fid buffer is released before the new one is read, so a failed read leaves
        	// no stale fid.
        	util.free_fid(gp);
			if (file_util.get_varian_fid(q.data_path, gp, q) <= 0) {  // get fid
				util.show_and_log("FileOpenVarian(): cannot open Varian fid file, File Open aborted", q.data_path);
				gp.display_mode = 0;
				Cursor = Cursors.Default;
				return;
			}

		// process Title string

			q.titlepath = q.data_folder + "text";
			try {
				StreamReader sr = new StreamReader(q.titlepath);
				gp.plot_title = sr.ReadToEnd();
				sr.Close();
				}
			catch (Exception exc) {
				gp.plot_title = "no title";
				util.log_error(exc.Message, gp.scratch_folder);
				}
			// ReadToEnd yields an empty string rather than null for an empty file, so "no title"
			// from the catch is the usual fallback.
			if (gp.plot_title == null) gp.plot_title = "-";

			util.free_proc(gp);
			util.free_calc(gp);
			// Processing buffers are freed and then reallocated from the newly read p and q, so
			// their sizes follow the current data.
			util.alloc_proc(gp, p, q);

			if (gp.vblock == 1) {
				if (gp.auto_load || do_rdc) {
					// A positive count means saved processed data was read. Only then are the
					// display mode, cursor and integral count reset and saved peaks and integrals
					// loaded.
					if (file_util.read_proc_1D(gp, p, q) > 0) {
						gp.display_mode = 0;
						gp.cursor_flag = 0;
						gp.n_integrals = 0;
        				file_util.read_1D_peaks (gp, q);
       					load_1D_integ();
					}
				}
			}

			gp.freq1 = q.offset;
			// The right-hand edge lies one spectral width below the left. With offset 4000, SFO1
			// 400 and SW 10, freq2 = 4000 - 4000 = 0.
			gp.freq2 = q.offset-q.SFO1*q.SW;

			util.hscale(gp);
			util.rescale(gp, q);
			p.lp = 0;
			// Scales the vertical axis so the largest point fills 80% of the plot height. For
			// dysize 500 and data_max 1000, expt_scale is 0.4, so the maximum is drawn at 400.
			gp.expt_scale = gp.dysize*0.8/gp.data_max;

			// set1D runs last because it sets up the screens from the data and scales computed
			// above.
			set1D();   // initialize Transform, PLRC etc.screens

			ws[active_ws].has_data = true;
			StatusStripLabel2.Text = "File Opened";
			if (gp.log_on) util.log_error(FileName + " Opened", gp.scratch_folder);
			
		}


	/// <summary>
	/// Loads a 2D ser or fid with procpar. Choosing 2D_rr reloads the raw fid and forces the saved
	/// processed planes to be read. The existing ser and row buffers are freed first.
	/// </summary>
	void FileOpenVarian_2D(string FileName)
	{
		bool do_par = false;  // read Varian acqu files
		bool do_ser = false;  // read Varian fid files
		bool do_rdc = false;

	// free workspace

        util_2D.free_ser(gp);
        util_2D.free_rows(true, true, true, true, gp);

	// define paths

		q.data_path = FileName;

		FileInfo fd;

		try {
			fd = new FileInfo(FileName);
			q.data_folder = fd.DirectoryName + sep;
		}
		catch (Exception exc) {
			util.show_and_log("FileOpenVarian2D(): " + FileName, exc.Message);
			return;
		}

		if (fd.Name.Equals("2D_rr")) {
			do_rdc = true;
                q.data_path = q.data_folder + "fid";
		}

		q.par_path = q.data_folder + "procpar";

		gp.display_mode = 3;
		do_par = file_util.get_varian_pars(q.par_path, p, p_f1, p_f2, q, q_f1, q_f2);

		if (!do_par) {
			util.show_and_log("FileOpenVarian_2D(): ,"
				+" cannot read: ", q.par_path);
			return;
		}

		util.free_proc(gp);
		util.alloc_proc(gp, p, q);
		util.free_calc(gp);

	// read title file

		q.titlepath = q.data_folder + "text";
		try {
			StreamReader sr = new StreamReader(q.titlepath);
			// Only the first line of the text file becomes the title. ReadLine returns null on an
			// empty file, which the next line replaces with "-".
			gp.plot_title = sr.ReadLine();
			sr.Close();
			}
		catch (Exception exc) {
			gp.plot_title = "no title";
			util.log_error(exc.Message, gp.scratch_folder);
			}
		if (gp.plot_title == null) gp.plot_title = "-";

		if (file_util.get_varian_ser(q.data_path, gp, q, q_f1) > 0) {
			do_ser = true;
			}

		if (!do_ser) {
			util.show_and_log("FileOpenVarian_2D(): cannot oepen: ", q.data_path);
			gp.display_mode = 0;
			return;
		}

		if (do_ser) {
			if (do_par) {
        		// Plane 0 of the ser data is loaded for display. The direct and indirect frequency
        		// limits then follow the same offset minus width rule as the 1D loader.
        		util_2D.load_display_2D_ser (0, gp, q);
        		gp.cursor_flag = 0;
        		gp.freq1 = q.offset;
        		gp.freq2 = q.offset - q.SW*q.SFO1;
        		gp.freq1_indirect = q_f1.offset;
        		gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
        		util_2D.calc_scale_factors_2D (gp, q, q_f1);
				}
			}

		if (gp.auto_load || do_rdc) {
			StatusStripLabel2.Text = "Loading Processed Data";
			StatusStrip.Refresh();
			// When saved 2D data is read, the maximum and noise are recomputed and contour levels
			// reset before display_mode 1 is set. The scale factors are recalculated because the
			// data maximum has changed.
			if (file_util.read_proc_2D (gp, p, p_f1, q, q_f1) > 0) {
				gp.cursor_flag = 0;
				gp.data_max_2D = util_2D.max_2D (gp ,q, q_f1);
				gp.data_noise = util_2D.noise_2D (gp, q, q_f1);
				util_2D.calc_scale_factors_2D (gp, q, q_f1);
				util_2D.calc_default_levels_2D (gp);
				gp.display_mode = 1;
				gp.new_2D_view = true;
				}
			}

	// pick F1 linear prediction limits if no
	// processing file exists

		p_f1.lp_pred = q_f1.TD;
		// Sets the linear prediction defaults to predict up to TD points from the first half. For
		// TD 256 this gives lp_pred 256 and lp_input 128, and an F1 with fewer than 128 points
		// uses 8 coefficients.
		p_f1.lp_input = q_f1.TD /2;

		p.lp = 0;
		p_f1.lp = 0;

		if (q_f1.TD < 128) p_f1.lp_coef = 8;

		// Horizontal and vertical scales are computed from the raw data only when no processed
		// rows were loaded or automatic loading is off.
		if (gp.rows_real == null || !gp.auto_load) {
			util.hscale(gp);
			util.rescale(gp, q);
			gp.expt_scale = gp.dysize*0.8 / gp.data_max;
			}

		// Limits the plot width to 260 on A4 paper and 240 otherwise.
		if (gp.a4_paper)
		{
			if  (gp.plot_xsize > 260) gp.plot_xsize = 260;
		}
		else
		{
			if  (gp.plot_xsize > 240) gp.plot_xsize = 240;
		}

		StatusStripLabel2.Text = "File Opened";
		StatusStripLabel1.Text = "Ready";
		StatusStrip.Refresh();
		if (gp.log_on) util.log_error(FileName + " Opened", gp.scratch_folder);

	}


	/// <summary>
	/// Loads one plane of a 3D dataset. The whole file is read into a buffer first, and then plane
	/// 0 is unpacked into gp.ser, a q_f1.TD by q.TD array.
	/// </summary>
	void FileOpenVarian_3D(string FileName)
	{
		bool do_par = false;  // read acqus files
		bool do_ser = false;  // read ser files

    // free workspace

	       util_2D.free_ser(gp);
        util_2D.free_rows(true, true, true, true, gp);

        // define paths

		q.data_path = FileName;

		FileInfo fd;

		try	{
			fd	= new FileInfo(FileName);
			q.data_folder = fd.DirectoryName + sep;
			}
		catch (Exception exc) {
			util.show_and_log("FileOpenVarian3D(): " + FileName, exc.Message);
			return;
		}

		q.par_path = q.data_folder + "procpar";

		gp.display_mode = 3;
		do_par = file_util.get_varian_pars(q.par_path, p, p_f1, p_f2, q, q_f1, q_f2);

		if (!do_par) {
			util.show_and_log("FileOpenVarian3D(): cannot read procpar");
			return;
		}

		util.free_proc(gp);
		util.alloc_proc(gp, p, q);
		util.free_calc(gp);

        // read title file

		q.titlepath = q.data_folder + "text";
		try {
			StreamReader sr = new StreamReader(q.titlepath);
			gp.plot_title = sr.ReadLine();
			sr.Close();
			}
		catch (Exception exc) {
			gp.plot_title = "no title";
			util.log_error(exc.Message, gp.scratch_folder);
			}
		if (gp.plot_title == null) gp.plot_title = "-";

		if (file_util.get_ser_buffer_Varian(q.data_path, gp) > 0) {
			do_ser = true;
			}

	// read in Varian 3D fid file in Fortran order to
	// 2D array ser[f1][f2]

		try {
			gp.ser = new double[q_f1.TD,q.TD];
			}
		catch (Exception exc) {
			util.show_and_log("get_ser_XZ: allocation error " + exc.Message);
			return;
			}

		// q.varian_array chooses how plane 0 is pulled from the buffer. Value 1 uses the
		// [t1][t2][f2] layout and value 2 the [t2][t1][f2] layout. Any other value only shows a
		// message, and gp.ser keeps its freshly allocated zeros.
		if (q.varian_array == 1) {
			//	get Varian VnmrJ 3D array[t1][t2][f2] index of ser
        	file_util.get_varian_ser_3D_XZ_order_1 (0, gp, q, q_f1, q_f2);
		}
		else if (q.varian_array == 2) {
			//get Varian .fid 3D array[t2][t1][f2] index of ser
        	file_util.get_varian_ser_3D_XZ_order_2 (0, gp, q, q_f1, q_f2);
		}
		else {
			util.show_and_log("FileOpenVarian_3D(): unknown Varian/Agilent 3D array ordering",
				FileName);
		}

		if (!do_ser) {
			util.show_and_log("FileOpenVarian_3D(): cannot read Varian 'fid'", FileName);
			gp.display_mode = 0;
			return;
		}

		if (do_ser) {
			if (do_par) {
			    gp.display_mode = 3;

				// The processing buffers are freed and reallocated a second time here, after the
				// plane has been extracted.
				util.free_proc(gp);
				util.free_calc(gp);
				util.alloc_proc(gp, p, q);

			        util_2D.load_display_2D_ser (0, gp, q);
				gp.cursor_flag = 0;
				gp.freq1 = q.offset;
				gp.freq2 = q.offset - q.SW*q.SFO1;
				gp.freq1_indirect = q_f1.offset;
				gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
				util_2D.calc_scale_factors_2D (gp, q, q_f1);
				}
			}

	// pick F1 linear prediction limits if no
	// processing file exits
		p_f1.lp_pred = q_f1.TD;
		p_f1.lp_input = q_f1.TD /2;

		p.lp = 0;
		p_f1.lp = 0;

		if (q_f1.TD < 128) p_f1.lp_coef = 8;

		if (gp.rows_real == null || !gp.auto_load) {
			util.hscale(gp);
			util.rescale(gp, q);
			gp.expt_scale = gp.dysize*0.8 / gp.data_max;
			}

		if (gp.a4_paper)
		{
			if  (gp.plot_xsize > 260) gp.plot_xsize = 260;
		}
		else
		{
			if  (gp.plot_xsize > 240) gp.plot_xsize = 240;
		}

		StatusStripLabel2.Text = "File Opened";
		StatusStripLabel1.Text = "Ready";
		StatusStrip.Refresh();
		if (gp.log_on) util.log_error(FileName + " Opened", gp.scratch_folder);
	}


	/// <summary>
	/// Loads a 1D fid using acqus and then pdata/1/procs, both read into the same p and q. It then
	/// reads the fid, reads the title and recomputes the frequency axis.
	/// </summary>
	void FileOpenBruker (string FileName)
	// load Bruker 1D files
	{
		q.data_path = FileName;
		bool do_rdc = false;

		FileInfo fd = null;

		try {
			fd = new FileInfo(FileName);
			q.data_folder = fd.DirectoryName + sep;
			}
		catch (Exception exc) {
			util.show_and_log("FileOpenBruker(): " + FileName,
			 				exc.Message); 
			return;
		}

		gp.display_mode = 3;

		if (fd.Name.Equals("1D_real") || fd.Name.Equals("1D_imag")) {
			do_rdc = true;
			q.data_path = q.data_folder + "fid";
		}

		q.par_path = q.data_folder + "acqus";
		if (!file_util.get_par (q.par_path, p, q, gp)) {
			util.show_and_log("FileOpenBruker(): cannot open Bruker acqus file: ",
					q.par_path);
			Cursor = Cursors.Default;
			gp.display_mode = 0;
			return;
		}

		q.par_path = q.data_folder + "pdata" +sep+ "1" +sep+ "procs";
		if (!file_util.get_par (q.par_path, p, q, gp)) {
			util.show_and_log("FileOpenBruker(): cannot open Bruker procs file: ",
					q.par_path);
			gp.display_mode = 0;
			Cursor = Cursors.Default;
			return;
		}

		util.free_fid(gp);

		// A file not named "fid", such as 1D_real read directly, gets BYTORDA 0. This fixes the
		// byte order used by the readers below.
		if (!fd.Name.Equals("fid")) q.BYTORDA = 0;


		// When DTYPA is 2 the fid is read with the double reader; any other value uses the integer
		// reader.
		if (q.DTYPA == 2) {
			if (file_util.get_double_fid(q.data_path, q, gp) <= 0) {
				util.show_and_log("FileOpenBruker(): cannot open Bruker DP fid file: ",
						q.data_path);
				Cursor = Cursors.Default;
				gp.display_mode = 0;
				return;
			}
		}
		else {
			if (file_util.get_fid(q.data_path, q, gp) <= 0) {
				util.show_and_log("FileOpenBruker(): cannot open Bruker integer fid file: ",
						q.data_path);
				Cursor = Cursors.Default;
				gp.display_mode = 0;
				return;
			}
		}

		q.titlepath = q.data_folder + "pdata" +sep+ "1" +sep+ "title";
		try	{
			StreamReader sr = new StreamReader(q.titlepath);
			gp.plot_title = sr.ReadToEnd();
			sr.Close();
			}
		catch (Exception exc) {
			gp.plot_title = "no title";
			util.log_error(exc.Message, gp.scratch_folder);
			}

		util.free_proc(gp);
		util.free_calc(gp);
		util.alloc_proc(gp, p, q);

		if (gp.auto_load || do_rdc) {
			if (file_util.read_proc_1D (gp, p, q) > 0) {
				gp.display_mode = 0;
				gp.cursor_flag = 0;
				gp.n_integrals = 0;
        		file_util.read_1D_peaks (gp, q);
       			load_1D_integ();
				}
			}

		// Recomputes the point spacing and the left edge. With SFO1 and SF both 400.13 and SW 10,
		// offset = 0 + 10*400.13/2 = 2000.65, and freq2 below is 2000.65 - 4001.3 = -2000.65.
		q.hzperpt = q.SW * q.SFO1 / q.SI;
		q.offset = (q.SFO1 - p.SF) * 1E6 + q.SW * q.SFO1 / 2.0;

		gp.freq1 = q.offset;
		gp.freq2 = q.offset-q.SFO1*q.SW;

        		// SI is raised to at least half of TD. For TD 32768, SI becomes no smaller than
        		// 16384.
        		if (p.SI < q.TD/2) p.SI = q.TD / 2;

		util.hscale(gp);
		util.rescale(gp, q);

		gp.expt_scale = gp.dysize*0.8/gp.data_max;
		p.lp = 0;
		set1D();

		ws[active_ws].has_data = true;
		StatusStripLabel2.Text = "File Opened";
		if (gp.log_on) util.log_error(FileName + " Opened", gp.scratch_folder);
	}

	
	/// <summary>
	/// Loads a 2D ser using acqus for F2 and acqu2s for F1. It then searches the processing folders
	/// pdata/1 to pdata/3 and stops at the first whose proc file reads.
	/// </summary>
	void FileOpenBruker_2D(string FileName)
	{
		bool do_par = false;  // read acqus files
		bool do_proc = false; // read processing files
		bool do_proc2 = false; // read F1 processing files
		bool do_ser = false;  // read ser files
		bool do_rdc = false;

		int incr;

        // free workspace

	       util_2D.free_ser(gp);
        util_2D.free_rows(true, true, true, true, gp);

        // define paths

		q.data_path = FileName;

		FileInfo fd = null;

		try	{
			fd	= new FileInfo(q.data_path);
			q.data_folder = fd.DirectoryName + sep;
			}
		catch (Exception exc) {
			util.show_and_log("FileOpenBruker_2D(): " + FileName,
								 exc.Message);
			return;
			}

		if (fd.Name.Equals("2D_rr")) {
			q.data_path = q.data_folder + "ser";
			do_rdc = true;
		}

		gp.display_mode = 3;

		q.par_path = q.data_folder + "acqus";
		// Both transpose flags are cleared, so a previous dataset's orientation is not carried
		// over.
		p_f1.REVERSE = false;   // reset transpose flag

		    p.REVERSE = false;

		// do_par is overwritten by the acqu2s read, so only that result decides the plane loading
		// further down.
		do_par = file_util.get_par(q.par_path, p, q, gp);
		if (!do_par) util.show_and_log("FileOpenBruker_2D(): cannot read 'acqus': ", q.par_path);

		q.par_path = q.data_folder + "acqu2s";
		do_par = file_util.get_par(q.par_path, p_f1, q_f1, gp);
		if (!do_par) util.show_and_log("FileOpenBruker_2D(): cannot read 'acqu2s': ", q.par_path);


		// The loop ends as soon as do_proc is true. The proc2 parameters and the title are read
		// only from the folder where proc succeeded, and get_SF reads SF from the matching procs
		// and proc2s files.
		for (incr=1; !do_proc && incr<4; incr++) {

			q.par_path = q.data_folder + "pdata" +sep+ incr.ToString() +sep+ "proc";
			q.titlepath = q.data_folder + "pdata" +sep+ incr.ToString() +sep+ "title";

			string procs_path = q.data_folder + "pdata" +sep+ incr.ToString() +sep+ "procs";

			do_proc = file_util.get_par(q.par_path, p, q, gp);
					  file_util.get_SF(procs_path, p, q, gp);
			if (do_proc)
		    	{
				q.par_path = q.data_folder + "pdata" +sep+ incr.ToString() +sep+ "proc2";

				string proc2s_path = q.data_folder + "pdata" +sep+ incr.ToString() +sep+ "proc2s";
					   do_proc2 = file_util.get_par (q.par_path, p_f1, q_f1, gp);
							      file_util.get_SF(proc2s_path, p_f1, q_f1, gp);
				if (!do_proc2)
					util.show_and_log("FileOpenBruker_2D(): cannot read 'acqus2': ", q.par_path);

				q.titlepath = q.data_folder + "pdata" +sep+ incr.ToString() +sep+ "title";
				try {
					StreamReader sr = new StreamReader(q.titlepath);
					gp.plot_title = sr.ReadToEnd();
					sr.Close();
					}

				catch (Exception exc) {
					gp.plot_title = "no title";
					util.log_error(exc.Message, gp.scratch_folder);
					}
				}
			}

		if (!do_proc) {
			MessageBox.Show ("FileOpenBruker_2D(): creating default F2 processing parameters");
			util.log_error ("FileOpenBruker_2D(): creating default F2 processing parameters");

			// With no proc file found, F2 gets defaults: SI equal to TD, SF equal to SFO1 and the
			// offset at half the width.
			q.SI = q.TD;
			p.SI = q.SI;
			q.SF = q.SFO1;
			p.SF = q.SF;
			q.hzperpt = q.SW * p.SF / p.SI;
			q.offset = q.SW * q.SF / 2.0;
			q.OFFSET = (float) (q.SW / 2.0);
			p.OFFSET = q.OFFSET;
			}

		if (!do_proc2) {
			MessageBox.Show ("FileOpenBruker_2D(): creating default F1 processing parameters");
			util.log_error ("FileOpenBruker_2D(): creating default F1 processing parameters");

			// The F1 default block also resets the F2 SI, so F2's size is reset to TD even when
			// proc was read.
			q.SI = q.TD;
			p.SI = q.SI;
			q_f1.SI = q_f1.TD;
			p_f1.SI = q_f1.SI;
			q_f1.SF = q_f1.SFO1;
			p_f1.SF = q_f1.SF;
			q_f1.offset = q_f1.SW * q_f1.SF / 2.0;	// spectrum center in Hz
			q_f1.OFFSET = (float) (q_f1.SW / 2.0);
			p_f1.OFFSET = q_f1.OFFSET;
			q_f1.hzperpt = q_f1.SW * p_f1.SF / p_f1.SI;
			}


		// The point spacing is recomputed when q.SI or q_f1.SI is nonzero, and both offsets are
		// recomputed from SFO1 and SF as in the 1D loader.
		if (q.SI != 0) q.hzperpt = q.SW * q.SFO1 / p.SI;
		if (q_f1.SI != 0) q_f1.hzperpt = q_f1.SW * q_f1.SFO1 / p_f1.SI;

		q.offset = (q.SFO1 - p.SF) * 1E6 + q.SW * q.SFO1 / 2.0;
		q_f1.offset = (q_f1.SFO1 - p_f1.SF) * 1E6 + q_f1.SW * q_f1.SFO1 / 2.0;

		// A reference frequency more than 10% away from SFO1 is rejected. For SFO1 400 and SF 300,
		// |300-400|/400 = 0.25, so SF is reset to SFO1 and the user is told to reference by hand.
		if (Math.Abs(q.SF-q.SFO1)/q.SFO1 > 0.1) {
			MessageBox.Show("FileOpenBruker_2D(): reference frequency out of range (F2)!\n"
			+ "manual referencing required");
			util.log_error("FileOpenBruker_2D(): reference frequency out of range (F2)!\n"
			+ "manual referencing required");
			q.SI = q.TD;
			p.SI = q.SI;
			q.SF = q.SFO1;
			p.SF = p.SFO1;
			}
		if (Math.Abs(q_f1.SF-q_f1.SFO1)/q_f1.SFO1 > 0.1) {
			MessageBox.Show("FileOpenBruker_2D(): reference frequency out of range (F1)!\n"
			+ "manual referencing required");
			util.log_error("FileOpenBruker_2D(): reference frequency out of range (F1)!\n"
			+ "manual referencing required");
			q_f1.SF = q_f1.SFO1;
			p_f1.SF = p_f1.SFO1;
			}

		if (!fd.Name.Equals("ser")) q.BYTORDA = 0;

		if (file_util.get_ser(q.data_path, gp, p, q, p_f1, q_f1) > 0) {
			do_ser = true;
			}

		if (!do_ser) {
			util.show_and_log("FileOpenBruker_2D(): cannot rear 'ser': ", q.data_path);
			gp.display_mode = 3;
			return;
		}

		// A nonzero FnMODE sets the F1 mode as FnMODE minus one, so FnMODE 3 gives MC2 2. FnMODE 0
		// leaves MC2 unchanged.
		if (q_f1.FnMODE != 0)
               p_f1.MC2 = q_f1.FnMODE-1;

        // load 2D planes
		if (do_ser) {
			if (do_par) {    

				util.free_proc(gp);

				util.alloc_proc(gp, p, q);
				util.free_calc(gp);

        		util_2D.load_display_2D_ser (0, gp, q);
				gp.cursor_flag = 0;
				gp.freq1 = q.offset;
				gp.freq2 = q.offset - q.SW*q.SFO1;
				gp.freq1_indirect = q_f1.offset;
				gp.freq2_indirect = q_f1.offset - q_f1.SW * q_f1.SFO1;
				util_2D.calc_scale_factors_2D (gp, q, q_f1);

				}
			}

	// To match Bruker data, must change signs of PHC0
	// and PHC1 for F1

		p_f1.PHC0 = -p_f1.PHC0;
		// The F1 phases read from the parameter files are negated, and the F2 phases in q are
		// zeroed.
		p_f1.PHC1 = -p_f1.PHC1;

                      q.PHC0 = 0.0;
                      q.PHC1 = 0.0;

	// pick F1 linear prediction limits if no
	// acqu2s file exists

		p_f1.lp_pred = q_f1.TD;
		p_f1.lp_input = q_f1.TD /2;

		p.lp = 0;
		p_f1.lp = 0;

		if (q_f1.TD < 128) p_f1.lp_coef = 8;

	// check SI

        	if (p.SI < q.TD / 2)
                   p.SI = q.TD / 2;

        	// Both sizes are raised to at least half their TD, as in the 1D loader, before any
        	// saved processed data is read.
        	if (p_f1.SI < q_f1.TD / 2)
                   p_f1.SI = q_f1.TD / 2;

		// As in the 2D loader above, a successful read of processed data sets display_mode 1.
		// Otherwise the mode stays at 3.
		if (gp.auto_load || do_rdc) {
			StatusStripLabel2.Text = "Loading Processed Data";
			StatusStrip.Refresh();

			if (file_util.read_proc_2D (gp, p, p_f1, q, q_f1) > 0)
			{
				gp.cursor_flag = 0;
				gp.data_max_2D = util_2D.max_2D (gp, q, q_f1);
				gp.data_noise = util_2D.noise_2D (gp, q, q_f1);
				util_2D.calc_scale_factors_2D (gp, q, q_f1);
				util_2D.calc_default_levels_2D (gp);
				gp.display_mode = 1;
				gp.new_2D_view = true;
				}
			}

		if (gp.rows_real == null || !gp.auto_load) {
			util.hscale(gp);
			util.rescale(gp, q);
			gp.expt_scale = gp.dysize*0.8 / gp.data_max;
			}

		if (gp.a4_paper)
		{
			if  (gp.plot_xsize > 260) gp.plot_xsize = 260;
		}
		else
		{
			if  (gp.plot_xsize > 240) gp.plot_xsize = 240;
		}

		StatusStripLabel2.Text = "File Opened";
		StatusStrip.Refresh();
		if (gp.log_on) util.log_error(FileName + " Opened", gp.scratch_folder);


	}
}

}
