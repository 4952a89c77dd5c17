/*
 * Loads the shared fonts, then runs the notice window, whose constructor reads those fonts.
 */
using System;
using System.Windows.Forms;

namespace InstallNotice
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Globals.InitializeFonts();
            Application.Run(new NoticeForm());
        }
    }
}
