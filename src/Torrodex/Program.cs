using Torrodex.UI;
using System;
using System.Windows.Forms;

namespace Torrodex
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The icon lies next to the executable, whatever the working directory is.
            IconChanger.SetConsoleIcon(Application.StartupPath + "\\Torrodex.ico");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Core());
        }
    }
}
