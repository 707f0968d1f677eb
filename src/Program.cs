/*
 * Starts the program. With --self-test it runs SelfTest and returns its code as the exit code
 * without opening a window; otherwise it opens the main window.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace HotelRiskAssistantSoftware
{
    internal static class Program
    {
        [STAThread]
        internal static int Main(string[] args)
        {
            if (args.Contains("--self-test")) return SelfTest.Run();
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
            return 0;
        }
    }
}
