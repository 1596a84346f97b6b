/*
 * Edit-menu handlers of the main window, in two groups. The first group fills a dialog from gp
 * (plot options, display colours, plot title, HOGWASH and binning parameters), shows it modally
 * and copies the values back into gp unless the dialog is dismissed. Numbers go through text
 * formatted and parsed with num_format. The second group handles events raised by FID_MathDialog
 * and moves raw data between memory and files in q.data_folder as 32-bit integers, with q.TD
 * points per row and q_f1.TD rows: they split, save, phase and combine FIDs. Each handler that
 * writes a file refuses the output names "ser" and "fid".
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace SpinWorks
{
  /// <summary>
  /// the SW_main class contains the main execution routines
  /// </summary>
  public partial class SW_main : System.Windows.Forms.Form
  {

    /// <summary>
    /// Copies every plot setting into PlotParDialog as booleans, colours or formatted text, then
    /// parses the text back after the dialog closes. Only Cancel leaves gp untouched; any other
    /// result applies the values.
    /// </summary>
    private void MenuEditPlotOptions_Click(System.Object sender, System.EventArgs e)
    {
      PlotParDialog ppd = new PlotParDialog();
      // With a font_height of 14 or 16 the dialog gets an 11 pt bold font so that its text matches
      // the larger main window. The other dialog handlers in this file use the same test.
      if (font_height == 14 || font_height == 16)
      ppd.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
      ppd.axis = gp.plot_axis;
      ppd.frame = gp.plot_frame;
      ppd.grid = gp.plot_grid;
      ppd.integrals = gp.plot_integrals;
      ppd.integral_values = gp.plot_integral_values;
      ppd.parameters = gp.plot_parameters;
      ppd.peaks = gp.plot_peak_labels;
      ppd.simulated = gp.plot_simulated;
      ppd.spectrum = gp.plot_spectrum;
      ppd.title = gp.plot_title_flag;
      ppd.par_on_right = gp.parameters_right;
      ppd.colour_contour = gp.colour_contour;
      // The plot width and height are kept in gp at ten times the value the dialog shows, and the
      // assignments after the dialog multiply by ten again. For example, a plot_xsize of 180 shows
      // as "18.00", and "18.00" is stored back as 180.
      ppd.plot_width = String.Format(num_format, "{0:F2}", gp.plot_xsize / 10.0);
      ppd.plot_height = String.Format(num_format, "{0:F2}", gp.plot_ysize / 10.0);
      ppd.axis_font_height = String.Format(num_format, "{0:F1}", gp.axis_font_height);
      ppd.integ_font_height = String.Format(num_format, "{0:F1}", gp.integ_font_height);
      ppd.par_font_height = String.Format(num_format, "{0:F1}", gp.par_font_height);
      ppd.peak_font_height = String.Format(num_format, "{0:F1}", gp.peak_font_height);
      ppd.title_font_height = String.Format(num_format, "{0:F1}", gp.title_font_height);
      ppd.spect_pen_thichness = String.Format(num_format, "{0:F3}", gp.spect_pen_thickness);
      ppd.trace_offset = String.Format(num_format, "{0:F2}", gp.trace_offset / 10.0);
      ppd.spect_colour = gp.print_spect_colour;
      ppd.sim_colour = gp.print_sim_colour;
      ppd.axis_colour = gp.print_axis_colour;
      ppd.integ_colour = gp.print_integ_colour;
      // gp is only written after this test, so a cancelled dialog changes no setting.
      if (ppd.ShowDialog() == DialogResult.Cancel)
      {
        return;
      }
      gp.plot_axis = ppd.axis;
      gp.plot_frame = ppd.frame;
      gp.plot_grid = ppd.grid;
      gp.plot_integrals = ppd.integrals;
      gp.plot_integral_values = ppd.integral_values;
      gp.plot_parameters = ppd.parameters;
      gp.plot_peak_labels = ppd.peaks;
      gp.plot_simulated = ppd.simulated;
      gp.plot_spectrum = ppd.spectrum;
      gp.plot_title_flag = ppd.title;
      gp.parameters_right = ppd.par_on_right;
      gp.colour_contour = ppd.colour_contour;
      // Each entry is parsed in its own try block. A bad entry shows a message and keeps its old
      // gp value, while the entries after it are still applied.
      try { gp.plot_xsize = Convert.ToDouble(ppd.plot_width, num_format) * 10.0; }
      catch (Exception ex)
      { MessageBox.Show("illegal plot width entry \n" + ex.Message); }
      try { gp.plot_ysize = Convert.ToDouble(ppd.plot_height, num_format) * 10.0; }
      catch (Exception ex)
      { MessageBox.Show("illegal plot height entry \n" + ex.Message); }
      try { gp.axis_font_height = Convert.ToSingle(ppd.axis_font_height, num_format); }
      catch (Exception ex)
      { MessageBox.Show("illegal axis font height entry \n" + ex.Message); }
      try { gp.integ_font_height = Convert.ToSingle(ppd.integ_font_height, num_format); }
      catch (Exception ex)
      { MessageBox.Show("illegal integral font height entry \n" + ex.Message); }
      try { gp.par_font_height = Convert.ToSingle(ppd.par_font_height, num_format); }
      catch (Exception ex)
      { MessageBox.Show("illegal parameter font height entry \n" + ex.Message); }
      try { gp.peak_font_height = Convert.ToSingle(ppd.peak_font_height, num_format); }
      catch (Exception ex)
      { MessageBox.Show("illegal peak font height entry \n" + ex.Message); }
      try { gp.title_font_height = Convert.ToSingle(ppd.title_font_height, num_format); }
      catch (Exception ex)
      { MessageBox.Show("illegal title font height entry \n" + ex.Message); }
      try { gp.spect_pen_thickness = Convert.ToSingle(ppd.spect_pen_thichness, num_format); }
      catch (Exception ex)
      { MessageBox.Show("illegal pen thickness entry \n" + ex.Message); }
      // The trace offset uses the same factor of ten as the plot size. An entry of "1.50" becomes
      // a gp.trace_offset of 15.
      try { gp.trace_offset = Convert.ToSingle(ppd.trace_offset, num_format) * 10.0; }
      catch (Exception ex)
      { MessageBox.Show("illegal trace offset entry \n" + ex.Message); }
      gp.print_spect_colour = ppd.spect_colour;
      gp.print_sim_colour = ppd.sim_colour;
      gp.print_axis_colour = ppd.axis_colour;
      gp.print_integ_colour = ppd.integ_colour;
      ppd.Dispose();
      // The inset boxes work out their sizes from gp, so each of the gp.n_boxes boxes recomputes
      // them from the new plot settings.
      for (int i = 0; i < gp.n_boxes; i++) gp.print_inset_box[i].calc_sizes(gp);
    }



    /// <summary>
    /// Edits the screen colours, as distinct from the print colours set in the plot options. The
    /// chosen colours are stored through registry_util and the panel is redrawn with them.
    /// </summary>
    private void MenuEditDisplayColours_Click(System.Object sender, System.EventArgs e)
    {
      DisplayColourDlg dcd = new DisplayColourDlg();
      if (font_height == 14 || font_height == 16)
      dcd.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
      dcd.back_colour = gp.back_colour;
      dcd.spect_colour = gp.spect_colour;
      dcd.sim_colour = gp.sim_colour;
      dcd.axis_colour = gp.axis_colour;
      dcd.integ_colour = gp.integ_colour;
      dcd.cursor_colour = gp.cursor_colour;
      if (dcd.ShowDialog() == DialogResult.Cancel) return;
      gp.back_colour = dcd.back_colour;
      gp.spect_colour = dcd.spect_colour;
      gp.sim_colour = dcd.sim_colour;
      gp.axis_colour = dcd.axis_colour;
      gp.integ_colour = dcd.integ_colour;
      gp.cursor_colour = dcd.cursor_colour;
      // Stores the new colours so that they can be read back later by registry_util.get_colours.
      registry_util.set_colours(gp, q);
      dcd.Dispose();
      DrawingPanel.Invalidate();
    }

    /// <summary>
    /// Resets the six screen colours to fixed defaults, stores them as the preference and redraws,
    /// without showing a dialog.
    /// </summary>
    private void MenuEditRestoreColours_Click(System.Object sender, System.EventArgs e)
    {
      gp.back_colour = Color.Black;
      gp.spect_colour = Color.Yellow;
      gp.sim_colour = Color.CornflowerBlue;
      gp.integ_colour = Color.White;
      gp.axis_colour = Color.Cyan;
      gp.cursor_colour = Color.SpringGreen;
      registry_util.set_colours(gp, q);
      DrawingPanel.Invalidate();
    }

    private void MenuEditSetStoredColourPreferences_Click(System.Object sender, System.EventArgs e)
    {
      // Replaces the current screen colours with the ones last stored by set_colours.
      registry_util.get_colours(gp);
      DrawingPanel.Invalidate();
    }

  
    /// <summary>
    /// gp.cursor_flag is set to 0 whether the title is accepted or not, so any cursor mode in use
    /// ends here.
    /// </summary>
    private void MenuEditPlotTitle_Click(System.Object sender, System.EventArgs e)
    {
      PlotTitleDialog ptd = new PlotTitleDialog();
      if (font_height == 14 || font_height == 16)
      ptd.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
      ptd.title = gp.plot_title;
      if (ptd.ShowDialog() != DialogResult.OK)
      {
        gp.cursor_flag = 0;
        return;
      }
      gp.plot_title = ptd.title;
      gp.cursor_flag = 0;
      DrawingPanel.Invalidate();
    }

  
    private void editHOGWASHParametersToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
    {
      HogwashDialog hd = new HogwashDialog();
      if (font_height == 14 || font_height == 16)
      hd.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
      // When gp.cursor_flag is 1, the mask position gp.fmask takes the cursor frequency
      // gp.new_freq1 before the dialog opens. The dialog therefore starts with the mask at the
      // cursor, and gp.fmask keeps that value even if the dialog is not accepted.
      if (gp.cursor_flag == 1) gp.fmask = gp.new_freq1;
      // The loop gain is shown with six decimals, the threshold and reconstruction width with
      // five, and the mask values with three. An entry given with more digits is stored as typed,
      // because parsing does not round it.
      hd.loop_gain = String.Format(num_format, "{0:F6}", gp.loop_gain);
      hd.threshold = String.Format(num_format, "{0:F5}", gp.threshold);
      hd.rec_width = String.Format(num_format, "{0:F5}", gp.rec_width);
      hd.synmask = gp.synmask;
      hd.hw_mask_shape = gp.hw_mask_shape;
      hd.fmask = String.Format(num_format, "{0:F3}", gp.fmask);
      hd.frange = String.Format(num_format, "{0:F3}", gp.frange);
      hd.syn_mask_width = String.Format(num_format, "{0:F3}", gp.syn_mask_width);
      // Any result other than OK leaves the HOGWASH parameters as they were, apart from fmask
      // taken from the cursor above.
      if (hd.ShowDialog() != DialogResult.OK)
      {
        gp.cursor_flag = 0;
        return;
      }
      try { gp.loop_gain = Convert.ToDouble(hd.loop_gain, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad loop gain value \n" + ex.Message); }
      try { gp.threshold = Convert.ToDouble(hd.threshold, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad  threshold value \n" + ex.Message); }
      try { gp.rec_width = Convert.ToDouble(hd.rec_width, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad  reconstruction width value \n" + ex.Message); }
      gp.synmask = hd.synmask;
      gp.hw_mask_shape = hd.hw_mask_shape;
      try { gp.fmask = Convert.ToDouble(hd.fmask, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad mask position value \n" + ex.Message); }
      try { gp.frange = Convert.ToDouble(hd.frange, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad mask width value   \n" + ex.Message); }
      try { gp.syn_mask_width = Convert.ToDouble(hd.syn_mask_width, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad synthetic mask width value \n" + ex.Message); }
      gp.cursor_flag = 0;
      DrawingPanel.Invalidate();
    }

    /// <summary>
    /// Edits the bin start, end and width (shown with three decimals) and the bin method. A bad
    /// number keeps its old value, and the panel is redrawn afterwards.
    /// </summary>
    private void MenuEditBinningParameters_Click(System.Object sender, System.EventArgs e)
    {
      BinningDialog bd = new BinningDialog();
      if (font_height == 14 || font_height == 16)
      bd.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
      bd.bin_start = String.Format(num_format, "{0:F3}", gp.bin_start);
      bd.bin_end = String.Format(num_format, "{0:F3}", gp.bin_end);
      bd.bin_width = String.Format(num_format, "{0:F3}", gp.bin_width);
      bd.method = gp.bin_method;
      if (bd.ShowDialog() != DialogResult.OK) return;
      try { gp.bin_start = Convert.ToDouble(bd.bin_start, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad bin start value \n" + ex.Message); }
      try { gp.bin_end = Convert.ToDouble(bd.bin_end, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad bin end value \n" + ex.Message); }
      try { gp.bin_width = Convert.ToDouble(bd.bin_width, num_format); }
      catch (Exception ex)
      { MessageBox.Show("Bad bin width value \n" + ex.Message); }
      gp.bin_method = bd.method;
      DrawingPanel.Invalidate();
    }

    private void MenuEditPasteStructure_Click(System.Object sender, System.EventArgs e)
    {
    }

  
    private void editStartupOptionsToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
    {
      // The Edit menu entry opens the same startup options dialog as the Options menu.
      MenuOptionsSetStartUpOptions_Click(sender, e);
    }

    /// <summary>
    /// test/testing routines that splits 2D FIDs. 
    /// </summary>
    private void split_t1_event(Object sender, EventArgs e)
    {
      // The sender is the FID_MathDialog that raised the event; it supplies the two output file
      // names.
      FID_MathDialog fmd = (FID_MathDialog)sender;
      BinaryWriter sw;
      FileStream fs;
      int i = 0, j = 0, k = 0;

      try
      {
        // Even rows (0, 2, 4, …) of gp.ser go to real_file and odd rows to imag_file. Each value
        // is cast to int and written as 4 bytes, and k counts the bytes over both files. With
        // q_f1.TD = 256 and q.TD = 2048, each file holds 128 × 2048 values (1 MiB) and k ends at
        // 2097152.
        fs = new FileStream(q.data_folder + fmd.real_file, FileMode.Create);
        sw = new BinaryWriter(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("split_t1_event(): {0}\n  {1}", fmd.real_file, ex.Message));
        return;
      }
      try
      {
        // A write error shows the row i and the point j that failed. The stream is still closed
        // afterwards, so the file keeps the rows written before the error.
        for (i = 0; i < q_f1.TD; i += 2)
        { for (j = 0; j < q.TD; j++) { sw.Write((int)gp.ser[i, j]); k += 4; } }
      }
      catch (Exception ex)
      { MessageBox.Show(String.Format("split_t1_event(): {0}\n  {1}\n {2} {3}", fmd.real_file, ex.Message, i, j)); }
      sw.Close();
      fs.Close();

      try
      {
        fs = new FileStream(q.data_folder + fmd.imag_file, FileMode.Create);
        sw = new BinaryWriter(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("split_t1_event(): {0}\n  {1}", fmd.imag_file, ex.Message));
        return;
      }
      try
      {
        // The odd rows start at i = 1 and step by 2, the mirror of the loop for the real file.
        for (i = 1; i < q_f1.TD; i += 2)
        { for (j = 0; j < q.TD; j++) { sw.Write((int)gp.ser[i, j]); k += 4; } }
      }
      catch (Exception ex)
      { MessageBox.Show(String.Format("split_t1_event(): {0}\n  {1}\n i = {2} j = {3}", fmd.imag_file, ex.Message, i, j)); }
      sw.Close();
      fs.Close();

      // The byte count shown in the status bar is the total for both files.
      StatusStripLabel2.Text = String.Format("{0} Bytes split into: {1}  {2}", k, fmd.real_file, fmd.imag_file);
      StatusStripLabel1.Text = "Ready";
      StatusStrip.Refresh();
    }

    /// <summary>
    /// test/testing routines that saves 2D FIDs into new file. 
    /// </summary>
    private void save_fid_event(Object sender, EventArgs e)
    {
      FID_MathDialog fmd = (FID_MathDialog)sender;
      BinaryWriter bw;
      FileStream fs;
      int i = 0, j = 0;

      // The whole of gp.ser or gp.fid is written as cast to int. A 2D set (q.data_mode 1) writes
      // q_f1.TD rows of q.TD points; otherwise the q.TD points of the 1D FID are written.
      if (fmd.fid_output == "ser" || fmd.fid_output == "fid")
      {
        MessageBox.Show("Cannot overwrite acquisition data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      try
      {
        fs = new FileStream(q.data_folder + fmd.fid_output, FileMode.Create);
        bw = new BinaryWriter(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("save_fid_event(): {0}\n  {1}", fmd.fid_output, ex.Message));
        return;
      }
      try
      {
        if (q.data_mode == 1)
        {
          for (i = 0; i < q_f1.TD; i++)
          { for (j = 0; j < q.TD; j++) bw.Write((int)gp.ser[i, j]); }
        }
        else
        {
          for (j = 0; j < q.TD; j++) bw.Write((int)gp.fid[j]);
        }
      }
      catch (Exception ex)
      { MessageBox.Show(String.Format("save_fid_event(): {0}\n  {1}\n {2} {3}", fmd.fid_output, ex.Message, i, j)); }
      bw.Close();
      fs.Close();
    }



    /// <summary>
    /// routine to phase individual fids in a file
    /// </summary>
    private void phase_fid_file_event(object sender, EventArgs e)
    {
      BinaryReader br;
      BinaryWriter bw;
      FileStream fs;
      FileInfo fid_info;
      FID_MathDialog fmd = (FID_MathDialog)sender;
      int i = 0, j = 0, fid_size = 0;
      double phase0 = 0.0, phase_incr = 0.0, phase = 0.0, real, imag;
      int[,] f;

      // Both phases are in degrees: phase0 is the phase of the first row and phase_incr is added
      // for each following row. A bad entry stops the handler before any file is touched.
      try { phase0 = Convert.ToDouble(fmd.phase0_file, num_format); }
      catch (Exception ex) 
      {
        MessageBox.Show(String.Format("phase_fid_file_event(): bad phase value (typo??):\n{0}", ex.Message),
     "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      try { phase_incr = Convert.ToDouble(fmd.phase_incr_file, num_format); }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("phase_fid_file_event(): bad phase value (typo??):\n{0}", ex.Message),
      "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // The named file is read, phased and then written back under the same name.
      if (fmd.phase_fid_file_inout == "ser" || fmd.phase_fid_file_inout == "fid")
      {
        MessageBox.Show("Cannot overwrite acquisition data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // fid_size counts 4-byte values: the file length divided by 4.
      try { fid_info = new FileInfo(q.data_folder + fmd.phase_fid_file_inout); fid_size = (int)fid_info.Length / 4; }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message,
      "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // The file must hold half the rows of the 2D set, as written by split_t1_event. For example,
      // q.TD = 2048 and q_f1.TD = 256 need 2048 × 128 = 262144 values.
      if (fid_size != (q.TD * q_f1.TD / 2))
      {
        MessageBox.Show(String.Format("phase_fid_file_event(): Inconsistent size!:\n{0} points", fid_size),
   "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      try
      {
        fs = new FileStream(q.data_folder + fmd.phase_fid_file_inout, FileMode.Open);
        br = new BinaryReader(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("phase_fid_file_event():\n  {0}",
       ex.Message));
        return;
      }
      // The whole file is read into memory first because it is rewritten in place afterwards.
      f = new int[(q_f1.TD)/2, q.TD];
      try
      {
        for (i = 0; i < q_f1.TD/2; i++)
          {
           for (j = 0; j < q.TD; j++)
            f[i,j] = br.ReadInt32();
          }  
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("phase_fid_file_event(): reading {0}\n  {1}",
                              fmd.phase_fid_file_inout, ex.Message)); return;
      }
      // The read stream is closed before the same file is opened again with FileMode.Create, which
      // empties the file before the phased data is written.
      fs.Close();
      br.Close();

     // Points j and j + 1 form one complex pair (real, imaginary), so j steps by 2 along each row.
     for (i = 0; i < q_f1.TD/2; i++)
          {
           for (j = 0; j < q.TD; j += 2)
            {
              // 0.0174533 converts degrees to radians. Row i is turned by phase0 + i × phase_incr;
              // for example, phase0 10 and phase_incr 2 give 16° for row 3.
              phase =   0.0174533 * (phase0 + i * phase_incr);
              real = f[i, j];
              imag = f[i, j + 1];
              // The pair is multiplied by cos φ + i sin φ. real and imag were saved before the
              // writes because f[i, j] is overwritten before the imaginary part is computed. The
              // (int) casts truncate toward zero.
              f[i,j] = (int)(real * Math.Cos(phase) -  imag * Math.Sin(phase)); 
              f[i,j+1] = (int)(imag * Math.Cos(phase) +  real * Math.Sin(phase)); 
            }     
          }
      // saving processed file
       try 
       {
      fs = new FileStream(q.data_folder + fmd.phase_fid_file_inout, FileMode.Create);
      bw = new BinaryWriter(fs);
       }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("phase_fid_file_event(): writing {0}\n  {1}",
                                  fmd.phase_fid_file_inout, ex.Message)); return;
      }
      try
      {
        for (i = 0; i < q_f1.TD/2; i++)
          {
           for (j = 0; j < q.TD; j++)
            bw.Write(f[i,j]);
          }  
      }
      catch (Exception ex)
      { 
        MessageBox.Show(String.Format("phase_fid_file_event(): writing {0}\n  {1}\n {2} {3}", 
      fmd.phase_fid_file_inout, ex.Message, i, j)); 
      }
      bw.Close();
      fs.Close();
    }

    private void phase_fid_event(object sender, EventArgs e)
    {
      BinaryWriter bw;
      FileStream fs;
      FID_MathDialog fmd = (FID_MathDialog)sender;
      int i = 0, j = 0;
      int[] f;
      double phase, real, imag;
      double phase0 = 0.0, phase_incr = 0.0;
      try { phase0 = Convert.ToDouble(fmd.phase0, num_format); }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("phase_fid_event(): bad phase value (typo??):\n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      try { phase_incr = Convert.ToDouble(fmd.phase_incr, num_format); }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("phase_fid_event(): bad phase value (typo??):\n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      if (fmd.phase_fid_output == "ser" || fmd.phase_fid_output == "fid")
      {
        MessageBox.Show("Cannot overwrite acquisition data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // A 1D FID is phased into a new array f, so gp.fid is left as it was. A 2D set is phased in
      // gp.ser itself, and the changed data stays in memory after the file is written.
      if (q.data_mode == 0)  
      {
        try
        {
          fs = new FileStream(q.data_folder + fmd.phase_fid_output, FileMode.Create);
          bw = new BinaryWriter(fs);
        }
        catch (Exception ex)
        {
          MessageBox.Show(String.Format("save_fid_event(): {0}\n  {1}", fmd.fid_output, ex.Message));
          return;
        }
        try
        {
          f = new int[q.TD];
        }
        catch (Exception ex2)
        {
          MessageBox.Show(ex2.Message);
          return;
        }

        // Only phase0 applies to a 1D FID; phase_incr is read but not used in this branch.
        for (i = 0; i < q.TD; i += 2)
         {
          phase = 0.0174533 * phase0;
          real = gp.fid[i];
          imag = gp.fid[i + 1];
          f[i] = (int)(real * Math.Cos(phase) - imag * Math.Sin(phase));
          f[i + 1] = (int)(imag * Math.Cos(phase) + real * Math.Sin(phase));
         }
        
         try
        {
         for (i = 0; i < q.TD; i++) bw.Write(f[i]);
        }
        
        catch (Exception ex4)
        {
          MessageBox.Show(String.Format("save_fid_event(): Error writing fid:\n{0}", ex4.Message),
        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
        bw.Close();
        fs.Close();
      }
      else if (q.data_mode == 1)
      {
        try
        {
          fs = new FileStream(q.data_folder + fmd.phase_fid_output, FileMode.Create);
          bw = new BinaryWriter(fs);
        }
        catch (Exception ex)
        {
          MessageBox.Show(String.Format("save_fid_event(): {0}\n  {1}", fmd.fid_output, ex.Message));
          return;
        }
        for (i = 0; i < q_f1.TD; i++)
        {
          for (j = 0; j < q.TD; j += 2)
          {
            // (int)(i / 2) gives rows 2n and 2n + 1 the same phase, so each pair of rows is one
            // increment. For example, rows 4 and 5 both get phase0 + 2 × phase_incr.
            phase = 0.0174533 * (phase0 + (int)((double)i / 2) * phase_incr);
            real = (double)gp.ser[i, j];
            imag = (double)gp.ser[i, j + 1];
            gp.ser[i, j] = (int)(real * Math.Cos(phase) - imag * Math.Sin(phase));
            gp.ser[i, j + 1] = (int)(imag * Math.Cos(phase) + real * Math.Sin(phase));
          }
        }
        // All q_f1.TD rows are written, so the output has the full 2D size, unlike the half-size
        // file that phase_fid_file_event expects.
        for (i = 0; i < q_f1.TD; i++)
        {
          for (j = 0; j < q.TD; j++) bw.Write((int)gp.ser[i, j]);
        }
        bw.Close();
        fs.Close();

      }
    }
    /// <summary>
    /// test/testing routines that combines 2D FIDs. 
    /// </summary>
    private void combine_fids_event(Object sender, EventArgs e)
    {
      FID_MathDialog fmd = (FID_MathDialog)sender;
      FileStream fs;
      BinaryReader br;
      BinaryWriter bw;
      int i = 0, j = 0, k = 0;
      double mult1, mult2;

      // Both multipliers are parsed before any file is opened, so a bad entry leaves gp.ser
      // unchanged.
      try
      {
        mult1 = Convert.ToDouble(fmd.fid1_mult, num_format);
        mult2 = Convert.ToDouble(fmd.fid2_mult, num_format);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("combine_fids(): Bad conversion, fid multiplier\n{0}", ex.Message),
         "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      try
      {
        fs = new FileStream(q.data_folder + fmd.fid1, FileMode.Open);
        br = new BinaryReader(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("combine_fids():\n  {0}", ex.Message));
        return;
      }
      try
      {
        // fid1 fills the even rows of gp.ser, each value scaled by mult1 and truncated to int.
        // This is the inverse of split_t1_event, and the file must hold at least q_f1.TD / 2 rows.
        // A read error returns with the rows read so far already in gp.ser.
        for (i = 0; i < q_f1.TD; i += 2)
        {
          for (j = 0; j < q.TD; j++)
          {
            gp.ser[i, j] = (int)(mult1 * br.ReadInt32());
            k += 4;
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("combine_fids(): reading {0}\n  {1}", fmd.fid1, ex.Message)); return;
      }
      fs.Close();
      br.Close();
      try
      {
        fs = new FileStream(q.data_folder + fmd.fid2, FileMode.Open);
        br = new BinaryReader(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("combine_fids():\n  {0}", ex.Message));
        return;
      }



      try
      {
        // fid2 fills the odd rows scaled by mult2, so the two files interleave row by row. With
        // mult1 = 1 and mult2 = -1 the odd rows are negated.
        for (i = 1; i < q_f1.TD; i += 2)
        {
          for (j = 0; j < q.TD; j++)
          {
            gp.ser[i, j] = (int)(mult2 * br.ReadInt32());
            k += 4;
          }
        }
      }
      catch (Exception ex)
      { MessageBox.Show(String.Format("combine_fids(): reading {0}\n  {1}", fmd.fid2, ex.Message)); return; }
      fs.Close();
      br.Close();
      // k counts 4 bytes per value read. A total that differs from the full 2D size only raises a
      // warning, and the handler goes on.
      if (k != (q.TD * q_f1.TD * 4))
      {
        MessageBox.Show(String.Format("Bytes read:  ({0})\n does not equal original 2D size:  ({1})", k, q.TD * q_f1.TD * 4));
      }
      // With no result name, the combined data stays in gp.ser only and no file is written.
      if (fmd.fid_result.Length == 0) return;
      StatusStripLabel2.Text = String.Format("{0} Bytes combined", k);
      StatusStripLabel1.Text = "Ready";
      StatusStrip.Refresh();
      // The refusal of "ser" and "fid" comes after gp.ser has already been changed, so the
      // combined data is kept in memory even when the name is refused.
      if (fmd.fid_result == "ser" || fmd.fid_result == "fid")
      {
        MessageBox.Show("Cannot overwrite acquisition data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      try
      {
        fs = new FileStream(q.data_folder + fmd.fid_result, FileMode.Create);
        bw = new BinaryWriter(fs);
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("combine_fids(): writing {0}\n  {1}", fmd.fid_result, ex.Message)); return;
      }
      try
      {
        // The combined set is written as all q_f1.TD rows of q.TD ints, in the same layout that
        // save_fid_event uses for 2D data.
        for (i = 0; i < q_f1.TD; i++)
        {
          for (j = 0; j < q.TD; j++) bw.Write((int)gp.ser[i, j]);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(String.Format("combine_fids(): writing {0}\n  {1}\n {2} {3}", fmd.fid_result, ex.Message, i, j));
      }
      bw.Close();
      fs.Close();
    }

  }
}
