/*
 * Exercises the start-up options dialog, the log menu items and the two help commands on the
 * running main window. The options test saves the registry key and the option fields held in gp
 * and SW_main, then puts them back in finally, because these values outlive the test and are read
 * again at the next start. Dialogs are answered by handlers given to Ui.Answer before the click;
 * the handlers set the dialog's public fields and its DialogResult instead of typing into
 * controls.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Start-up options, logging and help.
    /// </summary>
    public class OptionsTests
    {
        [Fact]
        public void Start_up_options_set_from_the_menu_are_read_back_at_the_next_start()
        {
            SW_main main = Ui.Main;
            global_par gp = SW_main.gp;
            data_par q = Ui.Get<data_par>("q");
            // The key is saved first so RestoreKey can undo the registry writes below.
            var saved_key = Ui.SaveKey();
            string old_base = SW_main.base_folder, old_gp_base = gp.base_folder;
            bool old_load = gp.auto_load, old_save = gp.auto_save, old_a4 = gp.a4_paper, old_ex = SW_main.use_exdialog;
            int old_font = SW_main.font_height, old_width = SW_main.window_width, old_height = SW_main.window_height;
            string folder = Path.Combine(Path.GetTempPath(), "spinworks_tests", "options");
            // Picks the format the current data type is not, so reading it back proves the change
            // was stored.
            string format = q.data_type == global.Varian ? "Bruker" : "VNMR";
            try
            {
                // Edit's item opens the same dialog; Cancel keeps everything
                Ui.Answer(f =>
                {
                    ((StartUpOptionsDialog)f).font_height = "16";
                    // Cancel with a changed font height: the font must stay as it was.
                    f.DialogResult = DialogResult.Cancel;
                });
                Ui.Click("editStartupOptionsToolStripMenuItem");
                Assert.Equal(old_font, SW_main.font_height);

                Ui.Answer(f =>
                {
                    StartUpOptionsDialog d = (StartUpOptionsDialog)f;
                    d.data_folder = folder;
                    d.data_format = format;
                    // Each flag is set to the opposite of its current value, so the later checks
                    // can't pass on values that were already there.
                    d.auto_load = !old_load;
                    d.a4_paper = !old_a4;
                    d.use_exdialog = !old_ex;
                    d.font_height = "16";
                    d.window_width = "900";
                    d.window_height = "700";
                    d.DialogResult = DialogResult.OK;
                });
                Ui.Click("MenuOptionsSetStartUpOptions");
                Assert.Equal(folder, gp.base_folder);
                Assert.Equal(16, SW_main.font_height);

                // the next start reads them; closing first stores what the program holds
                registry_util.set_registry_values(gp, q, false);
                // Zeroing the statics makes the load below their only source.
                SW_main.font_height = 0;
                SW_main.window_width = 0;
                SW_main.window_height = 0;
                // New objects stand in for a fresh start; load_registry_values fills them and the
                // SW_main statics.
                global_par gp2 = new global_par();
                data_par q2 = new data_par();
                registry_util.load_registry_values(gp2, q2);
                Assert.Equal(folder, gp2.base_folder);
                Assert.Equal(format == "VNMR" ? global.Varian : global.Bruker, q2.data_type);
                Assert.Equal(!old_load, gp2.auto_load);
                // auto_save is not set in the dialog, so it must come back unchanged.
                Assert.Equal(old_save, gp2.auto_save);
                Assert.Equal(!old_a4, gp2.a4_paper);
                Assert.Equal(!old_ex, SW_main.use_exdialog);
                Assert.Equal(16, SW_main.font_height);
                Assert.Equal(900, SW_main.window_width);
                Assert.Equal(700, SW_main.window_height);
            }
            finally
            {
                // Restoring the key undoes the registry writes whether or not the assertions
                // passed.
                Ui.RestoreKey(saved_key);
                SW_main.base_folder = old_base;
                gp.base_folder = old_gp_base;
                gp.auto_load = old_load;
                gp.auto_save = old_save;
                gp.a4_paper = old_a4;
                SW_main.use_exdialog = old_ex;
                SW_main.font_height = old_font;
                SW_main.window_width = old_width;
                SW_main.window_height = old_height;
            }
        }

        /// <summary>The text of a message box (Mono's message box form keeps it in msgbox_text).</summary>
        static string MessageText(Form f)
        {
            return Ui.Get<string>(f, "msgbox_text");
        }

        [Fact]
        public void Extended_logging_writes_its_lines_to_the_log_and_clear_log_file_empties_it()
        {
            SW_main main = Ui.Main;
            global_par gp = SW_main.gp;
            bool old_log = gp.log_on;
            // The file the log commands clear and append to.
            string log = Path.Combine(gp.scratch_folder, util.log_name);
            // View Manual (.docx) logs the manual's path only with extended logging on
            string docx = gp.module_folder + Path.DirectorySeparatorChar + "SpinWorks.docx";
            try
            {
                gp.log_on = false;
                Ui.Click("MenuOptionsClearLogFile");
                // Clearing leaves the file in place but empty.
                Assert.Equal(0, new FileInfo(log).Length);
                // Closes the form that View Manual raises, so the click returns to the test.
                Ui.Answer(f => f.Close());
                Ui.Click("MenuHelpViewManual_doc");
                Assert.DoesNotContain(docx, File.ReadAllLines(log));

                // The item toggles: this click turns logging on and checks the item, the one
                // further down turns both off again.
                Ui.Click("MenuOptionsLogOn");
                Assert.True(gp.log_on);
                Assert.True(Ui.Get<ToolStripMenuItem>("MenuOptionsLogOn").Checked);
                Ui.Answer(f => f.Close());
                Ui.Click("MenuHelpViewManual_doc");
                Assert.Contains(docx, File.ReadAllLines(log));

                Ui.Click("MenuOptionsClearLogFile");
                Assert.Equal(0, new FileInfo(log).Length);

                Ui.Click("MenuOptionsLogOn");
                Assert.False(gp.log_on);
                Assert.False(Ui.Get<ToolStripMenuItem>("MenuOptionsLogOn").Checked);
            }
            finally
            {
                // Logging is restored even when an assertion fails.
                gp.log_on = old_log;
            }
        }

        [Fact]
        public void The_help_button_opens_the_pdf_manual_in_the_module_folder_and_says_when_it_is_missing()
        {
            SW_main main = Ui.Main;
            string text = null;
            // The assertions expect the missing-file message, so they hold only when
            // SpinWorks_4.pdf is absent from the module folder.
            Ui.Answer(f => { text = MessageText(f); f.Close(); });
            Ui.Click("helpToolStripButton");
            Assert.StartsWith("Cannot open PDF help file:", text);
            Assert.Contains(SW_main.gp.module_folder + Path.DirectorySeparatorChar + "SpinWorks_4.pdf", text);
        }

        [Fact]
        public void About_shows_the_version_text()
        {
            SW_main main = Ui.Main;
            string text = null;
            Ui.Answer(f =>
            {
                // The label is read while the dialog is still open, before OK closes it.
                text = Ui.Get<Label>(f, "VersionLabel").Text;
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuHelpAbout");
            Assert.Equal(SW_main.version, text);
        }
    }
}
