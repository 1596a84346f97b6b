using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    public class StartTests
    {
        [Fact]
        public void Main_window_opens_with_its_menus_and_buttons_and_closing_it_ends_the_run()
        {
            Directory.CreateDirectory("Temp");
            SW_main form = new SW_main(new string[0]);
            int menus = 0;
            bool buttons = false;
            form.Shown += (s, e) =>
            {
                menus = Ui.Get<MenuStrip>(form, "MenuStrip").Items.Count;
                buttons = Ui.Get<Button>(form, "ProcessButton").Visible;
                // the program asks before it exits
                Ui.Answer(f => f.DialogResult = DialogResult.Yes);
                form.Close();
            };
            Application.Run(form);
            Assert.Equal(10, menus);
            Assert.True(buttons);
            Assert.True(form.IsDisposed);
        }
    }
}
