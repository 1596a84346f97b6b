/*
 * Runs the program's 2D display through its main window, as a user would. Each test writes a
 * States 2D Bruker data set with BrukerData, opens it through the main form's private open method,
 * processes and redraws it, then checks the global_par fields, such as contour segments, traces,
 * levels, workspaces and the side-by-side view, against the known peak points. Pt turns a peak's
 * distance from the carrier into a data point, and X and Y turn a data point into a panel pixel,
 * so mouse events raised by reflection land on the peaks. All the UI tests share one main window,
 * so several switch their toggles back, and Dispose leaves a 1D spectrum open. The last three
 * tests call contour.do_contours, contour.interpolate_2D and WorkSpace directly on objects they
 * build.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// The 2D display from the program's start: a States 2D data set with a positive cross peak
    /// and a negative one at known (F2, F1) points, opened and processed as the user does, then
    /// drawn, calibrated, traced, rotated, kept in workspaces and shown beside another.
    /// </summary>
    public class Display2DTests : IDisposable
    {
        const int TD2 = 256;            // values of each F2 FID
        const int TD1 = 128;            // increments: 64 States pairs
        /// <summary>
        /// Spectrum size in both dimensions; it is passed to Write2D as si and si1, so F1 is also
        /// 256 points, not the 128 increments.
        /// </summary>
        const int SI = 256;
        const double SW = 10.0;
        const double SFO1 = 400.13;
        /// <summary>
        /// 10 ppm at 400.13 MHz is 4001.3 Hz, used for both dimensions.
        /// </summary>
        const double SW_HZ = SW * SFO1;
        /// <summary>
        /// 4001.3 / 256 ≈ 15.63 Hz per point, so the peak at +40 points lies about 625 Hz from the
        /// carrier.
        /// </summary>
        const double HZ_PT = SW_HZ / SI;

        // the peaks in points from the carrier: (F2, F1, amplitude)
        static readonly double[][] PEAKS = { new[] { 40.0, 30.0, 1.0e6 }, new[] { -50.0, -20.0, -0.6e6 } };

        /// <summary>
        /// Builds the increments as cosine and sine pairs: each peak's F2 FID is scaled by the
        /// cosine, then the sine, of its F1 phase at time t1, with the same 0.02 s decay in t1.
        /// </summary>
        static string Write(string name, double[][] peaks)
        {
            // TD1 rows, filled two at a time, one pair per t1 value.
            double[][] rows = new double[TD1][];
            for (int k = 0; k < TD1 / 2; k++)
            {
                // The t1 step is 1/SW_HZ, so F1 has the same spectral width as F2, matching the
                // sw1 of SW written below.
                double t1 = k / SW_HZ;
                rows[2 * k] = new double[TD2];
                rows[2 * k + 1] = new double[TD2];
                foreach (double[] pk in peaks)
                {
                    // One peak's F2 FID: pk[0] points times HZ_PT gives its offset in Hz, for
                    // example 40 × 15.63 ≈ 625 Hz, with t2 = 0.02 s.
                    double[] fid = BrukerData.Decay(TD2, SW_HZ, new[] { pk[0] * HZ_PT }, new[] { pk[2] }, 0.02);
                    // F1 phase at this increment; the first peak's 30 points give about 469 Hz.
                    double arg = 2 * Math.PI * pk[1] * HZ_PT * t1;
                    double decay = Math.Exp(-t1 / 0.02);
                    for (int v = 0; v < TD2; v++)
                    {
                        // Adds rather than assigns, so both peaks share each row; even rows take
                        // the cosine and odd rows the sine.
                        rows[2 * k][v] += fid[v] * Math.Cos(arg) * decay;
                        rows[2 * k + 1][v] += fid[v] * Math.Sin(arg) * decay;
                    }
                }
            }
            // fnmode 4 is passed on; Write2D writes it to acqu2s and writes fnmode - 1 as MC2 in
            // proc2 and proc2s.
            return BrukerData.Write2D(name, rows, SW, SW, SFO1, SFO1, fnmode: 4, si: SI, si1: SI);
        }

        /// <summary>
        /// Calls the main form's private OpenSelectedFile by reflection, the same code a chosen
        /// file goes through; if the method is renamed, GetMethod returns null and Invoke throws.
        /// </summary>
        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            // Lets queued window messages run before the test reads any state.
            Application.DoEvents();
        }

        /// <summary>Opens a data set of the given peaks, processes it and draws the 2D view.</summary>
        static global_par OpenAndProcess(string name, double[][] peaks = null)
        {
            // No peaks given means the two default peaks of PEAKS.
            Open(Write(name, peaks ?? PEAKS));
            Ui.Click("ProcessButton");
            global_par gp = SW_main.gp;
            // Both axis units are set to 0 so every test starts from the same axis setting.
            gp.axis_unit = 0;
            gp.axis_unit_indirect = 0;
            // ContourButton toggles the display, so these two lines leave image mode (display_2D
            // 0) with both signs shown, whatever the last test left.
            if (gp.display_2D != 0) Ui.Click("ContourButton");
            if (gp.pos_only) Ui.Click("PosOnlyButton");
            // Draws once, so the layout values that X and Y read belong to this data set.
            Draw();
            return gp;
        }

        /// <summary>
        /// A property, so the data_par held in "q" is fetched again on every use and a workspace
        /// switch is seen.
        /// </summary>
        static data_par Q { get { return Ui.Get<data_par>("q"); } }
        static data_par Q_F1 { get { return Ui.Get<data_par>("q_f1"); } }

        /// <summary>
        /// Refresh repaints the panel at once; the tests rely on segments and layout fields being
        /// set after it returns.
        /// </summary>
        static void Draw()
        {
            Ui.Get<Panel>("DrawingPanel").Refresh();
            Application.DoEvents();
        }

        // a peak's point (row i in F1, point j in F2)
        static int Pt(double from_carrier) { return SI / 2 - (int)from_carrier; }

        // the panel pixel of point j of row i, as the 2D view maps them
        static int X(int j) { global_par gp = SW_main.gp; return gp.left_2D + (int)Math.Round((gp.freq1 - (Q.offset - j * Q.hzperpt)) / gp.hzperpix); }
        /// <summary>
        /// Point i lies at Q_F1.offset - i × Q_F1.hzperpt Hz; its distance below freq1_indirect, in
        /// pixels, is counted up from the plot's bottom edge, so a larger i (lower frequency)
        /// stands higher on the panel.
        /// </summary>
        static int Y(int i) { global_par gp = SW_main.gp; return gp.dysize - gp.bottom_2D - (int)Math.Round((gp.freq1_indirect - (Q_F1.offset - i * Q_F1.hzperpt)) / gp.hzperpix_f1); }

        // a mouse event of the drawing panel, raised as the panel raises it
        static void Mouse(string what, MouseButtons button, int x, int y, int delta = 0)
        {
            // Invokes the protected Control handler named by what, such as OnMouseDown, so the
            // panel's own mouse code runs with one click and the given wheel delta.
            Panel panel = Ui.Get<Panel>("DrawingPanel");
            typeof(Control).GetMethod(what, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(panel, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
            Application.DoEvents();
        }

        /// <summary>
        /// A press and a release at the same pixel, with no movement between them.
        /// </summary>
        static void ClickAt(MouseButtons button, int x, int y)
        {
            Mouse("OnMouseDown", button, x, y);
            Mouse("OnMouseUp", button, x, y);
        }

        /// <summary>
        /// Reads the private msgbox_text field where the message box has one; otherwise the form's
        /// caption stands in.
        /// </summary>
        static string Text(Form box)
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return text == null ? box.Text : (string)text.GetValue(box);
        }

        // whether the segments of a level lie within 3 points of (i, j) and on all four sides of it
        static bool Round(global_par.contour_segment[] segs, int n, int level, int i, int j)
        {
            // Each flag records an endpoint on that side of the peak; x is the F2 point j and y
            // the F1 row i.
            bool left = false, right = false, below = false, above = false;
            for (int k = 0; k < n; k++)
            {
                global_par.contour_segment s = segs[k];
                // Only segments of the asked level count.
                if (s.level != level) continue;
                foreach (double[] e in new[] { new[] { s.x1, s.y1 }, new[] { s.x2, s.y2 } })
                {
                    // Any endpoint more than 3 points from the peak, measured as |dx| + |dy|,
                    // fails at once, so the level must lie only round this peak.
                    if (Math.Abs(e[0] - j) + Math.Abs(e[1] - i) > 3.0) return false;
                    // The 0.1 margin keeps an endpoint that is in line with the peak from counting
                    // for a side.
                    left |= e[0] < j - 0.1; right |= e[0] > j + 0.1;
                    below |= e[1] < i - 0.1; above |= e[1] > i + 0.1;
                }
            }
            // The level closes round the peak only if it reaches all four sides; with no segments
            // of the level it is false.
            return left && right && below && above;
        }

        // the highest level with segments, less one: the top one may be a dot at the largest point
        static int TopLevel(global_par.contour_segment[] segs, int n)
        {
            // Starts at -1, so with no segments the result is -2, a level that Round finds no
            // segments of.
            int top = -1;
            for (int k = 0; k < n; k++) top = Math.Max(top, segs[k].level);
            return top - 1;
        }

        /// <summary>
        /// Tests that come later expect the 1D controls: a 2D test ends with a small 1D spectrum
        /// opened.
        /// </summary>
        public void Dispose()
        {
            // data_mode is 1 for a 2D set and 0 for 1D; the 256-value FID is one line at the
            // carrier.
            if (Q.data_mode != 0)
                Open(BrukerData.Write1D("d2d_leave", BrukerData.Decay(256, SW_HZ, new[] { 0.0 }, new[] { 1e5 }), SW, SFO1));
        }

        [Fact]
        public void Contour_display_draws_levels_round_the_cross_peaks_and_the_side_buttons_switch_what_is_shown()
        {
            global_par gp = OpenAndProcess("d2d_contour");
            // With SI = 256, the positive peak is row 98, point 88 and the negative one row 148,
            // point 178.
            int i0 = Pt(PEAKS[0][1]), j0 = Pt(PEAKS[0][0]), i1 = Pt(PEAKS[1][1]), j1 = Pt(PEAKS[1][0]);

            // From the image to contours; a second press returns to the image at the end.
            Ui.Click("ContourButton");
            Assert.Equal(1, gp.display_2D);
            Draw();
            Assert.True(gp.n_segments > 0 && gp.n_segments_neg > 0);
            // the high levels close round the positive peak, the deep negative ones round the
            // negative peak
            Assert.True(Round(gp.seg_pos, gp.n_segments, TopLevel(gp.seg_pos, gp.n_segments), i0, j0));
            Assert.True(Round(gp.seg_neg, gp.n_segments_neg, TopLevel(gp.seg_neg, gp.n_segments_neg), i1, j1));
            // each level is drawn where the spectrum crosses it
            global_par.contour_segment s = gp.seg_pos[gp.n_segments / 2];
            // The grid cell holding the segment: the floors of its smaller coordinates give its
            // low corner.
            int si = (int)Math.Floor(Math.Min(s.y1, s.y2)), sj = (int)Math.Floor(Math.Min(s.x1, s.x2));
            // The smallest and largest of the cell's four corners, clamped to the last row and
            // point.
            double lo = double.MaxValue, hi = double.MinValue;
            for (int a = 0; a <= 1; a++)
                for (int b = 0; b <= 1; b++)
                {
                    lo = Math.Min(lo, gp.rows_real[Math.Min(si + a, SI - 1), Math.Min(sj + b, SI - 1)]);
                    hi = Math.Max(hi, gp.rows_real[Math.Min(si + a, SI - 1), Math.Min(sj + b, SI - 1)]);
                }
            // A crossing found by linear interpolation on the cell's edges lies between its corner
            // values.
            Assert.InRange(gp.pos_level[s.level].value, lo, hi);

            // positive levels only: the negative contours go
            int n_pos = gp.n_segments;
            // Positive only drops every negative segment but leaves the positive count as it was.
            Ui.Click("PosOnlyButton");
            Draw();
            Assert.True(gp.pos_only);
            Assert.Equal(0, gp.n_segments_neg);
            Assert.Equal(n_pos, gp.n_segments);
            // Switched back so the later steps and tests see both signs.
            Ui.Click("PosOnlyButton");

            // a right click picks the row of the positive peak; 1D display shows that row
            ClickAt(MouseButtons.Right, X(j0), Y(i0));
            Assert.Equal(1, gp.nslices);
            Assert.InRange(gp.slice_no[0], i0 - 1, i0 + 1);
            // Display2D_Button switches to 1D (display_mode 0), where data_array holds the picked
            // row.
            Ui.Click("Display2D_Button");
            Assert.Equal(0, gp.display_mode);
            // Precision 0 compares to the nearest whole number.
            Assert.Equal(gp.rows_real[gp.slice_no[0], j0], gp.data_array[j0], 0);
            Ui.Click("Display2D_Button");
            Assert.Equal(1, gp.display_mode);
            Ui.Click("ClearButton");
            Assert.Equal(0, gp.nslices);
            // Three presses bring row_col back to 0, so ColButton is not a plain on and off
            // switch.
            Ui.Click("ColButton");
            Assert.Equal(1, gp.row_col);
            Ui.Click("ColButton");
            Ui.Click("ColButton");
            Assert.Equal(0, gp.row_col);

            // the image again
            Ui.Click("ContourButton");
            Draw();
            Assert.Equal(0, gp.display_2D);
        }

        // the mean page position of the pixels drawn in the colours of the upper levels
        static double[] Centre(System.Drawing.Bitmap page, global_par.contour_level[] levels)
        {
            // Locks the page as 32-bit ARGB so each pixel is one int.
            System.Drawing.Imaging.BitmapData data = page.LockBits(new System.Drawing.Rectangle(0, 0, page.Width, page.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Stride can exceed the width, so rows are indexed by Stride / 4, not by Width.
            int[] argb = new int[data.Stride / 4 * page.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, argb, 0, argb.Length);
            page.UnlockBits(data);
            System.Collections.Generic.HashSet<int> colours = new System.Collections.Generic.HashSet<int>();
            // Levels 10 and up are the upper contours near the peak tops, so the mean lands close
            // to the peak and not on the wide outer rings.
            for (int k = 10; k < SW_main.MAX_LEVELS; k++)
                colours.Add(System.Drawing.Color.FromArgb(levels[k].red, levels[k].green, levels[k].blue).ToArgb());
            double x = 0, y = 0;
            int n = 0;
            for (int py = 0; py < page.Height; py++)
                for (int px = 0; px < page.Width; px++)
                    if (colours.Contains(argb[py * data.Stride / 4 + px]))
                    {
                        x += px; y += py; n++;
                    }
            // Mean x, mean y and the pixel count; Math.Max keeps an empty match at 0, 0, 0 instead
            // of dividing by zero.
            return new[] { x / Math.Max(n, 1), y / Math.Max(n, 1), n };
        }

        /// <summary>
        /// The handler takes the PrintPreviewDialog's document, prints it through a
        /// PreviewPrintController into memory, copies the first page and closes the dialog.
        /// </summary>
        static System.Drawing.Bitmap PreviewPage()
        {
            System.Drawing.Bitmap page = null;
            Ui.Answer(f =>
            {
                System.Drawing.Printing.PrintDocument doc = ((PrintPreviewDialog)f).Document;
                System.Drawing.Printing.PreviewPrintController preview = new System.Drawing.Printing.PreviewPrintController();
                doc.PrintController = preview;
                doc.Print();
                page = new System.Drawing.Bitmap(preview.GetPreviewPageInfo()[0].Image);
                f.Close();
            });
            // The menu item that opens the print preview.
            Ui.Click("MenuFilePrintPreview");
            return page;
        }

        [Fact]
        public void Printed_contours_stand_where_the_peaks_are_and_positive_only_leaves_the_negative_out()
        {
            global_par gp = OpenAndProcess("d2d_print");
            // Colour contours are switched on so that level colours can be matched; the old
            // setting is put back at the end.
            bool colour = gp.colour_contour;
            gp.colour_contour = true;
            // Two previews, one matched against the positive level colours and one against the
            // negative.
            double[] pos = Centre(PreviewPage(), gp.pos_level), neg = Centre(PreviewPage(), gp.neg_level);
            // More than 20 pixels of each sign, so neither mean rests on a stray pixel.
            Assert.True(pos[2] > 20 && neg[2] > 20);
            // F2 runs right to lower frequency, F1 down to higher: the positive peak (F2 +40,
            // F1 +30 points) stands left of and below the negative one (F2 -50, F1 -20)
            Assert.True(pos[0] < neg[0]);
            Assert.True(pos[1] > neg[1]);
            // 90 points apart in F2 and 50 in F1, on a plot_xsize by plot_ysize plot
            Assert.InRange((pos[0] - neg[0]) / (neg[1] - pos[1]) * (gp.plot_ysize / gp.plot_xsize), 1.7, 1.9);

            Ui.Click("PosOnlyButton");
            System.Drawing.Bitmap page = PreviewPage();
            // One page with positive only on: no pixel in a negative level's colour.
            Assert.Equal(0, Centre(page, gp.neg_level)[2]);
            Assert.True(Centre(page, gp.pos_level)[2] > 20);
            Ui.Click("PosOnlyButton");
            gp.colour_contour = colour;
        }

        [Fact]
        public void Contour_spacing_menu_sets_log_linear_coarse_and_fine_levels()
        {
            global_par gp = OpenAndProcess("d2d_levels");
            int n = gp.n_levels;
            // The lowest and highest positive levels before any spacing change.
            double floor = gp.pos_level[0].value, top = gp.pos_level[n - 1].value;

            // Linear spacing: equal steps, for example floor 1 and top 10 over 10 levels give
            // steps of 1.
            Ui.Click("MenuViewContoursLinear");
            for (int i = 1; i < n; i++)
                Assert.Equal((top - floor) / (n - 1), gp.pos_level[i].value - gp.pos_level[i - 1].value, 3);
            Assert.Equal(top, gp.pos_level[n - 1].value, 3);

            // Log spacing: a constant ratio (top / floor)^(1/(n-1)), keeping both ends.
            Ui.Click("MenuViewContoursLog");
            for (int i = 1; i < n; i++)
                Assert.Equal(Math.Pow(top / floor, 1.0 / (n - 1)), gp.pos_level[i].value / gp.pos_level[i - 1].value, 6);
            Assert.Equal(floor, gp.pos_level[0].value, 3);
            Assert.Equal(top, gp.pos_level[n - 1].value, 3);

            // Coarse and fine set the ratio between neighbouring levels to 2 and 1.2, and fine
            // keeps the lowest level.
            Ui.Click("MenuViewContoursCoarse");
            for (int i = 1; i < n; i++)
                Assert.Equal(2.0, gp.pos_level[i].value / gp.pos_level[i - 1].value, 6);
            Ui.Click("MenuViewContoursFine");
            for (int i = 1; i < n; i++)
                Assert.Equal(1.2, gp.pos_level[i].value / gp.pos_level[i - 1].value, 6);
            Assert.Equal(floor, gp.pos_level[0].value, 3);
            // Each negative level mirrors the positive one of the same index.
            for (int i = 0; i < n; i++)
                Assert.Equal(-gp.pos_level[i].value, gp.neg_level[i].value);
        }

        [Fact]
        public void Calibrate_moves_both_axes_by_the_amount_given_and_an_empty_field_is_reported()
        {
            global_par gp = OpenAndProcess("d2d_cal");
            int i0 = Pt(PEAKS[0][1]), j0 = Pt(PEAKS[0][0]);
            // Cleared first, so the click sets the cursor and records its two frequencies.
            gp.cursor_flag = 0;
            ClickAt(MouseButtons.Left, X(j0), Y(i0));
            Assert.Equal(1, gp.cursor_flag);
            double cursor = gp.new_freq1, cursor_ind = gp.new_freq1_indirect;
            double offset = Q.offset, offset_ind = Q_F1.offset;

            // The dialog's handler fills in both references and closes it with OK.
            Ui.Answer(f =>
            {
                CalibrateDialog d = (CalibrateDialog)f;
                d.ref_direct = "1000.0";
                d.ref_indirect = "-500.0";
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("CalButton");
            // Each offset moves by the new value less the cursor's: a cursor read at 625 Hz in F2
            // raises Q.offset by 375 Hz.
            Assert.Equal(1000.0 - cursor, Q.offset - offset, 6);
            Assert.Equal(-500.0 - cursor_ind, Q_F1.offset - offset_ind, 6);
            // the peak now stands at the frequencies given, to within a pixel
            Assert.InRange(Q.offset - j0 * Q.hzperpt - 1000.0, -gp.hzperpix, gp.hzperpix);
            Assert.InRange(Q_F1.offset - i0 * Q_F1.hzperpt + 500.0, -gp.hzperpix_f1, gp.hzperpix_f1);

            // the F2 field left empty: the code's message, and nothing moves
            Draw();
            gp.cursor_flag = 0;
            ClickAt(MouseButtons.Left, X(j0), Y(i0));
            offset = Q.offset;
            string message = null;
            Ui.Answer(f =>
            {
                ((CalibrateDialog)f).ref_direct = "";
                Ui.Answer(m => { message = Text(m); m.Close(); });
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("CalButton");
            // An empty F2 field brings a message starting "Bad F2 format" and leaves the offset
            // unchanged.
            Assert.StartsWith("Bad F2 format", message);
            Assert.Equal(offset, Q.offset);
        }

        [Fact]
        public void Trace_lists_show_projection_sum_and_scanned_row_and_the_wheel_scales_a_trace()
        {
            global_par gp = OpenAndProcess("d2d_traces");
            int i0 = Pt(PEAKS[0][1]), j0 = Pt(PEAKS[0][0]);
            ToolStripComboBox f2 = Ui.Get<ToolStripComboBox>("F2_trace");
            ToolStripComboBox f1 = Ui.Get<ToolStripComboBox>("F1_trace");

            f2.SelectedIndex = 3;       // skyline projection
            Assert.True(gp.f2_trace_on);
            // The projection at point j0 is the positive peak's own value, the largest in that
            // column.
            Assert.Equal(gp.rows_real[i0, j0], gp.f2_trace[j0], 0);
            f1.SelectedIndex = 4;       // sum
            double sum = 0;
            // The sum trace at row i0 is the sum of that row's 256 points.
            for (int j = 0; j < SI; j++) sum += gp.rows_real[i0, j];
            Assert.True(gp.f1_trace_on);
            Assert.Equal(sum, gp.f1_trace[i0], 0);
            Draw();
            // With traces on, the plot leaves a top margin of 200 pixels and a right one of 250;
            // with both off, the top goes back to 50.
            Assert.Equal(200, gp.top_2D);
            Assert.Equal(250, gp.right_2D);

            // the wheel over the F2 trace scales it
            double scale = gp.f2_trace_scale;
            // A wheel step of 120, 50 pixels above the plot (over the F2 trace), multiplies its
            // scale by 1.1.
            Mouse("OnMouseWheel", MouseButtons.None, gp.left_2D + 50, gp.top_2D - 50, 120);
            Assert.Equal(scale * 1.1, gp.f2_trace_scale, 9);

            // scan: the row under the mouse
            f2.SelectedIndex = 2;
            Assert.True(gp.f2_trace_on && gp.f2_from_scan);
            Draw();
            Mouse("OnMouseMove", MouseButtons.None, X(j0), Y(i0));
            // Maps the pixel back to a row as the view does: the pixel's height above the bottom
            // gives a frequency, and rounding (offset - frequency) / hzperpt gives the row, which
            // may differ from i0.
            int row = (int)Math.Round((Q_F1.offset - (gp.freq1_indirect - (gp.dysize - gp.bottom_2D - Y(i0)) * gp.hzperpix_f1)) / Q_F1.hzperpt);
            for (int j = 0; j < SI; j++) Assert.Equal(gp.rows_real[row, j], gp.f2_trace[j], 0);

            // Index 0 turns each trace off, scanning included.
            f2.SelectedIndex = 0;
            f1.SelectedIndex = 0;
            Assert.False(gp.f2_trace_on || gp.f1_trace_on || gp.f2_from_scan);
            Draw();
            Assert.Equal(50, gp.top_2D);
        }

        [Fact]
        public void Rotate_2D_puts_F1_across_and_F2_up()
        {
            global_par gp = OpenAndProcess("d2d_rotate");
            int i0 = Pt(PEAKS[0][1]), j0 = Pt(PEAKS[0][0]);
            Ui.Click("ContourButton");
            Ui.Click("MenuViewRotate2D");
            Assert.True(gp.rotate_2D);
            Draw();
            // Rotated, the F2 range spreads over the plot's height and the F1 range over its
            // width, each over size - 1 pixel steps.
            Assert.Equal((gp.freq1 - gp.freq2) / (gp.ysize_2D - 1), gp.hzperpix, 9);
            Assert.Equal((gp.freq1_indirect - gp.freq2_indirect) / (gp.xsize_2D - 1), gp.hzperpix_f1, 9);
            Assert.True(gp.n_segments > 0);

            // a click on the rotated peak reads its F2 frequency upwards and its F1 across
            gp.cursor_flag = 0;
            // X and Y with the axes swapped: F1 across from the left, F2 up from the bottom.
            int x = gp.left_2D + (int)Math.Round((gp.freq1_indirect - (Q_F1.offset - i0 * Q_F1.hzperpt)) / gp.hzperpix_f1);
            int y = gp.dysize - gp.bottom_2D - (int)Math.Round((gp.freq1 - (Q.offset - j0 * Q.hzperpt)) / gp.hzperpix);
            ClickAt(MouseButtons.Left, x, y);
            // The cursor reads back each frequency to within one pixel's Hz.
            Assert.InRange(gp.new_freq1 - (Q.offset - j0 * Q.hzperpt), -gp.hzperpix, gp.hzperpix);
            Assert.InRange(gp.new_freq1_indirect - (Q_F1.offset - i0 * Q_F1.hzperpt), -gp.hzperpix_f1, gp.hzperpix_f1);
            gp.cursor_flag = 0;

            // Rotation off and contours off again, as the other tests expect.
            Ui.Click("MenuViewRotate2D");
            Assert.False(gp.rotate_2D);
            Ui.Click("ContourButton");
            Draw();
        }

        [Fact]
        public void Workspaces_keep_their_data_sets_and_return_them_unchanged()
        {
            // The test starts in workspace 1 so that the data set lands there.
            Ui.Click("WS1_Button");
            global_par gp = OpenAndProcess("d2d_ws_a");
            float[,] a = (float[,])gp.rows_real.Clone();
            string a_path = Q.data_path;
            double a_offset = Q.offset;

            // workspace 2 starts empty; a 1D spectrum is opened there
            Ui.Click("WS2_Button");
            // Workspace 2 starts with no 2D rows, the 1D display and a 1D data mode.
            Assert.Null(gp.rows_real);
            Assert.Equal(0, gp.display_mode);
            Assert.Equal(0, Q.data_mode);
            double[] fid = BrukerData.Decay(1024, SW_HZ, new[] { 300.0 }, new[] { 1e6 });
            Open(BrukerData.Write1D("d2d_ws_b", fid, SW, SFO1));
            Ui.Click("ProcessButton");
            // Cloned, so the later compare is against this spectrum and not against whatever array
            // is in use then.
            double[] b = (double[])gp.data_array.Clone();
            string b_path = Q.data_path;

            // back and forth, through the buttons and the toolbar's list
            Ui.Click("WS1_Button");
            // The button also moves the toolbar's list, which counts from 0.
            Assert.Equal(0, Ui.Get<ToolStripComboBox>("ToolBarWorkSpace").SelectedIndex);
            Assert.Equal(a_path, Q.data_path);
            Assert.Equal(a_offset, Q.offset);
            Assert.Equal(1, Q.data_mode);
            Assert.Equal(1, gp.display_mode);
            // Assert.Equal compares the arrays point by point.
            Assert.Equal(a, gp.rows_real);
            Draw();

            Ui.Get<ToolStripComboBox>("ToolBarWorkSpace").SelectedIndex = 1;
            Application.DoEvents();
            // List index 1 selects workspace 2; active_ws counts from 0 too.
            Assert.Equal(1, Ui.Get<int>("active_ws"));
            Assert.Equal(b_path, Q.data_path);
            Assert.Equal(0, Q.data_mode);
            Assert.Null(gp.rows_real);
            Assert.Equal(b, gp.data_array);
            Draw();

            Ui.Click("WS1_Button");
            Assert.Equal(a, gp.rows_real);
        }

        [Fact]
        public void Dual_2D_shows_another_workspace_beside_the_spectrum_on_display()
        {
            Ui.Click("WS1_Button");
            global_par gp = OpenAndProcess("d2d_dual_a");
            Ui.Click("WS3_Button");
            // A second data set with one positive peak at F2 -10 and F1 +10 points, kept in
            // workspace 3.
            double[][] other = { new[] { -10.0, 10.0, 1.0e6 } };
            OpenAndProcess("d2d_dual_b", other);
            // Not cloned: this is workspace 3's array, compared below with the overlay's.
            float[,] b = gp.rows_real;

            // an empty workspace: the message
            string message = null;
            Ui.Answer(m => { message = Text(m); m.Close(); });
            // Workspace 4 is empty, so a message comes up and the overlay stays off.
            Ui.Click("Dual_WS4");
            Assert.Equal("Workspace 4 holds no 2D spectrum", message);
            Assert.False(gp.overlay_2D);

            Ui.Click("Dual_WS1");
            Assert.True(gp.overlay_2D);
            ovl_2D ovl = SW_main.second_2D;
            // "test 2D" is the title that Write2D writes; sizes and scales are copied from
            // workspace 1.
            Assert.Equal("test 2D", ovl.title);
            Assert.Equal(SI, ovl.size);
            Assert.Equal(SI, ovl.size_f1);
            Assert.Equal(Q.offset, ovl.offset, 6);
            Assert.Equal(Q_F1.hzperpt, ovl.hzperpt_f1, 6);
            // workspace 1's spectrum, not the one on display
            Assert.True(ovl.rows_real[Pt(PEAKS[0][1]), Pt(PEAKS[0][0])] > 0.5 * gp.data_max_2D);
            Assert.True(b[Pt(PEAKS[0][1]), Pt(PEAKS[0][0])] < 0.05 * gp.data_max_2D);
            // both halves are drawn, the second with contours of its own
            Draw();
            // Side by side, each half is (dxsize - 2 × left_2D - right_2D) / 2 pixels wide.
            Assert.Equal((gp.dxsize - 2 * gp.left_2D - gp.right_2D) / 2, gp.xsize_2D);
            Ui.Click("ContourButton");
            Draw();
            Assert.True(ovl.n_segments > 0);
            Assert.True(Round(ovl.seg_pos, ovl.n_segments, TopLevel(ovl.seg_pos, ovl.n_segments),
                Pt(PEAKS[0][1]), Pt(PEAKS[0][0])));
            Ui.Click("ContourButton");

            // The menu item switches the overlay off and on; turned off, the plot takes the full
            // width again.
            Ui.Click("MenuViewOverlay2D");
            Assert.False(gp.overlay_2D);
            Draw();
            Assert.Equal(gp.dxsize - gp.left_2D - gp.right_2D, gp.xsize_2D);
            Ui.Click("MenuViewOverlay2D");
            Assert.True(gp.overlay_2D);
            Ui.Click("MenuViewOverlay2D");
            // Overlay off and workspace 1 active again for later tests.
            Ui.Click("WS1_Button");
        }

        [Fact]
        public void Copy_button_reports_that_the_Win32_clipboard_is_not_there()
        {
            string message = null;
            Ui.Answer(m => { message = Text(m); m.Close(); });
            Ui.Click("copyToolStripButton");
            // The copy button only shows this message.
            Assert.Equal("Win32 Clipboard not supported in mono version", message);
        }

        [Fact]
        public void Contours_cross_each_cell_edge_where_the_level_lies_between_its_corners()
        {
            // a single point of 4 on zero: level 1 crosses each edge from the peak a quarter of
            // the way out from zero, level 2 halfway
            global_par gp = new global_par();
            // F2 points at 100, 90 and 80 Hz and F1 rows at 50, 45 and 40 Hz, so the view from 100
            // to 80 Hz and 50 to 40 Hz holds all nine points.
            data_par q = new data_par { offset = 100.0, hzperpt = 10.0, SI = 3 };
            data_par q_ind = new data_par { offset = 50.0, hzperpt = 5.0, SI = 3 };
            gp.rows_real = new float[3, 3];
            gp.rows_real[1, 1] = 4.0f;
            gp.n_levels = 2;
            gp.pos_level[0].value = 1.0;
            gp.pos_level[1].value = 2.0;
            gp.neg_level[0].value = -1.0;
            gp.neg_level[1].value = -2.0;
            gp.freq1 = 100.0; gp.freq2 = 80.0;
            gp.freq1_indirect = 50.0; gp.freq2_indirect = 40.0;

            // Each level makes a diamond of one segment in each of the four cells round the peak:
            // 2 levels × 4 = 8.
            contour.do_contours(gp, q, q_ind);
            Assert.Equal(8, gp.n_segments);
            Assert.Equal(0, gp.n_segments_neg);
            for (int k = 0; k < gp.n_segments; k++)
            {
                global_par.contour_segment s = gp.seg_pos[k];
                // From 4 at the peak to 0 one point out, level 1 falls at (4 - 1) / 4 = 0.75 of a
                // point and level 2 at 0.5.
                double d = s.level == 0 ? 0.75 : 0.5;
                Assert.Equal(d, Math.Abs(s.x1 - 1) + Math.Abs(s.y1 - 1), 9);
                Assert.Equal(d, Math.Abs(s.x2 - 1) + Math.Abs(s.y2 - 1), 9);
                // on the edges through the peak
                Assert.True(s.x1 == 1 || s.y1 == 1);
            }

            // a negative point: the same lines as negative contours, unless positive only
            gp.rows_real[1, 1] = -4.0f;
            contour.do_contours(gp, q, q_ind);
            Assert.Equal(0, gp.n_segments);
            Assert.Equal(8, gp.n_segments_neg);
            Assert.Equal(0.75, Math.Abs(gp.seg_neg[0].x1 - 1) + Math.Abs(gp.seg_neg[0].y1 - 1), 9);
            // Positive only suppresses them.
            gp.pos_only = true;
            contour.do_contours(gp, q, q_ind);
            Assert.Equal(0, gp.n_segments_neg);

            // only the points in view are contoured: F2 points 0 .. 1 leave the right half out
            gp.pos_only = false;
            gp.rows_real[1, 1] = 4.0f;
            // freq2 of 90 Hz leaves only points 0 and 1 (100 and 90 Hz) in view, so just the two
            // left cells, 4 segments, are contoured.
            gp.freq2 = 90.0;
            contour.do_contours(gp, q, q_ind);
            Assert.Equal(4, gp.n_segments);
            for (int k = 0; k < gp.n_segments; k++)
                Assert.True(gp.seg_pos[k].x1 <= 1 && gp.seg_pos[k].x2 <= 1);

            // a saddle (two corners above, two below): two separate lines, none crossing the cell
            gp.rows_real = new float[,] { { 3, 0 }, { 0, 3 } };
            q.SI = 2; q_ind.SI = 2;
            gp.n_levels = 1;
            contour.do_contours(gp, q, q_ind);
            // A cell's centre of (3 + 0 + 0 + 3) / 4 = 1.5 above the level makes the lines cut off
            // the low corners and not join them.
            Assert.Equal(2, gp.n_segments);
            // the middle (1.5) is above 1: the lines cut off the two low corners
            foreach (global_par.contour_segment s in gp.seg_pos)
            {
                double cx = s.x1 > s.y1 ? 1 : 0, cy = 1 - cx;     // the low corner (1, 0) or (0, 1)
                // Level 1 lies a third of the way from a 0 to a 3, within 0.5 of the low corner.
                Assert.True(Math.Abs(s.x1 - cx) + Math.Abs(s.y1 - cy) < 0.5);
                Assert.True(Math.Abs(s.x2 - cx) + Math.Abs(s.y2 - cy) < 0.5);
            }
        }

        [Fact]
        public void Interpolated_image_grid_holds_the_points_and_cubic_values_between_them()
        {
            // a function cubic along both axes is reproduced exactly halfway between points
            Func<double, double, double> f = (i, j) => j * j * j - 2 * i * j * j + i * i * i - 3 * i;
            float[,] rows = new float[8, 10];
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 10; j++)
                    rows[i, j] = (float)f(i, j);
            // F2 points 2 to 6 and rows 1 to 5, each doubled in the grid: 10 by 10.
            int a_min = 2, a_max = 6, d_min = 1, d_max = 5;
            float[,] db = new float[2 * (d_max - d_min + 1), 2 * (a_max - a_min + 1)];
            contour.interpolate_2D(rows, db, a_min, a_max, d_min, d_max);
            for (int i2 = 0; i2 < db.GetLength(0); i2++)
                for (int j2 = 0; j2 < db.GetLength(1); j2++)
                {
                    // Grid index i2 stands for row d_min + i2 / 2, so odd indices are the halfway
                    // values.
                    double i = d_min + i2 / 2.0, j = a_min + j2 / 2.0;
                    // Even indices in both dimensions are the data points, copied as they are.
                    if (i2 % 2 == 0 && j2 % 2 == 0)
                        Assert.Equal(rows[(int)i, (int)j], db[i2, j2]);
                    else if (i + 1.5 < 8 && j + 1.5 < 10)
                        Assert.Equal(f(i, j), db[i2, j2], 2);
                }
            // at the edge of the data the neighbours beyond are the edge points
            float[,] edge = new float[2, 4];
            // One row of 0 and 16 over points 0 to 1 and row 0, into a 2 by 4 grid.
            contour.interpolate_2D(new float[,] { { 0, 16 } }, edge, 0, 1, 0, 0);
            // With the edge points repeated beyond, the neighbours are 0, 0, 16, 16, and the cubic
            // halfway gives (9 × 0 + 9 × 16 - 16) / 16 = 8; the next row, being beyond the data,
            // is the same row, so it is 8 too.
            Assert.Equal(8.0f, edge[0, 1]);
            Assert.Equal(8.0f, edge[1, 1]);
        }

        [Fact]
        public void A_workspace_keeps_its_own_copy_and_returns_it_into_the_objects_in_use()
        {
            global_par gp = new global_par();
            data_par p = new data_par(), q = new data_par(), p_f1 = new data_par(), q_f1 = new data_par();
            sim_par sp = new sim_par();
            gp.rows_real = new float[,] { { 1, 2 }, { 3, 4 } };
            gp.plot_title = "first";
            gp.pos_level[0].value = 5.0;
            q.offset = 1000.0;
            q.data_path = "/data/a/ser";
            WorkSpace w = new WorkSpace(gp, p, q, p_f1, q_f1, sp);
            // save copies the state in use into the workspace's own objects.
            w.save(gp, p, q, p_f1, q_f1, sp);

            // later work on the objects in use leaves the workspace's copy alone
            gp.rows_real[0, 0] = 99;
            gp.pos_level[0].value = 7.0;
            gp.plot_title = "second";
            q.offset = 0.0;
            q.data_path = "/data/b/fid";
            Assert.Equal(1, w.gp.rows_real[0, 0]);
            Assert.Equal(5.0, w.gp.pos_level[0].value);

            // restore copies it back into the same objects
            float[,] in_use = gp.rows_real;
            // restore copies back into the same objects passed in, giving them a new rows array.
            w.restore(gp, p, q, p_f1, q_f1, sp);
            Assert.Equal(new float[,] { { 1, 2 }, { 3, 4 } }, gp.rows_real);
            Assert.Equal("first", gp.plot_title);
            Assert.Equal(5.0, gp.pos_level[0].value);
            Assert.Equal(1000.0, q.offset);
            Assert.Equal("/data/a/ser", q.data_path);
            Assert.NotSame(in_use, gp.rows_real);

            // and still keeps its own: changing what was returned changes nothing kept
            gp.rows_real[1, 1] = -1;
            gp.pos_level[0].value = 9.0;
            Assert.Equal(4, w.gp.rows_real[1, 1]);
            Assert.Equal(5.0, w.gp.pos_level[0].value);
            Assert.NotSame(w.gp.pos_level[0], gp.pos_level[0]);
        }
    }
}
