/*
 * File-menu handlers for the main form: they open data sets through a single dispatcher, load,
 * save and delete processed data, export and import JCAMP-DX traces, read and write spin-system
 * and assigned-transition files, read Simpson output, dump XY text and combine two fids point by
 * point. Every handler works on the form's shared fields gp, q, p, p_f1, q_f1, p_f2 and q_f2.
 * OpenSelectedFile replaces the parameter objects with fresh ones before any reader runs, so other
 * handlers see only the current data set. MenuFile_DropDownOpened enables each item from data_mode
 * and from whether data_array, rows_real or calc_array is null, which keeps handlers from being
 * reached without their arrays. The Open and recent-files commands both end in OpenSelectedFile,
 * which also adds the file to file_obj's list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace SpinWorks
{
    public partial class SW_main : System.Windows.Forms.Form
    {
/***************************************************************************/
        void add_sub_fids_event(object sender, EventArgs e)
/***************************************************************************/
        {
            // The sender is cast straight to FID_MathDialog, so this handler only works when that
            // dialog raises it; any other sender throws InvalidCastException here.
            FID_MathDialog FD = (FID_MathDialog)sender;

            // This modal notice appears before any input is checked, so the user must dismiss it
            // even when the multipliers later turn out to be invalid.
            MessageBox.Show("adding fids");

            FileInfo fi;
            double fid1_mult;
            double fid2_mult;

            try
            {
                // Both multipliers are parsed from the dialog's text using num_format rather than
                // the current culture; if either fails to parse, an error is shown and no file is
                // opened or written.
                fid1_mult = Convert.ToDouble(FD.fid1_mult, num_format);
                fid2_mult = Convert.ToDouble(FD.fid2_mult, num_format);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("add_sub_fids(): Bad conversion, fid multiplier\n{0}", ex.Message), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            int len1;
            try
            {
                // The path is plain concatenation, so q.data_folder must already end with a
                // separator; the Simpson reader below shows that convention by appending sep.
                fi = new FileInfo(q.data_folder + FD.fid1);
                // Points are 32-bit integers, so the count is the byte length over 4; for example,
                // a 65536-byte file gives 16384 points.
                len1 = (int)fi.Length / 4;
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(e1.Message, "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            int len2;
            try
            {
                fi = new FileInfo(q.data_folder + FD.fid2);
                len2 = (int)fi.Length / 4;
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(e1.Message, "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // The files must hold the same number of points because the summing loop indexes both
            // arrays with len1; for example, 16384 against 8192 is refused before either file is
            // opened for reading.
            if (len1 != len2)
            {
                MessageBox.Show(String.Format("fid1 size: {0}   does not equal fid2 size: {1}", len1, len2),
                    "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            int i;
            int j = 0;
            int k = 0;
            int n;
            FileStream fs;
            BinaryReader br;
            BinaryWriter bw;
            double[] f1 = new double[len1];

            try
            {
                // FileMode.Open requires the file to exist already; the length check above has
                // read the same path.
                fs = new FileStream(q.data_folder + FD.fid1, FileMode.Open);
                br = new BinaryReader(fs);
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(string.Format("add_sub_fids():\n  {0}", e1.Message));
                return;
            }
            try
            {
                j = 0;
                for (i = 0; (int)i < len1; i++)
                {
                    // Each raw integer is scaled and then truncated toward zero before it is
                    // stored as a double; for example, with multiplier 0.5 a value of 7 becomes
                    // 3.5 and then 3. A multiplier of -1 on one fid makes the later sum a
                    // difference.
                    f1[i] = (Int32)(fid1_mult * br.ReadInt32());
                    j += 4;
                }
            }
            catch (System.Exception e1)
            {
                // The error text names the fid that failed, so the user can tell the two reads
                // apart.
                MessageBox.Show(string.Format("add_sub_fids(): reading {0}\n  {1}",FD.fid1, e1.Message));
                return;
            }

            // The first input is released before the second file is opened, so the same name can
            // be used for both fids.
            fs.Close();
            br.Close();

            double[] f2 = new double[len2];

            try
            {
                fs = new FileStream(q.data_folder + FD.fid2, FileMode.Open);
                br = new BinaryReader(fs);
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(string.Format("add_sub_fids():\n  {0}", e1.Message));
                return;
            }
            try
            {
                j = 0;
                for (i = 0; (int)i < len2; i++)
                {
                    // The second fid is scaled and truncated the same way, with its own
                    // multiplier.
                    f2[i] = (Int32)(fid2_mult * br.ReadInt32());
                    j += 4;
                }
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(string.Format("add_sub_fids(): reading {0}\n  {1}",FD.fid2, e1.Message));
                return;
            }

            fs.Close();
            br.Close();

            // The output name is compared exactly and case-sensitively with "fid" and "ser", the
            // names OpenSelectedFile treats as raw Bruker acquisition files. The check runs only
            // after both inputs have been read, so nothing on disk has changed yet.
            if (FD.fid_result == "ser" || FD.fid_result == "fid")
            {
                MessageBox.Show("Cannot overwrite acquisition data!",
                    "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            try
            {
                // FileMode.Create truncates any existing file of this name in the data folder, so
                // an earlier result is overwritten without a prompt.
                fs = new FileStream(q.data_folder + FD.fid_result, FileMode.Create);
                bw = new BinaryWriter(fs);
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(string.Format("add_sub_fids(): writing {0}\n  {1}",FD.fid_result, e1.Message));
                return;
            }

            try
            {
                j = 0;
                for (i = 0; (int)i < len1; i++)
                {
                    // The two values, already scaled and truncated, are added and truncated again;
                    // for example, 3 + (-5) is written as -2. BinaryWriter writes little-endian
                    // 32-bit integers, the same layout ReadInt32 read.
                    n = (Int32)(f1[i] + f2[i]);
                    bw.Write(n);
                    j += 4;
                }
            }
            catch (System.Exception e1)
            {
                // A write failure is reported but does not return, so the writer and the stream
                // below are still closed.
                MessageBox.Show(string.Format("add_sub(): writing {0}\n  {1}\n {2} {3}", FD.real_file, e1.Message, i, k));
            }

            bw.Close();
            fs.Close();
        }

/***************************************************************************/
        void MenuFile_DropDownOpened(object sender, System.EventArgs e)
/***************************************************************************/
        {
            // A data_mode of 0 selects the branch that hides the F1/F2 trace and row/column items;
            // every other mode is handled as multi-dimensional data.
            if (q.data_mode == 0)
            {
                MenuFileReadF1.Enabled = false;
                MenuFileReadF2.Enabled = false;
                MenuFileSaveColumns.Enabled = false;
                MenuFileSaveRows.Enabled = false;
                // Save, Save As, Save Processed and Dump XY all need a loaded spectrum in
                // gp.data_array, so they are enabled or disabled together.
                if (gp.data_array == null)
                {
                    MenuFileSave.Enabled = false;
                    MenuFileSaveAs.Enabled = false;
                    MenuFileSaveProcessed.Enabled = false;
                    MenuFileDumpXY.Enabled = false;
                }
                else
                {
                    MenuFileSave.Enabled = true;
                    MenuFileSaveAs.Enabled = true;
                    MenuFileSaveProcessed.Enabled = true;
                    MenuFileDumpXY.Enabled = true;
                }
            }
            else
            {
                MenuFileReadF1.Enabled = true;
                MenuFileReadF2.Enabled = true;
                // In the multi-dimensional branch the plain JCAMP-DX save is always disabled; only
                // the per-slice row and column exports are offered.
                MenuFileSave.Enabled = false;
                MenuFileSaveAs.Enabled = false;
                MenuFileSaveColumns.Enabled = true;
                MenuFileSaveRows.Enabled = true;
                if (gp.rows_real == null)
                {
                    MenuFileSaveProcessed.Enabled = false;
                }
                else
                {
                    MenuFileSaveProcessed.Enabled = true;
                }
                // Dump XY is disabled when display_mode is 1 and enabled in every other display
                // mode.
                if (gp.display_mode == 1)
                {
                    MenuFileDumpXY.Enabled = false;
                }
                else
                {
                    MenuFileDumpXY.Enabled = true;
                }
            }
            // Saving and reading assigned transitions are both tied to gp.calc_array being
            // allocated.
            if (gp.calc_array == null)
            {
                MenuFileSaveAssigned.Enabled = false;
                MenuFileReadAssigned.Enabled = false;
            }
            else
            {
                MenuFileSaveAssigned.Enabled = true;
                MenuFileReadAssigned.Enabled = true;
            }

            // This last test overrides both earlier settings for Save Processed, so its final
            // state depends only on field_converted and data_array. For example, in a
            // multi-dimensional mode with rows_real set but data_array null, the item ends up
            // disabled.
            if (q.field_converted || gp.data_array == null)
            {
                MenuFileSaveProcessed.Enabled = false;
            }
            else
            {
                MenuFileSaveProcessed.Enabled = true;
            }
        }

/***************************************************************************/
        void MenuFileOpen_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            // The status label is cleared and the strip repainted at once, because the modal
            // dialog below would otherwise delay the repaint.
            StatusStripLabel1.Text = string.Empty;
            StatusStrip.Refresh();

            // define the OpenFileDialog Box
            OpenFileDialog Dlg = new OpenFileDialog();


            // set the properties
            if (q.data_type == global.Protons)
            {
                // The dialog title follows q.data_type, which still holds the type of the
                // previously opened data set.
                Dlg.Title = "Select a JCAMP-DX file to open";
            }
            else if (q.data_type == global.NMRpipe)
            {
                Dlg.Title = "Select an NMRPipe processed file (.ft2 of .ft3) to open";
            }
            else if (q.data_type == global.Anasazi)
            {
                Dlg.Title = "Select an Anasazi (CDFF) file to open";
            }
            else if (q.data_type == global.Magritek)
            {
                Dlg.Title = "Select Magritex (SpinSolve) 1D or 2D data file to open";
            }
            else
            {
                Dlg.Title = "Select an NMR data set (fid file) to open";
            }

            // For any type other than Bruker, the starting folder is reset to the form's
            // base_folder. For Bruker it keeps gp.base_folder, which OpenSelectedFile sets to the
            // parent of the last Bruker experiment folder.
            if (q.data_type != global.Bruker)
            {
                gp.base_folder = base_folder;
            }

            Dlg.InitialDirectory = gp.base_folder;

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            else
            {
                // Loading goes through OpenSelectedFile, the same routine the recent-files command
                // uses.
                OpenSelectedFile(Dlg.FileName);
            }
        }

/***************************************************************************/
        void MenuFileReadF1_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            OpenFileDialog Dlg = new OpenFileDialog();

            Dlg.Title = "Select a JDX file for F1 trace";
            Dlg.InitialDirectory = gp.base_folder;

            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            FileInfo fi = new FileInfo(Dlg.FileName);

            // FileInfo.Extension includes the dot and the comparison is case-sensitive, so only
            // lowercase ".dx" and ".jdx" pass.
            if (fi.Extension != ".dx" && fi.Extension != ".jdx")
            {
                util.show_and_log("This does not seem to be a JCAMP DX file");
                return;
            }

            // A result of zero or less counts as failure: the panel is repainted, but the trace
            // path and flags keep their earlier values.
            if (dx_util.read_jdx_f1(Dlg.FileName, gp) <= 0)
            {
                DrawingPanel.Invalidate();
                return;
            }

            // The trace is recorded and switched on only after a successful read; setting the F1
            // combo box to index 1 keeps the control in step with f1_trace_on.
            gp.f1_trace_path = Dlg.FileName;
            gp.f1_trace_on = true;
            gp.f1_from_scan = false;
            // Cursor, status text, cursor_flag, new_2D_view and inhibit_drag_zoom are all reset
            // before the repaint that draws the new trace.
            F1_trace.SelectedIndex = 1;
            this.Cursor = Cursors.Default;
            StatusStripLabel1.Text = "Ready";
            gp.cursor_flag = 0;
            gp.new_2D_view = true;
            inhibit_drag_zoom = true;
            DrawingPanel.Invalidate();
        }

/***************************************************************************/
        void MenuFileReadF2_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            OpenFileDialog Dlg = new OpenFileDialog();

            Dlg.Title = "Select a JDX file for F2 trace";
            Dlg.InitialDirectory = gp.base_folder;

            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            FileInfo fi = new FileInfo(Dlg.FileName);

            if (fi.Extension != ".dx" && fi.Extension != ".jdx")
            {
                util.show_and_log("This does not seem to be a JCAMP DX file");
                return;
            }

            // The F2 read mirrors the F1 path, but it has no from-scan flag to clear afterwards.
            if (dx_util.read_jdx_f2(Dlg.FileName, gp) <= 0)
            {
                DrawingPanel.Invalidate();
                return;
            }

            gp.f2_trace_path = Dlg.FileName;
            gp.f2_trace_on = true;
            F2_trace.SelectedIndex = 1;
            this.Cursor = Cursors.Default;
            StatusStripLabel1.Text = "Ready";
            gp.cursor_flag = 0;
            gp.new_2D_view = true;
            inhibit_drag_zoom = true;
            DrawingPanel.Invalidate();
        }

/***************************************************************************/
        void MenuFileSave_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            // The name is fixed as spectrum.dx inside the data folder, so each save overwrites the
            // previous export without a prompt.
            string file2 = string.Format("{0}spectrum.dx", q.data_folder);

            // write_jdx reports failure as a result of zero or less; the error is logged and shown
            // in the status strip.
            if (dx_util.write_jdx(file2, gp, q) <= 0)
            {
                util.show_and_log("Could not write JCAMP_DX file to", file2);
                StatusStripLabel2.Text = "Error: No JDX data written";
            }
            else
            {
                StatusStripLabel2.Text = "JDX data written to  spectrum.dx";
            }
        }

/***************************************************************************/
        void MenuFileSaveAs_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            SaveFileDialog Dlg = new SaveFileDialog();

            Dlg.Title = "Save processed spectrum as JCAMP DX file";
            Dlg.InitialDirectory = gp.base_folder;

            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // The user's chosen path is passed unchanged, with no extension or filter added.
            if (dx_util.write_jdx(Dlg.FileName, gp, q) <= 0)
            {
                util.show_and_log("Could not write JCAMP_DX file to", Dlg.FileName);
                StatusStripLabel2.Text = "Error: No JDX data written";
            }
            else
            {
                StatusStripLabel2.Text = "JDX data written";
            }
        }

/***************************************************************************/
        void MenuFileSaveColumns_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            string file2;

            // The loop stops at whichever is smaller, nslices or MAX_BOXES, so slice_no is never
            // read past MAX_BOXES entries. Files are named by slice number; for example, slice 128
            // becomes column128.dx.
            for (int i = 0; i < gp.nslices && i < MAX_BOXES; i++)
            {
                file2 = string.Format("{0}column{1}.dx", q.data_folder, gp.slice_no[i]);

                // The first failure stops the loop, and any column files already written stay on
                // disk.
                if (dx_util.write_jdx_f1(file2, gp.slice_no[i], gp, q, q_f1) <= 0)
                {
                    util.show_and_log("write_jdx_f1(): error writing columns");
                    break;
                }
            }
        }
/***************************************************************************/
        void MenuFileSaveRows_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            string file2;

            // Row export follows the same bounds and naming; for example, slice 64 becomes
            // row64.dx.
            for (int i = 0; i < gp.nslices && i < MAX_BOXES; i++)
            {
                file2 = string.Format("{0}row{1}.dx", q.data_folder, gp.slice_no[i]);

                if (dx_util.write_jdx_f2(file2, gp.slice_no[i], gp, q, q_f1) <= 0)
                {
                    // Here the failure is shown and logged in two separate calls rather than
                    // through show_and_log.
                    MessageBox.Show("write_jdx_f1(): error writing rows");
                    util.log_error("write_jdx_f1(): error writing rows");
                    break;
                }
            }
        }
/***************************************************************************/
        void MenuFileSaveProcessed_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            // The wait cursor covers the save; in a data mode other than 1D or 2D nothing is saved
            // and only the cursor changes.
            this.Cursor = Cursors.WaitCursor;

            if (q.data_mode == global.Dim1) // 1D Data
            {
                // In 1D the processed data is saved and then MenuFileSave_Click also writes
                // spectrum.dx, so one command produces both files.
                file_util.save_proc_1D(gp, q);
                StatusStripLabel2.Text = "Processed data saved";
                StatusStripLabel1.Text = "Ready";
                StatusStrip.Refresh();
                MenuFileSave_Click(sender, e);
            }
            else if (q.data_mode == global.Dim2) // 2D Data
            {
                // The 2D save passes false as its first argument along with the parameter objects
                // for both dimensions.
                file_util.save_proc_2D(false, gp, q, q_f1);
                StatusStripLabel2.Text = "2D Processed data saved";
                StatusStripLabel1.Text = "Ready";
                StatusStrip.Refresh();
            }


            this.Cursor = Cursors.Default;
        }

/***************************************************************************/
        void MenuFileReadProcessed_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            this.Cursor = Cursors.WaitCursor;

            if (q.data_mode == global.Dim1) // 1D Data
            {
                StatusStripLabel2.Text = "Loading Processed Data";
                StatusStripLabel1.Text = string.Empty;
                StatusStrip.Refresh();
                // A positive result means the 1D data loaded. The integral count is reset before
                // peaks and integrals are read back from the data folder, so old integrals do not
                // carry over.
                if (file_util.read_proc_1D(gp, p, q) > 0)
                {
                    gp.cursor_flag = 0;
                    gp.n_integrals = 0;

                    file_util.read_1D_peaks(gp, q);
                    load_1D_integ();
                }
                else
                {
                    // On failure the status, cursor_flag and cursor are restored here, because the
                    // shared tail at the end of the method is skipped.
                    MessageBox.Show("No processed 1D data to load, or corrupt file (must re-process)");
                    StatusStripLabel2.Text = string.Empty;
                    StatusStripLabel1.Text = "Ready";
                    gp.cursor_flag = 0;
                    this.Cursor = Cursors.Default;
                    return;
                }
            }
            else if (q.data_mode == global.Dim2) // 2D Data
            {
                StatusStripLabel2.Text = "Loading Processed Data";
                StatusStripLabel1.Text = string.Empty;
                StatusStrip.Refresh();
                if (file_util.read_proc_2D(gp, p, p_f1, q, q_f1) > 0)
                {
                    gp.cursor_flag = 0;
                    // The maximum and noise are stored on gp before the scale factors and default
                    // contour levels are computed, and the view is then switched to 2D.
                    gp.data_max_2D = util_2D.max_2D(gp, q, q_f1);
                    gp.data_noise = util_2D.noise_2D(gp, q, q_f1);
                    util_2D.calc_scale_factors_2D(gp, q, q_f1);
                    util_2D.calc_default_levels_2D(gp);
                    gp.display_mode = global.M2D;
                    ScrollBar.Visible = false;
                    gp.new_2D_view = true;
                }
                else
                {
                    MessageBox.Show("No processed 2D data to load or corrupt file (re-process)");
                    StatusStripLabel2.Text = string.Empty;
                    StatusStripLabel1.Text = "Ready";
                    gp.cursor_flag = 0;
                    this.Cursor = Cursors.Default;
                    return;
                }
            }
            else if (q.data_mode == global.Dim3) // 3D Data
            {
                StatusStripLabel2.Text = "Loading Processed 3D Data";
                StatusStripLabel1.Text = string.Empty;
                StatusStrip.Refresh();

                // 3D parameters come from a file named 3D_par in the data folder; if that file
                // cannot be read, the cube is never allocated.
                string parfile = string.Format("{0}3D_par", q.data_folder);

                if (!file_util_3D.get_par_3D(parfile, gp, p, p_f2, p_f1, q, q_f2, q_f1))
                {
                    MessageBox.Show("No 3D parameters");
                    StatusStripLabel2.Text = string.Empty;
                    StatusStripLabel1.Text = "Ready";
                    gp.cursor_flag = 0;
                    this.Cursor = Cursors.Default;
                    return;
                }

                // The cube holds q.SI × q_f2.SI × q_f1.SI floats; for example, 512 × 256 × 128 is
                // 16,777,216 floats, or 64 MiB, so a failed allocation is caught and reported.
                try
                {
                    // allocate memory for cube
                    Proc_3D.XYZ = new float[q.SI, q_f2.SI, q_f1.SI];
                }
                catch (System.Exception e1)
                {
                    MessageBox.Show("XYZ cube allocation error, probable insufficient memory\n" + e1.Message);
                    return;
                }

                // read in pt's row x col x plane = X x Z x Y
                if (file_util_3D.read_cube_3D(q.data_folder, q.SI, q_f2.SI, q_f1.SI) > 0)
                {

                    // Row storage is sized to q_f1.SI by q.SI, the dimensions of one plane, before
                    // a plane of the cube is copied into it.
                    util_2D.alloc_rows(q_f1.SI, q.SI, gp, q, q_f1);
                    util_2D.free_rows(false, true, true, true, gp);

                    util_3D.load_XZ_plane(gp.current_plane, Proc_3D.XYZ, gp, q, q_f1);

                    gp.display_mode = global.M2D;
                    gp.mode_3D = 0;
                    util_2D.calc_scale_factors_2D(gp, q, q_f1);
                    // The 3D maximum sets the vertical scale on the next statement: 80% of dysize
                    // over that maximum. For example, 500 × 0.8 / 1,000,000 gives 0.0004.
                    gp.data_max_3D = util_3D.max_3D(gp, q, q_f2, q_f1);

                    // scale to data_max (highest trace)
                    gp.expt_scale = (gp.dysize * 0.8) / gp.data_max_3D;
                    util_2D.calc_default_levels_2D(gp);

                    set_tool_tips();

                    ScrollBar.Visible = false;
                    gp.new_2D_view = true;

                    // The view is marked as three processed dimensions starting at plane 0, and
                    // the full-view handler is then invoked with this handler's sender and
                    // arguments.
                    gp.dimensions_processed = 3;
                    gp.current_plane = 0;
                    gp.cursor_flag = 0;
                    FullButton_Click(sender, e);
                }
                else
                {
                    MessageBox.Show("No processed 3D data to load or corrupt file (re-process)");
                    StatusStripLabel2.Text = string.Empty;
                    StatusStripLabel1.Text = "Ready";
                    gp.cursor_flag = 0;
                    this.Cursor = Cursors.Default;
                    return;
                }
            }


            // This shared tail runs after any successful load; it repaints, restores the cursor
            // and enables the save toolbar button.
            StatusStripLabel2.Text = "Processed Data Loaded";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
            gp.cursor_flag = 0;
            DrawingPanel.Invalidate();
            this.Cursor = Cursors.Default;
            saveToolStripButton.Enabled = true;
        }
