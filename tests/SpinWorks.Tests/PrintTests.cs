/*
 * These tests check that plot options set through the plot options dialog reach the global
 * parameters and change what the print preview draws, and that the display colour and plot title
 * dialogs set their own values. A test sets a handler for a dialog before clicking the menu item
 * that opens it, and the handler fills in the fields and closes the dialog with OK. PreviewPage
 * renders the print preview into memory and copies its first page, and Count counts the pixels of
 * one exact colour on it. Each test puts back, in finally, the global settings it saves first.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    public class PrintTests
    {
        /// <summary>
        /// Returns null while the main window is absent, and otherwise the shared global parameters
        /// of the main window.
        /// </summary>
        static global_par gp { get { return Ui.Main == null ? null : SW_main.gp; } }

        /// <summary>
        /// The first page that the print preview of the program's document shows.
        /// </summary>
        static Bitmap PreviewPage()
        {
            Bitmap page = null;
            System.Exception error = null;
            // The handler is set up before the menu click below, so it is in place when the
            // preview dialog appears.
            Ui.Answer(f =>
            {
                try
                {
                    PrintDocument doc = ((PrintPreviewDialog)f).Document;
                    PreviewPrintController preview = new PreviewPrintController();
                    doc.PrintController = preview;
                    // With a PreviewPrintController, Print renders the pages to images held by the
                    // controller instead of sending them to a printer.
                    doc.Print();
                    // new Bitmap copies the first page's image, so the result can still be used
                    // after the dialog has closed.
                    page = new Bitmap(preview.GetPreviewPageInfo()[0].Image);
                }
                catch (System.Exception e)
                {
                    // The exception is kept and asserted after the click, so a failure while
                    // printing fails the test with that exception.
                    error = e;
                }
                // The dialog is closed on both success and error so that the click that opened it
                // can return.
                f.Close();
            });
            Ui.Click("MenuFilePrintPreview");
            Assert.Null(error);
            return page;
        }

        static int Count(Bitmap page, Color colour)
        {
            int n = 0;
            for (int x = 0; x < page.Width; x++)
                for (int y = 0; y < page.Height; y++)
                    if (page.GetPixel(x, y).ToArgb() == colour.ToArgb()) n++;
            return n;
        }

        [Fact]
        public void Plot_options_set_in_the_dialog_show_in_the_print_preview()
        {
            double old_width = gp.plot_xsize;
            Color old_colour = gp.print_spect_colour;
            bool old_spectrum = gp.plot_spectrum;
            try
            {
                Ui.Open(BrukerData.Write1D("print1D", BrukerData.Decay(1024, 4001.6, new[] { 500.0 }, new[] { 1e6 })));
                Ui.Click("ProcessButton");
                Ui.Answer(f =>
                {
                    PlotParDialog d = (PlotParDialog)f;
                    d.spectrum = true;
                    d.spect_colour = Color.Green;
                    // The width is typed as 20 and stored as 200.0, so the dialog shows plot sizes
                    // at a tenth of the stored value.
                    d.plot_width = "20";
                    d.DialogResult = DialogResult.OK;
                });
                Ui.Click("MenuEditPlotOptions");
                Assert.Equal(200.0, gp.plot_xsize);
                Assert.Equal(Color.Green, gp.print_spect_colour);
                int green = Count(PreviewPage(), Color.Green);
                Assert.True(green > 100);

                // the spectrum switched off is not printed
                Ui.Answer(f => { ((PlotParDialog)f).spectrum = false; f.DialogResult = DialogResult.OK; });
                Ui.Click("MenuEditPlotOptions");
                Assert.False(gp.plot_spectrum);
                // With the spectrum off, fewer than a tenth of the earlier green pixels may
                // remain.
                Assert.True(Count(PreviewPage(), Color.Green) < green / 10);
            }
            finally
            {
                gp.plot_xsize = old_width;
                gp.print_spect_colour = old_colour;
                gp.plot_spectrum = old_spectrum;
            }
        }

        [Fact]
        public void Each_plot_option_reaches_its_setting_and_comes_back_and_a_bad_number_is_refused()
        {
            bool old_axis = gp.plot_axis;
            float old_font = gp.axis_font_height;
            double old_height = gp.plot_ysize;
            string old_title = gp.plot_title;
            // The saved key is put back in finally along with the other values.
            var saved_key = Ui.SaveKey();
            try
            {
                gp.plot_axis = true;
                gp.axis_font_height = 3.0f;
                gp.plot_ysize = 150.0;
                string seen = null, message = null;
                Ui.Answer(f =>
                {
                    PlotParDialog d = (PlotParDialog)f;
                    seen = d.plot_height + " " + d.axis_font_height + " " + d.axis;
                    d.axis = false;
                    d.axis_font_height = "4.5";
                    d.plot_height = "twelve";
                    // The bad height brings up a message box, and this nested handler records its
                    // text and closes it so that the OK can complete.
                    Ui.Answer(m => { message = m.Controls.Count > 0 ? m.Text : null; m.Close(); });
                    d.DialogResult = DialogResult.OK;
                });
                Ui.Click("MenuEditPlotOptions");
                // The stored height 150.0 shows as 15.00, the font height as 3.0 and the axis
                // switch as True.
                Assert.Equal("15.00 3.0 True", seen);
                Assert.False(gp.plot_axis);
                Assert.Equal(4.5f, gp.axis_font_height);
                // The refused height keeps its old value, while the axis and font height from the
                // same OK still take effect.
                Assert.Equal(150.0, gp.plot_ysize);
                Assert.NotNull(message);

                // display colours, restored to their defaults, and the plot title
                Ui.Answer(f => { ((DisplayColourDlg)f).spect_colour = Color.Green; f.DialogResult = DialogResult.OK; });
                Ui.Click("MenuEditDisplayColours");
                Assert.Equal(Color.Green, gp.spect_colour);
                Ui.Click("MenuEditRestoreColours");
                // Restoring the colours sets the spectrum display colour back to yellow.
                Assert.Equal(Color.Yellow, gp.spect_colour);
                Ui.Answer(f => { ((PlotTitleDialog)f).title = "my title"; f.DialogResult = DialogResult.OK; });
                Ui.Click("MenuEditPlotTitle");
                Assert.Equal("my title", gp.plot_title);
            }
            finally
            {
                gp.plot_axis = old_axis;
                gp.axis_font_height = old_font;
                gp.plot_ysize = old_height;
                gp.plot_title = old_title;
                Ui.RestoreKey(saved_key);
            }
        }
    }
}
