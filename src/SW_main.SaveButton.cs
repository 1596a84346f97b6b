using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // The toolbar's Save button, enabled once data is opened, processed or read back, saves
        // the processed data as File > Save Processed Data does (1D data also as spectrum.dx).
        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            MenuFileSaveProcessed_Click(sender, e);
        }
  }
}