/***************************************************************************/
        void MenuFileDeleteProcessed_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            // No confirmation is asked, and the status reports deletion whatever delete_proc did.
            file_util.delete_proc(q);

            StatusStripLabel2.Text = "Processed Data Deleted";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
        }


/***************************************************************************/
        void MenuFileSaveSpinSystem_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            SaveFileDialog Dlg = new SaveFileDialog();

            // set the properties
            Dlg.Title = "Save spin system in a named file";
            // When data is loaded the dialog starts in its folder, otherwise in the base folder;
            // the same rule is repeated in the spin-system and transition dialogs below.
            if (gp.data_array != null)
            {
                Dlg.InitialDirectory = q.data_folder;
            }
            else
            {
                Dlg.InitialDirectory = gp.base_folder;
            }

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
        
            int result = ss_util.write_spins(Dlg.FileName, gp, sp, q);

            // The status is updated only on a positive result; otherwise the previous message
            // stays in the status strip.
            if (result > 0)
            {
                StatusStripLabel2.Text = string.Format("Spin System Saved");
            }

            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
        }

/***************************************************************************/
        void MenuFileReadSpinSystem_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            OpenFileDialog Dlg = new OpenFileDialog();

            // set the properties
            Dlg.Title = "Select a spin system file file";
            if (gp.data_array != null)
            {
                Dlg.InitialDirectory = q.data_folder;
            }
            else
            {
                Dlg.InitialDirectory = gp.base_folder;
            }

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // After the read, a copy named spin_system is written at once. It goes to the data
            // folder, or to the scratch folder when no spectrum is loaded or data_folder is
            // shorter than two characters.
            read_spins.read(Dlg.FileName, gp, sp, q);

            string spin_path;

            if (gp.data_array == null || q.data_folder.Length < 2)
            {
                spin_path = string.Format("{0}{1}spin_system", gp.scratch_folder, sep);
            }
            else
            {
                spin_path = string.Format("{0}{1}spin_system", q.data_folder, sep);
            }

            ss_util.write_spins(spin_path, gp, sp, q);
            StatusStripLabel2.Text = string.Format("Spin System Read");
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
        }

