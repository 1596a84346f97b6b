/*
 * Menu handlers on the main form that run 2D and 3D processing steps on data held in the shared
 * gp, p, q, p_f1, q_f1, p_f2 and q_f2 fields. The HT handlers create the quadrature buffers in gp
 * where missing and run Proc_2D.do_ht_2D_f2 or do_ht_2D_f1 over every row or column. The AutoRef
 * handlers set q_f1.SF from q.SF and re-reference; the rest add or subtract a stacked trace, run a
 * shearing transform, or open the FID math, field conversion and MQ dialogs. Each 3D handler
 * allocates gp.ser for one plane, fills it with a file_util reader chosen from q.data_type and
 * q.AQORDER or q.varian_array, transforms rows then columns through Proc_2D, saves the plane,
 * frees gp.ser, saves the 3D parameters and loads plane 0 back for a 2D display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace SpinWorks
{
	/// <summary>
	/// This is the main form for the SpinWorks program.
    /// </summary>
	public partial class SW_main : System.Windows.Forms.Form
	{
        #region 2D Processing Functions
        /// <summary>
        /// Drops the imaginary and quadrature planes of the 2D data. The save handler runs first,
        /// so the processed data is written before gp.rows_imag, gp.irows_real and gp.irows_imag
        /// are released. The HT handlers below recreate these arrays when they find them null.
        /// </summary>
        private void MenuProcessing2D_ClearImag_Click(object sender, System.EventArgs e)
        {
            MenuFileSaveProcessed_Click(sender, e);
            gp.rows_imag = null;
            gp.irows_real = null;
            gp.irows_imag = null;
            // Forces a collection so the memory of the large 2D arrays is reclaimed now rather
            // than whenever the collector next runs.
            GC.Collect();
        }

        /// <summary>
        /// Builds the quadrature parts of the 2D data along f2. gp.rows_imag, gp.irows_real and
        /// gp.irows_imag are each laid out as q_f1.SI rows by q.SI points and are created only when
        /// null, so arrays left from an earlier run are reused as they are. Then do_ht_2D_f2 is
        /// called once for each row index, 0 to q_f1.SI-1.
        /// </summary>
        private void MenuProcessingHT_F2_Click(object sender, System.EventArgs e)
        {

            // The work buffer is sized from twice the row length; for q.SI = 1024 that is 2048.
            util.alloc_proc_buffer(2 * q.SI, gp);
            if (gp.rows_imag == null) gp.rows_imag = new float[q_f1.SI, q.SI];
            if (gp.irows_real == null) gp.irows_real = new float[q_f1.SI, q.SI];
            if (gp.irows_imag == null) gp.irows_imag = new float[q_f1.SI, q.SI];

            // transforms each row to produce quadrature array

            for (int i = 0; i < q_f1.SI; i++)
            {
                // Each call gets only the row index i and the shared parameter objects; the row
                // data itself is reached through gp.
                Proc_2D.do_ht_2D_f2(i, gp, p, q, p_f1, q_f1);
            }
            
        }

        /// <summary>
        /// Works like the f2 handler but along f1. The buffer is sized from 2 * q_f1.SI, the array
        /// shape stays q_f1.SI by q.SI, and do_ht_2D_f1 is called once for each column index, 0 to
        /// q.SI-1.
        /// </summary>
        private void MenuProcessingHT_F1_Click(object sender, System.EventArgs e)
        {
            util.alloc_proc_buffer(2 * q_f1.SI, gp);
            if (gp.rows_imag == null) gp.rows_imag = new float[q_f1.SI, q.SI];
            if (gp.irows_real == null) gp.irows_real = new float[q_f1.SI, q.SI];
            if (gp.irows_imag == null) gp.irows_imag = new float[q_f1.SI, q.SI];

            // transforms each column to produce quadrature array

            for (int i = 0; i < q.SI; i++)
            {
                Proc_2D.do_ht_2D_f1(i, gp, p, q, p_f1, q_f1);
            }
            
        }
        #endregion

        /// <summary>
        /// Re-references the indirect dimension. q_f1.SF is set to q.SF times a fixed multiplier,
        /// util_2D.auto_ref_ind recomputes the f1 referencing from gp, p_f1 and q_f1, and the panel
        /// is repainted. For q.SF = 500.0 this gives q_f1.SF = 500.0 * 0.251450188 = 125.725094.
        /// </summary>
        private void MenuProcessingAutoRef13C_CDCl3_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.251450188;
            // auto_ref_ind works from q_f1.SF, so the assignment above must come first.
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Uses the same multiplier as the DSS handler below, so both menu entries give the same
        /// q_f1.SF; for q.SF = 500.0 that is 125.724765.
        /// </summary>
        private void MenuProcessingAutoRef13C_D2O_TSP_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.25144953;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Identical to the TSP handler above; only the menu entry differs.
        /// </summary>
        private void MenuProcessingAutoRef13C_D2O_DSS_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.25144953;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// For q.SF = 500.0 this multiplier gives q_f1.SF = 125.72498855.
        /// </summary>
        private void MenuProcessingAutoRef13C_Acetone_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.2514499771;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// For q.SF = 500.0 this multiplier gives q_f1.SF = 125.7251694.
        /// </summary>
        private void MenuProcessingAutoRef13C_DMSO_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.2514503388;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Uses the same multiplier as the CDCl3 handler, so the two entries set the same q_f1.SF.
        /// </summary>
        private void MenuProcessingAutoRef13C_Benzene_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.251450188;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// The much smaller multiplier puts q_f1.SF well below q.SF: for q.SF = 500.0, q_f1.SF =
        /// 50.664559.
        /// </summary>
        private void MenuProcessingAutoRef15N_D2O_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF * 0.101329118;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }


        /// <summary>
        /// With no multiplier, q_f1.SF copies q.SF, so both axes share one reference frequency
        /// before auto_ref_ind runs.
        /// </summary>
        private void MenuProcessingAutoRef_Homonuclear_Click(object sender, System.EventArgs e)
        {
            q_f1.SF = q.SF;
            util_2D.auto_ref_ind(gp, p_f1, q_f1);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Subtracts stacked trace 0 point by point from the current real and imaginary 1D data, in
        /// place.
        /// </summary>
        private void MenuProcessingSubtractTrace2_Click(object sender, System.EventArgs e) //trace2
        {
            // Exactly one stacked trace must exist. With zero traces or several, the handler stops
            // before touching the data.
            if (gp.n_traces != 1)
            {
                MessageBox.Show("You must have 1 (and only 1) stacked trace for this function", "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The loop runs over q.SI points and indexes data_array, i_data_array and the trace
            // arrays directly. If any of them is shorter, the exception is caught and reported,
            // and the points changed before it stay changed.
            try
            {
                for (int i = 0; i < q.SI; i++)
                {
                    gp.data_array[i] = gp.data_array[i] - gp.stack_trace[0].data [i];
                    gp.i_data_array[i] = gp.i_data_array[i] - gp.stack_trace[0].idata[i];
                }
            }
            catch (Exception ex)
            {
                util.show_and_log("Subtracting trace from experimental raised the following exception:", ex.Message);
            }
            // Auto-save and the repaint run whether or not the loop raised an exception.
            if (gp.auto_save) file_util.save_proc_1D(gp, q);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Adds stacked trace 0 to the current data, mirroring the subtract handler: the same
        /// single-trace check, the same in-place loop over q.SI points, and the same save and
        /// repaint afterwards.
        /// </summary>
        private void MenuProcessingAddTrace2_Click(object sender, System.EventArgs e) // trace2
        {
            if (gp.n_traces != 1)
            {
                MessageBox.Show("You must have 1 (and only 1) stacked trace for this function", "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            try
            {
                for (int i = 0; i < q.SI; i++)
                {
                    gp.data_array[i] = gp.data_array[i] + gp.stack_trace[0].data [i];
                    gp.i_data_array[i] = gp.i_data_array[i] + gp.stack_trace[0].idata[i];
                }
            }
            catch (Exception ex)
            {
                util.show_and_log(string.Format("Adding trace to experimental raised the following exception:\n{0}", ex.Message));
            }
            if (gp.auto_save) file_util.save_proc_1D(gp, q);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Opens the MQ toolbox modally with the shared parameter objects. ShowDialog blocks until
        /// the toolbox closes, so the repaint after it shows whatever the toolbox changed.
        /// </summary>
        private void MenuProcessingMQ_Toolbox_Click(object sender, System.EventArgs e)
        {
            MQ_toolbox MQ = new MQ_toolbox(gp, p, q, p_f1, q_f1);
            MQ.ShowDialog();
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Runs a full 2D transform that shears the rows. Three checks come first, in this order:
        /// data must be loaded, q.data_type 4 is rejected, and p_f1.MC2 must be 3 or 4. A failed
        /// check returns before the cursor or the status bar changes.
        /// </summary>
        private void MenuProcessingMQShear_Click(object sender, System.EventArgs e)
        {
            if (gp.data_array == null)
            {
                MessageBox.Show("You must select a data set first", "SpinWorks", 
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (q.data_type == 4)
            {
                MessageBox.Show("You Can't process JCAMP-DX data", "SpinWorks", 
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if ((p_f1.MC2 != 3) && (p_f1.MC2 != 4))
            {
                MessageBox.Show("proc_rows_shear(): can only do Shearing tranform on States/States-TPPI data", "SpinWorks 4", 
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
            }                

            // The code from here on has no early return, so the wait cursor set here is reset to
            // the default near the end of the handler.
            Cursor = Cursors.WaitCursor;
            StatusStripLabel1.Text = "Processing 2D";
            StatusStripLabel2.Text = "Processing Rows:";
            StatusStrip.Refresh();

            // do the 1D transform on each row
           Proc_2D.proc_rows_shear(gp, p, q, p_f1, q_f1);

            // do the 1D transform on each column
            Proc_2D.proc_columns(gp, p, q, p_f1, q_f1);

            // set proc flag
            gp.block_2D = 0;
            // Block 0 is loaded for display after the rows have been sheared and the columns
            // transformed. The scale factors and contour levels below are therefore computed from
            // the new spectrum.
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

            // calculate new scale factors to maintain constant vertical scale along f1
            util_2D.calc_scale_factors_2D(gp, q, q_f1);

            //recalculate the posneg and LP levels for the 2D data
            util_2D.calc_default_levels_2D(gp);

            // set status bar
            StatusStripLabel2.Text = "Shearing transform complete";
            StatusStrip.Refresh();

            // set flags
            gp.display_mode = 1;
            gp.new_2D_view = true;

            // With gp.auto_save set, the processed 2D data is written and the status bar reports
            // it; otherwise nothing is saved here.
            if (gp.auto_save)
            {
                file_util.save_proc_2D(false, gp, q, q_f1);
                StatusStripLabel2.Text = "2D Processed data saved";
                StatusStrip.Refresh();
            }
   
            util.rescale(gp, q);

            // The vertical scale is reset only when gp.v_rescale is set, and the flag is then
            // cleared, so the next run keeps the current scale unless the flag is set again.
            // q.data_mode 0 divides by gp.data_max and any other mode by gp.data_max_2D. For
            // gp.dysize = 500 and a maximum of 1000000 the scale is 500 * 0.8 / 1000000 = 0.0004,
            // which puts the largest point at 400, or 80 % of the height.
            if (gp.v_rescale)
            {
                if (q.data_mode == 0)
                    gp.expt_scale = gp.dysize * 0.8 / gp.data_max;       // 2D fid
                else
                    gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;            // 2D real
            }
            gp.v_rescale = false;

            Cursor = Cursors.Default;

            // Resets gp.cursor_flag to 0 and enables the save button now that processed data
            // exists.
            gp.cursor_flag = 0;
            //enable the saveToolStripButton
            saveToolStripButton.Enabled = true;

            DrawingPanel.Invalidate();  //forces re-draw

        }
        #region Menu Processing::Tools

        /// <summary>
        /// Opens the FID math dialog without blocking and fills in its default text: both
        /// multipliers 1.0, output names cos and sin, and all phase values 0.0.
        /// </summary>
        private void MenuProcessingFID_Math_Click(object sender, System.EventArgs e)
        {
            FID_MathDialog fid_math = new FID_MathDialog();
            //set font for low resolution monitor settings
            if ((font_height == 14) || (font_height == 16))
            {
                // The larger bold font is used only when font_height is 14 or 16; other heights
                // keep the dialog's default font.
                fid_math.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            }
            // set real FID data sets
            fid_math.fid1_mult = "1.0";
            fid_math.fid2_mult = "1.0";

            // set default file names
            fid_math.real_file = "cos";
            fid_math.imag_file = "sin";

            // init phase shift parameters
            fid_math.phase0 = "0.0";
            fid_math.phase0_file = "0.0";
            fid_math.phase_incr = "0.0";
            fid_math.phase_incr_file = "0.0";

            // show the dialog
            fid_math.Show();

            // set owner
            fid_math.Owner = this;

            // set event handlers
            fid_math.split_t1 += new System.EventHandler(split_t1_event);
            // Show does not block, so these subscriptions are added while the dialog is already
            // open. From then on, the dialog's events reach methods of this form.
            fid_math.save_fid += new System.EventHandler(save_fid_event);
            fid_math.phase_fid_file += new System.EventHandler(phase_fid_file_event);
            fid_math.phase_fid += new System.EventHandler(phase_fid_event);
            fid_math.combine_fids += new System.EventHandler(combine_fids_event);
            fid_math.add_sub_fids += new System.EventHandler(add_sub_fids_event);
            return;
        }

        /// <summary>
        /// Rescales the frequency parameters to a new spectrometer frequency typed into the dialog.
        /// Cancel returns with every value unchanged.
        /// </summary>
        private void MenuProcessingConvertField_Click(object sender, System.EventArgs e)
        {
            // create a new dialog to convert field
            FieldConverter field_convert = new FieldConverter();

            //set font for low resolution monitor settings
            if ((font_height == 14) || (font_height == 16))
            {
                field_convert.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            }

            // display the current field
            field_convert.curr_freq = string.Format(num_format,"{0:F6}", q.SFO1);

            // show dialog
            if (field_convert.ShowDialog() == DialogResult.Cancel)
                return;
                // user cancelled or error
            

            // get scaling factor
            double scale;
            try
            {
                // The ratio of the desired frequency to the current q.SFO1 drives every later
                // change. Text that cannot be parsed with num_format throws; the message is shown
                // and the handler returns before any value changes.
                scale = Convert.ToDouble(field_convert.desired_freq, num_format) / q.SFO1;
            }
            catch (Exception ex)
            {
                MessageBox.Show( ex.Message, "SpinWorks 4",
                                 MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // scale the frequency, offset, hzperpt to accomodate true frequency
            q.SFO1 = q.SFO1 * scale;
            // p.SFO1 and p.SF are copied from q so that both objects agree after the change.
            p.SFO1 = q.SFO1;

            // scale the referencing frequency
            q.SF = q.SF * scale;
            // Take q.SFO1 = 400.0, q.SF = 399.999, q.SW = 10, q.SI = 16384 and a desired 600.0.
            // Then scale = 1.5, q.SFO1 = 600.0 and q.SF = 599.9985. Below, q.hzperpt = 10 * 600 /
            // 16384 ≈ 0.3662 and q.offset = 0.0015 * 1000000 + 6000 / 2 = 4500. Both use the new
            // SFO1, so they must follow the scaling.
            p.SF = q.SF;

            // re-calculate the hzperpt based on sweep-width
            q.hzperpt = (q.SW * q.SFO1) / q.SI;

            // re-calculate the offset for current frequency
            q.offset = (q.SFO1 - q.SF) * 1000000 + (q.SW * q.SFO1) / 2;

            // set notification flag
            q.field_converted = true;

            // repaint
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Processes only XZ plane 0 of the 3D data set and shows it as a 2D plane. gp.ser is sized
        /// q_f1.TD by q.TD and filled by a reader chosen from q.data_type and q.AQORDER or
        /// q.varian_array; a reader failure shows a message and returns. The plane is transformed
        /// through Proc_2D with p_f1 and q_f1 and saved as plane 0. gp.ser is then released and the
        /// 3D parameters saved before the plane is loaded back for display.
        /// </summary>
        private void MenuProcessing3D_FirstXZ_Plane_Click(object sender, System.EventArgs e)
        {
            // gp.mode_3D 0 marks XZ processing; the XY handlers set 1.
            gp.mode_3D = 0;

            StatusStripLabel1.Text = "Processing First XZ Plane";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("processing first XZ plane");

            // allocate space for the 2D serial file
            try
            {
                // A failed allocation, such as an OutOfMemoryException for a very large plane, is
                // reported and logged, and the handler returns with nothing read.
                gp.ser = new double[q_f1.TD, q.TD];

            }
            catch (Exception e1)
            {
                MessageBox.Show(string.Format("get_ser() allocation error\n{0}", e1.Message ), "SpinWorks 4",
                                              MessageBoxButtons.OK, MessageBoxIcon.Hand);
                util.log_error("get_ser_XZ: allocation error " + e1.Message);
                return;
            }
            if (q.data_type == 0)
            {
                // q.AQORDER 0 uses the _321 reader, 1 uses the plain reader, and any other value
                // stops with the Invalid AQORDER message. Both readers get plane index 0 here and
                // signal failure with a result of zero or less.
                if (q.AQORDER == 0)
                {
                    if (file_util.get_ser_XZ_321(0, gp, q, q_f1, q_f2) <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else if (q.AQORDER == 1)
                {
                    if (file_util.get_ser_XZ(0, gp, q, q_f1, q_f2) <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("Invalid AQORDER {0}", q.data_path), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    StatusStripLabel1.Text = "Ready";
                    StatusStripLabel2.Text = "Error Processing 3D";
                    util.log_error("Error processing 3D", gp.scratch_folder);
                    StatusStrip.Refresh();
                    return;
                }
            }
            else if (q.data_type == 1)
            {
                int status = 0;

                // Only q.varian_array 1 or 2 selects a reader. Any other value leaves status at 0,
                // which the check below treats as a failure.
                if (q.varian_array == 1)
                {
                    status = file_util.get_varian_ser_3D_XZ_order_1(0, gp, q, q_f1, q_f2);
                } 
                else if (q.varian_array == 2)
                {
                    status = file_util.get_varian_ser_3D_XZ_order_2(0, gp, q, q_f1, q_f2);
                }
                if (status <= 0)
                {
                    MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    StatusStripLabel1.Text = "Ready";
                    StatusStripLabel2.Text = "Error loading first XZ plane";
                    util.log_error("Error loading first XZ plane", gp.scratch_folder);
                    StatusStrip.Refresh();
                    return;
                }
            }

            
            // do the 1D transform on each row
            Proc_2D.proc_rows(gp, p, q, p_f1, q_f1);
            // do the 1D transform on each column
            Proc_2D.proc_columns(gp, p, q, p_f1, q_f1);
            // save this plane
            file_util_3D.save_plane_3D(0, 0, gp, q, q_f1);

            // set status bar
            StatusStripProgressBar.Value = 0;
            StatusStripLabel2.Text = "3D Processing Complete";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("3D processing complete", gp.scratch_folder);

            // destroy buffer and reclaim memory
            gp.ser = null;
            // gp.ser is released before the session is saved; the data shown next comes from
            // load_plane_XZt, not from gp.ser.
            GC.Collect();

            //***save the 2D parameters and views as an SW4 session file***
            gp.current_plane = 0;     // XZ plane number
            gp.dimensions_processed = 2;   // two dimensional processing, indirect and direct
            // q_f2.SI is copied from p_f2.SI before save_par_3D, so the saved parameters hold that
            // point count.
            q_f2.SI = p_f2.SI;             // set the number of points in direct dimension (picked from Pretriev3D
            file_util_3D.save_par_3D(gp, q, q_f2, q_f1);
            // Reads back plane 0 as written by save_plane_3D. The display setup below runs on the
            // data this call loads.
            file_util_3D.load_plane_XZt(0, gp, q, q_f1);    // load and display the XZ(t) plane

            // set display flags
            gp.block_2D = 0;


            // set up the 2D display using the new f1 parameters
            // call the initialization routines
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

            // calculate new scale factors to maintain constant horiz scale along f1
            util_2D.calc_scale_factors_2D(gp, q, q_f1);

            // recalculate the posneg and LP levels for the 2D data
            util_2D.calc_default_levels_2D(gp);

            // The two values bound the f1 axis. With q_f1.offset = 4500 and q_f1.SW * q_f1.SFO1 =
            // 6000, gp.freq1_indirect = 4500 and gp.freq2_indirect = -1500.
            gp.freq1_indirect = q_f1.offset;
            gp.freq2_indirect = q_f1.offset - (q_f1.SW * q_f1.SFO1);

            // Unlike the shear handler, this rescales unconditionally using gp.data_max_2D,
            // putting the plane's largest point at 80 % of gp.dysize.
            gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;

            // set flags
            gp.display_mode = 1;
            gp.new_2D_view = true;

            // setup the ToolTips
            set_tool_tips();
            // The scroll bar is hidden for this 2D plane view.
            ScrollBar.Visible = false;

            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Processes every XZ plane, 0 to q_f2.TD-1, in one pass. gp.ser is allocated once and
        /// refilled for each plane; each plane is read, transformed through Proc_2D with p_f1 and
        /// q_f1, and saved under its own index before gp.current_plane advances. A read failure
        /// returns at once, leaving gp.ser allocated and gp.current_plane at the failing plane.
        /// Afterwards the handler does the same session save and plane-0 display as the first-plane
        /// handler.
        /// </summary>
        private void MenuProcessing3D_ProcessXZ_Click(object sender, System.EventArgs e)
        {
            gp.mode_3D = 0;

            // One progress step per plane, so the bar reaches its maximum after the last of the
            // q_f2.TD planes.
            StatusStripProgressBar.Maximum = q_f2.TD;
            StatusStripProgressBar.Step = 1;
            StatusStripLabel1.Text = "Processing XZ Planes";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("processing XZ Planes", gp.scratch_folder);
            // allocate space for the 2D serial file
            try
            {
                gp.ser = new double[q_f1.TD, q.TD];

            }
            catch (Exception e1)
            {
                MessageBox.Show(string.Format("get_ser() allocation error\n{0}", e1.Message), "SpinWorks 4",
                                              MessageBoxButtons.OK, MessageBoxIcon.Hand);
                util.log_error("get_ser_XZ: allocation error " + e1.Message);
                return;
            }

            // gp.current_plane is both the loop counter and the plane index passed to the readers
            // and to save_plane_3D.
            gp.current_plane = 0;

            // process each XZ plane into separate 1D fid file
            while (gp.current_plane < q_f2.TD)
            {
                // The conditions are combined here: data_type 0 with AQORDER 0 or 1 comes first,
                // then data_type 1. Any other combination, including data_type 0 with another
                // AQORDER, reaches the Invalid AQORDER branch.
                if ((q.AQORDER == 0) && (q.data_type == 0))
                {
                    if (file_util.get_ser_XZ_321(gp.current_plane, gp, q, q_f1, q_f2) <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else if ((q.AQORDER == 1) && (q.data_type == 0))
                {
                    if (file_util.get_ser_XZ(gp.current_plane, gp, q, q_f1, q_f2) <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else if (q.data_type == 1)
                {
                    int status = 0;

                    if (q.varian_array == 1)
                    { 
                        status = file_util.get_varian_ser_3D_XZ_order_1(gp.current_plane, gp, q, q_f1, q_f2);
                    } 
                    else if (q.varian_array == 2) 
                    {
                        status = file_util.get_varian_ser_3D_XZ_order_2(gp.current_plane, gp, q, q_f1, q_f2);
                    }
                    if (status <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("Invalid AQORDER {0}", q.data_path), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    StatusStripLabel1.Text = "Ready";
                    StatusStripLabel2.Text = "Error Processing 3D";
                    util.log_error("Error processing 3D", gp.scratch_folder);
                    StatusStrip.Refresh();
                    return;
                }

                // The label shows the zero-based index. With q_f2.TD = 64, the first plane reads 0
                // of 64 and the last reads 63 of 64.
                StatusStripLabel2.Text = string.Format("Processing XZ Plane {0} of {1}", gp.current_plane, q_f2.TD);
                StatusStripProgressBar.PerformStep();
                StatusStrip.Refresh();

                // do the 1D transform on each row
                Proc_2D.proc_rows(gp, p, q, p_f1, q_f1);
                // do the 1D transform on each column
                Proc_2D.proc_columns(gp, p, q, p_f1, q_f1);
                // The loop passes the plane index, not 0, so each processed plane is stored
                // separately.
                file_util_3D.save_plane_3D(0, gp.current_plane, gp, q, q_f1);
                gp.current_plane++;
            }
            // set status bar
            StatusStripProgressBar.Value = 0;
            StatusStripLabel2.Text = "3D Processing Complete";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("3D processing complete", gp.scratch_folder);

            // destroy buffer and reclaim memory
            gp.ser = null;
            GC.Collect();


            //***save the 2D parameters and views as an SW4 session file***
            gp.current_plane = 0;          // XZ plane number
            gp.dimensions_processed = 2;   // two dimensional processing, indirect and direct
            // As in the first-plane handler, q_f2.SI is set before save_par_3D writes the
            // parameters.
            q_f2.SI = p_f2.SI;             // set the number of points in direct dimension (picked from Pretriev3D
            file_util_3D.save_par_3D(gp, q, q_f2, q_f1);
            file_util_3D.load_plane_XZt(0, gp, q, q_f1);    // load and display the XZ(t) plane
            gp.block_2D = 0;
            

            // set up the 2D display using the new f1 parameters
            // call the initialization routines
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

            // calculate new scale factors to maintain constant horiz scale along f1
            util_2D.calc_scale_factors_2D(gp, q, q_f1);

            // recalculate the posneg and LP levels for the 2D data
            util_2D.calc_default_levels_2D(gp);

            // Same axis bounds as the first-plane handler, taken from q_f1.
            gp.freq1_indirect = q_f1.offset;
            gp.freq2_indirect = q_f1.offset - (q_f1.SW * q_f1.SFO1);

            gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;

            // set flags
            gp.display_mode = 1;
            gp.new_2D_view = true;

            // setup the ToolTips
            set_tool_tips();
            ScrollBar.Visible = false;

            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// The XY counterpart of the first XZ plane handler. gp.mode_3D is 1, gp.ser is q_f2.TD by
        /// q.TD, the XY readers are used, and the transforms and the save use p_f2 and q_f2, with 1
        /// as the first argument to save_plane_3D. Status, session save and display follow as for
        /// XZ, except that q_f1.SI is copied from p_f1.SI and the scale and axis values come from
        /// q_f2.
        /// </summary>
        private void MenuProcessing3D_FirstXY_Plane_Click(object sender, System.EventArgs e)
        {
            gp.mode_3D = 1;

            StatusStripLabel1.Text = "Processing first XY Plane";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("processing first XY Plane");


            // allocate space for the 2D serial file

            try
            {
                // An allocation failure is reported and logged, and nothing is read.
                gp.ser = new double[q_f2.TD, q.TD];

            }
            catch (Exception e1)
            {
                MessageBox.Show(string.Format("get_ser() allocation error\n{0}", e1.Message), "SpinWorks 4",
                                              MessageBoxButtons.OK, MessageBoxIcon.Hand);
                util.log_error("get_ser_XY: allocation error " + e1.Message);
                return;
            }

            // Reader choice matches the XZ handler: q.AQORDER decides for data_type 0 and
            // q.varian_array for data_type 1, and a result of zero or less is a failure.
            if (q.data_type == 0)
            {
                if (q.AQORDER == 0)
                {
                    if (file_util.get_ser_XY_321(0, gp, q, q_f1, q_f2) <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else if (q.AQORDER == 1)
                {
                    if (file_util.get_ser_XY(0, gp, q, q_f1, q_f2) <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("Invalid AQORDER {0}", q.data_path), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    StatusStripLabel1.Text = "Ready";
                    StatusStripLabel2.Text = "Error Processing 3D";
                    util.log_error("Error processing 3D", gp.scratch_folder);
                    StatusStrip.Refresh();
                    return;
                }

            }
            else if (q.data_type == 1)
            {
                // A q.varian_array other than 1 or 2 leaves status at 0 and ends in the error
                // path.
                int status = 0;

                if (q.varian_array == 1)
                {
                    status = file_util.get_varian_ser_3D_XY_order_1(0, gp, q, q_f1, q_f2);
                }
                else if (q.varian_array == 2)
                {
                    status = file_util.get_varian_ser_3D_XY_order_2(0, gp, q, q_f1, q_f2);
                }
                if (status <= 0)
                {
                    MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    StatusStripLabel1.Text = "Ready";
                    StatusStripLabel2.Text = "Error Processing 3D";
                    util.log_error("Error processing 3D", gp.scratch_folder);
                    StatusStrip.Refresh();
                    return;
                }            
            }
            // do the 1D transform on each row
            Proc_2D.proc_rows(gp, p, q, p_f2, q_f2);
            // do the 1D transform on each column
            Proc_2D.proc_columns(gp, p, q, p_f2, q_f2);
            // The first argument 1 stores this as an XY plane, index 0.
            file_util_3D.save_plane_3D(1, 0, gp, q, q_f2);

            // destroy buffer and reclaim memory
            gp.ser = null;
            // gp.ser is released before load_plane_XYt reads the plane back.
            GC.Collect();


            // set status bar
            gp.current_plane = 0;     // XY plane number
            gp.dimensions_processed = 2;   // two dimensional processing, xy plane
            StatusStripProgressBar.Value = 0;
            StatusStripLabel2.Text = "First Plane Processing Complete";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("First plane processing complete");

            //***save the 2D parameters and views as an SW4 session file***
            q_f1.SI = p_f1.SI;             // set the number of points in indirect dimension (picked from Pretriev3D
            // q_f1.SI is set from p_f1.SI first, so save_par_3D writes that value.
            file_util_3D.save_par_3D(gp, q, q_f2, q_f1);
            file_util_3D.load_plane_XYt(0, gp, q, q_f2);    // load and display the XY(t) plane
            gp.block_2D = 0;

            // set up the 2D display using the new f2 parameters
            // call the initialization routines
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

            // calculate new scale factors to maintain constant horiz scale along f2
            util_2D.calc_scale_factors_2D(gp, q, q_f2);

            // recalculate the posneg and LP levels for the 2D data
            util_2D.calc_default_levels_2D(gp);

            // The axis bounds come from q_f2 here. With q_f2.offset = 3000 and q_f2.SW * q_f2.SFO1
            // = 8000, the values are 3000 and -5000.
            gp.freq1_indirect = q_f2.offset;
            gp.freq2_indirect = q_f2.offset - (q_f2.SW * q_f2.SFO1);

            gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;

            // set flags
            gp.display_mode = 1;
            gp.new_2D_view = true;

            // setup the ToolTips
            set_tool_tips();
            ScrollBar.Visible = false;

            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Processes every XY plane, 0 to q_f1.TD-1. The single gp.ser buffer is refilled for each
        /// plane, transformed with p_f2 and q_f2, and saved under its plane index. A read failure
        /// returns at once with gp.ser still allocated. The session save and the display of plane 0
        /// then follow as in the first XY plane handler.
        /// </summary>
        private void MenuProcessing3D_ProcessXY_Click(object sender, System.EventArgs e)
        {
            gp.mode_3D = 1;

            // One progress step per plane over the q_f1.TD planes.
            StatusStripProgressBar.Maximum = q_f1.TD;
            StatusStripProgressBar.Step = 1;
            StatusStripLabel1.Text = "Processing XY Planes";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("processing XY Planes", gp.scratch_folder);

            // allocate space for the 2D serial file

            try
            {
                gp.ser = new double[q_f2.TD, q.TD];

            }
            catch (Exception e1)
            {
                MessageBox.Show(string.Format("get_ser() allocation error\n{0}", e1.Message), "SpinWorks 4",
                                              MessageBoxButtons.OK, MessageBoxIcon.Hand);
                util.log_error("get_ser_XY: allocation error " + e1.Message);
                return;
            }
            
            // process each XY plane into separate 1D fid file
            gp.current_plane = 0;

            // Reader selection is nested: q.data_type first, then q.AQORDER or q.varian_array
            // inside it.
            while (gp.current_plane < q_f1.TD)
            {
                if (q.data_type == 0)
                {
                    if (q.AQORDER == 0)
                    {
                        if (file_util.get_ser_XY_321(gp.current_plane, gp, q, q_f1, q_f2) <= 0)
                        {
                            MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            StatusStripLabel1.Text = "Ready";
                            StatusStripLabel2.Text = "Error Processing 3D";
                            util.log_error("Error processing 3D", gp.scratch_folder);
                            StatusStrip.Refresh();
                            return;
                        }
                    }
                    else if (q.AQORDER == 1)
                    {
                        if (file_util.get_ser_XY(gp.current_plane, gp, q, q_f1, q_f2) <= 0)
                        {
                            MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            StatusStripLabel1.Text = "Ready";
                            StatusStripLabel2.Text = "Error Processing 3D";
                            util.log_error("Error processing 3D", gp.scratch_folder);
                            StatusStrip.Refresh();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Invalid AQORDER {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }



                }
                else if (q.data_type == 1)
                {
                    int status = 0;
                    // As in the other handlers, only q.varian_array 1 or 2 reads data; any other
                    // value fails the status check below.
                    if (q.varian_array == 1)
                    { 
                        status = file_util.get_varian_ser_3D_XY_order_1(gp.current_plane, gp, q, q_f1, q_f2);
                    } 
                    else if (q.varian_array == 2)
                    {
                        status = file_util.get_varian_ser_3D_XY_order_2(gp.current_plane, gp, q, q_f1, q_f2);
                    }
                    if (status <= 0)
                    {
                        MessageBox.Show(string.Format("cannot open: {0}", q.data_path), "SpinWorks 4",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        StatusStripLabel1.Text = "Ready";
                        StatusStripLabel2.Text = "Error Processing 3D";
                        util.log_error("Error processing 3D", gp.scratch_folder);
                        StatusStrip.Refresh();
                        return;
                    }           
                }

                // The step is taken before the label is set, and the label again shows the
                // zero-based plane index.
                StatusStripProgressBar.PerformStep();
                StatusStripLabel2.Text = string.Format("Processing XY Plane {0} of {1}", gp.current_plane, q_f1.TD);
                StatusStrip.Refresh();

                // do the 1D transform on each row
                Proc_2D.proc_rows(gp, p, q, p_f2, q_f2);
                // do the 1D transform on each column
                Proc_2D.proc_columns(gp, p, q, p_f2, q_f2);
                // Each plane is saved as an XY plane under its own index before the counter
                // advances.
                file_util_3D.save_plane_3D(1, gp.current_plane, gp, q, q_f2);

                gp.current_plane++;
            }

            // destroy buffer and reclaim memory
            gp.ser = null;
            GC.Collect();
            // The counter is reset to 0 after the loop, matching plane 0, which is loaded for
            // display below.
            gp.current_plane = 0;         // XY plane number
            gp.dimensions_processed = 2;   // two dimensional processing, xy plane
            // set status bar
            StatusStripProgressBar.Value = 0;
            StatusStripLabel2.Text = "3D Processing Complete";
            StatusStripLabel1.Text = "Ready";
            StatusStrip.Refresh();
            if (gp.log_on) util.log_error("3D processing complete", gp.scratch_folder);

            //***save the 2D parameters and views as an SW4 session file***
            q_f1.SI = p_f1.SI;             // set the number of points in indirect dimension (picked from Pretriev3D
            // Same parameter save and plane-0 reload as the first XY handler, with q_f1.SI set
            // just before.
            file_util_3D.save_par_3D(gp, q, q_f2, q_f1);
            file_util_3D.load_plane_XYt(0, gp, q, q_f2);    // load and display the XY(t) plane
            gp.block_2D = 0;
            

            // set up the 2D display using the new f2 parameters
            // call the initialization routines
            util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);

            // calculate new scale factors to maintain constant horiz scale along f2
            util_2D.calc_scale_factors_2D(gp, q, q_f2);

            // recalculate the posneg and LP levels for the 2D data
            util_2D.calc_default_levels_2D(gp);

            // Axis bounds from q_f2, as in the first XY plane handler.
            gp.freq1_indirect = q_f2.offset;
            gp.freq2_indirect = q_f2.offset - (q_f2.SW * q_f2.SFO1);

            gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;

            // set flags
            gp.display_mode = 1;
            gp.new_2D_view = true;

            // setup the ToolTips
            set_tool_tips();
            ScrollBar.Visible = false;

            // The repaint shows plane 0 of the XY set.
            DrawingPanel.Invalidate();
        }
        #endregion
    }//class SW_main
}
