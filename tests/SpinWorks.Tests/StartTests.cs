using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SpinWorks.Tests
{
    public class StartTests
    {
        [Fact]
        public void Main_window_opens_with_its_menus_and_buttons_and_closes_when_the_exit_is_confirmed()
        {
            // A second main window replaces the program's statics and hands the processing
            // progress to itself; they are put back afterwards for the window the other tests use.
            global_par gp = SW_main.gp;
            sim_par sp = SW_main.sp;
            Bitmap bitmap = SW_main.bitmap;
            Dictionary<FieldInfo, object> progress = new Dictionary<FieldInfo, object>();
            foreach (System.Type t in new[] { typeof(Proc_2D), typeof(Proc_3D) })
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (f.FieldType == typeof(System.EventHandler)) progress[f] = f.GetValue(null);
            try
            {
                Directory.CreateDirectory("Temp");
                SW_main form = new SW_main(new string[0]);
                form.Show();
                Application.DoEvents();
                int menus = Ui.Get<MenuStrip>(form, "MenuStrip").Items.Count;
                bool buttons = Ui.Get<Button>(form, "ProcessButton").Visible;
                // the program asks before it exits; the window is then gone, which ends
                // Program's Application.Run
                Ui.Answer(f => f.DialogResult = DialogResult.Yes);
                form.Close();
                Assert.Equal(10, menus);
                Assert.True(buttons);
                Assert.True(form.IsDisposed);
            }
            finally
            {
                SW_main.gp = gp;
                SW_main.sp = sp;
                SW_main.bitmap = bitmap;
                foreach (KeyValuePair<FieldInfo, object> f in progress) f.Key.SetValue(null, f.Value);
            }
        }
    }
}
