using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Data format options, recent files and experiment numbers: the data-reading issue (placeholders)
        /// <summary>
        /// Opens experiment number exno of the current Bruker data set (placeholder).
        /// </summary>
        public void load_new_exno(int exno)
        {
            throw new NotImplementedException();
        }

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
  }
}
