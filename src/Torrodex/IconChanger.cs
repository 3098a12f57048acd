/*
 * Sets the title-bar and task icons of the process's main window from an icon file, only on a
 * Windows NT platform and only for a non-empty path. SetConsoleIcon loads the file into an Icon
 * and passes it to SetWindowIcon, which sends the set-icon message to the main window handle.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Torrodex
{
    internal static class IconChanger
    {
        public enum WinMessages : uint
        {
            SETICON = 0x0080
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

        public static void SetConsoleIcon(string iconFilePath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) // Check if it's a Windows OS
            {
                if (!string.IsNullOrEmpty(iconFilePath))
                {
                    Icon iconIcon = new Icon(iconFilePath);
                    SetWindowIcon(iconIcon);
                }
            }
        }

        private static void SetWindowIcon(Icon icon)
        {
            IntPtr windowHandle = Process.GetCurrentProcess().MainWindowHandle;
            // Under Win32's WM_SETICON, wParam 0 sets the small icon and 1 the big icon, so both
            // sizes are replaced with the same image.
            SendMessage(windowHandle, (int)WinMessages.SETICON, 0, icon.Handle);
            SendMessage(windowHandle, (int)WinMessages.SETICON, 1, icon.Handle);
        }
    }
}
