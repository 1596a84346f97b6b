/*
 * Menu handlers and mouse events for the main form's 3D processing and drawing panel. Z or Y
 * processing reloads the 3D parameters, allocates a fresh float cube in Proc_3D.XYZ and fills it
 * from time-domain planes on disk. It then transforms the cube, saves it, and shows plane 0 as a
 * 2D display. gp.mode_3D records which pass ran: 1 gives XY planes stepped along F1, 0 gives XZ
 * planes stepped along F2. The baseline and phase handlers use it to walk every plane the same
 * way: load it into gp.rows_real and gp.irows_real, correct it, store it back, then reload
 * gp.current_plane and save the cube. The mouse handlers share the flags mouse_down, move_expt,
 * move_calc and drag_zoom with the click handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;

namespace SpinWorks
{
	public partial class SW_main : System.Windows.Forms.Form
	{

		void MenuProcessing3D_ProcessZ_Click(object sender, System.EventArgs e)
		{

			// The cursor is only restored at the end of the handler, so an early return leaves it
			// as a wait cursor.
			this.Cursor = Cursors.WaitCursor;

			StatusStripLabel1.Text = "Processing Z Dimension";
			// Set to 1 so the later baseline, phase and reference handlers work on XY planes and
			// on the q_f2/p_f2 parameters for the second axis.
			gp.mode_3D = 1;

			// Do some book keeping

			string file_path = string.Format("{0}3D_par", q.data_folder);
			// Rereads the stored 3D parameters into gp, p, q and their F1/F2 copies; the sizes
			// used below all come from this call.
			file_util_3D.get_par_3D(file_path, gp, p, p_f2, p_f1, q, q_f2, q_f1);

			// the indirect dimension is no longer padded since FID is not padded
			q_f1.SI = p_f1.SI;

			// Drop the old cube and collect before asking for the new one, so the two large arrays
			// never have to exist at the same time.
			Proc_3D.XYZ = null;
			GC.Collect();

			try
			{
				// Dimensions are [F3 points, F2 points, F1 points]. For example, 1024 x 256 x 128
				// floats is 33,554,432 values, or 128 MiB.
				Proc_3D.XYZ = new float[q.SI, q_f2.SI, p_f1.SI]; // 1.5GByte max
			}
			catch (Exception ex)
			{
				MessageBox.Show("XYZ cube allocation error, probable insufficient memory\n" + ex.Message);
				return;
			}

			// Scratch array sized to the Z (F1) length, matching the cube's last axis.
			Proc_3D.temp_i = new float[p_f1.SI];

			// allocate space for everything
			util_2D.alloc_rows(q_f2.SI, q.SI, gp, q, q_f2);

			StatusStripLabel2.Text = "reading XYt planes from disk";
			StatusStrip.Refresh();
			// The byte count returned here is only used for the log line below.
			int bytes_loaded = Proc_3D.load_XY_t(gp, q, q_f2, q_f1);
			if(gp.log_on) util.log_error(string.Format("3D Processing Z dimension: bytes read = {0}", bytes_loaded));

			Proc_3D.proc_Z(gp, p, q, p_f2, q_f2, p_f1, q_f1);

			StatusStripLabel1.Text = "Saving processed XYZ cube to disk ";
			StatusStrip.Refresh();
			// q_f1.SI was set equal to p_f1.SI above, so the saved dimensions match the allocated
			// cube.
			file_util_3D.save_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI);

			gp.dimensions_processed = 3;
			gp.current_plane = 0;
			gp.display_mode = 1;

			set_tool_tips();
			// Loads plane 0 into the 2D row buffers so that scaling, levels and the display all
			// work on real cube data.
			util_3D.load_XY_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f2); // overwrites temp_r etc
			util_2D.calc_scale_factors_2D(gp, q, q_f2);

			gp.data_max_3D = util_3D.max_3D(gp, q, q_f2, q_f1);
			// Scales the largest value in the cube to 80% of the panel height. For example, dysize
			// 500 and data_max_3D 2.0e6 gives 500 * 0.8 / 2.0e6 = 2e-4, so the top peak spans 400
			// pixels.
			gp.expt_scale = gp.dysize * 0.8 / gp.data_max_3D;
			util_2D.calc_default_levels_2D(gp);

			gp.new_2D_view = true;
			ScrollBar.Visible = false;

			// Reuses the full-view button handler to reset the zoom and draw the new plane.
			FullButton_Click(sender, e);

			StatusStripLabel2.Text = "3D Z transform complete";
			StatusStripLabel1.Text = "Ready";
			this.Cursor = Cursors.Default;
		}

		void MenuProcessing3D_ProcessY_Click(object sender, System.EventArgs e)
		{

			this.Cursor = Cursors.WaitCursor;
			StatusStripLabel1.Text = "Processing Y Dimension";
			// Set to 0 so the other 3D handlers work on XZ planes and on the q_f1/p_f1 parameters.
			gp.mode_3D = 0;

			// Do some book keeping

			string file_path = string.Format("{0}3D_par", q.data_folder);
			file_util_3D.get_par_3D(file_path, gp, p, p_f2, p_f1, q, q_f2, q_f1);

			// the F2 dimension is no longer padded since XZ "FID" is not padded
			q_f2.SI = p_f2.SI;

			Proc_3D.XYZ = null;
			GC.Collect();

			try
			{
				// Here the middle axis uses p_f2.SI, because q_f2.SI was forced equal to it just
				// above; the save call below therefore writes matching sizes.
				Proc_3D.XYZ = new float[q.SI, p_f2.SI, q_f1.SI]; // 1.5GByte max
			}
			catch (Exception ex)
			{
				MessageBox.Show("XYZ cube allocation error, possible insufficient memory ??\n" + ex.Message);
				return;
			}

			// Scratch array sized to the Y (F2) length.
			Proc_3D.temp_i = new float[p_f2.SI];

			// allocate space for everything
			util_2D.alloc_rows(q_f1.SI, q.SI, gp, q, q_f1);

			StatusStripLabel2.Text = "reading XZt planes from disk";
			StatusStrip.Refresh();
			int bytes_loaded = Proc_3D.load_XZ_t(gp, q, q_f2, q_f1);
			if(gp.log_on) util.log_error(string.Format("3D Processing Y dimension: bytes read = {0}", bytes_loaded));

			Proc_3D.proc_Y(gp, p, q, p_f2, q_f2, p_f1, q_f1);

			StatusStripLabel1.Text = "Saving processed XYZ cube to disk ";
			StatusStrip.Refresh();
			file_util_3D.save_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI);

			gp.dimensions_processed = 3;
			gp.current_plane = 0;
			gp.display_mode = 1;

			set_tool_tips();

			// Shows XZ plane 0, indexed by q_f1 rather than q_f2.
			util_3D.load_XZ_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f1); // overwrites temp_r etc

			util_2D.calc_scale_factors_2D(gp, q, q_f1);

			gp.data_max_3D = util_3D.max_3D(gp, q, q_f2, q_f1);
			gp.expt_scale = gp.dysize * 0.8 / gp.data_max_3D;
			util_2D.calc_default_levels_2D(gp);

			gp.new_2D_view = true;
			ScrollBar.Visible = false;

			FullButton_Click(sender, e);

			StatusStripLabel2.Text = "3D Y transform complete";
			StatusStripLabel1.Text = "Ready";
			this.Cursor = Cursors.Default;
		}

		void MenuProcessing_3D_BC_PlanesDirect_Click(object sender, System.EventArgs e)
		{

			// A null row buffer means no plane has been loaded, so there is nothing to correct.
			if(gp.rows_real == null)
			{
				MessageBox.Show("There are no processed 3D data planes loaded", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if(gp.dimensions_processed != 3)
			{
				MessageBox.Show("The data must be processed in all three dimensions", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			this.Cursor = Cursors.WaitCursor;

			StatusStripLabel1.Text = "Performing Whittaker F3 baseline correction";
			StatusStrip.Refresh();

			// Mode 1 has q_f1.SI XY planes, each with q_f2.SI rows of q.SI points. Mode 0 has
			// q_f2.SI XZ planes, each with q_f1.SI rows.
			if(gp.mode_3D == 1) // Do Y
			{
				for(int plane_no = 0; plane_no < q_f1.SI; plane_no++)
				{
					util_3D.load_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);

					for(int j = 0; j < q_f2.SI; j++)
					{
						// Each row j of the plane is copied into gp.data_array/gp.i_data_array,
						// corrected along F3 with p's settings, and written back before the next
						// row.
						util_2D.load_display_2D_direct(j, gp, p, q);
						baseline.whittaker_bl(gp.data_array, gp.i_data_array, q.SI, p.baseline_filter, p.baseline_thresh, p.baseline_lambda);
						util_2D.store_row_direct(j, gp, p, q);
					}
					// The plane must be stored before the next load, because the load reuses the
					// same row buffers.
					util_3D.store_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
				}
				// Reloads the plane the user was viewing, since the loop left the last plane in
				// the buffers.
				util_3D.load_XY_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f2);
			}
			else if(gp.mode_3D == 0) // do Z
			{
				for(int plane_no = 0; plane_no < q_f2.SI; plane_no++)
				{
					util_3D.load_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);

					for(int j = 0; j < q_f1.SI; j++)
					{
						util_2D.load_display_2D_direct(j, gp, p, q);
						baseline.whittaker_bl(gp.data_array, gp.i_data_array, q.SI, p.baseline_filter, p.baseline_thresh, p.baseline_lambda);
						util_2D.store_row_direct(j, gp, p, q);
					}
					util_3D.store_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);
				}
				util_3D.load_XZ_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f1);
			}

			StatusStripLabel1.Text = "Saving processed XYZ cube to disk ";
			StatusStrip.Refresh();
			// Saves the whole corrected cube so the disk copy matches memory.
			file_util_3D.save_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI);

			// save parameters
			q.baseline_filter = p.baseline_filter;
			// The settings just applied are copied from p into q so that they are recorded with
			// the processed data.
			q.baseline_thresh = p.baseline_thresh;
			q.baseline_lambda = p.baseline_lambda;

			StatusStripLabel2.Text = "Whittaker F3 Baseline correction complete";
			StatusStripLabel1.Text = "Ready";
			this.Cursor = Cursors.Default;

			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}

		void MenuProcessing3D_BC_PlanesIndirect_Click(object sender, System.EventArgs e)
		{

			if(gp.rows_real == null)
			{
				MessageBox.Show("There are no processed 3D data planes loaded", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if(gp.dimensions_processed != 3)
			{
				MessageBox.Show("The data must be processed in all three dimensions", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			this.Cursor = Cursors.WaitCursor;

			if(gp.mode_3D == 1) // Do Y
			{
				StatusStripLabel1.Text = "Performing Whittaker F2 baseline correction";

			}
			else if(gp.mode_3D == 0) // do Z
			{
				StatusStripLabel1.Text = "Performing Whittaker F1 baseline correction";
			}
			StatusStrip.Refresh();

			// Indirect correction works on columns. Each point j along F3 gathers the q_f2.SI (or
			// q_f1.SI) values at index [i, j] into a double buffer, corrects it, and casts it back
			// to float.
			if(gp.mode_3D == 1) // Do Y
			{
				// The buffers are allocated once and reused for every column of every plane. Each
				// column overwrites all of their entries, so no clearing is needed.
				double [] row = new double[q_f2.SI];
				double [] irow = new double[q_f2.SI];

				for(int plane_no = 0; plane_no < q_f1.SI; plane_no++)
				{
					util_3D.load_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
					
					for(int j = 0; j < q.SI; j++)
					{
						for(int i = 0; i < q_f2.SI; i++)
						{
							row[i] = gp.rows_real[i, j];
							irow[i] = gp.irows_real[i, j];
						}

						// The filter, threshold and lambda come from p_f2, the size from the planes.
						baseline.whittaker_bl(row, irow, q_f2.SI, p_f2.baseline_filter, p_f2.baseline_thresh, p_f2.baseline_lambda);
						
						for(int i = 0; i < q_f2.SI; i++)
						{
							gp.rows_real[i, j] = (float)row[i];
							gp.irows_real[i, j] = (float)irow[i];
						}
					}
					
					util_3D.store_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
				}
				util_3D.load_XY_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f2);
			}
			else if(gp.mode_3D == 0) // do Z
			{
				double [] row = new double[q_f1.SI];
				double [] irow = new double[q_f1.SI];

				for(int plane_no = 0; plane_no < q_f2.SI; plane_no++)
				{
					util_3D.load_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);

					for(int j = 0; j < q.SI; j++)
					{
						for(int i = 0; i < q_f1.SI; i++)
						{
							row[i] = gp.rows_real[i, j];
							irow[i] = gp.irows_real[i, j];
						}

						// The filter, threshold and lambda come from p_f1, the size from the planes.
						baseline.whittaker_bl(row, irow, q_f1.SI, p_f1.baseline_filter, p_f1.baseline_thresh, p_f1.baseline_lambda);
						
						for(int i = 0; i < q_f1.SI; i++)
						{
							gp.rows_real[i, j] = (float)row[i];
							gp.irows_real[i, j] = (float)irow[i];
						}
					}
					util_3D.store_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);
				}
				util_3D.load_XZ_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f1);
			}

			StatusStripLabel1.Text = "Saving processed XYZ cube to disk ";
			StatusStrip.Refresh();
			file_util_3D.save_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI);

			// save parameters
			if(gp.mode_3D == 1) // Do Y
			{
				q_f2.baseline_filter = p_f2.baseline_filter;
				q_f2.baseline_thresh = p_f2.baseline_thresh;
				q_f2.baseline_lambda = p_f2.baseline_lambda;
			}
			else if(gp.mode_3D == 0) // do Z
			{
				q_f1.baseline_filter = p_f1.baseline_filter;
				q_f1.baseline_thresh = p_f1.baseline_thresh;
				q_f1.baseline_lambda = p_f1.baseline_lambda;
			}

			StatusStripLabel2.Text = "Whittaker F3 Baseline correction complete";
			StatusStripLabel1.Text = "Ready";
			this.Cursor = Cursors.Default;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}

		void MenuProcessing3D_PhasePlanesDirect_Click(object sender, System.EventArgs e)
		{

			if(gp.rows_real == null)
			{
				MessageBox.Show("There are no processed 3D data planes loaded", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if(gp.dimensions_processed != 3)
			{
				MessageBox.Show("The data must be processed in all three dimensions", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			this.Cursor = Cursors.WaitCursor;

			StatusStripLabel1.Text = "Performing F3 phase correction";
			StatusStrip.Refresh();

			if(gp.mode_3D == 1) // Do Y
			{
				for(int plane_no = 0; plane_no < q_f1.SI; plane_no++)
				{
					util_3D.load_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
					// The buffer is sized to twice the F3 length and is reallocated for each plane
					// before the per-row calls that follow.
					util.alloc_proc_buffer(2*q.SI, gp);

					for(int j = 0; j < q_f2.SI; j++)
					{
						// Every row j goes through do_ht_2D_f2 before phase_rows runs on the whole
						// plane, so this order must be kept.
						Proc_2D.do_ht_2D_f2(j, gp, p, q, p_f2, q_f2);
					}
					
					Proc_2D.phase_rows(gp, p, q, q_f2);
					util_3D.store_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
				}
				util_3D.load_XY_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f2);
			}
			else if(gp.mode_3D == 0) // do Z
			{
				for(int plane_no = 0; plane_no < q_f2.SI; plane_no++)
				{
					util_3D.load_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);
					util.alloc_proc_buffer(2*q.SI, gp);

					for(int j = 0; j < q_f1.SI; j++)
					{
						// In XZ mode the F1 parameters take the place of the F2 ones in the same
						// call.
						Proc_2D.do_ht_2D_f2(j, gp, p, q, p_f1, q_f1);
					}
					
					Proc_2D.phase_rows(gp, p, q, q_f1);
					util_3D.store_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);
				}
				util_3D.load_XZ_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f1);
			}

			StatusStripLabel1.Text = "Saving processed XYZ cube to disk ";
			StatusStrip.Refresh();
			file_util_3D.save_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI);

			// save parameters
			q.PHC0 = p.PHC0;
			// Only the zero- and first-order phase values are copied back to q.
			q.PHC1 = p.PHC1;

			StatusStripLabel2.Text = "F3 phase correction complete";
			StatusStripLabel1.Text = "Ready";
			this.Cursor = Cursors.Default;

			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}

		void MenuProcessing3D_PhasePlanesIndirect_Click(object sender, System.EventArgs e)
		{

			if(gp.rows_real == null)
			{
				MessageBox.Show("There are no processed 3D data planes loaded", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if(gp.dimensions_processed != 3)
			{
				MessageBox.Show("The data must be processed in all three dimensions", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			this.Cursor = Cursors.WaitCursor;

			if(gp.mode_3D == 1) // Do Y
			{
				StatusStripLabel1.Text = "Performing Y (F2) phase correction";
				StatusStrip.Refresh();

				for(int plane_no = 0; plane_no < q_f1.SI; plane_no++)
				{
					util_3D.load_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
					// The buffer length follows the indirect axis, twice q_f2.SI, because the
					// plane is processed by columns.
					util.alloc_proc_buffer(2*q_f2.SI, gp);

					for(int j = 0; j < q.SI; j++)
					{
						// Each of the q.SI columns is prepared with do_ht_2D_f1 before
						// phase_columns applies p_f2's phase to the whole plane.
						Proc_2D.do_ht_2D_f1(j, gp, p, q, p_f2, q_f2);
					}
					Proc_2D.phase_columns(gp, p, q, p_f2, q_f2);
					util_3D.store_XY_plane(plane_no, Proc_3D.XYZ, gp, q, q_f2);
				}
				util_3D.load_XY_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f2);

				// save the parameters
				q_f2.PHC0 = p_f2.PHC0;
				// The parameters are stored inside each branch, so only the axis that was actually
				// phased is updated.
				q_f2.PHC1 = p_f2.PHC1;

				StatusStripLabel2.Text = "Y (F2) phase correction complete";
			}
			else if(gp.mode_3D == 0) // do Z
			{
				StatusStripLabel1.Text = "Performing Z (F1) phase correction";
				StatusStrip.Refresh();
				
				for(int plane_no = 0; plane_no < q_f2.SI; plane_no++)
				{
					util_3D.load_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);
					util.alloc_proc_buffer(2*q_f1.SI, gp);

					for(int j = 0; j < q.SI; j++)
					{
						Proc_2D.do_ht_2D_f1(j, gp, p, q, p_f1, q_f1);
					}
					Proc_2D.phase_columns(gp, p, q, p_f1, q_f1);
					util_3D.store_XZ_plane(plane_no, Proc_3D.XYZ, gp, q, q_f1);
				}
				util_3D.load_XZ_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f1);

				// save the parameters
				q_f1.PHC0 = p_f1.PHC0;
				q_f1.PHC1 = p_f1.PHC1;

				StatusStripLabel2.Text = "Z (F1) phase correction complete";
			}
			
			StatusStripLabel1.Text = "Saving processed XYZ cube to disk ";
			StatusStrip.Refresh();
			// The cube is saved even when mode_3D matched neither branch; in that case it is saved
			// unchanged.
			file_util_3D.save_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI);


			StatusStripLabel1.Text = "Ready";
			this.Cursor = Cursors.Default;

			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}

		void MenuProcessing3D_HilbertDirect_Click(object sender, System.EventArgs e)
		{

			// Delegates directly to the 2D F2 handler.
			MenuProcessingHT_F2_Click(sender, e);
		}

		void MenuProcessing3D_HilbertIndirect_Click(object sender, System.EventArgs e)
		{
			// Delegates directly to the 2D F1 handler.
			MenuProcessingHT_F1_Click(sender, e);
		}

		void MenuProcessing3D_Free_rri_Click(object sender, System.EventArgs e)
		{
			// Only requests a garbage collection; no field is cleared here.
			GC.Collect();
		}

		void MenuProcessing3D_Free_Planes_Click(object sender, System.EventArgs e)
		{

			FileInfo file_info;

			// One file set per F1 time-domain increment for the XY planes. File names take the
			// form SW_3D, then the separator, then 3D_XYt_ri.N and so on.
			for(int i = 0 ; i < q_f1.TD; i++)
			{
				try 
				{
					file_info = new FileInfo(string.Format("{0}SW_3D{1}3D_XYt_ri.{2}", q.data_folder, sep, i));
					// FileInfo.Delete does not throw for a missing file. An exception on one
					// delete skips the remaining deletes for that index, but the loop carries on.
					file_info.Delete();

					file_info = new FileInfo(string.Format("{0}SW_3D{1}3D_XYt_ir.{2}", q.data_folder, sep, i));
					file_info.Delete();

					file_info = new FileInfo(string.Format("{0}SW_3D{1}3D_XYt_ii.{2}", q.data_folder, sep, i));
					file_info.Delete();
				}
				catch(Exception ex)
				{
					if(gp.log_on) util.log_error("MenuProcessing3D_Free_Planes_Click()" + ex.Message);
				}
			}

			// The XZ plane files are counted by q_f2.TD instead.
			for(int i = 0 ; i < q_f2.TD; i++)
			{
				try 
				{
					file_info = new FileInfo(string.Format("{0}SW_3D{1}3D_XZt_ri.{2}", q.data_folder, sep, i));
					file_info.Delete();

					file_info = new FileInfo(string.Format("{0}SW_3D{1}3D_XZt_ir.{2}", q.data_folder, sep, i));
					file_info.Delete();

					file_info = new FileInfo(string.Format("{0}SW_3D{1}3D_XZt_ii.{2}", q.data_folder, sep, i));
					file_info.Delete();
				}
				catch(Exception ex)
				{
					if(gp.log_on) util.log_error("MenuProcessing3D_Free_Planes_Click()" + ex.Message);
				}
			}

			StatusStripLabel2.Text = "Imaginary planes on disk deleted";
			StatusStrip.Refresh();
		}

		void Reference3D_15N_D2O_Click(object sender, System.EventArgs e)
		{

			if(gp.mode_3D == 0) // Z dimension
			{
				// Derives the indirect frequency from the direct one. For example, q.SF = 500
				// gives q_f1.SF = 500 * 0.101329118 = 50.66, which auto_ref_ind then uses to
				// reference the axis.
				q_f1.SF = q.SF * 0.101329118;
				util_2D.auto_ref_ind(gp, p_f1, q_f1);
				DrawingPanel.Invalidate();
			}

			else if(gp.mode_3D == 1) // Y dimension
			{
				q_f2.SF = q.SF * 0.101329118;
				util_2D.auto_ref_ind(gp, p_f2, q_f2);
				DrawingPanel.Invalidate();
			}
		}

		void Reference3D_13C_D2O_Click(object sender, System.EventArgs e)
		{

			if(gp.mode_3D == 0) // Z dimension
			{
				// Same scheme with a different ratio. For example, q.SF = 500 gives 125.72.
				q_f1.SF = q.SF * 0.25144953;
				util_2D.auto_ref_ind(gp, p_f1, q_f1);
				DrawingPanel.Invalidate();
			}

			else if(gp.mode_3D == 1) // Y dimension
			{
				q_f2.SF = q.SF * 0.25144953;
				util_2D.auto_ref_ind(gp, p_f2, q_f2);
				DrawingPanel.Invalidate();
			}
		}

		void Reference3D_Homonuclear_Click(object sender, System.EventArgs e)
		{

			if(gp.mode_3D == 0) // Z dimension
			{
				// Homonuclear means the indirect axis uses the direct frequency unchanged.
				q_f1.SF = q.SF;
				util_2D.auto_ref_ind(gp, p_f1, q_f1);
				DrawingPanel.Invalidate();
			}

			else if(gp.mode_3D == 1) // Y dimension
			{
				q_f2.SF = q.SF;
				util_2D.auto_ref_ind(gp, p_f2, q_f2);
				DrawingPanel.Invalidate();
			}
		}

		void DrawingPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// left button initiates "one click" zoom of 1D/2D displays

			if(e.Button == MouseButtons.Left)
			{

				// Integration and bpt modes handle clicks in other code, so no drag or offset move
				// starts here.
				if(gp.integ_mode || gp.bpt_mode) return;
				mouse_down = true;

				// if mouse click is close to expt data or calculated data trace
				// offset lines then move them

				if((Math.Abs(e.Y - (gp.dysize - gp.expt_y_offset)) < 5) && gp.data_array != null)
				{
					move_expt = true;
				}
				else if((Math.Abs(e.Y - (gp.dysize - gp.calc_y_offset)) < 5) && gp.calc_array != null)
				{
					move_calc = true;
				}
				else
				{
					// The press position is kept as the start corner for a drag zoom, which is
					// finished on mouse-up.
					mouse_down_x = e.X;
					mouse_down_y = e.Y;
					drag_zoom = true;
				}

			}
		}

		void DrawingPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				LeftMouseClick(sender, e);
			}

			else if(e.Button == MouseButtons.Right)
			{
				// In 3D mode 1 the displayed plane's indirect axis is F2, so q_f2 is passed; every
				// other case uses q_f1.
				if(q.data_mode == 2 && gp.mode_3D == 1)
				{
					RightMouseClick(sender, e, q_f2);
				}
				else
				{
					RightMouseClick(sender, e, q_f1);
				}
			}

			else if(e.Button == MouseButtons.Middle)
			{
				MiddleMouseClick(sender, e);
			}
		}

		void DrawingPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Since && binds tighter than ||, this returns when all three arrays are null, or when
			// phase or bpt mode is on.
			if(gp.data_array == null && gp.calc_array == null && gp.fid == null ||
				gp.phase_mode || gp.bpt_mode) return;

			if(gp.rows_real == null && gp.display_mode == 1) return;

			mouse_pen.Color = gp.cursor_colour;

			// Identical coordinates cause no redraw, which avoids repainting on repeated events.
			if(e.X == old_mouse_x && e.Y == old_mouse_y) return;
			old_mouse_x = e.X;
			old_mouse_y = e.Y;

			SolidBrush brush = new SolidBrush(gp.axis_colour);

			// Redrawing the saved bitmap erases the previous cursor overlay before the new one is
			// drawn.
			gr.DrawImageUnscaled(bitmap, 0, 0, DrawingPanel.Width, DrawingPanel.Height);

			if(gp.display_mode == 0 || gp.display_mode == 3) // 1D or FID full screen
			{
				MouseMove_1D(sender, e, brush);
			}

			// 2D
			else if(gp.display_mode == 1 &&
				e.X > gp.left_2D && e.X < gp.xsize_2D + gp.left_2D &&
				e.Y > gp.top_2D && e.Y < DrawingPanel.Height - gp.bottom_2D)
			{
				if(q.data_mode == 2 && gp.mode_3D == 1)
				{
					MouseMove_2D(sender, e, brush, q_f2);
				}
				else
				{
					MouseMove_2D(sender, e, brush, q_f1);
				}
			}
			// The brush is created on every move that passes the early checks, so it is disposed
			// here.
			brush.Dispose();
		}

		void DrawingPanel_MouseEnter(object sender, EventArgs e)
		{
			// Focusing the panel on entry lets it receive wheel events, which Windows Forms sends
			// to the focused control.
			DrawingPanel.Focus();
		}

		void DrawingPanel_MouseLeave(object sender, EventArgs e)
		{
		}

		// For mouse scroll (FID/1D/2D) zooming in/out
		void DrawingPanel_MouseWheel(object sender, MouseEventArgs e)
		{
			if(gp.display_mode == 0) // 1D
			{
				do_mouse_wheel_1D(e);
			}

			else if(gp.display_mode == 3) // FID
			{
				do_mouse_wheel_FID(e);
			}

			// 2D
			else if(gp.display_mode == 1)
			{
				// The wheel is ignored in 2D phase mode so that the view stays fixed while
				// phasing.
				if(gp.phase_mode) return;

				do_mouse_wheel_2D(e);
			}
		}

		private void DrawTraces(Graphics gr, int i, int j, data_par q_ind)
		{
			// Traces are drawn only when they are on and set to follow the scan. With rotate_2D
			// the roles of i and j swap, so the F2 trace takes i and the F1 trace takes j.
			if(gp.f2_trace_on && gp.f2_from_scan)
			{
				if(gp.rotate_2D)
				{
					util_2D.copy_F2_to_trace(i, gp, q);
					graph_util_2D.drawF2On2D_rotated(gr, gp.xsize_2D+20, gp);
				}
				else
				{
					util_2D.copy_F2_to_trace(j, gp, q);
					graph_util_2D.drawF2On2D(gr, gp.ysize_2D+20, gp);
				}
			}
			if(gp.f1_trace_on && gp.f1_from_scan)
			{
				if(gp.rotate_2D)
				{
					// The F1 trace takes its indirect parameters from q_ind, passed in by the
					// caller as q_f1 or q_f2, while the F2 trace always uses q.
					util_2D.copy_F1_to_trace(j, gp, q_ind);
					graph_util_2D.drawF1On2D_rotated(gr, gp.ysize_2D+20, gp);
				}
				else
				{
					util_2D.copy_F1_to_trace(i, gp, q_ind);
					graph_util_2D.drawF1On2D(gr, gp.xsize_2D+20, gp);
				}
			}
		}
	}
}
