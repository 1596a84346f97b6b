/*
 * Draws the spectrum and FID views onto a GDI+ Graphics surface, and also computes the simulated
 * spectrum. draw_1D_view and draw_FID_view are the entry points: each clears the background, then
 * adds traces, stack, integrals, axis, cursors and text, so later items paint over earlier ones.
 * Data point i maps to frequency q.offset - i*q.hzperpt, and then to pixel (f1 -
 * frequency)/hzperpix, with f1 at the left edge; FID points use time i*q.dwell instead. Most
 * routines convert with Convert.ToInt32 inside try/catch, and on failure they log and return.
 * State is shared through global_par: draw_1D_view sets gp.hzperpix for the marker routines,
 * draw_integ writes integral values back, and genspec fills gp.calc_array for later drawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
	/// <summary>
	/// All members are static, so callers pass the Graphics and parameter objects on every call;
	/// the only shared statics are tempr/tempi and out_of_sw.
	/// </summary>
	internal class graph_util
	{
	//
	// class of utilities that draw a graph/plot on bitmap with graphics abilities 
	//
		public const int MAX_DISP_BUFF = 200000;
		/// <summary>
		/// Imaginary part (and, on the next line, real part) that draw_spect reads in phase mode at
		/// the same indices as the drawn points; nothing here fills them, so they must cover every
		/// index up to the last point drawn.
		/// </summary>
		public static double[] tempi;				// temp storage for phase correction 
		public static double[] tempr;
		/// <summary>
		/// ln 2, used in genspec's gaussian so that a line falls to half height at the chosen
		/// width.
		/// </summary>
		public const double M_LN2 = 0.693147181;
		/// <summary>
		/// Set by set_cursor when the selected transition lies outside the spectral window; while
		/// true, the transition info text is not drawn.
		/// </summary>
		static bool out_of_sw;
		//---------------------------------------------
		public static void draw_1D_view(Graphics gr, global_par gp, sim_par sp, data_par q, data_par q_ind)
		{
			// spectra window drawing function, called from within Paint() event
			Pen pen1d = new Pen(Color.Blue);
			Pen cursor_pen = new Pen(Color.Red);
			Brush brush = new SolidBrush(gp.back_colour);
			Brush brushb = new SolidBrush(gp.axis_colour);
			Font fnt = new System.Drawing.Font("Verdana", (float)SW_main.font_height, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			util.check_order(gp);
			// Hz per pixel, with freq1 at pixel 0 and freq2 at pixel dxsize-1: 1000 Hz to 0 Hz on
			// 1001 px gives 1. It is stored in gp because draw_peaks, showmatch and set_cursor
			// read it, so it must be set before they run.
			gp.hzperpix = (gp.freq1 - gp.freq2) / (gp.dxsize - 1);
			// Clearing first lets every later item paint over the background in call order.
			gr.FillRectangle(brush, 0, 0, gp.dxsize, gp.dysize);
			if (gp.show_zero_line)
			{
				// The zero line sits where draw_spect places a value of 0, dysize - expt_y_offset.
				gr.DrawLine(pen1d, 0, gp.dysize - gp.expt_y_offset, gp.dxsize, gp.dysize - gp.expt_y_offset);
			}
			if ((gp.data_array != null) && gp.show_spectrum)
			{
				draw_spect(gr, gp.freq1, gp.freq2, gp.expt_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize,
					gp.data_array, 2, gp.spect_colour, gp, q);
			}
			// The simulation is hidden in phase mode, where draw_spect draws the experimental data
			// from tempr/tempi instead.
			if ((gp.calc_array != null) && gp.show_simulated && (!gp.phase_mode))
			{
				double scale;
				// In calc_mode 2 the simulation uses the experimental scale, so the two traces can
				// be compared directly.
				if (sp.calc_mode == 2) scale = gp.expt_scale;
				else scale = gp.calc_scale;
				draw_spect(gr, gp.freq1, gp.freq2, scale, 0, gp.calc_y_offset, gp.dxsize,
					gp.dysize, gp.calc_array, 2, gp.sim_colour, gp, q);
			}

			// Stacked traces are drawn after the main traces, so they paint over them.
			draw_stack(gr, gp);              // display stack if turned on 

			if ((gp.data_array != null))
			{
				// Integrals need the experimental data and at least one integral, and are drawn
				// with a 120 px offset.
				if (gp.integ_mode || gp.show_integrals)
				{
					if (gp.n_integrals > 0)
						draw_integ(gr, gp.freq1, gp.freq2, gp.integ_scale, 120, gp, q);
				}
			}
					// all the visual side effects done before 
					// now it's time for the axis draw 
			draw_axis(gr, gp.freq1, gp.freq2, 0, gp.axis_offset, gp.dxsize, gp, q, q_ind);
			draw_scale_button_labels_1D(gr, gp);
			// Cursor x positions come from SW_main statics; flag 1 draws one red line and flag 2
			// draws two.
			if (gp.cursor_flag == 1)
			{			// single cursor 
				gr.DrawLine(cursor_pen, SW_main.cursor1_x, 0, SW_main.cursor1_x, gp.dysize);
			}
			else if (gp.cursor_flag == 2)	// double cursor
			{
				gr.DrawLine(cursor_pen, SW_main.cursor1_x, 0, SW_main.cursor1_x, gp.dysize);
				gr.DrawLine(cursor_pen, SW_main.cursor2_x, 0, SW_main.cursor2_x, gp.dysize);
			}
			if (gp.adjust_mi)
			{			// display minimum intensity line 
				// The minimum intensity line is drawn at data_max*pp_thresh on the experimental
				// scale: dysize 600, expt_scale 0.001, data_max 100000, pp_thresh 0.05 and no
				// offset give y = 595. It is skipped when within 10 px of the top.
				int ypos = gp.dysize - (int)(gp.expt_scale * gp.data_max * gp.pp_thresh) - gp.expt_y_offset;
				if ((ypos > 10) && (gp.data_array != null))
					gr.DrawLine(Pens.Magenta, 0, ypos, gp.dxsize, ypos);
			}
			// When q.data_mode is 1 and display_mode is 0, the caption shows the 1-based block
			// number and that block's frequency in ppm on the q_ind axis, (q_ind.offset -
			// block*q_ind.hzperpt)/q_ind.SF.
			if ((q.data_mode == 1) && (gp.display_mode == 0) && (gp.data_array != null)) // show block number in 2D data 
				gr.DrawString(String.Format("Block # {0}   {1:F3} ppm", gp.block_2D + 1, (q_ind.offset - gp.block_2D * q_ind.hzperpt) / q_ind.SF), fnt, brushb, 3, 50);
			
			// The assignment cursor is left out in integral and phase modes.
			if ((!gp.integ_mode) && (!gp.phase_mode) && gp.show_simulated && (gp.calc_array != null))
			{
				set_cursor(gp.trans_index, gr, gp, sp, q);			// display transition assignment cursor
			}
			if (gp.match_on)
			{			// display the simulation and assignment markers
				// Match mode adds the assignment links and the peak labels on top of everything
				// drawn so far.
				showmatch(gr, gp, sp, q);
				draw_peaks(gr, gp, q);
			}
			gr.DrawString(gp.plot_title, fnt, brushb, 3, 10);		// plot title
			// The vertical scale is shown multiplied by 10000.
			gr.DrawString(string.Format(SW_main.num_format, "vertical scale = {0:G4}",
				gp.expt_scale * 10000.0), fnt, brushb, 3, gp.dysize - gp.axis_offset - 20);
			pen1d.Dispose();
			cursor_pen.Dispose();
			fnt.Dispose();
			brush.Dispose();
			brushb.Dispose();
		}
		//----------------------------------------------
		public static void draw_FID_view(Graphics gr, global_par gp, data_par p, data_par q, data_par q_ind)
		{
			// FID drawing function, see Paint() event
			Pen cursor_pen = new Pen(Color.Red);
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			Brush brush = new SolidBrush(gp.back_colour);
			Brush brushb = new SolidBrush(gp.axis_colour);
			Brush spbrush = new SolidBrush(gp.spect_colour);
			Brush simbrush = new SolidBrush(gp.sim_colour);
			// clear the background 
			gr.FillRectangle(brush, 0, 0, gp.dxsize, gp.dysize);
			// draw a line on zero
			gr.DrawLine(Pens.Navy, 0, gp.dysize - gp.expt_y_offset, gp.dxsize, gp.dysize - gp.expt_y_offset);
			// The swap is written back to gp, so the stored range stays ordered for draw_fid_axis
			// and for later paints.
			if (gp.t1 > gp.t2)
			{					// when scaling fid display, t1 should
				double temp;	// always be smaller than t2
				temp = gp.t1;
				gp.t1 = gp.t2;
				gp.t2 = temp;
			}
			// without data (a reader that failed) there is nothing to draw
			if (q.TD / 2 == 0) return;
			// setup the data arrays that will be displayed 
			double[] spec_real = new double[q.TD / 2];
			// gp.fid and gp.ser hold interleaved real/imaginary pairs, so TD values give TD/2
			// complex points: TD = 8 takes real parts from indices 0, 2, 4 and 6.
			double[] spec_imag = new double[q.TD / 2];
			try
			{
				// 1D data reads gp.fid; any other mode shows row gp.block_2D of gp.ser.
				if (q.data_mode == 0 && gp.fid != null)
				{
					for (int i = 0; i < q.TD / 2; i++)
					{
						spec_real[i] = gp.fid[i * 2];
						spec_imag[i] = gp.fid[(i * 2) + 1];
					}
				}
				else
				{
					for (int i = 0; i < q.TD / 2; i++)
					{
						spec_real[i] = gp.ser[gp.block_2D, (i * 2)];
						spec_imag[i] = gp.ser[gp.block_2D, (i * 2) + 1];
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while unpacking, such as a short array, skips the rest of the FID
				// paint.
				util.log_error(string.Format("draw_fid_view(): \n{0}", e.Message));
				return;
			}

			// draw the real and imaginary fid
			draw_fid(gr, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize, spec_real, 2, gp.spect_colour, gp, q);
			gr.DrawString("real", fnt, spbrush, gp.dxsize - 50, gp.dysize - 80);
			// The imaginary trace gets 300 px more offset, so it is drawn above the real one.
			draw_fid(gr, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset + 300, gp.dxsize, gp.dysize, spec_imag, 2, gp.sim_colour, gp, q);
			gr.DrawString("imag", fnt, simbrush, gp.dxsize - 50, gp.dysize - 100);

			// draw the apodization window if the window function != none 
			draw_window(gr, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize, 1, Color.Coral, gp, p, q);
			// The window curve is laid over both traces with matching offsets.
			draw_window(gr, gp.t1, gp.t2, gp.fid_scale, 0, gp.expt_y_offset + 300, gp.dxsize, gp.dysize, 1, Color.Coral, gp, p, q);

			// draw the axis and figure out the tick spacing and position
			draw_fid_axis(gr, gp.t1, gp.t2, gp.axis_offset, gp.dxsize, gp, q, q_ind);
			draw_scale_button_labels_1D(gr, gp);

			if (gp.cursor_flag == 1)
			{			// single cursor 
				gr.DrawLine(cursor_pen, SW_main.cursor1_x, 0, SW_main.cursor1_x, gp.dysize);
			}
			else if (gp.cursor_flag == 2)
			{  // double cursor
				gr.DrawLine(cursor_pen, SW_main.cursor1_x, 0, SW_main.cursor1_x, gp.dysize);
				gr.DrawLine(cursor_pen, SW_main.cursor2_x, 0, SW_main.cursor2_x, gp.dysize);
			}
			gr.DrawString(gp.plot_title, fnt, brushb, 3, 10);		// plot title
			gr.DrawString(string.Format(SW_main.num_format, "vertical scale = {0:G4}",
				gp.expt_scale * 10000.0), fnt, brushb, 3, gp.dysize - gp.axis_offset - 20);
			fnt.Dispose();
			cursor_pen.Dispose();
			brush.Dispose();
			brushb.Dispose();
			spbrush.Dispose();
			simbrush.Dispose();
		}
		//-------------------------------------------------   
		public static void draw_axis(Graphics gr, double f1, double f2, int x_offset, int y_offset, int xsize, global_par gp, data_par q, data_par q_ind)
		{
			// draw the frequency axis
			double SW = 0.1, rtemp;
			// A span under 1e-6 gives no usable tick step, so nothing is drawn.
			if (Math.Abs(f1-f2) < 0.000001)
			{
				util.log_error("draw axis(): freq range too small");
				return;
			}
			double first_tick, second_tick, temp, tick_space;
			int x, y, pwr_10, tick_width;
			string str;
			double delta;
			Pen draw_pen = new Pen(gp.axis_colour);
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			Brush brush = new SolidBrush(gp.axis_colour);
			// For a ppm axis the range is divided by SF, taken from q_ind when a 2D view is
			// rotated and from q otherwise.
			if (gp.axis_unit == 1)
			{
				if (gp.rotate_2D && gp.display_mode == 1)
				{
					f1 = f1 / q_ind.SF;
					f2 = f2 / q_ind.SF;
				}
				else
				{
					f1 = f1 / q.SF;
					f2 = f2 / q.SF;
				}
			}
			pwr_10 = 0;
			// The span is reduced to a mantissa temp in [1,10) and a power pwr_10: a 3.7 span
			// gives 3.7 and 0, 2500 gives 2.5 and 3, and 0.04 gives 4.0 and -2. f1 must be above
			// f2 here, so that the span is positive.
			temp = (f1 - f2);
			delta = ((f1 - f2) / (xsize - 1));
			if (temp >= 1.0)
			{
				while (temp >= 10.0)
				{
					temp = temp / 10.0;		// figure out power of 10
					pwr_10 = pwr_10 + 1;	// and size of tick space
				}
			}
			else
			{
				while (temp < 1.0)
				{
					temp = temp * 10.0;
					pwr_10 = pwr_10 - 1;
				}
			}
			// determine tick spacing, these values and conditionals NOT to be changed !
			if (Math.Abs(f1) < 10000)
			{
				if ((temp < 1.0) && (temp >= 0.5)) SW = 0.02;
				else if ((temp < 2.0) && (temp >= 1.0)) SW = 0.05;
				else if ((temp < 5.0) && (temp >= 2.0)) SW = 0.1;
				else if ((temp < 10.0) && (temp >= 5.0)) SW = 0.2;
			}
			else
			{
				if ((temp < 1.0) && (temp >= 0.5)) SW = 0.05;
				else if ((temp < 2.0) && (temp >= 1.0)) SW = 0.1;
				else if ((temp < 5.0) && (temp >= 2.0)) SW = 0.2;
				else if ((temp < 10.0) && (temp >= 5.0)) SW = 0.5;
			}
			// The minor step is picked as a fraction of 10^pwr_10 from the mantissa. Steps are
			// coarser (0.05 to 0.5) when |f1| reaches 10000 or the plot is under 600 px wide, and
			// finer (0.02 to 0.2) otherwise. Example: mantissa 3.7 on a 1000 px axis with f1 =
			// 9.93 gives 0.1.
			if (Math.Abs(f1) >= 10000 || xsize < 600)
			{
				if ((temp < 1.0) && (temp >= 0.5)) SW = 0.05;
				else if ((temp < 2.0) && (temp >= 1.0)) SW = 0.1;
				else if ((temp < 5.0) && (temp >= 2.0)) SW = 0.2;
				else if ((temp < 10.0) && (temp >= 5.0)) SW = 0.5;
			}
			else
			{
				if ((temp < 1.0) && (temp >= 0.5)) SW = 0.02;
				else if ((temp < 2.0) && (temp >= 1.0)) SW = 0.05;
				else if ((temp < 5.0) && (temp >= 2.0)) SW = 0.1;
				else if ((temp < 10.0) && (temp >= 5.0)) SW = 0.2;
			}
			// SW becomes the absolute tick step (0.1 × 10^0 = 0.1 in the example), while rtemp
			// keeps the unscaled fraction for the label test below.
			tick_space = Math.Pow(10.0, pwr_10);
			rtemp = SW;
			SW = SW * tick_space;
			try
			{
				// (f1 - SW)/SW is rounded to whole steps, so the first tick lies half to one and a
				// half steps below f1 and to the right of the left edge. Example: f1 = 9.93 and SW
				// = 0.1 give round(98.3) = 98, so the first tick is 9.8. A quotient outside int
				// range makes Convert.ToInt32 throw, which ends the axis.
				first_tick = SW * Convert.ToInt32((f1 - SW) / SW);
			}
			catch (Exception e)
			{
				util.show_and_log(string.Format("axis first_tick conversion {0}", e.Message));
				return;
			}
			// The first tick is expressed in mantissa units, so the test below can tell whether it
			// falls on a multiple of twice the step.
			second_tick = first_tick / tick_space;
			if (gp.display_mode == 0)
				x = x_offset;
			else
				x = gp.left_2D + x_offset;
			y = gp.dysize - y_offset;
			string axis_label;
			if (gp.display_mode == 0)
			{		// 1D axis
				if (gp.axis_unit == 0)
					// draw the axis label 
					gr.DrawString("Hz", fnt, brush, 3, y + 10);
				else if (gp.axis_unit == 1)
					gr.DrawString("PPM", fnt, brush, 3, y + 10);
			}
			else
			{									// 2D axis 
				axis_label = "";
				// Rotated views name the indirect axis, F2 or F1 for data_mode 2 depending on
				// mode_3D, and F1 otherwise; unrotated views name F3 for data_mode 2 and F2
				// otherwise.
				if (gp.rotate_2D)
				{
					if ((q.data_mode == 2) && (gp.mode_3D == 1))
					{
						if (gp.axis_unit == 0)
							axis_label = "Hz Y (F2)";
						else if (gp.axis_unit == 1)
							axis_label = "PPM Y (F2)";
					}
					else if ((q.data_mode == 2) && (gp.mode_3D == 0))
					{
						if (gp.axis_unit == 0)
							axis_label = "Hz Z (F1)";
						else if (gp.axis_unit == 1)
							axis_label = "PPM Z (F1)";
					}
					else
					{
						if (gp.axis_unit == 0)
							axis_label = "Hz (F1)";
						else if (gp.axis_unit == 1)
							axis_label = "PPM (F1)";
					}
				}
				else
				{
					if ((q.data_mode == 2))
					{
						if (gp.axis_unit == 0)
							axis_label = "Hz X (F3)";
						else if (gp.axis_unit == 1)
							axis_label = "PPM X (F3)";
					}
					else
					{
						if (gp.axis_unit == 0)
							axis_label = "Hz (F2)";
						else if (gp.axis_unit == 1)
							axis_label = "PPM (F2)";
					}
				}
				gr.DrawString(axis_label, fnt, brush, gp.left_2D + x_offset, y + 10);
			}
			temp = first_tick;
			try
			{
				// The first tick is labelled (0) or short (1) depending on whether second_tick
				// divides evenly by 2*rtemp, or by 4*rtemp for very small or very large steps. 9.8
				// / 0.2 = 49 leaves no remainder, so 9.8 gets a label.
				if ((SW < 0.001) || (SW > 10000))
				{
					if ((second_tick / (4.0 * rtemp) - Convert.ToInt32(second_tick / (4.0 * rtemp))) > 0.001)
						tick_width = 1;  					// the 1 condition refers to a tick w/o label
					else
						tick_width = 0;
				}
				else
				{
					if ((second_tick / (2.0 * (rtemp)) - Convert.ToInt32(second_tick / (2.0 * rtemp))) > 0.001)
						tick_width = 1;
					else
						tick_width = 0;
				}
			}
			catch (Exception e)
			{
				util.show_and_log(string.Format("axis bad tic_space conversion {0}", e.Message));
				return;
			}
			int right_side;
			if (gp.display_mode == 0)
				right_side = xsize;
			else
				right_side = xsize + gp.left_2D + x_offset;
			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Center;
			// Tick values fall by one SW per pass, which moves x to the right; each pass draws the
			// axis segment from the previous tick and then the tick itself.
			while (x < right_side)
			{
				int last_x;
				last_x = x;  								// save last x
				try
				{
					if (gp.display_mode == 0)
						x = Convert.ToInt32((f1 - temp) / delta);// x is the current pixel
					else
						x = Convert.ToInt32((f1 - temp) / delta) + gp.left_2D + x_offset;
				}
				catch (Exception e2)
				{
					util.show_and_log("draw_axis(), bad x " + e2.Message);
					return;
				}
				// The last tick is clamped to the right edge, so the final segment stops at the
				// plot border.
				if (x >= right_side) x = right_side;
				gr.DrawLine(draw_pen, last_x, y, x, y);  	// draw horiz. line from last pixel
						//figure out if a vert. tick is to be drawn
				if (tick_width == 0)
				{								// wide tick, i.e. w/ label
					gr.DrawLine(draw_pen, x, y, x, y + 10);
					int tmp;
					int tmp2;
					if (gp.display_mode == 0)
					{
						tmp = right_side - 20;
						tmp2 = 70;
					}
					else
					{
						tmp = right_side;
						tmp2 = gp.left_2D + 70 + x_offset;
					}
					// Labels are skipped within 70 px of the start, where the unit caption sits,
					// and in 1D within 20 px of the right edge.
					if ((x > tmp2) && (x < tmp))
					{
						// Decimal places follow the step size, e.g. a 0.05 step prints F2 and a
						// 0.5 step prints F1; steps of 1 and above print whole numbers.
						if (SW < 0.001)
							str = string.Format(SW_main.num_format, "{0:F4}", temp);
						else if (SW < 0.01)
							str = string.Format(SW_main.num_format, "{0:F3}", temp);
						else if (SW < 0.1)
							str = string.Format(SW_main.num_format, "{0:F2}", temp);
						else if (SW < 1.0)
							str = string.Format(SW_main.num_format, "{0:F1}", temp);
						else if (SW < 10.0)
							str = string.Format(SW_main.num_format, "{0:F0}", temp);
						else if (SW < 100)
							str = string.Format(SW_main.num_format, "{0:F0}", temp);
						else if (SW < 1000)
							str = string.Format(SW_main.num_format, "{0:F0}", temp);
						else if (SW < 10000)
							str = string.Format(SW_main.num_format, "{0:F0}", temp);
						else if (SW < 100000)
							str = string.Format(SW_main.num_format, "{0:F0}", temp);
						else
							str = string.Format(SW_main.num_format, "{0:F0}", temp);
						string tstr = str.Trim();
						gr.DrawString(tstr, fnt, brush, x, y + 10, sformat);
					}

					// Flipping tick_width makes labelled and short ticks alternate, so labels
					// appear every second step (0.2 in the example).
					tick_width = 1;
				}
				else
				{
					gr.DrawLine(draw_pen, x, y, x, y + 5);
					tick_width = 0;
				}
				temp = temp - SW;    						// go to next tick
			}
			gr.DrawLine(draw_pen, x, y, right_side, y);		// draw the remaining portion of the axis
			// In phase mode the pivot point is turned into a frequency, q.offset - pivot*hzperpt,
			// converted to ppm on a ppm axis, then to a pixel, and marked with a 3 px orange line.
			if (gp.phase_mode)
			{								// draw pivot line if in phase mode
				Pen pivot_pen = new Pen(Color.Orange);
				try
				{
					if (gp.axis_unit == 0)
						x = Convert.ToInt32((f1 - (q.offset - (gp.pivot * q.hzperpt))) / delta);
					else if (gp.axis_unit == 1)
						x = Convert.ToInt32((f1 - (q.offset - (gp.pivot * q.hzperpt)) / q.SF) / delta);
				}
				catch (Exception e2)
				{
					util.show_and_log("draw_axis(), bad pivot x " + e2.Message);
					return;
				}
				if (gp.display_mode == 1)
					x = x + gp.left_2D + x_offset;
				pivot_pen.Width = 3;
				gr.DrawLine(pivot_pen, x, y + gp.axis_offset, x, gp.dysize - gp.axis_offset);
				pivot_pen.Dispose();
			}
			draw_pen.Dispose();
			fnt.Dispose();
		}
		//---------------------------------------
		public static void draw_fid_axis(Graphics gr, double t1, double t2, int axis_offset, int xsize, global_par gp, data_par q, data_par q_ind)
		{
			// draw the time axis
			double SW = 0.1, rtemp;
			double first_tick, second_tick, temp, tick_space;
			int x, y, pwr_10, tick_width;
			string str = string.Empty;
			double delta;
			// Without points there is no time scale to draw.
			if (q.TD == 0) return;
			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Center;
			Pen draw_pen = new Pen(gp.axis_colour);
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			Brush brush = new SolidBrush(gp.axis_colour);
			pwr_10 = 0;
			// Time runs left to right, so the span is t2 - t1 and tick values rise; draw_FID_view
			// orders t1 and t2 first. Normalisation follows draw_axis, with a single step table.
			temp = t2 - t1;
			delta = (temp / (xsize - 1));
			if (temp >= 1.0)
			{
				while (temp >= 10.0)
				{
					temp = temp / 10.0;			// figure out power of 10
					pwr_10 = pwr_10 + 1;		// and size of tick space
				}
			}
			else
			{
				while (temp < 1.0)
				{
					temp = temp * 10.0;
					pwr_10 = pwr_10 - 1;
				}
			}
			// determine tick spacing, these values and conditionals NOT to be changed !
			if ((temp < 1.0) && (temp >= 0.5)) SW = 0.02;
			else if ((temp < 2.0) && (temp >= 1.0)) SW = 0.05;
			else if ((temp < 5.0) && (temp >= 2.0)) SW = 0.1;
			else if ((temp < 10.0) && (temp >= 5.0)) SW = 0.2;
			tick_space = Math.Pow(10.0, pwr_10);
			rtemp = SW;
			SW = SW * tick_space;
			try
			{
				// (t1 + SW)/SW is rounded so the first tick sits half to one and a half steps
				// after t1: t1 = 0 and SW = 0.02 give 0.02.
				first_tick = SW * Convert.ToInt32((t1 + SW) / SW);
			}
			catch (Exception e2)
			{
				util.show_and_log("fid_axis(), bad first tick " + e2.Message);
				return;
			}
			second_tick = first_tick / tick_space;
			x = 0; 			// row axis starts at 0 for fid's
			y = gp.dysize - axis_offset;
			// draw the axis label 
			gr.DrawString("Sec", fnt, brush, 3, y + 10);

			// tick_width... flagging for short (zero) or long ticks with labels
			temp = first_tick;
			try
			{
				// Same label test as in draw_axis, but on the absolute remainder.
				if (Math.Abs(second_tick / (2.0 * rtemp) - Convert.ToInt32(second_tick / (2.0 * rtemp))) > 0.001)
					tick_width = 1;  					// tick_width is either 0 for long, 1 for short
				else
					tick_width = 0;
			}
			catch (Exception e4)
			{
				util.show_and_log("fid_axis() " + e4.Message);
				return;
			}
			int right_side;
			// Ticks run up to gp.dxsize while delta uses the xsize argument; draw_FID_view passes
			// gp.dxsize for both.
			right_side = gp.dxsize;
			while (x < right_side)
			{
				int last_x;
				last_x = x;  								// save last x
				try
				{
					// With t1 = 0, delta 0.0005 s and a tick at 0.02 s, x = 40.
					x = Convert.ToInt32((temp - t1) / delta);	// x is the current pixel
				}
				catch (Exception e3)
				{
					util.show_and_log("fid_axis(), bad x " + e3.Message);
					return;
				}
				if (x >= right_side) x = right_side;
				gr.DrawLine(draw_pen, last_x, y, x, y);  	// draw horiz. line from last pixel

				//figure out if a vert. tick is to be drawn
				if (tick_width == 0)
				{								// wide tick, i.e. w/ label
					gr.DrawLine(draw_pen, x, y, x, y + 10);
					int tmp = right_side - 20;
					int tmp2 = 70;
					if ((x > tmp2) && (x < tmp))
					{
						if (SW < 0.0001)
							str = string.Format(SW_main.num_format, "{0:F5}", temp);
						else if (SW < 0.001)
							str = string.Format(SW_main.num_format, "{0:F4}", temp);
						else if (SW < 0.01)
							str = string.Format(SW_main.num_format, "{0:F3}", temp);
						else if (SW < 0.1)
							str = string.Format(SW_main.num_format, "{0:F2}", temp);
						else if (SW < 1.0)
							str = string.Format(SW_main.num_format, "{0:F1}", temp);
						else if (SW < 10.0)
							str = string.Format(SW_main.num_format, "{0:F4}", temp);
						else if (SW < 100)
							str = string.Format(SW_main.num_format, "{0}", temp);
						else if (SW < 1000)
							str = string.Format(SW_main.num_format, "{0}", temp);
						else
							str = string.Format(SW_main.num_format, "{0}", temp);
						string tstr = str.Trim();
						gr.DrawString(tstr, fnt, brush, x, y + 10, sformat);
					}
					tick_width = 1;
				}
				else
				{
					gr.DrawLine(draw_pen, x, y, x, y + 5);
					tick_width = 0;
				}
				// Time ticks step upward, unlike the frequency axis.
				temp = temp + SW;    						// go to next tick
			}
			// draw the remaining portion of the axis
			gr.DrawLine(draw_pen, x, y, right_side, y);
			draw_pen.Dispose();
			brush.Dispose();
		}
		//---------------------------------------------------------
		public static void draw_spect(Graphics gr, double f1, double f2, double yscale, int xoffset, int yoffset, int xsize, int ysize, double[] array, int thresh, Color color, global_par gp, data_par q)
		{
		// draw a spectrum from array
			int[] xbuff = new int[MAX_DISP_BUFF];
			// Decimated screen points are gathered here; at most MAX_DISP_BUFF are kept and any
			// later ones are dropped without notice.
			int[] ybuff = new int[MAX_DISP_BUFF];
			int x, yc, y1, y2, lastx, lasty, i, np = 0;
			double phc;
			Pen speciesp_pen = new Pen(color);

			if (array == null) return;
			if (gr == null) {
				util.show_and_log("draw_spect(), null graphics?? ");
				return;
				}
			// freq1 = 4000 and freq2 = 3000 on xsize 1001 give 1 Hz per pixel.
			double hzperpix = (f1 - f2) / (xsize - 1);  // use the _argument_ values rather than gp->spect_hzperpix 
			// Phase mode doubles the vertical threshold, so fewer points are kept.
			if (gp.phase_mode) thresh = thresh * 2;
			try {
				// Index of the point at each window edge: point 0 sits at q.offset and frequency
				// falls by hzperpt per point. Offset 5000 and hzperpt 0.5 give y1 = 2000 for f1 =
				// 4000 and y2 = 4000 for f2 = 3000.
				y1 = Convert.ToInt32((q.offset - f1) / q.hzperpt);
				y2 = Convert.ToInt32((q.offset - f2) / q.hzperpt);
				}
			catch (Exception e) {
				util.show_and_log("draw_spect() " + e.Message);
				return;
				}

			// The range is clipped to 0..SI-1, and drawing stops if the array is shorter than the
			// range.
			if (y1 < 0) y1 = 0;				// check indices
			if (y2 >= q.SI) y2 = q.SI - 1;
			if (y2 >= array.Length) {
				util.show_and_log("draw_spect(), space allocation ");
				return;
				}
			if (y1 >= array.Length) return;
			if (hzperpix <= 0.0000000001) {
				util.show_and_log("draw_spect() Hz per Pix too small!");
				return;
				}
			i = 0;
			lasty = ysize - ((int)(array[y1] * yscale) - yoffset); // initial y
			if (lasty > (ysize - yoffset - gp.axis_offset - 2))
				lasty = ysize - gp.axis_offset - 2;
			if (lasty < 0) lasty = 0;
			// Because lastx starts at xoffset, the first point is kept only if its column differs
			// from that or its height jumps.
			lastx = xoffset;
			try {
				for (i = y1; i <= y2; i++) { 				//for each data point
					// Point i has frequency q.offset - i*hzperpt and is placed by its distance
					// down from f1; in the example, point 2000 lands at x = 0 and point 4000 at x
					// = 1000.
					x = Convert.ToInt32((f1 - q.offset + (i * q.hzperpt)) / hzperpix) + xoffset;
					if (!gp.phase_mode)
						yc = ysize - (int)(array[i] * yscale) - yoffset;
					else {
						// In phase mode the phase grows linearly across the spectrum, ph0 +
						// (i/SI)*ph1 degrees, which 0.0174533 turns into radians; the trace is
						// real*cos - imag*sin. With ph0 = 90 and ph1 = 0, each point shows
						// -tempi[i].
						phc = 0.0174533 * (gp.ph0 + ((double)i / (double)q.SI) * gp.ph1);
						yc = ysize - (int)(yscale * (tempr[i] * Math.Cos(phc) - tempi[i] * Math.Sin(phc))) - yoffset;
						}

					// Heights are clipped to stay two pixels above the axis band and no higher
					// than the top edge.
					if (yc > (ysize - gp.axis_offset - 2)) 
						yc = ysize - gp.axis_offset - 2;
	
					if (yc < 0) 
						yc = 0;
					// A point is kept when it moves to a new pixel column or its height changes by
					// more than thresh pixels. Dense data thus shrinks to about one point per
					// column, plus the steep flanks of peaks.
					if ((x != lastx) || (Math.Abs(yc - lasty) > thresh)) { 
						if (np < MAX_DISP_BUFF) {
							xbuff[np] = x;
							ybuff[np] = yc;
							np++;
							lastx = x;
							lasty = yc;
							}
					}
				}
			} catch (Exception e) {
				util.show_and_log("draw_spect() " + e.Message);
				return;
				}

			Point[] p1 = new Point[np];
			for (i = 0; i < np; i++)  {
					p1[i].X = xbuff[i];
					p1[i].Y = ybuff[i];
				}
			// Fewer than three kept points draws nothing.
			if (np > 2) 
					gr.DrawLines(speciesp_pen, p1);

			speciesp_pen.Dispose();
		}
		//-------------------------------
		public static void draw_fid(Graphics gr, double t1, double t2, double yscale, int xoffset, int yoffset, int xsize, int ysize, double[] array, int thresh, Color color, global_par gp, data_par q)
		{
			int[] xbuff = new int[MAX_DISP_BUFF];
			int[] ybuff = new int[MAX_DISP_BUFF];
			int x, yc, y1, y2, lastx, lasty, i, np = 0;
			Pen ms_pen = new Pen(color);

			if (array == null) {
				util.log_error("   draw_fid(): FID array is null");
				return;
                 }
			if (gr == null) {
				util.show_and_log("draw_fid(), null graphics?? ");
				return;
				}
			// Seconds per pixel from the requested window, e.g. t1 = 0, t2 = 0.5 and xsize 1001
			// give 0.0005 s.
			double sec_per_pix = (t2 - t1) / (xsize - 1);
			try {
				// Window edges become point indices through the dwell time: a dwell of 0.0001 s
				// turns t2 = 0.5 into point 5000.
				y1 = Convert.ToInt32(t1 / q.dwell);
				y2 = Convert.ToInt32(t2 / q.dwell);
				}
			catch (Exception e) {
				util.show_and_log("draw_fid() " + e.Message);
				return;
				}

			if (y1 < 0) y1 = 0;
			// Indices are limited to the TD/2 complex points the caller unpacked.
			if (y2 >= (q.TD / 2)) y2 = (q.TD / 2) - 1;
			if ((y2 >= array.Length) || (y1 >= array.Length)){
				util.show_and_log("draw_fid(), Space allocation error, SI > array length ");
				return;
				}
			if (sec_per_pix <= 0.0000000001) {
				util.show_and_log("draw_fid() sec per Pix too small!");
				return;
				}

			i = 0;
			lasty = ysize - ((int)(array[y1] * yscale) - yoffset); // initial y
			if (lasty > (ysize - yoffset - gp.axis_offset - 2))
				lasty = ysize - gp.axis_offset - 2;
			if (lasty < 0) lasty = 0;
			lastx = xoffset;
			try {
				for (i = y1; i <= y2; i++) { //for each data point
					// Point i sits at time i*dwell, so point 100 (0.01 s) lands at x = 20 in the
					// example.
					x = Convert.ToInt32((((double)i * q.dwell) - t1) / sec_per_pix) + xoffset;
					yc = ysize - (int)(array[i] * yscale) - yoffset;
					if (yc > (ysize - gp.axis_offset - 2)) 
						yc = ysize - gp.axis_offset - 2;

					if (yc < 0) 
						yc = 0;

					if ((x != lastx) || (Math.Abs(yc - lasty) > thresh)) { 
						if (np < MAX_DISP_BUFF) {
							xbuff[np] = x;
							ybuff[np] = yc;
							np++;
							lastx = x;
							lasty = yc;
							}
					}
				}
			} catch (Exception e) {
				util.show_and_log("draw_fid() " + e.Message);
				return;
				}

			Point[] p1 = new Point[np];
			for (i = 0; i < np; i++)  {
					p1[i].X = xbuff[i];
					p1[i].Y = ybuff[i];
				}
			if (np > 2) 
					gr.DrawLines(ms_pen, p1);
			ms_pen.Dispose();
		}
		//------------------------------------
		private static void draw_window(Graphics gr, double t1, double t2, double yscale, int xoffset, int yoffset, int xsize, int ysize, int thresh, Color color, global_par gp, data_par p, data_par q)
		{
			if (gr == null) {
				util.show_and_log("draw_window(), null graphics?? ");
				return;
				}
			// draw window . . . . 
			double[] array = new double[q.TD / 2];
			int i = 0;
			// A flat line at gp.raw_max is shaped in place by the chosen window routine, so the
			// curve is drawn on the same scale as the raw data.
			for (i = 0; i < (q.TD / 2); i++) array[i] = gp.raw_max;

			// WDW picks the routine: 1, 5, 6 and 7 get 2*p.LB and q.SW*q.SFO1, 3 and 4 get p.ssb,
			// and 2 draws only when GB is positive and LB negative. Any other value leaves the
			// flat line.
			if (p.WDW == 1) wfcn.do_em(array, (q.TD / 2), 2 * p.LB, q.SW * q.SFO1, false);
			else if (p.WDW == 2) {
				if ((p.GB > 0.0) && (p.LB < 0.0))
					wfcn.do_gm(array, (q.TD / 2), 2 * p.LB, p.GB, q.SW * q.SFO1, false);
				else
					return;
				} else if (p.WDW == 5) wfcn.do_traf(array, (q.TD / 2), 2 * p.LB, q.SW * q.SFO1, false);
				else if (p.WDW == 6) wfcn.do_trafs(array, (q.TD / 2), 2 * p.LB, q.SW * q.SFO1, false);
				else if (p.WDW == 3) wfcn.do_sine(array, (q.TD / 2), p.ssb);
				else if (p.WDW == 4) wfcn.do_qsine(array, (q.TD / 2), p.ssb);
				else if (p.WDW == 7) wfcn.do_gaussian(array, (q.TD / 2), 2 * p.LB, q.SW * q.SFO1, false);

			// draw
			int[] xbuff = new int[MAX_DISP_BUFF];
			int[] ybuff = new int[MAX_DISP_BUFF];
			int x, yc, y1, y2, lastx, lasty, np = 0;
			Pen ms_pen = new Pen(color);

			// From here the mapping, clipping and decimation match draw_fid.
			double sec_per_pix = (t2 - t1) / (xsize - 1);
			try {
				y1 = Convert.ToInt32(t1 / q.dwell);
				y2 = Convert.ToInt32(t2 / q.dwell);
				}
			catch (Exception e) {
				util.show_and_log("draw_window() " + e.Message);
				return;
				}

			if (y1 < 0) 			// check indices 
				y1 = 0;
			if (y2 >= (q.TD / 2)) 
				y2 = (q.TD / 2) - 1;
			if ((y2 >= array.Length) || (y1 >= array.Length)) {
				util.show_and_log("draw_window(), space allocation ");
				return;
				}
			if (sec_per_pix <= 0.0000000001) {
				util.show_and_log("draw_window() sec per Pix too small!");
				return;
				}
			i = 0;
			lasty = ysize - ((int)(array[y1] * yscale) - yoffset); // initial y
			if (lasty > (ysize - yoffset - gp.axis_offset - 2))
				lasty = ysize - gp.axis_offset - 2;
			if (lasty < 0) lasty = 0;
			lastx = xoffset;
			try {
				for (i = y1; i <= y2; i++) { //for each data point
					x = Convert.ToInt32((((double)i * q.dwell) - t1) / sec_per_pix) + xoffset;
					yc = ysize - (int)(array[i] * yscale) - yoffset;
					if (yc > (ysize - gp.axis_offset - 2)) 
						yc = ysize - gp.axis_offset - 2;

					if (yc < 0) 
						yc = 0;

					if ((x != lastx) || (Math.Abs(yc - lasty) > thresh)) { 
						if (np < MAX_DISP_BUFF) {
							xbuff[np] = x;
							ybuff[np] = yc;
							np++;
							lastx = x;
							lasty = yc;
							}
					}
				}
			} catch (Exception e) {
				util.show_and_log("draw_window() " + e.Message);
				return;
				}

			Point[] p1 = new Point[np];
			for (i=0; i < np; i++)
				{
				p1[i].X = xbuff[i];
				p1[i].Y = ybuff[i];
				}
			if (np > 2) 
				gr.DrawLines(ms_pen, p1);
			ms_pen.Dispose();
		}   // end draw_window()
		//-------------------------------------------------
		public static void draw_integ(Graphics gr, double f1, double f2, double yscale, int yoffset, global_par gp, data_par q)
		{ // draw the integration curve on data_array
			if (gp.data_array == null) return;
			double spc, hzperpix;
			int x, yc, y1, y2, lastx = 0, lasty = 0, i, x2, k;
			double offset = 0.0;
			string str;
			Pen integp_pen = new Pen(gp.integ_colour);
			Pen ip = new Pen(Color.Red);
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			int[] xbuff = new int[MAX_DISP_BUFF];
			int[] ybuff = new int[MAX_DISP_BUFF];
			// Pixel width comes from gp.dxsize, so integrals assume a full-width plot.
			hzperpix = (f1 - f2) / (gp.dxsize - 1); 	// use the _argument_ values rather than gp->spect_hzperpix
     		// spc is pixels per data point: hzperpt 0.5 and 1 Hz per pixel give 0.5, so two points
     		// share each column.
     		spc = q.hzperpt / hzperpix;					// spc = correction for screen width vs spectrum width
			try {
				y1 = Convert.ToInt32((q.offset - f1) / q.hzperpt);
				y2 = Convert.ToInt32((q.offset - f2) / q.hzperpt);
				}
			catch (Exception e1) {
				MessageBox.Show(string.Format("draw_integ() conversion error (1)\n {0}", e1.Message), 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("draw_integ() " + e1.Message);
				return;
				}
			// Pixels are measured from the unclamped left-edge index, so a view reaching past
			// point 0 still places integrals at the right x.
			int org_offset = y1;  // keep track of original offset
			if (y1 < 0) y1 = 0;			// check indices
			if (y2 >= q.SI) y2 = q.SI - 1;
			if (y2 >= gp.data_array.Length) {
				util.show_and_log("draw_integ(), Space allocation error, SI > array length  ");
				return;
				}
			if (y1 >= gp.data_array.Length)
				return;
			// start drawing the integrals ...
      		for (k = 0; k < gp.n_integrals; k++) {
				if (gp.integrals[k] == null)
					break;
				// A start at or below -1E+30 marks an unset integral.
				if (gp.integrals[k].start > -1E+30) { 	// skip if integral not set
					i = 0;
					try {
						// Start and end become point indices; start must be the higher frequency,
						// or no points are summed.
						y1 = Convert.ToInt32((q.offset - gp.integrals[k].start) / q.hzperpt);
						if (y1 < 0) y1 = 0;
						y2 = Convert.ToInt32((q.offset - gp.integrals[k].end) / q.hzperpt);
						if (y2 > (q.SI  - 1))
							y2 = q.SI - 1;
						}
					catch (Exception e2) {
						MessageBox.Show(string.Format("draw_integ() conversion error (2)\n {0}", e2.Message), 
							"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
						util.log_error("draw_integ() " + e2.Message);
						return;
						}
					// find initial y value 
					offset = 0.0;
					i = 0;
					// Running sum over points y1 to y2-1: each point adds its data value, the
					// integral's bias, and a slope term that grows with distance from y1. Data 10,
					// 20, 30 with bias -1 and slope 0 give 9, 28, 57.
					for (x2 = y1; x2 < y2; x2++) {
						try {
							x = Convert.ToInt32((x2 - org_offset) * spc);
							}
						catch (Exception e3) {
							util.show_and_log("draw_integ(), bad x value: " + e3.Message);
							return;
							}
						offset = offset + gp.data_array[x2] + gp.integrals[k].bias + 
							(gp.integrals[k].slope * (double)(x2 - y1));
							// the extra line broken for readability ^^^^^^
						yc = gp.dysize - (int)(offset * yscale) - yoffset;

						if (yc > (gp.dysize - 2)) 
							yc = gp.dysize - 2;
						if (yc < 2) 
							yc = 2;

						if (i < MAX_DISP_BUFF) {
							// Only columns strictly inside the plot are stored, but the sum still
							// covers every point.
							if ((x > 0) && (x < gp.dxsize)) {
								xbuff[i] = x;
								ybuff[i] = yc;
								i++;
								}
							}
						}
					// Drawing also stores the result, so integral values are refreshed only while
					// integrals are painted.
					gp.integrals[k].value = offset;
					// A single uncalibrated integral becomes the reference, so its scaled value is
					// 1.
					if(gp.n_integrals == 1 && !gp.integ_calibrated) 
						gp.integ_cal = offset;
					// Scaled values are refreshed only when |integ_cal| is above 1; otherwise
					// scaled keeps its earlier value.
					if(gp.integ_cal > 1.0 || gp.integ_cal < -1.0)
						gp.integrals[k].scaled = offset/gp.integ_cal;
					lastx = xbuff[0];
					lasty = ybuff[0];
					for (x = 1; x < i; x++) {
						if (k == gp.current_integral)     // different color for currently selected integral
							gr.DrawLine(ip, lastx, lasty, xbuff[x], ybuff[x]);
						else
							gr.DrawLine(integp_pen, lastx, lasty, xbuff[x], ybuff[x]);
						lastx = xbuff[x];
						lasty = ybuff[x];
						}

					// display the calculated integral value 'offset'
					string s = "{0:F" + string.Format("{0}", gp.int_digits) + "}";
					str = string.Format(SW_main.num_format, s, gp.integrals[k].scaled);
					StringFormat sformat = new StringFormat(StringFormatFlags.DirectionVertical);
					string tstr = str.Trim();
					SolidBrush sbrush = new SolidBrush(gp.integ_colour);
					// The vertical label is centred over the integral: y1 - org_offset = 100, y2 -
					// org_offset = 300 and spc 0.5 give x = 100, less half a font height.
					gr.DrawString(tstr, fnt, sbrush, (float)((y1- org_offset + y2 - org_offset) / 2 * spc) - (SW_main.font_height / 2), gp.dysize - 97, sformat);
					// A bar just above the axis marks the integrated range, in red for
					// gp.current_integral.
					if (k == gp.current_integral) {
						gr.DrawLine(ip,  (float)((y1 - org_offset) * spc), gp.dysize - gp.axis_offset - 1,
							(float)((y2 - org_offset) * spc), gp.dysize - gp.axis_offset - 1);
						}
					else
						gr.DrawLine(integp_pen, (float)((y1 - org_offset) * spc), gp.dysize - gp.axis_offset - 1,
							(float)((y2 - org_offset) * spc), gp.dysize - gp.axis_offset - 1);
					sbrush.Dispose();
					} // end if integ is set (ie not in invalid position)
				} // end for k
				integp_pen.Dispose();
				fnt.Dispose();
		}
		//----------------------------
		public static void draw_peaks(Graphics gr, global_par gp, data_par q)	
		{ // mark peaks (with labels)
			
			// xpix holds each peak's true pixel and xlabel the label position the spreading loop
			// moves. Both cap the peaks at 4000; a larger count ends the call through the catch.
			int[]  xpix = new int[4000];
			int[] xlabel = new int[4000]; 
			int di;
			int plimit= 0;  // number of valid peaks within display range
			int ypos;	
			double temp;  // workspace
			string s;
			
			Pen line_pen = new Pen(gp.axis_colour);
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			Brush brus = new SolidBrush(gp.axis_colour);
			StringFormat sformat = new StringFormat(StringFormatFlags.DirectionVertical);
			string peaks_fmt = "{0:F" + string.Format("{0}", gp.pp_digits) + "}";
			for (int i = 0; i < gp.n_peaks; i++) { 
				try {
					// Uses gp.hzperpix as set in draw_1D_view; di is the data index that gives the
					// peak height.
					xpix[i] = Convert.ToInt32((gp.freq1 - gp.peaks[i].freq) / gp.hzperpix);
					di = Convert.ToInt32((q.offset - gp.peaks[i].freq) / q.hzperpt); 
					}
				catch (Exception e) {
					util.log_error("draw_peaks() " + e.Message);
					return;
					}
				xlabel[i] = xpix[i];
				// Tick marks are drawn only for peaks inside both the data and the plot.
				if ((di >= 0) && (di < q.SI) && xpix[i] > 0 && xpix[i] < gp.dxsize) {
					plimit++;
					ypos = gp.dysize - (int)(gp.data_array[di] * gp.expt_scale) - gp.expt_y_offset;
					// With ypos at least 101, the tick drawn 15 to 30 px above the peak stays at
					// or below y = 71.
					if (ypos <= 100) ypos = 101;			// ypos=101: arbitrary display minimum
					// mark the peak position of x pixel
					gr.DrawLine(line_pen, xpix[i], ypos - 15 , xpix[i], ypos - 30);
					} 
				}
			// Overlapping labels are spread out: each pass moves the first too-close pair by one
			// pixel, the left label leftward in the forward scan and the right one rightward in
			// the backward scan. Passes stop when none is found or after 1200. Too close means
			// under font_height + 1 pixels apart, about one line of vertical text. Only neighbours
			// in array order are compared.
			bool conflict = true;     
			for (int k = 0; conflict && k < 1200; k++) { 
				conflict = false;
				// find spacing problems 
				for (int i = 0; i < gp.n_peaks - 1; i++) {  // for upper side 
					if (Math.Abs(xlabel[i + 1] - xlabel[i]) < (SW_main.font_height + 1)) {
						xlabel[i] = xlabel[i] - 1;
						conflict = true;
						break;
						}
					} 
				for (int i = gp.n_peaks - 1; i > 0; i--) {   // for lower x
					if (Math.Abs(xlabel[i - 1] - xlabel[i]) < (SW_main.font_height + 1)) {
						xlabel[i] = xlabel[i] + 1;
						conflict = true;
						break;
						}
					}
				}
			for (int i = 0; i < gp.n_peaks; i++) {  
				if (xlabel[i]> 0 && xlabel[i] < gp.dxsize) {
					temp = gp.peaks[i].freq;
					// peak_unit 1 prints ppm (frequency / SF); any other value prints Hz.
					temp = temp / q.SF;  // convert to ppm for drawing
					if (gp.peak_unit == 1) 
						s = string.Format(SW_main.num_format, peaks_fmt, temp);
					else
						s = string.Format(SW_main.num_format, peaks_fmt, gp.peaks[i].freq);
					gr.DrawString(s, fnt, brus, xlabel[i] - 10, 35, sformat);
					// vlen estimates where the vertical label ends: 45 px plus one font height per
					// character. Three segments then join the peak column to the label column.
					int vlen = 45 + ((s.Length) * SW_main.font_height);
					// draw the stick that connects the marker with the peak
					gr.DrawLine(line_pen, xpix[i], vlen , xpix[i], vlen - 10);
					
					gr.DrawLine(line_pen, xpix[i], vlen - 10,  xlabel[i], vlen - 20);
					gr.DrawLine(line_pen, xlabel[i], vlen - 20,  xlabel[i], vlen - 30);
					}
				}
				line_pen.Dispose();
				brus.Dispose();
				fnt.Dispose();
		}
		//----------------------
		private static void draw_scale_button_labels_1D(Graphics gr, global_par gp)
		{
			// Four right-aligned captions 5 px from the right edge, stepped 29 px down from y = 6
			// (6, 35, 64, 93).
			float right_edge = gp.dxsize - 5;
			float vert_pos= 6 ;
			float vert_step= 29;
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Far;
			Brush brush = new SolidBrush(gp.axis_colour);
			gr.DrawString("Expt:", fnt, brush, right_edge, vert_pos, sformat);
			vert_pos += vert_step;
			gr.DrawString("Sim:", fnt, brush, right_edge, vert_pos, sformat);
			vert_pos += vert_step;
			gr.DrawString("Block:", fnt, brush, right_edge, vert_pos, sformat);
			vert_pos += vert_step;
			gr.DrawString("H. Exp:", fnt, brush, right_edge, vert_pos, sformat);
			fnt.Dispose();
			sformat.Dispose();
			brush.Dispose();
		}
		//-----------------------------------------
		public static void showmatch(Graphics gr, global_par gp, sim_par sp, data_par q)
		{
			{			// display the simulation marker cursors and vertical assignment lines
				// Links appear only in calc_mode 0, with both experimental and simulated arrays
				// present.
				if (gp.data_array == null || gp.calc_array == null ||sp.calc_mode != 0) return;
				int x1, x2, y1, y2, i, j;
				for (i = 0; i < sp.n_trans; i++) {
					// Only transitions with a non-zero observed frequency are linked.
					if ((gp.calc_peaks[i].obs_freq > 0.000001) || (gp.calc_peaks[i].obs_freq < (-0.000001))) {
						try {
							// x2 and j locate the calculated line in pixels and in calc_array; x1
							// and y1 locate the observed frequency in pixels and in data_array.
							x2 = Convert.ToInt32((gp.freq1 - gp.calc_peaks[i].calc_freq) / gp.hzperpix);
							x1 = Convert.ToInt32((gp.freq1 - gp.calc_peaks[i].obs_freq) / gp.hzperpix);
							j = Convert.ToInt32((q.offset - gp.calc_peaks[i].calc_freq) / q.hzperpt);
							y1 = Convert.ToInt32((q.offset - gp.calc_peaks[i].obs_freq) / q.hzperpt);
							}
				catch (Exception e) {
					// A failed conversion ends the loop, so later transitions get no link.
					util.log_error("showmatch() " + e.Message);
					break;
					}
						if ((y1 >= 0) && (y1 < q.SI) && ((j >= 0) && (j < q.SI))) {
							// The indices become screen heights of the simulated and experimental
							// traces at those points.
							y2 = gp.dysize - (int)(gp.calc_array[j] * gp.calc_scale) - gp.calc_y_offset;
							y1 = gp.dysize - (int)(gp.data_array[y1] * gp.expt_scale) - gp.expt_y_offset;
							// draw lines between obs freq and the assignment mark
							if ((x2 > 0) && (x2 < gp.dxsize) && (x1 > 0) && (x1 < gp.dxsize)) {
								if (y2 <= 30) y2 = 31;
								if (y1 <= 30) y1 = 31;
								// Three red segments go down from 25 to 50 px below the simulated
								// peak, across to 50 px above the experimental peak, then down to
								// 25 px above it.
								gr.DrawLine(Pens.Red, x2, y2 + 25, x2, y2 + 50);
								gr.DrawLine(Pens.Red, x2, y2 + 50,  x1, y1 - 50);
								gr.DrawLine(Pens.Red, x1, y1 - 50, x1, y1 - 25);
								}
							}
						}
					}
				}
		}
		//------------------------
		public static void draw_spect(Graphics gr, double f1, double f2, int xoffset, int yoffset, int xsize, int ysize, trace stack_trace, int thresh, Color color, string label, global_par gp)
		{
			// draw a spectrum from a stack trace
			int[] xbuff = new int[MAX_DISP_BUFF];
			int[] ybuff = new int[MAX_DISP_BUFF];
			int x, yc = 0, y1, y2, lastx, lasty, i, np = 0;
			Pen speciesp_pen = new Pen(color);
			Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			if (stack_trace == null) return;
			// Uses the trace's own offset, hzperpt, size and yscale, so traces with different
			// sampling fit the same f1..f2 window.
			double hzperpix = (f1 - f2) / (xsize - 1);
			try {
				y1 = Convert.ToInt32((stack_trace.offset - f1) / stack_trace.hzperpt);
				y2 = Convert.ToInt32((stack_trace.offset - f2) / stack_trace.hzperpt);
				}
			catch (Exception e) {
				// Unlike the main overload, failures here also show a message box before logging.
				MessageBox.Show(string.Format("draw_spect() - stack version \n {0}", e.Message),
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("draw_spect() (stack) " + e.Message);
				return;
				}
			if (y1 < 0) y1 = 0;
			// The range is clipped to the trace size, and drawing stops with a message if the data
			// is shorter.
			if (y2 >= stack_trace.size) y2 = stack_trace.size - 1;
			if (y2 >= stack_trace.data.Length) {
				MessageBox.Show("draw_spect(): Space allocation error, SI > array length", 
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("draw_spect() (stack): space allocation ");
				return;
				}
			if (y1 >= stack_trace.data.Length) return;
			i = 0;
			lasty = ysize - ((int)((double)stack_trace.data[y1] * stack_trace.yscale) - yoffset); // initial y
			if (lasty > (ysize - yoffset - gp.axis_offset - 2))
				lasty = ysize - gp.axis_offset - 2;
			if (lasty < 0) lasty = 0;
			// The label sits one font height above the trace's baseline, at its left offset.
			gr.DrawString(label, fnt, Brushes.CornflowerBlue, xoffset, ysize - yoffset - fnt.Height - 1);
			lastx = xoffset;
			try {
				for (i = y1; i <= y2; i++) { 				//for each data point
					yc = 0;
					// Same mapping and decimation as the main draw_spect, with point i at
					// stack_trace.offset - i*hzperpt.
					x = Convert.ToInt32((f1 - stack_trace.offset + ((double)i * stack_trace.hzperpt)) / hzperpix) + xoffset;
					yc = ysize - (int)((double)stack_trace.data[i] * stack_trace.yscale) - yoffset;
					if (yc > (ysize - gp.axis_offset - 2))
						yc = ysize - gp.axis_offset - 2;
					if (yc < 0) yc = 0;
					if ((x != lastx) || (Math.Abs(yc - lasty) > thresh)) { 
						if (np < MAX_DISP_BUFF) {
							xbuff[np] = x;
							ybuff[np] = yc;
							np++;
							lastx = x;
							lasty = yc;
							}   // end if in data buffer range
						}
					}
			} catch (Exception e) {
				MessageBox.Show(string.Format("draw_spect() - stack version \n {0}", e.Message),
					"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("draw_spect() (stack) " + e.Message);
				return;
				}
			Point[] p1 = new Point[np];
			for (i = 0; i < np; i++)  {    // assign new values to Point
				p1[i].X = xbuff[i];
				p1[i].Y = ybuff[i];
				}
			if ((np > 2) && (gr != null)) {
				gr.DrawLines(speciesp_pen, p1);
				}
			speciesp_pen.Dispose();
			fnt.Dispose();
		}   // end draw_spect_stack
		//------------------------------------------------------------
		public static void draw_stack(Graphics gr, global_par gp)
		{
			int x_off, y_off, x_size;
			// Auto width shrinks each trace by the total horizontal shift, so the most shifted
			// trace still ends at the right edge: dxsize 1000, 4 traces and stack_x_offset 20 give
			// 920 px.
			if (gp.stack_x_size_auto)
				x_size = gp.dxsize - (gp.stack_x_offset * gp.n_traces);
			else
				x_size = gp.stack_x_size;
			for (int i = 0; i < gp.n_traces; i++) {
				string s;
				// The label is the 1-based trace number, the trace title or its folder, depending
				// on stack_label_type.
				if (gp.stack_label_type == 0) s = string.Format("{0}", i + 1);
				else if (gp.stack_label_type == 1) s = gp.stack_trace[i].title;
				else if (gp.stack_label_type == 2) s = gp.stack_trace[i].folder;
				else s = String.Empty;
				// Position steps start at 0 when the experimental spectrum is hidden or
				// stack_y_offset is 0; otherwise they start at 1, so the first trace sits one step
				// above the experimental trace.
				if (!gp.show_spectrum || gp.stack_y_offset == 0)  	// if we don't show the "expt" spectrum 
					x_off = i;  					// shift the traces from top instead of from next to expt
				else
					x_off = i + 1;
				// With stack_y_offset 40 and the spectrum shown, traces rise 40, 80, 120 px above
				// expt_y_offset and shift right by stack_x_offset per step. An offset of 0 puts
				// every trace 50 px up.
				if (gp.stack_y_offset == 0) y_off = 50;
				else y_off = gp.stack_y_offset * x_off;
				if (gp.stack_trace[i] != null)
					draw_spect(gr, gp.freq1, gp.freq2, gp.stack_x_offset * x_off, gp.expt_y_offset + y_off, x_size, gp.dysize, gp.stack_trace[i], 2, gp.stack_trace[i].color, s, gp);
				}
		}
		//------------------------------------------------------
		public static void genspec(global_par gp, sim_par sp, data_par q)
		{
			int i, k, x; 
			double z, y, r;
			double freqsum = 0;
			int shifts = 0;
			double linewidth ;
	
			// Builds the simulated spectrum in gp.calc_array from gp.calc_peaks; it draws nothing
			// and runs only in calc_mode 0.
			if (gp.calc_array == null || sp.calc_mode != 0) return;

			linewidth = sp.linewidth;
			try {
				// k is the half-width in points of the window each line is written into: 40
				// linewidths, or 80 for the gaussian. Linewidth 1 Hz with hzperpt 0.25 gives 4
				// points and k = 160. A linewidth under half a point rounds to 0, so each line
				// fills a single point.
				if (sp.lineshape == 0)
					k = 40 * Convert.ToInt32(linewidth / q.hzperpt);
				else
					k = 80 * Convert.ToInt32(linewidth / q.hzperpt);
				}
			catch (Exception e) {
				util.show_and_log("genspec() bad k " + e.Message);
				return;
				}
			// The SI points are cleared, so results from earlier calls never add up.
			for (i = 0; i < q.SI; i++) gp.calc_array[i] = 0; 					//clear old calc_array
			// Halving the width for the gaussian pairs with the ln 2 exponent below, so both
			// shapes reach half height at the same distance.
			if (sp.lineshape == 1)									// 1/2 because gaussian is not lorentzian
				linewidth = linewidth / 2;
			// freqsum is the total intensity of all transitions.
			for (i = 0; i < sp.n_trans; i++)
				freqsum += gp.calc_peaks[i].intensity;
			// shifts adds a count for each shift by its type string: "1" to "4" add that number
			// and "2*n" adds 2n. Other types add nothing.
			for (i = 0; i < sp.n_shifts; i++) {
				if (sp.shifts[i].type.Equals("1")) shifts = shifts + 1;
				else if (sp.shifts[i].type.Equals("2")) shifts = shifts + 2;
				else if (sp.shifts[i].type.Equals("3")) shifts = shifts + 3;
				else if (sp.shifts[i].type.Equals("4")) shifts = shifts + 4;
				else if (sp.shifts[i].type.Equals("2*1")) shifts = shifts + 2;
				else if (sp.shifts[i].type.Equals("2*2")) shifts = shifts + 4;
				else if (sp.shifts[i].type.Equals("2*3")) shifts = shifts + 6;
				}
			// r scales intensities so that the line heights total 1e6 per counted shift: 3 shifts
			// of type "1" with total intensity 12 give r = 250000. A total near zero falls back to
			// r = 1e6.
			if (Math.Abs(freqsum) > 0.1) 
				r = ((1e+6)*shifts) / freqsum;
			else 
				r = ((1e+6)*1.0);
			for (i = 0; i < sp.n_trans; i++) {
				// z holds the transition's relative width, so for both shapes a line falls to half
				// height at linewidth*sqrt(rel_width)/2 from its centre.
				z = 1.0 / (linewidth * linewidth * gp.calc_peaks[i].rel_width); // rel_width is relative to standard width (see calc_peak in spinworks)
				try {
					// The window starts at the centre index minus k, clamped to 0. A conversion
					// failure ends the loop, leaving earlier lines in place.
					x = Convert.ToInt32((q.offset - gp.calc_peaks[i].calc_freq) / q.hzperpt) - k;
				} catch (Exception e) {
					util.show_and_log("genspec() bad k " + e.Message);
					break;
					}
				if (x < 0) x = 0;
				// The window covers 2k+1 points, clipped to the last index.
				int endx = x + (2 * k);
				if(endx >= q.SI) endx = q.SI-1;
				y = gp.calc_peaks[i].intensity * r;
				if (sp.lineshape == 0) {				// lorentz
					// Lorentzian of height y at the centre: point x has frequency q.offset -
					// x*hzperpt, and at distance d its height is y/(1 + 4*z*d^2), which halves at
					// d = linewidth*sqrt(rel_width)/2.
					for (; x <= endx; x++)
						gp.calc_array[x] = gp.calc_array[x] + (y / (1.0 + (4.0 * z) * 
							(Math.Pow((gp.calc_peaks[i].calc_freq - (q.offset -  x * q.hzperpt)), 2.0))));
					}
				else {									// gaussian
					// The gaussian y/exp(ln2*d^2*z) uses the halved width, so it halves at the
					// same distance; for rel_width 1, linewidth is the full width at half height
					// for both shapes.
					for (; x <= endx; x++)
						gp.calc_array[x] = gp.calc_array[x] + (y / (Math.Exp(M_LN2 * (Math.Pow((gp.calc_peaks[i].calc_freq - (q.offset - x * q.hzperpt)), 2.0)) * z)));
					}
				}
		}
		//--------------------------------------
		public static void set_cursor(int n, Graphics gr, global_par gp, sim_par sp, data_par q)
		{
			// Draws the marker for transition n of the simulation; nothing is drawn unless
			// calc_mode is 0 and transitions exist.
			if (sp.calc_mode != 0 || gp.calc_array == null || sp.n_trans == 0) return;
			int x, y, yc, x1, i;
			Font assignment_font = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
			StringFormat sformat = new StringFormat();
			
			// n is clamped to 0..n_trans-1.
			if (n < 0) n = 0;
			if (n >= sp.n_trans) n = sp.n_trans - 1;
			
			try {	
				x = Convert.ToInt32((gp.freq1 - gp.calc_peaks[n].calc_freq) / gp.hzperpix);
				i = Convert.ToInt32((q.offset - gp.calc_peaks[n].calc_freq) / q.hzperpt);
				}
			catch (Exception e) {
				util.show_and_log("set_cursor() bad x or i " + e.Message);
				return;
				}
			if (i < 0) i = 0;
			if (i >= q.SI) i = q.SI -1;
			
			// The marker tip sits 40 px above the simulated trace at the line's point, and at
			// least 20 px from the top.
			yc = gp.dysize - (int) ((double)gp.calc_array[i] * gp.calc_scale) - gp.calc_y_offset - 40;
			x1 = x;
			y = yc;
			if (y < 20) y = 20;
			// A line off the plot but inside the spectral window (q.offset down to q.offset -
			// SW*SF) gets a red box in the bottom corner on its side. A line inside the plot gets
			// a vertical mark and its frequency; otherwise a notice takes the info text's place.
			if (x1 > gp.dxsize && gp.calc_peaks[n].calc_freq < q.offset 
				&& gp.calc_peaks[n].calc_freq > (q.offset - (q.SW * q.SF)))  {
				gr.FillRectangle(Brushes.Red, gp.dxsize - 15, gp.dysize - 10, 15, 10);
				if (out_of_sw) out_of_sw = false;
				}
			else if (x1 < 0 && gp.calc_peaks[n].calc_freq < q.offset 
				&& gp.calc_peaks[n].calc_freq > (q.offset - (q.SW * q.SF)))  {
				gr.FillRectangle(Brushes.Red, 0, gp.dysize - 10, 15, 10);
				if (out_of_sw) out_of_sw = false;
				}
			else if (gp.calc_peaks[n].calc_freq < q.offset && 
				gp.calc_peaks[n].calc_freq > (q.offset - (q.SFO1 * q.SW))) {
				gr.DrawLine(Pens.Red, x1, 60, x1, y);
				gr.DrawString(string.Format(SW_main.num_format, "{0:F3}", gp.calc_peaks[n].calc_freq), assignment_font, Brushes.Red, x1, 50, sformat);
				if (out_of_sw) out_of_sw = false;
				}
			else {
				gr.DrawString("Transition outside spectral window", assignment_font, Brushes.Red, (float)(0.7 * gp.dxsize), 10, sformat);
				out_of_sw = true;
				}
			// Every branch above sets out_of_sw, so the transition number and assigned frequency
			// appear only for a line within the spectral window.
			if (!out_of_sw) { // display transition info
				string tstr;
				if (gp.calc_peaks[n].obs_freq != 0) tstr = string.Format(SW_main.num_format, 
					"trans. # {0}    as. freq = {1:F3}", gp.calc_peaks[n].trans_no, gp.calc_peaks[n].obs_freq);
				else tstr = string.Format("trans. # {0}    - not assigned -", gp.calc_peaks[n].trans_no);
				gr.DrawString(tstr, assignment_font, Brushes.Red, (float)(0.7 * gp.dxsize), 10, sformat);
				}
			assignment_font.Dispose();
			sformat.Dispose();
		}
	}  // end of classes
}  // end of namespace
