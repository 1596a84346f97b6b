using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main 
  {
        /// <summary>
        /// The path separator of this platform, used in file paths and registry key names.
        /// </summary>
        public static readonly char sep = Path.DirectorySeparatorChar;
        public static readonly bool BIG_ENDIAN = !BitConverter.IsLittleEndian;
        public static readonly bool mono_runtime = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Start-up options that registry_util reads and stores.
        /// </summary>
        public static int font_height = 12;
        public static bool use_exdialog = true;
        public static int window_width;
        public static int window_height;

        /// <summary>
        /// Set while a bottom panel button is being handled, so the mouse-up that follows does
        /// not start a drag zoom; scrolled is set while the scroll bar is being moved.
        /// </summary>
        private bool inhibit_drag_zoom;
        private bool scrolled;

        /// <summary>
        /// The values of gp.display_mode.
        /// </summary>
        public enum plot { one_d = 0, two_d = 1 }

        /// <summary>
        /// Opens experiment number exno of the current Bruker data set (placeholder).
        /// </summary>
        public void load_new_exno(int exno)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The metafile forms of do_print_1D and do_print_2D (placeholders).
        /// </summary>
        private void do_print_1D_MF(Graphics g, int margin)
        {
            throw new NotImplementedException();
        }

        private void do_print_2D_MF(Graphics g, int margin)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Processing > Test and Test 2 are for programmers' use and have no task.
        /// </summary>
        private void MenuProcessingTest_Click(object sender, EventArgs e)
        {
        }

        private void MenuProcessingTest2_Click(object sender, EventArgs e)
        {
        }

        #region Data format options, recent files and experiment numbers: the data-reading issue (placeholders)
        private void MenuOptionsDataFormat1D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormat2D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormat3D_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatBruker_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatCDFF_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatJDX_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatJEOL_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatMagritek_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatNMRPipe_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatTECMAG_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsDataFormatVNMR_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptions_DropDownOpened(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void toolBar_minus_exno_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void toolBar_plus_exno_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Phasing and window choices: the processing type of the next transform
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

        #endregion

        #region Saving: the JCAMP-DX issue (placeholders)
        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region 2D display, workspaces and dual display (placeholders)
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

        #endregion

        #region 3D planes (placeholders)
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

        #endregion

        #region View menu for 1D (placeholders)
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

        #endregion

        #region Peak picking, integration and binning (placeholders)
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

        #endregion

        #region Printing (placeholders)
        private void printToolStripButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Start-up options and logging (placeholders)
        private void MenuOptionsClearLogFile_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsLogOn_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        private void MenuOptionsSetStartUpOptions_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }

        #endregion
  }
}
