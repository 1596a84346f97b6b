using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // 3D planes

        /// <summary>
        /// A plane button was clicked and only the screen shows the new plane: leaving the button
        /// redraws the backing bitmap, as leaving the scroll bar does after a scroll.
        /// </summary>
        bool plane_stepped;

        /// <summary>The processed cube as XY planes, one for each Z (F1) point.</summary>
        private void MenuView_3D_XY_Click(object sender, EventArgs e)
        {
            show_3D_planes(1);
        }

        /// <summary>The processed cube as XZ planes, one for each Y (F2) point.</summary>
        private void MenuView_3D_XZ_Click(object sender, EventArgs e)
        {
            show_3D_planes(0);
        }

        void show_3D_planes(int mode)
        {
            if (Proc_3D.XYZ == null || gp.dimensions_processed != 3)
            {
                MessageBox.Show("The data must be processed in all three dimensions", "SpinWorks", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            gp.mode_3D = mode;
            data_par q_ind = mode == 1 ? q_f2 : q_f1;
            util_2D.alloc_rows(q_ind.SI, q.SI, gp, q, q_ind);
            if (gp.current_plane >= n_planes()) gp.current_plane = 0;
            load_plane(gp.current_plane);

            util_2D.calc_scale_factors_2D(gp, q, q_ind);
            gp.data_max_3D = util_3D.max_3D(gp, q, q_f2, q_f1);
            gp.expt_scale = gp.dysize * 0.8 / gp.data_max_3D;
            util_2D.calc_default_levels_2D(gp);
            gp.display_mode = 1;
            set_tool_tips();
            ScrollBar.Visible = false;
            FullButton_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Planes to step through: of the cube once all three dimensions are processed (XY planes
        /// along Z, XZ planes along Y), otherwise the planes processed to disk, one for each
        /// increment of the dimension not yet transformed.
        /// </summary>
        int n_planes()
        {
            if (gp.dimensions_processed == 3)
                return gp.mode_3D == 1 ? q_f1.SI : q_f2.SI;
            return gp.mode_3D == 1 ? q_f1.TD : q_f2.TD;
        }

        // plane into the rows of the 2D display, from the cube or from the planes on disk
        void load_plane(int plane)
        {
            if (gp.dimensions_processed == 3)
            {
                if (gp.mode_3D == 1)
                    util_3D.load_XY_plane(plane, Proc_3D.XYZ, gp, q, q_f2);
                else
                    util_3D.load_XZ_plane(plane, Proc_3D.XYZ, gp, q, q_f1);
            }
            else
            {
                if (gp.mode_3D == 1)
                    file_util_3D.load_plane_XYt(plane, gp, q, q_f2);
                else
                    file_util_3D.load_plane_XZt(plane, gp, q, q_f1);
            }
        }

        private void toolStripPlaneMinus_Click(object sender, EventArgs e)
        {
            step_plane(-1);
        }

        private void toolStripPlanePlus_Click(object sender, EventArgs e)
        {
            step_plane(1);
        }

        /// <summary>
        /// Shows the neighbouring plane, as far as the first and the last. Only the data region
        /// on the screen is drawn at once, so planes can be stepped through quickly.
        /// </summary>
        void step_plane(int step)
        {
            if (q.data_mode != 2 || gp.rows_real == null || gp.dimensions_processed < 2) return;
            int plane = gp.current_plane + step;
            if (plane < 0 || plane >= n_planes()) return;
            gp.current_plane = plane;
            load_plane(plane);
            StatusStripLabel3.Text = string.Format("   Plane {0}", plane);
            gp.new_2D_view = true;
            graph_util_2D.draw_2D_view(gr, gp, q, q_indirect(), true);
            plane_stepped = true;
        }

        private void toolStripPlaneMinus_MouseLeave(object sender, EventArgs e)
        {
            redraw_plane();
        }

        private void toolStripPlanePlus_MouseLeave(object sender, EventArgs e)
        {
            redraw_plane();
        }

        void redraw_plane()
        {
            if (!plane_stepped) return;
            plane_stepped = false;
            DrawingPanel.Invalidate();
        }
  }
}
