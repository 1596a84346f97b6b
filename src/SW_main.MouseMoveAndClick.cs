/*
 * Handles pointer movement and left-button release on the drawing panel for the 1D spectrum, FID
 * time-domain and 2D views. The move handlers turn the pointer position into a frequency or time
 * and a clamped data index, then draw readouts, crosshairs, baseline-drag lines or a ruler
 * straight onto gr. The click handlers step gp.cursor_flag through 0, 1 and 2, and record the
 * matching frequencies or times in gp. LeftMouseClick first ends a baseline drag, a drag zoom or
 * threshold picking, then dispatches on gp.display_mode, and last paints red cursor lines into
 * bitmap. All of them share mouse_down, move_expt, move_calc, mouse_down_x/y, cursor1/2_x/y and
 * the gp fields.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace SpinWorks
{
	public partial class SW_main : Form
	{
		/*================================================*/
		void MouseMove_1D(object sender, MouseEventArgs e, Brush br)
		{
			#region move and baseline

			// With no button held the handler shows hover readouts; the mouse_down branches
			// further down follow a drag that is in progress.
			if (!mouse_down)
			{
				if (gp.tracking_cursor)
				{
					gr.DrawLine(mouse_pen, e.X, 0, e.X, DrawingPanel.Height);
				}
				// A trace's baseline sits at screen y = dysize minus its offset. When the pointer
				// is within 10 px of it and that trace has data, the resize cursor hints that a
				// drag is possible, except in integral mode.
				if ((Math.Abs(e.Y - (gp.dysize - gp.expt_y_offset)) < 10 && gp.data_array != null) ||
				    (Math.Abs(e.Y - (gp.dysize - gp.calc_y_offset)) < 10 && gp.calc_array != null))
				{
					if (!gp.integ_mode)
					{
						DrawingPanel.Cursor = Cursors.SizeNS;
					}
					else
					{
						DrawingPanel.Cursor = Cursors.Default;
					}
				}
				else
				{
					DrawingPanel.Cursor = Cursors.Default;
				}

				#endregion

				int i;
				try
				{
					// The frequency under the pointer is freq1 - X*hzperpix, and its distance from
					// offset divided by hzperpt gives the point index. Example: offset 5000, freq1
					// 4000, hzperpix 2, X 100, hzperpt 0.5 gives (5000-3800)/0.5 = 2400. If
					// Convert throws (NaN or overflow), the move is abandoned.
					i = System.Convert.ToInt32((q.offset - (gp.freq1 - e.X * gp.hzperpix)) / q.hzperpt);
				}
				catch (Exception ex)
				{
					util.show_and_log("MouseMove: i conversion", ex.Message);
					return;
				}
				// Clamping to [0, SI-1] makes a pointer past either end of the spectrum read the
				// end point instead of indexing out of range.
				if (i < 0) i = 0;
				if (i >= q.SI) i = q.SI - 1;

				if (gp.data_array != null)
				{
					if (gp.display_mode == 0)
					{
						string s;
						// axis_unit 0 shows the shift in Hz; any other value divides by q.SF to
						// give ppm. Intensity is shown both relative to data_max and as the raw
						// value.
						if (gp.axis_unit == 0)
							s = String.Format(num_format, "shift = {0:F3} Hz   inten. = {1:F5}   abs. = {2:G4}",
								util.pt_to_freq(e.X, gp), gp.data_array[i] / gp.data_max, gp.data_array[i]);
						else
							s = String.Format(num_format, "shift = {0:F4} ppm   inten. = {1:F5}   abs. = {2:G4}",
								util.pt_to_freq(e.X, gp) / q.SF, gp.data_array[i] / gp.data_max, gp.data_array[i]);

						gr.DrawString(s, mouse_font, br, 2, 80);

						// With no cursor placed, the second row gives the absolute frequency: the
						// shift in Hz over 1e6 plus q.SF, which treats SF as MHz.
						if (gp.cursor_flag == 0)
						{
							gr.DrawString(String.Format(num_format, "frequency = {0:F7} MHz",
								util.pt_to_freq(e.X, gp) / 1.0E6 + q.SF), mouse_font, br, 2, 100);
						}
					}
					else if (gp.display_mode == 3) // FID
					{
						// There are dxsize pixels across the shown window t1..t2, so it has
						// dxsize-1 intervals. For example, t1 0, t2 0.999 and dxsize 1000 give
						// 0.001 s per pixel.
						double delta_t = (gp.t2 - gp.t1) / (gp.dxsize - 1);
						String s = String.Format(num_format, "Time = {0:F6} Sec.", gp.t1 + e.X * delta_t);
						gr.DrawString(s, mouse_font, br, 2, 80);
					}
				}

				// Once a first cursor exists, the second row shows the distance from it to the
				// pointer instead of the absolute frequency.
				if (gp.cursor_flag == 1)
				{
					if (gp.display_mode == 0)
					{
						String s = String.Format(num_format, "delta = {0:F3} Hz  (= {1:F4} ppm)",
							gp.new_freq1 - util.pt_to_freq(e.X, gp), (gp.new_freq1 - util.pt_to_freq(e.X, gp)) / q.SF);
						gr.DrawString(s, mouse_font, br, 2, 100);
					}
					else if (gp.display_mode == 3) // FID
					{
						double delta_t = (gp.t2 - gp.t1) / (gp.dxsize - 1);
						double delta_tt = gp.t1 + e.X * delta_t - gp.new_t1;
						String s;
						// The unit is chosen by size. Above 0.1 s it is shown in seconds; from 1
						// ms up to 0.1 s it is shown in ms, so 0.05 becomes 50.000 ms and 1/delta
						// 20.0 Hz. Anything else, including negative spans down to -0.1 s, is
						// shown in microseconds.
						if (Math.Abs(delta_tt) > 0.1)
						{
							s = String.Format(num_format, "delta = {0:F5} Sec.  1/delta = {1:F3} Hz",
								delta_tt, Math.Abs(1.0 / delta_tt));
						}
						else if (Math.Abs(delta_tt) <= 0.1 && delta_tt > 0.001)
						{
							s = String.Format(num_format, "delta = {0:F3} ms.  1/delta = {1:F1} Hz",
								1000 * delta_tt, Math.Abs(1.0 / delta_tt));
						}
						else
						{
							s = String.Format(num_format, "delta = {0:F2} us.  1/delta = {1:F1} Hz",
								1e6 * delta_tt, Math.Abs(1.0 / delta_tt));
						}
						gr.DrawString(s, mouse_font, br, 2, 100);
					}
				}
				else if (gp.cursor_flag == 2 && gp.display_mode == 0)
				{
					// With both cursors placed, the readout still measures from the first cursor
					// to the pointer.
					String s = String.Format(num_format, "delta = {0:F3} Hz  (= {1:F4} ppm)",
						gp.new_freq1 - util.pt_to_freq(e.X, gp), (gp.new_freq1 - util.pt_to_freq(e.X, gp)) / q.SF);
					gr.DrawString(s, mouse_font, br, 2, 100);
				}
			}

			#region move expt or calc
			else if (mouse_down && move_expt)
			{
				// While a baseline is being dragged, its offset becomes the pointer's distance
				// from the panel bottom, so the trace follows the pointer. LeftMouseClick ends the
				// drag and repaints.
				gp.expt_y_offset = gp.dysize - e.Y;
				gr.DrawLine(mouse_pen, 0, e.Y, gp.dxsize, e.Y);
			}
			else if (mouse_down && move_calc)
			{
				gp.calc_y_offset = gp.dysize - e.Y;
				gr.DrawLine(mouse_pen, 0, e.Y, gp.dxsize, e.Y);
			}
			else if (mouse_down && !move_calc && !move_expt)
			{
				// A plain drag draws a box from the press column to the pointer, along with the
				// frequency difference between the two; this previews a drag zoom.
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				gr.DrawLine(mouse_pen, mouse_down_x, 2, mouse_down_x, gp.dysize - gp.axis_offset - 2);
				gr.DrawLine(mouse_pen, e.X, 2, e.X, gp.dysize - gp.axis_offset - 2);
				gr.DrawLine(mouse_pen, e.X, gp.dysize - gp.axis_offset - 2, mouse_down_x, gp.dysize - gp.axis_offset - 2);
				gr.DrawLine(mouse_pen, e.X, 2, mouse_down_x, 2);

				String s = String.Format(num_format, "delta = {0:F3} Hz  (= {1:F4} ppm)",
					util.pt_to_freq(e.X, gp) - util.pt_to_freq(mouse_down_x, gp),
					(util.pt_to_freq(e.X, gp) - util.pt_to_freq(mouse_down_x, gp)) / q.SF);
				// The label is centred between the two edges, but its centre is never placed left
				// of 154 px.
				float x = (mouse_down_x + e.X) / 2f;
				if (x < 154) x = 154;
                gr.DrawString(s, mouse_font, br, x, 150, format);
                format.Dispose();
			}
			#endregion
		}

		/*================================================*/
		void MouseMove_2D(object sender, MouseEventArgs e, Brush br, data_par q_ind)
		{
			// The crosshair is drawn before the readouts, so the text is drawn over it.
			if (gp.tracking_cursor)
			{
				do_tracking_cursor(sender, e);
			}

			int ind, dir, ind2, dir2;
			ind2 = 0;
			dir2 = 0;

			// When rotated, the horizontal axis is indirect (F1), measured from left_2D, and the
			// vertical axis is direct (F2), measured up from the bottom margin. Unrotated swaps
			// them. ind is always the horizontal index and dir the vertical one.
			if (gp.rotate_2D) // rotated
			{
				try
				{
					// This uses the same pixel-to-point mapping as the 1D case, with x taken
					// relative to the plot's left edge and the indirect scale in place of the
					// direct one.
					ind = System.Convert.ToInt32((q_ind.offset - (gp.freq1_indirect - (e.X - gp.left_2D) * gp.hzperpix_f1)) / q_ind.hzperpt);
					if (ind < 0)
						ind = 0;
					if (ind >= q_ind.SI)
						ind = q_ind.SI - 1;

					dir = System.Convert.ToInt32((q.offset - (gp.freq1 - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix)) / q.hzperpt);
					if (dir < 0)
						dir = 0;
					if (dir >= q.SI)
						dir = q.SI - 1;
					// The overlaid second spectrum has its own offsets, spacing and sizes, so its
					// indices are computed and clamped separately against second_2D.
					if (gp.overlay_2D)
					{
						ind2 = System.Convert.ToInt32((second_2D.offset_f1 - (gp.freq1_indirect - (e.X - gp.left_2D) * gp.hzperpix_f1)) / second_2D.hzperpt_f1);
						if (ind2 < 0)
							ind2 = 0;
						if (ind2 >= second_2D.size_f1)
							ind2 = second_2D.size_f1 - 1;
						dir2 = System.Convert.ToInt32((second_2D.offset - (gp.freq1 - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix)) / second_2D.hzperpt);
						if (dir2 < 0)
							dir2 = 0;
						if (dir2 >= second_2D.size)
							dir2 = second_2D.size - 1;
					}
				}
				catch (Exception ex)
				{
					util.show_and_log("MouseMove: i,j conversion}", ex.Message);
					return;
				}
			}
			else // not rotated
			{
				try
				{
					ind = System.Convert.ToInt32((q.offset - (gp.freq1 - (e.X - gp.left_2D) * gp.hzperpix)) / q.hzperpt);
					if (ind < 0)
						ind = 0;
					if (ind >= q.SI)
						ind = q.SI - 1;

					dir = System.Convert.ToInt32((q_ind.offset - (gp.freq1_indirect - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix_f1)) / q_ind.hzperpt);
					if (dir < 0)
						dir = 0;
					if (dir >= q_ind.SI)
						dir = q_ind.SI - 1;
					if (gp.overlay_2D)
					{
						ind2 = System.Convert.ToInt32((second_2D.offset - (gp.freq1 - (e.X - gp.left_2D) * gp.hzperpix)) / second_2D.hzperpt);
						if (ind2 < 0)
							ind2 = 0;
						if (ind2 >= second_2D.size)
							ind2 = second_2D.size - 1;
						dir2 = System.Convert.ToInt32((second_2D.offset_f1 - (gp.freq1_indirect - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix_f1)) / second_2D.hzperpt_f1);
						if (dir2 < 0)
							dir2 = 0;
						if (dir2 >= second_2D.size_f1)
							dir2 = second_2D.size_f1 - 1;
					}
				}
				catch (Exception ex)
				{
					util.show_and_log("MouseMove: i,j conversion", ex.Message);
					return;
				}
			}

            // The traces use q_f2 when data_mode is 2 and mode_3D is 1; every other case uses
            // q_f1.
            if (q.data_mode == 2 && gp.mode_3D == 1)
            {
                DrawTraces(gr, ind, dir, q_f2);
            }
            else
            {
                DrawTraces(gr, ind, dir, q_f1);
            }

            // s1 stays empty when there is no overlay, so the second DrawString draws nothing.
            String s, s1="";
			if (gp.rotate_2D)
			{
				// When rotated, rows_real is read as [ind, dir]; unrotated, it is read as [dir,
				// ind]. Either way the first index is the F1 row and the second the F2 point.
				// Intensity is shown divided by 1000.
				if (gp.axis_unit == 0)
					s = String.Format(num_format, "F1 (Hz) = {0:F3}   F2 (Hz) = {1:F3}   inten. = {2:F3}    index: F1 = {3} F2 = {4}",
						gp.freq1_indirect - (e.X - gp.left_2D) * gp.hzperpix_f1,
						gp.freq1 - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix, (gp.rows_real[ind, dir]) / 1.0E3, ind, dir);
				else
					s = String.Format(num_format, "F1 (ppm) = {0:F4}   F2 (ppm) = {1:F4}  inten. = {2:F3}  index: F1 = {3}  F2 = {4}",
						(gp.freq1_indirect - (e.X - gp.left_2D) * gp.hzperpix_f1) / q_ind.SF,
						(gp.freq1 - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix) / q.SF, gp.rows_real[ind, dir] / 1.0E3, ind, dir);
				if (gp.overlay_2D)
				{
					s1 = String.Format(num_format, "inten. = {0:F3}", second_2D.rows_real[ind2, dir2] / 1.0E3);
				}
			}
			else // not rotated
			{
				if (gp.axis_unit == 0)
					s = String.Format(num_format, "F2 (Hz) = {0:F3}   F1 (Hz) = {1:F3}   inten. = {2:F3}  index: F2 = {3}  F1 = {4}",
						gp.freq1 - (e.X - gp.left_2D) * gp.hzperpix,
						gp.freq1_indirect - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix_f1, (gp.rows_real[dir, ind]) / 1.0E3, ind, dir);
				else
					s = String.Format(num_format, "F2 (ppm) = {0:F4}   F1 (ppm) = {1:F4}  inten. = {2:F3}  index: F2 = {3}  F1 = {4}",
						(gp.freq1 - (e.X - gp.left_2D) * gp.hzperpix) / q.SF,
						(gp.freq1_indirect - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix_f1) / q_ind.SF, gp.rows_real[dir, ind] / 1.0E3, ind, dir);

				if (gp.overlay_2D)
				{
					s1 = String.Format(num_format, "inten. = {0:F3}", second_2D.rows_real[dir2, ind2] / 1.0E3);
				}
			}
			gr.DrawString(s, mouse_font, br, 62, 60);
			// The overlay readout is placed over the second plot, one plot width plus two left
			// margins further right.
			gr.DrawString(s1, mouse_font, br, 62 + gp.xsize_2D + 2 * gp.left_2D, 80);
		}

		/*================================================*/
		void do_tracking_cursor(object sender, MouseEventArgs e)
		{
			// test moves the overlay crosshair 150 px right when the trace on the right side is
			// shown. That is the F2 trace when rotated and the F1 trace when not, matching how
			// LeftMouseClick_2D reads clicks right of the plot.
			int test = 0;
			if (gp.rotate_2D && gp.f2_trace_on || !gp.rotate_2D && gp.f1_trace_on)
			{
				test = 150;
			}
			gr.DrawLine(mouse_pen, e.X, gp.top_2D, e.X, DrawingPanel.Height - gp.bottom_2D);
			gr.DrawLine(mouse_pen, gp.left_2D, e.Y, gp.xsize_2D + gp.left_2D, e.Y);
			if (mouse_down)
			{
				gr.DrawLine(mouse_pen, mouse_down_x, gp.top_2D, mouse_down_x, DrawingPanel.Height - gp.bottom_2D);
				gr.DrawLine(mouse_pen, gp.left_2D, mouse_down_y, gp.xsize_2D + gp.left_2D, mouse_down_y);
			}
			if (gp.overlay_2D)
			{
				// The overlay crosshair is repeated at the same relative position in the second
				// plot, which starts xsize_2D + left_2D (+ test) further right.
				gr.DrawLine(mouse_pen, e.X + gp.left_2D + gp.xsize_2D + test, gp.top_2D, e.X + gp.left_2D + gp.xsize_2D + test, DrawingPanel.Height - gp.bottom_2D);
				gr.DrawLine(mouse_pen, 2 * gp.left_2D + gp.xsize_2D + test, e.Y, gp.xsize_2D + 2 * gp.left_2D + gp.xsize_2D + test, e.Y);
			}
		}

		/*================================================*/
		void LeftMouseClick(object sender, MouseEventArgs e)
		{
			#region adjust mi or move cal or expt or drag zoom

			// Release ends any press. The checks run in order: a baseline drag is ended, then a
			// drag zoom, then threshold picking, and each returns before any cursor handling.
			mouse_down = false;
			if (move_expt)
			{
				move_expt = false;
				gp.cursor_flag = 0;
				DrawingPanel.Invalidate();
				return;
			}
			if (move_calc)
			{
				move_calc = false;
				gp.cursor_flag = 0;
				DrawingPanel.Invalidate();
				return;
			}
			// A horizontal movement of more than 10 px between press and release counts as a zoom;
			// a smaller one falls through as a click. The 2D case also needs more than 10 px
			// vertically.
			if (drag_zoom && Math.Abs(e.X - mouse_down_x) > 10 && gp.display_mode == 0 && !gp.integ_mode)
			{
				do_drag_zoom_1D(e);
				return;
			}
			else if (drag_zoom && Math.Abs(e.X - mouse_down_x) > 10 && gp.display_mode == 3) // FID
			{
				do_drag_zoom_FID(e);
				return;
			}
			else if (drag_zoom && Math.Abs(e.X - mouse_down_x) > 10 && Math.Abs(e.Y - mouse_down_y) > 10 && gp.display_mode == 1 && !gp.integ_mode)
			{
				// inhibit_drag_zoom absorbs exactly one release, then clears itself.
				if (inhibit_drag_zoom)
				{
					inhibit_drag_zoom = false; // just in case a bottom panel button was clicked
					return;
				}
				do_drag_zoom_2D(e);
				return;
			}
			if (gp.adjust_mi)
			{
				// This inverts the plot mapping y = dysize - expt_y_offset -
				// expt_scale*data_max*value. Example: dysize 600, offset 100, scale 1, data_max
				// 200 and a click at y 400 give (400-600+100)/-200 = 0.5. The result is capped at
				// 1.0 with no lower bound.
				gp.pp_thresh = (e.Y - gp.dysize + (double)gp.expt_y_offset) / -(gp.expt_scale * gp.data_max);
				if (gp.pp_thresh > 1.0) gp.pp_thresh = 1.0;
				gp.cursor_flag = 0;
				DrawingPanel.Invalidate();
				return;
			}
			#endregion

			if (gp.display_mode == 0) // 1D
			{
				LeftMouseClick_1D(sender, e);
			}
			else if (gp.display_mode == 3) // FID
			{
				LeftMouseClick_FID(sender, e);
			}
			else if (gp.display_mode == 1) // 2D
			{
				// true means the click was outside the 2D plot area, so no cursor lines are drawn.
				if (LeftMouseClick_2D(sender, e))
					return;
			}

			// With no cursor left, a repaint clears the old lines. Baseline-point mode skips this
			// repaint, so the tick drawn into the bitmap stays visible without a full redraw.
			if (gp.cursor_flag == 0 && !gp.bpt_mode)
			{
				DrawingPanel.Invalidate();
				return;
			}

			// Cursor lines go into the backing bitmap; the panel is invalidated here only in phase
			// mode.
			Graphics Gfx1 = Graphics.FromImage(bitmap);
			Pen p1 = new Pen(Color.Red);

			if (gp.display_mode == 0 || gp.display_mode == 3) // 1D or FID
			{
				if (gp.cursor_flag == 1)
				{
					Gfx1.DrawLine(p1, cursor1_x, 0, cursor1_x, DrawingPanel.Height);
				}
				else if (gp.cursor_flag == 2)
				{
					Gfx1.DrawLine(p1, cursor1_x, 0, cursor1_x, DrawingPanel.Height);
					Gfx1.DrawLine(p1, cursor2_x, 0, cursor2_x, DrawingPanel.Height);
				}
			}
			else // 2D
			{
				if (gp.cursor_flag == 1)
				{
					Gfx1.DrawLine(p1, cursor1_x, gp.top_2D, cursor1_x, DrawingPanel.Height - gp.bottom_2D);
					Gfx1.DrawLine(p1, gp.left_2D, cursor1_y, gp.xsize_2D + gp.left_2D, cursor1_y);
				}
				else if (gp.cursor_flag == 2)
				{
					Gfx1.DrawLine(p1, cursor1_x, gp.top_2D, cursor1_x, DrawingPanel.Height - gp.bottom_2D);
					Gfx1.DrawLine(p1, gp.left_2D, cursor1_y, gp.xsize_2D + gp.left_2D, cursor1_y);
					Gfx1.DrawLine(p1, cursor2_x, gp.top_2D, cursor2_x, DrawingPanel.Height - gp.bottom_2D);
					Gfx1.DrawLine(p1, gp.left_2D, cursor2_y, gp.xsize_2D + gp.left_2D, cursor2_y);
				}
			}
			p1.Dispose();

			Gfx1.Dispose();
			if (gp.phase_mode)
			{
				DrawingPanel.Invalidate();
			}
		}
		/*================================================*/
		void LeftMouseClick_1D(object sender, MouseEventArgs e)
		{
			#region cursors
			if (gp.cursor_flag == 0) // bpt or new first cursor
			{
				#region bpt mode
				if (gp.bpt_mode)
				{
					// The baseline arrays take at most 199 points through this path.
					if (gp.n_bl_pts >= 199)
					{
						MessageBox.Show("Too many baseline points");
						return;
					}
					gp.new_freq1 = gp.freq1 - e.X * gp.hzperpix;
					// The point is stored as a fractional data index, and its weight is set to 1.
					gp.baseline_x[gp.n_bl_pts] = (q.offset - gp.new_freq1) / q.hzperpt;
					gp.baseline_sig[gp.n_bl_pts] = 1.0;

					int j; int jmin; int jmax; int i;
					double sum;
					// Half-width of the averaging window is SI/1024, but at least 8 points. For SI
					// 65536 that is 64, so up to 129 points are averaged; fewer are averaged near
					// the spectrum ends.
					int n1 = q.SI / 1024;
					if (n1 < 8)
						n1 = 8;

					try
					{
						jmin = System.Convert.ToInt32(gp.baseline_x[gp.n_bl_pts]) - n1;
						if (jmin < 0)
							jmin = 0;
						if (jmin > q.SI - 1)
							jmin = q.SI - 1;
						jmax = System.Convert.ToInt32(gp.baseline_x[gp.n_bl_pts]) + n1;
						if (jmax > q.SI - 1)
							jmax = q.SI - 1;
						if (jmax < 0)
							jmax = 0;
					}
					catch (Exception ex)
					{
						util.show_and_log("MouseUp: point conversion", ex.Message);
						return;
					}

					i = 0;
					sum = 0.0;
					// Both bounds are clamped to [0, SI-1] and jmin starts below jmax, so the loop
					// visits at least one point and the division is by a positive count.
					for (j = jmin; j <= jmax; j++)
					{
						sum = sum + gp.data_array[j];
						i++;
					}
					gp.baseline_y[gp.n_bl_pts] = sum / i;
					gp.n_bl_pts++;

					// A 20 px tick above the axis is drawn into the bitmap, which is then copied
					// to the screen.
					grBm.DrawLine(Pens.AliceBlue, e.X, gp.dysize - gp.axis_offset, e.X, gp.dysize - gp.axis_offset - 20);
					StatusStripLabel2.Text = String.Format("{0} baseline points defined", gp.n_bl_pts);
					gr.DrawImageUnscaled(bitmap, 0, 0, DrawingPanel.Width, DrawingPanel.Height);
					gp.cursor_flag = 0;

				}
				#endregion
				else
				{
					#region integral mode select or unselect
					// A click strictly between an integral's start (higher frequency) and end
					// selects it; clicking the selected one again deselects it. A click in no
					// region starts a new integral by setting cursor_flag to 1.
					if (gp.integ_mode && gp.cursor_flag == 0)
					{
						cursor1_x = e.X;
						gp.new_freq1 = gp.freq1 - e.X * gp.hzperpix;
						int i;
						for (i = 0; i < gp.n_integrals; i++)
						{
							if (gp.new_freq1 < gp.integrals[i].start &&
								gp.new_freq1 > gp.integrals[i].end)
								break;
						}
						if (i == gp.current_integral)
						{
							gp.current_integral = -1;
							gp.cursor_flag = 0;
						}
						else if (i < gp.n_integrals)
						{
							gp.current_integral = i;
							gp.current_bias = gp.integrals[i].bias;
							gp.current_slope = gp.integrals[i].slope;
							gp.cursor_flag = 0;
							if (integ_dialog != null)
							{
								// Selecting an integral copies its bias and slope into the current
								// values and zeroes the dialog's sliders, if the dialog exists.
								integ_dialog.BiasTrackBar.Value = 0;
								integ_dialog.SlopeTrackBar.Value = 0;
							}
						}
						else
						{
							gp.cursor_flag = 1;
						}
						return;
					}
					#endregion

					cursor1_x = e.X;
					gp.new_freq1 = gp.freq1 - e.X * gp.hzperpix;
					gp.cursor_flag = 1;
				}
			}
			else if (gp.cursor_flag == 1) // new second cursor
			{
				#region new integral end point
				if (gp.integ_mode)
				{
					// The second click closes the new integral. The swap keeps start as the higher
					// frequency, which the containment test above relies on.
					gp.new_freq2 = gp.freq1 - e.X * gp.hzperpix;
					if (gp.new_freq1 < gp.new_freq2)
					{
						double temp = gp.new_freq1;
						gp.new_freq1 = gp.new_freq2;
						gp.new_freq2 = temp;
					}
					gp.integrals[gp.n_integrals] = new integ_info();
					gp.integrals[gp.n_integrals].start = gp.new_freq1;
					gp.integrals[gp.n_integrals].end = gp.new_freq2;
					gp.n_integrals++;
					gp.cursor_flag = 0;
					DrawingPanel.Invalidate();
					return;
				}
				#endregion
				cursor2_x = e.X;
				gp.new_freq2 = gp.freq1 - e.X * gp.hzperpix;
				gp.cursor_flag = 2;
			}
			else if (gp.cursor_flag == 2)
			{
				// A third click clears both cursors; LeftMouseClick then repaints.
				gp.cursor_flag = 0;
			}
			#endregion
		}
		/*================================================*/
		void LeftMouseClick_FID(object sender, MouseEventArgs e)
		{
			// This is the same seconds-per-pixel step as MouseMove_1D, so stored times match the
			// readout.
			double delta_t = (gp.t2 - gp.t1) / (gp.dxsize - 1);

			if (gp.cursor_flag == 0)
			{
				cursor1_x = e.X;
				gp.new_t1 = gp.t1 + e.X * delta_t;
				gp.cursor_flag = 1;
			}
			else if (gp.cursor_flag == 1)
			{
				cursor2_x = e.X;
				gp.new_t2 = gp.t1 + e.X * delta_t;
				gp.cursor_flag = 2;
			}
			else if (gp.cursor_flag == 2)
			{
				gp.cursor_flag = 0;
			}
		}
		/*================================================*/
		bool LeftMouseClick_2D(object sender, MouseEventArgs e)
		{
			// Clicks above the plot or right of it pick which trace's scaling is active; which
			// trace sits where depends on rotation. No cursor is touched.
			if (e.X < gp.left_2D || e.X > gp.xsize_2D + gp.left_2D || e.Y < gp.top_2D || e.Y > gp.dysize - gp.bottom_2D)
			{
				if (gp.rotate_2D)
				{
					if (gp.f1_trace_on && e.Y < gp.top_2D)
					{
						gp.f1_trace_scale_active = true;
						gp.f2_trace_scale_active = false;
						DrawingPanel.Invalidate();
					}
					if (gp.f2_trace_on && e.X > gp.xsize_2D + gp.left_2D)
					{
						gp.f2_trace_scale_active = true;
						gp.f1_trace_scale_active = false;
						DrawingPanel.Invalidate();
					}
				}
				else // not rotated
				{
					if (gp.f2_trace_on && e.Y < gp.top_2D)
					{
						gp.f2_trace_scale_active = true;
						gp.f1_trace_scale_active = false;
						DrawingPanel.Invalidate();
					}
					if (gp.f1_trace_on && e.X > gp.xsize_2D + gp.left_2D)
					{
						gp.f1_trace_scale_active = true;
						gp.f2_trace_scale_active = false;
						DrawingPanel.Invalidate();
					}
				}
				return true;
			}

			// A click inside the plot turns off trace scaling before the cursor step.
			gp.f1_trace_scale_active = false;
			gp.f2_trace_scale_active = false;
			if (gp.cursor_flag == 0)
			{
				cursor1_x = e.X;
				cursor1_y = e.Y;
				if (gp.rotate_2D)
				{
					// When rotated, x gives the indirect frequency and y the direct one; the
					// unrotated branch swaps them.
					gp.new_freq1_indirect = gp.freq1_indirect - (e.X - gp.left_2D) * gp.hzperpix_f1;
					gp.new_freq1 = gp.freq1 - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix;
				}
				else
				{
					gp.new_freq1 = gp.freq1 - (e.X - gp.left_2D) * gp.hzperpix;
					gp.new_freq1_indirect = gp.freq1_indirect - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix_f1;
				}
                gp.cursor_flag = 1;
			}
			else if (gp.cursor_flag == 1)
			{
				cursor2_x = e.X;
				cursor2_y = e.Y;
				if (gp.rotate_2D)
				{
					gp.new_freq2_indirect = gp.freq1_indirect - (e.X - gp.left_2D) * gp.hzperpix_f1;
					gp.new_freq2 = gp.freq1 - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix;
				}
				else
				{
					gp.new_freq2 = gp.freq1 - (e.X - gp.left_2D) * gp.hzperpix;
					gp.new_freq2_indirect = gp.freq1_indirect - (gp.dysize - gp.bottom_2D - e.Y) * gp.hzperpix_f1;
				}
                gp.cursor_flag = 2;
			}
			else if (gp.cursor_flag == 2)
			{
				gp.cursor_flag = 0;
			}
			// false lets LeftMouseClick go on to draw the cursor lines.
			return false;
		}
	}
}
