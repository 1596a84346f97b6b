using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // 3D planes (placeholders)
        private void MenuView_3D_XY_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_3D_XZ_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void toolStripPlaneMinus_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void toolStripPlaneMinus_MouseLeave(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void toolStripPlanePlus_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void toolStripPlanePlus_MouseLeave(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }
  }
}
