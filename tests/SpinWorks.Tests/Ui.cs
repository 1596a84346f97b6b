using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

// Windows Forms under Mono is not safe across threads: one test at a time, all on one thread.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace SpinWorks.Tests
{
    /// <summary>
    /// The main window as Program starts it, reached as its user reaches it: the designer's menu
    /// items and buttons are found on the form and clicked, and modal dialogs are answered.
    /// </summary>
    static class Ui
    {
        static SW_main main;

        /// <summary>
        /// One main window for all tests; the program keeps its state in statics anyway. The
        /// scratch folder that the program asks to create at its first start is made beforehand.
        /// The tests draw and click at the designer's window size in the default colours, which
        /// the start-up options and colours kept in the registry may have changed.
        /// </summary>
        public static SW_main Main
        {
            get
            {
                if (main == null)
                {
                    Directory.CreateDirectory("Temp");
                    main = new SW_main(new string[0]);
                    // the designer's client size, scaled to the font as the form scales it
                    SizeF font = main.CurrentAutoScaleDimensions;
                    main.WindowState = FormWindowState.Normal;
                    main.ClientSize = new Size((int)(1016 * font.Width / 6), (int)(695 * font.Height / 13));
                    global_par defaults = new global_par();
                    foreach (string colour in new[] { "back_colour", "spect_colour", "sim_colour", "integ_colour", "axis_colour", "cursor_colour" })
                    {
                        FieldInfo colour_field = typeof(global_par).GetField(colour);
                        colour_field.SetValue(SW_main.gp, colour_field.GetValue(defaults));
                    }
                    Get<Pen>(main, "mouse_pen").Color = SW_main.gp.cursor_colour;
                    main.Show();
                    Application.DoEvents();
                }
                return main;
            }
        }

        static readonly string key_name = string.Format("Software{0}SpinWorks Software{0}SpinWorks_4", Path.DirectorySeparatorChar);

        /// <summary>
        /// The program's registry key as it is (null when it does not exist), to put back after a
        /// test that changes it: the registry is the user's, shared with every other run.
        /// </summary>
        public static Dictionary<string, Tuple<object, RegistryValueKind>> SaveKey()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(key_name))
            {
                if (key == null) return null;
                var values = new Dictionary<string, Tuple<object, RegistryValueKind>>();
                foreach (string name in key.GetValueNames())
                    values[name] = Tuple.Create(key.GetValue(name), key.GetValueKind(name));
                return values;
            }
        }

        public static void RestoreKey(Dictionary<string, Tuple<object, RegistryValueKind>> values)
        {
            if (values == null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(key_name, false);
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(key_name))
            {
                foreach (string name in key.GetValueNames())
                    if (!values.ContainsKey(name)) key.DeleteValue(name);
                foreach (var v in values)
                    key.SetValue(v.Key, v.Value.Item1, v.Value.Item2);
            }
        }

        /// <summary>Opens a data file as File > Open… does once a file is chosen.</summary>
        public static void Open(string path)
        {
            typeof(SW_main).GetMethod("OpenSelectedFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Main, new object[] { path });
            Application.DoEvents();
        }

        /// <summary>A control, menu item or field of the main window by its name.</summary>
        public static T Get<T>(string name)
        {
            return Get<T>(Main, name);
        }

        /// <summary>A control or field of any form by its name.</summary>
        public static T Get<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static
                | BindingFlags.Public | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>Clicks a menu item, toolbar button or side button.</summary>
        public static void Click(string name)
        {
            object item = Get<object>(name);
            if (item is ToolStripItem)
                ((ToolStripItem)item).PerformClick();
            else
                ((Button)item).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Answers the next modal dialog or message box: call before the click that opens it.
        /// The answer gets the dialog, fills it and sets its DialogResult (or closes it).
        /// </summary>
        public static void Answer(Action<Form> answer)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Modal)
                    {
                        timer.Stop();
                        answer(f);
                        return;
                    }
                }
            };
            timer.Start();
        }
    }
}
