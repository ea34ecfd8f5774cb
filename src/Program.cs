/*
 * Starts the Windows Forms message loop with visual styles and GDI+ text rendering off by default,
 * running the updater's window until it closes.
 */
using System;
using System.Windows.Forms;

namespace ExploreISP
{
    static class Program
    {
        /// <summary>
        /// Opens the updater's window
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ISP_GUI());
        }
    }
}
