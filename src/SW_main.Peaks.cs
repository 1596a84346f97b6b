using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Peak picking, integration and binning: the Peaks and Integrals menu.

        /// <summary>
        /// The menu shows the current settings: the checked interpolation, sign and unit items,
        /// and in its two text boxes the peak pick minimum (fraction of data_max) and the
        /// sensitivity (multiple of the noise), which are read back when the menu closes.
        /// </summary>
        private void MenuPeakPick_PickPeaks_DropDownOpened(object sender, EventArgs e)
        {
            MenuPeakPickInterpolation.Checked = gp.interp_on;
            MenuPeakPickPosOnly.Checked = (gp.pp_sign == 1);
            MenuPeakPickNegOnly.Checked = (gp.pp_sign == -1);
            MenuPeakPickPosNeg.Checked = (gp.pp_sign == 0);
            MenuPeakPickPPM.Checked = (gp.peak_unit == 1);
            MenuPeakPickHz.Checked = (gp.peak_unit == 0);
            MenuPeakPick_MI_TextBox.ToolTipText = "Peak pick minimum intensity";
            MenuPeakPick_PC_TextBox.ToolTipText = "Peak pick sensitivity";
            MenuPeakPick_MI_TextBox.Text = String.Format(num_format, "{0:F3}", gp.pp_thresh);
            MenuPeakPick_PC_TextBox.Text = String.Format(num_format, "{0:F3}", gp.pp_sens);
        }

        private void MenuPeakPick_PickPeaks_DropDownClosed(object sender, EventArgs e)
        {
            try { gp.pp_thresh = Convert.ToDouble(MenuPeakPick_MI_TextBox.Text, num_format); }
            catch (Exception ex)
            { MessageBox.Show("Bad peak pick minimum value \n" + ex.Message); }
            try { gp.pp_sens = Convert.ToDouble(MenuPeakPick_PC_TextBox.Text, num_format); }
            catch (Exception ex)
            { MessageBox.Show("Bad peak pick sensitivity value \n" + ex.Message); }
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Picks the peaks of the displayed region and appends them to the list; a peak already
        /// in the list at the same frequency is kept once. The list is kept in descending
        /// frequency and saved to peaks.txt. A 2D spectrum has no automatic picking: its peaks
        /// are set with the right mouse button in label mode.
        /// </summary>
        private void MenuPeakPickPP_Click(object sender, EventArgs e)
        {
            if (gp.display_mode == 1)
            {
                StatusStripLabel2.Text = "No peak picking in 2D";
                return;
            }
            int n = PeakPick.find_peaks(gp.freq1, gp.freq2, gp.pp_sens, gp.pp_thresh, q.SI, gp, q);
            if (gp.data_array == null) return;
            PeakPick.delete_duplicates(gp);
            gp.n_peaks = PeakPick.sort_peaks(gp.n_peaks, gp.peaks);
            PeakPick.save_peaks(gp, q);
            StatusStripLabel2.Text = String.Format("{0} peaks found, {1} in list", n, gp.n_peaks);
            DrawingPanel.Invalidate();
        }

        private void MenuPeakPickClear_Click(object sender, EventArgs e)
        {
            PeakPick.clear_peaks(gp);
            if (gp.display_mode == 0 && gp.data_array != null) PeakPick.save_peaks(gp, q);
            StatusStripLabel2.Text = "Peak list cleared";
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Deletes the peaks inside the displayed region (both axes in 2D) and packs the list.
        /// </summary>
        private void MenuPeakPickClearRegion_Click(object sender, EventArgs e)
        {
            PeakPick.delete_peaks(gp);
            gp.n_peaks = PeakPick.sort_peaks(gp.n_peaks, gp.peaks);
            if (gp.display_mode == 1) file_util.save_2D_peaks(gp, q);
            else if (gp.data_array != null) PeakPick.save_peaks(gp, q);
            StatusStripLabel2.Text = String.Format("{0} peaks in list", gp.n_peaks);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Peak pick (one cursor: the height at the cursor) or integrate (two cursors: the sum
        /// between them) every trace of the stacked array, listed in stack_peaks.txt.
        /// </summary>
        private void MenuPeakPickF2_Click(object sender, EventArgs e)
        {
            if (gp.cursor_flag != 1 && gp.cursor_flag != 2)
            {
                MessageBox.Show("Define peak (one cursor) or integral region (two cursors) first",
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string file_name = q.data_folder + "stack_peaks.txt";
            StreamWriter sw;
            try
            {
                sw = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                util.show_and_log("stack peak list: " + file_name, ex.Message);
                return;
            }
            sw.WriteLine("SpinWorks stacked array list for:    {0}", q.data_folder);
            if (gp.cursor_flag == 1)
            {
                sw.WriteLine(String.Format(num_format, "peak at {0:0.0000} ppm  ({1:0.000} Hz)", gp.new_freq1 / q.SF, gp.new_freq1));
                sw.WriteLine();
                sw.WriteLine("trace #      intensity   intensity(relative)");
            }
            else
            {
                sw.WriteLine(String.Format(num_format, "integral from {0:0.0000} to {1:0.0000} ppm", gp.new_freq1 / q.SF, gp.new_freq2 / q.SF));
                sw.WriteLine();
                sw.WriteLine("trace #       integral    integral(relative)");
            }
            sw.WriteLine();
            double first = 0.0;
            for (int i = 0; i < gp.n_traces; i++)
            {
                double value;
                if (gp.cursor_flag == 1)
                {
                    value = gp.stack_trace[i].data[trace_index(gp.stack_trace[i], gp.new_freq1)];
                }
                else
                {
                    value = trace_sum(gp.stack_trace[i], gp.new_freq1, gp.new_freq2, 0.0, 0.0);
                }
                if (i == 0) first = value;
                sw.WriteLine(String.Format(num_format, "{0,5}   {1,14:0}   {2,14:0.0000}", i + 1, value, value / first));
            }
            sw.Close();
            show_list(file_name);
        }

        /// <summary>
        /// Integrates every trace of the stacked array over the integral regions of the current
        /// data set, each with its bias and slope, scaled by the current calibration; listed in
        /// stack_integ.txt, one line a trace.
        /// </summary>
        private void MenuPeakPick_IntegrateStack_Click(object sender, EventArgs e)
        {
            string file_name = q.data_folder + "stack_integ.txt";
            StreamWriter sw;
            try
            {
                sw = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                util.show_and_log("stack integral list: " + file_name, ex.Message);
                return;
            }
            sw.WriteLine("SpinWorks stacked array integral list for:    {0}", q.data_folder);
            sw.WriteLine();
            sw.Write("trace #");
            for (int j = 0; j < gp.n_integrals; j++)
            {
                if (gp.integrals[j].start > -1.0e30)
                    sw.Write(String.Format(num_format, "  {0,7:0.000}-{1,7:0.000}", gp.integrals[j].start / q.SF, gp.integrals[j].end / q.SF));
            }
            sw.WriteLine();
            sw.WriteLine();
            for (int i = 0; i < gp.n_traces; i++)
            {
                sw.Write(String.Format("{0,5}  ", i + 1));
                for (int j = 0; j < gp.n_integrals; j++)
                {
                    if (gp.integrals[j].start > -1.0e30)
                    {
                        double sum = trace_sum(gp.stack_trace[i], gp.integrals[j].start, gp.integrals[j].end,
                                               gp.integrals[j].bias, gp.integrals[j].slope);
                        sw.Write(String.Format(num_format, "  {0,15:0.0000}", sum / gp.integ_cal));
                    }
                }
                sw.WriteLine();
            }
            sw.Close();
            show_list(file_name);
        }

        /// <summary>The point of a trace nearest a frequency (Hz), inside the trace.</summary>
        private static int trace_index(trace t, double freq)
        {
            int i = Convert.ToInt32((t.offset - freq) / t.hzperpt);
            if (i < 0) i = 0;
            if (i >= t.size) i = t.size - 1;
            return i;
        }

        /// <summary>
        /// The sum of a trace's points from start to end (Hz), each with bias + slope × (points
        /// from the first), as integ_read_event sums the spectrum.
        /// </summary>
        private static double trace_sum(trace t, double start, double end, double bias, double slope)
        {
            int a = trace_index(t, Math.Max(start, end));
            int b = trace_index(t, Math.Min(start, end));
            double sum = 0.0;
            for (int k = a; k <= b; k++)
            {
                sum = sum + t.data[k] + bias + slope * (k - a);
            }
            return sum;
        }

        /// <summary>Opens a written list with the program the system associates with it.</summary>
        private static void show_list(string file_name)
        {
            try
            {
                System.Diagnostics.Process.Start(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0} \n {1}", ex.Message, file_name),
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }

        private void MenuPeakPickLoad_1D_Click(object sender, EventArgs e)
        {
            file_util.read_1D_peaks(gp, q);
            StatusStripLabel2.Text = String.Format("{0} peaks loaded", gp.n_peaks);
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Reads the 2D peaks with their labels and COSY, TOCSY, NOESY and HMBC assignments
        /// (2D_peaks, as file_util.save_2D_peaks writes it); the 2D display marks them.
        /// </summary>
        private void MenuPeakPick_Load_2D_Click(object sender, EventArgs e)
        {
            file_util.read_2D_peaks(gp, q);
            StatusStripLabel2.Text = String.Format("{0} 2D peaks loaded", gp.n_peaks);
            DrawingPanel.Invalidate();
        }

        private void MenuPeakPickList_Click(object sender, EventArgs e)
        {
            if (gp.display_mode == 1)
            {
                PeakPick.list_peaks_2D(gp, q, q_f1);
                return;
            }
            PeakPick.delete_duplicates(gp);
            gp.n_peaks = PeakPick.sort_peaks(gp.n_peaks, gp.peaks);
            PeakPick.save_peaks(gp, q);
            PeakPick.list_peaks(gp, q);
        }

        private void MenuPeakPickListIntegrals_Click(object sender, EventArgs e)
        {
            integ_list_event(sender, e);
        }

        private void MenuPeakPickInterpolation_Click(object sender, EventArgs e)
        {
            gp.interp_on = !gp.interp_on;
            MenuPeakPickInterpolation.Checked = gp.interp_on;
        }

        private void MenuPeakPickPosOnly_Click(object sender, EventArgs e)
        {
            gp.pp_sign = 1;
        }

        private void MenuPeakPickNegOnly_Click(object sender, EventArgs e)
        {
            gp.pp_sign = -1;
        }

        private void MenuPeakPickPosNeg_Click(object sender, EventArgs e)
        {
            gp.pp_sign = 0;
        }

        private void MenuPeakPickPPM_Click(object sender, EventArgs e)
        {
            gp.peak_unit = 1;
            DrawingPanel.Invalidate();
        }

        private void MenuPeakPickHz_Click(object sender, EventArgs e)
        {
            gp.peak_unit = 0;
            DrawingPanel.Invalidate();
        }

        private void MenuPeakPickDigits_Click(object sender, EventArgs e)
        {
            string s = Microsoft.VisualBasic.Interaction.InputBox("Digits to right of decimal (peaks):",
                "SpinWorks 4", String.Format("{0}", gp.pp_digits), -1, -1);
            if (s.Length == 0) return;
            try { gp.pp_digits = Convert.ToInt32(s); }
            catch (Exception ex)
            { MessageBox.Show("Bad number of digits \n" + ex.Message); }
            DrawingPanel.Invalidate();
        }

        private void MenuPeakPickDigitsIntegrals_Click(object sender, EventArgs e)
        {
            string s = Microsoft.VisualBasic.Interaction.InputBox("Digits to right of decimal (integrals):",
                "SpinWorks 4", String.Format("{0}", gp.int_digits), -1, -1);
            if (s.Length == 0) return;
            try { gp.int_digits = Convert.ToInt32(s); }
            catch (Exception ex)
            { MessageBox.Show("Bad number of digits \n" + ex.Message); }
            DrawingPanel.Invalidate();
        }

        private void MenuPeakPickCalibrate_Click(object sender, EventArgs e)
        {
            CalButton_Click(sender, e);
        }

        /// <summary>
        /// Bins the spectrum with the parameters of Edit > Edit Binning Parameters, which are
        /// asked for first while no bin width is set.
        /// </summary>
        private void MenuPeakPickBinData_Click(object sender, EventArgs e)
        {
            if (gp.data_array == null)
            {
                MessageBox.Show("No experimental data!");
                return;
            }
            if (gp.bin_width <= 0.0) MenuEditBinningParameters_Click(sender, e);
            if (gp.bin_width <= 0.0) return;
            PeakPick.bin_data(gp.data_array, gp.bin_start, gp.bin_end, gp.bin_width, gp.bin_method, q, gp.data_max);
        }

        /// <summary>
        /// Bins every trace of the stacked array into bin_array.txt, one table a trace.
        /// </summary>
        private void MenuPeakPickBinArray_Click(object sender, EventArgs e)
        {
            if (gp.bin_width <= 0.0) MenuEditBinningParameters_Click(sender, e);
            if (gp.bin_width <= 0.0) return;
            string file_name = q.data_folder + "bin_array.txt";
            StreamWriter sw;
            try
            {
                sw = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                util.show_and_log("bin array: " + file_name, ex.Message);
                return;
            }
            for (int i = 0; i < gp.n_traces; i++)
            {
                sw.WriteLine("trace {0}", i + 1);
                PeakPick.bin_data(gp.stack_trace[i].data, gp.bin_start, gp.bin_end, gp.bin_width, gp.bin_method, q, gp.data_max, sw);
                sw.WriteLine();
            }
            sw.Close();
            show_list(file_name);
        }
  }
}
