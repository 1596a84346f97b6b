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
        public void Main_window_opens_with_its_menus_and_buttons_and_closing_it_ends_the_run()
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
