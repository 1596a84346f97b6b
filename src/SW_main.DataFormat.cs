/*
 * Lets the user switch between the experiment folders of a Bruker data set and choose the data
 * format and dimension from the Options menu. The toolbar plus and minus buttons take the current
 * experiment number from q.data_folder and pass the next or previous one to load_new_exno, which
 * builds the neighbouring path and opens it. The format and dimension items only write q.data_type
 * or call set1D/set2D/set3D. When the Options menu opens it ticks whichever items match q and gp
 * at that moment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // q.data_type of TECMAG data: the program holds no reader for it (3 lies between JEOL
        // and JCAMP-DX in the codes of global, 5 is Simpson).
        const int TECMAG = 3;

        /// <summary>
        /// Opens experiment number exno of the current Bruker data set: the data file of the same
        /// name (fid or ser) in the folder exno beside the current experiment folder.
        /// </summary>
        public void load_new_exno(int exno)
        {
            // Both are needed: the folder locates the data set, and the data path supplies the
            // file name. Without either, nothing happens and no message is shown.
            if (q.data_folder == null || q.data_path == null)
            {
                return;
            }
            // Example: data_folder C:\nmr\sample\5 with data_path ending in fid and exno 6 gives
            // C:\nmr\sample\6\fid.
            DirectoryInfo parent = new DirectoryInfo(q.data_folder).Parent;
            // A folder at the root of a drive has no parent, so there is no sibling experiment to
            // build.
            if (parent == null)
            {
                return;
            }
            string path = parent.FullName + sep + exno.ToString() + sep + new FileInfo(q.data_path).Name;
            // A number with no folder (0, or one past the last) is only reported and logged, and
            // the current data stays loaded.
            if (!File.Exists(path))
            {
                util.show_and_log("cannot open: " + path);
                return;
            }
            OpenSelectedFile(path);
        }

        private void MenuOptionsDataFormat1D_Click(object sender, EventArgs e)
        {
            set1D();
        }

        private void MenuOptionsDataFormat2D_Click(object sender, EventArgs e)
        {
            set2D();
        }

        private void MenuOptionsDataFormat3D_Click(object sender, EventArgs e)
        {
            set3D();
        }

        private void MenuOptionsDataFormatBruker_Click(object sender, EventArgs e)
        {
            // The format items only set the type; nothing is reloaded or converted here.
            q.data_type = global.Bruker;
        }

        private void MenuOptionsDataFormatCDFF_Click(object sender, EventArgs e)
        {
            q.data_type = global.Anasazi;
        }

        private void MenuOptionsDataFormatJDX_Click(object sender, EventArgs e)
        {
            q.data_type = global.Protons;
        }

        private void MenuOptionsDataFormatJEOL_Click(object sender, EventArgs e)
        {
            q.data_type = global.JEOL;
        }

        private void MenuOptionsDataFormatMagritek_Click(object sender, EventArgs e)
        {
            q.data_type = global.Magritek;
        }

        private void MenuOptionsDataFormatNMRPipe_Click(object sender, EventArgs e)
        {
            q.data_type = global.NMRpipe;
        }

        private void MenuOptionsDataFormatTECMAG_Click(object sender, EventArgs e)
        {
            q.data_type = TECMAG;
        }

        private void MenuOptionsDataFormatVNMR_Click(object sender, EventArgs e)
        {
            q.data_type = global.Varian;
        }

        /// <summary>
        /// Ticks the data format and the dimension chosen now, and the debug logging item when
        /// logging is on.
        /// </summary>
        private void MenuOptions_DropDownOpened(object sender, EventArgs e)
        {
            // Each tick is recomputed from q and gp on every opening, so it stays correct after
            // the type or mode is changed elsewhere. TECMAG is compared with the local constant.
            MenuOptionsDataFormatBruker.Checked = q.data_type == global.Bruker;
            MenuOptionsDataFormatVNMR.Checked = q.data_type == global.Varian;
            MenuOptionsDataFormatJEOL.Checked = q.data_type == global.JEOL;
            MenuOptionsDataFormatTECMAG.Checked = q.data_type == TECMAG;
            MenuOptionsDataFormatJDX.Checked = q.data_type == global.Protons;
            MenuOptionsDataFormatCDFF.Checked = q.data_type == global.Anasazi;
            MenuOptionsDataFormatMagritek.Checked = q.data_type == global.Magritek;
            MenuOptionsDataFormatNMRPipe.Checked = q.data_type == global.NMRpipe;
            MenuOptionsDataFormat1D.Checked = q.data_mode == global.Dim1;
            MenuOptionsDataFormat2D.Checked = q.data_mode == global.Dim2;
            MenuOptionsDataFormat3D.Checked = q.data_mode == global.Dim3;
            MenuOptionsLogOn.Checked = gp.log_on;
        }

        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            MenuFileOpen_Click(sender, e);
        }

        private void toolBar_minus_exno_Click(object sender, EventArgs e)
        {
            // Only Bruker data is laid out in numbered experiment folders.
            if (q.data_type != global.Bruker || q.data_folder == null)
            {
                return;
            }
            // Experiment 1 steps to 0, which then fails at the existence check in load_new_exno.
            load_new_exno(file_util.get_ex_no(q.data_folder) - 1);
        }

        private void toolBar_plus_exno_Click(object sender, EventArgs e)
        {
            if (q.data_type != global.Bruker || q.data_folder == null)
            {
                return;
            }
            load_new_exno(file_util.get_ex_no(q.data_folder) + 1);
        }
  }
}
