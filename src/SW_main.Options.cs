using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Start-up options and logging
        /// <summary>
        /// Processing > Test and Test 2 are for programmers' use and have no task.
        /// </summary>
        private void MenuProcessingTest_Click(object sender, EventArgs e)
        {
        }

        private void MenuProcessingTest2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empties the log file in the scratch folder.
        /// </summary>
        private void MenuOptionsClearLogFile_Click(object sender, EventArgs e)
        {
            string log_path = Path.Combine(gp.scratch_folder, util.log_name);
            try
            {
                File.WriteAllText(log_path, String.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Cannot clear log file: {0}\n{1}", log_path, ex.Message),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            StatusStripLabel2.Text = "Log file cleared";
        }

        /// <summary>
        /// Turns extended logging (the lines written only when gp.log_on is set) on or off;
        /// errors are always logged.
        /// </summary>
        private void MenuOptionsLogOn_Click(object sender, EventArgs e)
        {
            gp.log_on = !gp.log_on;
            MenuOptionsLogOn.Checked = gp.log_on;
            util.log_error(gp.log_on ? "extended logging on" : "extended logging off");
        }

        /// <summary>
        /// Edits the start-up options and stores them in the registry, where registry_util reads
        /// them at the next start. Also reached from Edit > Edit Start-up Options.
        /// </summary>
        private void MenuOptionsSetStartUpOptions_Click(object sender, EventArgs e)
        {
            StartUpOptionsDialog sud = new StartUpOptionsDialog();
            if (font_height == 14 || font_height == 16)
                sud.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
            sud.data_folder = base_folder;
            sud.module_folder = gp.module_folder;
            sud.scratch_folder = gp.scratch_folder;
            sud.data_format = (q.data_type == global.Varian) ? "VNMR" : "Bruker";
            sud.auto_load = gp.auto_load;
            sud.auto_save = gp.auto_save;
            sud.a4_paper = gp.a4_paper;
            sud.use_exdialog = use_exdialog;
            sud.font_height = font_height.ToString();
            sud.window_width = window_width.ToString();
            sud.window_height = window_height.ToString();
            if (sud.ShowDialog() != DialogResult.OK) return;

            base_folder = sud.data_folder;
            gp.base_folder = base_folder;
            gp.module_folder = sud.module_folder;
            gp.scratch_folder = sud.scratch_folder;
            gp.auto_load = sud.auto_load;
            gp.auto_save = sud.auto_save;
            gp.a4_paper = sud.a4_paper;
            use_exdialog = sud.use_exdialog;
            try { font_height = Convert.ToInt32(sud.font_height); }
            catch (Exception ex)
            { MessageBox.Show("Bad font height value \n" + ex.Message); }
            // the window size is kept only from here: closing stores what was read at start
            try { window_width = Convert.ToInt32(sud.window_width); }
            catch (Exception ex)
            { MessageBox.Show("Bad window width value \n" + ex.Message); }
            try { window_height = Convert.ToInt32(sud.window_height); }
            catch (Exception ex)
            { MessageBox.Show("Bad window height value \n" + ex.Message); }

            registry_util.set_registry_values(gp, q, true);

            // "Data Format" is read at start, but set_registry_values does not write it
            try
            {
                RegistryKey SW_regkey = Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", sep, sep));
                SW_regkey.SetValue("Data Format", sud.data_format);
                SW_regkey.Close();
            }
            catch (Exception ex)
            {
                util.show_and_log("set start-up options: data format: " + ex.Message);
            }
            DrawingPanel.Invalidate();
        }
  }
}
