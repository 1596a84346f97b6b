using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Phasing and window choices: the processing type of the next transform
        private void PhaseButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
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
