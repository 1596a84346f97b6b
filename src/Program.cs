using System;
using System.Windows.Forms;

namespace SpinWorks {
    /// <summary>
    /// Application entry point; the command-line arguments go straight to the main form, which
    /// decides what to do with them.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string [] args) {
            // Visual styles must be enabled before any window is created, so these two calls come
            // before Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args));
        }
    }
}
