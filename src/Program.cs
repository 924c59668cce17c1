/*
 * Turns on visual styles, reports any unhandled exception in an error message box captioned with
 * the application domain's name, then runs the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace Taldanor
{
    /// <summary>
    /// Represents a program entry point.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // This has to run before the first window is created, so it comes before the main form
            // is constructed.
            Application.SetCompatibleTextRenderingDefault(false);

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Exception ex = e.ExceptionObject as Exception;
                string text = String.Format("Unhandled exception has occurred.\n\n{0}\n\n{1}", ex.Message, ex.StackTrace);
                string caption = ((AppDomain)sender).FriendlyName;
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            };

            Application.Run(new MainForm());
        }
    }
}
