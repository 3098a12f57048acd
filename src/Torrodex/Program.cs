using Torrodex.UI;
using System;
using System.IO;
using System.Windows.Forms;

namespace Torrodex
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The icon path is built from the working directory, not the executable's folder.
            IconChanger.SetConsoleIcon(Directory.GetCurrentDirectory() + "\\Torrodex.ico");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Core());
        }
    }
}
