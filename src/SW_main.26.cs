using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Printing (placeholders)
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

        private void printToolStripButton_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException();
        }
  }
}
