/*
 * Starts the tray application by running the message loop with DesktopTrayAppContext, which
 * creates the tray icon, menu and desktop hook.
 */
namespace DesktopTray {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using DesktopTray.Properties;
    using Microsoft.Win32;
    using DesktopLibrary;

    internal class DesktopTrapApp
    {
        [STAThread]
        static void Main()
        {
            // Run blocks until the context calls ExitThread, which happens in OnExit from the Exit
            // item or session end.
            Application.Run(new DesktopTrayAppContext());
        }
    }
}
