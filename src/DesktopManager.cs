namespace DesktopTray {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using DesktopLibrary;

    /// <summary>
    /// Proivdes access to operations on the desktops
    /// </summary>
    internal static class DesktopManager
    {
        /// <summary>
        /// create a new desktop
        /// </summary>
        static public void CreateDesktop()
        {
            // get the last desktop created
            int desktopNumber = 0;
            // The new number is one above the highest existing number, so gaps are not reused. For
            // example, "Desktop 1" and "Desktop 4" lead to "Desktop 5". Names that do not parse
            // count as 0, so with none numbered the first is "Desktop 1".
            foreach (String desktopName in DesktopNames)
                desktopNumber = Math.Max(desktopNumber, ParseDesktopNameToNumber(desktopName));

            // create a new one
            String name = String.Format("Desktop {0}", desktopNumber + 1);
            Desktop.Create(name);
            // The new desktop is shown straight after it is created.
            Desktop.SwitchToDesktop(name);
        }

        /// <summary>
        /// Switch to a given desktop
        /// </summary>
        /// <param name="name">desktop name</param>
        static public void SwitchToDesktop(String name)
        {
            Desktop.SwitchToDesktop(name);
        }

        /// <summary>
        /// get desktop names
        /// </summary>
        static public List<String> DesktopNames { get { return Desktop.Desktops; } }

        /// <summary>
        /// close the specified desktop
        /// </summary>
        /// <param name="name">desktop name</param>
        static public void CloseDesktop(String name)
        {
            Desktop.CloseDesktop(name);
        }

        /// <summary>
        /// Parse desktop name to number.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>return the desktop number</returns>
        static internal int ParseDesktopNameToNumber(String name)
        {
            int num = 0;
            // A number is returned only for names with exactly two space-separated parts whose
            // second part is an integer. "Default", "My Desk 3" and "Desktop x" all give 0.
            String[] split = name.Split(' ');
            if (split != null && split.Length == 2)
            {
                int result = 0;
                if (int.TryParse(split[1], out result))
                    num = result;
            }

            return num;
        }
    }
}
