/*
 * Drives the main window's simulation menus to set up a two-site exchange problem, runs the
 * exchange modules and checks the peaks of the calculated spectrum. TwoSites switches to DNMR
 * mode, enters the shifts and fills the options dialog; Lines and AssertLines read the result from
 * SW_main.gp.calc_array. RunFromPanel reruns a module from the sim panel with a new rate constant.
 * The first two tests run at rate 1, expecting lines at 300 and 100 Hz, and then at 20000,
 * expecting one line at 200 Hz. All of the tests share the static SW_main.gp and SW_main.sp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Exchange simulations by the DNMR3 and MEXICO modules (their replacements in stubs/, started
    /// through the cmd.exe replacement in the working folder): two sites at 100 and 300 Hz.
    /// </summary>
    public class ExchangeTests
    {
        /// <summary>DNMR mode, two uncoupled sites, the spectral window and the exchange options.</summary>
        static void TwoSites(bool mutual, string rate)
        {
            SimulationTests.Start();
            Ui.Click("MenuSimulationDNMR");
            SimulationTests.EditShifts("A", "100", "B", "300");
            // The handler is set up before the click on the last line opens the options dialog.
            Ui.Answer(f =>
            {
                SimOptionsDialog d = (SimOptionsDialog)f;
                d.offset = "500";
                // A 500 Hz window at offset 500 puts both sites, at 100 and 300 Hz, inside the
                // spectrum.
                d.sw = "500";
                d.sf = "400";
                d.size = "1024";
                d.t2 = "0.3";
                d.mu = mutual;
                d.nconfig = "2";
                d.rc12 = rate;
                d.pop1 = "0.5";
                d.pop2 = "0.5";
                // mutual: the two nuclei swap; otherwise configuration 2 holds the second shift
                d.pv21 = mutual ? "2" : "1";
                d.pv22 = mutual ? "1" : "2";
                d.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuSpinSystemEditOptions");
        }

        /// <summary>The frequencies of the maxima of the calculated spectrum above a tenth of its
        /// largest point.</summary>
        static double[] Lines()
        {
            double[] c = SW_main.gp.calc_array;
            data_par q = Ui.Get<data_par>("q");
            double max = c.Max();
            List<double> lines = new List<double>();
            for (int i = 1; i < c.Length - 1; i++)
                if (c[i] > c[i - 1] && c[i] >= c[i + 1] && c[i] > 0.1 * max) lines.Add(q.offset - i * q.hzperpt);
            return lines.ToArray();
        }

        static void AssertLines(double[] expected)
        {
            double[] lines = Lines();
            // The count is checked first so the loop below cannot index past the found lines.
            Assert.True(expected.Length == lines.Length, "lines at " + string.Join(", ", lines));
            for (int k = 0; k < expected.Length; k++) Assert.True(Math.Abs(lines[k] - expected[k]) < 1.0, "lines at " + string.Join(", ", lines));
        }

        /// <summary>Runs the module from the sim panel with the rate typed into its field.</summary>
        static void RunFromPanel(string button, string rate)
        {
            Ui.Click("SimButton");
            SimDialog panel = Application.OpenForms.OfType<SimDialog>().Single();
            try
            {
                panel.rc = rate;
                Ui.Get<Button>(panel, button).PerformClick();
                // DoEvents lets the click's queued work finish before the panel closes.
                Application.DoEvents();
            }
            finally
            {
                // Closing in finally keeps a thrown click from leaving a second panel for the
                // Single() call of a later run.
                panel.Close();
            }
        }

        [Fact]
        public void DNMR3_gives_two_lines_at_the_sites_when_slow_and_one_at_their_mean_when_fast()
        {
            TwoSites(true, "1");
            string output = Path.Combine("C:", "Temp", "dnmr.out");
            // Removes any previous output so the checks below reflect this run.
            if (File.Exists(output)) File.Delete(output);
            Ui.Click("MenuSimulationRunDNMR3");
            Assert.True(File.Exists(Path.Combine("Temp", "dnmr.mch")));
            AssertLines(new[] { 300.0, 100.0 });
            Assert.Equal("DNMR Simulation Complete", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);

            RunFromPanel("DNMR3_Button", "20000");
            // The panel's rate field becomes the rate constant between configurations 1 and 2.
            Assert.Equal(20000.0, SW_main.sp.rc[1, 2]);
            AssertLines(new[] { 200.0 });
        }

        [Fact]
        public void MEXICO_gives_two_lines_at_the_sites_when_slow_and_one_at_their_mean_when_fast()
        {
            TwoSites(false, "1");
            Ui.Click("MenuSimulationRunMexico");
            AssertLines(new[] { 300.0, 100.0 });
            Assert.Equal("Mexico Simulation Complete", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);

            // the files go to a scratch folder whose name holds a space
            string scratch = SW_main.gp.scratch_folder;
            // The old folder is restored in finally so later tests see it unchanged.
            SW_main.gp.scratch_folder = Directory.CreateDirectory("Temp dir").FullName;
            try { RunFromPanel("MEXICO_Button", "20000"); }
            finally { SW_main.gp.scratch_folder = scratch; }
            AssertLines(new[] { 200.0 });
        }

        [Fact]
        public void DNMR3_outside_DNMR_mode_or_with_a_bad_rate_constant_gives_the_programs_message()
        {
            TwoSites(true, "1");
            Ui.Click("MenuSimulationNUMMRIT");
            Assert.Equal("Must be in DNMR/MEXICO mode (Spin System Menu)", SimulationTests.MessageOf("MenuSimulationRunDNMR3"));

            Ui.Click("MenuSimulationDNMR");
            string text = null;
            // Captures the message box text and closes the box so the run can continue.
            SimulationTests.AnswerWhen(f => f.GetType().Name == "MessageBoxForm", f => { text = Ui.Get<string>(f, "msgbox_text"); f.Close(); });
            RunFromPanel("DNMR3_Button", "1,5e");
            Assert.StartsWith("Bad rate constant format (typo?)", text);
            // The rejected rate leaves the earlier value of 1 in place.
            Assert.Equal(1.0, SW_main.sp.rc[1, 2]);
        }
    }
}
