/*
 * Scrolls the main window's 1D spectrum and FID views horizontally. While the bar is dragged,
 * ScrollBar_Scroll moves the visible window to the bar's position, redraws straight onto gr and
 * sets scrolled. When the pointer then leaves the bar, ScrollBar_MouseLeave repeats the drawing
 * onto the grBm bitmap, invalidates DrawingPanel and clears the flag. refresh_bitmap redraws the
 * other (2D) views onto grBm.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace SpinWorks
{
	public partial class SW_main : System.Windows.Forms.Form
	{
		private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			scrolled = true;
			// Mode 1 draws nothing, but scrolled is already set, so leaving the bar still triggers
			// a redraw.
			if (gp.display_mode == 1)
			{
				return;
			}
			if (gp.display_mode == 0)
			{
				// Half the current width is kept, so the view's width stays the same while its
				// centre moves.
				double temp = (gp.freq1 - gp.freq2) / 2;
				// ScrollBar.Value counts thousandths of q.SF * q.SW below q.offset; for example,
				// 500 centres the view half that span below the offset.
				double cent = q.offset - q.SF * q.SW * (double) (ScrollBar.Value) / 1000;
				gp.freq1 = cent + temp;
				gp.freq2 = cent - temp;
				SolidBrush EraseBrush = new SolidBrush(gp.back_colour);
				gr.FillRectangle(EraseBrush, 0, 0, gp.dxsize, gp.dysize);
				graph_util.draw_spect(gr, gp.freq1, gp.freq2, gp.expt_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize, gp.data_array, 2, gp.spect_colour, gp, q);
				if (gp.calc_array != null && gp.show_simulated)
				{
					graph_util.draw_spect(gr, gp.freq1, gp.freq2, gp.calc_scale, 0, gp.calc_y_offset, gp.dxsize, gp.dysize, gp.calc_array, 2, gp.sim_colour, gp, q);
				}
				graph_util.draw_stack(gr, gp);
				graph_util.draw_axis(gr, gp.freq1, gp.freq2, 0, gp.axis_offset, gp.dxsize, gp, q, q_f1);
				if (!(gp.integ_mode) && !(gp.phase_mode) && gp.show_simulated && gp.calc_array != null)
				{
					graph_util.set_cursor(gp.trans_index, gr, gp, sp, q);
				}
				EraseBrush.Dispose();
			}
			else if (gp.display_mode == 3)
			{
				double temp = (gp.t2 - gp.t1) / 2;
				// The centre is a fraction Value/1000 of the total time dwell * TD/2, so 250
				// centres the view a quarter of the way in.
				double cent = q.dwell * q.TD / 2 * (ScrollBar.Value /1000.0);
				gp.t1 = cent - temp;
				gp.t2 = cent + temp;
				SolidBrush EraseBrush = new SolidBrush(gp.back_colour);
				gr.FillRectangle(EraseBrush, 0, 0, gp.dxsize, gp.dysize);
				// TD counts interleaved values, so there are TD/2 complex points, with the real
				// part at even indices and the imaginary part at odd ones.
				double[] rdata = new double[q.TD / 2];
				double[] idata = new double[q.TD / 2];
				try
				{
					if (q.data_mode == 0 && gp.fid != null)
					{
						for (int i = 0; i < q.TD / 2; i++)
						{
							rdata[i] = gp.fid[i * 2];
							idata[i] = gp.fid[i * 2 + 1];
						}
					}
					else
					{
						// 2D or pseudo 2D
						for (int i = 0; i < q.TD / 2; i++)
						{
							// For 2D data, the row selected by block_2D of ser is shown.
							rdata[i] = gp.ser[gp.block_2D, i * 2];
							idata[i] = gp.ser[gp.block_2D, i * 2 + 1];
						}
					}
				}
				catch (System.Exception ex)
				{
					util.show_and_log(string.Format("ScrollBar_Scroll(): \n{0}", ex.Message));
					// A failed copy aborts the redraw and leaves the cleared area blank.
					return;
				}
				graph_util.draw_fid(gr, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize, rdata, 2, gp.spect_colour, gp, q);
				// The imaginary trace uses the same scale but is drawn 300 further along the y
				// offset.
				graph_util.draw_fid(gr, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset + 300, gp.dxsize, gp.dysize, idata, 2, gp.sim_colour, gp, q);
				graph_util.draw_fid_axis(gr, gp.t1, gp.t2, gp.axis_offset, gp.dxsize, gp, q, q_f1);
				EraseBrush.Dispose();
			}
			gp.cursor_flag = 0;
		}

		private void ScrollBar_MouseLeave(object sender, EventArgs e)
		{
			if (scrolled)
			{
				// The final scroll position is drawn again, this time into the bitmap that backs
				// the panel.
				SolidBrush EraseBrush = new SolidBrush(gp.back_colour);
				grBm.FillRectangle(EraseBrush, 0, 0, gp.dxsize, gp.dysize);
				if (gp.display_mode == 0)
				{
					graph_util.draw_spect(grBm, gp.freq1, gp.freq2, gp.expt_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize, gp.data_array, 2, gp.spect_colour, gp, q);
					if (gp.calc_array != null && gp.show_simulated)
					{
						graph_util.draw_spect(grBm, gp.freq1, gp.freq2, gp.calc_scale, 0, gp.calc_y_offset, gp.dxsize, gp.dysize, gp.calc_array, 2, gp.sim_colour, gp, q);
					}
					graph_util.draw_stack(grBm, gp);
					graph_util.draw_axis(grBm, gp.freq1, gp.freq2, 0, gp.axis_offset, gp.dxsize, gp, q, q_f1);
					EraseBrush.Dispose();
				}
				else if (gp.display_mode == 3)
				{
					// DISP_MODE_FID
					double[] rdata = new double[q.TD / 2];
					double[] idata = new double[q.TD / 2];
					try
					{
						if (q.data_mode == 0 && gp.fid != null)
						{
							for (int i = 0; i < q.TD / 2; i++)
							{
								rdata[i] = gp.fid[i * 2];
								idata[i] = gp.fid[i * 2 + 1];
							}
						}
						else
						{
							// 2D or pseudo 2D
							for (int i = 0; i < q.TD / 2; i++)
							{
								rdata[i] = gp.ser[gp.block_2D, i * 2];
								idata[i] = gp.ser[gp.block_2D, i * 2 + 1];
							}
						}
					}
					catch (System.Exception ex)
					{
						MessageBox.Show(string.Format("ScrollBar_Scroll(): \n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
						util.log_error(string.Format("ScrollBar_Scroll(): \n{0}", ex.Message));
						// Returning here skips the Invalidate and leaves scrolled set.
						return;
					}
					graph_util.draw_fid(grBm, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize, rdata, 2, gp.spect_colour, gp, q);
					graph_util.draw_fid(grBm, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset + 300, gp.dxsize, gp.dysize, idata, 2, gp.sim_colour, gp, q);
					graph_util.draw_fid_axis(grBm, gp.t1, gp.t2, gp.axis_offset, gp.dxsize, gp, q, q_f1);
					EraseBrush.Dispose();
				}
				else
				{
					// Views other than spectrum or FID are redrawn by refresh_bitmap.
					refresh_bitmap();
					EraseBrush.Dispose();
				}
				gp.cursor_flag = 0;
				DrawingPanel.Invalidate();
			}
			// The flag is cleared so that leaving the bar without scrolling does not redraw.
			scrolled = false;
		}

		private void refresh_bitmap()
		{
			// Spectrum and FID modes are drawn by the scroll handlers, so nothing is done here.
			if (gp.display_mode == 0 || gp.display_mode == 3)
			{
				return;
			}
			else
			{
				gp.new_2D_view = false;
				// When data_mode is 2 and mode_3D is 1, q_f2 is passed instead of q_f1.
				if (q.data_mode == 2 && gp.mode_3D == 1)
				{
					graph_util_2D.draw_2D_view(grBm, gp, q, q_f2, false);
				}
				else
				{
					graph_util_2D.draw_2D_view(grBm, gp, q, q_f1, false);
				}
			}
		}

		/// <summary>
		/// Container components are released only on explicit disposal, before the base form is
		/// disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
