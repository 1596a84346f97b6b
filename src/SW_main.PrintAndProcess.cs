/*
 * Draws the current view for printing, print preview and EMF metafile export, and handles the
 * Process button and the Processing menu's item states. Print, Preview and metafile export all end
 * in the PrintAPage overloads. Those send display modes 0 and 3 to the 1D layout and every other
 * mode to the 2D contour layout. Page settings live in print_util.master_pdoc: Page Setup edits
 * it, and each print or preview job takes its DefaultPageSettings. Processing and menu enabling
 * both branch on q.data_mode and read the shared gp, p, q, p_f1 and q_f1 state.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SpinWorks
{
public partial class SW_main : System.Windows.Forms.Form
{
	#region Generic File Menu

	/// <summary>
	/// Attaches the page handler and prints only after the user confirms the dialog. A cancelled
	/// dialog leaves pdoc with no handler and sends nothing to the printer.
	/// </summary>
	void MenuFilePrint_Click(object sender, System.EventArgs e)
	{
	PrintDocument pdoc = new PrintDocument();
		 if (gp.log_on)
		 {
		 util.log_error("document created" + pdoc.ToString());
		 }
		 // Reuses the page settings last chosen in Page Setup, so orientation and margins carry
		 // over into each new print job.
		 pdoc.DefaultPageSettings = print_util.master_pdoc.DefaultPageSettings;
		 if (gp.log_on)
		 {
		 util.log_error("Default page settings set");
		 }
	PrintDialog pd = new System.Windows.Forms.PrintDialog();
		 pd.Document = pdoc;
		 if (gp.log_on)
		 {
		 util.log_error("Print Dialog created");
		 }
		 // UseEXDialog asks for the newer-style Windows print dialog instead of the classic one.
		 if (use_exdialog)
		 {
		 pd.UseEXDialog = true;
		 }
         if (pd.ShowDialog() == DialogResult.OK)
         {
             try
             {
                 pdoc.PrintPage += new PrintPageEventHandler(this.PrintAPage);
                 if (gp.log_on)
                 {
                 util.log_error("PrintPageEventHandler created");
                 }
                 // PrintAPage never sets HasMorePages, so each job produces exactly one page.
                 pdoc.Print();
                 if (gp.log_on)
                 {
                 util.log_error("page printed");
                 }
             }
             catch (Exception ex)
             {
             // Any exception raised while printing, such as a driver failure, is shown to the user
             // and is logged whether or not gp.log_on is set.
             MessageBox.Show(string.Format("Error printing file. Corrupt driver?\n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Stop);
             util.log_error("Error printing file. Corrupt driver?");
             util.log_error("     " + ex.Message);
             }
         }
	}
	/// <summary>
	/// The preview runs the same PrintAPage handler as a real print, so the preview matches the
	/// printed page.
	/// </summary>
	void MenuFilePrintPreview_Click(object sender, System.EventArgs e)
	{
	PrintDocument pdoc = new PrintDocument();
		 pdoc.DefaultPageSettings = print_util.master_pdoc.DefaultPageSettings;
	PrintPreviewDialog pd = new System.Windows.Forms.PrintPreviewDialog();
		 pdoc.PrintPage += new PrintPageEventHandler(this.PrintAPage);
		 pd.Document = pdoc;
		 pd.ShowDialog();
		 pd.Dispose();
	}
	void MenuFilePageSetup_Click(object sender, System.EventArgs e)
	{
		 System.Windows.Forms.PageSetupDialog  PageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
		 // The dialog edits the shared master document directly, so an accepted change applies to
		 // every later print and preview without further code. That is why the OK branch below is
		 // empty.
		 PageSetupDialog1.Document = print_util.master_pdoc;
		 if (PageSetupDialog1.ShowDialog() == DialogResult.OK)
		 {
		 }
		 PageSetupDialog1.Dispose();
	}
	/// <summary>
	/// Writes the current plot to an EMF file by recording the same drawing calls used for
	/// printing. If the user cancels the save dialog, nothing is created.
	/// </summary>
	void MenuEditCopyMFtoFile_Click(object sender, System.EventArgs e)
	{
		 System.Windows.Forms.SaveFileDialog  SaveFileMetafile = new System.Windows.Forms.SaveFileDialog();
		 SaveFileMetafile.InitialDirectory = q.data_folder;
		 SaveFileMetafile.Filter = "Windows EMF (*.emf)|*.emf";
		 SaveFileMetafile.AddExtension = true;
		 SaveFileMetafile.Title = "Save Spectrum Metafile As:";
		 if (SaveFileMetafile.ShowDialog() == DialogResult.Cancel)
		 {
		 return ;
		 }
	Metafile mf;
	// The form's Graphics supplies a reference device context, which the Metafile constructor
	// needs to set the file's resolution. The context is released, and the form Graphics disposed,
	// before drawing into the metafile begins.
	Graphics LocalGraphics = CreateGraphics();
	IntPtr hdc = LocalGraphics.GetHdc();

		 mf = new Metafile(SaveFileMetafile.FileName, hdc);
		 LocalGraphics.ReleaseHdc(hdc);
		 LocalGraphics.Dispose();
		 // Drawing on this Graphics records commands into the metafile. The recording Graphics is
		 // disposed before mf so the file is complete when the metafile is closed.
		 LocalGraphics = Graphics.FromImage(mf);
		 LocalGraphics.Clear(Color.White);

	//see rules on setting resolution for EMF clipboard copy in Interop
		 LocalGraphics.PageUnit = GraphicsUnit.Pixel;
		 // Calls the Graphics overload of PrintAPage rather than the PrintPage event handler,
		 // because no print job exists here.
		 PrintAPage(sender, LocalGraphics);
		 LocalGraphics.Dispose();
		 mf.Dispose();
		 SaveFileMetafile.Dispose();
		 if (gp.log_on)
		 {
		 util.log_error("metafile written to: " + SaveFileMetafile.FileName);
		 }
	}
	void MenuEditCopyMFtoClipboard_Click(object sender, System.EventArgs e)
	{
	//don't have access to the clipboard in mono

		 MessageBox.Show(".NET Clipboard not supported in mono version");
		 // Only tells the user the feature is unavailable and logs it to the scratch folder;
		 // nothing is copied.
		 util.log_error(".NET Clipboard not supported in MONO version", gp.scratch_folder);
	}
	void MenuEditCopyMFtoClipboardWin32_Click(object sender, System.EventArgs e)
	{
	//don't have access to the clipboard in mono

		 MessageBox.Show("Win32 Clipboard not supported in mono version");
		 util.log_error("Win32 Clipboard not supported in MONO version", gp.scratch_folder);
	}
	/// <summary>
	/// PrintPage handler used by both Print and Preview. Display modes 0 and 3 print the 1D layout;
	/// every other mode prints the 2D contour layout.
	/// </summary>
	void PrintAPage(Object Sender, PrintPageEventArgs e)
	{
		 if ((gp.display_mode == 0) || (gp.display_mode == 3))// 1D display
		 do_print_1D(e.Graphics);
		 else // 2D display
		 do_print_2D(e.Graphics);
	}
	/// <summary>
	/// Metafile overload that takes a Graphics directly. It dispatches on display_mode in the same
	/// way but calls the _MF drawing variants.
	/// </summary>
	void PrintAPage(Object Sender, Graphics gr_mf)
	{
		 if ((gp.display_mode == 0) || (gp.display_mode == 3))// 1D display
		 do_print_1D_MF(gr_mf, 5);
		 else // 2D display
		 do_print_2D_MF(gr_mf, 5);
	}
	/// <summary>
	/// Sets the page unit to millimetres, so every size and offset below is in millimetres. It then
	/// draws in a fixed order: main, imaginary and simulated spectra, stacked traces, inset boxes,
	/// integrals, axis, frame, title, parameters and peak labels. Items drawn later overlay earlier
	/// ones.
	/// </summary>
	void do_print_1D(Graphics gr)
	{
		 gr.PageUnit = GraphicsUnit.Millimeter;
	Pen print_pen = new Pen(gp.print_spect_colour, gp.spect_pen_thickness);
	Pen print_calc_pen = new Pen(gp.print_sim_colour, gp.spect_pen_thickness);
	Pen print_integ_pen = new Pen(gp.print_integ_colour, gp.spect_pen_thickness);
	Pen ThinRedPen = new Pen(gp.print_axis_colour, 0.2f);
	Font smFont = new Font("Verdana", gp.axis_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);
	Font plotFont = new Font("Verdana", gp.title_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);
	Font parFont = new Font("Verdana", gp.par_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);
	Font integFont = new Font("Verdana", gp.integ_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);
	Font labelFont = new Font("Verdana", gp.peak_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);

	 // Scale factors from display units to millimetres on the page. For example, plot_ysize 150
	 // with dysize 600 gives 0.25 mm per display unit.
	 double yplotsize = gp.plot_ysize / gp.dysize;
	 double xplotsize = gp.plot_xsize / gp.dxsize;

	data_par mq_par = new data_par();
		 // Picks the parameter set passed to the axis routines: q_f2 for data_mode 2 with mode_3D
		 // 1, otherwise q_f1.
		 if ((q.data_mode == 2) && (gp.mode_3D == 1))
		 {
		 mq_par = (data_par)q_f2.Clone();
		 }
		 else
		 {
		 mq_par = (data_par)q_f1.Clone();
		 }
	double spect_offset;
		 // Adds 10 mm to every spectrum's vertical offset, but only when integral values are
		 // plotted and at least one integral exists.
		 if (((gp.plot_integral_values == true) && (gp.n_integrals != 0)))
		 {
		 spect_offset = 10;
		 }
		 else
		 {
		 spect_offset = 0;
		 }
		 // Counts the data points between freq1 and freq2 by converting each frequency to a
		 // truncated point index. For example, offset 5000, freq1 4000, freq2 -20000 and hzperpt
		 // 0.5 give indices 2000 and 50000. The difference is 48000, which is above 40000, so lw
		 // becomes 0.1.
		 int fqDiff = (int)Math.Abs((double)((int)((q.offset - gp.freq1) / q.hzperpt)) - (int)((q.offset - gp.freq2) / q.hzperpt));
	double lw;
		 if (fqDiff > 40000)
		 {
		 lw = 0.1;
		 }
		 else
		 {
		 lw = 0.02;
		 }
	
		 if (((gp.plot_spectrum == true) && (gp.data_array != null)))
		 {
		 print_util.print_spect(gr, print_pen, gp.freq1, gp.freq2, gp.expt_scale * yplotsize, (gp.expt_y_offset - gp.axis_offset) * yplotsize + spect_offset, gp.data_array, lw, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q);
		 }
		 // In display mode 3 the second array is drawn as well, with the same scale and shifted by
		 // an extra 300 display units.
		 if (((gp.plot_spectrum == true) && (gp.i_data_array != null) && (gp.display_mode == 3)))
		 {
		 print_util.print_spect(gr, print_pen, gp.freq1, gp.freq2, gp.expt_scale * yplotsize, (gp.expt_y_offset - gp.axis_offset + 300) * yplotsize + spect_offset, gp.i_data_array, lw, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q);
		 }

		 if (((gp.plot_simulated == true) && (gp.calc_array != null)))
		 {
		 print_util.print_spect(gr, print_calc_pen, gp.freq1, gp.freq2, gp.calc_scale * yplotsize, (gp.calc_y_offset - gp.axis_offset) * yplotsize + spect_offset, gp.calc_array, lw, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q);
		 }
	double size; int cor; string str;
	Pen threeDPen;
	 // Each stacked trace gets its own pen, and any colour other than black is drawn 1.5 times
	 // thicker. The label is the 1-based trace number, the title or the folder, depending on
	 // stack_label_type; any other value leaves it empty.
	 for (int trace_index = 0; trace_index < gp.n_traces; ++trace_index)
	 {
	 threeDPen = new Pen(gp.stack_trace[trace_index].print_color, gp.spect_pen_thickness);
	 if (gp.stack_trace[trace_index].print_color != Color.Black)
	 {
	 threeDPen.Width = gp.spect_pen_thickness * 1.5f;
	 }
		 if ((gp.stack_label_type == 0))
		 str = string.Format("{0}", trace_index + 1);
		 else if ((gp.stack_label_type == 1))
		 str = gp.stack_trace[trace_index].title;
		 else if ((gp.stack_label_type == 2))
		 str = gp.stack_trace[trace_index].folder;
		 else
		 str = string.Empty;
		 // cor is the trace's stacking position. When the main spectrum is plotted, traces start
		 // at position 1 so that the first trace does not sit on the main spectrum.
		 if ((!gp.plot_spectrum))
		 cor = trace_index;
		 else
		 cor = trace_index + 1;
		 // Same point-count rule as above, but using each trace's own offset and hzperpt.
		 fqDiff = (int)Math.Abs((double)((int)((gp.stack_trace[trace_index].offset - gp.freq1) / gp.stack_trace[trace_index].hzperpt)) - (int)((gp.stack_trace[trace_index].offset - gp.freq2) / gp.stack_trace[trace_index].hzperpt));
		 if (fqDiff > 40000)
		 {
		 lw = 0.1;
		 }
		 else
		 {
		 lw = 0.02;
		 }

		 // With auto sizing, every trace spans the full plot width; otherwise its width is
		 // stack_x_size converted with xplotsize.
		 if ((gp.stack_x_size_auto == true))
		 {
		 size = gp.plot_xsize;
		 }
		 else
		 {
		 size = gp.stack_x_size * xplotsize;
		 }
		 print_util.print_spect(gr, threeDPen, gp.freq1, gp.freq2, gp.stack_trace[trace_index].yscale * yplotsize, (gp.expt_y_offset + gp.stack_y_offset * cor - gp.axis_offset) * yplotsize + spect_offset, gp.stack_trace[trace_index], lw, size, gp.plot_ysize, gp.plot_xoffset + gp.stack_x_offset * cor * yplotsize, gp.plot_yoffset, str, gp);
	 }
	// Each active inset box redraws a zoomed region inside its own page rectangle, placed at
	// page_x and page_y from the plot origin. It uses the box's own frequency range and vertical
	// scale.
	for (int box_index = 0; box_index < gp.n_boxes; ++box_index)
	{
	  inset_param ip = gp.print_inset_box[box_index];
	  if (ip.active == true)
	  {
	  print_util.print_spect(gr, print_pen, ip.freq1, ip.freq2, ip.yscale * yplotsize, (gp.expt_y_offset - gp.axis_offset) * yplotsize + spect_offset, gp.data_array, 0.03, ip.page_width, ip.page_height, gp.plot_xoffset + ip.page_x, gp.plot_yoffset + ip.page_y, 1, gp, q);
	  if (((gp.plot_simulated == true) && (gp.calc_array != null)))
	  print_util.print_spect(gr, print_calc_pen, ip.freq1, ip.freq2, ip.calc_yscale * yplotsize, (gp.calc_y_offset - gp.axis_offset) * yplotsize + spect_offset, gp.calc_array, 0.02, ip.page_width, ip.page_height, gp.plot_xoffset + ip.page_x, gp.plot_yoffset + ip.page_y, 1, gp, q);
	  // The integral scale is multiplied by the box's magnification, so integrals keep their
	  // proportion to the spectrum. For example, ip.yscale 4 with expt_scale 2 doubles them.
	  if (gp.n_integrals != 0)
	  print_util.print_integ(gr, print_integ_pen, integFont, ip.freq1, ip.freq2, gp.integ_scale * yplotsize * (ip.yscale / gp.expt_scale), gp.expt_y_offset * yplotsize, ip.page_width, ip.page_height, gp.plot_xoffset + ip.page_x, gp.plot_yoffset + ip.page_y, 1, gp, q);
	  Pen threeDPen2;
	  for (int trace_index = 0; trace_index < gp.n_traces; ++trace_index)
	  {
	    threeDPen2 = new Pen(gp.stack_trace[trace_index].print_color, 0.1f);
	    if ((gp.stack_label_type == 0))
		str = string.Format("{0}", trace_index + 1);
		else if ((gp.stack_label_type == 1))
		str = gp.stack_trace[trace_index].title;
		else if ((gp.stack_label_type == 2))
		str = gp.stack_trace[trace_index].folder;
		else
		str = string.Empty;
		// Inside insets the stacking order is reversed: with 3 traces, traces 0, 1 and 2 get
		// positions 3, 2 and 1.
		if ((gp.stack_trace[trace_index] != null))
		print_util.print_spect(gr, threeDPen2, ip.freq1, ip.freq2, gp.stack_trace[trace_index].yscale * yplotsize, (gp.expt_y_offset + gp.stack_y_offset * (gp.n_traces - trace_index) - gp.axis_offset) * yplotsize + spect_offset, gp.stack_trace[trace_index], 0, ip.page_width, ip.page_height, gp.plot_xoffset + gp.stack_x_offset * ((gp.n_traces - trace_index) * yplotsize) + ip.page_x, gp.plot_yoffset + ip.page_y, str, gp);
	  }

	  if ((gp.plot_axis == true))
	  print_util.print_axis(gr, ThinRedPen, smFont, ip.freq1, ip.freq2, ip.page_width, ip.page_height, gp.plot_xoffset + ip.page_x, gp.plot_yoffset + ip.page_y, 1, gp, q, mq_par);
	  String s;
	  // Labels the box with its magnification and picks the decimals by size. For example, 12.5
	  // gives "X 12.50 ", 5 gives "X 5.000 " and 0.25 gives "X 0.2500 ".
	  double new_yscale = ip.yscale / gp.expt_scale;
		 if (new_yscale >= 10)
		 {
		 s = String.Format(num_format, "X {0:F2} ", new_yscale);
		 }
		 else if (((new_yscale < 10)) && ((new_yscale >= 1)))
		 {
		 s = String.Format(num_format, "X {0:F3} ", new_yscale);
		 }
		 else
		 {
		 s = String.Format(num_format, "X {0:F4} ", new_yscale);
		 }
		 gr.DrawString(s, smFont, Brushes.Black, (float)(gp.plot_xoffset + ip.page_x), (float)ip.page_y + 15);
	  }
	}
		 // Integrals for the main plot use the full plot area and the unmagnified scale.
		 if (gp.n_integrals != 0)
		 {
		 print_util.print_integ(gr, print_integ_pen, integFont, gp.freq1, gp.freq2, gp.integ_scale * yplotsize, gp.expt_y_offset * yplotsize, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q);
		 }
		 if ((gp.plot_axis == true))
		 {
		 // Display mode 0 gets a frequency axis. Mode 3, the only other mode that reaches here
		 // through PrintAPage, gets the FID axis.
		 if ((gp.display_mode == 0))
		 {
		 print_util.print_axis(gr, ThinRedPen, smFont, gp.freq1, gp.freq2, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q, mq_par);
		 }
		 else
		 {
		 print_util.print_fid_axis(gr, ThinRedPen, smFont, gp.freq1, gp.freq2, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, gp, q);
		 }
		 }
		 if ((gp.plot_frame == true))
		 {
		 gr.DrawRectangle(ThinRedPen, (float)gp.plot_xoffset, (float)gp.plot_yoffset, (float)gp.plot_xsize, (float)gp.plot_ysize);
		 }
		 if ((gp.plot_title_flag == true))
		 {
		 // The title sits above the plot frame, raised by the title font height plus 1 mm.
		 gr.DrawString(string.Format("SpinWorks 4: {0}", gp.plot_title), plotFont, Brushes.Black, (float)(gp.plot_xoffset + 1), (float)(gp.plot_yoffset - gp.title_font_height - 1));
		 }
		 if ((gp.plot_parameters == true))
		 {
		 print_util.print_parameters(gr, parFont, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q);
		 }
		 if ((gp.plot_peak_labels == true))
		 {
		 print_util.print_peaks(gr, print_pen, labelFont, gp.freq1, gp.freq2, gp.plot_xsize, gp.plot_ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q);
		 }
		 print_pen.Dispose(); ThinRedPen.Dispose(); smFont.Dispose(); plotFont.Dispose(); parFont.Dispose(); integFont.Dispose();
	}//end do_print_1D
	
	/// <summary>
	/// Draws the 2D page: contour plot, both axes, the optional projection traces, frame, title and
	/// parameters. Rotation swaps which frequency range runs along the horizontal and vertical
	/// axes.
	/// </summary>
	void do_print_2D(Graphics gr)
	{
	double f1_id_area; double f2_id_area;
		 // Reserves a 40 mm strip for each enabled projection trace, and the contour area shrinks
		 // to fit. When rotated, the F2 trace takes width (f1_id_area) instead of height. For
		 // example, unrotated with both traces on, the contour is plot_xsize-40 by plot_ysize-40,
		 // offset 40 mm right and 40 mm down.
		 if ((gp.rotate_2D == true))
		 {
			 if ((gp.f2_trace_on == true))
			 {
			 f1_id_area = 40;
			 }
			 else
			 {
			 f1_id_area = 0;
			 }
			 if ((gp.f1_trace_on == true))
			 {
			 f2_id_area = 40;
			 }
			 else
			 {
			 f2_id_area = 0;
			 }
		 }
		 else
		 {
			 if ((gp.f2_trace_on == true))
			 {
			 f2_id_area = 40;
			 }
			 else
			 {
			 f2_id_area = 0;
			 }
			 if ((gp.f1_trace_on == true))
			 {
			 f1_id_area = 40;
			 }
			 else
			 {
			 f1_id_area = 0;
			 }
		 }
	double xsize = gp.plot_xsize - f1_id_area;
	double ysize = gp.plot_ysize - f2_id_area;
	 gr.PageUnit = GraphicsUnit.Millimeter;
	 Pen blackPen = new Pen(Color.Black, gp.spect_pen_thickness);
	 Pen redPen = new Pen(Color.Red, gp.spect_pen_thickness);
	 Pen print_pen = new Pen(gp.print_spect_colour, gp.spect_pen_thickness);
	 Pen ThinRedPen = new Pen(gp.print_axis_colour, 0.2f);
	 Font smFont = new Font("Verdana", gp.axis_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);
	 Font plotFont = new Font("Verdana", gp.title_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);
	 Font parFont = new Font("Verdana", gp.par_font_height, FontStyle.Regular, GraphicsUnit.Millimeter);

	data_par mq_par = new data_par();
		 if ((q.data_mode == 2) && (gp.mode_3D == 1))
		 {
		 mq_par = (data_par)q_f2.Clone();
		 }
		 else
		 {
		 mq_par = (data_par)q_f1.Clone();
		 }
		 // The contour is drawn before the axes and traces, so those are drawn over it.
		 if ((gp.rotate_2D == false))
		 {
		 print_util_2D.print_2D_contour(gr, blackPen, redPen, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset + f2_id_area, 1, gp, q, mq_par);
		 }
		 else
		 {
		 //rotated version
		 print_util_2D.print_2D_contour_rotated(gr, blackPen, redPen, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset + f2_id_area, 1, gp, q, mq_par);
		 }

		 // Unrotated, the horizontal axis shows the direct range (freq1, freq2) and the vertical
		 // axis the indirect range; rotated, the two swap.
		 if ((gp.rotate_2D == false))
		 {
		 //print axis
		 print_util.print_axis(gr, ThinRedPen, smFont, gp.freq1, gp.freq2, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset + f2_id_area, 1, gp, q, mq_par);
		 print_util_2D.print_y_axis(gr, ThinRedPen, smFont, gp.freq1_indirect, gp.freq2_indirect, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset + f2_id_area, 1, gp, q, mq_par);
		 }
		 else
		 {
		 //print axis
		 print_util.print_axis(gr, ThinRedPen, smFont, gp.freq1_indirect, gp.freq2_indirect, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset + f2_id_area, 1, gp, q, mq_par);
		 print_util_2D.print_y_axis(gr, ThinRedPen, smFont, gp.freq1, gp.freq2, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset + f2_id_area, 1, gp, q, mq_par);
		 }

		 //print f1 and f2 traces
		 if ((gp.f2_trace_on == true))
		 {
		 if ((gp.rotate_2D == false))
		 {
		 // The trace goes in the reserved strip above the contour, starting trace_offset above
		 // plot_yoffset and sized f2_id_area high. The rotated variant puts it in the strip left
		 // of the contour instead.
		 print_util_2D.print_spect_f2(gr, print_pen, gp.freq1, gp.freq2, gp.f2_trace_scale * 4.2, gp.f2_trace, 0.1, xsize, f2_id_area, gp.plot_xoffset + f1_id_area, gp.plot_yoffset - gp.trace_offset, 1, gp);
		 }
		 else
		 {
		 print_util_2D.print_spect_f2_rotated(gr, print_pen, gp.freq1, gp.freq2, gp.f2_trace_scale * 4.2, gp.f2_trace, 0.1, ysize, f1_id_area, gp.plot_yoffset + f2_id_area, gp.plot_xoffset - gp.trace_offset, 1, gp);
		 }
		 }
		 if ((gp.f1_trace_on == true))
		 {
		 if ((gp.rotate_2D == false))
		 {
		 print_util_2D.print_spect_f1(gr, print_pen, gp.freq1_indirect, gp.freq2_indirect, gp.f1_trace_scale * 4.2, gp.f1_trace, 0.1, ysize, f1_id_area, f2_id_area + gp.plot_yoffset, gp.plot_xoffset - gp.trace_offset, 1, gp);
		 }
		 else
		 {
		 print_util_2D.print_spect_f1_rotated(gr, print_pen, gp.freq1_indirect, gp.freq2_indirect, gp.f1_trace_scale * 4.2, gp.f1_trace, 0.1, xsize, f2_id_area, f1_id_area + gp.plot_xoffset, gp.plot_yoffset - gp.trace_offset, 1, gp);
		 }
		 }
		 if ((gp.plot_frame == true))
		 {
		 gr.DrawRectangle(ThinRedPen, (float)(gp.plot_xoffset + f1_id_area), (float)(gp.plot_yoffset + f2_id_area), (float)xsize, (float)ysize);
		 }
		 if ((gp.plot_title_flag == true))
		 {
		 gr.DrawString(string.Format("SpinWorks 4: {0}", gp.plot_title), plotFont, Brushes.Black, (float)(gp.plot_xoffset + 1), (float)(gp.plot_yoffset - gp.title_font_height - 1));
		 }
		 if ((gp.plot_parameters == true))
		 {
		 // With parameters_right, the parameters are placed relative to the contour's left edge,
		 // which includes the trace strip; otherwise relative to the plot origin.
		 if (gp.parameters_right)
		 {
		 print_util_2D.print_parameters_2D_right(gr, parFont, xsize, ysize, gp.plot_xoffset + f1_id_area, gp.plot_yoffset, 1, gp, q, mq_par);
		 }
		 else
		 {
		 print_util_2D.print_parameters_2D(gr, parFont, xsize, ysize, gp.plot_xoffset, gp.plot_yoffset, 1, gp, q, mq_par);
		 }
		 }
		 blackPen.Dispose(); redPen.Dispose(); ThinRedPen.Dispose(); smFont.Dispose(); plotFont.Dispose(); parFont.Dispose();
	}
	#endregion
	
	void EditParButton_Click(object sender, System.EventArgs e)
	{
		 // The toolbar button opens the same processing-parameters dialog as the menu item.
		 MenuEditProcessingParameters_Click(sender, e);
	}
	
	/// <summary>
	/// Runs the processing for the loaded data type, then refreshes the status strip and the
	/// display. It returns early with a message if the raw FID (1D) or ser data (2D or 3D) is
	/// missing.
	/// </summary>
	void ProcessButton_Click(object sender, System.EventArgs e)
	{
		 if (((q.data_mode == 0) && (gp.fid == null)) || ((q.data_mode == 1) && (gp.ser == null)) || ((q.data_mode == 2) && (gp.ser == null)))
		 {
		 util.show_and_log("Process button, you must select a data set first!");
		 return;
		 }
		 this.Cursor = Cursors.WaitCursor;
		 if (q.data_mode == 0)
		 {
			 try
			 {
			 // If the box holds an invalid number, the exception fires before the assignment, so
			 // the previous LB is kept and processing still runs. GB below works the same way.
			 p.LB = Convert.ToDouble(LB_textbox.Text, num_format);
			 }
			 catch (Exception ex)
			 {
			 util.show_and_log(ex.Message + " invalid LB");
			 }
			 try
			 {
			 p.GB = Convert.ToDouble(GB_textbox.Text, num_format);
			 }
			 catch (Exception ex)
			 {
			 util.show_and_log(ex.Message + " invalid GF");
			 }
		 Proc_1D.proc_1D(gp, p, q);
		 StatusStripLabel2.Text = "1D Processing Complete";
		 if (gp.log_on)
		 util.log_error("1D processing complete");
			 // Auto-save skips data_type 2, which the code treats as simulated data.
			 if ((gp.auto_save))
			 {
				 if (q.data_type != 2)
				 {//not simulated data
				 file_util.save_proc_1D(gp, q);
				 StatusStripLabel2.Text = "Processed data saved";
				 if (gp.log_on)
				 util.log_error("1D processed data saved");
				 }
			 }
		 StatusStripLabel1.Text = "Ready";
		 StatusStrip.Refresh();
		 }
		 else if (q.data_mode == 1)
		 {
		 StatusStripLabel1.Text = "Processing 2D";
		 StatusStripLabel2.Text = "Processing Rows:";
		 StatusStrip.Refresh();
		 if (gp.log_on)
		 util.log_error("processing rows");
		int i = 0;
		 // An odd TD in F1 with MC2 nonzero means the last increment is incomplete, so it is
		 // dropped. For example, TD 129 becomes 128, and this change to q_f1 persists.
		 Math.DivRem(q_f1.TD, 2, out i);
			 if ((i != 0) && (p_f1.MC2 != 0))
			 {
			 util.show_and_log("Incomplete last increment (F1)");
			 q_f1.TD--;
			 }
			 // After an EA sort, and unless MC2 is 5, the ser data is re-read from disk before row
			 // processing. The flag is cleared so that later runs skip the re-read. A return value
			 // of 0 or less aborts the run.
			 if ((gp.ea_sort_done == true) && (p_f1.MC2 != 5))
			 {
			 int returnVal = file_util.get_ser(q.data_path, gp, p, q, p_f1, q_f1);
				 if (returnVal <= 0)
				 {
				 MessageBox.Show(string.Format("Cancel EA sort: cannot open: {0}", q.data_path), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				 StatusStripLabel1.Text = "Ready";
				 StatusStripLabel2.Text = "Error Processing 2D";
				 util.log_error("Error processing 2D");
				 StatusStrip.Refresh();
				 return;
				 }
			 gp.ea_sort_done = false;
			 }
		 // Rows are processed first and then columns, in that order.
		 Proc_2D.proc_rows(gp, p, q, p_f1, q_f1);
		 StatusStripLabel2.Text = "Processing Columns:";
		 StatusStrip.Refresh();
		 if (gp.log_on)
		 util.log_error("processing columns");
		 Proc_2D.proc_columns(gp, p, q, p_f1, q_f1);
		 StatusStripLabel2.Text = "2D Processing Complete";
		 StatusStripLabel1.Text = "Ready";
		 StatusStrip.Refresh();
		 if (gp.log_on)
		 util.log_error("2D processing complete");
			 // Shows block 0 of the new result and switches to display mode 1, the 2D display. The
			 // scroll bar is hidden for that view.
			 gp.block_2D = 0;
		 util_2D.load_display_2D_direct(gp.block_2D, gp, p, q);
		 gp.display_mode = 1;
		 gp.new_2D_view = true;
		 set_tool_tips();
		 ScrollBar.Visible = false;

			 if ((gp.auto_save))
			 {
			 file_util.save_proc_2D(false, gp, q, q_f1);
			 StatusStripLabel2.Text = "2D Processed data saved";
			 StatusStrip.Refresh();
			 if (gp.log_on)
			 util.log_error("2D processed data saved");
			 }
			 // When v_rescale is set, the data maximum and the default contour levels are
			 // recomputed once and the flag is cleared.
			 if (gp.v_rescale == true)
			 {
			 gp.data_max_2D = util_2D.max_2D(gp, q, q_f1);
			 util_2D.calc_default_levels_2D(gp);
			 gp.v_rescale = false;
			 gp.new_2D_view = true;
			 DrawingPanel.Invalidate();
			 }
		 // Sets the 1D scale so the 2D data maximum fills 80% of the display height. For example,
		 // dysize 500 with data_max_2D 1e6 gives 0.0004.
		 gp.expt_scale = (gp.dysize * 0.8) / gp.data_max_2D;
		 }
		 else if (q.data_mode == 2)
		 {
			 // 3D processing goes through the first-plane handlers: XY when mode_3D is 1, XZ when
			 // it is 0.
			 if (gp.mode_3D == 1)
			 {
			 MenuProcessing3D_FirstXY_Plane_Click(sender, e);
			 }
			 if (gp.mode_3D == 0)
			 {
			 MenuProcessing3D_FirstXZ_Plane_Click(sender, e);
			 }
		 gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;
		 }
		 // Every successful path ends here: the save button is enabled, the cursor restored and
		 // the panel repainted.
		 saveToolStripButton.Enabled = true;
		 this.Cursor = Cursors.Default;
		 DrawingPanel.Invalidate();
	}
	/// <summary>
	/// Every item is first disabled, then re-enabled from the loaded data, so no state survives
	/// from the previous opening. Rules further down can override earlier ones.
	/// </summary>
	void MenuProcessing_DropDownOpened(object sender, System.EventArgs e)
	{
	//Disable all 'Processing' items in starting order of appearance
		 MenuProcessingFT.Enabled = false;
		 MenuProcessingWFT.Enabled = false;
		 MenuProcessingWFTPH.Enabled = false;
		 MenuProcessingProcessArrayBruker.Enabled = false;
		 MenuProcessingProcessArrayVarian.Enabled = false;
		 MenuProcessingBrukerExNo.Enabled = false;
		 MenuProcessingLS_BaselineCorrectArray.Enabled = false;
		 MenuProcessingSplineBaselineCorrectArray.Enabled = false;
		 MenuProcessingAutoBaseline_Series.Enabled = false;
		 MenuProcessingABC_Series.Enabled = false;
		 MenuProcessingFABS.Enabled = false;
		 MenuProcessingDriftCorrect.Enabled = false;
		 MenuProcessingConvertField.Enabled = false;
		 MenuProcessingABS_LS.Enabled = false;
		 MenuProcessingABS_Spline.Enabled = false;
		 MenuProcessingClearPoints.Enabled = false;
		 MenuProcessingReverse1D.Enabled = false;
		 MenuProcessingHOGWASH.Enabled = false;
		 MenuProcessingHT.Enabled = false;
		 MenuProcessingSubtractTrace2.Enabled = false;
		 MenuProcessingAddTrace2.Enabled = false;
		 MenuProcessing2D.Enabled = false;
		 MenuProcessingAutoRef.Enabled = false;
		 MenuProcessingMQ_Toolbox.Enabled = false;
		 MenuProcessingMQShear.Enabled = false;
		 MenuProcessing3D.Enabled = false;
		 MenuProcessing3D_AutoReference.Enabled = false;
		 //if a 1D data set is loaded:
		 if ((q.data_mode == 0) && (gp.data_array != null))
		 {
		 MenuProcessingFT.Enabled = true;
		 MenuProcessingWFT.Enabled = true;
		 MenuProcessingWFTPH.Enabled = true;
		 MenuProcessingFABS.Enabled = true;
		 MenuProcessingDriftCorrect.Enabled = true;
		 MenuProcessingConvertField.Enabled = true;
		 MenuProcessingABS_LS.Enabled = true;
		 MenuProcessingABS_Spline.Enabled = true;
		 MenuProcessingClearPoints.Enabled = true;
		 MenuProcessingReverse1D.Enabled = true;
		 MenuProcessingHOGWASH.Enabled = true;
		 MenuProcessingHT.Enabled = true;
		 MenuProcessingSubtractTrace2.Enabled = true;
		 MenuProcessingAddTrace2.Enabled = true;
			 //if a Varian array is loaded then...
			 if ((q.data_type == 1 || q.data_type == 7) && (q.nblocks > 1))
			 {
			 MenuProcessingProcessArrayVarian.Enabled = true;
			 //baseline correct whole array
			 MenuProcessingLS_BaselineCorrectArray.Enabled = true;
			 MenuProcessingSplineBaselineCorrectArray.Enabled = true;
			 }
		 //first baseline correct
			 if ((q.data_type == 0) && (q.data_mode == 0))
			 {
			 MenuProcessingAutoBaseline_Series.Enabled = true;
			 }
		 }
		 else if (q.data_mode == 1)
		 {//2D data is loaded
		 MenuProcessing2D.Enabled = true;
		 MenuProcessingAutoRef.Enabled = true;
		 MenuProcessingMQ_Toolbox.Enabled = true;
		 MenuProcessingMQShear.Enabled = true;
			 //don't allow Bruker array processing if processed data loaded
			 if (q.data_type == 0)
			 {
			 MenuProcessingProcessArrayBruker.Enabled = true;
			 }
			 else
			 {
			 MenuProcessingProcessArrayBruker.Enabled = false;
			 }
		 }
		 else if (q.data_mode == 2)
		 {
		 MenuProcessing2D.Enabled = true;
		 MenuProcessing3D.Enabled = true;
		 MenuProcessingAutoRef.Enabled = true;
		 MenuProcessing3D_AutoReference.Enabled = true;
		 }
		 //more general processing
		 if ((q.data_type == 0) && (q.data_mode == 1) && (gp.display_mode == 0) && (gp.n_traces > 0))
		 {//you have a stack of 1D traces...
		 MenuProcessingProcessArrayVarian.Enabled = true;
		 MenuProcessingLS_BaselineCorrectArray.Enabled = true;
		 MenuProcessingSplineBaselineCorrectArray.Enabled = true;
		 MenuProcessingABC_Series.Enabled = true;
		 }
		 if ((q.data_type == 0) && (q.data_mode == 0) && (gp.data_array != null))
		 {
		 MenuProcessingBrukerExNo.Enabled = true;
			 if (gp.n_traces > 0)
			 {
			 MenuProcessingABC_Series.Enabled = true;
			 }
		 }
		 // This runs last, so it overrides the earlier enables: FT, WFT and WFTPH stay disabled
		 // after field conversion.
		 if ((q.field_converted == true) && (q.data_mode == 0))
		 {//to avoid double(or multi) processing
		 MenuProcessingFT.Enabled = false;
		 MenuProcessingWFT.Enabled = false;
		 MenuProcessingWFTPH.Enabled = false;
		 }
		 // The first test item is always shown and the second always hidden, whatever data is
		 // loaded.
		 MenuProcessingTest.Visible = true;
		 MenuProcessingTest2.Visible = false;
	}//end MenuProcessing_DropDownOpened
 }//end class
}//end namespace
