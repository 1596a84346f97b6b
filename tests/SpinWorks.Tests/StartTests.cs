using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The main window as Program makes it. A second main window in the same process would
        /// share and replace the first one's static bitmap, so the one window of Ui serves.
        /// </summary>
        [Fact]
        public void Main_window_opens_with_its_menus_and_buttons()
        {
            SW_main form = Ui.Main;
            Assert.True(form.Visible);
            Assert.StartsWith(SW_main.version, form.Text);
            Assert.Equal(10, Ui.Get<MenuStrip>("MenuStrip").Items.Count);
            Assert.True(Ui.Get<Button>("ProcessButton").Visible);
        }
    }
}
