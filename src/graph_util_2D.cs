/*
 * Draws a 2D spectrum onto a GDI+ Graphics surface: a colour intensity image or a contour plot,
 * slice traces, edge traces, axes, a colour legend, cursors, titles, integral boxes and peak
 * markers, with an optional second spectrum shown side by side. draw_2D_view is the entry point.
 * It writes the panel sizes and the Hz-per-pixel scales into global_par, and every helper reads
 * those values afterwards, so it must run first. The image renderers store each cell they draw in
 * the static pix or ovl_pix caches. While new_2D_view is false they replay that cache instead of
 * recomputing it, and each renderer clears the flag when it finishes. Rotated variants swap the
 * direct and indirect axes, and the overloads taking ovl_2D draw the overlay spectrum into the
 * second panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
	/// <summary>
	/// Static drawing helpers with no instance state. The only state that persists between calls is
	/// the two pixel caches and pix_count; the overlay cache count lives in ovl_2D.pix_count.
	/// </summary>
	static class graph_util_2D
	{
		/// <summary>
		/// Capacity of the per-call point arrays used for slices and edge traces. The row and trace
		/// methods stop storing points once this many are held.
		/// </summary>
		public const int MAX_DISP_BUFF = 80000;
		/// <summary>
		/// Capacity of each pixel cache. When a render fills it, the current row's loop breaks and
		/// a message box asks for a higher floor, which removes low-level cells.
		/// </summary>
		public const int MAX_PIXELS = 300000;
		/// <summary>
		/// Cache of the cells drawn for the main spectrum: centre x and y, half-sizes l and k, and
		/// RGB colour. It is refilled on a new view and replayed by the image renderers otherwise.
		/// </summary>
		static public pixel_2D[] pix = new pixel_2D[MAX_PIXELS];
		/// <summary>
		/// Cache for the overlay spectrum in the second panel, with the same layout as pix. Its
		/// valid count is ovl.pix_count, not pix_count.
		/// </summary>
		static public pixel_2D[] ovl_pix = new pixel_2D[MAX_PIXELS];
		/// <summary>
		/// Number of valid entries in pix. Every image renderer resets it to 0 before a new render,
		/// and the replay loops read only this many entries.
		/// </summary>
		static int pix_count;

//================================================================================
		public static void draw_2D_view (Graphics gr, global_par gp,
			data_par q, data_par q_ind, bool update_only)
		{
			// These GDI objects are disposed at the update-only return and again at the end of the
			// method.
			SolidBrush back_brush = new SolidBrush(gp.back_colour);
			SolidBrush axis_brush = new SolidBrush(gp.axis_colour);
			Pen pen = new Pen(Color.Red);
			Font F = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			// Extra horizontal gap in pixels between the two overlay panels. It stays 0 unless the
			// overlay is on and a trace is drawn at the side.
			int top_diff = 0;
			
			// just to double check		
			util.check_order(gp);

			// set axis offsets for layout
			if (gp.rotate_2D)
			{
				// In the rotated view the direct axis is vertical, so the F2 trace moves to the
				// right margin and the F1 trace to the top. The right margin grows from 100 to 250
				// px and the top margin from 50 to 200 px when the matching trace is shown.
				if (gp.f2_trace_on)
					gp.right_2D = 250;
				else
					gp.right_2D = 100;
				if (gp.f1_trace_on)
					gp.top_2D = 200;
				else
					gp.top_2D = 50;
			}
			else
			{
				// In the unrotated view the F1 trace sits in the right margin and the F2 trace
				// along the top, so each margin depends on the opposite trace flag from the
				// rotated case.
				if (gp.f1_trace_on)
					gp.right_2D = 250;
				else
					gp.right_2D = 100;
				if (gp.f2_trace_on)
					gp.top_2D = 200;
				else
					gp.top_2D = 50;
			}

			// get plot window sizes
			if (gp.overlay_2D)
			{
				// With an overlay, the width left after two left margins and one right margin is
				// split between two panels. Example: dxsize 1200, left_2D 60, right_2D 100 gives
				// (1200-120-100)/2 = 490 px per panel.
				gp.xsize_2D = (gp.dxsize - 2*gp.left_2D - gp.right_2D)/2;
  				// The side trace is drawn between the panels when it is on, so the second panel is
  				// pushed 150 px further right to leave room for it.
  				if ((gp.rotate_2D && gp.f2_trace_on) || (!gp.rotate_2D && gp.f1_trace_on))
					top_diff = 150;
			}
			else
			{
				gp.xsize_2D = gp.dxsize - gp.left_2D - gp.right_2D; // window for contour plot
			}
			// Plot height is the same for one panel or two. Both helpers and the axis code use
			// ysize_2D as the drawable height.
			gp.ysize_2D = gp.dysize - gp.top_2D - gp.bottom_2D;

			// Clears the data area inset by 1 px so the frame lines drawn later on its edges are
			// not overpainted. The width spans both panels when the overlay is on.
			gr.FillRectangle(back_brush, gp.left_2D + 1, gp.top_2D + 1, 
			    gp.dxsize - gp.left_2D - gp.right_2D - 2, 
			    gp.dysize - gp.top_2D - gp.bottom_2D - 2); 

			// frequency per pixel
			if (gp.rotate_2D)
			{
				// The scales are computed as (freq1 - freq2) / (pixels - 1), so the two edge
				// pixels land exactly on freq1 and freq2. In the rotated view the direct span runs
				// vertically and uses ysize_2D. Example: 5000 Hz over 501 px gives 10 Hz per
				// pixel.
				gp.hzperpix = (gp.freq1 - gp.freq2)/(gp.ysize_2D-1);
				gp.hzperpix_f1 = (gp.freq1_indirect - gp.freq2_indirect)/(gp.xsize_2D-1);
			}
			else
			{
				// Unrotated: the direct span runs across xsize_2D and the indirect span up
				// ysize_2D. Every image, contour, integral and peak position later divides by
				// these two values.
				gp.hzperpix = (gp.freq1 - gp.freq2)/(gp.xsize_2D-1);
				gp.hzperpix_f1 = (gp.freq1_indirect - gp.freq2_indirect)/(gp.ysize_2D-1);			
			}
			
			// Copies the new-view flag to the overlay, so both caches are rebuilt or both replayed
			// for this redraw.
			if (gp.overlay_2D && SW_main.second_2D != null)
				SW_main.second_2D.new_2D_view = gp.new_2D_view;
				
			// Optional diagnostics: writes the indirect acquisition parameters and limits to the
			// error log when logging is on.
			if (gp.log_on)
			{
				util.log_error(String.Format("sw = {0}   offset = {1}    sf = {2}    sfo1 = {3}", q_ind.SW, q_ind.offset, q_ind.SF, q_ind.SFO1));
				util.log_error(String.Format("freq1_indirect = {0}    freq2_indirect = {1}", gp.freq1_indirect, gp.freq2_indirect));
			}

			// display_2D 0 selects the colour image, 1 selects contours, and any other value draws
			// no spectrum data, only slices, axes and labels.
			if (gp.display_2D == 0)
			{
				try
				{
					// Uses the interpolating spline renderer when the window holds fewer than 512
					// direct points and fewer than 256 indirect points, so small regions get a
					// doubled grid. Example: 2000 Hz at 5 Hz per point is 400 points, so the
					// spline path is taken. An infinite or out-of-range quotient makes
					// Convert.ToInt32 throw, and the catch logs it and abandons the whole redraw.
					if (Math.Abs(Convert.ToInt32(((gp.freq1 - gp.freq2))/q.hzperpt)) < 512 && 
						Math.Abs(Convert.ToInt32((gp.freq1_indirect - gp.freq2_indirect)/q_ind.hzperpt)) < 256)
					{
						if (gp.rotate_2D)
							draw_2D_image_spline_rotated(gr, gp, q, q_ind, 0);
						else
							draw_2D_image_spline(gr, gp, q, q_ind, 0);
					}
					else
					{
						if (gp.rotate_2D)
							draw_2D_image_rotated(gr, gp, q, q_ind, 0);
						else
							draw_2D_image(gr, gp, q, q_ind, 0);	
					}
				}
				catch (Exception ex)
				{
					// Returning here skips slices, margins, axes and labels for this redraw.
					util.log_error(String.Format("draw_2D_view: bad index conversion \n{0}", ex.Message));
					return;
				}
			}
			else if (gp.display_2D == 1)
			{	
				// Contour drawing converts its segment coordinates itself, so no point-count test
				// is needed here.
				if (gp.rotate_2D)
					draw_2D_contour_rotated(gr, gp, q, q_ind, 0);
				else
					draw_2D_contour(gr, gp, q, q_ind, 0);
			}

			// The second panel starts at xsize_2D + left_2D + top_diff. Its area is cleared to the
			// full window height before the overlay spectrum is drawn.
			if (gp.overlay_2D)
			{
				gr.FillRectangle(back_brush, gp.xsize_2D + gp.left_2D + top_diff + 1, 0, gp.xsize_2D + gp.left_2D, gp.dysize);
				if (gp.display_2D == 0)
				{
					try
					{
						// The spline test reuses the main spectrum's point spacing, so both panels
						// are drawn by the same kind of renderer.
						if (Math.Abs(Convert.ToInt32(((gp.freq1 - gp.freq2))/q.hzperpt)) < 512 && 
							Math.Abs(Convert.ToInt32((gp.freq1_indirect - gp.freq2_indirect)/q_ind.hzperpt)) < 256)
						{
							// The overlay renderers take the panel size and the x offset of the
							// second panel explicitly. Pixel scales still come from gp, so both
							// panels share one Hz-per-pixel scale.
							if (gp.rotate_2D)
								draw_2D_image_spline_rotated(gr, gp, SW_main.second_2D, gp.xsize_2D, gp.ysize_2D, 
									gp.xsize_2D + gp.left_2D + top_diff);
							else
								draw_2D_image_spline(gr, gp, SW_main.second_2D, gp.xsize_2D, gp.ysize_2D, 
									gp.xsize_2D + gp.left_2D + top_diff);

						}
						else
						{
							if (gp.rotate_2D)
								draw_2D_image_rotated(gr, gp, SW_main.second_2D, gp.xsize_2D, gp.ysize_2D, 
									gp.xsize_2D + gp.left_2D + top_diff);
							else
								draw_2D_image(gr, gp, SW_main.second_2D, gp.xsize_2D, gp.ysize_2D,
									gp.xsize_2D + gp.left_2D + top_diff);
						}
					}
					catch (Exception ex)
					{
						util.log_error(String.Format("draw_2D_view: bad index conversion \n{0}", ex.Message));
						return;
					}
				}
				else if (gp.display_2D == 1)
				{	
					if (gp.rotate_2D)
						draw_2D_contour_rotated(gr, gp, SW_main.second_2D, gp.xsize_2D + gp.left_2D + top_diff);
					else	
						draw_2D_contour(gr, gp, SW_main.second_2D, gp.xsize_2D + gp.left_2D + top_diff);					
				}
			}

			// Draws each of the nslices slice traces at its own scale from row_scale. Rows are
			// stacked 50 px apart starting 50 px above the bottom; columns are spaced 80 px apart
			// starting 40 px right of the left margin.
			for (int k = 0; k < gp.nslices; k++)
			{
				// row_col 0 draws rows, 1 draws columns, and any other value draws no slices.
				if (gp.row_col == 0) // row
				{
					if (gp.rotate_2D)
						drawRowOn2D_rotated(gr, gp, q, q_ind, k, 50 + k*50, gp.row_scale[k]);
					else
						drawRowOn2D(gr, gp, q, q_ind, k, 50 + k*50, gp.row_scale[k]);
				}
				else if (gp.row_col == 1) // column
				{
					if (gp.rotate_2D)
						drawColumnOn2D_rotated(gr, gp, q, q_ind, k, 40 + k*80, gp.row_scale[k]);
					else
						drawColumnOn2D(gr, gp, q, q_ind, k, 40 + k*80, gp.row_scale[k]);
				}
			}

			// update only ?
			if (update_only) 
			{ 
				// An update-only pass redraws only data and slices, then returns before the
				// margins, axes, legend, cursors and labels are repainted.
				F.Dispose();
				back_brush.Dispose();
				axis_brush.Dispose();
				pen.Dispose();
				return; 
			}

			// clear away overruns
			gr.FillRectangle(back_brush, 0, 0, gp.left_2D, gp.dysize);
			// Slice and image cells can spill past the plot frame. Filling the left, top and
			// bottom margins with the background hides those overruns before axes and labels go on
			// top.
			gr.FillRectangle(back_brush, 0, 0, gp.dxsize, gp.top_2D);
			gr.FillRectangle(back_brush, 0, gp.dysize - gp.bottom_2D, gp.dxsize, gp.bottom_2D);				
			// The right margin is cleared only without an overlay, because with one the second
			// panel occupies that space and is already drawn.
			if (!gp.overlay_2D)
				gr.FillRectangle(back_brush, gp.dxsize - gp.right_2D, 0, gp.right_2D, gp.dysize);	

			// F1-trace
			if (gp.f1_trace_on && !gp.f1_from_scan && gp.f1_trace != null)
			{
				// The F1 edge trace is drawn only when it is on, not taken from a scan, and its
				// array exists. Unrotated it runs vertically 20 px right of the plot, and rotated
				// it runs along the top. The magenta "+/-" marks that the trace scale control is
				// active.
				if (!gp.rotate_2D)
				{
  					drawF1On2D(gr, gp.xsize_2D + 20, gp);
  					if (gp.f1_trace_scale_active)
  						gr.DrawString("+/-", F, Brushes.Magenta, gp.xsize_2D + gp.left_2D + 30, gp.top_2D - 20);
  				}
			    else
    				drawF1On2D_rotated(gr, gp.ysize_2D + 20, gp);
			}

			// F2-trace
			if (gp.f2_trace_on && !gp.f2_from_scan && gp.f2_trace != null)
			{
  				// The F2 edge trace runs along the top in the unrotated view and down the right
  				// side when rotated, placed 20 px beyond the plot edge.
  				if (!gp.rotate_2D)
  				{
  					drawF2On2D(gr, gp.ysize_2D + 20, gp);
  					
  					if (gp.f2_trace_scale_active)
  					    gr.DrawString("+/-", F, Brushes.Magenta, gp.xsize_2D + gp.left_2D, gp.top_2D - 40);
  				}
  				else
  					drawF2On2D_rotated(gr, gp.xsize_2D + 20, gp);
			}

			// draw axis
			if (gp.rotate_2D)
			{
				// graph_util.draw_axis handles the horizontal axis and draw_y_axis the vertical
				// one. When rotated, the indirect limits go to the horizontal axis and the direct
				// limits to the vertical.
				graph_util.draw_axis(gr, gp.freq1_indirect, gp.freq2_indirect, 0, 
    				gp.axis_offset, gp.xsize_2D, gp, q, q_ind);
  				draw_y_axis(gp, q, q_ind, gr, gp.freq1, gp.freq2, gp.left_2D, gp.ysize_2D);
			}
			else
			{
  				graph_util.draw_axis(gr, gp.freq1, gp.freq2, 0, 
    				gp.axis_offset, gp.xsize_2D, gp, q, q_ind);
  				draw_y_axis(gp, q, q_ind, gr, gp.freq1_indirect, gp.freq2_indirect, 
  					gp.left_2D, gp.ysize_2D);
  			}
  			// Repeats both axes for the second panel. The vertical axis sits at 2·left_2D +
  			// xsize_2D + top_diff, which is one left margin past the panel's start.
  			if (gp.overlay_2D)
  			{
				if (gp.rotate_2D)
				{
					graph_util.draw_axis(gr, gp.freq1_indirect, gp.freq2_indirect, gp.xsize_2D + gp.left_2D + top_diff, 
					    gp.axis_offset, gp.xsize_2D, gp, q, q_ind);
  					draw_y_axis(gp, q, q_ind, gr, gp.freq1, gp.freq2, 2*gp.left_2D + gp.xsize_2D + top_diff,
  					   gp.ysize_2D);
  				}
  				else
  				{
					graph_util.draw_axis(gr, gp.freq1, gp.freq2, gp.xsize_2D + gp.left_2D + top_diff,
					    gp.axis_offset, gp.xsize_2D, gp, q, q_ind);
  					draw_y_axis(gp, q, q_ind, gr, gp.freq1_indirect, gp.freq2_indirect, 
  						2*gp.left_2D + gp.xsize_2D + top_diff, 
  						gp.ysize_2D);
  				}
			}

			// legend
			draw_scale(gr, gp);
			// The legend and the button labels are drawn at fixed positions from the right edge of
			// the window.
			draw_scale_button_labels(gr, gp);

			// cursors
			if (gp.cursor_flag == 1)
			{
				// cursor_flag 1 draws one red crosshair at cursor1 and 2 draws a second at
				// cursor2. The lines span the first panel only.
				gr.DrawLine(pen, SW_main.cursor1_x, gp.top_2D, 
				    SW_main.cursor1_x, gp.ysize_2D - gp.bottom_2D);
				gr.DrawLine(pen, gp.left_2D, SW_main.cursor1_y, 
				    gp.xsize_2D + gp.left_2D, SW_main.cursor1_y);
			}
			else if (gp.cursor_flag == 2)
			{
				gr.DrawLine(pen, SW_main.cursor1_x, gp.top_2D, 
				    SW_main.cursor1_x, gp.ysize_2D - gp.bottom_2D);
				gr.DrawLine(pen, gp.left_2D, SW_main.cursor1_y, 
				    gp.xsize_2D + gp.left_2D, SW_main.cursor1_y);
				gr.DrawLine(pen, SW_main.cursor2_x, gp.top_2D, 
				    SW_main.cursor2_x, gp.ysize_2D - gp.bottom_2D);
				gr.DrawLine(pen, gp.left_2D, SW_main.cursor2_y, 
				    gp.xsize_2D + gp.left_2D, SW_main.cursor2_y);					
			}
			
			// label/title
			gr.DrawString(gp.plot_title, F, axis_brush, 3, 10);

			// SW_main.second_2D is dereferenced here whenever the overlay is on.
			if (gp.overlay_2D)
				gr.DrawString(SW_main.second_2D.title, F, axis_brush, 3 + gp.xsize_2D + 2*gp.left_2D, 10);
			
			// do integrals
			if (gp.n_integrals > 0 && !gp.rotate_2D)
				draw_2D_integ(gr, gp, q, q_ind);
				
			// do peaks
			if (gp.n_peaks > 0 && !gp.rotate_2D)
				draw_2D_peaks(gr, gp, q, q_ind);
				
			// Integrals and peaks above are placed using the direct axis as horizontal, so they
			// are drawn only in the unrotated view.
			F.Dispose();
			back_brush.Dispose();
			axis_brush.Dispose();
			pen.Dispose();
		}
		

//=============================================================================================
		static void draw_2D_image (Graphics gr, global_par gp, data_par q, data_par q_ind, int x_offset)
		{
			// Draws the main spectrum as coloured cells, one per data point, in the unrotated
			// layout. It relies on hzperpix and hzperpix_f1 set by draw_2D_view, and returns at
			// once when there is no real data.
			if (gp.rows_real == null)
				return;
				
			// old_j and ysize track the x and y of the last cell drawn, and k its level. Together
			// they let the loop skip points that fall on the same pixel.
			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;

			// One pen and one brush are recoloured for every cell instead of being created per
			// cell.
			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!gp.new_2D_view)
			{
				// Replay path: redraws the cached cells without recomputing levels. A 1×1 cell
				// whose y is one pixel from the previous entry is drawn as a 2-px horizontal line;
				// any other cell is a rectangle 2·l wide and 2·k high centred on x, y.
				old_j = pix[0].y;
				for (int q1 = 0; q1 < pix_count && q1 < MAX_PIXELS; q1++)
				{
					// old_j here holds the previous entry's y, which is a different meaning from
					// the render loop below.
					if (pix[q1].l == 1 && pix[q1].k == 1 && 
						Math.Abs(pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);
						gr.DrawLine(back_pen, pix[q1].x, pix[q1].y, pix[q1].x + 1, pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							pix[q1].x - pix[q1].l, pix[q1].y - pix[q1].k,
							2*pix[q1].l, 2*pix[q1].k);						
					}
					old_j = pix[q1].y;
				}
 				return;			
			}

			// figure out the offset from zero point
			try
			{
				// Converts the window limits to point indices as (offset - freq) / hzperpt, with
				// offset the frequency of point 0 and frequency falling as the index grows.
				// Example: offset 5000 Hz, freq1 4000 Hz, 2 Hz per point gives a_min 500; the
				// lower freq2 gives a larger a_max.
				a_min = Convert.ToInt32((q.offset - gp.freq1)/q.hzperpt);
				a_max = Convert.ToInt32((q.offset - gp.freq2)/q.hzperpt);
				d_min = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/q_ind.hzperpt);
				d_max = Convert.ToInt32((q_ind.offset - gp.freq2_indirect)/q_ind.hzperpt);
			}
			catch (Exception ex)
			{
  				util.show_and_log("{0} \n draw_2D_image(): conversion error", ex.Message);
				return;
  			}

  			// check ranges
			if (a_max >= q.SI) a_max = q.SI - 1;
			// The upper index is pulled down to SI - 1. A lower index below 0 or past the end is
			// reset to 0, so a window past the spectrum end starts again at point 0.
			if (a_min < 0 || a_min >= q.SI) a_min = 0;
			if (d_max >= q_ind.SI) d_max = q_ind.SI - 1;
			if (d_min < 0 || d_min >= q_ind.SI) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			// ysize starts at the bottom edge of the plot and from here on holds the y of the last
			// drawn cell.
			ysize = gp.dysize - gp.bottom_2D;
			// Starting the last level k at 0 lets the first cell through whenever its level is
			// above 0 or its position differs from the start point.
			k = 0;

			// pixels per point
			try
			{
				// Each cell is drawn as a rectangle 2·pixel wide and centred on its point, so
				// neighbours overlap by half. Example: 400 px over 100 points gives pixel_m 4 and
				// cells 8 px tall. If the range collapses to one index the quotient is infinite,
				// Convert.ToInt32 throws, and the method returns after reporting.
				pixel_m = Convert.ToInt32((double)(gp.ysize_2D)/(d_max - d_min));
				pixel_l = Convert.ToInt32((double)(gp.xsize_2D)/(a_max - a_min));	
			}
			catch (Exception ex)
			{
 			 	util.show_and_log("draw_2D_image(): conversion error ", ex.Message);
				return;
  			}
			// When the window holds more points than pixels the ratio rounds to 0, so it is raised
			// to 1 to keep cells visible.
			if (pixel_m == 0) pixel_m = 1;
			if (pixel_l == 0) pixel_l = 1;
			
			// Resets the entries used by the previous render to background colour and zero size
			// before the cache is refilled from index 0.
			for (int q2 = 0; q2 < pix_count && q2 < MAX_PIXELS; q2++)
			{
				pix[q2].blue = gp.back_colour.B;
				pix[q2].red = gp.back_colour.R;
				pix[q2].green = gp.back_colour.G;
				pix[q2].x = 0;
				pix[q2].y = 0;
				pix[q2].k = 0;
				pix[q2].l = 0;
			}
			pix_count = 0;

			// draw points from array (between ranges)
			for (int q1 = d_min; q1 < d_max; q1++)
			{
				// Indirect rows form the outer loop and direct points the inner one. Both upper
				// bounds are exclusive, so the points at a_max and d_max are not drawn.
				for (int l = a_min; l < a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1 - q.offset + l*q.hzperpt)/gp.hzperpix) 
							+ gp.left_2D + x_offset;
						// Screen y grows downward, so the indirect offset in pixels is subtracted
						// from the bottom edge of the plot.
						y = gp.dysize - gp.bottom_2D -
							Convert.ToInt32((gp.freq1_indirect - q_ind.offset + q1*q_ind.hzperpt)/gp.hzperpix_f1);				
					}
 					catch (Exception ex)
 					{
  						util.show_and_log("draw_2d_image: x, y conversion error ", ex.Message);
						return;
  					}
  					// Maps the intensity to a colour-level index. A result of -1 means the point
  					// is not drawn.
  					j = util_2D.calc_level(gp.rows_real[q1, l], gp);
  					// Skips a point that lands on the same pixel as the last drawn cell unless its
  					// level is higher. Example: at 2 points per pixel the second point is drawn
  					// only if it is stronger, so the strongest level wins each pixel.
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					// At one pixel per point, a cell one row from the previous one is
		  					// drawn as a 2-px line instead of a filled rectangle. The replay path
		  					// applies the same rule.
		  					if (pixel_m == 1 && pixel_l == 1 && Math.Abs(y - ysize) == 1)
  							{		
								// Values above zero take the positive colour table. Other values
								// take the negative table and are drawn only when pos_only is
								// false.
								if (gp.rows_real[q1,l] > 0)
								{
									back_pen.Color = Color.FromArgb(gp.pos_level[j].red, 
									  gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!gp.pos_only)
								{
									back_pen.Color = Color.FromArgb(gp.neg_level[j].red, 
										gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								// Values above zero are filled in positive colours. Zero and
								// negative values use the negative table and are skipped when
								// pos_only is set.
								if (gp.rows_real[q1, l] > 0)
								{
									back_brush.Color = Color.FromArgb(gp.pos_level[j].red, 
									   gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);

								}
								else if (!gp.pos_only)
								{
									back_brush.Color = Color.FromArgb(gp.neg_level[j].red, 
									   gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);	
								}
							}
							// The last position and level are updated even when pos_only
							// suppressed a negative cell, so later points on that pixel are still
							// filtered.
							old_j = x;
							ysize = y;
							k = j;
							// Records the cell for replay. When the cache is full the inner loop
							// breaks, which ends only the current row, so each later row draws one
							// cell and breaks again.
							if (pix_count < MAX_PIXELS)
							{
								pix[pix_count].x = x;
								pix[pix_count].y = y;
								pix[pix_count].l = pixel_l;
								pix[pix_count].k = pixel_m;
								// Cached colour is chosen with >= 0, so a zero value is cached
								// with the positive colour. When pos_only is set, negative cells
								// are not cached.
								if (gp.rows_real[q1, l] >= 0)
								{
									pix[pix_count].red = gp.pos_level[j].red;
									pix[pix_count].blue = gp.pos_level[j].blue;
									pix[pix_count].green = gp.pos_level[j].green;
									pix_count++;
								}
								else if (gp.rows_real[q1, l] <= 0 && !gp.pos_only)
								{
									pix[pix_count].red = gp.neg_level[j].red;
									pix[pix_count].blue = gp.neg_level[j].blue;
									pix[pix_count].green = gp.neg_level[j].green;
									pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			// Warns when the cache filled up. On the Mono runtime this variant shows no message
			// box.
			if (pix_count >= MAX_PIXELS && !SW_main.mono_runtime)
				MessageBox.Show("Display buffer exceeded (1)\nRaise the floor!");
				
			back_pen.Dispose();
			back_brush.Dispose();
			// Clearing the flag makes the next call replay the cache, until draw_2D_view or a
			// caller sets new_2D_view again.
			gp.new_2D_view = false;
		}


		/// <summary>
		/// Rotated form of draw_2D_image: indirect point indices map to x and direct indices to y,
		/// so pixel_l comes from the width over the indirect span and pixel_m from the height over
		/// the direct span. The cache stores the half-sizes swapped, and the replay draws x - k and
		/// y - l, so cells come back at their original size.
		/// </summary>
		static void draw_2D_image_rotated (Graphics gr, global_par gp, data_par q, data_par q_ind, int x_offset)
		{
			if (gp.rows_real == null)
				return;

			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;

			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!gp.new_2D_view)
			{
				// Replay of the rotated cache. Width is 2·k and height 2·l, which matches the
				// swapped half-sizes stored below.
				old_j = pix[0].y;
				for (int q1 = 0; q1 < pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (pix[q1].l == 1 && pix[q1].k == 1 && 
						Math.Abs(pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);
						gr.DrawLine(back_pen, pix[q1].x, pix[q1].y, pix[q1].x + 1, pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);	
						// k holds the horizontal half-size and l the vertical one in this cache
						// layout.
						gr.FillRectangle(back_brush, 
							pix[q1].x - pix[q1].k, pix[q1].y - pix[q1].l,
							2*pix[q1].k, 2*pix[q1].l);						
					}
					old_j = pix[q1].y;
				}
 				return;			
			}

			// figure out the offset from zero point
			try
			{
				// Index ranges are computed exactly as in the unrotated case; only their mapping
				// to screen axes changes.
				a_min = Convert.ToInt32((q.offset - gp.freq1)/q.hzperpt);
				a_max = Convert.ToInt32((q.offset - gp.freq2)/q.hzperpt);
				d_min = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/q_ind.hzperpt);
				d_max = Convert.ToInt32((q_ind.offset - gp.freq2_indirect)/q_ind.hzperpt);
			}
			catch (Exception ex)
			{
  				util.show_and_log("draw_2d_image_rotated: point conversion error ", ex.Message);
				return;
  			}

  			// check ranges
			if (a_max >= q.SI) a_max = q.SI - 1;
			if (a_min < 0 || a_min >= q.SI) a_min = 0;
			if (d_max >= q_ind.SI) d_max = q_ind.SI - 1;
			if (d_min < 0 || d_min >= q_ind.SI) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// Example: a 600 px wide panel showing 200 indirect points gives pixel_l 3, so
				// cells are 6 px wide.
				pixel_l = Convert.ToInt32((double)(gp.xsize_2D)/(d_max - d_min));
				pixel_m = Convert.ToInt32((double)(gp.ysize_2D)/(a_max - a_min));	
			}
			catch (Exception ex)
			{
 			 	util.show_and_log("draw_2d_image_rotated: k, l conversion error ", ex.Message);
				return;
  			}
			if (pixel_l == 0) pixel_l = 1;
			if (pixel_m == 0) pixel_m = 1;
			
			for (int q2 = 0; q2 < pix_count && q2 < MAX_PIXELS; q2++)
			{
				pix[q2].blue = gp.back_colour.B;
				pix[q2].red = gp.back_colour.R;
				pix[q2].green = gp.back_colour.G;
				pix[q2].x = 0;
				pix[q2].y = 0;
				pix[q2].k = 0;
				pix[q2].l = 0;
			}
			pix_count = 0;

			// draw points from array (between ranges)
			for (int q1 = d_min; q1 < d_max; q1++)
			{
				for (int l = a_min; l < a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1_indirect - q_ind.offset + q1*q_ind.hzperpt)
							/gp.hzperpix_f1) + gp.left_2D + x_offset;
						// The direct frequency is measured up from the bottom edge of the plot.
						y = gp.dysize - gp.bottom_2D - 
							Convert.ToInt32((gp.freq1 - q.offset + l*q.hzperpt)/gp.hzperpix);
					}
 					catch (Exception ex)
 					{
  						util.show_and_log("draw_2d_image_rotated: x,y conversion error ", ex.Message);
						return;
  					}
	  				j = util_2D.calc_level(gp.rows_real[q1, l], gp);
  					// Uses the same same-pixel and higher-level filter as the unrotated renderer.
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					// A 1×1 cell one pixel vertically from the last one becomes a short
		  					// horizontal line.
		  					if (pixel_l == 1 && pixel_m == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (gp.rows_real[q1,l] > 0)
								{
									back_pen.Color = Color.FromArgb(gp.pos_level[j].red, 
									  gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!gp.pos_only)
								{
									back_pen.Color = Color.FromArgb(gp.neg_level[j].red, 
										gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (gp.rows_real[q1, l] > 0)
								{
									back_brush.Color = Color.FromArgb(gp.pos_level[j].red, 
									   gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!gp.pos_only)
								{
									back_brush.Color = Color.FromArgb(gp.neg_level[j].red, 
									   gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);									
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (pix_count < MAX_PIXELS)
							{
								pix[pix_count].x = x;
								pix[pix_count].y = y;
								// Stores pixel_m in l and pixel_l in k, so the replay's x - k and
								// y - l restore the drawn width and height.
								pix[pix_count].l = pixel_m;
								pix[pix_count].k = pixel_l;
								if (gp.rows_real[q1, l] >= 0)
								{
									pix[pix_count].red = gp.pos_level[j].red;
									pix[pix_count].blue = gp.pos_level[j].blue;
									pix[pix_count].green = gp.pos_level[j].green;
									pix_count++;
								}
								else if (gp.rows_real[q1, l] <= 0 && !gp.pos_only)
								{
									pix[pix_count].red = gp.neg_level[j].red;
									pix[pix_count].blue = gp.neg_level[j].blue;
									pix[pix_count].green = gp.neg_level[j].green;
									pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			// Unlike the unrotated variant, this warning is shown on every runtime.
			if (pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (2)\nRaise the floor!");

			back_pen.Dispose();
			back_brush.Dispose();
			// Marks the cache valid for later replay.
			gp.new_2D_view = false;
		}


//=============================================================================================
		static void draw_2D_image_spline (Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int x_offset)
		{
			// Spline renderer for small windows. contour.interpolate_2D fills a grid with twice as
			// many points per axis, and each grid point is drawn at a half-point position. It also
			// uses and refills the shared pix cache.
			if (gp.rows_real == null)
				return;

			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;

			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!gp.new_2D_view)
			{
				old_j = pix[0].y;
				for (int q1 = 0; q1 < pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (pix[q1].l == 1 && pix[q1].k == 1 && 
						Math.Abs(pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);
						gr.DrawLine(back_pen, pix[q1].x, pix[q1].y, pix[q1].x + 1, pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							pix[q1].x - pix[q1].l, pix[q1].y - pix[q1].k,
							2*pix[q1].l, 2*pix[q1].k);						
					}
					old_j = pix[q1].y;
				}
 				return;			
			}
			
			// The previous cache entries are cleared here, before the ranges are computed, so a
			// later conversion error leaves an empty cache.
			for (int q2 = 0; q2 < pix_count; q2++)
			{
				pix[q2].blue = gp.back_colour.B;
				pix[q2].red = gp.back_colour.R;
				pix[q2].green = gp.back_colour.G;
				pix[q2].x = 0;
				pix[q2].y = 0;
				pix[q2].k = 0;
				pix[q2].l = 0;
			}
			pix_count = 0;
			
			// figure out the offset from zero point --- one point margin to avoid overranging
			try
			{
				// Widens each range by one point on both sides before clamping, so the
				// interpolated grid covers the window edges. Example: indices 500..600 become
				// 499..601.
				a_min = Convert.ToInt32((q.offset - gp.freq1)/q.hzperpt) - 1;
				a_max = Convert.ToInt32((q.offset - gp.freq2)/q.hzperpt) + 1;
				d_min = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/q_ind.hzperpt) - 1;
				d_max = Convert.ToInt32((q_ind.offset - gp.freq2_indirect)/q_ind.hzperpt) + 1;
			}
			catch (Exception ex)
			{
  				util.show_and_log("draw_2d_image_spline: point conversion error ", ex.Message);
				return;
  			}

  			// check ranges
			if (a_max >= q.SI) a_max = q.SI - 1;
			if (a_min < 0 || a_min >= q.SI) a_min = 0;
			if (d_max >= q_ind.SI) d_max = q_ind.SI - 1;
			if (d_min < 0 || d_min >= q_ind.SI) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			// These trackers start from the left and bottom edges as in the plain renderer.
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// There are two grid cells per point, so the half-size is half the usual ratio.
				// Example: 600 px over 150 points gives 2 px. The vertical size is taken from
				// the indirect span and the horizontal size from the direct span.
				pixel_m = Convert.ToInt32(0.5*gp.ysize_2D/(d_max - d_min));
				pixel_l = Convert.ToInt32(0.5*gp.xsize_2D/(a_max - a_min));	
			}
			catch (Exception ex)
			{
  				util.show_and_log("draw_2d_image_spline: k, l conversion error ", ex.Message);
				return;
  			}
			if (pixel_m == 0) pixel_m = 1;
			if (pixel_l == 0) pixel_l = 1;

			// interpolate points into array
			float[,] db_array = new float[2*(d_max - d_min + 1), 2*(a_max - a_min + 1)];
			// Fills db_array, which holds 2·(span + 1) entries per axis. Element [i, m] belongs to
			// half-point position 2·d_min + i on the indirect axis and 2·a_min + m on the direct
			// axis.
			contour.interpolate_2D(gp.rows_real, db_array, a_min, a_max, d_min, d_max);

			// copy onto display
			for (int q1 = 2*d_min; q1 < 2*d_max; q1++)
			{		
				for (int l = 2*a_min; l < 2*a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1 - q.offset + l*q.hzperpt/2)/gp.hzperpix) 
							+ gp.left_2D + x_offset;
						// Indirect half-point positions are measured up from the bottom edge of
						// the plot, as in the plain renderer.
						y = gp.dysize - gp.bottom_2D -
							Convert.ToInt32((gp.freq1_indirect - q_ind.offset + q1*q_ind.hzperpt/2)/gp.hzperpix_f1);				
					}
 					catch (Exception ex)
 					{
  						util.show_and_log("draw_2d_image_spline: x, y conversion error ", ex.Message);
						return;
  					}
  					// Subtracting 2·d_min and 2·a_min turns the doubled indices into positions in
  					// db_array.
  					j = util_2D.calc_level(db_array[q1 - 2*d_min, l - 2*a_min], gp);
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					if (pixel_m == 1 && pixel_l == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_pen.Color = Color.FromArgb(gp.pos_level[j].red, 
									  gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!gp.pos_only)
								{
									back_pen.Color = Color.FromArgb(gp.neg_level[j].red, 
										gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_brush.Color = Color.FromArgb(gp.pos_level[j].red, 
								 		  gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!gp.pos_only)
								{
									back_brush.Color = Color.FromArgb(gp.neg_level[j].red,
									   gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);	
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (pix_count < MAX_PIXELS)
							{
								pix[pix_count].x = x;
								pix[pix_count].y = y;
								pix[pix_count].l = pixel_l;
								pix[pix_count].k = pixel_m;
								// Cache colour follows the interpolated value, which can have a
								// different sign than the nearest raw point.
								if (db_array[q1 - 2*d_min, l - 2*a_min] >= 0)
								{
									pix[pix_count].red = gp.pos_level[j].red;
									pix[pix_count].blue = gp.pos_level[j].blue;
									pix[pix_count].green = gp.pos_level[j].green;
									pix_count++;
								}
								else if (db_array[q1 - 2*d_min, l - 2*a_min] <= 0 && !gp.pos_only)
								{
									pix[pix_count].red = gp.neg_level[j].red;
									pix[pix_count].blue = gp.neg_level[j].blue;
									pix[pix_count].green = gp.neg_level[j].green;
									pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			if (pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (3)\nRaise the floor!");
				
			back_pen.Dispose();
			back_brush.Dispose();
			gp.new_2D_view = false;
		}


		/// <summary>
		/// Rotated spline renderer: indirect half-points map to x and direct half-points to y.
		/// Cache half-sizes are stored swapped so the rotated replay restores them.
		/// </summary>
		static void draw_2D_image_spline_rotated (Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int x_offset)
		{
			if (gp.rows_real == null)
				return;

			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;

			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!gp.new_2D_view)
			{
				old_j = pix[0].y;
				for (int q1 = 0; q1 < pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (pix[q1].l == 1 && pix[q1].k == 1 && 
						Math.Abs(pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);
						gr.DrawLine(back_pen, pix[q1].x, pix[q1].y, pix[q1].x + 1, pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(pix[q1].red, pix[q1].green, pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							pix[q1].x - pix[q1].k, pix[q1].y - pix[q1].l,
							2*pix[q1].k, 2*pix[q1].l);						
					}
					old_j = pix[q1].y;
				}
 				return;			
			}

			// Clears the previous entries of the shared cache before any range is computed.
			for (int q2 = 0; q2 < pix_count; q2++)
			{
				pix[q2].blue = gp.back_colour.B;
				pix[q2].red = gp.back_colour.R;
				pix[q2].green = gp.back_colour.G;
				pix[q2].x = 0;
				pix[q2].y = 0;
				pix[q2].k = 0;
				pix[q2].l = 0;
			}
			pix_count = 0;
			
			// figure out the offset from zero point --- one point margin to avoid overranging
			try
			{
				// A one-point margin on every side, as in the unrotated spline renderer.
				a_min = Convert.ToInt32((q.offset - gp.freq1)/q.hzperpt) - 1;
				a_max = Convert.ToInt32((q.offset - gp.freq2)/q.hzperpt) + 1;
				d_min = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/q_ind.hzperpt) - 1;
				d_max = Convert.ToInt32((q_ind.offset - gp.freq2_indirect)/q_ind.hzperpt) + 1;
			}
			catch (Exception ex)
			{
  				util.show_and_log("draw_2D_image_spline(): conversion error", ex.Message);
				return;
  			}

  			// check ranges
			if (a_max >= q.SI) a_max = q.SI - 1;
			if (a_min < 0 || a_min >= q.SI) a_min = 0;
			if (d_max >= q_ind.SI) d_max = q_ind.SI - 1;
			if (d_min < 0 || d_min >= q_ind.SI) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// pixel_l is half the width over the indirect span and pixel_m half the height
				// over the direct span, since each point now holds two grid cells.
				pixel_l = Convert.ToInt32(0.5*gp.xsize_2D/(d_max - d_min));
				pixel_m = Convert.ToInt32(0.5*gp.ysize_2D/(a_max - a_min));	
			}
			catch (Exception ex)
			{
 				util.show_and_log("draw_2D_image_spline(): conversion error", ex.Message);
				return;
  			}
			if (pixel_l == 0) pixel_l = 1;
			if (pixel_m == 0) pixel_m = 1;

			// interpolate points into array
			float[,] db_array = new float[2*(d_max - d_min + 1), 2*(a_max - a_min + 1)];
			// The interpolated grid keeps the layout [indirect, direct] even in the rotated view;
			// only the screen mapping swaps.
			contour.interpolate_2D(gp.rows_real, db_array, a_min, a_max, d_min, d_max);

			// copy onto display
			for (int q1 = 2*d_min; q1 < 2*d_max; q1++)
			{		
				// q1 runs over indirect half-points and l over direct half-points.
				for (int l = 2*a_min; l < 2*a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1_indirect - q_ind.offset + q1*q_ind.hzperpt/2)
							/gp.hzperpix_f1) + gp.left_2D + x_offset;
						// Direct half-point positions are measured up from the bottom edge of the
						// plot.
						y = gp.dysize - gp.bottom_2D - 
							Convert.ToInt32((gp.freq1 - q.offset + l*q.hzperpt/2)/gp.hzperpix);
					}
 					catch (Exception ex)
 					{
  						util.show_and_log("draw_2d_image_spline_rotated: x, y conversion error", ex.Message);
						return;
  					}
  					j = util_2D.calc_level(db_array[q1 - 2*d_min, l - 2*a_min], gp);
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					if (pixel_l == 1 && pixel_m == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_pen.Color = Color.FromArgb(gp.pos_level[j].red, 
									  gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!gp.pos_only)
								{
									back_pen.Color = Color.FromArgb(gp.neg_level[j].red, 
										gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_brush.Color = Color.FromArgb(gp.pos_level[j].red, 
									   gp.pos_level[j].green, gp.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!gp.pos_only)
								{
									back_brush.Color = Color.FromArgb(gp.neg_level[j].red, 
									   gp.neg_level[j].green, gp.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);									
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (pix_count < MAX_PIXELS)
							{
								pix[pix_count].x = x;
								pix[pix_count].y = y;
								// Swapped storage matches the rotated replay, which draws 2·k wide
								// and 2·l high.
								pix[pix_count].l = pixel_m;
								pix[pix_count].k = pixel_l;
								if (db_array[q1 - 2*d_min, l - 2*a_min] >= 0)
								{
									pix[pix_count].red = gp.pos_level[j].red;
									pix[pix_count].blue = gp.pos_level[j].blue;
									pix[pix_count].green = gp.pos_level[j].green;
									pix_count++;
								}
								else if (db_array[q1 - 2*d_min, l - 2*a_min] <= 0 && !gp.pos_only)
								{
									pix[pix_count].red = gp.neg_level[j].red;
									pix[pix_count].blue = gp.neg_level[j].blue;
									pix[pix_count].green = gp.neg_level[j].green;
									pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			if (pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (4)\nRaise the floor!");
				
			back_pen.Dispose();
			back_brush.Dispose();
			gp.new_2D_view = false;
		}
		
//=============================================================================================
		public static void draw_2D_contour (Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int x_offset)
		{
			// Draws the precomputed contour segments of the main spectrum in the unrotated layout.
			// Segment endpoints are in point units and are scaled to pixels here.
			int x1, y1, x2, y2, x_base, y_base;
			double pixel_l, pixel_m;
			
			// One pen is recoloured for each segment from its level's colour.
			Pen pen = new Pen(Color.Black);
			
			// points to pixels
			try
			{
 				// x_base is the pixel x of direct point 0, which can lie off screen. Example:
 				// offset 5000 Hz, freq1 4000 Hz, 10 Hz per pixel puts it 100 px left of the
 				// margin. y1 briefly holds the same offset for the indirect axis.
 				x_base = gp.left_2D - Convert.ToInt32((q.offset - gp.freq1)/gp.hzperpix) + x_offset;
 				y1 = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/gp.hzperpix_f1);
			}
			catch (Exception ex)
			{
   				 util.show_and_log("draw_2d_contour: offset conversion error ", ex.Message);
				return;
  			}
  			// Pixels per data point on each axis. Multiplying a segment's point coordinate by
  			// these gives its pixel distance from point 0.
  			pixel_l = q.hzperpt/gp.hzperpix;
  			pixel_m = q_ind.hzperpt/gp.hzperpix_f1;
			// y_base is the pixel y of indirect point 0, below the bottom edge by the offset.
			// Segments are recomputed by contour.do_contours only for a new view; otherwise the
			// stored seg_pos and seg_neg lists are drawn again.
			y_base = gp.dysize - gp.bottom_2D + y1;
			
			// do contours for a new view
			if (gp.new_2D_view)
				contour.do_contours(gp, q, q_ind);
			
			// do +ve segments
			for (int j = 0; j < gp.n_segments; j++)
			{
				// The segment's level indexes the positive colour table, so levels must stay below
				// the table size.
				pen.Color = Color.FromArgb(gp.pos_level[gp.seg_pos[j].level].red, 
					gp.pos_level[gp.seg_pos[j].level].green, gp.pos_level[gp.seg_pos[j].level].blue);
				try
				{
 					// y is subtracted from the base because screen y grows downward.
 					x1 = Convert.ToInt32(gp.seg_pos[j].x1*pixel_l) + x_base;
  					y1 = y_base - Convert.ToInt32(gp.seg_pos[j].y1*pixel_m);
  					x2 = Convert.ToInt32(gp.seg_pos[j].x2*pixel_l) + x_base;
  					y2 = y_base - Convert.ToInt32(gp.seg_pos[j].y2*pixel_m);
  				}
				catch (Exception ex)
				{
 					 util.show_and_log("draw_2d_contour: x, y conversion error ", ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			// do -ve segments
			for (int j = 0; j < gp.n_segments_neg; j++)
			{
				// Negative contours take their colours from neg_level. This loop does not check
				// pos_only.
				pen.Color = Color.FromArgb(gp.neg_level[gp.seg_neg[j].level].red, 
					gp.neg_level[gp.seg_neg[j].level].green, gp.neg_level[gp.seg_neg[j].level].blue);
				try
				{
 					x1 = Convert.ToInt32(gp.seg_neg[j].x1*pixel_l) + x_base;
  					y1 = y_base - Convert.ToInt32(gp.seg_neg[j].y1*pixel_m);
  					x2 = Convert.ToInt32(gp.seg_neg[j].x2*pixel_l) + x_base;
  					y2 = y_base - Convert.ToInt32(gp.seg_neg[j].y2*pixel_m);
  				}
				catch (Exception ex)
				{
 					util.show_and_log("draw_2d_contour: x, y conversion error ", ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			pen.Dispose();
			// Clearing the flag means the next call reuses the stored segments instead of
			// recomputing them.
			gp.new_2D_view = false;
		}
		
//===================================================================================
		public static void draw_2D_contour_rotated (Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int x_offset)
		{
			// Rotated contour drawing: each segment's indirect coordinate becomes screen x and its
			// direct coordinate screen y. The stored segments are the same as in the unrotated
			// view.
			int x1, y1, x2, y2, x_base, y_base;
			double pixel_l, pixel_m;
			
			Pen pen = new Pen(Color.Black);
			
			// points to pixels
			try
			{
 				// x_base is the pixel x of indirect point 0 and y1 the direct offset, since the
 				// axes are swapped.
 				x_base = gp.left_2D - Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/gp.hzperpix_f1) + x_offset;
 				y1 = Convert.ToInt32((q.offset - gp.freq1)/gp.hzperpix);
			}
			catch (Exception ex)
			{
   				 util.show_and_log("draw_2D_contour_rotated: offset conversion error ", ex.Message);
				return;
  			}
  			// The pixel-per-point ratios are the same as unrotated; only the coordinate each one
  			// scales changes.
  			pixel_l = q.hzperpt/gp.hzperpix;
  			pixel_m = q_ind.hzperpt/gp.hzperpix_f1;
			y_base = gp.dysize - gp.bottom_2D + y1;
			
			// do contours for a new view
			if (gp.new_2D_view)
				contour.do_contours(gp, q, q_ind);
			
			// do +ve segments
			for (int j = 0; j < gp.n_segments; j++)
			{
				pen.Color = Color.FromArgb(gp.pos_level[gp.seg_pos[j].level].red, 
					gp.pos_level[gp.seg_pos[j].level].green, gp.pos_level[gp.seg_pos[j].level].blue);
				try
				{
 					// Segment y values times pixel_m give x; segment x values times pixel_l give
 					// y, measured up from y_base.
 					x1 = Convert.ToInt32(gp.seg_pos[j].y1*pixel_m) + x_base;
  					y1 = y_base - Convert.ToInt32(gp.seg_pos[j].x1*pixel_l);
  					x2 = Convert.ToInt32(gp.seg_pos[j].y2*pixel_m) + x_base;
  					y2 = y_base - Convert.ToInt32(gp.seg_pos[j].x2*pixel_l);
  				}
				catch (Exception ex)
				{
 					 util.show_and_log("draw_2d_contour_rotated: x, y conversion error ", ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			// do -ve segments
			for (int j = 0; j < gp.n_segments_neg; j++)
			{
				pen.Color = Color.FromArgb(gp.neg_level[gp.seg_neg[j].level].red, 
					gp.neg_level[gp.seg_neg[j].level].green, gp.neg_level[gp.seg_neg[j].level].blue);
				try
				{
 					x1 = Convert.ToInt32(gp.seg_neg[j].y1*pixel_m) + x_base;
  					y1 = y_base - Convert.ToInt32(gp.seg_neg[j].x1*pixel_l);
  					x2 = Convert.ToInt32(gp.seg_neg[j].y2*pixel_m) + x_base;
  					y2 = y_base - Convert.ToInt32(gp.seg_neg[j].x2*pixel_l);
  				}
				catch (Exception ex)
				{
 					 util.show_and_log("draw_2d_contour_rotated: x, y conversion error ", ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			pen.Dispose();
			gp.new_2D_view = false;		
		}
		

//=============================================================================================
		static void draw_scale (Graphics gr, global_par gp)
		{
			// Draws the colour legend at the right edge: one 25×15 px swatch per level, positive
			// swatches stacked upward from a start point and negative ones downward from the same
			// point. Only the first and last levels are labelled.
			int y;
			int pixelV = 15;
			int pixelH = 25;
			int j;
			string s, t;
			
			// mid point of scale
			y = gp.ysize_2D/2 + gp.top_2D + 100;
				
			// The start point y was set just above as half the plot height plus the top margin
			// plus 100 px.
			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			StringFormat drawFormat = new StringFormat();		
			drawFormat.Alignment = StringAlignment.Far;
			SolidBrush drawBrush = new SolidBrush(gp.axis_colour);
			
			// Positive swatches begin at y and step 15 px up per level, so n_levels swatches span
			// 15·n_levels px.
			for (j = 0; j < gp.n_levels; j++)
			{
				// Labels show the level value divided by 1000 with no decimals. Example: 250000
				// shows as "250".
				if (j == 0 || j == gp.n_levels - 1)
				{
					// SW_main.num_format supplies the format provider for this number.
					s = String.Format(SW_main.num_format, "{0:F0}", (double)(gp.pos_level[j].value/1000));
					s.Trim();
					if (!gp.pos_only)
						gr.DrawString(s, f, drawBrush, gp.dxsize - 35, y - pixelV, drawFormat);
					else
						gr.DrawString(s, f, drawBrush, gp.dxsize - 35, y, drawFormat);
				}
				// A brush is created and disposed for each swatch.
				SolidBrush sb = new SolidBrush(Color.FromArgb(gp.pos_level[j].red, 
					gp.pos_level[j].green, gp.pos_level[j].blue));
				gr.FillRectangle(sb, gp.dxsize - 30, y, pixelH, pixelV);
				sb.Dispose();
				y -= pixelV;
			}
			
			// With pos_only set, no negative scale is drawn and the method ends here.
			if (gp.pos_only)
			{
				drawFormat.Dispose();
				f.Dispose();
				return;
			}
			
			// The negative scale restarts at the same y and grows downward, so the positive and
			// negative first swatches overlap at that point.
			y = gp.ysize_2D/2 + gp.top_2D + 100;			
			for (j = 0; j < gp.n_levels; j++)
			{
				if (j == 0 || j == gp.n_levels - 1)
				{
					t = String.Format(SW_main.num_format, "{0:F0}",
						(double)(gp.neg_level[j].value/1000));
					t.Trim();

					gr.DrawString(t, f, drawBrush, gp.dxsize - 35, y, drawFormat);	
				}
				SolidBrush sb = new SolidBrush(Color.FromArgb(gp.neg_level[j].red, 
					gp.neg_level[j].green, gp.neg_level[j].blue));
				gr.FillRectangle(sb, gp.dxsize - 30, y, pixelH, pixelV);	
				sb.Dispose();
				// Each negative level steps 15 px down.
				y += pixelV;
			}
			drawFormat.Dispose();
			f.Dispose();
			drawBrush.Dispose();
		}

		static void draw_scale_button_labels (Graphics gr, global_par gp)
		{
			// Draws right-aligned captions "Floor:", "Range:", "Trace:" and "1D Scale:" ending 5
			// px from the right edge, starting at y 6 and 29 px apart.
			float x = gp.dxsize - 5, y = 6,
		    	   ysep = 29;

    		Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			StringFormat drawFormat = new StringFormat();		
			drawFormat.Alignment = StringAlignment.Far;
			SolidBrush drawBrush = new SolidBrush(gp.axis_colour);

			// StringAlignment.Far makes x the right end of each caption.
			gr.DrawString("Floor:", f, drawBrush, x, y, drawFormat);
			y += ysep;	
			gr.DrawString("Range:", f, drawBrush, x, y, drawFormat);
			y += ysep;	
			gr.DrawString("Trace:", f, drawBrush, x, y, drawFormat);
			y += ysep;	
			gr.DrawString("1D Scale:", f, drawBrush, x, y, drawFormat);

			f.Dispose();
    		drawFormat.Dispose();
    		drawBrush.Dispose();		
		}
		
//=============================================================================================
		public static void draw_y_axis (global_par gp, data_par q, data_par q_ind, Graphics gr, 
			double f1, double f2, int x_offset, int ysize )
		{
			// Draws the vertical frequency axis with alternating long and short tics, labels on
			// the long tics, a unit caption and the top and right frame lines. It also draws an
			// orange pivot line in phase mode.
			double order_of_magnitude, small, tic_space = 0.1, first_tic, f;
			int x, y, old_y, outer_type, ip;
			string ch;
			double hzperpix_f1;
			
			// set up pens etc

			Pen pen = new Pen(gp.axis_colour);
			SolidBrush brush = new SolidBrush(gp.axis_colour);
			Font f2d = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			StringFormat drawFormat = new StringFormat();		

			
			// convert to units for indirect dim

			if (gp.axis_unit_indirect == 1)
			{
				// In ppm units the limits are divided by the spectrometer frequency of whichever
				// dimension is vertical: direct when rotated, indirect otherwise.
				if (!gp.rotate_2D)
				{
					f1 /= q_ind.SF;
					f2 /= q_ind.SF;
				}
				else
				{
					f1 /= q.SF;
					f2 /= q.SF;
				}
			}

			// Normalises the span into [1, 10) with ip as its power of ten. Example: 2345 Hz gives
			// f 2.345 and ip 3; 0.3 ppm gives f 3.0 and ip -1.
			ip = 0;
			f = f1 - f2;
			// The vertical Hz per pixel is recomputed from the possibly converted limits, not
			// taken from gp.
			hzperpix_f1 = (f1 - f2)/(ysize - 1);

			// f >= 1 is divided down and smaller spans are multiplied up, so both branches end in
			// [1, 10).
			if (f >= 1.0)
				while (f >= 10.0)
				{
					f /= 10.0;
	  				ip += 1;
	  			}
  			else
				while (f < 1.0)
				{
					f *= 10.0;
	  				ip -= 1;
  				}

			// Picks the tic mantissa from the normalised span. Example: f 2.345 gives 0.1, so with
			// ip 3 the spacing is 100 Hz.
			if (Math.Abs(f1) < 10000)
			{
  				if (f < 1.0 && f >= 0.5)
					tic_space = 0.02;
  				else if (f < 2.0 && f >= 1.0)
					tic_space = 0.05;
  				else if (f < 5.0 && f >= 2.0)
					tic_space = 0.1;
  				else if (f < 10.0 && f >= 5.0)
					tic_space = 0.2;
  			}
  			else
  			{
  				// When the top limit is 10000 or more the mantissas are coarser, giving fewer and
  				// wider tics.
  				if (f < 1.0 && f >= 0.5)
					tic_space = 0.05;
 				else if (f < 2.0 && f >= 1.0)
					tic_space = 0.1;
				else if (f < 5.0 && f >= 2.0)
					tic_space = 0.2;
  				else if (f < 10.0 && f >= 5.0)
					tic_space = 0.5;
				
			}

			// calc real spacing
			order_of_magnitude = Math.Pow(10.0, ip);
			// small keeps the unscaled mantissa for the long/short decision below.
			small = tic_space;
			// Scales the mantissa to real units. Example: 0.1 × 10^3 = 100.
			tic_space *= order_of_magnitude;
			
			// calc first tic
			try
			{
				// First tic is a multiple of tic_space near f1. Example: f1 4321 and tic_space 100
				// give (4221/100) rounded to 42, so 4200. Convert.ToInt32 rounds to nearest.
				first_tic = tic_space * Convert.ToInt32((f1 - tic_space)/tic_space);
			}
			catch (Exception ex)
			{
				 MessageBox.Show(String.Format("draw_y_axis: first_tic conversion error \n{0}",
					 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

  			// ft2 expresses the first tic in units of the order of magnitude. Example: 4200 / 1000
  			// = 4.2.
  			double ft2 = first_tic/order_of_magnitude;
			
			// set-up grid
			x = x_offset;
			// The axis is drawn from the bottom edge of the plot upward.
			y = gp.dysize - gp.bottom_2D;
			old_y = y;
			
			string fred = "";
			// The caption depends on rotation, data_mode and mode_3D, and names the vertical
			// dimension in Hz or PPM.
			if (gp.rotate_2D)
			{
				if (q.data_mode == 2)
				{
					if (gp.axis_unit_indirect == 0)
						fred = String.Format("Hz \nX(F3)");
					else if (gp.axis_unit_indirect == 1)
						fred = String.Format("PPM \nX(F3)");
				}
				else
				{
					if (gp.axis_unit_indirect == 0)
						fred = String.Format("Hz (F2)");
					else if (gp.axis_unit_indirect == 1)
						fred = String.Format("PPM(F2)");
				}
			}
			else
			{
				// data_mode 2 with mode_3D 1 or 0 labels the vertical axis Y (F2) or Z (F1); other
				// data use F1.
				if (q.data_mode == 2 && gp.mode_3D == 1)
				{
					if (gp.axis_unit_indirect == 0)
						fred = String.Format("Hz Y\n(F2)");
					else if (gp.axis_unit_indirect == 1)
						fred = String.Format("PPM Y\n(F2)");
				}
				else if (q.data_mode == 2 && gp.mode_3D == 0)
				{
					if (gp.axis_unit_indirect == 0)
						fred = String.Format("Hz Z\n(F1)");
					else if (gp.axis_unit_indirect == 1)
						fred = String.Format("PPM Z\n(F1)");
				}
				else
				{
					if (gp.axis_unit_indirect == 0)
						fred = String.Format("Hz (F1)");
					else if (gp.axis_unit_indirect == 1)
						fred = String.Format("PPM(F1)");
				}
			}

			// The caption goes at the top-left corner, level with the top margin.
			gr.DrawString(fred, f2d, brush, 1, gp.top_2D, drawFormat);

			// f becomes the running tic value, stepping down from first_tic.
			f = first_tic;				// set up for first value 
			drawFormat.Alignment = StringAlignment.Far;
			drawFormat.LineAlignment = StringAlignment.Center;
			
			// sort out spacing
			try
			{
				// outer_type decides whether the first tic is long. Long tics fall on multiples of
				// 2·small, or 4·small when the spacing is below 0.001 or above 10000. Example: ft2
				// 4.2 over 0.2 is exactly 21, so the first tic is long.
				if (tic_space < 0.001 || tic_space > 10000)
				{
					// A fractional part above 0.001 means the tic is not on a long-tic multiple,
					// so it starts short.
					if (ft2/(4*small) - Convert.ToInt32(ft2/(4*small)) > 0.001)
	   					outer_type = 1;
  					else
  						outer_type = 0;
  				}
  				else
  				{
					if (ft2/(2*small) - Convert.ToInt32(ft2/(2*small)) > 0.001)
	   					outer_type = 1;
  					else
  						outer_type = 0;
  				}
			}
			catch (Exception ex)
			{
				 MessageBox.Show(String.Format("draw_y_axis: tic_space conversion error \n{0}",
				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

  			// Steps down one tic at a time while the tic lies within ysize pixels of f1, joining
  			// each tic to the previous one with the axis line.
  			while ((int)((f1 - f)/hzperpix_f1) <= ysize)
			{
				old_y = y;
				try
				{
 					// Pixel y is the bottom edge minus the tic's distance from f1.
 					y = gp.dysize - gp.bottom_2D - Convert.ToInt32((f1 - f)/hzperpix_f1);
  				}
 				catch (Exception ex)
 				{
 					 MessageBox.Show(String.Format("draw_y_axis: y conversion error \n{0}",
					 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}
				// Draws the axis line from the previous tic's y to this one.
				gr.DrawLine(pen, x, old_y, x, y);		// GRID UP!

				// Long tics are 10 px, short ones 5 px, and outer_type flips after each tic so
				// they alternate.
				if (outer_type == 0)
				{
					gr.DrawLine(pen, x, y, x - 10, y);

  					// Labels are suppressed within 30 px of the top and 20 px of the bottom so
  					// they do not collide with the caption or the horizontal axis.
  					if (y > gp.top_2D + 30 && y < gp.dysize - 20 - gp.bottom_2D)   /// inner from top
					{	
						// Decimal places follow the spacing: 4 below 0.001, 3 below 0.01, 2 below
						// 0.1, 1 below 1, and none from 1 up.
						if (tic_space < 0.001)
	  						ch = String.Format(SW_main.num_format, "{0:F4}", f);
						else if (tic_space < 0.01)
	  						ch = String.Format(SW_main.num_format, "{0:F3}", f);
  						else if (tic_space < 0.1)
	  						ch = String.Format(SW_main.num_format, "{0:F2}", f);
  						else if (tic_space < 1)
	  						ch = String.Format(SW_main.num_format, "{0:F1}", f);
  						else if (tic_space < 10)
	  						ch = String.Format(SW_main.num_format, "{0:F0}", f);
  						else if (tic_space < 100)
	  						ch = String.Format(SW_main.num_format, "{0:F0}", f);
  						else if (tic_space < 1000)
	  						ch = String.Format(SW_main.num_format, "{0:F0}", f);
  						else if (tic_space < 10000)
	  						ch = String.Format(SW_main.num_format, "{0:F0}", f);
  						else if (tic_space < 100000)
	  						ch = String.Format(SW_main.num_format, "{0:F0}", f);
  						else
	  						ch = String.Format(SW_main.num_format, "{0:F0}", f);
  						string fc = ch.Trim();
  							gr.DrawString(fc, f2d, brush, x - 15, y, drawFormat);
					}
  					// The next tic is short.
  					outer_type = 1;
  				}
				
				else
				{
					// The next tic is long.
					gr.DrawLine(pen, x, y, x - 5, y);
  					outer_type = 0;
  				}
				
  				// Tic values decrease upward, matching the screen direction.
  				f -= tic_space;
			}
			// Completes the axis to the top, then draws the top border and the right border of the
			// panel.
			gr.DrawLine(pen, x, y, x, gp.top_2D);
			gr.DrawLine(pen, x_offset, gp.top_2D, gp.xsize_2D + x_offset, gp.top_2D);
			gr.DrawLine(pen, gp.xsize_2D + x_offset, gp.top_2D, gp.xsize_2D + x_offset, gp.dysize - gp.bottom_2D);
			// In phase mode a 3 px orange line at the indirect pivot frequency is drawn across the
			// left margin, up to the axis.
			if (gp.phase_mode)
			{
				Pen pen2 = new Pen(Color.Orange);
				try 
				{
					// The pivot frequency is offset - pivot_ind × hzperpt, divided by SF when the
					// axis is in ppm.
					if (gp.axis_unit_indirect == 0)
 						y = gp.dysize - gp.bottom_2D - Convert.ToInt32((f1 - 
							(q_ind.offset - gp.pivot_ind*q_ind.hzperpt))/hzperpix_f1);
					else if (gp.axis_unit_indirect == 1)
						y = gp.dysize - gp.bottom_2D - Convert.ToInt32((f1 - 
							(q_ind.offset - gp.pivot_ind*q_ind.hzperpt)/q_ind.SF)/hzperpix_f1);
  				}
 				catch (Exception ex)
 				{
 					 MessageBox.Show(String.Format("draw_y_axis: y conversion error \n{0}", ex.Message), 
 					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}
				pen2.Width = 3;
				gr.DrawLine(pen2, 0, y, x, y);
				pen2.Dispose();
			}
			pen.Dispose();
  			f2d.Dispose();
  			drawFormat.Dispose();
  			brush.Dispose();
		}

//=============================================================================================
		public static void drawRowOn2D (Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int n, int yoffset, double scale)
		{
			// Draws row slice n across the plot at an upward offset yoffset and vertical scale
			// scale. The slice is labelled with its indirect position, and points closer than 5 px
			// vertically on the same x are dropped.
			int left, old_left, y, old_y, j, k;
			double angle;
			// Buffers of up to MAX_DISP_BUFF screen points, which are later turned into a
			// polyline.
			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;
			string st;

			//set-up font, pen etc
			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush brush = new SolidBrush(gp.axis_colour);
			Pen pen;

			// The active slice is drawn in the spectrum colour and the others in the simulation
			// colour.
			if (n == gp.active_slice)
				pen = new Pen(gp.spect_colour);
			else
				pen = new Pen(gp.sim_colour);

			// A slice index outside the indirect size draws nothing.
			if (gp.slice_no[n] < 0 || gp.slice_no[n] >= q_ind.SI)
				return;
			
			// start/end points of cut in F2
			double hzperpix_f2 = (gp.freq1 - gp.freq2)/(gp.xsize_2D - 1);
			// Visible direct points, found the same way as the image's index range.
			try
			{
				j = Convert.ToInt32((q.offset - gp.freq1)/q.hzperpt);
				k = Convert.ToInt32((q.offset - gp.freq2)/q.hzperpt);
			}
			catch (Exception ex)
			{
 				MessageBox.Show(String.Format("DrawRowOn2D: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				return;
  			}
			
			// clip ends
			if (j < 0) j = 0;
			// Clamps only the lower start and upper end; the loop below is inclusive of k.
			if (k >= q.SI) k = q.SI - 1;

			// setup start point
			y = gp.dysize - (int)(gp.rows_real[gp.slice_no[n], j]*scale) 
				- gp.bottom_2D - yoffset;
			// Keeps the trace 2 px inside the top and bottom of the plot.
			if (y > gp.dysize - gp.bottom_2D - 2) y = gp.dysize - gp.bottom_2D - 2;
			if (y < gp.top_2D + 2) y = gp.top_2D + 2;

			old_left = gp.left_2D;
			old_y = y;
			// Position of the slice: offset - slice × hzperpt in Hz, divided by SF for ppm.
			if (gp.axis_unit == 1)
				st = String.Format(SW_main.num_format, "{0:F3} ppm", 
					(q_ind.offset - gp.slice_no[n]*q_ind.hzperpt)/q_ind.SF);
			else
				st = String.Format(SW_main.num_format, "{0:F2} Hz.", 
					(q_ind.offset - gp.slice_no[n]*q_ind.hzperpt));
			// The label sits 20 px above the first point, 5 px right of the left margin.
			gr.DrawString(st, f, brush, gp.left_2D + 5, y - 20);

			// Inclusive loop over the visible direct points of the slice.
			for (int x = j; x <= k; x++)
			{
				try
				{
					// hzperpix_f2 is recomputed here from freq1, freq2 and xsize_2D, giving the
					// same value draw_2D_view stored.
					left = gp.left_2D + 
		       			Convert.ToInt32((gp.freq1 - q.offset + x*q.hzperpt)/hzperpix_f2);
  				}
  				catch (Exception ex)
  				{
  					MessageBox.Show(String.Format("DrawRowOn2D: x conversion error \n{0}", 
						 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}
  				// In phase mode the displayed value is rotated by the current phase instead of
  				// showing rows_real alone.
  				if (gp.phase_mode)
  				{
  					// Angle is ph0 + (x/SI)·ph1 degrees, and 0.0174533 converts degrees to
  					// radians. Example: ph0 90, ph1 0 gives π/2, so the trace shows minus the
  					// imaginary part.
  					angle = 0.0174533*(gp.ph0 + (double)x/(double)q.SI*gp.ph1); // deg to radians
					y = gp.dysize - (int)(scale*(gp.rows_real[gp.slice_no[n], x]*
						Math.Cos(angle) - gp.rows_imag[gp.slice_no[n], x]*Math.Sin(angle))) - 
						gp.bottom_2D - yoffset;						
  				}
  				else
	  				y = gp.dysize - (int)(gp.rows_real[gp.slice_no[n], x]*scale) 
		 				- gp.bottom_2D - yoffset;
				// Clamped to the plot, as the start point is.
				if (y > gp.dysize - gp.bottom_2D - 2) y = gp.dysize - gp.bottom_2D - 2;
				if (y < gp.top_2D + 2) y = gp.top_2D + 2;
  				// Stores a point when x changes or y moves more than 4 px. Example: with 4 points
  				// per pixel column only the first is kept, unless a later one jumps more than 4
  				// px.
  				if (left != old_left || Math.Abs(y - old_y) > 4)
  				{
					// Points beyond the buffer are ignored.
					if (jj < MAX_DISP_BUFF)
					{
  						xa[jj] = left;
						ya[jj] = y;
						jj++;
						
						old_left = left;
						old_y = y;
  					}
  				}		
			}
 			// Copies the stored points into a Point array for one DrawLines call.
 			Point[] pp = new Point[jj];
			for (int i = 0; i < jj; i++)
			{
				pp[i].X = xa[i];
				pp[i].Y = ya[i];
			}

			// A polyline is drawn only with more than two points.
			if (pp.Length > 2)
				gr.DrawLines(pen, pp);
				
			pen.Dispose();
			f.Dispose();
			brush.Dispose();
		}
		
		/// <summary>
		/// Rotated row slice: runs along the indirect axis, horizontally, and reads rows_real[x,
		/// slice], so the slice index selects a direct point. It is checked against the direct
		/// size.
		/// </summary>
		static void drawRowOn2D_rotated (Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int n, int yoffset, double scale)
		{
			int j, k;
			int left, y, old_y;
			double angle;
			
			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int old_left = 0;
			int jj = 0;
			
			string st;
			
			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush brush = new SolidBrush(gp.axis_colour);
			Pen pen;

			if (n == gp.active_slice)
				pen = new Pen(gp.spect_colour);
			else
				pen = new Pen(gp.sim_colour);
				
			// The slice is a direct-point index in the rotated view.
			if (gp.slice_no[n] < 0 || gp.slice_no[n] >= q.SI)
				return;
			
			// start/end points of cut in F1
			double hzperpix_f1 = (gp.freq1_indirect - gp.freq2_indirect)/(gp.xsize_2D - 1);
			// Visible indirect points across the panel width.
			try
			{
				j = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/q_ind.hzperpt);
				k = Convert.ToInt32((q_ind.offset - gp.freq2_indirect)/q_ind.hzperpt);
			}
			catch (Exception ex)
			{
 				 MessageBox.Show(String.Format("DrawRowOn2D_rotated: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				return;
  			}
			
			// clip ends
			if (j < 0) j = 0;
			if (k >= q_ind.SI) k = q_ind.SI - 1;

			// setup start point
			y = gp.dysize - (int)(gp.rows_real[j, gp.slice_no[n]]*scale) 
				- gp.bottom_2D - yoffset;
			// Start point clamped 2 px inside the plot, as in the unrotated row.
			if (y > gp.dysize - gp.bottom_2D - 2) y = gp.dysize - gp.bottom_2D - 2;
			if (y < gp.top_2D + 2) y = gp.top_2D + 2;			
			old_left = gp.left_2D;
			old_y = y;

			// The label gives the slice's direct frequency: offset - slice × hzperpt, or that
			// divided by SF for ppm.
			if (gp.axis_unit == 1)
				st = String.Format(SW_main.num_format, "{0:F3} ppm", 
					(q.offset - gp.slice_no[n]*q.hzperpt)/q.SF);
			else
				st = String.Format(SW_main.num_format, "{0:F2} Hz.", 
					(q.offset - gp.slice_no[n]*q.hzperpt));
			gr.DrawString(st, f, brush, gp.left_2D + 5, y - 20);
			
			// Inclusive loop over the visible indirect points.
			for (int x = j; x <= k; x++)
			{
				try
				{
					left = gp.left_2D + 
						Convert.ToInt32((gp.freq1_indirect - q_ind.offset + x*q_ind.hzperpt)/hzperpix_f1);
				}
				catch (Exception ex)
				{
 					 MessageBox.Show(String.Format("DrawRowOn2D_rotated: x conversion error \n{0}", ex.Message), 
					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  					return;
  				}
  				if (gp.phase_mode)
  				{
  					// The phase ramp runs over the indirect size here.
  					angle = 0.0174533*(gp.ph0 + (double)x/(double)q_ind.SI*gp.ph1); // deg to radians
					y = gp.dysize - (int)(scale*(gp.rows_real[x, gp.slice_no[n]]*Math.Cos(angle) 
						- gp.rows_imag[x, gp.slice_no[n]]*Math.Sin(angle))) - gp.bottom_2D - yoffset;						
  				}
  				else
	  				y = gp.dysize - (int)(gp.rows_real[x, gp.slice_no[n]]*scale) 
		 				- gp.bottom_2D - yoffset;
				if (y > gp.dysize - gp.bottom_2D - 2) y = gp.dysize - gp.bottom_2D - 2;
				if (y < gp.top_2D + 2) y = gp.top_2D + 2;
  				// Same 4 px vertical filter as the unrotated row.
  				if (left != old_left || Math.Abs(y - old_y) > 4)
  				{
					if (jj < MAX_DISP_BUFF)
					{
						xa[jj] = left;
						ya[jj] = y;
						jj++;
						
						old_left = left;
						old_y = y;
					}
  				}		
			}
			// Draws consecutive stored points as separate segments. With fewer than two points no
			// segment is drawn.
			left = xa[0];
			old_y = ya[0];
			for (int x = 1; x < jj; x++)
			{
				gr.DrawLine(pen, left, old_y, xa[x], ya[x]);
				left = xa[x];
				old_y = ya[x]; 
			}
			
			pen.Dispose();
			f.Dispose();
			brush.Dispose();
		}

//=============================================================================================

		public static void drawColumnOn2D(Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int n, int yoffset, double scale)
		{
			// Draws column slice n vertically along the indirect axis, offset yoffset px right of
			// the left margin. xa holds screen y and ya screen x, and every point is stored
			// without filtering.
			int j, k;
			double angle;
			
			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;

			string st;

			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush brush = new SolidBrush(gp.axis_colour);
			Pen pen;

			if (n == gp.active_slice)
				pen = new Pen(gp.spect_colour);
			else
				pen = new Pen(gp.sim_colour);
				
			// The column index is a direct point, so it is checked against the direct size.
			if (gp.slice_no[n] < 0 || gp.slice_no[n] >= q.SI)
				return;

			// start/end points of cut in F1			
			double hzperpix_f1 = (gp.freq1_indirect - gp.freq2_indirect)/(gp.ysize_2D - 1);
			try
			{
				// Visible indirect points down the panel height.
				j = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/q_ind.hzperpt);
				k = Convert.ToInt32((q_ind.offset - gp.freq2_indirect)/q_ind.hzperpt);
			}
			catch (Exception ex)
			{
				 MessageBox.Show(String.Format("drawColumnOn2D: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				return;
  			}
			
			// clip ends
			if (j < 0) j = 0;
			if (k >= q_ind.SI) k = q_ind.SI - 1;

			// setup start point
			ya[0] = (int)(gp.rows_real[j, gp.slice_no[n]]*scale) + gp.left_2D + yoffset;
			// ya[0] here only positions the label at the top of the plot; the loop overwrites it
			// with the first point.
			if (gp.axis_unit == 1)
				st = String.Format(SW_main.num_format, "{0:F3} ppm", 
					(q.offset - gp.slice_no[n]*q.hzperpt)/q.SF);
			else
				st = String.Format(SW_main.num_format, "{0:F2} Hz.", 
					(q.offset - gp.slice_no[n]*q.hzperpt));
			// Label 5 px below the top margin, at the first point's x.
			gr.DrawString(st, f, brush, ya[0], gp.top_2D + 5);
			
			// Stores one point per indirect index; with no filter, jj grows to the number of
			// visible points.
			for (int x = j; x <= k; x++)
			{
				try
				{
					// Indirect frequency is measured up from the bottom edge, as on the image.
					xa[jj] = 
						gp.dysize - Convert.ToInt32((gp.freq1_indirect - q_ind.offset + 
						x*q_ind.hzperpt)/hzperpix_f1) - gp.bottom_2D;
  				}
  				catch (Exception ex)
  				{
					 MessageBox.Show(String.Format("drawColumnOn2D: x conversion error \n{0}", ex.Message), 
					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}
  				// The phase-mode value combines rows_real and irows_real rotated by the angle.
  				if (gp.phase_mode)
  				{				
  					angle = 0.0174533*(gp.ph0 + (double)x/(double)q_ind.SI*gp.ph1); // deg to radians
					ya[jj] = (int)(scale*(gp.rows_real[x, gp.slice_no[n]]*
						Math.Cos(angle) - gp.irows_real[x, gp.slice_no[n]]*Math.Sin(angle))) 
						+ gp.left_2D + yoffset;		
  				}
  				else
	  				ya[jj] = (int)(gp.rows_real[x, gp.slice_no[n]]*scale) + gp.left_2D + yoffset;
				// Keeps the column 2 px inside the left and right edges of the panel.
				if (ya[jj] > gp.xsize_2D + gp.left_2D - 2) ya[jj] = gp.xsize_2D + gp.left_2D - 2;
				if (ya[jj] < gp.left_2D + 2) ya[jj] = gp.left_2D + 2;
				jj++;
			}
 			// ya becomes X and xa becomes Y.
 			Point[] pp = new Point[jj];
			for (int i = 0; i < jj; i++)
			{
				pp[i].X = ya[i];
				pp[i].Y = xa[i];
			}

			if (pp.Length > 2)
				gr.DrawLines(pen, pp);
			pen.Dispose();
			f.Dispose();
			brush.Dispose();
		}
		
		static void drawColumnOn2D_rotated(Graphics gr, global_par gp, data_par q, 
			data_par q_ind, int n, int yoffset, double scale)
		{
			// Rotated column: runs along the direct axis, which is vertical here. The slice index
			// selects an indirect row, checked against the indirect size.
			int j, k, left, y;
			double angle;
			
			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;

			string st;

			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush brush = new SolidBrush(gp.axis_colour);
			Pen pen;

			if (n == gp.active_slice)
				pen = new Pen(gp.spect_colour);
			else
				pen = new Pen(gp.sim_colour);
				
			// In the rotated view the column index refers to an indirect row.
			if (gp.slice_no[n] < 0 || gp.slice_no[n] >= q_ind.SI)
				return;

			// start/end points of cut in F2			
			double hzperpix_f1 = (gp.freq1 - gp.freq2)/(gp.ysize_2D - 1);
			try
			{
 				// Visible direct points down the panel height.
 				j = Convert.ToInt32((q.offset - gp.freq1)/q.hzperpt);
				k = Convert.ToInt32((q.offset - gp.freq2)/q.hzperpt);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("drawColumnOn2D_rotated: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}
			
			// clip ends
			if (j < 0) j = 0;
			if (k >= q.SI) k = q.SI - 1;

			// setup start point
			ya[0] = (int)(gp.rows_real[gp.slice_no[n], j]*scale) + gp.left_2D + yoffset;
			if (gp.axis_unit == 1)
				st = String.Format(SW_main.num_format, "{0:F3} ppm", 
					(q_ind.offset - gp.slice_no[n]*q_ind.hzperpt)/q_ind.SF);
			else
				st = String.Format(SW_main.num_format, "{0:F2} Hz.", 
					(q_ind.offset - gp.slice_no[n]*q_ind.hzperpt));
			gr.DrawString(st, f, brush, ya[0], gp.top_2D + 5);
			
			for (int x = j; x <= k; x++)
			{
				try
				{
					// Direct frequency is measured up from the bottom edge.
					xa[jj] = 
						gp.dysize - Convert.ToInt32((gp.freq1 - q.offset + x*q.hzperpt)/hzperpix_f1) 					- gp.bottom_2D;
  				}
  				catch (Exception ex)
  				{
					 MessageBox.Show(String.Format("drawColumnOn2D_rotated: first_tic conversion error \n{0}", 
					 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  					return;
  				}
  				if (gp.phase_mode)
  				{
  					angle = 0.0174533*(gp.ph0 + (double)x/(double)q.SI*gp.ph1); // deg to radians
					ya[jj] = (int)(scale*(gp.rows_real[gp.slice_no[n], x]*
						Math.Cos(angle) - gp.irows_real[gp.slice_no[n], x]*Math.Sin(angle))) 
						+ gp.left_2D + yoffset;		
  				}
  				else
	  				ya[jj] = (int)(gp.rows_real[gp.slice_no[n], x]*scale) + gp.left_2D + yoffset;
				// Same horizontal clamp as the unrotated column.
				if (ya[jj] > gp.xsize_2D + gp.left_2D - 2) ya[jj] = gp.xsize_2D + gp.left_2D - 2;
				if (ya[jj] < gp.left_2D + 2) ya[jj] = gp.left_2D + 2;
				jj++;
			}
			// Joins consecutive points with separate segments, with xa as y and ya as x.
			left = xa[0];
			y = ya[0];
			
			for (int x = 1; x < jj; x++)
			{
				gr.DrawLine(pen, y, left, ya[x], xa[x]); 
				left = xa[x];
				y = ya[x]; 
			}

			pen.Dispose();
			f.Dispose();
			brush.Dispose();
		}

//=============================================================================================
		public static void drawF2On2D (Graphics gr, int yoffset, global_par gp)
		{
			// Draws the F2 edge trace from gp.f2_trace, with its own offset, point spacing and
			// size, horizontally in the top margin above the plot.
			int j, k, left, y;

			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;

			// Uses the same direct Hz per pixel as the image, so the trace lines up with the plot
			// columns.
			double hzperpix_f2 = (gp.freq1 - gp.freq2)/(gp.xsize_2D - 1);
			try
			{
 				// Visible trace points from the trace's own offset and spacing.
 				j = Convert.ToInt32((gp.offset_f2_trace - gp.freq1)/gp.hzperpt_f2_trace);
				k = Convert.ToInt32((gp.offset_f2_trace - gp.freq2)/gp.hzperpt_f2_trace);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("drawF2On2D: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

			// clip ends
			if (j < 0) j = 0;
			// k may equal the trace size because the loop below stops at x < k.
			if (k >= gp.size_f2_trace) k = gp.size_f2_trace;

			// setup pens etc
			Pen pen = new Pen(gp.spect_colour);

			// setup start point
			y = gp.dysize - (int)(gp.f2_trace[j]*gp.f2_trace_scale) 
				- gp.bottom_2D - yoffset;
			// Start point clamp; the loop below keeps points between y 24 and 2 px above the plot.
			if (y > gp.ysize_2D - gp.bottom_2D - 2) y = gp.ysize_2D - gp.bottom_2D - 2;
			if (y < 24) y = 24;

			int old_left = gp.left_2D;
			int old_y = y;
			
			for (int x = j; x < k; x++)
			{
				try
				{
					left = gp.left_2D + 
		       		Convert.ToInt32((gp.freq1 - gp.offset_f2_trace + x*gp.hzperpt_f2_trace)/hzperpix_f2);
  				}
  				catch (Exception ex)
  				{
					 MessageBox.Show(String.Format("drawF2On2D: x conversion error \n{0}", ex.Message), 
					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}

				// yoffset raises the trace above the plot; the caller passes ysize_2D + 20.
				y = gp.dysize - (int)(gp.f2_trace[x]*gp.f2_trace_scale) - gp.bottom_2D - yoffset;
				// Confines the trace to the top margin strip.
				if (y > gp.top_2D - 2) y = gp.top_2D - 2;
				if (y < 24) y = 24;
  				// Same 4 px filter as the row slices.
  				if (left != old_left || Math.Abs(y - old_y) > 4)
  				{
					if (jj < MAX_DISP_BUFF)
					{
  						xa[jj] = left;
						ya[jj] = y;
						jj++;
						old_left = left;
						old_y = y;
  					}
  				}		
			}
 			// A polyline is drawn only with more than two points.
 			Point[] pp = new Point[jj];
			for (int i = 0; i < jj; i++)
			{
				pp[i].X = xa[i];
				pp[i].Y = ya[i];
			}

			if (pp.Length > 2)
				gr.DrawLines(pen, pp);
			pen.Dispose();
		}

		/// <summary>
		/// F2 trace for the rotated view, drawn vertically at the right. left holds screen y and y
		/// holds screen x.
		/// </summary>
		public static void drawF2On2D_rotated (Graphics gr, int yoffset, global_par gp)
		{
			int j, k, left, y;

			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;

			// Vertical direct scale, matching the rotated image.
			double hzperpix_f2 = (gp.freq1 - gp.freq2)/(gp.ysize_2D - 1);
			try
			{
 				j = Convert.ToInt32((gp.offset_f2_trace - gp.freq1)/gp.hzperpt_f2_trace);
				k = Convert.ToInt32((gp.offset_f2_trace - gp.freq2)/gp.hzperpt_f2_trace);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("drawF2On2D_rotated: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

			// clip ends
			if (j < 0) j = 0;
			if (k >= gp.size_f2_trace) k = gp.size_f2_trace;

			// setup pens etc
			Pen pen = new Pen(gp.spect_colour);

			// setup start point
			y = (int)(gp.f2_trace[j]*gp.f2_trace_scale) + gp.left_2D + yoffset;
			// The first point starts at the bottom edge of the plot.
			left = gp.dysize - gp.bottom_2D;
			// Keeps the trace between the plot's right edge and 100 px from the window edge.
			if (y > gp.dxsize - 100) y = gp.dxsize - 100;
			if (y < gp.xsize_2D + gp.left_2D) y = gp.xsize_2D + gp.left_2D;	

			int old_left = left;
			int old_y = y;
			
			for (int x = j; x < k; x++)
			{
				try
				{
					// Direct frequency is measured up from the bottom edge.
					left = gp.dysize - Convert.ToInt32((gp.freq1 - 
						gp.offset_f2_trace + x*gp.hzperpt_f2_trace)/hzperpix_f2) - gp.bottom_2D;
  				}
  				catch (Exception ex)
  				{
					 MessageBox.Show(String.Format("drawF2On2D_rotated: x conversion error \n{0}", ex.Message), 
					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}
  				// Trace intensity grows rightward from left_2D + yoffset.
  				y = (int)(gp.f2_trace[x]*gp.f2_trace_scale) + gp.left_2D + yoffset;
				if (y > gp.dxsize - 100) y = gp.dxsize - 100;
				if (y < gp.xsize_2D + gp.left_2D + 2) y = gp.xsize_2D + gp.left_2D + 2;
  				if (left != old_left || Math.Abs(y - old_y) > 4)
  				{
					if (jj < MAX_DISP_BUFF)
					{
  						xa[jj] = left;
						ya[jj] = y;
						jj++;
						old_left = left;
						old_y = y;
  					}
  				}		
			}
 			// X is taken from y and Y from left.
 			Point[] pp = new Point[jj];
			for (int i = 0; i < jj; i++)
			{
				pp[i].X = ya[i];
				pp[i].Y = xa[i];
			}

			if (pp.Length > 2)
				gr.DrawLines(pen, pp);

			pen.Dispose();
		}

//=============================================================================================
		public static void drawF1On2D (Graphics gr, int yoffset, global_par gp)
		{
			// Draws the F1 edge trace vertically in the right margin, with indirect frequency up
			// the screen and intensity to the right.
			int j, k, left, y;

			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;

			// Vertical indirect scale matching the image rows.
			double hzperpix_f1 = (gp.freq1_indirect - gp.freq2_indirect)/(gp.ysize_2D - 1);
			try
			{
 				j = Convert.ToInt32((gp.offset_f1_trace - gp.freq1_indirect)/gp.hzperpt_f1_trace);
				k = Convert.ToInt32((gp.offset_f1_trace - gp.freq2_indirect)/gp.hzperpt_f1_trace);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("drawF1On2D: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

			// clip ends
			if (j < 0) j = 0;
			if (k >= gp.size_f1_trace) k = gp.size_f1_trace;

			// setup pens etc
			Pen pen = new Pen(gp.spect_colour);
			
			// setup start point
			y = (int)(gp.f1_trace[j]*gp.f1_trace_scale) + gp.left_2D + yoffset;
			// left is the screen y of the first point, at the bottom edge of the plot.
			left = gp.dysize - gp.bottom_2D;
			if (y > gp.dxsize - 100) y = gp.dxsize - 100;
			if (y < gp.xsize_2D + gp.left_2D) y = gp.xsize_2D + gp.left_2D;	

			int old_left = left;
			int old_y = y;
			
			for (int x = j; x < k; x++)
			{
				try
				{
					// Indirect frequency is measured up from the bottom edge, matching the image
					// rows.
					left = gp.dysize - Convert.ToInt32((gp.freq1_indirect - 
						gp.offset_f1_trace + x*gp.hzperpt_f1_trace)/hzperpix_f1) - gp.bottom_2D;
  				}
  				catch (Exception ex)
  				{
					 MessageBox.Show(String.Format("drawF1On2D: x conversion error \n{0}", ex.Message), 
					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}

  				// Clamped between the plot's right edge plus 2 px and 100 px from the window edge.
  				y = (int)(gp.f1_trace[x]*gp.f1_trace_scale) + gp.left_2D + yoffset;
				if (y > gp.dxsize - 100) y = gp.dxsize - 100;
				if (y < gp.xsize_2D + gp.left_2D + 2) y = gp.xsize_2D + gp.left_2D + 2;
  				if (left != old_left || Math.Abs(y - old_y) > 4)
  				{
					if (jj < MAX_DISP_BUFF)
					{
						xa[jj] = left;
						ya[jj] = y;
						jj++;
						old_left = left;
						old_y = y;
					}
  				}		
			}
 			// ya gives X and xa gives Y.
 			Point[] pp = new Point[jj];
			for (int q1 = 0; q1 < jj; q1++)
			{
				pp[q1].X = ya[q1];
				pp[q1].Y = xa[q1];
			}

			if (pp.Length > 2)
				gr.DrawLines(pen, pp);
			pen.Dispose();
		}

	
		public static void drawF1On2D_rotated (Graphics gr, int yoffset, global_par gp)
		{
			// F1 trace for the rotated view, drawn horizontally in the top margin across the
			// panel.
			int j, k, left, y;

			int[] xa = new int[MAX_DISP_BUFF];
			int[] ya = new int[MAX_DISP_BUFF];
			int jj = 0;

			// Horizontal indirect scale, matching the rotated image columns.
			double hzperpix_f1 = (gp.freq1_indirect - gp.freq2_indirect)/(gp.xsize_2D - 1);
			try
			{
 				j = Convert.ToInt32((gp.offset_f1_trace - gp.freq1_indirect)/gp.hzperpt_f1_trace);
				k = Convert.ToInt32((gp.offset_f1_trace - gp.freq2_indirect)/gp.hzperpt_f1_trace);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("drawF1On2D_rotated: point conversion error \n{0}", ex.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

			// clip ends
			if (j < 0) j = 0;
			if (k >= gp.size_f1_trace) k = gp.size_f1_trace;

			// setup pens etc
			Pen pen = new Pen(gp.spect_colour);

			// setup start point
			y = gp.dysize - (int)(gp.f1_trace[j]*gp.f1_trace_scale) - gp.bottom_2D - yoffset;
			if (y > gp.ysize_2D - gp.bottom_2D - 2) y = gp.ysize_2D - gp.bottom_2D - 2;
			if (y < 24) y = 24;
			// The first point starts at the left margin.
			left = gp.left_2D;

			int old_left = left;
			int old_y = y;
			
			for (int x = j; x < k; x++)
			{
				try
				{
					left = gp.left_2D + Convert.ToInt32((gp.freq1_indirect - 
						gp.offset_f1_trace + x*gp.hzperpt_f1_trace)/hzperpix_f1);
  				}
  				catch (Exception ex)
  				{
					 MessageBox.Show(String.Format("drawF1On2D_rotated: x conversion error \n{0}", ex.Message), 
					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
  				}
				// Kept between y 24 and 2 px above the plot.
				y = gp.dysize - (int)(gp.f1_trace[x]*gp.f1_trace_scale) - gp.bottom_2D - yoffset;
				if (y > gp.top_2D - 2) y = gp.top_2D - 2;
				if (y < 24) y = 24;
  				// Uses a 2 px vertical threshold, tighter than the other traces.
  				if (left != old_left || Math.Abs(y - old_y) > 2)
  				{
					if (jj < MAX_DISP_BUFF)
					{
  						xa[jj] = left;
						ya[jj] = y;
						jj++;
						old_left = left;
						old_y = y;
					}
  				}		
			}
 			Point[] pp = new Point[jj];
			for (int i = 0; i < jj; i++)
			{
				pp[i].X = xa[i];
				pp[i].Y = ya[i];
			}

			if (pp.Length > 2)
				gr.DrawLines(pen, pp);
			pen.Dispose();
		}




//=============================================================================================
		static void draw_2D_integ (Graphics gr, global_par gp, data_par q, data_par q_ind)
		{
			// Draws each integral region as a rectangle with its number, scaled value and label
			// below it. Bounds are stored as direct and indirect point indices.
			int x, y, j, k;
			double hzperpix_f2, hzperpix_f1;
			
			// Despite the names, these are pixels per point on each axis, used to turn point
			// indices into pixels.
			hzperpix_f2 = q.hzperpt/gp.hzperpix;
			hzperpix_f1 = q_ind.hzperpt/gp.hzperpix_f1;
			try
			{
 				// j and k are the pixel offsets of point 0 from the window's first frequency on
 				// each axis.
 				j = Convert.ToInt32((q.offset - gp.freq1)/gp.hzperpix);
 				k = Convert.ToInt32((q_ind.offset - gp.freq1_indirect)/gp.hzperpix_f1);
			}
			catch (Exception ex)
			{
 				 MessageBox.Show(String.Format("draw_2D_integrals: offset conversion error \n{0}", 
 				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				return;
  			}
			Pen pen = new Pen(gp.integ_colour);
			SolidBrush brush = new SolidBrush(gp.integ_colour);
			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			for (int j1 = 0; j1 < gp.n_integrals; j1++)
			{
				string ch;
				// Entries whose start is -1e40 or lower are skipped as unused.
				if (gp.integrals[j1].start > -1e40)
				{
					try
					{
 						// x is the pixel of point1, shifted so point 0 lies j px left of the
 						// margin.
 						x = Convert.ToInt32((gp.integrals[j1].point1)*hzperpix_f2 
  							+ (gp.left_2D - j));
 						y = Convert.ToInt32(gp.dysize - gp.bottom_2D - gp.integrals[j1].point1_f1*hzperpix_f1 + k);

 						// w and z are the box size in pixels from the index differences.
 						int w = Convert.ToInt32((gp.integrals[j1].point2 - 
							gp.integrals[j1].point1)*hzperpix_f2);
 						int z = Convert.ToInt32((gp.integrals[j1].point2_f1 - 
							gp.integrals[j1].point1_f1)*hzperpix_f1);
						
						// The box's top edge is z pixels above point1's y.
						gr.DrawRectangle(pen, x, y - z, w, z);
					
						// The text is placed at the smaller direct and indirect bounds, 5 px below
						// the lower edge.
						if (gp.integrals[j1].point1 < gp.integrals[j1].point2)
 							x = Convert.ToInt32((gp.integrals[j1].point1)*hzperpix_f2 
  								+ (gp.left_2D - j));
  						else
 							x = Convert.ToInt32((gp.integrals[j1].point2)*hzperpix_f2 
  								+ (gp.left_2D - j));
  						
  						if (gp.integrals[j1].point1_f1 < gp.integrals[j1].point2_f1)
 							y = Convert.ToInt32(gp.dysize - gp.bottom_2D - gp.integrals[j1].point1_f1*hzperpix_f1 + k + 5);
  						else
 							y = Convert.ToInt32(gp.dysize - gp.bottom_2D - gp.integrals[j1].point2_f1*hzperpix_f1 + k + 5);
  					}
  					catch (Exception ex)
					{
  						 MessageBox.Show(String.Format("draw_2D_integ: x, y conversion error \n{0}", ex.Message), 
  						 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  						return;
  					}
  					
  					// Number, value with 3 decimals and label are stacked 15 px apart.
  					ch = String.Format("{0}", j1 + 1);
  					gr.DrawString(ch, f, brush, x, y);
  					ch = String.Format(SW_main.num_format, "{0:F3}", gp.integrals[j1].scaled);
 					gr.DrawString(ch, f, brush, x, y + 15);
					gr.DrawString(gp.integrals[j1].label, f, brush, x, y + 30);
				}
			}
			pen.Dispose();
			f.Dispose();
			brush.Dispose();
		}

		static void draw_2D_peaks (Graphics gr, global_par gp, data_par q, data_par q_ind)
		{
			// Draws a 20 px cross and label for each peak inside the plot, and boxes the active
			// peak.
			int x, y;

			Pen pen = new Pen(gp.integ_colour);
 			Font f = new Font("Verdana", SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush brush = new SolidBrush(gp.integ_colour);
			
			for (int j = 0; j < gp.n_peaks; j++)
			{
				// Peaks with frequency -1e9 or lower are skipped as unused.
				if (gp.peaks[j].freq > -1e9)
				{
					try
					{
 						// Position from frequency: (freq1 - freq) / hzperpix right of the margin,
 						// and indirect frequency up from the bottom edge.
 						x = Convert.ToInt32((gp.freq1 - gp.peaks[j].freq)/gp.hzperpix) 
  							+ gp.left_2D;
 						y = gp.dysize - gp.bottom_2D - 
  							Convert.ToInt32((gp.freq1_indirect - gp.peaks[j].freq_f1)/gp.hzperpix_f1);
  					}
  					catch (Exception ex)
					{
  						 MessageBox.Show(String.Format("draw_2D_peaks: x,y conversion error \n{0}", 
  						 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  						return;
  					}
  					// Drawn only strictly inside the margins, so peaks outside the window are left
  					// out.
  					if (x > gp.left_2D && x < gp.dxsize - gp.left_2D &&
  						y > gp.top_2D && y < gp.dysize - gp.bottom_2D)
  					{
						gr.DrawLine(pen, x - 10, y, x + 10, y);
						gr.DrawLine(pen, x, y - 10, x, y + 10);
						gr.DrawString(gp.peaks[j].label, f, brush, x - 10, y + 10);
						// The active peak also gets a 20 px square.
						if (j == gp.active_peak)
							gr.DrawRectangle(pen, x - 10, y - 10, 20, 20);
					}
				}
			}
			pen.Dispose();
			f.Dispose();
			brush.Dispose();
		}


//=============================================================================================
		static void draw_2D_image (Graphics gr, global_par gp, ovl_2D ovl, 
			int xsize_2D, int ysize_2D, int x_offset)
		{
			// Overlay version of draw_2D_image. It reads data and levels from ovl with its own
			// offsets and sizes, takes panel sizes as arguments and caches into ovl_pix and
			// ovl.pix_count. Pixel positions still use gp's Hz-per-pixel scales.
			if (ovl.rows_real == null)
				return;
				
			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;
			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!ovl.new_2D_view)
			{
				// Replays the overlay cache exactly as the main one is replayed.
				old_j = ovl_pix[0].y;
				for (int q1 = 0; q1 < ovl.pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (ovl_pix[q1].l == 1 && ovl_pix[q1].k == 1 && 
						Math.Abs(ovl_pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);
						gr.DrawLine(back_pen, ovl_pix[q1].x, ovl_pix[q1].y, ovl_pix[q1].x + 1, ovl_pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							ovl_pix[q1].x - ovl_pix[q1].l, ovl_pix[q1].y - ovl_pix[q1].k,
							2*ovl_pix[q1].l, 2*ovl_pix[q1].k);						
					}
					old_j = ovl_pix[q1].y;
				}
 				return;			
			}
			
			// figure out the offset from zero point
			try
			{
				// Overlay indices come from its own direct and indirect offsets and spacing,
				// against gp's shared frequency window.
				a_min = Convert.ToInt32((ovl.offset - gp.freq1)/ovl.hzperpt);
				a_max = Convert.ToInt32((ovl.offset - gp.freq2)/ovl.hzperpt);
				d_min = Convert.ToInt32((ovl.offset_f1 - gp.freq1_indirect)/ovl.hzperpt_f1);
				d_max = Convert.ToInt32((ovl.offset_f1 - gp.freq2_indirect)/ovl.hzperpt_f1);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("{0} \n draw_2D_image(): conversion error", ex.Message), 
  				 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

  			// check ranges
			if (a_max >= ovl.size) a_max = ovl.size - 1;
			// Clamped to the overlay's own sizes.
			if (a_min < 0 || a_min >= ovl.size) a_min = 0;
			if (d_max >= ovl.size_f1) d_max = ovl.size_f1 - 1;
			if (d_min < 0 || d_min >= ovl.size_f1) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// Half-sizes come from the panel size arguments, not gp.
				pixel_m = Convert.ToInt32((double)(ysize_2D)/(d_max - d_min));
				pixel_l = Convert.ToInt32((double)(xsize_2D)/(a_max - a_min));	
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("{0} \n draw_2D_image(): conversion error", 
  				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				util.log_error("draw_2D_image(): conversion error " + ex.Message);
				return;
  			}
			if (pixel_m == 0) pixel_m = 1;
			if (pixel_l == 0) pixel_l = 1;

			for (int q2 = 0; q2 < ovl.pix_count && q2 < MAX_PIXELS; q2++)
			{
				ovl_pix[q2].blue = gp.back_colour.B;
				ovl_pix[q2].red = gp.back_colour.R;
				ovl_pix[q2].green = gp.back_colour.G;
				ovl_pix[q2].x = 0;
				ovl_pix[q2].y = 0;
				ovl_pix[q2].k = 0;
				ovl_pix[q2].l = 0;
			}
			ovl.pix_count = 0;
			
			// draw points from array (between ranges)
			for (int q1 = d_min; q1 < d_max; q1++)
			{
				for (int l = a_min; l < a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1 - ovl.offset + 
							l*ovl.hzperpt)/gp.hzperpix) + gp.left_2D + x_offset;
						y = gp.dysize - gp.bottom_2D -
							Convert.ToInt32((gp.freq1_indirect - ovl.offset_f1 + 
							q1*ovl.hzperpt_f1)/gp.hzperpix_f1);				
					}
 					catch (Exception ex)
 					{
  						 MessageBox.Show(String.Format("draw_2d_image: x, y conversion error \n{0}", ex.Message), 
  						 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
  					}
  					// This calc_level overload takes the overlay's levels and the shared level
  					// count.
  					j = util_2D.calc_level(ovl.rows_real[q1, l], ovl, gp.n_levels);
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					if (pixel_m == 1 && pixel_l == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (ovl.rows_real[q1,l] > 0)
								{
									back_pen.Color = Color.FromArgb(ovl.pos_level[j].red, 
									  ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!ovl.pos_only)
								{
									back_pen.Color = Color.FromArgb(ovl.neg_level[j].red, 
										ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (ovl.rows_real[q1, l] > 0)
								{
									back_brush.Color = Color.FromArgb(ovl.pos_level[j].red, 
									   ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!ovl.pos_only)
								{
									back_brush.Color = Color.FromArgb(ovl.neg_level[j].red, 
									   ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);									
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (ovl.pix_count < MAX_PIXELS)
							{
								ovl_pix[ovl.pix_count].x = x;
								ovl_pix[ovl.pix_count].y = y;
								ovl_pix[ovl.pix_count].l = pixel_l;
								ovl_pix[ovl.pix_count].k = pixel_m;
								if (ovl.rows_real[q1, l] >= 0)
								{
									ovl_pix[ovl.pix_count].red = ovl.pos_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.pos_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.pos_level[j].green;
									ovl.pix_count++;
								}
								else if (ovl.rows_real[q1, l] <= 0 && !ovl.pos_only)
								{
									ovl_pix[ovl.pix_count].red = ovl.neg_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.neg_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.neg_level[j].green;
									ovl.pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			// The overlay flag is cleared before the full-buffer warning.
			ovl.new_2D_view = false;
			if (ovl.pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (1)\nRaise the floor!");
				
			back_pen.Dispose();
			back_brush.Dispose();
		}


		static void draw_2D_image_rotated (Graphics gr, global_par gp, ovl_2D ovl,
			int xsize_2D, int ysize_2D, int x_offset)
		{
			// Rotated overlay image: indirect to x and direct to y, with half-sizes swapped in the
			// overlay cache to match the rotated replay.
			if (ovl.rows_real == null)
				return;

			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;
			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!ovl.new_2D_view)
			{
				old_j = ovl_pix[0].y;
				for (int q1 = 0; q1 < ovl.pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (ovl_pix[q1].l == 1 && ovl_pix[q1].k == 1 && 
						Math.Abs(ovl_pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);
						gr.DrawLine(back_pen, ovl_pix[q1].x, ovl_pix[q1].y, ovl_pix[q1].x + 1, ovl_pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							ovl_pix[q1].x - ovl_pix[q1].k, ovl_pix[q1].y - ovl_pix[q1].l,
							2*ovl_pix[q1].k, 2*ovl_pix[q1].l);						
					}
					old_j = ovl_pix[q1].y;
				}
 				return;			
			}
			
			// figure out the offset from zero point
			try
			{
				// Index ranges follow the overlay's own axis parameters.
				a_min = Convert.ToInt32((ovl.offset - gp.freq1)/ovl.hzperpt);
				a_max = Convert.ToInt32((ovl.offset - gp.freq2)/ovl.hzperpt);
				d_min = Convert.ToInt32((ovl.offset_f1 - gp.freq1_indirect)/ovl.hzperpt_f1);
				d_max = Convert.ToInt32((ovl.offset_f1 - gp.freq2_indirect)/ovl.hzperpt_f1);
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("draw_2d_image_rotated: point conversion error \n{0}", 
  				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

  			// check ranges
			if (a_max >= ovl.size) a_max = ovl.size - 1;
			if (a_min < 0 || a_min >= ovl.size) a_min = 0;
			if (d_max >= ovl.size_f1) d_max = ovl.size_f1 - 1;
			if (d_min < 0 || d_min >= ovl.size_f1) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// Width over the indirect span and height over the direct span.
				pixel_l = Convert.ToInt32((double)(xsize_2D)/(d_max - d_min));
				pixel_m = Convert.ToInt32((double)(ysize_2D)/(a_max - a_min));	
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("draw_2d_image_rotated: k, l conversion error \n{0}",
  				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}
			if (pixel_l == 0) pixel_l = 1;
			if (pixel_m == 0) pixel_m = 1;

			for (int q2 = 0; q2 < ovl.pix_count && q2 < MAX_PIXELS; q2++)
			{
				ovl_pix[q2].blue = gp.back_colour.B;
				ovl_pix[q2].red = gp.back_colour.R;
				ovl_pix[q2].green = gp.back_colour.G;
				ovl_pix[q2].x = 0;
				ovl_pix[q2].y = 0;
				ovl_pix[q2].k = 0;
				ovl_pix[q2].l = 0;
			}
			ovl.pix_count = 0;
			
			// draw points from array (between ranges)
			for (int q1 = d_min; q1 < d_max; q1++)
			{
				for (int l = a_min; l < a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1_indirect - ovl.offset_f1 + 
							q1*ovl.hzperpt_f1)/gp.hzperpix_f1) + gp.left_2D + x_offset;
						// Direct frequency is measured up from the bottom edge.
						y = gp.dysize - gp.bottom_2D - 
							Convert.ToInt32((gp.freq1 - ovl.offset + 
							l*ovl.hzperpt)/gp.hzperpix);
					}
 					catch (Exception ex)
 					{
  						 MessageBox.Show(String.Format("draw_2d_image_rotated: x,y conversion error \n{0}",
  						 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  						util.log_error("draw_2d_image_rotated: x,y conversion error " + ex.Message);
						return;
  					}
  					j = util_2D.calc_level(ovl.rows_real[q1, l], ovl, gp.n_levels);
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					if (pixel_l == 1 && pixel_m == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (ovl.rows_real[q1,l] > 0)
								{
									back_pen.Color = Color.FromArgb(ovl.pos_level[j].red, 
									  ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!ovl.pos_only)
								{
									back_pen.Color = Color.FromArgb(ovl.neg_level[j].red, 
										ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (ovl.rows_real[q1, l] > 0)
								{
									back_brush.Color = Color.FromArgb(ovl.pos_level[j].red, 
									   ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!ovl.pos_only)
								{
									back_brush.Color = Color.FromArgb(ovl.neg_level[j].red, 
									   ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);									
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (ovl.pix_count < MAX_PIXELS)
							{
								ovl_pix[ovl.pix_count].x = x;
								ovl_pix[ovl.pix_count].y = y;
								// Stored swapped, as in the main rotated cache.
								ovl_pix[ovl.pix_count].l = pixel_m;
								ovl_pix[ovl.pix_count].k = pixel_l;
								if (ovl.rows_real[q1, l] >= 0)
								{
									ovl_pix[ovl.pix_count].red = ovl.pos_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.pos_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.pos_level[j].green;
									ovl.pix_count++;
								}
								else if (ovl.rows_real[q1, l] <= 0 && !ovl.pos_only)
								{
									ovl_pix[ovl.pix_count].red = ovl.neg_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.neg_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.neg_level[j].green;
									ovl.pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			if (ovl.pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (2)\nRaise the floor!");

			back_pen.Dispose();
			back_brush.Dispose();
			ovl.new_2D_view = false;
		}



		static void draw_2D_image_spline (Graphics gr, global_par gp, ovl_2D ovl,
			int xsize_2D, int ysize_2D, int x_offset)
		{
			// Overlay spline renderer: interpolates ovl.rows_real to half-point spacing and caches
			// into ovl_pix.
			if (ovl.rows_real == null)
				return;

			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;
			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!ovl.new_2D_view)
			{
				old_j = ovl_pix[0].y;
				for (int q1 = 0; q1 < ovl.pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (ovl_pix[q1].l == 1 && ovl_pix[q1].k == 1 && 
						Math.Abs(ovl_pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);
						gr.DrawLine(back_pen, ovl_pix[q1].x, ovl_pix[q1].y, ovl_pix[q1].x + 1, ovl_pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							ovl_pix[q1].x - ovl_pix[q1].l, ovl_pix[q1].y - ovl_pix[q1].k,
							2*ovl_pix[q1].l, 2*ovl_pix[q1].k);						
					}
					old_j = ovl_pix[q1].y;
				}
 				return;			
			}
			
			// Clears the previous overlay cache entries before the new range is found.
			for (int q2 = 0; q2 < ovl.pix_count; q2++)
			{
				ovl_pix[q2].blue = gp.back_colour.B;
				ovl_pix[q2].red = gp.back_colour.R;
				ovl_pix[q2].green = gp.back_colour.G;
				ovl_pix[q2].x = 0;
				ovl_pix[q2].y = 0;
				ovl_pix[q2].k = 0;
				ovl_pix[q2].l = 0;
			}
			ovl.pix_count = 0;
			// figure out the offset from zero point --- one point margin to avoid overranging
			try
			{
				// A one-point margin on each side, before clamping to the overlay sizes.
				a_min = Convert.ToInt32((ovl.offset - gp.freq1)/ovl.hzperpt) - 1;
				a_max = Convert.ToInt32((ovl.offset - gp.freq2)/ovl.hzperpt) + 1;
				d_min = Convert.ToInt32((ovl.offset_f1 - gp.freq1_indirect)/ovl.hzperpt_f1) - 1;
				d_max = Convert.ToInt32((ovl.offset_f1 - gp.freq2_indirect)/ovl.hzperpt_f1) + 1;
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("draw_2d_image_spline: point conversion error \n{0}", 
  				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				util.log_error("draw_2d_image_spline: point conversion error " + ex.Message);
				return;
  			}

  			// check ranges
			if (a_max >= ovl.size) a_max = ovl.size - 1;
			if (a_min < 0 || a_min >= ovl.size) a_min = 0;
			if (d_max >= ovl.size_f1) d_max = ovl.size_f1 - 1;
			if (d_min < 0 || d_min >= ovl.size_f1) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// Here pixel_m is half the width over the indirect span and pixel_l half the
				// height over the direct span, while cells use pixel_l horizontally and pixel_m
				// vertically.
				pixel_m = Convert.ToInt32(0.5*xsize_2D/(d_max - d_min));
				pixel_l = Convert.ToInt32(0.5*ysize_2D/(a_max - a_min));	
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("draw_2d_image_spline: k, l conversion error \n{0}", 
  				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  				util.log_error("draw_2d_image_spline: k, l conversion error " + ex.Message);
				return;
  			}
			if (pixel_m == 0) pixel_m = 1;
			if (pixel_l == 0) pixel_l = 1;

			// interpolate points into array
			float[,] db_array = new float[2*(d_max - d_min + 1), 2*(a_max - a_min + 1)];
			// The grid layout and indexing match the main spline renderer.
			contour.interpolate_2D(ovl.rows_real, db_array, a_min, a_max, d_min, d_max);

			// copy onto display
			for (int q1 = 2*d_min; q1 < 2*d_max; q1++)
			{		
				for (int l = 2*a_min; l < 2*a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1 - ovl.offset + 
							l*ovl.hzperpt/2)/gp.hzperpix) 
							+ gp.left_2D + x_offset;
						y = gp.dysize - gp.bottom_2D -
							Convert.ToInt32((gp.freq1_indirect - ovl.offset_f1 + 
							q1*ovl.hzperpt_f1/2)/gp.hzperpix_f1);				
					}
 					catch (Exception ex)
 					{
  						 MessageBox.Show(String.Format("draw_2d_image_spline: x, y conversion error \n{0}", ex.Message),
  						 	  "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  						util.log_error("draw_2d_image_spline: x, y conversion error " + ex.Message);
						return;
  					}
  					// Interpolated values are levelled with the overlay's own tables.
  					j = util_2D.calc_level(db_array[q1 - 2*d_min, l - 2*a_min], ovl, gp.n_levels);
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					if (pixel_m == 1 && pixel_l == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_pen.Color = Color.FromArgb(ovl.pos_level[j].red, 
									  ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!ovl.pos_only)
								{
									back_pen.Color = Color.FromArgb(ovl.neg_level[j].red, 
										ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_brush.Color = Color.FromArgb(ovl.pos_level[j].red, 
									    ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!ovl.pos_only)
								{
									back_brush.Color = Color.FromArgb(ovl.neg_level[j].red, 
									    ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);									
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (ovl.pix_count < MAX_PIXELS)
							{
								ovl_pix[ovl.pix_count].x = x;
								ovl_pix[ovl.pix_count].y = y;
								ovl_pix[ovl.pix_count].l = pixel_l;
								ovl_pix[ovl.pix_count].k = pixel_m;
								if (db_array[q1 - 2*d_min, l - 2*a_min] >= 0)
								{
									ovl_pix[ovl.pix_count].red = ovl.pos_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.pos_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.pos_level[j].green;
									ovl.pix_count++;
								}
								else if (db_array[q1 - 2*d_min, l - 2*a_min] <= 0 && !ovl.pos_only)
								{
									ovl_pix[ovl.pix_count].red = ovl.neg_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.neg_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.neg_level[j].green;
									ovl.pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			if (ovl.pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (3)\nRaise the floor!");
				
			back_pen.Dispose();
			back_brush.Dispose();
			ovl.new_2D_view = false;
		}


		static void draw_2D_image_spline_rotated (Graphics gr, global_par gp, ovl_2D ovl,
			int xsize_2D, int ysize_2D, int x_offset)
		{
			// Rotated overlay spline: indirect half-points to x and direct half-points to y,
			// cached swapped into ovl_pix.
			if (ovl.rows_real == null)
				return;

			int x, y, ysize, j, k, pixel_l, pixel_m, old_j;
			int a_min, a_max, d_min, d_max;
			Pen back_pen = new Pen(gp.back_colour);
			SolidBrush back_brush = new SolidBrush(gp.back_colour);

			// re-draw from pixel buffer
			if (!ovl.new_2D_view)
			{
				old_j = ovl_pix[0].y;
				for (int q1 = 0; q1 < ovl.pix_count && q1 < MAX_PIXELS; q1++)
				{
					if (ovl_pix[q1].l == 1 && ovl_pix[q1].k == 1 && 
						Math.Abs(ovl_pix[q1].y - old_j) == 1)
					{
						back_pen.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);
						gr.DrawLine(back_pen, ovl_pix[q1].x, ovl_pix[q1].y, ovl_pix[q1].x + 1, ovl_pix[q1].y);
					}
					else
					{
						back_brush.Color = Color.FromArgb(ovl_pix[q1].red, ovl_pix[q1].green, ovl_pix[q1].blue);	
						gr.FillRectangle(back_brush, 
							ovl_pix[q1].x - ovl_pix[q1].k, ovl_pix[q1].y - ovl_pix[q1].l,
							2*ovl_pix[q1].k, 2*ovl_pix[q1].l);						
					}
					old_j = ovl_pix[q1].y;
				}
 				return;			
			}
			// Resets old overlay cache entries before computing the new range.
			for (int q2 = 0; q2 < ovl.pix_count; q2++)
			{
				ovl_pix[q2].blue = gp.back_colour.B;
				ovl_pix[q2].red = gp.back_colour.R;
				ovl_pix[q2].green = gp.back_colour.G;
				ovl_pix[q2].x = 0;
				ovl_pix[q2].y = 0;
				ovl_pix[q2].k = 0;
				ovl_pix[q2].l = 0;
			}
			ovl.pix_count = 0;
			// figure out the offset from zero point --- one point margin to avoid overranging
			try
			{
				a_min = Convert.ToInt32((ovl.offset - gp.freq1)/ovl.hzperpt) - 1;
				a_max = Convert.ToInt32((ovl.offset - gp.freq2)/ovl.hzperpt) + 1;
				d_min = Convert.ToInt32((ovl.offset_f1 - gp.freq1_indirect)/ovl.hzperpt_f1) - 1;
				d_max = Convert.ToInt32((ovl.offset_f1 - gp.freq2_indirect)/ovl.hzperpt_f1) + 1;
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("{0} \n draw_2D_image_spline(): conversion error", ex.Message), 
  				 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}

  			// check ranges
			if (a_max >= ovl.size) a_max = ovl.size - 1;
			if (a_min < 0 || a_min >= ovl.size) a_min = 0;
			if (d_max >= ovl.size_f1) d_max = ovl.size_f1 - 1;
			if (d_min < 0 || d_min >= ovl.size_f1) d_min = 0;

  			// zero base points
			old_j = gp.left_2D + x_offset;
			ysize = gp.dysize - gp.bottom_2D;
			k = 0;

			// pixels per point
			try
			{
				// Half of the width over the indirect span and half of the height over the direct
				// span.
				pixel_l = Convert.ToInt32(0.5*xsize_2D/(d_max - d_min));
				pixel_m = Convert.ToInt32(0.5*ysize_2D/(a_max - a_min));	
			}
			catch (Exception ex)
			{
  				 MessageBox.Show(String.Format("{0} \n draw_2D_image_spline(): conversion error", ex.Message), 
  				 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
  			}
			if (pixel_l == 0) pixel_l = 1;
			if (pixel_m == 0) pixel_m = 1;

			// interpolate points into array
			float[,] db_array = new float[2*(d_max - d_min + 1), 2*(a_max - a_min + 1)];
			// Interpolates the overlay data into the doubled grid.
			contour.interpolate_2D(ovl.rows_real, db_array, a_min, a_max, d_min, d_max);

			// copy onto display
			for (int q1 = 2*d_min; q1 < 2*d_max; q1++)
			{		
				for (int l = 2*a_min; l < 2*a_max; l++)
				{
					try
					{
						// get the point
						x = Convert.ToInt32((gp.freq1_indirect - ovl.offset_f1 + 
							q1*ovl.hzperpt_f1/2)/gp.hzperpix_f1) + gp.left_2D + x_offset;
						// Direct half-points are measured up from the bottom edge.
						y = gp.dysize - gp.bottom_2D - 
							Convert.ToInt32((gp.freq1 - ovl.offset + 
							l*ovl.hzperpt/2)/gp.hzperpix);
					}
 					catch (Exception ex)
 					{
  						 MessageBox.Show(String.Format("draw_2d_image_spline_rotated: x, y conversion error \n{0}",
  						 	  ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
  					}
  					j = util_2D.calc_level(db_array[q1 - 2*d_min, l - 2*a_min], ovl, gp.n_levels);
  					if (x != old_j || y != ysize || j > k)
  					{
						if (j != -1)
						{
		  					if (pixel_l == 1 && pixel_m == 1 && Math.Abs(y - ysize) == 1)
  							{		
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_pen.Color = Color.FromArgb(ovl.pos_level[j].red, 
									  ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);
								}
								else if (!ovl.pos_only)
								{
									back_pen.Color = Color.FromArgb(ovl.neg_level[j].red, 
										ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.DrawLine(back_pen, x, y, x + 1, y);									
								}
							}
							else
							{							
								if (db_array[q1 - 2*d_min, l - 2*a_min] > 0)
								{
									back_brush.Color = Color.FromArgb(ovl.pos_level[j].red, 
									   ovl.pos_level[j].green, ovl.pos_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);
								}
								else if (!ovl.pos_only)
								{
									back_brush.Color = Color.FromArgb(ovl.neg_level[j].red, 
									   ovl.neg_level[j].green, ovl.neg_level[j].blue);
									gr.FillRectangle(back_brush, x - pixel_l, y - pixel_m, 
										2*pixel_l, 2*pixel_m);									
								}
							}
							old_j = x;
							ysize = y;
							k = j;
							if (ovl.pix_count < MAX_PIXELS)
							{
								ovl_pix[ovl.pix_count].x = x;
								ovl_pix[ovl.pix_count].y = y;
								ovl_pix[ovl.pix_count].l = pixel_m;
								ovl_pix[ovl.pix_count].k = pixel_l;
								if (db_array[q1 - 2*d_min, l - 2*a_min] >= 0)
								{
									ovl_pix[ovl.pix_count].red = ovl.pos_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.pos_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.pos_level[j].green;
									ovl.pix_count++;
								}
								else if (db_array[q1 - 2*d_min, l - 2*a_min] <= 0 && !ovl.pos_only)
								{
									ovl_pix[ovl.pix_count].red = ovl.neg_level[j].red;
									ovl_pix[ovl.pix_count].blue = ovl.neg_level[j].blue;
									ovl_pix[ovl.pix_count].green = ovl.neg_level[j].green;
									ovl.pix_count++;
								}
							}
							else
								break;
						}
					}
				}
			}
			if (ovl.pix_count >= MAX_PIXELS)
				MessageBox.Show("Display buffer exceeded (4)\nRaise the floor!");
				
			back_pen.Dispose();
			back_brush.Dispose();
			ovl.new_2D_view = false;
		}
		
//=============================================================================================
		public static void draw_2D_contour (Graphics gr, global_par gp, ovl_2D ovl, int x_offset)
		{
			// Draws the overlay's contour segments in the unrotated layout, recomputing them with
			// contour.do_contours(ovl, gp) only for a new overlay view.
			int x1, y1, x2, y2, x_base, y_base;
			double pixel_l, pixel_m;
			
			Pen pen = new Pen(Color.Black);
			
			// points to pixels
			try
			{
 				// x_base is the pixel x of overlay direct point 0, shifted into the second panel
 				// by x_offset.
 				x_base = gp.left_2D - 
					Convert.ToInt32((ovl.offset - gp.freq1)/gp.hzperpix) + x_offset;
 				y1 = Convert.ToInt32((ovl.offset_f1 - gp.freq1_indirect)/gp.hzperpix_f1);
			}
			catch (Exception ex)
			{
   				 MessageBox.Show(String.Format("draw_2d_contour: offset conversion error \n{0}",
   				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
   				 util.log_error("draw_2d_contour: offset conversion error " + ex.Message);
  				return;
  			}
  			// Pixels per overlay point on each axis, using the shared Hz-per-pixel scales.
  			pixel_l = ovl.hzperpt/gp.hzperpix;
  			pixel_m = ovl.hzperpt_f1/gp.hzperpix_f1;
			// y_base is the pixel y of overlay indirect point 0.
			y_base = gp.dysize - gp.bottom_2D + y1;
			
			// do contours for a new view
			if (ovl.new_2D_view)
				contour.do_contours(ovl, gp);
			
			// do +ve segments
			for (int j = 0; j < ovl.n_segments; j++)
			{
				// The overlay segments use the overlay's own colour tables.
				pen.Color = Color.FromArgb(ovl.pos_level[ovl.seg_pos[j].level].red, 
					ovl.pos_level[ovl.seg_pos[j].level].green, 
					ovl.pos_level[ovl.seg_pos[j].level].blue);
				try
				{
 					x1 = Convert.ToInt32(ovl.seg_pos[j].x1*pixel_l) + x_base;
  					y1 = y_base - Convert.ToInt32(ovl.seg_pos[j].y1*pixel_m);
  					x2 = Convert.ToInt32(ovl.seg_pos[j].x2*pixel_l) + x_base;
  					y2 = y_base - Convert.ToInt32(ovl.seg_pos[j].y2*pixel_m);
  				}
				catch (Exception ex)
				{
 					 MessageBox.Show(String.Format("draw_2d_contour: x, y conversion error \n{0}", 
 					 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
 					util.log_error("draw_2d_contour: x, y conversion error " + ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			// do -ve segments
			for (int j = 0; j < ovl.n_segments_neg; j++)
			{
				pen.Color = Color.FromArgb(ovl.neg_level[ovl.seg_neg[j].level].red, 
					ovl.neg_level[ovl.seg_neg[j].level].green, 
					ovl.neg_level[ovl.seg_neg[j].level].blue);
				try
				{
 					x1 = Convert.ToInt32(ovl.seg_neg[j].x1*pixel_l) + x_base;
  					y1 = y_base - Convert.ToInt32(ovl.seg_neg[j].y1*pixel_m);
  					x2 = Convert.ToInt32(ovl.seg_neg[j].x2*pixel_l) + x_base;
  					y2 = y_base - Convert.ToInt32(ovl.seg_neg[j].y2*pixel_m);
  				}
				catch (Exception ex)
				{
 					 MessageBox.Show(String.Format("draw_2D_contour (neg): x, y conversion error \n{0}", ex.Message), 
   					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
					 util.log_error("draw_2d_contour: x, y conversion error " + ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}

			pen.Dispose();
			ovl.new_2D_view = false;
		}


		public static void draw_2D_contour_rotated (Graphics gr, global_par gp, ovl_2D ovl, int x_offset)
		{
			// Rotated overlay contours: a segment's indirect coordinate becomes x and its direct
			// coordinate y.
			int x1, y1, x2, y2, x_base, y_base;
			double pixel_l, pixel_m;
			
			Pen pen = new Pen(Color.Black);
			
			// points to pixels
			try
			{
 				// x_base comes from the overlay's indirect offset and y1 from its direct offset.
 				x_base = gp.left_2D - 
					Convert.ToInt32((ovl.offset_f1 - gp.freq1_indirect)/gp.hzperpix_f1) + x_offset;
 				y1 = Convert.ToInt32((ovl.offset - gp.freq1)/gp.hzperpix);
			}
			catch (Exception ex)
			{
   				 MessageBox.Show(String.Format("draw_2D_contour_rotated: offset conversion error \n{0}", 
   				 	 ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
   				 util.log_error("draw_2D_contour_rotated: offset conversion error " + ex.Message);
  				return;
  			}
  			pixel_l = ovl.hzperpt/gp.hzperpix;
  			pixel_m = ovl.hzperpt_f1/gp.hzperpix_f1;
			y_base = gp.dysize - gp.bottom_2D + y1;
			
			// do contours for a new view
			if (ovl.new_2D_view)
				contour.do_contours(ovl, gp);
			
			// do +ve segments
			for (int j = 0; j < ovl.n_segments; j++)
			{
				pen.Color = Color.FromArgb(ovl.pos_level[ovl.seg_pos[j].level].red, 
					ovl.pos_level[ovl.seg_pos[j].level].green, 
					ovl.pos_level[ovl.seg_pos[j].level].blue);
				try
				{
 					// The segment's y, scaled by pixel_m, gives x; its x, scaled by pixel_l, is
 					// measured up from y_base.
 					x1 = Convert.ToInt32(ovl.seg_pos[j].y1*pixel_m) + x_base;
  					y1 = y_base - Convert.ToInt32(ovl.seg_pos[j].x1*pixel_l);
  					x2 = Convert.ToInt32(ovl.seg_pos[j].y2*pixel_m) + x_base;
  					y2 = y_base - Convert.ToInt32(ovl.seg_pos[j].x2*pixel_l);
  				}
				catch (Exception ex)
				{
 					 MessageBox.Show(String.Format("draw_2D_contour_rotated: x, y conversion error \n{0}", ex.Message), 
   					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
  					util.log_error("draw_2d_contour_rotated: x, y conversion error " + ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			// do -ve segments
			for (int j = 0; j < ovl.n_segments_neg; j++)
			{
				pen.Color = Color.FromArgb(ovl.neg_level[ovl.seg_neg[j].level].red, 
					ovl.neg_level[ovl.seg_neg[j].level].green, 
					ovl.neg_level[ovl.seg_neg[j].level].blue);
				try
				{
 					x1 = Convert.ToInt32(ovl.seg_neg[j].y1*pixel_m) + x_base;
  					y1 = y_base - Convert.ToInt32(ovl.seg_neg[j].x1*pixel_l);
  					x2 = Convert.ToInt32(ovl.seg_neg[j].y2*pixel_m) + x_base;
  					y2 = y_base - Convert.ToInt32(ovl.seg_neg[j].x2*pixel_l);
  				}
				catch (Exception ex)
				{
 					MessageBox.Show("draw_2D_contour_rotated (neg): x, y conversion error \n" + ex.Message, 
   					 	 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
   					util.log_error("draw_2d_contour_rotated: x, y conversion error " + ex.Message);
  					return;
  				}
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
			
			pen.Dispose();
			// The next call reuses the stored overlay segments.
			ovl.new_2D_view = false;		
		}
    }
}
