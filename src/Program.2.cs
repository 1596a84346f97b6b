using System;
using System.Windows.Forms;

namespace SpinWorks
{
    // *****************************************************
    // ***                       MAIN                    ***

    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Command-line arguments are passed to the main form, which runs the message loop
            // until it closes.
            Application.Run(new SW_main(args));
        }
    }

}
