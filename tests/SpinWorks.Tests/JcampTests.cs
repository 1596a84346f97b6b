/*
 * Drives the running main window through its File menu to open, save and read back JCAMP-DX files
 * and the program's own processed files, then calls dx_util directly to check the writer's and
 * reader's rules. Each test builds its input first: hand-written JCAMP-DX text from the constants
 * below, or a synthetic Bruker data set from BrukerData, in a directory Folder has just emptied.
 * File dialogs and message boxes are answered by handlers given to Ui.Answer before the click that
 * raises them. Open calls the window's private OpenSelectedFile by reflection. Results are read
 * from the shared global_par and the window's data_par named q, so each assertion sees what the
 * last action left there.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// JCAMP-DX files opened and saved through the File menu, the program's own processed data
    /// format, the XY dump, and the rules of the JCAMP-DX writer and reader.
    /// </summary>
    public class JcampTests
    {
        // the program's state, once the main window has made it
        static global_par gp { get { return Ui.Main == null ? null : SW_main.gp; } }
        /// <summary>
        /// The data_par is looked up by name on every use, so it always reflects the object the
        /// window holds at that moment.
        /// </summary>
        static data_par q { get { return Ui.Get<data_par>("q"); } }

        /// <summary>A new, empty folder under the temporary folder.</summary>
        static string Folder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "spinworks_tests", "jcamp", name);
            // Deleting first means files from an earlier run can't make an existence check or a
            // read-back pass by accident.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Opens a file as the recent files list and File > Open do.</summary>
        static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Ui.Main, new object[] { path });
            // Pumps the message queue so the window handles what the open left pending before the
            // caller asserts.
            Application.DoEvents();
        }

        /// <summary>Answers the next file dialog with a path: types it and presses Open or Save.</summary>
        static void AnswerFile(string path)
        {
            // The handler has to be registered before the click that shows the dialog, which is
            // why callers run AnswerFile first and Ui.Click second.
            Ui.Answer(f =>
            {
                Control[] controls = f.Controls.Cast<Control>().ToArray();
                // the file name box is the one that takes typing
                controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                // Either caption is accepted, so the same helper serves both the Open and the Save
                // As dialog.
                controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            });
        }

        /// <summary>The text of a message box (Mono keeps it in the form's msgbox_text).</summary>
        static string MessageText(Form f)
        {
            // GetField returns null when the form has no such field, and the GetValue call on that
            // null then throws.
            return (string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
        }

        /// <summary>A Bruker 1D data set of two decaying lines, TD 256, as its fid's path.</summary>
        static string BrukerFid(string name)
        {
            // 4001.6 Hz is the 10 ppm sweep at 400.16 MHz, the same sw and sfo1 that Write1D is
            // given on the next line.
            double[] fid = BrukerData.Decay(256, 4001.6, new[] { 500.0, -1200.0 }, new[] { 1.0e6, 5.0e5 });
            return BrukerData.Write1D(name, fid, sw: 10.0, sfo1: 400.16);
        }

        // A 13C spectrum as a spectrometer writes it: DIFDUP, y checks, a comment, YFACTOR 0.5.
        const string Spectrum13C =
            "##TITLE= hand written 13C\n" +
            "##JCAMP-DX= 4.24  $$ written by hand\n" +
            "##DATA TYPE= NMR SPECTRUM\n" +
            "##ORIGIN= test\n" +
            "##OWNER= test\n" +
            "##.OBSERVE FREQUENCY= 100.6\n" +
            "##.OBSERVE NUCLEUS= ^13C\n" +
            "##$NS= 64\n" +
            "##XUNITS= HZ\n" +
            "##YUNITS= ARBITRARY UNITS\n" +
            "##XFACTOR= 1.0\n" +
            "##YFACTOR= 0.5\n" +
            "##FIRSTX= 2000\n" +
            "##LASTX= -200\n" +
            "##NPOINTS= 12\n" +
            "##FIRSTY= 5\n" +
            "##XYDATA= (X++(Y..Y))\n" +
            "2000A0KL%TN\n" +
            "1000B0k3%ULP\n" +
            "-200G\n" +
            "##END=\n";

        /// <summary>
        /// The values the reader must produce, with YFACTOR 0.5 already applied; the spectrum tests
        /// compare gp.data_array to them exactly.
        /// </summary>
        static readonly double[] Spectrum13CPoints = { 5, 6, 7.5, 7.5, 7.5, 10, -1.5, -1.5, -1.5, -1.5, 0, 3.5 };

        // A FID as NTUPLES: the real page in SQZ form, the imaginary one in PAC, FACTOR 2.
        const string Fid1H =
            "##TITLE= hand written FID\n" +
            "##JCAMP-DX= 5.01\n" +
            "##DATA TYPE= NMR FID\n" +
            "##DATA CLASS= NTUPLES\n" +
            "##.OBSERVE FREQUENCY= 400.0\n" +
            "##.OBSERVE NUCLEUS= ^1H\n" +
            "##.PULSE SEQUENCE= noesy1d\n" +
            "##$SF= 399.999\n" +
            "##NTUPLES= NMR FID\n" +
            "##VAR_NAME= TIME, FID/REAL, FID/IMAG, PAGE NUMBER\n" +
            "##SYMBOL= X, R, I, N\n" +
            "##VAR_DIM= 4, 4, 4, 2\n" +
            "##UNITS= SECONDS, ARBITRARY UNITS, ARBITRARY UNITS,\n" +
            "##FIRST= 0, 200, 0, 1\n" +
            "##LAST= 3.0E-4, 0, 20, 2\n" +
            "##FACTOR= 1, 2, 2, 1\n" +
            "##PAGE= N=1\n" +
            "##DATA TABLE= (X++(R..R)), XYDATA\n" +
            "0A00e0B5@\n" +
            "##PAGE= N=2\n" +
            "##DATA TABLE= (X++(I..I)), XYDATA\n" +
            "0+0+80-40+10\n" +
            "##END NTUPLES= NMR FID\n" +
            "##END=\n";

        [Fact]
        public void File_Open_reads_a_spectrum_and_a_FID_in_JCAMP_DX_with_their_header_values()
        {
            string dir = Folder("open");
            string spect = Path.Combine(dir, "c13.dx");
            File.WriteAllText(spect, Spectrum13C);
            AnswerFile(spect);
            Ui.Click("MenuFileOpen");

            Assert.Equal(global.NMR, gp.display_mode);
            Assert.Equal(Spectrum13CPoints, gp.data_array);
            // A spectrum read from XYDATA has no imaginary part, so no imaginary array is made.
            Assert.Null(gp.i_data_array);
            Assert.Equal("hand written 13C", gp.plot_title);
            Assert.Equal(100.6, q.SFO1);
            Assert.Equal("13C", q.NUC1);
            Assert.Equal(64, q.NS);
            Assert.Equal(12, q.SI);
            // hzperpt = (FIRSTX − LASTX) / (NPOINTS − 1) = (2000 − (−200)) / 11 = 200 Hz, and
            // offset is FIRSTX, 2000.
            Assert.Equal(200.0, q.hzperpt, 9);
            Assert.Equal(2000.0, q.offset, 9);
            // SW is kept in ppm, so SW × SFO1 gives Hz: 12 points × 200 Hz = 2400.
            Assert.Equal(2400.0, q.SW * q.SFO1, 9);
            Assert.Equal(2000.0, gp.freq1, 9);
            // The view runs from offset to offset − SI × hzperpt: 2000 − 12 × 200 = −400.
            Assert.Equal(-400.0, gp.freq2, 9);
            // data_folder keeps a trailing separator, which is why the other tests build paths as
            // folder + name.
            Assert.Equal(dir + Path.DirectorySeparatorChar, q.data_folder);

            string fid = Path.Combine(dir, "h1.jdx");
            File.WriteAllText(fid, Fid1H);
            Open(fid);

            Assert.Equal(global.SIMP, gp.display_mode);
            // The real page's four values and the imaginary page's four are interleaved real,
            // imaginary, so TD is 8; each value is the stored number times FACTOR 2.
            Assert.Equal(new double[] { 200, 0, -100, 160, 50, -80, 0, 20 }, gp.fid);
            Assert.Equal(8, q.TD);
            // dwell = last time / (points − 1) = 3.0E-4 / 3 = 1e-4 s, so SW = 1 / dwell = 10000
            // Hz, which is 25 ppm at 400 MHz.
            Assert.Equal(1.0e-4, q.dwell, 12);
            Assert.Equal(25.0, q.SW, 9);
            Assert.Equal(399.999, q.SF);
            // offset = (SFO1 − SF) × 1e6 + SW × SFO1 / 2 = (400.0 − 399.999) × 1e6 + 5000 = 6000
            // Hz, the relation the rules test checks below.
            Assert.Equal(6000.0, q.offset, 6);
            Assert.Equal("noesy1d", q.pulse_sequence);
            // Beside the 8 values of gp.fid, the opened FID also leaves a 4-point data_array.
            Assert.Equal(4, gp.data_array.Length);
        }

        [Fact]
        public void A_garbled_header_gets_the_programs_message_and_the_program_goes_on()
        {
            string dir = Folder("garbled");
            string path = Path.Combine(dir, "bad.dx");
            // A letter O in place of a zero in the frequency makes the header unreadable.
            File.WriteAllText(path, Spectrum13C.Replace("##.OBSERVE FREQUENCY= 100.6", "##.OBSERVE FREQUENCY= 10O.6"));
            string message = null;
            // The handler keeps the message box's text and closes the box, so Open can return to
            // the test.
            Ui.Answer(f => { message = MessageText(f); f.Close(); });
            Open(path);

            Assert.Contains("Cannot read: " + path, message);
            // A refused file leaves no spectrum loaded.
            Assert.Null(gp.data_array);

            // the program goes on: the next file opens
            File.WriteAllText(path, Spectrum13C);
            // The same path, rewritten with the good text, opens normally: the failed read left
            // nothing that blocks the next one.
            Open(path);
            Assert.Equal(Spectrum13CPoints, gp.data_array);
        }

        [Fact]
        public void Save_As_writes_the_FID_on_display_and_opening_it_gives_the_same_points_and_time_axis()
        {
            string fid = BrukerFid("jdx_fid");
            Open(fid);
            Assert.Equal(global.SIMP, gp.display_mode);
            // Copies are taken because the save and the reopen replace what gp and q hold.
            double[] points = (double[])gp.fid.Clone();
            double dwell = q.dwell, sw = q.SW, sfo1 = q.SFO1;

            string saved = Path.Combine(Folder("saveas"), "fid.dx");
            AnswerFile(saved);
            Ui.Click("MenuFileSaveAs");
            // The status bar text is the only sign the write finished; the dialog itself gives
            // none back to the test.
            Assert.Equal("JDX data written", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);

            Open(saved);
            Assert.Equal(global.SIMP, gp.display_mode);
            Assert.Equal(256, q.TD);
            Assert.Equal(points.Length, gp.fid.Length);
            // Points are compared to 6 decimals, dwell to 15 and SW to 12, so the time axis must
            // come through the text file almost exactly.
            for (int i = 0; i < points.Length; i++) Assert.Equal(points[i], gp.fid[i], 6);
            Assert.Equal(dwell, q.dwell, 15);
            Assert.Equal(sw, q.SW, 12);
            Assert.Equal(sfo1, q.SFO1);
            // The title shown for the Bruker set is written into the file and read back from it.
            Assert.Equal("test spectrum", gp.plot_title);
        }

        [Fact]
        public void Save_writes_the_processed_spectrum_and_opening_it_gives_the_same_points_and_frequency_axis()
        {
            Open(BrukerFid("jdx_spect"));
            Ui.Click("MenuProcessingFT");
            Assert.Equal(global.NMR, gp.display_mode);
            double[] points = (double[])gp.data_array.Clone();
            double offset = q.offset, hzperpt = q.hzperpt, sw = q.SW, freq2 = gp.freq2;
            string folder = q.data_folder;

            // Save writes spectrum.dx into the data set's own folder without asking, which is why
            // no AnswerFile precedes it and the file is reopened from that folder.
            Ui.Click("MenuFileSave");
            Assert.Equal("JDX data written to  spectrum.dx", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);

            Open(folder + "spectrum.dx");
            Assert.Equal(global.NMR, gp.display_mode);
            // SI of the reopened file equals the number of points saved.
            Assert.Equal(points.Length, q.SI);
            // whole numbers of YFACTOR, a power of ten that keeps 8 or 9 digits of the largest point
            double max = points.Max(v => Math.Abs(v));
            for (int i = 0; i < points.Length; i++) Assert.InRange(gp.data_array[i] - points[i], -5e-9 * max, 5e-9 * max);
            Assert.Equal(offset, q.offset, 9);
            Assert.Equal(hzperpt, q.hzperpt, 9);
            Assert.Equal(sw, q.SW, 9);
            // After reading, the view starts at the file's offset, as with the hand-written
            // spectrum.
            Assert.Equal(offset, gp.freq1, 9);
            Assert.Equal(freq2, gp.freq2, 9);
        }

        [Fact]
        public void Processed_data_is_saved_read_back_equal_and_deleted_and_the_toolbar_Save_saves_it()
        {
            Open(BrukerFid("jdx_proc"));
            Ui.Click("MenuProcessingFT");
            double[] real = (double[])gp.data_array.Clone();
            double[] imag = (double[])gp.i_data_array.Clone();
            string folder = q.data_folder;
            // The first three are the program's own format; the same command also writes
            // spectrum.dx beside them.
            string[] files = { "1D_par", "1D_real", "1D_imag", "spectrum.dx" };
            // A value the read-back can be told by: it is set to 1.0 before reading, so getting
            // 0.125 again shows the saved files carry it.
            gp.integ_scale = 0.125;

            Ui.Click("MenuFileSaveProcessed");
            Assert.All(files, f => Assert.True(File.Exists(folder + f), f));

            // opening the data set again gives the FID (with auto-load off, which the registry
            // may have on); reading the processed data the spectrum
            bool auto_load = gp.auto_load;
            gp.auto_load = false;
            try { Open(folder + "fid"); }
            finally { gp.auto_load = auto_load; }
            Assert.Equal(global.SIMP, gp.display_mode);
            gp.integ_scale = 1.0;
            Ui.Click("MenuFileReadProcessed");
            Assert.Equal(0.125, gp.integ_scale);
            Assert.Equal(global.NMR, gp.display_mode);
            Assert.Equal(real, gp.data_array);
            Assert.Equal(imag, gp.i_data_array);
            Assert.Equal("Processed Data Loaded", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);

            Ui.Click("MenuFileDeleteProcessed");
            // Delete Processed removes only the program's three files and leaves spectrum.dx, so
            // only the first three names are checked.
            Assert.All(files.Take(3), f => Assert.False(File.Exists(folder + f), f));

            // The toolbar button writes the same four files as Save Processed.
            Ui.Click("saveToolStripButton");
            Assert.All(files, f => Assert.True(File.Exists(folder + f), f));
        }

        [Fact]
        public void Dump_XY_writes_the_points_in_view_with_their_frequencies()
        {
            Open(BrukerFid("jdx_dump"));
            Ui.Click("MenuProcessingFT");
            // With axis_unit 0 the dump's first column is in Hz, which is what the assert on it
            // compares.
            gp.axis_unit = 0;
            // the view: points 10 to 20 (the points of the edges are cut to whole numbers)
            gp.freq1 = q.offset - 10.5 * q.hzperpt;
            gp.freq2 = q.offset - 20.5 * q.hzperpt;
            string path = Path.Combine(Folder("dump"), "xy.txt");
            AnswerFile(path);
            Ui.Click("MenuFileDumpXY");

            string[] lines = File.ReadAllLines(path);
            Assert.Equal("ti: test spectrum", lines[0]);
            Assert.Equal("##frequency 400.1600000", lines[1]);
            // Two header lines, the title and the frequency, then one line per point.
            Assert.Equal(2 + 11, lines.Length);
            string[] first = lines[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(q.offset - 10 * q.hzperpt, double.Parse(first[0], System.Globalization.CultureInfo.InvariantCulture), 3);
            // The dump's second column is the intensity divided by 1000.
            Assert.Equal(gp.data_array[10] / 1000.0, double.Parse(first[1], System.Globalization.CultureInfo.InvariantCulture), 3);
        }

        /// <summary>Turns both traces beside the 2D plot off with the toolbar's selectors.</summary>
        static void TracesOff()
        {
            Ui.Get<ToolStripComboBox>("F2_trace").SelectedIndex = 0;
            Ui.Get<ToolStripComboBox>("F1_trace").SelectedIndex = 0;
        }

        /// <summary>Leaves the 2D display for a 1D spectrum, as the other tests start.</summary>
        static void Back1D()
        {
            // Opening any 1D file switches the window out of the 2D display.
            string path = Path.Combine(Folder("back1d"), "c13.dx");
            File.WriteAllText(path, Spectrum13C);
            Open(path);
        }

        /// <summary>
        /// A small States 2D data set with one signal, opened and processed with the Process
        /// button.
        /// </summary>
        static void Processed2D(string name)
        {
            const int td2 = 64, td1 = 32;
            // The F2 sweep in Hz: 10 ppm at 400.13 MHz.
            double sw_hz = 10.0 * 400.13;
            double[][] rows = new double[td1][];
            // Each increment k gives a cosine row and a sine row of the same FID, so the 32 rows
            // are 16 pairs, 2k and 2k + 1.
            for (int k = 0; k < td1 / 2; k++)
            {
                double[] fid = BrukerData.Decay(td2, sw_hz, new[] { 600.0 }, new[] { 1.0e6 }, 0.02);
                // t1 steps by 1 / sw_hz, and the F1 decay uses the same 0.02 s as the FID, with
                // the signal at −400 Hz in F1.
                double arg = 2 * Math.PI * -400.0 * k / sw_hz, decay = Math.Exp(-k / sw_hz / 0.02);
                rows[2 * k] = fid.Select(v => v * Math.Cos(arg) * decay).ToArray();
                rows[2 * k + 1] = fid.Select(v => v * Math.Sin(arg) * decay).ToArray();
            }
            Open(BrukerData.Write2D(name, rows, fnmode: 4, si: 64, si1: 32));
            Ui.Click("ProcessButton");
            // Checks that processing reached the 2D display before the test goes on.
            Assert.Equal(global.M2D, gp.display_mode);
        }

        [Fact]
        public void Displayed_rows_and_columns_saved_as_JCAMP_DX_are_read_as_F2_and_F1_traces_and_the_projections_are_saved()
        {
            Processed2D("jdx_2d");
            data_par q_f1 = Ui.Get<data_par>("q_f1");
            string folder = q.data_folder;
            // Two slices, 5 and 20; Save Rows and Save Columns each write one file per slice,
            // row<n>.dx and column<n>.dx.
            gp.nslices = 2;
            gp.slice_no[0] = 5;
            gp.slice_no[1] = 20;

            Ui.Click("MenuFileSaveRows");
            Ui.Click("MenuFileSaveColumns");

            // a row is read as the F2 trace, a column as the F1 trace, each with its own axis
            AnswerFile(folder + "row20.dx");
            Ui.Click("MenuFileReadF2");
            Assert.True(gp.f2_trace_on);
            Assert.Equal(folder + "row20.dx", gp.f2_trace_path);
            Assert.Equal(q.SI, gp.size_f2_trace);
            Assert.Equal(q.offset, gp.offset_f2_trace, 6);
            Assert.Equal(q.hzperpt, gp.hzperpt_f2_trace, 9);
            // The tolerance is scaled by the 2D maximum so it suits the data's size.
            double max = util_2D.max_2D(gp, q, q_f1);
            // The F2 trace must match row 20 of rows_real point by point.
            for (int j = 0; j < q.SI; j++) Assert.InRange(gp.f2_trace[j] - gp.rows_real[20, j], -5e-9 * max, 5e-9 * max);
            AnswerFile(folder + "column5.dx");
            Ui.Click("MenuFileReadF1");
            Assert.True(gp.f1_trace_on);
            // An F1 trace read from a file leaves f1_from_scan false.
            Assert.False(gp.f1_from_scan);
            Assert.Equal(q_f1.SI, gp.size_f1_trace);
            Assert.Equal(q_f1.offset, gp.offset_f1_trace, 6);
            Assert.Equal(q_f1.hzperpt, gp.hzperpt_f1_trace, 9);
            // Column 5 is rows_real[i, 5] over every F1 row.
            for (int i = 0; i < q_f1.SI; i++) Assert.InRange(gp.f1_trace[i] - gp.rows_real[i, 5], -5e-9 * max, 5e-9 * max);
            Assert.True(File.Exists(folder + "row5.dx") && File.Exists(folder + "column20.dx"));

            // the projections are written beside the data as they are drawn
            Ui.Click("MenuProcessing2D_F2Proj");
            // Drawing the projection both fills the F2 trace and writes f2_proj.dx into the data
            // folder; reading that file back must give the same trace.
            double[] projection = (double[])gp.f2_trace.Clone();
            // read_jdx_f2 returns the number of points it read, which must be SI.
            Assert.Equal(q.SI, dx_util.read_jdx_f2(folder + "f2_proj.dx", gp));
            for (int j = 0; j < q.SI; j++) Assert.InRange(gp.f2_trace[j] - projection[j], -5e-9 * max, 5e-9 * max);
            Ui.Click("MenuProcessing2D_F1Proj");
            projection = (double[])gp.f1_trace.Clone();
            Assert.Equal(q_f1.SI, dx_util.read_jdx_f1(folder + "f1_proj.dx", gp));
            for (int i = 0; i < q_f1.SI; i++) Assert.InRange(gp.f1_trace[i] - projection[i], -5e-9 * max, 5e-9 * max);
            // With the traces off and a 1D file open, the window is left as the next test expects.
            TracesOff();
            Back1D();
        }

        [Fact]
        public void Processed_2D_data_is_saved_read_back_equal_and_deleted()
        {
            Processed2D("jdx_2d_proc");
            // A copy, as opening the data set again replaces rows_real.
            float[,] rows = (float[,])gp.rows_real.Clone();
            string folder = q.data_folder;
            string[] files = { "2D_par", "2D_rr" };

            Ui.Click("MenuFileSaveProcessed");
            Assert.Equal("2D Processed data saved", Ui.Get<ToolStripStatusLabel>("StatusStripLabel2").Text);
            Assert.All(files, f => Assert.True(File.Exists(folder + f), f));

            // Opening the ser file reloads the raw 2D set; Read Processed then puts the saved
            // spectrum in its place.
            Open(folder + "ser");
            Ui.Click("MenuFileReadProcessed");
            Assert.Equal(global.M2D, gp.display_mode);
            // the program's own 2D format keeps whole numbers (the values cut toward zero)
            Assert.Equal(rows.GetLength(0), gp.rows_real.GetLength(0));
            Assert.Equal(rows.GetLength(1), gp.rows_real.GetLength(1));
            for (int i = 0; i < rows.GetLength(0); i++)
                for (int j = 0; j < rows.GetLength(1); j++)
                    Assert.Equal(Math.Truncate(rows[i, j]), gp.rows_real[i, j]);

            Ui.Click("MenuFileDeleteProcessed");
            Assert.All(files, f => Assert.False(File.Exists(folder + f), f));
            Back1D();
        }

        [Fact]
        public void Writer_and_reader_keep_points_and_axes_and_the_reader_takes_the_compressed_forms()
        {
            // Objects of the test's own, not the window's, so these calls exercise dx_util alone.
            global_par g = new global_par { display_mode = global.NMR, plot_title = "round trip" };
            data_par w = new data_par { SFO1 = 150.9, SF = 150.89, SI = 5, offset = 1234.5, hzperpt = 3.25, NUC1 = "<13C>" };
            g.data_array = new double[] { 1.5e6, -2.25, 0.0, 987654.321, -3.0e5 };
            string dir = Folder("rules");
            string path = Path.Combine(dir, "s.dx");
            // the reader logs to the program's scratch folder
            Assert.NotNull(gp);

            // write_jdx returns the count it wrote: the 5 spectrum points here, and 3 for the
            // 6-value FID below, its complex pairs.
            Assert.Equal(5, dx_util.write_jdx(path, g, w));
            global_par g2 = new global_par();
            data_par p2 = new data_par(), q2 = new data_par();
            // read_jdx_pars returns 3 for a spectrum file, 5 for a FID and −1 for a refused
            // header; read_jdx_spect then reads the points into the same objects.
            Assert.Equal(3, dx_util.read_jdx_pars(path, g2, p2, q2));
            dx_util.read_jdx_spect(path, g2, p2, q2);
            // the points are whole numbers of YFACTOR (0.01 here: 9 digits of the largest)
            for (int i = 0; i < 5; i++) Assert.InRange(g2.data_array[i] - g.data_array[i], -0.005, 0.005);
            // Half of the 0.01 YFACTOR step is the ±0.005 allowed on each point above.
            Assert.Equal(w.offset, q2.offset, 9);
            Assert.Equal(w.hzperpt, q2.hzperpt, 9);
            Assert.Equal(5, q2.SI);
            Assert.Equal(150.9, q2.SFO1);
            // The nucleus written as <13C> comes back as 13C, as ^13C did in the hand-written
            // file.
            Assert.Equal("13C", q2.NUC1);
            // the reference frequency follows from the axis as the calibration keeps it
            Assert.Equal(q2.offset, (q2.SFO1 - q2.SF) * 1e6 + q2.SW * q2.SFO1 / 2, 6);
            // no data line is longer than 80 characters
            Assert.All(File.ReadAllLines(path), l => Assert.True(l.Length <= 80, l));

            // a FID keeps what processing needs beside its points
            g = new global_par { display_mode = global.SIMP, fid = new double[] { 1, 2, 3, 4, 5, 6 } };
            // SW follows from dwell: 1 / 2.5e-4 = 4000 Hz, which at SFO1 400 MHz is the 10 ppm
            // asserted below.
            w = new data_par { SFO1 = 400.0, SF = 399.9995, TD = 6, SI = 8, dwell = 2.5e-4, GRPDLY = 67.98, DSPFVS = 20, DECIM = 16, AQ_mod = 3 };
            Assert.Equal(3, dx_util.write_jdx(path, g, w));
            q2 = new data_par();
            Assert.Equal(5, dx_util.read_jdx_pars(path, g2, p2, q2));
            Assert.Equal(67.98, q2.GRPDLY);
            Assert.Equal(20, q2.DSPFVS);
            Assert.Equal(16, q2.DECIM);
            Assert.Equal(2, q2.aq_mode);
            // SI is read into the first data_par passed, p2, not into q2.
            Assert.Equal(8, p2.SI);
            Assert.Equal(399.9995, q2.SF);
            Assert.Equal(10.0, q2.SW, 9);

            // compressed forms: SQZ, DIF, DUP (of a value and of a difference), the y check, a
            // DIF line of only its check, PAC and AFFN with exponents
            string[] forms =
            {
                "0@ A5 a5 J K% T\n",            // 0 15 -15 -14 -12 -12 -12
                "5 1E+01 -25E-1 +3-4\n",         // AFFN with exponents and PAC
                "0A0J\n1A1JV\n3A5\n",           // 10 11 | check 11, 12 12+1+1+1 = 12 13 14 15 | check 15
            };
            double[][] expected =
            {
                new double[] { 0, 15, -15, -14, -12, -12, -12 },
                new double[] { 10, -2.5, 3, -4 },
                new double[] { 10, 11, 12, 13, 14, 15 },
            };
            for (int k = 0; k < forms.Length; k++)
            {
                // Each form replaces the three data lines of the 13C text, with NPOINTS set to the
                // expected count and YFACTOR 1, so the points equal the stored values.
                File.WriteAllText(path, Spectrum13C.Replace("##NPOINTS= 12", "##NPOINTS= " + expected[k].Length)
                    .Replace("##YFACTOR= 0.5", "##YFACTOR= 1")
                    .Replace("2000A0KL%TN\n1000B0k3%ULP\n-200G\n", forms[k]));
                // The assignments inside the call give each form fresh parameter objects.
                Assert.Equal(3, dx_util.read_jdx_pars(path, g2, p2 = new data_par(), q2 = new data_par()));
                dx_util.read_jdx_spect(path, g2, p2, q2);
                Assert.Equal(expected[k], g2.data_array);
            }

            // garbled headers are refused
            string[] garbled =
            {
                Spectrum13C.Replace("##TITLE= hand written 13C\n", ""),                 // no title first
                Spectrum13C.Replace("##NPOINTS= 12", "##NPOINTS= twelve"),
                Spectrum13C.Replace("##NPOINTS= 12", "##NPOINTS= 13"),                  // fewer points than it says
                Spectrum13C.Replace("##.OBSERVE FREQUENCY= 100.6\n", ""),
                Spectrum13C.Replace("##DATA TYPE= NMR SPECTRUM", "##DATA TYPE= INFRARED PEAK TABLE"),
                Spectrum13C.Replace("##JCAMP-DX= 4.24  $$ written by hand\n", ""),
                Spectrum13C.Replace("2000A0KL%TN", "2000A0KL%TN#"),
            };
            foreach (string text in garbled)
            {
                File.WriteAllText(path, text);
                q2 = new data_par();
                // Each refused header returns −1 and leaves SI at 0 in the fresh data_par.
                Assert.Equal(-1, dx_util.read_jdx_pars(path, g2, p2, q2));
                Assert.Equal(0, q2.SI);
            }
        }
    }
}
