/*
 * Prints a 2D spectrum onto a GDI+ Graphics: contour line segments, a vertical frequency axis with
 * ticks and labels, 1D traces drawn along the plot edges, and text blocks of acquisition and
 * processing parameters. Every method first multiplies its sizes and offsets by scale, so callers
 * pass one set of layout values for any output resolution. Frequencies map to pixels the same way
 * throughout: the displayed span (gp.freq1 - gp.freq2) divided over the plot size gives Hz per
 * pixel, and each point is placed by its distance from the starting frequency. The contour methods
 * call contour.do_contours to fill gp's segment arrays and then read them. The rotated variants
 * put the direct (F2) dimension on the vertical axis and the indirect (F1) dimension on the
 * horizontal axis.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SpinWorks
{
    static class print_util_2D
    {
        /// <summary>
        /// Draws the contour map with F2 horizontal and F1 vertical, positive levels with pen_pos
        /// and negative levels with pen_neg, inside the box at (print_xoffset, print_yoffset) of
        /// size xsize by ysize. It mutates the two pens' colour, and in colour mode their width, so
        /// callers get them back changed.
        /// </summary>
        public static void print_2D_contour(Graphics gr, Pen pen_pos, Pen pen_neg, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp, data_par q, data_par q_ind)
        {
            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            int i;
            float xt, yt, xa, ya, xd, yd, xb, yb;
            // Hz per printed pixel across the displayed window, e.g. freq1 = 1000, freq2 = 0,
            // xsize = 101 gives 10 Hz per pixel; the minus one makes freq1 land on pixel 0 and
            // freq2 on the last pixel.
            double hzperpt = (gp.freq1 - gp.freq2) / (xsize - 1);
            double hzperpt_indirect = (gp.freq1_indirect - gp.freq2_indirect) / (ysize - 1);
            // Ratio of data-point spacing to printed-pixel spacing, used to turn segment
            // coordinates (in data points) into pixels; with q.hzperpt = 2 and 10 Hz per pixel, SF
            // = 0.2, so 5 data points span one pixel.
            double SF = q.hzperpt / hzperpt;
            double SF_indirect = q_ind.hzperpt / hzperpt_indirect;
            // Pixel shift between the data's origin frequency and the left edge of the displayed
            // window; it is subtracted from every x so the segment coordinates line up with the
            // window.
            xt = (float)((q.offset - gp.freq1) / hzperpt);
            yt = (float)((q_ind.offset - gp.freq1_indirect) / hzperpt_indirect);

            // Must run before the loops: it refills gp.seg_pos, gp.seg_neg and their counts for
            // the current window, and the loops below only read those arrays.
            contour.do_contours(gp, q, q_ind);

            //positive contours

            for (i = 0; i < gp.n_segments; i++)
            {
                // In colour mode each segment takes the RGB of its contour level and a width of
                // 1.5 times the spectrum pen thickness; in black mode only the colour is set, so
                // the width is whatever the caller gave the pen.
                if (gp.colour_contour)
                {
                    pen_pos.Color = Color.FromArgb(gp.pos_level[gp.seg_pos[i].level].red, gp.pos_level[gp.seg_pos[i].level].green, gp.pos_level[gp.seg_pos[i].level].blue);
                    pen_pos.Width = gp.spect_pen_thickness * 1.5f * scale;
                }
                else
                {
                    pen_pos.Color = Color.Black;
                }
                // Segment x scales by SF and shifts by the offset minus xt; y is flipped by
                // subtracting from ysize because screen y grows downward while the indirect axis
                // is plotted upward from the bottom edge.
                xa = (float)(gp.seg_pos[i].x1 * SF + (print_xoffset - xt));
                ya = (float)(ysize - gp.seg_pos[i].y1 * SF_indirect + print_yoffset + yt);
                xb = (float)(gp.seg_pos[i].x2 * SF + (double)(print_xoffset - xt));
                yb = (float)(ysize - gp.seg_pos[i].y2 * SF_indirect + (double)print_yoffset + yt);
                gr.DrawLine(pen_pos, xa, ya, xb, yb);
            }

            //negative contours

            for (i = 0; i < gp.n_segments_neg; i++)
            {
                // Negative contours use the same mapping as the positive ones, but colours come
                // from gp.neg_level and drawing uses pen_neg.
                if (gp.colour_contour)
                {
                    pen_neg.Color = Color.FromArgb(gp.neg_level[gp.seg_neg[i].level].red, gp.neg_level[gp.seg_neg[i].level].green, gp.neg_level[gp.seg_neg[i].level].blue);
                    pen_neg.Width = gp.spect_pen_thickness * 1.5f * scale;
                }
                else
                {
                    pen_neg.Color = Color.Black;
                }

                xd = (float)(gp.seg_neg[i].x1 * SF + (print_xoffset - xt));
                yd = (float)(ysize - gp.seg_neg[i].y1 * SF_indirect + print_yoffset + yt);
                xb = (float)(gp.seg_neg[i].x2 * SF + (double)(print_xoffset - xt));
                yb = (float)(ysize - gp.seg_neg[i].y2 * SF_indirect + (double)print_yoffset + yt);
                gr.DrawLine(pen_neg, xd, yd, xb, yb);
            }
        }


        /// <summary>
        /// Same drawing as print_2D_contour with the axes swapped: F1 (the segments' y) runs
        /// horizontally and F2 (the segments' x) runs vertically from the bottom edge.
        /// </summary>
        public static void print_2D_contour_rotated(Graphics gr, Pen pen_pos, Pen pen_neg, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp, data_par q, data_par q_ind)
        {
            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            int i;
            float yt, xt, xa, ya, xd, yd, xb, yb;
            // Because F2 is now vertical, its Hz per pixel is spread over ysize, and F1's over
            // xsize.
            double hzperpt = (gp.freq1 - gp.freq2) / (ysize - 1);
            double hzperpt_indirect = (gp.freq1_indirect - gp.freq2_indirect) / (xsize - 1);
            double SF = q.hzperpt / hzperpt;
            double SF_indirect = q_ind.hzperpt / hzperpt_indirect;
            yt = (float)((q_ind.offset - gp.freq1_indirect) / hzperpt_indirect);
            xt = (float)((q.offset - gp.freq1) / hzperpt);

            contour.do_contours(gp, q, q_ind);

            for (i = 0; i < gp.n_segments; i++)
            {
                if (gp.colour_contour)
                {
                    pen_pos.Color = Color.FromArgb(gp.pos_level[gp.seg_pos[i].level].red, gp.pos_level[gp.seg_pos[i].level].green, gp.pos_level[gp.seg_pos[i].level].blue);
                    pen_pos.Width = gp.spect_pen_thickness * 1.5f * scale;
                }
                else
                {
                    pen_pos.Color = Color.Black;
                }

                // The segment's indirect coordinate becomes the printed x and its direct
                // coordinate the flipped printed y; yt and xt shift each along its new axis.
                xa = (float)(gp.seg_pos[i].y1 * SF_indirect + (print_xoffset - yt));
                ya = (float)(ysize - gp.seg_pos[i].x1 * SF + print_yoffset + xt);
                xb = (float)(gp.seg_pos[i].y2 * SF_indirect + (double)(print_xoffset - yt));
                yb = (float)(ysize - gp.seg_pos[i].x2 * SF + (double)print_yoffset + xt);
                gr.DrawLine(pen_pos, xa, ya, xb, yb);
            }

            for (i = 0; i < gp.n_segments_neg; i++)
            {
                if (gp.colour_contour)
                {
                    pen_neg.Color = Color.FromArgb(gp.neg_level[gp.seg_neg[i].level].red, gp.neg_level[gp.seg_neg[i].level].green, gp.neg_level[gp.seg_neg[i].level].blue);
                    pen_neg.Width = gp.spect_pen_thickness * 1.5f * scale;
                }
                else
                {
                    pen_neg.Color = Color.Black;
                }

                // Negative segments are swapped onto the rotated axes in exactly the same way as
                // the positive ones.
                xd = (float)(gp.seg_neg[i].y1 * SF_indirect + (print_xoffset - yt));
                yd = (float)(ysize - gp.seg_neg[i].x1 * SF + print_yoffset + xt);
                xb = (float)(gp.seg_neg[i].y2 * SF_indirect + (double)(print_xoffset - yt));
                yb = (float)(ysize - gp.seg_neg[i].x2 * SF + (double)print_yoffset + xt);
                gr.DrawLine(pen_neg, xd, yd, xb, yb);
            }
        }


        /// <summary>
        /// Draws the vertical frequency axis along the right edge of the plot, running from f1 at
        /// the bottom to f2 at the top, with alternating labelled major and short minor ticks, an
        /// optional dashed grid and a unit caption. f1 and f2 arrive in Hz and are converted to ppm
        /// when axis_unit_indirect is 1.
        /// </summary>
        public static void print_y_axis(Graphics gr, Pen pen, Font font, double f1, double f2, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp, data_par q, data_par q_ind)
        {
            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            double hzperpt, a, increm = 0.1, f;
            float x1, y1, y2;
            int i1, iexp;
            string s;
            double hz;
            // The brush and the dashed half-width grid pen are created here and disposed at the
            // end of the method; they copy the colour of the axis pen.
            SolidBrush br = new SolidBrush(pen.Color);
            Pen linebr = new Pen(pen.Color);

            linebr.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            linebr.Width = pen.Width / 2;

            // Dividing Hz by the spectrometer frequency in MHz gives ppm; when rotated the
            // vertical axis shows F2, so the direct dimension's q.SF is used, otherwise the
            // indirect q_ind.SF.
            if (gp.axis_unit_indirect == 1)
            {
                if (gp.rotate_2D)
                {
                    f1 = f1 / q.SF;
                    f2 = f2 / q.SF;
                }
                else
                {
                    f1 = f1 / q_ind.SF;
                    f2 = f2 / q_ind.SF;
                }
            }

            // The span f1 - f2 is reduced to a mantissa a in [1, 10) and a power of ten iexp, e.g.
            // a span of 12 becomes a = 1.2, iexp = 1, and 0.03 becomes a = 3, iexp = -2.
            iexp = 0;
            a = f1 - f2;
            // Units (Hz or ppm) per printed pixel, computed after the unit conversion so tick
            // positions use the same units as hz.
            hzperpt = a / ((double)ysize);
            if (a >= 1)
            {
                while (a >= 10)
                {
                    a /= 10;
                    iexp++;
                }
            }
            else
            {
                while (a < 1)
                {
                    a *= 10;
                    iexp--;
                }
            }
            // Tick spacing as a fraction of the decade: a mantissa of 1 to 2 gives 0.05, 2 to 5
            // gives 0.1, 5 to 10 gives 0.2; it is later multiplied by 10^iexp, so a span of 12
            // gets ticks every 0.5.
            if ((a < 1) && (a >= 0.5))
            {
                increm = 0.02;
            }
            else if ((a < 2) && (a >= 1))
            {
                increm = 0.05;
            }
            else if ((a < 5) && (a >= 2))
            {
                increm = 0.1;
            }
            else if ((a < 10) && (a >= 5))
            {
                increm = 0.2;
            }
            // mult keeps the spacing before scaling so the label-phase test below can work on the
            // mantissa; first is the largest multiple of increm below f1 (truncating toward zero),
            // e.g. f1 = 12, increm = 0.5 gives (int)(23) * 0.5 = 11.5, and relative = 1.15.
            f = Math.Pow(10, (double)iexp);
            double mult = increm;
            increm *= f;
            double first = increm * (int)((f1 - increm) / increm);
            double relative = first / f;

            x1 = (float)(xsize + print_xoffset);
            y2 = (float)(ysize + print_yoffset);

            // The caption sits just right of the axis near its bottom and names the dimension
            // shown vertically, F2 when rotated and F1 otherwise, in Hz or PPM.
            if (gp.rotate_2D)
            {
                if (gp.axis_unit_indirect == 0)
                {
                    gr.DrawString("Hz (F2)", font, br, (float)(x1 + 4d * scale), (float)(y2 - gp.axis_font_height * scale));
                }
                else if (gp.axis_unit_indirect == 1)
                {
                    gr.DrawString("PPM (F2)", font, br, (float)(x1 + 4d * scale), (float)(y2 - gp.axis_font_height * scale));
                }
            }
            else
            {
                if (gp.axis_unit_indirect == 0)
                {
                    gr.DrawString("Hz (F1)", font, br, (float)(x1 + 4d * scale), (float)(y2 - gp.axis_font_height * scale));
                }
                else if (gp.axis_unit_indirect == 1)
                {
                    gr.DrawString("PPM (F1)", font, br, (float)(x1 + 4d * scale), (float)(y2 - gp.axis_font_height * scale));
                }
            }

            hz = first;
            // Chooses whether the first tick is major (i1 = 0) or minor (i1 = 1) so that major
            // ticks fall on multiples of twice the spacing, or four times for very small or very
            // large spacings; e.g. relative 1.15 over 2 * 0.05 = 11.5 has a fractional part, so
            // the first tick 11.5 is minor and 11.0 is major. Ticks still alternate one by one
            // afterwards.
            if ((increm < 0.001) || (increm > 10000))
            {
                if (relative / (4 * mult) - (int)(relative / (4 * mult)) > 0.001)
                {
                    i1 = 1;
                }
                else
                {
                    i1 = 0;
                }
            }
            else
            {
                if (relative / (2 * mult) - (int)(relative / (2 * mult)) > 0.001)
                {
                    i1 = 1;
                }
                else
                {
                    i1 = 0;
                }
            }

            // Walks hz downward one spacing at a time; pixel y = bottom minus (f1 - hz) / hzperpt
            // rises as hz falls, and the loop stops once the next tick would be at or above the
            // top edge print_yoffset.
            while ((double)ysize + print_yoffset - (f1 - hz) / hzperpt > print_yoffset)
            {
                // The axis line is drawn piecewise: each pass draws from the previous tick's y to
                // the current one, starting from the bottom edge.
                y1 = y2;
                y2 = (float)(ysize + print_yoffset - (f1 - hz) / hzperpt);
                gr.DrawLine(pen, x1, y1, x1, y2);
                // Major ticks are 3.5 units long, get a grid line and a label; the flag is then
                // flipped so the next tick is minor.
                if (i1 == 0)
                {
                    gr.DrawLine(pen, x1, y2, (float)(x1 + 3.5 * scale), y2);
                    if (gp.plot_grid)
                    {
                        // The grid runs leftward from the axis across the full plot width.
                        gr.DrawLine(linebr, x1, y2, (float)(x1 - xsize), y2);
                    }

                    // Labels are only drawn strictly inside the plot's vertical range; the decimal
                    // count follows the tick spacing, four places below 0.001, three below 0.01,
                    // two below 0.1, one below 1, and none from 1 upward.
                    if (y2 < (double)ysize + print_yoffset && y2 > (double)print_yoffset)
                    {
                        if (increm < 0.001)
                        {
                            s = string.Format(SW_main.num_format, "{0:F4}", hz);
                        }
                        else if (increm < 0.01)
                        {
                            s = string.Format(SW_main.num_format, "{0:F3}", hz);
                        }
                        else if (increm < 0.1)
                        {
                            s = string.Format(SW_main.num_format, "{0:F2}", hz);
                        }
                        else if (increm < 1)
                        {
                            s = string.Format(SW_main.num_format, "{0:F1}", hz);
                        }
                        else if (increm < 10)
                        {
                            s = string.Format(SW_main.num_format, "{0:F0}", hz);
                        }
                        else if (increm < 100)
                        {
                            s = string.Format(SW_main.num_format, "{0:F0}", hz);
                        }
                        else if (increm < 1000)
                        {
                            s = string.Format(SW_main.num_format, "{0:F0}", hz);
                        }
                        else if (increm < 10000)
                        {
                            s = string.Format(SW_main.num_format, "{0:F0}", hz);
                        }
                        else if (increm < 100000)
                        {
                            s = string.Format(SW_main.num_format, "{0:F0}", hz);
                        }
                        else
                        {
                            s = string.Format(SW_main.num_format, "{0:F0}", hz);
                        }

                        // Labels within 10 units of the bottom edge are skipped so they do not
                        // collide with the unit caption drawn there.
                        if (y2 < (double)ysize + print_yoffset - 10)
                        {
                            string t = s.Trim();
                            gr.DrawString(t, font, br, x1 + 4 * (float)scale, (float)(y2 - gp.axis_font_height * scale / 2d));
                        }

                    }
                    i1 = 1;
                }
                else
                {
                    // Minor ticks are a short 1.5-unit stub with no label or grid line.
                    gr.DrawLine(pen, x1, y2, (float)(x1 + 1.5 * scale), y2);
                    i1 = 0;
                }
                hz -= increm;
            }
            br.Dispose();
            linebr.Dispose();
        }

        /// <summary>
        /// Prints three columns of text below the plot: file and acquisition details on the left,
        /// F2 processing in the middle and F1 processing on the right. Each column starts at the
        /// same y, 12 units below the plot height gp.plot_ysize.
        /// </summary>
        public static void print_parameters_2D(Graphics gr, Font font, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp, data_par q, data_par q_ind)
        {
            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            // Column spacing is a third of the plot width plus 10, scaled; the y of each column's
            // first line is also recomputed when it is reset for the next column.
            float rightshift = (float)(gp.plot_xsize / 3 + 10) * scale;
            float linespace = (float)(1.5 * gp.par_font_height) * scale;
            string s = string.Empty;
            float x = (float)(print_xoffset + 0.5 * scale);
            float y = (float)(print_yoffset + (gp.plot_ysize + 12) * scale);

            // Long paths keep only their last 34 characters with an ellipsis in front, e.g. a
            // 50-character path loses its first 16 characters and prints as 37.
            if (q.data_path.Length > 34)
            {
                s = "..." + q.data_path.Remove(0, q.data_path.Length - 34);
            }
            else
            {
                s = q.data_path;
            }
            // Data of type 1 also prints the current block number gp.vblock.
            if (q.data_type == 1)
            {
                gr.DrawString(string.Format("file: {0}  block# {1}", s, gp.vblock), font, Brushes.Black, x, y);
            }
            else
            {
                gr.DrawString(string.Format("file: {0}", s), font, Brushes.Black, x, y);
            }

            y += linespace;
            gr.DrawString(string.Format("expt: {0}", q.pulse_sequence), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format(SW_main.num_format, "transmitter freq: {0:F6} MHz", q.SFO1), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format("time domain size: {0} by {1} points", q.TD, q_ind.TD), font, Brushes.Black, x, y);
            y += linespace;
            // The Hz per point figure is only printed when TD is non-zero, avoiding a division by
            // zero; the width in Hz is spectrometer frequency times SW, with SW shown as ppm.
            if (q.TD != 0)
            {
                gr.DrawString(string.Format(SW_main.num_format, "width (F2): {0:F2} Hz = {1:F4} ppm = {2:F4} Hz/pt", q.SFO1 * q.SW, q.SW, q.SFO1 * q.SW / q.TD), font, Brushes.Black, x, y);
            }
            else
            {
                gr.DrawString(string.Format(SW_main.num_format, "width (F2): {0:F2} Hz = {1:F4} ppm", q.SF * q.SW, q.SW), font, Brushes.Black, x, y);
            }
            y += linespace;
            gr.DrawString(string.Format("number of scans: {0}", q.NS), font, Brushes.Black, x, y);
            // y goes back to the top of the block so the F2 column aligns with the first column.
            y = (float)(print_yoffset + (gp.plot_ysize + 12) * scale);

            x += rightshift;
            gr.DrawString("F2:", font, Brushes.Black, x - 5 * scale, y);
            gr.DrawString(string.Format(SW_main.num_format, "freq. of 0 ppm: {0:F7} MHz", q.SF), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format("processed size: {0} complex points", q.SI), font, Brushes.Black, x, y);
            y += linespace;
            // Window codes 0 to 7 have names (5 and 6 both print TRAF here); any other code leaves
            // s unchanged from its last assignment, which here is the shortened path.
            switch (q.WDW)
            {
                case 0: s = "window function: NONE"; break;
                case 1: s = "window function: Exponential"; break;
                case 2: s = "window function: Lorentz to Gauss"; break;
                case 3: s = "window function: Sine"; break;
                case 4: s = "window function: Sine Squared"; break;
                case 5: s = "window function: TRAF"; break;
                case 6: s = "window function: TRAF"; break;
                case 7: s = "window function: Gaussian"; break;
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            // Line-broadening windows (codes 1, 2, 5, 6, 7) show LB and GB; all other codes show
            // the sine-bell shift ssb instead.
            if ((q.WDW == 1) || (q.WDW == 2) || (q.WDW == 5) || (q.WDW == 6) || (q.WDW == 7))
            {
                s = string.Format(SW_main.num_format, "LB: {0:F3}    GF: {1:F3}", q.LB, q.GB);
            }
            else
            {
                s = string.Format(SW_main.num_format, "shift: {0:F1} degrees", q.ssb);
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            // Scale per centimetre is printed only when scale is exactly 1, taking 10 drawing
            // units as one centimetre; e.g. a 1000 Hz span over 500 units is 1000 / 50 = 20 Hz/cm,
            // and dividing by SFO1 in MHz gives ppm/cm.
            if (scale == 1)
            {
                if (gp.rotate_2D)
                {
                    // When rotated F2 is vertical, so its span is divided over ysize rather than
                    // xsize.
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1 - gp.freq2) / (ysize / 10), (gp.freq1 - gp.freq2) / q.SFO1 / (ysize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
                else
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1 - gp.freq2) / (xsize / 10), (gp.freq1 - gp.freq2) / q.SFO1 / (xsize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
            }

            y = (float)(print_yoffset + (gp.plot_ysize + 12) * scale);

            // The F1 column repeats the F2 layout using q_ind, with the rotation choosing xsize
            // for F1 when F1 is horizontal.
            x += rightshift;
            gr.DrawString("F1:", font, Brushes.Black, x - 5 * scale, y);
            gr.DrawString(string.Format(SW_main.num_format, "freq. of 0 ppm: {0:F7} MHz", q_ind.SF), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format("processed size: {0} complex points", q_ind.SI), font, Brushes.Black, x, y);
            y += linespace;
            switch (q_ind.WDW)
            {
                case 0: s = "window function: NONE"; break;
                case 1: s = "window function: Exponential"; break;
                case 2: s = "window function: Lorentz to Gauss"; break;
                case 3: s = "window function: Sine"; break;
                case 4: s = "window function: Sine Squared"; break;
                case 5: s = "window function: TRAF"; break;
                case 6: s = "window function: TRAF"; break;
                case 7: s = "window function: Gaussian"; break;
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            if ((q_ind.WDW == 1) || (q_ind.WDW == 2) || (q_ind.WDW == 5) || (q_ind.WDW == 6) || (q_ind.WDW == 7))
            {
                s = string.Format(SW_main.num_format, "LB: {0:F3}    GF: {1:F3}", q_ind.LB, q_ind.GB);
            }
            else
            {
                s = string.Format(SW_main.num_format, "shift: {0:F1} degrees", q_ind.ssb);
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            if (scale == 1)
            {
                if (gp.rotate_2D)
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1_indirect - gp.freq2_indirect) / (xsize / 10), (gp.freq1_indirect - gp.freq2_indirect) / q_ind.SFO1 / (xsize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
                else
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1_indirect - gp.freq2_indirect) / (ysize / 10), (gp.freq1_indirect - gp.freq2_indirect) / q_ind.SFO1 / (ysize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
            }
        }

        /// <summary>
        /// Prints the same parameters as print_parameters_2D but as one column to the right of the
        /// plot, starting level with its top edge. Blocks are separated by a blank line, and the
        /// window code 6 is labelled TRAFS here.
        /// </summary>
        public static void print_parameters_2D_right(Graphics gr, Font font, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp, data_par q, data_par q_ind)
        {
            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;
            float linespace = (float)(1.5 * gp.par_font_height) * scale;
            string s = string.Empty;
            // The column starts 25 units (scaled) to the right of the plot's right edge.
            float x = (float)(print_xoffset + xsize + 25 * scale);
            float y = (float)print_yoffset;

            if (q.data_path.Length > 34)
            {
                s = "..." + q.data_path.Remove(0, q.data_path.Length - 34);
            }
            else
            {
                s = q.data_path;
            }
            if (q.data_type == 1)
            {
                gr.DrawString(string.Format("file: {0}  block# {1}", s, gp.vblock), font, Brushes.Black, x, y);
            }
            else
            {
                gr.DrawString(string.Format("file: {0}", s), font, Brushes.Black, x, y);
            }

            y += linespace;
            gr.DrawString(string.Format("expt: {0}", q.pulse_sequence), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format(SW_main.num_format, "transmitter freq: {0:F6} MHz", q.SFO1), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format("time domain size: {0} by {1} points", q.TD, q_ind.TD), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format(SW_main.num_format, "width (F2): {0:F2} Hz = {1:F4} ppm", q.SFO1 * q.SW, q.SW), font, Brushes.Black, x, y);
            y += linespace;
            // The Hz per point value gets its own indented line, and the line advance happens only
            // when it is printed, so a zero TD closes the gap.
            if (q.TD != 0)
            {
                gr.DrawString(string.Format(SW_main.num_format, "     = {0:F4} Hz/pt", q.SFO1 * q.SW / q.TD), font, Brushes.Black, x, y);
                y += linespace;
            }
            gr.DrawString(string.Format(SW_main.num_format, "width (F1): {0:F2} Hz = {1:F4} ppm", q_ind.SFO1 * q_ind.SW, q_ind.SW), font, Brushes.Black, x, y);
            y += linespace;
            if (q_ind.TD != 0)
            {
                gr.DrawString(string.Format(SW_main.num_format, "     = {0:F4} Hz/pt", q_ind.SFO1 * q_ind.SW / q_ind.TD), font, Brushes.Black, x, y);
                y += linespace;
            }
            gr.DrawString(string.Format("number of scans: {0}", q.NS), font, Brushes.Black, x, y);
            // A double advance leaves one empty line before the F2 block.
            y += 2 * linespace;

            gr.DrawString("F2:", font, Brushes.Black, x - 5 * scale, y);
            gr.DrawString(string.Format(SW_main.num_format, "freq. of 0 ppm: {0:F7} MHz", q.SF), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format("processed size: {0} complex points", q.SI), font, Brushes.Black, x, y);
            y += linespace;
            switch (q.WDW)
            {
                case 0: s = "window function: NONE"; break;
                case 1: s = "window function: Exponential"; break;
                case 2: s = "window function: Lorentz to Gauss"; break;
                case 3: s = "window function: Sine"; break;
                case 4: s = "window function: Sine Squared"; break;
                case 5: s = "window function: TRAF"; break;
                case 6: s = "window function: TRAFS"; break;
                case 7: s = "window function: Gaussian"; break;
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            if ((q.WDW == 1) || (q.WDW == 2) || (q.WDW == 5) || (q.WDW == 6) || (q.WDW == 7))
            {
                s = string.Format(SW_main.num_format, "LB: {0:F3}    GF: {1:F3}", q.LB, q.GB);
            }
            else
            {
                s = string.Format(SW_main.num_format, "shift: {0:F1} degrees", q.ssb);
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            // As in the three-column layout, Hz/cm and ppm/cm appear only at scale 1 and use
            // whichever plot size lies along that dimension's axis.
            if (scale == 1)
            {
                if (gp.rotate_2D)
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1 - gp.freq2) / (ysize / 10), (gp.freq1 - gp.freq2) / q.SFO1 / (ysize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
                else
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1 - gp.freq2) / (xsize / 10), (gp.freq1 - gp.freq2) / q.SFO1 / (xsize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
            }

            // Another empty line, then the F1 block with the same layout as the F2 block above.
            y += 2 * linespace;
            gr.DrawString("F1:", font, Brushes.Black, x - 5 * scale, y);
            gr.DrawString(string.Format(SW_main.num_format, "freq. of 0 ppm: {0:F7} MHz", q_ind.SF), font, Brushes.Black, x, y);
            y += linespace;
            gr.DrawString(string.Format("processed size: {0} complex points", q_ind.SI), font, Brushes.Black, x, y);
            y += linespace;
            switch (q_ind.WDW)
            {
                case 0: s = "window function: NONE"; break;
                case 1: s = "window function: Exponential"; break;
                case 2: s = "window function: Lorentz to Gauss"; break;
                case 3: s = "window function: Sine"; break;
                case 4: s = "window function: Sine Squared"; break;
                case 5: s = "window function: TRAF"; break;
                case 6: s = "window function: TRAFS"; break;
                case 7: s = "window function: Gaussian"; break;
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            if ((q_ind.WDW == 1) || (q_ind.WDW == 2) || (q_ind.WDW == 5) || (q_ind.WDW == 6) || (q_ind.WDW == 7))
            {
                s = string.Format(SW_main.num_format, "LB: {0:F3}    GF: {1:F3}", q_ind.LB, q_ind.GB);
            }
            else
            {
                s = string.Format(SW_main.num_format, "shift: {0:F1} degrees", q_ind.ssb);
            }
            gr.DrawString(s, font, Brushes.Black, x, y);
            y += linespace;
            if (scale == 1)
            {
                if (gp.rotate_2D)
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1_indirect - gp.freq2_indirect) / (xsize / 10), (gp.freq1_indirect - gp.freq2_indirect) / q_ind.SFO1 / (xsize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
                else
                {
                    s = string.Format(SW_main.num_format, "Hz/cm: {0:F3}    ppm/cm: {1:F5}", (gp.freq1_indirect - gp.freq2_indirect) / (ysize / 10), (gp.freq1_indirect - gp.freq2_indirect) / q_ind.SFO1 / (ysize / 10));
                    gr.DrawString(s, font, Brushes.Black, x, y);
                }
            }
        }

        /// <summary>
        /// Draws a 1D F2 trace horizontally across the plot box, from frequency f1 at the left to
        /// f2 at the right, with intensity rising up from the bottom edge. Points closer than
        /// thresh to the last kept point are dropped, and kept points are drawn in polyline batches
        /// of up to 1024.
        /// </summary>
        public static void print_spect_f2(Graphics gr, Pen pen, double f1, double f2, double yscale, double[] array, double thresh, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp)
        {
            double ptscale;
            double a, x, y, z;
            int j, l;
            double k;
            int i;
            int arrayct = 0;
            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;
            // Fixed-size buffers hold the kept points of the current batch; arrayct counts them
            // and is reset after each flush.
            float[] cx = new float[1024];
            float[] cy = new float[1024];

            // ptscale converts intensities scaled for the display height gp.dysize to the printed
            // height.
            ptscale = ysize / gp.dysize;
            // k is Hz per printed pixel, so a trace point's x is its distance in Hz from f1
            // divided by k.
            k = (f1 - f2) / (xsize - 1);
            yscale *= ptscale;
            // Trace index i sits at frequency offset_f2_trace - i * hzperpt_f2_trace, so j and l
            // are the indices of f1 and f2; e.g. offset 5000, 2 Hz per point, f1 = 4000, f2 = 1000
            // give j = 500 and l = 2000.
            j = (int)((gp.offset_f2_trace - f1) / gp.hzperpt_f2_trace);
            l = (int)((gp.offset_f2_trace - f2) / gp.hzperpt_f2_trace);
            if (j < 0) j = 0;
            // j is clamped at 0 and l at the trace length, so the loops index only inside the
            // array.
            if (l >= gp.size_f2_trace) l = gp.size_f2_trace;

            // x and a hold the last kept point, seeded with the left edge and the first sample's
            // height so the distance test has a reference before any point is kept.
            y = ysize - array[j] * yscale + print_yoffset;
            x = print_xoffset;
            a = y;

            // Traces of fewer than 40000 points in the window are drawn point by point; longer
            // ones are thinned below.
            if ((l - j) < 40000)
            {
                for (i = j; i < l; i++)
                {
                    z = ((f1 - gp.offset_f2_trace + i * gp.hzperpt_f2_trace) / k) + print_xoffset;
                    y = ysize - array[i] * yscale + print_yoffset;
                    // Values higher than the box are clipped to its top edge.
                    if (y < print_yoffset)
                        y = print_yoffset;
                    // A point is kept only if it moved more than thresh in x or y from the last
                    // kept point, which drops runs of points that would land on the same pixels.
                    if ((Math.Abs(z - x) > thresh) || (Math.Abs(y - a) > thresh))
                    {
                        cx[arrayct] = (float)z; cy[arrayct] = (float)y;
                        x = z; a = y;
                        arrayct++;
                    }
                    // flush out point array if full or last point
                    if ((arrayct >= 1024) || (i >= l - 1))
                    {
                        // A batch is drawn when the buffer is full or at the last index; DrawLines
                        // needs at least two points, so a batch of one is kept and added to.
                        if (arrayct >= 2)
                        {
                            PointF[] plist = new PointF[arrayct];
                            for (int n = 0; n < arrayct; n++)
                            {
                                plist[n].X = cx[n];
                                plist[n].Y = cy[n];
                            }
                            gr.DrawLines(pen, plist);
                            arrayct = 0;
                        }
                    }
                }
            }
            else
            {
                // For long traces every third index is visited and stands for itself and its two
                // neighbours; starting at j + 1 and stopping before l - 1 keeps i - 1 and i + 1
                // inside the window.
                for (i = j + 1; i < (l - 1); i += 3)
                {
                    z = ((f1 - gp.offset_f2_trace + i * gp.hzperpt_f2_trace) / k) + print_xoffset;
                    // Of the three samples the one with the largest magnitude is plotted, so
                    // narrow peaks and negative dips survive the thinning.
                    double test = array[i];
                    if (Math.Abs(array[i - 1]) > Math.Abs(test))
                        test = array[i - 1];
                    if (Math.Abs(array[i + 1]) > Math.Abs(test))
                        test = array[i + 1];
                    y = ysize - test * yscale + print_yoffset;
                    if (y < print_yoffset) y = print_yoffset;
                    if ((Math.Abs(z - x) > thresh) || (Math.Abs(y - a) > thresh))
                    {
                        cx[arrayct] = (float)z; cy[arrayct] = (float)y;
                        x = z; a = y;
                        arrayct++;
                    }
                    // flush out point array if full or last point
                    if ((arrayct >= 1024) || (i >= l - 4))
                    {
                        if (arrayct >= 2)
                        {
                            PointF[] plist = new PointF[arrayct];
                            for (int n = 0; n < arrayct; n++)
                            {
                                plist[n].X = cx[n];
                                plist[n].Y = cy[n];
                            }
                            gr.DrawLines(pen, plist);
                            arrayct = 0;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Draws the F2 trace vertically for the rotated layout, with frequency running up from the
        /// bottom and intensity along x; each kept step is drawn as its own line, with no batching
        /// or thinning.
        /// </summary>
        public static void print_spect_f2_rotated(Graphics gr, Pen pen, double f1, double f2, double yscale, double[] array, double thresh, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp)
        {
            double ptscale;
            double k, z;
            double y, a, x;
            int i, j, l;

            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            ptscale = (double)ysize / gp.dysize;
            // k is negative, so positions computed from it decrease as frequency moves from f1
            // toward f2.
            k = -(f1 - f2) / (xsize - 1d);
            yscale *= ptscale;
            j = (int)((gp.offset_f2_trace - f1) / gp.hzperpt_f2_trace);
            l = (int)((gp.offset_f2_trace - f2) / gp.hzperpt_f2_trace);
            if (j < 0) j = 0;
            if (l >= gp.size_f2_trace) l = gp.size_f2_trace;

            y = ysize - array[j] * yscale + print_yoffset;
            x = xsize + print_xoffset;
            a = y;

            for (i = j; i < l; i++)
            {
                // z starts at xsize + print_xoffset for f1 and shrinks toward f2; here xsize is
                // the extent the frequency axis is drawn along.
                z = xsize + ((f1 - gp.offset_f2_trace + i * gp.hzperpt_f2_trace) / k) + print_xoffset;
                y = ysize - array[i] * yscale + print_yoffset;
                // Intensity positions below zero are clipped to zero.
                if (y < 0) y = 0;
                if ((Math.Abs(z - x) > thresh) || (Math.Abs(y - a) > thresh))
                {
                    // Arguments are swapped relative to the computed names: the intensity position
                    // (a, y) is the printed x and the frequency position (x, z) is the printed y.
                    gr.DrawLine(pen, (float)a, (float)x, (float)y, (float)z);
                    x = z;
                    a = y;
                }
            }
        }


        /// <summary>
        /// Draws a 1D F1 trace vertically, with f1 at position xsize + print_xoffset and frequency
        /// decreasing along the axis, and intensity along the horizontal. It uses the same thresh
        /// thinning, 1024-point batches and three-sample peak picking as print_spect_f2, with the
        /// cut-over at 20000 points.
        /// </summary>
        public static void print_spect_f1(Graphics gr, Pen pen, double f1, double f2, double yscale, double[] array, double thresh, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp)
        {
            double ptscale;
            double a, x, y, z;
            int j, l;
            double k;
            int i;
            int arrayct = 0;
            PointF[] plist;
            float[] cx = new float[1024];
            float[] cy = new float[1024];

            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            ptscale = (double)ysize / gp.dysize;
            // With k negative, z = xsize + (f1 - freq) / k moves from xsize + print_xoffset down
            // toward print_xoffset as the frequency goes from f1 to f2.
            k = -(f1 - f2) / (xsize - 1d);
            yscale *= ptscale;
            j = (int)((gp.offset_f1_trace - f1) / gp.hzperpt_f1_trace);
            l = (int)((gp.offset_f1_trace - f2) / gp.hzperpt_f1_trace);
            if (j < 0) j = 0;
            if (l >= gp.size_f1_trace) l = gp.size_f1_trace;

            y = ysize - array[j] * yscale + print_yoffset;
            x = xsize + print_xoffset;
            a = y;

            // Windows with fewer than 20000 points are drawn point by point; larger ones step by 3
            // and keep the largest magnitude of each triple.
            if ((l - j) < 20000)
            {
                for (i = j; i < l; i++)
                {
                    z = xsize + ((f1 - gp.offset_f1_trace + i * gp.hzperpt_f1_trace) / k) + print_xoffset;
                    y = ysize - array[i] * yscale + print_yoffset;
                    if (y < 0)
                        y = 0d;
                    if ((Math.Abs(z - x) > thresh) || (Math.Abs(y - a) > thresh))
                    {
                        cx[arrayct] = (float)z; cy[arrayct] = (float)y;
                        x = z; a = y;
                        arrayct++;
                    }
                    // flush out point array if full or last point
                    if ((arrayct >= 1024) || (i >= l - 1))
                    {
                        if (arrayct >= 2)
                        {
                            plist = new PointF[arrayct];
                            for (int n = 0; n < arrayct; n++)
                            {
                                // Each point is swapped when it is copied into the batch,
                                // intensity going to X and frequency position to Y, which turns
                                // the trace on its side.
                                plist[n].X = cy[n];
                                plist[n].Y = cx[n];
                            }
                            gr.DrawLines(pen, plist);
                            arrayct = 0;
                        }
                    }
                }
            }
            else
            {
                // As in print_spect_f2, i = j + 1 and i < l - 1 keep both neighbours in range, and
                // the flush at i >= l - 4 catches the final stepped index.
                for (i = j + 1; i < (l - 1); i += 3)
                {
                    z = xsize + ((f1 - gp.offset_f1_trace + i * gp.hzperpt_f1_trace) / k) + print_xoffset;
                    double test = array[i];
                    if (Math.Abs(array[i - 1]) > Math.Abs(test))
                        test = array[i - 1];
                    if (Math.Abs(array[i + 1]) > Math.Abs(test))
                        test = array[i + 1];
                    y = ysize - test * yscale + print_yoffset;
                    if (y < 0) y = 0;
                    if ((Math.Abs(z - x) > thresh) || (Math.Abs(y - a) > thresh))
                    {
                        cx[arrayct] = (float)z; cy[arrayct] = (float)y;
                        x = z; a = y;
                        arrayct++;
                    }
                    // flush out point array if full or last point 
                    if ((arrayct >= 1024) || (i >= l - 4))
                    {
                        if (arrayct >= 2)
                        {
                            plist = new PointF[arrayct];
                            for (int n = 0; n < arrayct; n++)
                            {
                                plist[n].X = cy[n];
                                plist[n].Y = cx[n];
                            }
                            gr.DrawLines(pen, plist);
                            arrayct = 0;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Draws the F1 trace horizontally for the rotated layout, from f1 at the left edge toward
        /// f2, with intensity rising from the bottom; segments are drawn one at a time with thresh
        /// thinning and no batching.
        /// </summary>
        public static void print_spect_f1_rotated(Graphics gr, Pen pen, double f1, double f2, double yscale, double[] array, double thresh, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale, global_par gp)
        {
            double ptscale;
            double k, z;
            double y, a, x;
            int i, j, l;

            xsize *= scale;
            ysize *= scale;
            print_xoffset *= scale;
            print_yoffset *= scale;

            // ptscale is negative, so adding array * yscale below moves points upward for positive
            // intensities, matching the subtraction used in the other traces.
            ptscale = -(double)ysize / gp.dysize;
            k = (f1 - f2) / (double)(xsize - 1);
            yscale *= ptscale;
            j = (int)((gp.offset_f1_trace - f1) / gp.hzperpt_f1_trace);
            l = (int)((gp.offset_f1_trace - f2) / gp.hzperpt_f1_trace);
            if (j < 0) j = 0;
            if (l >= gp.size_f1_trace) l = gp.size_f1_trace;

            y = ysize + array[j] * yscale + print_yoffset;
            x = print_xoffset;
            a = y;

            for (i = j; i < l; i++)
            {
                // k is positive here, so x grows from print_xoffset as the frequency moves away
                // from f1.
                z = ((f1 - gp.offset_f1_trace + i * gp.hzperpt_f1_trace) / k) + print_xoffset;
                y = ysize + array[i] * yscale + print_yoffset;
                if (y < print_yoffset) y = print_yoffset;
                if ((Math.Abs(z - x) > thresh) || (Math.Abs(y - a) > thresh))
                {
                    // Each segment joins the last kept point (x, a) to the new one (z, y), which
                    // then becomes the reference for the next thresh test.
                    gr.DrawLine(pen, (float)x, (float)a, (float)z, (float)y);
                    x = z;
                    a = y;
                }
            }
        }
    }
}
