using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // View menu for 1D (placeholders)
        private void MenuROI_1_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuROI_2_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuROI_3_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuROI_Define_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewAddSimToExpt_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewAddSimToStack_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCarbonSurvey_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCommandLine_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCopyExNoToStack_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCopyExptToSim_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCopyExpt_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCopySimToExpt_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCopySimulated_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewCopyToInset_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewDSSH_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewDefineROI_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewDeleteTrace_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewDeleteTraces_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewF1Units_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewF2Units_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewFID_Display_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewPeaksAndMatch_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewProtonSurvey_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewShowIntegrals_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewShowSimulated_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewShowSpectrum_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewShowZeroLine_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewStackProperties_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuViewTrackingCursor_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_0p1ppmCM_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_10HzCm_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_10ppmCM_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_1ppmCM_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_20HzCm_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_5HzCm_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_5ppmCM_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuView_UserDefinedScale_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void viewToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }
  }
}
