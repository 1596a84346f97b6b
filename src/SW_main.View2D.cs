using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // 2D display, workspaces and dual display

        /// <summary>
        /// Ratio between neighbouring contour levels for View > 2D Contour Spacing > Coarse and
        /// Fine: the lowest level stays and the others follow in this ratio.
        /// </summary>
        const double COARSE_RATIO = 2.0;
        const double FINE_RATIO = 1.2;

        // the axis that the 2D view shows beside F2: F1, or for 3D XY planes F2
        data_par q_indirect()
        {
            return (q.data_mode == 2 && gp.mode_3D == 1) ? q_f2 : q_f1;
        }

        private void Dual_WS1_Click(object sender, EventArgs e) { dual_ws(0); }
        private void Dual_WS2_Click(object sender, EventArgs e) { dual_ws(1); }
        private void Dual_WS3_Click(object sender, EventArgs e) { dual_ws(2); }
        private void Dual_WS4_Click(object sender, EventArgs e) { dual_ws(3); }
        private void Dual_WS5_Click(object sender, EventArgs e) { dual_ws(4); }
        private void Dual_WS6_Click(object sender, EventArgs e) { dual_ws(5); }
        private void Dual_WS7_Click(object sender, EventArgs e) { dual_ws(6); }

        /// <summary>
        /// Shows the 2D spectrum of workspace n beside the one on display, over the same
        /// frequencies, with the levels and colours it has in its own workspace.
        /// </summary>
        void dual_ws(int n)
        {
            global_par g = n == active_ws ? gp : ws[n].gp;
            data_par wq = n == active_ws ? q : ws[n].q;
            data_par wq_ind = n == active_ws ? q_indirect() : ws[n].q_f1;
            if (!(ws[n].has_data || n == active_ws) || g.rows_real == null)
            {
                MessageBox.Show(String.Format("Workspace {0} holds no 2D spectrum", n + 1), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ovl_2D ovl = new ovl_2D();
            ovl.title = g.plot_title;
            ovl.rows_real = g.rows_real;
            ovl.size = Math.Min(wq.SI, g.rows_real.GetLength(1));
            ovl.size_f1 = Math.Min(wq_ind.SI, g.rows_real.GetLength(0));
            ovl.offset = wq.offset;
            ovl.offset_f1 = wq_ind.offset;
            ovl.hzperpt = wq.hzperpt;
            ovl.hzperpt_f1 = wq_ind.hzperpt;
            ovl.pos_only = g.pos_only;
            for (int i = 0; i < MAX_LEVELS; i++)
            {
                copy_level(g.pos_level[i], ovl.pos_level[i]);
                copy_level(g.neg_level[i], ovl.neg_level[i]);
            }
            second_2D = ovl;
            gp.overlay_2D = true;
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        static void copy_level(global_par.contour_level from, global_par.contour_level to)
        {
            to.value = from.value;
            to.red = from.red;
            to.green = from.green;
            to.blue = from.blue;
        }

        private void MenuViewOverlay2D_Click(object sender, EventArgs e)
        {
            if (!gp.overlay_2D && second_2D == null)
            {
                MessageBox.Show("Choose the workspace to show with View > Dual 2D Display of Workspace",
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            gp.overlay_2D = !gp.overlay_2D;
            MenuViewOverlay2D.Checked = gp.overlay_2D;
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        private void MenuViewRotate2D_Click(object sender, EventArgs e)
        {
            gp.rotate_2D = !gp.rotate_2D;
            MenuViewRotate2D.Checked = gp.rotate_2D;
            gp.nslices = 0;
            gp.cursor_flag = 0;
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// F2 trace above the 2D plot: off, an external one (read from a JCAMP-DX file), the row
        /// under the mouse (scan), the skyline projection or the sum over the rows in view.
        /// </summary>
        private void F2_trace_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (F2_trace.SelectedIndex)
            {
                case 0:
                    gp.f2_trace_on = false;
                    gp.f2_from_scan = false;
                    break;
                case 1:
                    if (gp.f2_trace_on && !gp.f2_from_scan && gp.f2_trace != null)
                        break;
                    if (gp.f2_trace_path != null && File.Exists(gp.f2_trace_path)
                        && dx_util.read_jdx_f2(gp.f2_trace_path, gp) > 0)
                    {
                        gp.f2_trace_on = true;
                        gp.f2_from_scan = false;
                    }
                    else
                    {
                        gp.f2_from_scan = false;
                        MenuFileReadF2_Click(sender, e);
                        if (!gp.f2_trace_on) F2_trace.SelectedIndex = 0;
                        return;
                    }
                    break;
                case 2:
                    gp.f2_trace_on = true;
                    gp.f2_from_scan = true;
                    if (gp.data_max_2D > 0.0) gp.f2_trace_scale = 100.0 / gp.data_max_2D;
                    break;
                case 3:
                    util_2D.calc_F2_projection(gp, q, q_indirect());
                    break;
                case 4:
                    util_2D.calc_F2_sum(gp, q, q_indirect());
                    break;
            }
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// F1 trace beside the 2D plot, chosen as the F2 trace is.
        /// </summary>
        private void F1_trace_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (F1_trace.SelectedIndex)
            {
                case 0:
                    gp.f1_trace_on = false;
                    gp.f1_from_scan = false;
                    break;
                case 1:
                    if (gp.f1_trace_on && !gp.f1_from_scan && gp.f1_trace != null)
                        break;
                    if (gp.f1_trace_path != null && File.Exists(gp.f1_trace_path)
                        && dx_util.read_jdx_f1(gp.f1_trace_path, gp) > 0)
                    {
                        gp.f1_trace_on = true;
                        gp.f1_from_scan = false;
                    }
                    else
                    {
                        gp.f1_from_scan = false;
                        MenuFileReadF1_Click(sender, e);
                        if (!gp.f1_trace_on) F1_trace.SelectedIndex = 0;
                        return;
                    }
                    break;
                case 2:
                    gp.f1_trace_on = true;
                    gp.f1_from_scan = true;
                    if (gp.data_max_2D > 0.0) gp.f1_trace_scale = 100.0 / gp.data_max_2D;
                    break;
                case 3:
                    util_2D.calc_F1_projection(gp, q, q_indirect());
                    break;
                case 4:
                    util_2D.calc_F1_sum(gp, q, q_indirect());
                    break;
            }
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        /// <summary>Levels in equal ratios from the lowest to the highest.</summary>
        private void MenuViewContoursLog_Click(object sender, EventArgs e)
        {
            int n = gp.n_levels;
            double floor = gp.pos_level[0].value, ceiling = gp.pos_level[n - 1].value;
            if (floor <= 0.0 || ceiling <= 0.0) return;
            double ratio = n > 1 ? Math.Pow(ceiling / floor, 1.0 / (n - 1)) : 1.0;
            set_contour_levels(floor, i => floor * Math.Pow(ratio, i));
        }

        /// <summary>Levels in equal steps from the lowest to the highest.</summary>
        private void MenuViewContoursLinear_Click(object sender, EventArgs e)
        {
            int n = gp.n_levels;
            double floor = gp.pos_level[0].value, ceiling = gp.pos_level[n - 1].value;
            double step = n > 1 ? (ceiling - floor) / (n - 1) : 0.0;
            set_contour_levels(floor, i => floor + i * step);
        }

        /// <summary>Levels twice as far apart (in ratio), from the same lowest level.</summary>
        private void MenuViewContoursCoarse_Click(object sender, EventArgs e)
        {
            double floor = gp.pos_level[0].value;
            set_contour_levels(floor, i => floor * Math.Pow(COARSE_RATIO, i));
        }

        /// <summary>Levels close together (in ratio), from the same lowest level.</summary>
        private void MenuViewContoursFine_Click(object sender, EventArgs e)
        {
            double floor = gp.pos_level[0].value;
            set_contour_levels(floor, i => floor * Math.Pow(FINE_RATIO, i));
        }

        // level i of the n_levels becomes value(i), the negative levels their mirror
        void set_contour_levels(double floor, Func<int, double> value)
        {
            if (floor <= 0.0) return;
            for (int i = 0; i < gp.n_levels; i++)
            {
                gp.pos_level[i].value = value(i);
                gp.neg_level[i].value = -gp.pos_level[i].value;
            }
            gp.new_2D_view = true;
            DrawingPanel.Invalidate();
        }

        private void ToolBarWorkSpace_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ToolBarWorkSpace.SelectedIndex >= 0) select_ws(ToolBarWorkSpace.SelectedIndex);
        }

        private void WS1_Button_Click(object sender, EventArgs e) { select_ws(0); }
        private void WS2_Button_Click(object sender, EventArgs e) { select_ws(1); }
        private void WS3_Button_Click(object sender, EventArgs e) { select_ws(2); }
        private void WS4_Button_Click(object sender, EventArgs e) { select_ws(3); }
        private void WS5_Button_Click(object sender, EventArgs e) { select_ws(4); }
        private void WS6_Button_Click(object sender, EventArgs e) { select_ws(5); }
        private void WS7_Button_Click(object sender, EventArgs e) { select_ws(6); }

        /// <summary>
        /// Makes workspace n the active one: the data set on display is kept in the workspace
        /// left, and the one kept in workspace n returns, or an empty display where a new data set
        /// can be opened.
        /// </summary>
        void select_ws(int n)
        {
            if (n == active_ws) return;

            // not every reader marks its workspace: one holding data has data
            if (gp.fid != null || gp.data_array != null || gp.ser != null || gp.rows_real != null)
                ws[active_ws].has_data = true;
            ws[active_ws].save(gp, p, q, p_f1, q_f1, sp);
            active_ws = n;

            if (ws[n].has_data)
            {
                ws[n].restore(gp, p, q, p_f1, q_f1, sp);
            }
            else
            {
                gp.new_data();
                gp.display_mode = 0;
                gp.freq1 = 0.0;
                gp.freq2 = 0.0;
                gp.plot_title = string.Empty;
                gp.overlay_2D = false;
                q.data_mode = 0;
                q.data_path = null;
                q.data_folder = null;
                grBm.Clear(gp.back_colour);
            }
            // the panel is as large as it is now, whenever the data set was kept
            gp.dxsize = DrawingPanel.Width;
            gp.dysize = DrawingPanel.Height;
            gp.new_2D_view = true;

            ToolBarWorkSpace.SelectedIndex = n;
            ToolStripButton[] buttons = { WS1_Button, WS2_Button, WS3_Button, WS4_Button, WS5_Button, WS6_Button, WS7_Button };
            for (int i = 0; i < buttons.Length; i++) buttons[i].Checked = i == n;

            if (!ws[n].has_data)
                this.Text = version;
            else if (q.data_type == global.Bruker || q.data_type == global.Varian)
                this.Text = version + q.data_folder;
            else
                this.Text = version + q.data_path;

            if (q.data_mode == 1) set2D();
            else if (q.data_mode == 2) set3D();
            else set1D();
            ScrollBar.Visible = gp.display_mode != 1;
            update_toolbar();
            DrawingPanel.Invalidate();
        }

        /// <summary>Copy Metafile to Clipboard in Win32 format, as Edit's menu item does.</summary>
        private void copyToolStripButton_Click(object sender, EventArgs e)
        {
            MenuEditCopyMFtoClipboardWin32_Click(sender, e);
        }
  }
}
