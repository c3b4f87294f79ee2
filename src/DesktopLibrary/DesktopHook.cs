namespace DesktopLibrary {
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Low-level keyboard hook that raises events for the Ctrl+Alt+Right and Ctrl+Alt+Left hotkeys
    /// </summary>
    public static class DesktopHook
    {
        /// <summary>
        /// the hook procedure, kept in a field so the delegate lives as long as the hook
        /// </summary>
        private static readonly NativeMethods.LowLevelKeyboardProc hookProc = HookProc;

        /// <summary>
        /// which virtual keys are held down
        /// </summary>
        private static readonly bool[] keysDown = new bool[256];

        /// <summary>
        /// handle of the installed hook
        /// </summary>
        private static IntPtr hook = IntPtr.Zero;

        /// <summary>
        /// Raised when Ctrl+Alt+Right is pressed
        /// </summary>
        public static event EventHandler NextDesktop;

        /// <summary>
        /// Raised when Ctrl+Alt+Left is pressed
        /// </summary>
        public static event EventHandler PreviousDesktop;

        /// <summary>
        /// Install the keyboard hook
        /// </summary>
        public static void Install()
        {
            hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD_LL, hookProc, Marshal.GetHINSTANCE(typeof(DesktopHook).Module), 0);
            if (hook == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot install the keyboard hook");
        }

        /// <summary>
        /// Uninstall the keyboard hook
        /// </summary>
        public static void Uninstall()
        {
            if (hook == IntPtr.Zero)
                throw new InvalidOperationException("Cannot uninstall the keyboard hook: it is not installed");

            if (!NativeMethods.UnhookWindowsHookEx(hook))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot uninstall the keyboard hook");

            hook = IntPtr.Zero;
        }

        /// <summary>
        /// Hook procedure: tracks the keys held and raises the hotkey events
        /// </summary>
        /// <param name="nCode">hook code</param>
        /// <param name="wParam">keyboard message</param>
        /// <param name="lParam">pointer to a KBDLLHOOKSTRUCT</param>
        /// <returns>non-zero to swallow the key</returns>
        private static IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int message = wParam.ToInt32();
                int key = ((NativeMethods.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.KBDLLHOOKSTRUCT))).vkCode & 0xFF;
                bool down = message == NativeMethods.WM_KEYDOWN || message == NativeMethods.WM_SYSKEYDOWN;
                if (down || message == NativeMethods.WM_KEYUP || message == NativeMethods.WM_SYSKEYUP)
                    keysDown[key] = down;

                bool ctrl = keysDown[NativeMethods.VK_LCONTROL] || keysDown[NativeMethods.VK_RCONTROL];
                bool alt = keysDown[NativeMethods.VK_LMENU] || keysDown[NativeMethods.VK_RMENU];
                if (down && ctrl && alt && (key == NativeMethods.VK_RIGHT || key == NativeMethods.VK_LEFT))
                {
                    EventHandler handler = key == NativeMethods.VK_RIGHT ? NextDesktop : PreviousDesktop;
                    if (handler != null)
                        handler(null, EventArgs.Empty);

                    return (IntPtr)1;
                }
            }

            return NativeMethods.CallNextHookEx(hook, nCode, wParam, lParam);
        }
    }
}
