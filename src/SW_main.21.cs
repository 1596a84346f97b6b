using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Saving: the JCAMP-DX issue (placeholders)
        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }
  }
}