/***************************************************************************/
        void MenuFileSaveAssigned_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            SaveFileDialog Dlg = new SaveFileDialog();

            // set the properties
            Dlg.Title = "Save assigned transitions in file";
            if (gp.data_array != null)
            {
                Dlg.InitialDirectory = q.data_folder;
            }
            else
            {
                Dlg.InitialDirectory = gp.base_folder;
            }

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // put_trans returns a count that goes straight into the status text; for example, 12
            // shows "12 Assigned Transitions Saved".
            int result = ss_util.put_trans(Dlg.FileName, gp, sp);

            StatusStripLabel2.Text = string.Format("{0} Assigned Transitions Saved", result);

            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
        }

/***************************************************************************/
        void MenuFileReadAssigned_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            OpenFileDialog Dlg = new OpenFileDialog();

            // set the properties
            Dlg.Title = "Select assigned transitions file";
            if (gp.data_array != null)
            {
                Dlg.InitialDirectory = q.data_folder;
            }
            else
            {
                Dlg.InitialDirectory = gp.base_folder;
            }

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // get_at_file's return value is shown as the number of transitions read.
            int result = ss_util.get_at_file(Dlg.FileName, gp, sp);

            StatusStripLabel2.Text = string.Format("{0} Assigned Transitions Read", result);

            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
        }
