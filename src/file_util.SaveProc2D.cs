/*
 * Saves a processed 2D spectrum as a text parameter file followed by up to four binary matrix
 * files, all named from q.data_folder. The parameter file holds key= value lines built from q (the
 * directly acquired dimension), q_f1 (the indirect dimension) and display settings in gp. The
 * binary files hold the real and imaginary matrix quadrants from gp as 32-bit ints, each divided
 * by one shared scale factor. That factor is also written to the parameter file, so a reader can
 * restore the original magnitudes.
 */
using System;
using System.IO;

namespace SpinWorks
{
	//  This class is to contain static methods writing things like spectral
	//  parameter definition files and binary one-dimensional, two-dimensional,
	//  and pseudo two-dimensional data files in a machine independent format.
	//  These files and their format are described in the SpinWorks
	//  manual.

	internal static partial class file_util
	{
		/// <summary>
		/// Returns -1 for an unsupported data type, -4 if the parameter file cannot be created, -3
		/// for any later write failure, 1 when par_only is set, and otherwise the total bytes of
		/// matrix data written. For example, with q.SI = 1024, q_f1.SI = 512 and only rows_real and
		/// rows_imag present, each file holds 512*1024*4 = 2,097,152 bytes, so the method returns
		/// 4,194,304.
		/// </summary>
		public static int save_proc_2D(
            bool par_only,
			global_par  gp,
			data_par    q,
			data_par    q_f1
		)
		{
			System.IO.BinaryWriter  bw;
			System.IO.StreamWriter  sw;
			System.IO.FileStream    fs;
			System.DateTime         datetime;
			int        i;
			int        j;
			double     scale_factor = 1.0;
			
			// Shrinks the data only when the largest value would not fit in an int. For example,
			// data_max_2D = 5.0e9 gives a scale_factor of 2.5, so the peak is stored as
			// 2,000,000,000, below int.MaxValue (2,147,483,647). Smaller data keeps a factor of
			// 1.0 and is written unscaled.
			if ( gp.data_max_2D > 2.0e9 )
				scale_factor = gp.data_max_2D / 2.0e9;

            // Only data types S and HC are accepted, and the check comes before any file is
            // created, so a rejected call leaves the disk untouched.
            if (q.data_type != DATA_TYPE.M_DATA_TYPE_S &&
                q.data_type != DATA_TYPE.M_DATA_TYPE_HC)
            {
                return -1;
            }

			// The suffixes are appended directly to data_folder with no separator added, so
			// data_folder must already end in a path separator for the files to land inside that
			// folder.
			string    f1 = string.Format ( "{0}2D_rr", q.data_folder );
			string    f2 = string.Format ( "{0}2D_ri", q.data_folder );
			string    f3 = string.Format ( "{0}2D_ir", q.data_folder );
			string    f4 = string.Format ( "{0}2D_ii", q.data_folder );
			string    f5 = string.Format ( "{0}2D_par", q.data_folder );

			// A -4 here tells the caller that the parameter file could not even be opened, which
			// sets it apart from the -3 returned for write failures further on.
			try { sw = new System.IO.StreamWriter ( f5 ); }
			catch ( System.Exception e )
			{
				util.show_and_log ( "save_proc_2D(): " + f5, e.Message );
				return ( -4 );
			}

			datetime = System.DateTime.Now;
			
			try
			{
				sw.WriteLine ( "## SpinWorks 4.1 2D parameters for: {0}", q.data_folder );
				sw.WriteLine ( "## saved:  {0}", datetime.ToString() );
				// A null title is replaced with a single space and stored back into gp, so the
				// caller's global parameters are changed as a side effect.
				if ( gp.plot_title == null ) gp.plot_title = " ";
				// Line breaks become ';' so the title stays on one key= value line. A "\r\n" pair
				// therefore becomes ";;".
				string ts = gp.plot_title.Replace ( '\n', ';' );
				ts = ts.Replace ( '\r', ';' );
				sw.WriteLine ( "title= {0}", ts );
				sw.WriteLine ( "size= {0}", q.SI );
				sw.WriteLine ( "size_f1= {0}", q_f1.SI );
				sw.WriteLine ( string.Format ( SW_main.num_format, "sf= {0:F8}", q.SF ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "sf_f1= {0:F8}", q_f1.SF ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "sf_trans= {0:F8}", q.SFO1 ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "sf_trans_f1= {0:F8}", q_f1.SFO1 ) );
				// The stored sw is the product SFO1 * SW rather than SW itself. For example, SFO1
				// = 400.13 and SW = 10 are written as "sw= 4001.300".
				sw.WriteLine ( string.Format ( SW_main.num_format, "sw= {0:F3}", q.SFO1 * q.SW ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "sw_f1= {0:F3}", q_f1.SFO1 * q_f1.SW ) );
				// Readers must multiply each stored int by this value to get back the in-memory
				// magnitudes.
				sw.WriteLine ( string.Format ( SW_main.num_format, "scale_factor= {0:F8}", scale_factor ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi1_freq1= {0:F4}", gp.roi_1_f2_left ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi1_freq2= {0:F4}", gp.roi_1_f2_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi1_freq1_indirect= {0:F4}", gp.roi_1_f1_left ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi1_freq2_indirect= {0:F4}", gp.roi_1_f1_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi2_freq1= {0:F4}", gp.roi_2_f2_left ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi2_freq2= {0:F4}", gp.roi_2_f2_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi2_freq1_indirect= {0:F4}", gp.roi_2_f1_left ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi2_freq2_indirect= {0:F4}", gp.roi_2_f1_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi3_freq1= {0:F4}", gp.roi_3_f2_left ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi3_freq2= {0:F4}", gp.roi_3_f2_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi3_freq1_indirect= {0:F4}", gp.roi_3_f1_left ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "roi3_freq2_indirect= {0:F4}", gp.roi_3_f1_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "phase0= {0:F4}", q.PHC0 ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "phase1= {0:F4}", q.PHC1 ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "phase0_f1= {0:F4}", q_f1.PHC0 ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "phase1_f1= {0:F4}", q_f1.PHC1 ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lp_f1= {0}", q_f1.lp ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lp_coef_f1= {0}", q_f1.lp_coef ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lp_cutoff_f1= {0:F4}", q_f1.lp_cutoff ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lp_input_f1= {0}", q_f1.lp_input ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lp_pred_f1= {0}", q_f1.lp_pred ) );
				sw.WriteLine ( "wdw= {0}", q.WDW );
				sw.WriteLine ( "wdw_f1= {0}", q_f1.WDW );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lb= {0:F4}", q.LB ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "lb_f1= {0:F4}", q_f1.LB ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "gf= {0:F4}", q.GB ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "gf_f1= {0:F4}", q_f1.GB ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "ssb= {0:F4}", q.ssb ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "ssb_f1= {0:F4}", q_f1.ssb ) );
				sw.WriteLine ( string.Format ( "f2_path= {0}", gp.f2_trace_path ) );
				sw.WriteLine ( string.Format ( "f1_path= {0}", gp.f1_trace_path ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "x_size= {0:F1}", gp.plot_xsize ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "y_size= {0:F1}", gp.plot_ysize ) );
				sw.WriteLine ( string.Format ( "plot_axis= {0}", gp.plot_axis ) );
				sw.WriteLine ( string.Format ( "plot_frame= {0}", gp.plot_frame ) );
				sw.WriteLine ( string.Format ( "plot_integrals= {0}", gp.plot_integrals ) );
				sw.WriteLine ( string.Format ( "plot_parameters= {0}", gp.plot_parameters ) );
				sw.WriteLine ( string.Format ( "plot_peak_labels= {0}", gp.plot_peak_labels ) );
				sw.WriteLine ( string.Format ( "plot_simulated= {0}", gp.plot_simulated ) );
				sw.WriteLine ( string.Format ( "plot_spectrum= {0}", gp.plot_spectrum ) );
				sw.WriteLine ( string.Format ( "plot_grid= {0}", gp.plot_grid ) );
				sw.WriteLine ( string.Format ( "parameters_right= {0}", gp.parameters_right ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "axis_font_height= {0:F1}", gp.axis_font_height ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "peak_font_height= {0:F1}", gp.peak_font_height ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "integ_font_height= {0:F1}", gp.integ_font_height ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "title_font_height= {0:F1}", gp.title_font_height ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "par_font_height= {0:F1}", gp.par_font_height ) );
				sw.WriteLine ( string.Format ( SW_main.num_format, "spect_pen_thickness= {0:F2}", gp.spect_pen_thickness ) );
			}
			catch ( System.Exception e )
			{
				util.show_and_log ( "save_proc_2D() raised the following exception: ", e.Message );
				sw.Close();
				return ( -3 );
			}

			// The parameter file is complete and closed before any matrix is touched, so a
			// par_only call still produces a full parameter file and returns 1.
			sw.Close();

			if ( par_only )
				return ( 1 );
			
			//  The 2D data matrix is stored as doubles in memory for intermediate
			//  calculation.  The saved file is saved as ints with 1/2 the memory requirements
			//  (at the cost of some dynamic range).

			int   bytes_written = 0;

			// Each of the four matrices is written only when it exists; a null matrix produces no
			// file and adds nothing to bytes_written.
			if ( null != gp.rows_real )
			{
				try
				{
					// FileMode.Create truncates any existing file of the same name.
					fs = new System.IO.FileStream ( f1, System.IO.FileMode.Create );
					bw = new System.IO.BinaryWriter ( fs );
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): " + f1, e.Message );
					return ( -3 );
				}
				
				try
				{
					// Rows run over the indirect size q_f1.SI and columns over the direct size
					// q.SI, written row by row. A matrix smaller than that throws an index
					// exception, which the catch turns into -3. BinaryWriter stores each int
					// little-endian, and the cast to int truncates toward zero.
					for ( i = 0; i < q_f1.SI; i++ )
					{
						for ( j = 0; j < q.SI; j++ )
						{
							bw.Write ( ( int ) ( gp.rows_real[i,j] / scale_factor ) );
							// This total accumulates across all four matrices, not per file.
							bytes_written += sizeof ( int );
						}
					}
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): ", e.Message );
					return ( -3 );
				}
				
