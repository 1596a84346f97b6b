using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Start-up options and logging (placeholders)
        /// <summary>
        /// Processing > Test and Test 2 are for programmers' use and have no task.
        /// </summary>
        private void MenuProcessingTest_Click(object sender, EventArgs e)
        {
        }

        private void MenuProcessingTest2_Click(object sender, EventArgs e)
        {
        }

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
  }
}
