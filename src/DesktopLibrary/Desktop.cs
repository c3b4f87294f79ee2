namespace DesktopLibrary {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Lists, creates, switches and closes the desktops of this process's window station
    /// </summary>
    public static class Desktop
    {
        /// <summary>
        /// handles of the desktops this program created, kept open so that the desktops live
        /// </summary>
        private static readonly Dictionary<String, IntPtr> createdDesktops = new Dictionary<String, IntPtr>();

        /// <summary>
        /// Gets the desktop names, in a new list on every call
        /// </summary>
        public static List<String> Desktops
        {
            get
            {
                List<String> names = new List<String>();
                NativeMethods.EnumDesktopsDelegate addName = delegate(String name, IntPtr lParam) { names.Add(name); return true; };
                if (!NativeMethods.EnumDesktops(NativeMethods.GetProcessWindowStation(), addName, IntPtr.Zero))
                    throw Failure("Cannot list the desktops");

                return names;
            }
        }

        /// <summary>
        /// Create a desktop; it lives until <see cref="CloseDesktop"/>
        /// </summary>
        /// <param name="name">desktop name</param>
        public static void Create(String name)
        {
            IntPtr handle = NativeMethods.CreateDesktop(name, IntPtr.Zero, IntPtr.Zero, 0, NativeMethods.GENERIC_ALL, IntPtr.Zero);
            if (handle == IntPtr.Zero)
                throw Failure(String.Format("Cannot create desktop \"{0}\"", name));

            createdDesktops[name] = handle;
        }

        /// <summary>
        /// Show the given desktop
        /// </summary>
        /// <param name="name">desktop name</param>
        public static void SwitchToDesktop(String name)
        {
            IntPtr handle = NativeMethods.OpenDesktop(name, 0, false, NativeMethods.DESKTOP_SWITCHDESKTOP);
            if (handle == IntPtr.Zero)
                throw Failure(String.Format("Cannot open desktop \"{0}\"", name));

            try
            {
                if (!NativeMethods.SwitchDesktop(handle))
                    throw Failure(String.Format("Cannot switch to desktop \"{0}\"", name));
            }
            finally
            {
                NativeMethods.CloseDesktop(handle);
            }
        }

        /// <summary>
        /// Close a desktop that this program created
        /// </summary>
        /// <param name="name">desktop name</param>
        public static void CloseDesktop(String name)
        {
            IntPtr handle;
            if (!createdDesktops.TryGetValue(name, out handle))
                throw new InvalidOperationException(String.Format("Cannot close desktop \"{0}\": it was not created by this program", name));

            if (!NativeMethods.CloseDesktop(handle))
                throw Failure(String.Format("Cannot close desktop \"{0}\"", name));

            createdDesktops.Remove(name);
        }

        /// <summary>
        /// Get the name of the desktop now shown (the input desktop)
        /// </summary>
        /// <returns>desktop name</returns>
        public static String GetDesktopForThread()
        {
            IntPtr handle = NativeMethods.OpenInputDesktop(0, false, NativeMethods.DESKTOP_READOBJECTS);
            if (handle == IntPtr.Zero)
                throw Failure("Cannot open the input desktop");

            try
            {
                byte[] name = new byte[512];
                uint length;
                if (!NativeMethods.GetUserObjectInformation(handle, NativeMethods.UOI_NAME, name, (uint)name.Length, out length))
                    throw Failure("Cannot read the name of the input desktop");

                return Encoding.Unicode.GetString(name, 0, (int)length).TrimEnd('\0');
            }
            finally
            {
                NativeMethods.CloseDesktop(handle);
            }
        }

        /// <summary>
        /// Exception for a failed call, with the last Windows error
        /// </summary>
        /// <param name="message">what failed</param>
        /// <returns>the exception to throw</returns>
        private static Exception Failure(String message)
        {
            return new Win32Exception(Marshal.GetLastWin32Error(), message);
        }
    }
}
