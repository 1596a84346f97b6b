/*
 * Drives the program's main form through its menu items, buttons and modal dialogs, runs the
 * NUMMRIT module from the stubs/bin folder, and checks the calculated transitions, intensities,
 * drawn spectrum and files it leaves behind. It also calls ss_util and read_spins directly to
 * check the spin system and assignment files. Every UI test shares the static SW_main.gp and
 * SW_main.sp, so each one calls Start first to reset the display and clear the spin system.
 * Dialogs are modal and block the click that opens them. For that reason, every answer (Ui.Answer,
 * AnswerWhen, FileDialogAnswer) is registered before the Ui.Click that opens its dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// Spin systems edited in their dialogs, saved and read, and simulated by the NUMMRIT module
    /// (its replacement in stubs/, found through the module folder setting).
    /// </summary>
    public class SimulationTests
    {
        /// <summary>
        /// The folder the replacement modules are built into (stubs/bin), made the module
        /// folder; cmd.exe goes to the working folder, where the program starts it from.
        /// </summary>
        internal static void UseModules()
        {
            // Walks up from the test binaries one folder at a time until a folder containing
            // stubs/bin is found. If no folder up to the root has one, GetDirectoryName returns
            // null and Path.Combine throws.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "bin"))) dir = Path.GetDirectoryName(dir);
            string modules = Path.Combine(dir, "stubs", "bin");
            SW_main.gp.module_folder = modules;
            // Overwrites any earlier copy in the current working folder, so the replacement
            // cmd.exe is the one found where the program starts it from.
            File.Copy(Path.Combine(modules, "cmd.exe"), "cmd.exe", true);
        }

        /// <summary>Answers the next modal form that matches, unlike Ui.Answer which takes the
        /// first modal form it sees (a dialog may still be closing when a message box opens).</summary>
        internal static void AnswerWhen(Func<Form, bool> match, Action<Form> answer)
        {
            // This is the Windows Forms timer, so Tick runs on the UI thread and keeps firing
            // while a modal dialog pumps messages, which lets it reach the open dialog.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Only a visible modal form that also passes the caller's test is answered, so
                    // a dialog that is still closing, or some other form, is passed over until a
                    // later tick.
                    if (f.Modal && f.Visible && match(f))
                    {
                        // The timer is stopped before answering, so the answer runs once even if
                        // answering opens another modal form that also matches.
                        timer.Stop();
                        answer(f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>Clicks the item and returns the text of the message box it shows.</summary>
        internal static string MessageOf(string item)
        {
            string text = null;
            // The answer is set up before the click, because the click does not return until the
            // message box is closed; the text is read from the box's msgbox_text field before
            // Close. If no message box opens, text stays null.
            AnswerWhen(f => f.GetType().Name == "MessageBoxForm", f => { text = Ui.Get<string>(f, "msgbox_text"); f.Close(); });
            Ui.Click(item);
            return text;
        }

        /// <summary>Types the shifts (label, Hz) into the shift dialog, one slot each, in Hz.</summary>
        internal static void EditShifts(params object[] label_freq)
        {
            // Like every dialog answer, this one is set up before the menu click that opens the
            // dialog.
            Ui.Answer(f =>
            {
                ShiftDialog d = (ShiftDialog)f;
                // Zero is the Hz unit, so the values given are taken as Hz.
                d.shift_unit = 0;
                // All 12 slots are blanked first, so shifts from an earlier edit do not remain
                // beside the new ones.
                for (int i = 0; i < 12; i++) typeof(ShiftDialog).GetProperty("type_" + i).SetValue(d, "");
                // Arguments come in label, frequency pairs. For example, ("A", "100", "B", "110")
                // fills slots 0 and 1, and an odd last argument is ignored. The slot properties
                // are looked up by name, so more than 12 pairs would find no property.
                for (int i = 0; i < label_freq.Length / 2; i++)
                {
                    typeof(ShiftDialog).GetProperty("type_" + i).SetValue(d, "1");
                    typeof(ShiftDialog).GetProperty("label_" + i).SetValue(d, label_freq[2 * i]);
                    typeof(ShiftDialog).GetProperty("species_" + i).SetValue(d, "1H");
                    typeof(ShiftDialog).GetProperty("freq_" + i).SetValue(d, label_freq[2 * i + 1]);
                }
                d.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuSpinSystemEditShifts");
        }

        /// <summary>Types the couplings into the rows of the J (or D) dialog, in their order.</summary>
        internal static void EditCouplings(string item, params string[] values)
        {
            Ui.Answer(f =>
            {
                TextBox[] boxes = Ui.Get<TextBox[]>(f, "coupling");
                // Values go into the coupling boxes in order. The round-trip test further down
                // shows that for three shifts the order is 0-1, 0-2, 1-2. Giving more values than
                // there are boxes throws.
                for (int i = 0; i < values.Length; i++) boxes[i].Text = values[i];
                f.DialogResult = DialogResult.OK;
            });
            Ui.Click(item);
        }

        /// <summary>The spectral window of a simulation without data, and the line width.</summary>
        internal static void EditOptions(string offset, string sw, string sf, string size, string linewidth)
        {
            // All five values are given as the text typed into the dialog.
            Ui.Answer(f =>
            {
                SimOptionsDialog d = (SimOptionsDialog)f;
                d.offset = offset;
                d.sw = sw;
                d.sf = sf;
                d.size = size;
                d.linewidth = linewidth;
                d.DialogResult = DialogResult.OK;
            });
            Ui.Click("MenuSpinSystemEditOptions");
        }

        /// <summary>No data, 1D display, NUMMRIT mode, an empty spin system.</summary>
        internal static void Start()
        {
            // The steps run in order: the form is shown, the module folder is set, the data is
            // dropped so the simulation uses the options window, the 1D display is selected,
            // NUMMRIT mode is chosen, and the spin system is cleared.
            Ui.Main.Show();
            UseModules();
            SW_main.gp.data_array = null;
            SW_main.gp.display_mode = 0;
            Ui.Click("MenuSimulationNUMMRIT");
            Ui.Click("MenuSpinSystemClear");
        }

        static double[] Freqs()
        {
            // calc_peaks can hold more entries than the last run produced, so only the first
            // n_trans frequencies are taken.
            return SW_main.gp.calc_peaks.Take(SW_main.sp.n_trans).Select(c => c.calc_freq).ToArray();
        }

        /// <summary>The four lines of two coupled spins: centre +- J/2 +- C, C = sqrt(d^2 + J^2) / 2.</summary>
        static double[] TwoSpins(double va, double vb, double j)
        {
            double c = Math.Sqrt((va - vb) * (va - vb) + j * j) / 2, m = (va + vb) / 2;
            return new[] { m + j / 2 + c, m - j / 2 + c, m + j / 2 - c, m - j / 2 - c };
        }

        [Fact]
        public void An_AB_and_an_AX_system_edited_in_the_dialogs_are_simulated_and_drawn()
        {
            Start();
            EditShifts("A", "100", "B", "110");
            EditCouplings("MenuSpinSystemEditJ", "10");
            EditOptions("500", "500", "400", "2048", "1.0");
            Ui.Click("MenuSimulationRunNUMMRIT");

            global_par gp = SW_main.gp;
            double[] ab = TwoSpins(100, 110, 10);
            // One AB system gives four transitions. Each one is compared with TwoSpins to four
            // decimals, in the same order.
            Assert.Equal(4, SW_main.sp.n_trans);
            for (int k = 0; k < 4; k++) Assert.Equal(ab[k], Freqs()[k], 4);
            // the roof: the inner lines are the stronger, 1 + J / 2C against 1 - J / 2C
            double[] inten = gp.calc_peaks.Select(c => c.intensity).ToArray();
            // Here J / 2C = 10 / 14.142 = 0.7071, so the inner-to-outer ratio is 1.7071 / 0.2929,
            // about 5.83.
            Assert.Equal((1 + 10 / (2 * 7.0710678)) / (1 - 10 / (2 * 7.0710678)), inten[1] / inten[0], 3);
            Assert.Equal(inten[1], inten[2], 6);
            // drawn: the calculated spectrum has its largest point at an inner line
            data_par q = Ui.Get<data_par>("q");
            Assert.Equal(2048, gp.calc_array.Length);
            int top = Array.IndexOf(gp.calc_array, gp.calc_array.Max());
            // The index of the highest point is turned into Hz from the display's offset and
            // Hz-per-point. It must lie within 0.3 Hz of either inner line, because the two inner
            // lines are equally strong.
            double f_top = q.offset - top * q.hzperpt;
            Assert.True(Math.Abs(f_top - ab[1]) < 0.3 || Math.Abs(f_top - ab[2]) < 0.3, "top at " + f_top);
            // Without data the run writes its transition file into the Temp folder.
            Assert.True(File.Exists(Path.Combine("Temp", "TRANS01")));

            // AX: two doublets at the shifts +- J/2
            EditShifts("A", "100", "X", "300");
            EditCouplings("MenuSpinSystemEditJ", "7");
            Ui.Click("MenuSimulationRunNUMMRIT");
            double[] ax = Freqs();
            // With a 200 Hz shift difference, C = sqrt(40000 + 49) / 2, about 100.06, so the lines
            // lie within 0.1 Hz of simple doublets at 300 and 100 plus or minus 3.5 Hz.
            double[] expected = { 303.5, 296.5, 103.5, 96.5 };
            for (int k = 0; k < 4; k++) Assert.True(Math.Abs(ax[k] - expected[k]) < 0.1, "line " + ax[k]);
            for (int k = 0; k < 4; k++) Assert.Equal(TwoSpins(100, 300, 7)[k], ax[k], 4);
        }

        [Fact]
        public void A_dipolar_coupling_edited_in_its_dialog_splits_the_AX_doublets_by_J_plus_2D()
        {
            Start();
            EditShifts("A", "100", "X", "300");
            EditCouplings("MenuSpinSystemEditJ", "7");
            EditOptions("500", "500", "400", "2048", "1.0");
            EditCouplings("MenuSpinSystemEditD", "4");
            // The D dialog's single value is stored for the pair of shifts 0 and 1 before any run.
            Assert.Equal(4.0, SW_main.sp.d_coupling.value[0, 1]);
            Ui.Click("MenuSimulationRunNUMMRIT");
            double[] f = Freqs();
            // With J = 7 and D = 4, each doublet splits by J + 2D = 15 Hz.
            Assert.Equal(15.0, f[0] - f[1], 1);
            Assert.Equal(15.0, f[2] - f[3], 1);
        }

        [Fact]
        public void Run_without_a_spin_system_or_with_a_shift_typed_as_text_gives_the_programs_message()
        {
            Start();
            // Start has cleared the spin system, so running straight away brings up the program's
            // message about zero shifts.
            Assert.Equal("The number of shifts seems to be 0?  Have you defined a spin system?",
                MessageOf("MenuSimulationRunNUMMRIT"));

            string text = null;
            // Two answers are waiting at once. AnswerWhen matches only the message box by type
            // name, so it does not take the shift dialog, which Ui.Answer handles.
            Ui.Answer(f =>
            {
                ShiftDialog d = (ShiftDialog)f;
                d.type_0 = "1";
                d.freq_0 = "abc";
                d.DialogResult = DialogResult.OK;
            });
            AnswerWhen(f => f.GetType().Name == "MessageBoxForm", f => { text = Ui.Get<string>(f, "msgbox_text"); f.Close(); });
            Ui.Click("MenuSpinSystemEditShifts");
            Assert.Contains("format", text);
            // The text that could not be read leaves the shift at 0.0.
            Assert.Equal(0.0, SW_main.sp.shifts[0].freq);
        }

        [Fact]
        public void A_spin_system_saved_cleared_and_read_back_through_the_file_menu_is_the_same()
        {
            Start();
            EditShifts("A", "100", "B", "110", "C", "250");
            EditCouplings("MenuSpinSystemEditJ", "10", "-2.5", "6");
            // A GUID in the name gives each run its own file, so old files cannot satisfy the
            // checks.
            string path = Path.Combine(Path.GetTempPath(), "spinworks_tests", "abc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FileDialogAnswer(path);
            Ui.Click("MenuFileSaveSpinSystem");
            Assert.True(File.Exists(path));

            // The spin system is cleared, and n_shifts is checked to be 0, so the values asserted
            // afterwards can only have come from the file.
            Ui.Click("MenuSpinSystemClear");
            Assert.Equal(0, SW_main.sp.n_shifts);
            FileDialogAnswer(path);
            Ui.Click("MenuFileReadSpinSystem");
            sim_par sp = SW_main.sp;
            Assert.Equal(3, sp.n_shifts);
            Assert.Equal(new[] { "A", "B", "C" }, sp.shifts.Take(3).Select(s => s.label).ToArray());
            Assert.Equal(new[] { 100.0, 110.0, 250.0 }, sp.shifts.Take(3).Select(s => s.freq).ToArray());
            // These three couplings show the box order EditCouplings relies on: 0-1, 0-2, then
            // 1-2.
            Assert.Equal(10.0, sp.j_coupling.value[0, 1]);
            Assert.Equal(-2.5, sp.j_coupling.value[0, 2]);
            Assert.Equal(6.0, sp.j_coupling.value[1, 2]);
        }

        /// <summary>Answers the next open or save file dialog with the path.</summary>
        internal static void FileDialogAnswer(string path)
        {
            Ui.Answer(f =>
            {
                Control[] all = Controls(f);
                // The file name field is the first editable (DropDown) combo box found among the
                // dialog's nested controls. The path typed into it is confirmed with the first
                // button whose text contains Save or Open.
                ComboBox name = all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = path;
                all.OfType<Button>().First(b => b.Text.Contains("Save") || b.Text.Contains("Open")).PerformClick();
            });
        }

        static Control[] Controls(Control c)
        {
            // Flattens the whole control tree, depth first, with each control before its children,
            // so controls inside panels are found too.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x))).ToArray();
        }

        [Fact]
        public void The_sim_panel_runs_lists_and_loads_optimized_values_and_the_side_buttons_scale_the_simulation()
        {
            Start();
            EditShifts("A", "100", "B", "110");
            EditCouplings("MenuSpinSystemEditJ", "10");
            EditOptions("500", "500", "400", "2048", "1.0");
            Ui.Click("SimButton");
            // SimButton opens a modeless panel, and Single requires exactly one open. The
            // try/finally closes it even when an assertion fails, so it cannot remain open into
            // other tests.
            SimDialog panel = Application.OpenForms.OfType<SimDialog>().Single();
            try
            {
                Ui.Get<Button>(panel, "NUMMRIT_Button").PerformClick();
                // DoEvents lets pending window messages run before the results are checked.
                Application.DoEvents();
                Assert.Equal(4, SW_main.sp.n_trans);

                // the listing the module wrote is what List shows
                AnswerWhen(f => f.GetType().Name == "MessageBoxForm", f => f.Close());
                Ui.Get<Button>(panel, "ListButton").PerformClick();
                Application.DoEvents();
                string listing = File.ReadAllText(Path.Combine("Temp", "sim_out.txt"));
                Assert.Contains("4 transitions", listing);

                // values the module writes back are loaded into the spin system and saved
                string trans = Path.Combine("Temp", "TRANS01");
                // The transition file is edited as the module would write optimized values: shift
                // 1 becomes 101.5 Hz and J(1,2) becomes 9.25 Hz.
                File.WriteAllText(trans, File.ReadAllText(trans).Replace("1 100.000000", "1 101.500000").Replace("1 2 10.000000", "1 2 9.250000"));
                Ui.Get<Button>(panel, "LoadOptButton").PerformClick();
                Application.DoEvents();
                Assert.Equal(101.5, SW_main.sp.shifts[0].freq);
                Assert.Equal(9.25, SW_main.sp.j_coupling.value[0, 1]);
                // Loading also rewrites the spin_system file in Temp with the new shift.
                Assert.Contains("1 101.500000 name A", File.ReadAllText(Path.Combine("Temp", "spin_system")));

                // the transition cursor goes to the first transition in view
                SW_main.gp.freq1 = 105.0;
                SW_main.gp.freq2 = 95.0;
                Ui.Get<Button>(panel, "FindCursorButton").PerformClick();
                Assert.Equal(2, SW_main.gp.trans_index);
            }
            finally
            {
                panel.Close();
            }

            double scale = SW_main.gp.calc_scale;
            Ui.Click("SimPlusButton");
            // Plus multiplies the scale by 1.1. After one plus and two minus clicks the scale is
            // scale × 1.1 / 1.1 / 1.1 = scale / 1.1.
            Assert.Equal(scale * 1.1, SW_main.gp.calc_scale, 9);
            Ui.Click("SimMinusButton");
            Ui.Click("SimMinusButton");
            Assert.Equal(scale / 1.1, SW_main.gp.calc_scale, 9);
        }

        [Fact]
        public void Assigned_transitions_read_from_a_file_go_through_a_run_and_are_saved_again()
        {
            Start();
            EditShifts("A", "100", "B", "110");
            EditCouplings("MenuSpinSystemEditJ", "10");
            EditOptions("500", "500", "400", "2048", "1.0");
            Ui.Click("MenuSimulationRunNUMMRIT");
            string dir = Path.Combine(Path.GetTempPath(), "spinworks_tests");
            Directory.CreateDirectory(dir);
            string input = Path.Combine(dir, "asn_in_" + Guid.NewGuid().ToString("N"));
            string output = Path.Combine(dir, "asn_out_" + Guid.NewGuid().ToString("N"));
            // Each line holds a transition number, an observed frequency and a calculated
            // frequency, for transitions 2 and 4 of the AB system.
            File.WriteAllText(input, "2 107.500000 107.071068\n4 92.500000 92.928932\n");
            FileDialogAnswer(input);
            Ui.Click("MenuFileReadAssigned");
            Assert.Equal("2 Assigned Transitions Read", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);

            // the run hands them to the module and reads them back
            Ui.Click("MenuSimulationRunNUMMRIT");
            // Transition numbers count from 1, so numbers 2 and 4 land at indices 1 and 3; the
            // other transitions keep 0.0.
            Assert.Equal(new[] { 0.0, 107.5, 0.0, 92.5 }, SW_main.gp.calc_peaks.Select(c => c.obs_freq).ToArray());
            // With assignments present, the listing written by the run includes an RMS deviation.
            Assert.Contains("RMS deviation", File.ReadAllText(Path.Combine("Temp", "sim_out.txt")));

            FileDialogAnswer(output);
            Ui.Click("MenuFileSaveAssigned");
            // The saved file has the same two lines as the file that was read.
            Assert.Equal(new[] { "2 107.500000 107.071068", "4 92.500000 92.928932" }, File.ReadAllLines(output));
        }

        /// <summary>
        /// Opens a processed 1D spectrum (SFO1 400 MHz, 500 Hz wide from 250 Hz, 1024 points) with
        /// Lorentzian lines of 1 Hz at the given frequencies, as the program opens its own
        /// processed data (1D_real beside a Bruker fid).
        /// </summary>
        internal static void OpenSpectrum(string name, double[] lines, double[] heights)
        {
            // The FID is written only so that a Bruker data folder exists; the lines checked by
            // the tests come from the processed 1D_real file made below.
            double[] fid = BrukerData.Decay(2048, 500, new[] { 10.0 }, new[] { 1000.0 });
            // A sweep width of 1.25 ppm at 400 MHz is the 500 Hz window.
            string dir = Path.GetDirectoryName(BrukerData.Write1D(name, fid, sw: 1.25, sfo1: 400.0));
            double[] spec = new double[1024];
            for (int i = 0; i < 1024; i++)
            {
                // Point 0 is 250 Hz and each point steps down by 500 / 1024, about 0.49 Hz. The
                // Lorentzian 1 / (1 + 4 (f - f0)^2) falls to half height at f0 ± 0.5 Hz, which
                // gives a 1 Hz width.
                double f = 250 - i * 500.0 / 1024;
                for (int k = 0; k < lines.Length; k++) spec[i] += 1e6 * heights[k] / (1 + 4 * (f - lines[k]) * (f - lines[k]));
            }
            BrukerData.Ints(Path.Combine(dir, "1D_real"), spec);
            BrukerData.Ints(Path.Combine(dir, "1D_imag"), new double[1024]);
            // These are the processed parameters the program reads with 1D_real: size, sf,
            // sf_trans and sw.
            File.WriteAllLines(Path.Combine(dir, "1D_par"), new[] { "size= 1024", "sf= 400.0", "sf_trans= 400.0", "sw= 500.0" });
            // The private OpenSelectedFile method is called through reflection, so the file is
            // opened the way the program opens it, without a file dialog.
            typeof(SW_main).GetMethod("OpenSelectedFile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { Path.Combine(dir, "1D_real") });
            Application.DoEvents();
        }

        [Fact]
        public void Lines_of_a_spectrum_are_assigned_and_deleted_in_the_region_shown_and_the_RMS_is_reported()
        {
            Start();
            // the measured AB lines lie 0.6 Hz above the calculated ones
            double[] ab = TwoSpins(100, 110, 10);
            // The heights 1 ∓ 0.707 follow the AB roof ratio from the first test, and each line
            // sits 0.6 Hz above the calculated one.
            OpenSpectrum("sim_ab", ab.Select(f => f + 0.6).ToArray(), new[] { 0.293, 1.707, 1.707, 0.293 });
            Assert.NotNull(SW_main.gp.data_array);
            EditShifts("A", "100", "B", "110");
            EditCouplings("MenuSpinSystemEditJ", "10");
            Ui.Click("MenuSimulationRunNUMMRIT");
            Assert.Equal(4, SW_main.sp.n_trans);
            // With data open, the run writes TRANS01 into the data folder instead of Temp.
            Assert.True(File.Exists(Ui.Get<data_par>("q").data_folder + "TRANS01"));

            Ui.Click("MenuSimulationAutoAssignRegion");
            global_par.calc_peak[] peaks = SW_main.gp.calc_peaks;
            // Each assignment must be within 0.15 Hz of its measured line, which is closer than
            // the 0.6 Hz shift, so the assignments must have come from the spectrum.
            for (int k = 0; k < 4; k++) Assert.True(Math.Abs(peaks[k].obs_freq - (ab[k] + 0.6)) < 0.15, "assigned " + peaks[k].obs_freq);
            // no line at the edge of the spectrum: the searches stay inside the data
            data_par q = Ui.Get<data_par>("q");
            // At the offset, the first point of the spectrum, no peak is picked (0.0 is returned)
            // and find_peak returns the starting frequency unchanged.
            Assert.Equal(0.0, PeakPick.auto_pick(q.offset, SW_main.gp, q, SW_main.sp));
            Assert.Equal(q.offset, PeakPick.find_peak(q.offset, 4, SW_main.gp, q, SW_main.sp));

            string rms = MessageOf("MenuSimulationCalc_RMS");
            Assert.StartsWith("Chi Squared = ", rms);
            Assert.Contains("RMS = ", rms);

            // only the transitions in the region shown lose their assignment
            SW_main.gp.freq1 = 112.0;
            SW_main.gp.freq2 = 98.0;
            Ui.Get<Control>("DrawingPanel").Refresh();
            Ui.Click("MenuSimulationDeleteAssignedInRegion");
            Assert.Equal(0.0, peaks[1].obs_freq);
            Assert.Equal(0.0, peaks[2].obs_freq);
            Assert.NotEqual(0.0, peaks[0].obs_freq);
            Assert.NotEqual(0.0, peaks[3].obs_freq);
        }

        [Fact]
        public void The_spin_system_file_keeps_shifts_couplings_flags_options_and_exchange_settings()
        {
            // The spin system is built directly, without dialogs, so every field the file format
            // carries can be set, including exchange settings, iteration flags and options.
            global_par gp = new global_par { plot_title = "round trip" };
            data_par q = new data_par { SFO1 = 400.0 };
            sim_par sp = new sim_par();
            sp.n_shifts = 4;
            string[] types = { "1", "2*1", "2*1", "3" };
            string[] labels = { "A", "M", "N", "_4" };
            string[] species = { "1H", "1H", "1H", "19F" };
            double[] freqs = { 1.25, 2.5, 3.75, 5.0 };     // ppm
            for (int i = 0; i < 4; i++)
            {
                sp.shifts[i].type = types[i];
                sp.shifts[i].label = labels[i];
                sp.shifts[i].species = species[i];
                sp.shifts[i].spin = 1;
                sp.shifts[i].freq = freqs[i];
            }
            // Unit 1 means the shifts above are in ppm.
            sp.shift_unit = 1;
            sp.shifts[2].iterate = true;
            sp.j_coupling.value[0, 1] = 7.5;
            // The 2* shifts are coupled with themselves. Because both M and N are 2*, the coupling
            // between them is also set in the reverse order, and both orders are checked after
            // reading.
            sp.j_coupling.value[1, 1] = 12.0;     // a "2*" shift with itself
            sp.j_coupling.value[1, 2] = 8.0;
            sp.j_coupling.value[2, 1] = 1.5;      // both "2*": the other order too
            sp.j_coupling.value[0, 3] = -3.25;
            sp.j_coupling.iterate[1, 2] = true;
            sp.d_coupling.value[0, 2] = 20.0;
            sp.d_coupling.value[3, 3] = 40.0;
            sp.d_coupling.iterate[0, 2] = true;
            sp.optmiz = 1;
            sp.itrlim = 33;
            sp.rmslim = 0.02;
            sp.rngfra = 0.25;
            sp.group_linewidth = 0.3;
            sp.linewidth = 2.5;
            sp.t2 = 0.7;
            sp.rc[1, 2] = 123.5;
            sp.mu = false;
            sp.nconfig = 2;
            sp.pop[1] = 0.6;
            sp.pop[2] = 0.4;
            // Row 2 of ie is set to the order 2, 1, 4, 3, and this is checked to come back as it
            // was set.
            sp.ie[2, 1] = 2; sp.ie[2, 2] = 1; sp.ie[2, 3] = 4; sp.ie[2, 4] = 3;

            string path = Path.Combine(Path.GetTempPath(), "spinworks_tests", "round_trip");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // write_spins returns 1 when the file is written, and read_spins.read returns 1 when
            // it is read.
            Assert.Equal(1, ss_util.write_spins(path, gp, sp, q));
            // a bare comment marker among the options is passed over
            File.WriteAllLines(path, File.ReadAllLines(path).Take(1).Concat(new[] { "#" }).Concat(File.ReadAllLines(path).Skip(1)).ToArray());

            sim_par r = new sim_par { shift_unit = 1 };
            global_par gr = new global_par();
            Assert.Equal(1, read_spins.read(path, gr, r, q));
            Assert.Equal("round trip", gr.plot_title);
            Assert.Equal(4, r.n_shifts);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(types[i], r.shifts[i].type);
                Assert.Equal(labels[i], r.shifts[i].label);
                Assert.Equal(species[i], r.shifts[i].species);
                Assert.Equal(freqs[i], r.shifts[i].freq, 8);
                Assert.Equal(i == 2, r.shifts[i].iterate);
            }
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    // The whole 4×4 J and D matrices are compared, so entries left at zero must
                    // stay zero and no entry may be filled from its mirror.
                    Assert.Equal(sp.j_coupling.value[i, j], r.j_coupling.value[i, j], 6);
                    Assert.Equal(sp.j_coupling.iterate[i, j], r.j_coupling.iterate[i, j]);
                    Assert.Equal(sp.d_coupling.value[i, j], r.d_coupling.value[i, j], 6);
                    Assert.Equal(sp.d_coupling.iterate[i, j], r.d_coupling.iterate[i, j]);
                }
            Assert.Equal(1, r.optmiz);
            Assert.Equal(33, r.itrlim);
            Assert.Equal(0.02, r.rmslim);
            Assert.Equal(0.25, r.rngfra);
            Assert.Equal(0.3, r.group_linewidth);
            Assert.Equal(2.5, r.linewidth);
            Assert.Equal(0.7, r.t2);
            Assert.Equal(123.5, r.rc[1, 2]);
            Assert.False(r.mu);
            Assert.Equal(2, r.nconfig);
            Assert.Equal(0.6, r.pop[1]);
            Assert.Equal(new[] { 2, 1, 4, 3 }, new[] { r.ie[2, 1], r.ie[2, 2], r.ie[2, 3], r.ie[2, 4] });
            // the file holds Hz: read in Hz the shifts come back times the frequency
            sim_par hz = new sim_par { shift_unit = 0 };
            read_spins.read(path, new global_par(), hz, q);
            // With the reader set to Hz, 1.25 ppm × 400 MHz gives back 500 Hz.
            Assert.Equal(500.0, hz.shifts[0].freq, 6);
        }

        [Fact]
        public void Assignments_are_saved_read_back_by_transition_number_and_weak_transitions_are_left_out()
        {
            string dir = Path.Combine(Path.GetTempPath(), "spinworks_tests", "assign");
            Directory.CreateDirectory(dir);
            string trans = Path.Combine(dir, "TRANS01"), asn = Path.Combine(dir, "asn_trans");
            // The file layout has a title, then shifts, J and D couplings, and five transitions
            // given as number, frequency, intensity and one more column.
            File.WriteAllLines(trans, new[]
            {
                "TRANS01 test", "##SHIFTS 2", "1 100.0", "2 110.0", "##JCOUPLINGS", "1 2 10.0", "##DCOUPLINGS",
                "##TRANSITIONS 5", "1 117.0 0.3 1.0", "2 107.0 1.7 1.0", "3 105.0 0.0000001 1.0", "4 103.0 1.7 1.0", "5 93.0 0.3 1.0"
            });
            global_par gp = new global_par();
            sim_par sp = new sim_par { trans_thresh = 0.001 };
            data_par q = new data_par();
            // transition 3 is weaker than the threshold times the strongest
            Assert.Equal(4, ss_util.get_trans(trans, gp, sp, q, q));
            Assert.Equal(new[] { 1, 2, 4, 5 }, gp.calc_peaks.Select(c => c.trans_no).ToArray());

            // only assigned transitions are saved
            gp.calc_peaks[1].obs_freq = 107.2;
            gp.calc_peaks[3].obs_freq = 92.8;
            // put_trans writes only the transitions with a nonzero observed frequency, here
            // numbers 2 and 4, and returns how many it wrote.
            Assert.Equal(2, ss_util.put_trans(asn, gp, sp));

            // read back by number, into the transition of that number
            foreach (global_par.calc_peak c in gp.calc_peaks) c.obs_freq = 0.0;
            Assert.Equal(2, ss_util.get_at_file(asn, gp, sp));
            // Each value goes back to the peak with its transition number, not to its line
            // position: transition 2 at index 1 and transition 4 at index 3.
            Assert.Equal(new[] { 0.0, 107.2, 0.0, 92.8 }, gp.calc_peaks.Select(c => c.obs_freq).ToArray());

            // a number no calculated transition has is passed over
            File.AppendAllText(asn, "3 105.1 105.0\n9 50.0 50.0\n");
            // Transition 3 was dropped and there is no transition 9, so both appended lines are
            // skipped and the count stays 2.
            Assert.Equal(2, ss_util.get_at_file(asn, gp, sp));
            // nothing assigned yet: no file, no assignments
            Assert.Equal(0, ss_util.get_at_file(Path.Combine(dir, "none"), gp, sp));
        }
    }
}
