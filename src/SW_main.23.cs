using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // 2D display, workspaces and dual display (placeholders)
        private void Dual_WS1_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void Dual_WS2_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void Dual_WS3_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void Dual_WS4_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void Dual_WS5_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void Dual_WS6_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void Dual_WS7_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void F1_trace_SelectedIndexChanged(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void F2_trace_SelectedIndexChanged(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewContoursCoarse_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewContoursFine_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewContoursLinear_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewContoursLog_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewOverlay2D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewRotate2D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void ToolBarWorkSpace_SelectedIndexChanged(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS1_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS2_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS3_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS4_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS5_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS6_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void WS7_Button_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void copyToolStripButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }
  }
}
