using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Phasing and window choices: the processing type of the next transform

        /// <summary>
        /// Interactive phasing: while the phase dialog is open the spectrum (1D) or the traces
        /// (2D) are drawn with the trial phase gp.ph0 / gp.ph1 (phase mode); Apply hands the
        /// phase to p (p_f1 for F1) and applies it as Apply Ph does, Cancel leaves the data.
        /// </summary>
        private void PhaseButton_Click(object sender, EventArgs e)
        {
            if (q.data_mode == 0)
            {
                if (gp.data_array == null || gp.i_data_array == null || gp.display_mode != 0)
                {
                    MessageBox.Show("No Processed Data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // the phase mode drawing turns these copies, not the data
                graph_util.tempr = (double[])gp.data_array.Clone();
                graph_util.tempi = (double[])gp.i_data_array.Clone();
            }
            else if (gp.rows_real == null || gp.rows_imag == null)
            {
                MessageBox.Show("No processed data!", "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            PhaseDialog dialog = new PhaseDialog(q.data_mode != 0);
            // the pivot starts at the largest point of the spectrum shown
            int top = q.SI / 2;
            if (q.data_mode == 0)
            {
                top = 0;
                for (int i = 1; i < q.SI; i++)
                {
                    if (Math.Abs(gp.data_array[i]) > Math.Abs(gp.data_array[top])) top = i;
                }
            }
            dialog.pivot = String.Format(num_format, "{0:F3}", (q.offset - top * q.hzperpt) / q.SF);
            dialog.Location = DrawingPanel.PointToScreen(new Point(10, 10));
            dialog.PhaseChanged += (s, a) =>
            {
                trial_phase(dialog);
                DrawingPanel.Invalidate();
            };
            trial_phase(dialog);
            gp.phase_mode = true;
            DrawingPanel.Invalidate();
            DialogResult result = dialog.ShowDialog(this);
            gp.phase_mode = false;
            graph_util.tempr = null;
            graph_util.tempi = null;
            if (result == DialogResult.OK && (gp.ph0 != 0.0 || gp.ph1 != 0.0))
            {
                if (q.data_mode != 0 && dialog.dimension == 1)
                {
                    p_f1.PHC0 = gp.ph0;
                    p_f1.PHC1 = gp.ph1;
                    SoftButton4_Click(sender, e);
                }
                else
                {
                    p.PHC0 = gp.ph0;
                    p.PHC1 = gp.ph1;
                    SoftButton3_Click(sender, e);
                }
            }
            gp.ph0 = 0.0;
            gp.ph1 = 0.0;
            dialog.Dispose();
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// The dialog's phase, turned about its pivot, as the phase of point 0 and the first
        /// order phase across the spectrum (the convention of Fft.do_phase).
        /// </summary>
        private void trial_phase(PhaseDialog dialog)
        {
            bool f1 = q.data_mode != 0 && dialog.dimension == 1;
            data_par qd = f1 ? q_f1 : q;
            double pivot = 0.0;
            try
            {
                pivot = (qd.offset - Convert.ToDouble(dialog.pivot, num_format) * qd.SF) / qd.hzperpt;
            }
            catch (Exception)
            {
                // a pivot being typed: the first point until it reads as a number
            }
            if (f1) gp.pivot_ind = pivot;
            else gp.pivot = pivot;
            gp.ph1 = dialog.ph1;
            gp.ph0 = dialog.ph0 - dialog.ph1 * pivot / qd.SI;
        }

        private void toolBarPhasing_SelectedIndexChanged(object sender, EventArgs e)
        {
            p.PH_mod = toolBarPhasing.SelectedIndex;
        }

        private void toolBarWindow_SelectedIndexChanged(object sender, EventArgs e)
        {
            p.WDW = toolBarWindow.SelectedIndex;
        }
  }
}