/***************************************************************************/
        void MenuFileDumpXY_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            SaveFileDialog Dlg = new SaveFileDialog();

            Dlg.Title = "Dump XY data points to file (dmfit ascii format)";
            // Without a loaded spectrum the handler returns before the dialog is shown, so there
            // is nothing to index in data_array.
            if (gp.data_array == null)
            {
                return;
            }

            Dlg.InitialDirectory = q.data_folder;

            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            StreamWriter writer;
            try
            {
                writer = new StreamWriter(Dlg.FileName);
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(string.Format("{0}\n{1}", e1.Message, Dlg.FileName), "SpinWorks 4",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // check_order is called on gp before freq1 and freq2 are turned into point indices.
            util.check_order(gp);

            // Index = (offset − frequency) / hzperpt, truncated, so higher frequencies give lower
            // indices. For example, offset 5000 Hz, freq1 4000 Hz and 0.5 Hz per point give i1 =
            // 2000.
            int i1 = (int)((q.offset - gp.freq1) / q.hzperpt);
            int i2 = (int)((q.offset - gp.freq2) / q.hzperpt);

            // Both ends are clamped into 0 to SI−1, so a display window wider than the spectrum
            // still writes only real points.
            if (i1 < 0)
            {
                i1 = 0;
            }
            if (i2 >= q.SI)
            {
                i2 = q.SI - 1;
            }

            // Two header lines carry the plot title and SFO1 to seven decimals; after them comes
            // one point per line.
            writer.WriteLine("ti: {0}", gp.plot_title);
            writer.WriteLine(string.Format(num_format, "##frequency {0:F7}", q.SFO1));

            for (int i = i1; i <= i2; i++)
            {
                // In PPM mode x is Hz divided by SF, to five decimals; otherwise x is Hz to three
                // decimals. In both modes the intensity is divided by 1000.
                if (gp.axis_unit == global.PPM)
                {
                    writer.WriteLine(string.Format(num_format, "{0:F5}  {1:F3}",
                        (q.offset - i * q.hzperpt) / q.SF, gp.data_array[i] / 1000.0));
                }
                else
                {
                    writer.WriteLine(string.Format(num_format, "{0:F3}  {1:F3}",
                        q.offset - i * q.hzperpt, gp.data_array[i] / 1000.0));
                }
            }

            // Only opening the writer is guarded, so an exception while writing lines leaves this
            // Close unreached.
            writer.Close();
        }

/***************************************************************************/
        void MenuFileReadSimpsonFID_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            OpenFileDialog Dlg = new OpenFileDialog();

            Dlg.Title = "Select Simpson FID output file";
            if (gp.data_array != null)
            {
                Dlg.InitialDirectory = q.data_folder;
            }
            else
            {
                Dlg.InitialDirectory = gp.base_folder;
            }

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // data_path and data_folder are replaced before the read, so they hold the new file's
            // location even if the read then fails.
            q.data_path = Dlg.FileName;
            FileInfo fi = new FileInfo(Dlg.FileName);
            // The folder gets a trailing separator so later code can append file names directly.
            q.data_folder = fi.DirectoryName + sep;
            
            q.simpson_referenced = false;

            // Only a negative result aborts; zero is treated as success.
            if (Simpson.read_simp_fid(q.data_path, gp, p, q) < 0)
            {
                return;
            }
            
            // The window spans the full width, with SW × SFO1 in Hz as SW_Hz is derived elsewhere.
            // For example, SW 10 and SFO1 400 give 4000 Hz, so offset 5000 gives freq2 = 1000.
            gp.freq1 = q.offset;
            gp.freq2 = q.offset - q.SW * q.SFO1;
            // A Simpson fid is scaled from gp.data_max and shown in display mode 3. The spectrum
            // reader below instead scales from calc_max and uses mode 0.
            gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
            this.Cursor = Cursors.Default;
            gp.cursor_flag = 0;
            gp.display_mode = 3;
            DrawingPanel.Invalidate();
        }
