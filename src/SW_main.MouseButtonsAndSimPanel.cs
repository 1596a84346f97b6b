/*
 * Handles mouse input on the spectrum drawing panel, and the simulation menu and dialog, for the
 * SW_main form. Clicks, drags and wheel turns branch on gp.display_mode (0 for the one-dimensional
 * frequency view, 1 for the 2D view, 3 for a time window gp.t1..gp.t2) and on gp.cursor_flag. They
 * turn pixel positions into frequencies or times using the window's left limit and its per-pixel
 * step, change fields of gp, then repaint DrawingPanel. Simulation dialog events are passed on to
 * the Simulation menu handlers. A NUMMRIT run writes a file of paths to the scratch folder, starts
 * sim_main.exe with a timeout, and reads the transitions back to rebuild the calculated spectrum.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

namespace SpinWorks
{
	public partial class SW_main : System.Windows.Forms.Form
	{
		#region mouse events

		/// <summary>
		/// Right click does one of three things, chosen in order: assign an observed frequency to a
		/// calculated transition, add a 1D peak when there are no transitions, or act inside the 2D
		/// plot box. Each branch needs gp.cursor_flag == 0. q_ind supplies the indirect-axis
		/// offset, point spacing and SF for 2D conversions.
		/// </summary>
		private void RightMouseClick (object sender, System.Windows.Forms.MouseEventArgs e, data_par q_ind)
		{
			// Only the 2D vertical and horizontal cut branches set this. It stays 0 if neither
			// runs.
			int slice_index = 0;

			// This branch needs both a calculated and a measured 1D spectrum and at least one
			// transition. The transition it changes is the current one, gp.trans_index.
			if (gp.cursor_flag == 0 && gp.calc_array != null && gp.data_array != null && gp.display_mode == 0 && sp.n_trans != 0)
			{ 
				if (!gp.interp_on)
				{
					// Pixel-to-frequency mapping: frequency falls from gp.freq1 at x = 0 by
					// gp.hzperpix per pixel. For example, freq1 = 4000 and hzperpix = 2 put x =
					// 150 at 3700.
					gp.calc_peaks[gp.trans_index].obs_freq = gp.freq1 - e.X * gp.hzperpix;
				}
				else
				{
					// With interpolation on, the click frequency is passed through
					// PeakPick.find_peak and its result is stored, instead of the raw pointer
					// frequency.
					gp.calc_peaks[gp.trans_index].obs_freq = PeakPick.find_peak(gp.freq1 - (e.X * gp.hzperpix), 4, gp, q, sp);
				}

				DrawingPanel.Invalidate();
			}
				// force a peak into existence
			else if (gp.cursor_flag == 0 && sp.n_trans == 0 && gp.data_array != null && gp.display_mode == 0)
			{
				// With no transitions defined, a right click adds a 1D peak at the slot
				// gp.n_peaks. Its intensity is read from gp.data_array at the index
				// util.freq_to_index gives for the stored frequency.
				gp.peaks[gp.n_peaks] = new peak_info();
				if (!gp.interp_on)
				{
					gp.peaks[gp.n_peaks].freq = gp.freq1 - e.X * gp.hzperpix;
					gp.peaks[gp.n_peaks].intensity = gp.data_array[util.freq_to_index(gp.peaks[gp.n_peaks].freq, q)];
				}
				else
				{
					gp.peaks[gp.n_peaks].freq = PeakPick.find_peak(gp.freq1 - (e.X * gp.hzperpix), 4, gp, q, sp);
					gp.peaks[gp.n_peaks].intensity = gp.data_array[util.freq_to_index(gp.peaks[gp.n_peaks].freq, q)];
				}
				// The count goes up only after the new peak is filled in. The list is then saved
				// through PeakPick.save_peaks.
				gp.n_peaks++;
				PeakPick.save_peaks(gp, q);

				DrawingPanel.Invalidate();
			}
				// 2D display mode -- region half way between middle and right click is to set new 1D slice
			else if (gp.cursor_flag == 0 && gp.rows_real != null && gp.display_mode == 1 &&
				e.X > gp.left_2D && e.X < gp.xsize_2D + gp.left_2D && e.Y > gp.top_2D && e.Y < gp.dysize - gp.bottom_2D)
			{
				// In the 2D box, gp.row_col chooses the action: 0 picks a vertical cut, 1 a
				// horizontal cut, 2 edits or adds a 2D peak. Y pixels are measured up from the
				// bottom margin, so dysize - e.Y - bottom_2D is the height above the plot's lower
				// edge.
				if (gp.row_col == 0) // this cut is vertical
				{
					try
					{
						if (gp.rotate_2D)
						{
							// In the rotated view the vertical axis carries the direct dimension,
							// so q and gp.hzperpix are used. The unrotated branch uses q_ind and
							// gp.hzperpix_f1.
							double ftemp = (gp.freq1 - ((gp.dysize - e.Y) - gp.bottom_2D) * gp.hzperpix);
							// The slice index counts points down from the spectrum offset. For
							// example, offset 5000, ftemp 4000 and hzperpt 2 give index 500.
							// Convert.ToInt32 rounds to the nearest integer and throws on
							// overflow; the catch reports that and abandons the click.
							slice_index = Convert.ToInt32((q.offset - ftemp) / q.hzperpt);
						}
						else
						{
							double ftemp = (gp.freq1_indirect - ((gp.dysize - e.Y) - gp.bottom_2D)*gp.hzperpix_f1);
							slice_index = Convert.ToInt32((q_ind.offset - ftemp) / q_ind.hzperpt);
						}
					}
                    catch (Exception ex)
                    {
                        util.show_and_log("Right Mouse Click: index conversion", ex.Message);
                        return;
                    }
				}
				if (gp.row_col == 1) // this cut is horizontal
				{
					try
					{
						if (gp.rotate_2D)
						{
							// For a horizontal cut the X position is used, measured from the
							// plot's left margin. Rotation again decides which axis and which
							// parameter set apply.
							double ftemp = gp.freq1_indirect - (e.X - gp.left_2D)*gp.hzperpix_f1;
							slice_index = Convert.ToInt32((q_ind.offset - ftemp) / q_ind.hzperpt);
						}
						else
						{
							double ftemp = gp.freq1 - (e.X - gp.left_2D)*gp.hzperpix;
							// Only this unrotated horizontal case adds 1 to the rounded index.
							slice_index = Convert.ToInt32((q.offset - ftemp) / q.hzperpt) + 1;
						}
					}
                    catch (Exception ex)
                    {
                        util.show_and_log("Right Mouse Click: index conversion", ex.Message);
                        return;
                    }
				}
				// Peak editing runs only in the unrotated view. With row_col 2 in the rotated
				// view, the click just falls through to the repaint.
				if (gp.row_col == 2 && !gp.rotate_2D) // Peak plot editing
				{
					double f_2D_x = gp.freq1- ((e.X - gp.left_2D)*gp.hzperpix);
					double f_2D_y = gp.freq1_indirect - ((gp.dysize - gp.bottom_2D) - e.Y ) * gp.hzperpix_f1;

					// closest matching peak position is not too large
					const int n_tol = 5;
                    // util.closest_peak returns -1 when no stored peak lies within the n_tol limit
                    // of the pointer. Any other value is an index into gp.peaks.
                    int n = util.closest_peak(gp, f_2D_x, f_2D_y, n_tol);

					if(n != -1)
					{
						// The found peak becomes gp.active_peak before the dialog opens.
						gp.active_peak = n;
						PeakAssignmentDlg editPeak = new PeakAssignmentDlg();
						editPeak.Text = "Edit Peak Assignment";
						editPeak.label = gp.peaks[n].label;
						// Frequencies are shown divided by the SF of their own axis: q for F2 and
						// q_ind for F1, to four decimals.
						editPeak.f2 = string.Format("F2 = {0:F4}",gp.peaks[n].freq/q.SF);
						editPeak.f1 = string.Format("F1 = {0:F4}",gp.peaks[n].freq_f1/q_ind.SF);
						// Each correlation list is written as one value per line, in the same F4
						// format. PeakPick.parse_assignments reads the edited text back with codes
						// 1 to 4 for COSY, TOCSY, NOESY and HMBC, matching the order of these
						// loops.
						for(int j = 0; j < gp.peaks[n].n_cosy; j++)
						{ editPeak.COSY_text += string.Format("{0:F4}\r\n",gp.peaks[n].cosy[j]);}
						for(int j = 0; j < gp.peaks[n].n_tocsy; j++)
						{ editPeak.TOCSY_text += string.Format("{0:F4}\r\n",gp.peaks[n].tocsy[j]);}
						for(int j = 0; j < gp.peaks[n].n_noesy; j++)
						{ editPeak.NOESY_text += string.Format("{0:F4}\r\n",gp.peaks[n].noesy[j]);}
						for(int j = 0; j < gp.peaks[n].n_hmbc; j++)
						{ editPeak.HMBC_text += string.Format("{0:F4}\r\n",gp.peaks[n].hmbc[j]);}


						// Changes and the save to file happen only when the dialog returns OK. The
						// dialog is disposed either way, and the method returns so the slice code
						// below is skipped.
						if (editPeak.ShowDialog() == DialogResult.OK)
						{
							gp.peaks[n].label = editPeak.label;
							PeakPick.parse_assignments(editPeak.COSY_text,gp.peaks[n],1);
							PeakPick.parse_assignments(editPeak.TOCSY_text,gp.peaks[n],2);
							PeakPick.parse_assignments(editPeak.NOESY_text,gp.peaks[n],3);
							PeakPick.parse_assignments(editPeak.HMBC_text,gp.peaks[n],4);
							file_util.save_2D_peaks(gp,q);
						}
						editPeak.Dispose();

						DrawingPanel.Invalidate();
						return;
					}

					// no peak near the pointer, so pop up form to add a new peak
					PeakAssignmentDlg newPeak = new PeakAssignmentDlg();
					// No peak is close enough, so the same dialog is offered for a new peak at the
					// pointer's F2/F1 position.
					newPeak.Text = "New Peak Assignment";
					newPeak.f2 = string.Format("F2 = {0:F4}",f_2D_x/q.SF);
					newPeak.f1 = string.Format("F1 = {0:F4}",f_2D_y/q_ind.SF);

					if (newPeak.ShowDialog() == DialogResult.OK)
					{
						// first get spectrum array indices
						int xind;
						// The array indices are clamped into 0..SI-1 on each axis, so
						// gp.rows_real[yind, xind] stays in range even for a pointer at the plot's
						// edge. The yind expression recomputes f_2D_y inline.
						int yind;
						try
						{
							xind = Convert.ToInt32((q.offset - f_2D_x) / q.hzperpt);
							if(xind < 0)
							{
								xind = 0;
							}
							if( xind >= q.SI)
							{
								xind = q.SI -1;
							}
							
							yind = Convert.ToInt32((q_ind.offset - (gp.freq1_indirect - ((gp.dysize - gp.bottom_2D) - e.Y ) * gp.hzperpix_f1)) / q_ind.hzperpt);
							if(yind < 0)
							{
								yind = 0;
							}
							if( yind >= q_ind.SI)
							{
								yind = q_ind.SI -1;
							}
						}
						catch(Exception ex)
						{
							util.show_and_log("Right Mouse Click: i,j conversion", ex.Message);
							return;
						}

						// add a new peak struct
						gp.peaks[gp.n_peaks] = new peak_info(f_2D_x, f_2D_y, gp.rows_real[yind,xind], newPeak.label);

						// parse the assignments and stash them
						PeakPick.parse_assignments(newPeak.COSY_text,gp.peaks[gp.n_peaks],1);
						// The new peak takes the slot at gp.n_peaks. Its intensity comes from
						// rows_real, and its assignments are parsed from the dialog before the
						// count goes up and the 2D peak file is saved.
						PeakPick.parse_assignments(newPeak.TOCSY_text,gp.peaks[gp.n_peaks],2);
						PeakPick.parse_assignments(newPeak.NOESY_text,gp.peaks[gp.n_peaks],3);
						PeakPick.parse_assignments(newPeak.HMBC_text,gp.peaks[gp.n_peaks],4);

						gp.n_peaks++;
						file_util.save_2D_peaks(gp,q);
					}
					newPeak.Dispose();
				}

				// setting a new 1D slice
				if(gp.row_col != 2)
				{
					// A new slice records the current gp.expt_scale as its scale and becomes the
					// active slice. Its index is stored, and the count raised, only while
					// gp.nslices is below MAX_BOXES.
					gp.row_scale[gp.nslices] = gp.expt_scale;

					// set this as the active slice
					gp.active_slice = gp.nslices;

					// store the slice for 1D plotting
					if (gp.nslices < MAX_BOXES)
					{
						gp.slice_no[gp.nslices] = slice_index;

						gp.nslices++;
					}
				}

				DrawingPanel.Invalidate();
			}
		}

		/// <summary>
		/// Middle click applies a zoom window that is waiting in the gp.new_* fields. It does so
		/// only when gp.cursor_flag is 2, and it resets the flag to 0 afterwards. The current
		/// limits go into gp.last_* first.
		/// </summary>
		private void MiddleMouseClick (object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The 1D view with neither a measured nor a calculated spectrum has nothing to zoom.
			if (gp.display_mode == 0 && gp.data_array == null && gp.calc_array == null)
			{
				return;
			}

			if (gp.cursor_flag != 2)
			{
				return;
			}

			if (gp.display_mode == 1 )
			{
				gp.last_freq1 = gp.freq1;
				gp.last_freq2 = gp.freq2;
				gp.last_freq1_indirect = gp.freq1_indirect;
				gp.last_freq2_indirect = gp.freq2_indirect;
				gp.freq1 = gp.new_freq1;
				gp.freq2 = gp.new_freq2;
				gp.freq1_indirect = gp.new_freq1_indirect;
				gp.freq2_indirect = gp.new_freq2_indirect;
                // Setting gp.new_2D_view tells the 2D drawing code to rebuild for the new limits.
                gp.new_2D_view = true;
			}
			else if (gp.display_mode == 0)
			{
				gp.last_freq1 = gp.freq1;
				gp.last_freq2 = gp.freq2;
				gp.freq1 = gp.new_freq1;
				gp.freq2 = gp.new_freq2;
				// The scrollbar position comes from the window centre's distance below q.offset,
				// in thousandths of q.SFO1 * q.SW. For example, offset 5000, a centre of 3600 and
				// SFO1 * SW = 7000 give 200.
				ScrollBar.Value = (int)(1000.0 * (q.offset - (gp.freq1 + gp.freq2) * 0.5) / (q.SFO1 * q.SW));
			}
			else if (gp.display_mode == 3)
			{
				gp.t1 = gp.new_t1;
				gp.t2 = gp.new_t2;
				// In the time view the scrollbar is the window centre in thousandths of q.dwell *
				// q.TD / 2.
				ScrollBar.Value = (int)(1000.0 * (gp.t1 + gp.t2)/2 / (q.dwell * q.TD / 2.0));
			}
			gp.cursor_flag = 0;
			DrawingPanel.Invalidate();
		}

		/// <summary>
		/// Drag-zoom for the 1D view. The press and release X positions, mouse_down_x and e.X,
		/// become the new left and right frequency limits. Both are measured against the old
		/// gp.freq1, which is why it is saved first.
		/// </summary>
		private void do_drag_zoom_1D (System.Windows.Forms.MouseEventArgs e)
		{
			gp.cursor_flag = 0;
			gp.last_freq1 = gp.freq1;
			gp.last_freq2 = gp.freq2;

			double old_freq1 = gp.freq1;

			// Example: old freq1 = 4000, hzperpix = 2, a press at x = 100 and a release at x = 300
			// give freq1 = 3800 and freq2 = 3400.
			gp.freq1 = old_freq1 - mouse_down_x * gp.hzperpix;
			gp.freq2 = old_freq1 - e.X * gp.hzperpix;

			ScrollBar.Value = (int)(1000.0 * (q.offset - (gp.freq1 + gp.freq2) * 0.5) / (q.SFO1 * q.SW));

			// Clearing drag_zoom ends the drag state once the new limits are applied.
			drag_zoom = false;
			DrawingPanel.Invalidate();}

		private void do_drag_zoom_FID (System.Windows.Forms.MouseEventArgs e)
		{
			// path is the time per pixel across the panel width. For example, t1 = 0, t2 = 1 and
			// dxsize = 1001 give 0.001, so a drag from x = 100 to x = 300 zooms to 0.1..0.3.
			double path = (gp.t2- gp.t1)/ (double) (gp.dxsize - 1);
			gp.cursor_flag = 0;
			gp.new_t1 = gp.t1 + (double) (mouse_down_x) * path;
			gp.new_t2 = gp.t1 + (double) e.X * path;

			gp.t1 = gp.new_t1;
			gp.t2 = gp.new_t2;

			ScrollBar.Value = (int)(1000.0 *(gp.t1 + gp.t2) / 2.0 / (q.dwell * q.TD / 2.0));

			drag_zoom = false;
			DrawingPanel.Invalidate();
		}

		private void do_drag_zoom_2D (System.Windows.Forms.MouseEventArgs e)
		{
			// Both the release point and the press point must lie inside the plot box. If either
			// is outside, the method returns before changing cursor_flag, drag_zoom or any limit.
			if (e.X < gp.left_2D || e.X > gp.dxsize - gp.right_2D)
			{
				return;
			}
			if (e.Y < gp.top_2D || e.Y > gp.dysize - gp.bottom_2D)
			{
				return;
			}

			if (mouse_down_x < gp.left_2D || mouse_down_x > gp.dxsize - gp.right_2D)
			{
				return;
			}
			if (mouse_down_y < gp.top_2D || mouse_down_y > gp.dysize - gp.bottom_2D)
			{
				return;
			}

			gp.cursor_flag = 0;

			gp.last_freq1 = gp.freq1;
			gp.last_freq2 = gp.freq2;
			gp.last_freq1_indirect = gp.freq1_indirect;
			gp.last_freq2_indirect = gp.freq2_indirect;
			
			// Unrotated: X maps to the direct axis (freq1/freq2, hzperpix) and height above the
			// bottom margin maps to the indirect axis. Rotated: the roles and scales are swapped,
			// so X drives freq*_indirect with hzperpix_f1.
			if(!gp.rotate_2D)
			{							
				double old_f1_direct = gp.freq1;
				double old_f1_indirect = gp.freq1_indirect;

				gp.freq1 = old_f1_direct - (mouse_down_x-gp.left_2D) * gp.hzperpix;
				gp.freq2 = old_f1_direct - (e.X-gp.left_2D) * gp.hzperpix;
				gp.freq1_indirect = old_f1_indirect -(gp.dysize -gp.bottom_2D - mouse_down_y)*gp.hzperpix_f1;
				gp.freq2_indirect = old_f1_indirect -(gp.dysize -gp.bottom_2D - e.Y)*gp.hzperpix_f1;
			}
			else
			{
				double old_f1_direct = gp.freq1_indirect;
				double old_f1_indirect = gp.freq1 ;

				gp.freq1_indirect = old_f1_direct - (mouse_down_x-gp.left_2D) * gp.hzperpix_f1;
				gp.freq2_indirect = old_f1_direct - (e.X-gp.left_2D) * gp.hzperpix_f1;
				gp.freq1= old_f1_indirect -(gp.dysize -gp.bottom_2D - mouse_down_y)*gp.hzperpix;
				gp.freq2 = old_f1_indirect -(gp.dysize -gp.bottom_2D - e.Y)*gp.hzperpix;
			}

			drag_zoom = false;
			gp.new_2D_view = true;
			DrawingPanel.Invalidate();
		}

		/// <summary>
		/// The wheel scales the 1D display by 10% per event, upward for positive Delta. The upper
		/// half of the panel changes the calculated trace when one is shown. The lower half, or any
		/// position when there is no calculated trace, changes gp.expt_scale.
		/// </summary>
		private void do_mouse_wheel_1D (System.Windows.Forms.MouseEventArgs e)
		{
			if (gp.data_array == null && gp.calc_array == null)
			{
				return;
			}

			if(!gp.show_spectrum)
			{
				return;
			}

			if(e.Y < gp.dysize/2 && gp.calc_array !=  null && gp.show_simulated)
			{
				// When sp.calc_mode is 2, the upper half also scales gp.expt_scale rather than
				// gp.calc_scale.
				if(sp.calc_mode == 2)
				{
					if (e.Delta > 0)
					{
						gp.expt_scale = gp.expt_scale * 1.1;
					}
					else
					{
						gp.expt_scale = gp.expt_scale / 1.1;
					}
				}
				else
				{
					if (e.Delta > 0)
					{
						gp.calc_scale = gp.calc_scale * 1.1;
					}
					else
					{
						gp.calc_scale = gp.calc_scale / 1.1;
					}
				}
			}
			else
			{
				if (e.Delta > 0)
				{
					gp.expt_scale = gp.expt_scale * 1.1;
				}
				else
				{
					gp.expt_scale = gp.expt_scale / 1.1;
				}
			}
			// The experimental scale is copied to spect_scale, and the scaled event is raised,
			// after every wheel event, even one that only changed calc_scale.
			spect_scale = gp.expt_scale;
			if(scaled != null)
			{
				scaled(this, new EventArgs());
			}

			// Phase and integration modes need a full repaint. Otherwise fast_1D_redraw is used.
			if(gp.phase_mode || gp.integ_mode)
			{
				DrawingPanel.Invalidate();
			}
			else
			{
				fast_1D_redraw();
			}

		}

		/// <summary>
		/// FID scale changes by a factor of 1.1 per wheel event: up for positive Delta, down
		/// otherwise.
		/// </summary>
		private void do_mouse_wheel_FID (System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Delta > 0)
			{
				gp.fid_scale = gp.fid_scale * 1.1;
			}
			else
			{
				gp.fid_scale = gp.fid_scale / 1.1;
			}
			DrawingPanel.Invalidate();
		}

		/// <summary>
		/// Inside the 2D plot box, the wheel moves the contour floor and ceiling together. Zooming
		/// down multiplies them by 1.2, and up by 0.8333, about 1/1.2, so opposite steps nearly
		/// cancel. The view is then redrawn into gr and refresh_bitmap is called.
		/// </summary>
		private void do_mouse_wheel_2D (System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Y > gp.top_2D && e.Y < gp.dysize - gp.top_2D && e.X > gp.left_2D && e.X < gp.dxsize - gp.right_2D)
			{

				if (e.Delta < 0)
				{
                    util_2D.rescale_floor_2D(1.2,gp);
					util_2D.rescale_ceiling_2D(1.2,gp);
				}
				else
				{  
                    util_2D.rescale_floor_2D(0.8333,gp);
                    util_2D.rescale_ceiling_2D(0.8333,gp);
				}

				gp.new_2D_view = true;
				// When q.data_mode is 2 and gp.mode_3D is 1, q_f2 is passed as the indirect
				// parameters. In every other case q_f1 is passed.
				if(q.data_mode == 2 && gp.mode_3D == 1)
				{
                    graph_util_2D.draw_2D_view(gr, gp, q, q_f2, true);
				}
				else
				{
					graph_util_2D.draw_2D_view(gr, gp, q, q_f1, true);
				}

				refresh_bitmap();
				return;
			}

			// f1 skyline plot
			else if(gp.rotate_2D)
			{
				// Outside the box, the wheel scales a skyline trace by 10% per event: the strip
				// above the plot (up to 150 pixels below top_2D) or the strip to its right.
				// Rotation swaps which trace is drawn in which strip. Only that strip of the
				// bitmap is cleared to the background colour and redrawn.
				if (gp.f1_trace_on && e.Y < gp.top_2D + 150 && e.X < gp.xsize_2D + gp.left_2D)
				{
					if (e.Delta < 0)
					{
						gp.f1_trace_scale = gp.f1_trace_scale / 1.1;
					}
					else if(e.Delta > 0)
					{
						gp.f1_trace_scale = gp.f1_trace_scale * 1.1;
					}

					SolidBrush myBrush = new SolidBrush(gp.back_colour);

					grBm.FillRectangle(myBrush, gp.left_2D, 24, gp.xsize_2D, gp.top_2D-24);

					graph_util_2D.drawF1On2D_rotated(grBm, gp.ysize_2D + 20, gp);

					myBrush.Dispose();
				}
					// f2 skyline plot
				else if (gp.f2_trace_on && e.Y > gp.top_2D && e.X > gp.xsize_2D + gp.left_2D)
				{
					if (e.Delta < 0)
					{
						gp.f2_trace_scale = gp.f2_trace_scale / 1.1;
					}
					else if(e.Delta > 0)
					{
						gp.f2_trace_scale = gp.f2_trace_scale * 1.1;
					}

					SolidBrush myBrush = new SolidBrush(gp.back_colour);

					grBm.FillRectangle(myBrush, gp.left_2D + gp.xsize_2D + 1, gp.top_2D, gp.right_2D-100, gp.ysize_2D + 2);

					graph_util_2D.drawF2On2D_rotated(grBm, gp.xsize_2D + 20, gp);
					myBrush.Dispose();
				}
			}
			// f2 skyline plot
			else if (gp.f2_trace_on && e.Y < gp.top_2D + 150 && e.X < gp.xsize_2D + gp.left_2D)
			{
				if (e.Delta < 0)
				{
					gp.f2_trace_scale = gp.f2_trace_scale / 1.1;
				}
				else if(e.Delta > 0)
				{
					gp.f2_trace_scale = gp.f2_trace_scale * 1.1;
				}

				SolidBrush myBrush = new SolidBrush(gp.back_colour);

				grBm.FillRectangle(myBrush, gp.left_2D, 24, gp.xsize_2D, gp.top_2D-24);

				graph_util_2D.drawF2On2D(grBm, gp.ysize_2D + 20, gp);

				myBrush.Dispose();
			}
				// f1 skyline plot
			else if (gp.f1_trace_on && e.Y > gp.top_2D && e.X > gp.xsize_2D + gp.left_2D)
			{
				if (e.Delta < 0)
				{
					gp.f1_trace_scale = gp.f1_trace_scale / 1.1;
				}
				else if(e.Delta > 0)
				{
					gp.f1_trace_scale = gp.f1_trace_scale * 1.1;
				}

				SolidBrush myBrush = new SolidBrush(gp.back_colour);

				grBm.FillRectangle(myBrush, gp.left_2D + gp.xsize_2D + 1, gp.top_2D, gp.right_2D-100, gp.ysize_2D + 2);

				graph_util_2D.drawF1On2D(grBm, gp.xsize_2D + 20, gp);
				myBrush.Dispose();
			}
			// The bitmap is copied to the panel here; in the plot-box case the method returns
			// earlier after refresh_bitmap.
			gr.DrawImageUnscaled(bitmap, 0, 0,DrawingPanel.Width, DrawingPanel.Height);
		}

		#endregion

		#region project methods

		#region simulation methods

		/// <summary>
		/// Opens the simulation dialog modeless, owned by this form. The dialog is given sp.rc[1,2]
		/// as text, and each of its events is wired to a handler that forwards to the matching
		/// Simulation menu action.
		/// </summary>
		private void SimButton_Click (object sender, System.EventArgs e)
		{
			SimDialog simDlg = new SimDialog();

			simDlg.Owner = this;

			simDlg.rc = string.Format(num_format, "{0}",sp.rc[1,2]);

			simDlg.Show();
			DrawingPanel.Invalidate();
			simDlg.run_NUMMRIT += new EventHandler(run_nummrit_event);
			simDlg.run_DNMR3 += new EventHandler(run_dnmr3_event);
			simDlg.run_MEXICO += new EventHandler(run_mexico_event);
			// wire up another event for auto assignments
			simDlg.List += new EventHandler(list_event);
			simDlg.LoadOpt += new EventHandler(load_opt_event);
			simDlg.Assign += new EventHandler(assign_event);
			simDlg.Delete += new EventHandler(delete_event);
			simDlg.find_cursor += new EventHandler(find_cursor_event);
			simDlg.calc_RMS += new EventHandler(calc_rms_event);

		}
		private void run_nummrit_event(object sender, System.EventArgs e)
		{
			MenuSimulationRunNUMMRIT_Click(sender, e);
		}
		/// <summary>
		/// Reads the rate constant back from the dialog text into sp.rc[1,2] before writing the
		/// spin system. A parse failure is shown and logged, and nothing is written or run.
		/// </summary>
		private void run_dnmr3_event(object sender, System.EventArgs e)
		{
			SimDialog messenger = (SimDialog) sender;

			try
			{ 
				sp.rc[1,2] = Convert.ToDouble(messenger.rc, num_format);
			}
			catch(Exception ex)
			{
                MessageBox.Show(string.Format("Bad rate constant format (typo?)\n{0}",ex.Message), 
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error(string.Format("Bad rate constant format (typo?) {0}",ex.Message));
				return;
			}

			// save the spin struct
			// First determine an appropriate location for the file
			string pathSpin_Sys;
			// The spin system file goes to the scratch folder when no spectrum is loaded or
			// q.data_folder is shorter than two characters. Otherwise it goes to the data folder.
			if(gp.data_array == null || q.data_folder.Length < 2)
			{
				pathSpin_Sys = string.Format("{0}{1}spin_system",gp.scratch_folder,sep);
			}
			else
			{
				pathSpin_Sys = string.Format("{0}{1}spin_system",q.data_folder, sep);
			}

			ss_util.write_spins(pathSpin_Sys, gp, sp, q);
			if(gp.log_on)
			{
				util.log_error("run_dnmr3: spin system written to: " + pathSpin_Sys);
			}

			// The spin_system file is written before the DNMR3 menu handler is called.
			MenuSimulationRunDNMR3_Click(sender, e);

		}

		/// <summary>
		/// Same sequence as run_dnmr3_event, ending with the Mexico menu handler.
		/// </summary>
		private void run_mexico_event(object sender, System.EventArgs e)
		{
			SimDialog messenger = (SimDialog) sender;

			try
			{ 
				sp.rc[1,2] = Convert.ToDouble(messenger.rc, num_format);
			}
			catch(Exception ex)
			{
                MessageBox.Show(string.Format("Bad rate constant format (typo?)\n{0}",ex.Message), 
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error(string.Format("Bad rate constant format (typo?) {0}",ex.Message));
				return;
			}

			// save the spin struct
			// First determine an appropriate location for the file
			string pathSpin_Sys;
			if(gp.data_array == null || q.data_folder.Length < 2)
			{
				pathSpin_Sys = string.Format("{0}{1}spin_system",gp.scratch_folder,sep);
			}
			else
			{
				pathSpin_Sys = string.Format("{0}{1}spin_system",q.data_folder, sep);
			}

			ss_util.write_spins(pathSpin_Sys, gp, sp, q);
			if(gp.log_on)
			{
				util.log_error("run_mexico: spin system written to: " + pathSpin_Sys);
			}

			MenuSimulationRunMexico_Click(sender, e);

		}

		private void list_event(object sender, System.EventArgs e)
		{
			MenuSimulationListOutput_Click(sender, e);
		}

		private void load_opt_event(object sender, System.EventArgs e)
		{
			MenuSimulationLoadOptimized_Click(sender, e);
		}

		private void assign_event(object sender, System.EventArgs e)
		{
			MenuSimulationAutoAssignRegion_Click(sender, e);
		}

		private void delete_event(object sender, System.EventArgs e)
		{
			MenuSimulationDeleteAssignedInRegion_Click(sender, e);
		}

		private void find_cursor_event(object sender, System.EventArgs e)
		{
			// find the nearest transition to the cursor
			gp.trans_index = 0;
			// Leaves gp.trans_index at the first transition whose calculated frequency lies
			// strictly inside the window (freq2, freq1). The bounds are compared that way round
			// because freq1 is the higher end.
			for(;gp.trans_index < sp.n_trans; gp.trans_index++)
			{
				if(gp.calc_peaks[gp.trans_index].calc_freq < gp.freq1 &&
					gp.calc_peaks[gp.trans_index].calc_freq > gp.freq2)
				{
					break;
				}
			}
			DrawingPanel.Invalidate();

		}

		private void calc_rms_event(object sender, System.EventArgs e)
		{
			MenuSimulationCalc_RMS_Click(sender, e);
		}


		/// <summary>
		/// Menu state is refreshed each time the Simulation menu opens. NUMMRIT stays runnable in
		/// DNMR3 mode, because MenuSimulationRunNUMMRIT_Click switches to NUMMRIT mode for the run.
		/// Assignment and RMS items need both a calculated and a measured spectrum. Deconvolution
		/// items need a measured spectrum outside the 2D display.
		/// </summary>
		private void simulationToolStripMenuItem_DropDownOpened(object sender, System.EventArgs e)
		{
			if(sp.calc_mode == (int) sim_types.NUMMRIT_MODE)
			{
				MenuSimulationRunNUMMRIT.Enabled = true;
				MenuSimulationRunDNMR3.Enabled = false;
				MenuSimulationRunMexico.Enabled = false;
				MenuSimulationDNMR.Checked = false;
				MenuSimulationNUMMRIT.Checked = true;
				MenuSimulationDECON.Checked = false;
			}
			else if(sp.calc_mode == (int) sim_types.DNMR3_MODE)
			{
				MenuSimulationRunNUMMRIT.Enabled = true;
				MenuSimulationRunDNMR3.Enabled = true;
				MenuSimulationRunMexico.Enabled = true;
				MenuSimulationDNMR.Checked = true;
				MenuSimulationNUMMRIT.Checked = false;
				MenuSimulationDECON.Checked = false;
			}
			else if(sp.calc_mode == (int) sim_types.DECON_MODE)
			{
				MenuSimulationRunNUMMRIT.Enabled = false;
				MenuSimulationRunDNMR3.Enabled = false;
				MenuSimulationRunMexico.Enabled = false;
				MenuSimulationDNMR.Checked = false;
				MenuSimulationNUMMRIT.Checked = false;
				MenuSimulationDECON.Checked = true;
			}
			if(gp.calc_array != null && gp.data_array != null)
			{
				MenuSimulationAutoAssignRegion.Enabled = true;
				MenuSimulationDeleteAssignedInRegion.Enabled = true;
				MenuSimulationCalc_RMS.Enabled = true;
			}
			else
			{
				MenuSimulationAutoAssignRegion.Enabled = false;
				MenuSimulationDeleteAssignedInRegion.Enabled = false;
				MenuSimulationCalc_RMS.Enabled = false;
			}
			if(gp.display_mode == (int) plot.two_d || gp.data_array == null)
			{
				MenuSimulationRunDeconvolution.Enabled = false;
				MenuSimulationDeconPanel.Enabled = false;
				MenuSimulationEditDecon.Enabled = false;
				MenuSimulationCopyPicked.Enabled = false;
			}
			else
			{
				MenuSimulationRunDeconvolution.Enabled = true;
				MenuSimulationDeconPanel.Enabled = true;
				MenuSimulationEditDecon.Enabled = true;
				MenuSimulationCopyPicked.Enabled = true;
			}
		}

		private void MenuSimulationNUMMRIT_Click(object sender, System.EventArgs e)
		{
			sp.calc_mode = (int) sim_types.NUMMRIT_MODE;
		}

		private void MenuSimulationDNMR_Click(object sender, System.EventArgs e)
		{
			sp.calc_mode = (int) sim_types.DNMR3_MODE;
		}

		private void MenuSimulationDECON_Click(object sender, System.EventArgs e)
		{
			sp.calc_mode = (int) sim_types.DECON_MODE;
		}

		/// <summary>
		/// Runs NUMMRIT as an external program. The steps are: check the scratch folder, validate
		/// the spin system, write the sim_file list of paths, start sim_main.exe and poll it until
		/// it exits or times out, then read the transitions and assigned transitions back.
		/// </summary>
		private void MenuSimulationRunNUMMRIT_Click(object sender, System.EventArgs e)
		{
			int i, j;
			int n_iterate = 0;

			// This is to catch an inadmissible scartch folder
			DirectoryInfo dirScratch =  new DirectoryInfo(gp.scratch_folder);
			// sim_file is always written to the scratch folder, so the run stops if that folder is
			// missing.
			if(!dirScratch.Exists)
			{
				util.show_and_log("Scratch folder " + gp.scratch_folder + " doesn't exist");
				return;
			}
			// Check for read only
			if(dirScratch.Attributes == FileAttributes.ReadOnly)
			{
                System.Windows.Forms.MessageBox.Show(string.Format("Scratch folder {0} is Read Only " + 
                    "\nPlease change it, or define new Scratch Folder (Options menu)",gp.scratch_folder),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error(string.Format("Scratch folder {0} is Read Only",gp.scratch_folder));
				return;
			}

            
            // in the auto-assignment, the traces are nummrit so temporarily set the mode to NUMMRIT and then put back
            bool temp_mode_change = false;
            // A DNMR3 mode is switched to NUMMRIT here, and temp_mode_change records this so the
            // mode can be put back after a completed run.
            if (sp.calc_mode == (int)sim_types.DNMR3_MODE)
            {
                sp.calc_mode = (int)sim_types.NUMMRIT_MODE;
                temp_mode_change = true;
            }

			if(sp.n_shifts == 0)
			{
				util.show_and_log("The number of shifts seems to be 0?  Have you defined a spin system?");
				return;
			}
			// n_iterate counts every shift flagged for iteration plus every flagged entry of the
			// full n_shifts by n_shifts coupling matrix. An optimisation run (sp.optmiz == 1)
			// needs at least one.
			for (i=0; i < sp.n_shifts; i++)
			{
				if(sp.shifts[i].iterate)
				{
					n_iterate += 1;
				}
			}
			for (i=0; i < sp.n_shifts; i++)
			{
				for (j=0; j < sp.n_shifts; j++)
				{
					if(sp.j_coupling.iterate[i,j])
					{
						n_iterate += 1;
					}
				}
			}
			
			if(n_iterate == 0 && sp.optmiz == 1)
			{
				util.show_and_log("You have asked for an optimization",
					" but there are no parameters selected to optimize!");
				return;
			}

			// This is to catch an inadmissible location for the input files
			string pathSim_Out, pathSpin_Sys,pathTransition, pathAssTrans;
			// With no data loaded, or a data_folder of two characters or fewer, all four working
			// files go in the scratch folder. Otherwise they go in q.data_folder.
			if(gp.data_array == null || q.data_folder.Length <= 2)
			{
				pathSim_Out = string.Format("{0}{1}sim_out.txt",gp.scratch_folder,sep);
				pathSpin_Sys = string.Format("{0}{1}spin_system",gp.scratch_folder,sep);
				pathTransition = string.Format("{0}{1}TRANS01",gp.scratch_folder,sep);
				pathAssTrans =  string.Format("{0}{1}asn_trans",gp.scratch_folder,sep);
			}
			else
			{
				pathSim_Out = string.Format("{0}sim_out.txt",q.data_folder);
				pathSpin_Sys = string.Format("{0}spin_system",q.data_folder);
				pathTransition = string.Format("{0}TRANS01",q.data_folder);
				pathAssTrans =  string.Format("{0}asn_trans",q.data_folder);
			}

			if(gp.log_on)
			{
				util.log_error(string.Format("path to sim file is:\n    {0}{1}sim_file",gp.scratch_folder, sep));
			}
			StreamWriter myStreamWriter;

			try
			{
				myStreamWriter =  new StreamWriter(string.Format("{0}{1}sim_file",gp.scratch_folder,sep));
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(string.Format("Scratch folder {0} seems Read Only " + 
                    "\nPlease change it, or define new Scratch Folder (Options menu)\n{1}",
                    gp.scratch_folder,ex.Message),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// sim_file holds four paths, one per line: spin system input, simulation output,
			// transitions, assigned transitions. The external program is given only the path of
			// sim_file as its argument.
			myStreamWriter.WriteLine(pathSpin_Sys);
			myStreamWriter.WriteLine(pathSim_Out);
			myStreamWriter.WriteLine(pathTransition);
			myStreamWriter.WriteLine(pathAssTrans);
			if(gp.log_on)
			{
				util.log_error("parts of simulation file:");
				util.log_error("       input: " + pathSpin_Sys);
				util.log_error("       output: " + pathSim_Out);
				util.log_error("       transitions: " + pathTransition);
				util.log_error("       assigned transitions: " + pathAssTrans);
			}
			myStreamWriter.Close();

			dirScratch =  new DirectoryInfo(gp.module_folder);
			// make sure the external module folder exists
			if(!dirScratch.Exists)
			{
				util.show_and_log("External module folder: " + gp.module_folder + " does not exist");
				return;
			}

			// now that is it a valid path create the assigned transition file
			if (sp.n_trans > 0 )
			{
				// The assigned-transition file is written only when transitions exist.
				ss_util.put_trans(pathAssTrans, gp, sp);
			}
            string filename = string.Format("{0}{1}sim_main.exe",gp.module_folder,sep);
            string arguments = string.Format("{0}{1}sim_file", gp.scratch_folder,sep);

			// delete the existing transition file if it exists to ensure we are reading in a transition file after simulating
			try
			{
				FileInfo fi = new FileInfo(pathTransition);
				// The old transition file is removed so that only a file written by this run can
				// be read afterwards. A failure here is only logged.
				fi.Delete();
			}
			catch(Exception ex)
			{
				util.log_error(ex.Message);
			}


			// now launch simulation in a separate process
			this.Cursor = Cursors.WaitCursor;
			// The form shows a wait cursor while the process runs. Any exception while starting or
			// waiting restores the cursor and returns without reading results.
			try
			{
				Process myProc = new Process();
				myProc.EnableRaisingEvents = false;
				myProc.StartInfo.FileName = filename;
				myProc.StartInfo.Arguments = arguments;
				// start separate process
				myProc.Start();
				if(gp.log_on)
				{
					util.log_error("NUMMRIT process has started, PID:" + string.Format(" {0}",myProc.Id));
				}
				// wait until process has closed, or kill it after the time out
				const int ms = 100;
				// Each pass sleeps 100 ms, so sp.time_out counts 100 ms steps; for example, 300
				// gives about 30 seconds. On the last step the process is killed, and the loop
				// breaks so that any transition file it wrote can still be read.
				for(int k = 0; k < sp.time_out; k++)
				{
					if(!myProc.HasExited)
					{
						myProc.Refresh();
						Thread.Sleep(ms);
					}
					else
					{
						break;
					}
					StatusStripLabel2.Text = string.Format("Seconds till timeout: {0:F1}",k/(1000.0/(double)ms));
					StatusStrip.Refresh();
					if(k >= sp.time_out-1)
					{
                        util.show_and_log("NUMMRIT simulation timeout");
						try
						{
							myProc.Kill();
						}
						catch(Exception ex)
						{
							util.show_and_log(ex.Message);
						}
                        // exit the wait, in case a trans file was written
                        break;
					}
				}
				myProc.Close();
			}
			catch(Exception ex)
			{
				util.show_and_log(
					string.Format("NUMMRIT simulation raised the following exception: {0}",ex.Message));
				this.Cursor = Cursors.Default;
				return;
			}
			// See if we can retrieve a simulation
			if(ss_util.get_trans(pathTransition, gp, sp, p, q) > 0)
			{
				// When get_trans returns a positive count, the calculated array is freed,
				// reallocated and regenerated. calc_max is held at 100 or more, so calc_scale puts
				// the tallest line at 80% of the panel height. For example, dysize 500 and
				// calc_max 2000 give 0.2.
				util.free_calc(gp);
				util.alloc_calc(gp, p, q);
				graph_util.genspec(gp, sp, q);
				gp.calc_max = Math.Abs(util.dscan(gp.calc_array, q.SI,0,q.SI));
				if(gp.calc_max < 100)
				{
					gp.calc_max = 100;
				}

				gp.calc_scale = gp.dysize*0.8/gp.calc_max;
			}
			// nullify the calc_pars for display
			for(i=0; i<sp.n_trans;i++)
			{
				// Every transition's observed frequency is cleared before get_at_file reads the
				// assigned-transition file back in.
				gp.calc_peaks[i].obs_freq = 0.0;
			}

			ss_util.get_at_file(pathAssTrans, gp, sp);

			DrawingPanel.Invalidate();
			StatusStripLabel2.Text = "NUMMRIT Simulation Complete";
			if(gp.log_on)
			{
				util.log_error("NUMMRIT Simulation Complete");
			}
			StatusStripLabel1.Text = "Ready";
			StatusStrip.Refresh();
			// return the mode to DNMR if mode was switched from DNMR
			if (temp_mode_change)
			{
				// Restores the DNMR3 mode that was switched off at the start of this run.
				sp.calc_mode = (int) sim_types.DNMR3_MODE;
			}
			this.Cursor = Cursors.Default;
		}
		#endregion

		#endregion
	}
}