				fs.Close();
				bw.Close();
			}

			// The imaginary part in the direct dimension goes to the 2D_ri file, using the same
			// layout and scaling as 2D_rr.
			if ( null != gp.rows_imag )
			{
				try
				{
					fs = new System.IO.FileStream ( f2, System.IO.FileMode.Create );
					bw = new System.IO.BinaryWriter ( fs );
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): " + f2, e.Message );
					return ( -3 );
				}
				
				try
				{
					for ( i = 0; i < q_f1.SI; i++ )
					{
						for ( j = 0; j < q.SI; j++ )
						{
							bw.Write ( ( int ) ( gp.rows_imag[i,j] / scale_factor ) );
							bytes_written += sizeof ( int );
						}
					}
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): ", e.Message );
					return ( -3 );
				}
				
				fs.Close();
				bw.Close();
			}

			// The matrix with the indirect imaginary part goes to the 2D_ir file.
			if ( null != gp.irows_real )
			{
				try
				{
					fs = new System.IO.FileStream ( f3, System.IO.FileMode.Create );
					bw = new System.IO.BinaryWriter ( fs );
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): " + f3, e.Message );
					return ( -3 );
				}

				try
				{
					for ( i = 0; i < q_f1.SI; i++ )
					{
						for ( j = 0; j < q.SI; j++ )
						{
							bw.Write ( ( int ) ( gp.irows_real[i,j] / scale_factor ) );
							bytes_written += sizeof ( int );
						}
					}
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): ", e.Message );
					return ( -3 );
				}
				
				fs.Close();
				bw.Close();
			}

			// The quadrant that is imaginary in both dimensions goes to the 2D_ii file.
			if ( null != gp.irows_imag )
			{
				try
				{
					fs = new System.IO.FileStream ( f4, System.IO.FileMode.Create );
					bw = new System.IO.BinaryWriter ( fs );
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): " + f4, e.Message );
					return ( -3 );
				}
				
				try
				{
					for ( i = 0; i < q_f1.SI; i++ )
					{
						for ( j = 0; j < q.SI; j++ )
						{
							bw.Write ( ( int ) ( gp.irows_imag[i,j] / scale_factor ) );
							bytes_written += sizeof ( int );
						}
					}
				}
				catch ( System.Exception e )
				{
					util.show_and_log ( "save_proc_2D(): ", e.Message );
					return ( -3 );
				}
				
				fs.Close();
				bw.Close();
			}

            // The byte total is logged only when logging is switched on in gp.
            if (gp.log_on)
                util.log_error(string.Format("save_proc_2D(): bytes written = {0}", bytes_written));

			// If no matrix was present, this returns 0, which is distinct from the 1 returned for
			// a parameters-only save.
			return ( bytes_written );
		}
	}
}