/***************************************************************************/
        void MenuFileReadSimpsonSpectrum_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            OpenFileDialog Dlg = new OpenFileDialog();

            Dlg.Title = "Select Simpson spectrum output file";
            if (gp.data_array != null)
            {
                Dlg.InitialDirectory = q.data_folder;
            }
            else
            {
                Dlg.InitialDirectory = gp.base_folder;
            }

            // display and check the result
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            if (Simpson.read_simp_spect(Dlg.FileName, gp, p, q) < 0) // didn't find...
            {
                return;
            }
            
            gp.freq1 = q.offset;
            gp.freq2 = q.offset - q.SW * q.SFO1;
            // calc_max is cast to double so the division is floating-point.
            gp.calc_scale = gp.dysize * 0.8 / (double)gp.calc_max;
            this.Cursor = Cursors.Default;
            gp.cursor_flag = 0;
            gp.display_mode = 0;
            DrawingPanel.Invalidate();
        }


/***************************************************************************/
        void MenuFileRecentDataSets_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            RecentFileDialog dlg = new RecentFileDialog(file_obj);

            // At font heights 14 or 16 the dialog gets a larger bold font so its list stays
            // readable.
            if (font_height == 14 || font_height == 16)
            {
                dlg.Font = new Font("Microsoft Sans Serif", 11, FontStyle.Bold);
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            else
            {
                // An index outside 0 to n_files−1, such as −1 when nothing was chosen, is ignored.
                if (dlg.index < 0 || dlg.index >= file_obj.n_files)
                {
                    return;
                }

                string path = file_obj.file_path[dlg.index];

                OpenSelectedFile(path);
            }
        }

