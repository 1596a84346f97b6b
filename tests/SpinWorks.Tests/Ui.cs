using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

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
        /// </summary>
        public static SW_main Main
        {
            get
            {
                if (main == null)
                {
                    Directory.CreateDirectory("Temp");
                    main = new SW_main(new string[0]);
                    main.Show();
                    Application.DoEvents();
                }
                return main;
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
