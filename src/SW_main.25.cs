using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Peak picking, integration and binning (placeholders)
        private void MenuPeakPickBinArray_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickBinData_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickCalibrate_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickClearRegion_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickClear_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickDigitsIntegrals_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickDigits_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickF2_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickHz_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickInterpolation_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickListIntegrals_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickList_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickLoad_1D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickNegOnly_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickPPM_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickPP_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickPosNeg_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPickPosOnly_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPick_IntegrateStack_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPick_Load_2D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPick_PickPeaks_DropDownClosed(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuPeakPick_PickPeaks_DropDownOpened(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }
  }
}