/***************************************************************************/
        void OpenSelectedFile(string FileName)
/***************************************************************************/
        {
            this.Cursor = Cursors.WaitCursor;
            StatusStripLabel1.Text = "Opening Data Set";
            StatusStrip.Refresh();

            // gp is reset and all six parameter objects are rebuilt, so no value from the previous
            // data set survives. data_type and data_mode are saved first and copied into the new
            // q.
            gp.new_data();

            int temp_type = q.data_type;
            int temp_mode = q.data_mode;

            p = new data_par();
            q = new data_par();
            p_f1 = new data_par();
            q_f1 = new data_par();
            p_f2 = new data_par();
            q_f2 = new data_par();

            q.data_type = temp_type;
            q.data_mode = temp_mode;

            // New data starts with lp zeroed in both dimensions and fcor set to 0.5.
            p.lp = 0;
            p_f1.lp = 0;
            p.fcor = 0.5;

            // The dispatch below reads whatever data_type and data_mode get_data_type leaves on q
            // after it examines FileName.
            get_data_type(FileName);

            // Readers are chosen by the pair of type and mode. JCAMP-DX and Anasazi ignore the
            // mode, and NMRPipe 2D and 3D share one reader.
            if (q.data_type == global.Varian && q.data_mode == global.Dim1)
            {
                FileOpenVarian(FileName);
            }
            else if (q.data_type == global.Varian && q.data_mode == global.Dim2)
            {
                FileOpenVarian_2D(FileName);
            }
            else if (q.data_type == global.Varian && q.data_mode == global.Dim3)
            {
                FileOpenVarian_3D(FileName);
            }
            else if (q.data_type == global.Bruker && q.data_mode == global.Dim1)
            {
                FileOpenBruker(FileName);
            }
            else if (q.data_type == global.Bruker && q.data_mode == global.Dim2)
            {
                FileOpenBruker_2D(FileName);
            }
            else if (q.data_type == global.Bruker && q.data_mode == global.Dim3)
            {
                FileOpenBruker_3D(FileName);
            }
            else if (q.data_type == global.JEOL && q.data_mode == global.Dim1)
            {
                FileOpenJEOL_1D(FileName);
            }
            else if (q.data_type == global.JEOL && q.data_mode == global.Dim2)
            {
                FileOpenJEOL_2D(FileName);
            }
            else if (q.data_type == global.Protons)
            {
                FileOpenJDX(FileName);
            }
            else if (q.data_type == global.Anasazi)
            {
                FileOpenCDFF(FileName);
            }
            else if (q.data_type == global.NMRpipe && (q.data_mode == global.Dim2 || q.data_mode == global.Dim3))
            {
                FileOpenNMRPipe(FileName);
            }
            else if (q.data_type == global.NMRpipe && q.data_mode == global.Dim1)
            {
                FileOpenNMRPipe_1D(FileName);
            }
            else if (q.data_type == global.Magritek && (q.data_mode == global.Dim1 || q.data_mode == global.Dim2))
            {
                FileOpenMagritek(FileName);
            }
            else
            {
                // An unrecognised type or mode returns here, before raw_max, the title or the
                // recent-file list are touched.
                util.show_and_log("Unknown File Format", FileName);
                return;
            }

            if (q.data_mode == global.Dim2 || q.data_mode == global.Dim3)
            {
                // For 2D and 3D the raw maximum is scanned from the ser data; otherwise util.dscan
                // is applied to gp.fid using q.TD.
                gp.raw_max = util_2D.max_ser(gp, q, q_f1);
            }
            else
            {
                gp.raw_max = util.dscan(gp.fid, q.TD, 4, (q.TD) - 1);
            }

            gp.v_rescale = true;

            // The window title shows the data folder for Bruker and Varian sets and the full file
            // path for all others.
            if (q.data_type == global.Bruker || q.data_type == global.Varian)
            {
                this.Text = version + q.data_folder;
            }
            else
            {
                this.Text = version + q.data_path;
            }

            update_toolbar();

            // The file is recorded in the recent-file list together with its pulse sequence and
            // plot title.
            file_obj.add_file(FileName, q.pulse_sequence, gp.plot_title);

            this.Cursor = Cursors.Default;
            StatusStripLabel1.Text = "Ready";
            StatusStripLabel4.Text = string.Format("{0}  {1} scans", q.pulse_sequence, q.NS);

            FileInfo fi = new FileInfo(FileName);
            string file = fi.Name;

            if (q.data_type == global.Bruker)
            {
                // For a Bruker fid or ser, the last three characters of the data folder are
                // removed; for example, ".../expt/10/" becomes ".../expt/", which the next Open
                // dialog starts from.
                if (file == "fid" || file == "ser")
                {
                    gp.base_folder = q.data_folder.Remove(q.data_folder.Length - 3, 3);
                }
            }

            // In SIMP display the fid scale is set and the time window runs from 0 to (TD/2) ×
            // dwell, using integer division. For example, TD 2048 and dwell 0.0001 give 0.1024.
            if (gp.display_mode == global.SIMP)
            {
                gp.fid_scale = gp.dysize * 0.8 / gp.raw_max;
                gp.t1 = 0;
                gp.t2 = (q.TD / 2) * q.dwell;
            }
            else
            {
                gp.expt_scale = gp.dysize * 0.8 / gp.data_max;
            }

            // SW_Hz is stored as SW × SFO1 for every format after the reader has run.
            q.SW_Hz = q.SW * q.SFO1;

            // Saved peaks and integrals are loaded only for 1D data shown in NMR display mode.
            if (q.data_mode == global.Dim1 && gp.display_mode == global.NMR)
            {
                file_util.read_1D_peaks(gp, q);
                load_1D_integ();
            }

            saveToolStripButton.Enabled = true;

            this.Cursor = Cursors.Default;

            inhibit_drag_zoom = true;
            DrawingPanel.Invalidate();
        }
/***************************************************************************/
        void MenuFileExit_Click(object sender, System.EventArgs e)
/***************************************************************************/
        {
            util.log_error("SpinWorks SpinWorks 4.1  (OpenSUSE MD build) (2014/11/01)  exiting from File menu ***\n");
            // Close raises FormClosing, so exiting from the menu still goes through the
            // confirmation there.
            Close();
        }
/***************************************************************************/
        void SW_main_FormClosing(object sender, FormClosingEventArgs e)
/***************************************************************************/
        {
            // Answering No cancels the close, but the log entry and the two registry_util calls
            // below run whether or not the close was cancelled.
            if (MessageBox.Show("Exit SpinWorks?  Processed data saved?", "SpinWorks 4",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                e.Cancel = true;
            }
            util.log_error("SpinWorks SpinWorks 4.1  (OpenSUSE MD build) (2014/11/01)  exiting from System menu ***\n");
            registry_util.set_registry_values(gp, q, false);
            registry_util.write_mru_reg(file_obj);
        }

	} // end of class SW_main
} // end of namespace
