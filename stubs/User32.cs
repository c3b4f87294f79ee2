// Stand-in for Windows itself, compiled in place of src/DesktopLibrary/NativeMethods.User32.cs
// away from Windows: an in-process window station with its desktops, a low-level keyboard hook
// fed by the X display's keyboard through libX11, and a display adapter whose modes are read
// from display-modes.txt beside the program.
namespace DesktopLibrary {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Stand-in for the user32 functions that the library calls
    /// </summary>
    internal static partial class NativeMethods
    {
        private static readonly object state = new object();
        private static readonly List<String> desktops = new List<String> { "Default" };
        private static readonly Dictionary<IntPtr, String> desktopHandles = new Dictionary<IntPtr, String>();
        private static readonly Dictionary<IntPtr, Thread> hooks = new Dictionary<IntPtr, Thread>();
        private static String inputDesktop = "Default";
        private static int lastHandle;
        private static List<DEVMODE> displayModes;
        private static DEVMODE currentMode;

        internal static IntPtr GetProcessWindowStation()
        {
            return (IntPtr)1;
        }

        internal static bool EnumDesktops(IntPtr hwinsta, EnumDesktopsDelegate lpEnumFunc, IntPtr lParam)
        {
            List<String> names;
            lock (state)
                names = new List<String>(desktops);
            foreach (String name in names)
                if (!lpEnumFunc(name, lParam))
                    break;
            return true;
        }

        internal static IntPtr CreateDesktop(String lpszDesktop, IntPtr lpszDevice, IntPtr pDevmode, int dwFlags, uint dwDesiredAccess, IntPtr lpsa)
        {
            lock (state)
            {
                if (!desktops.Contains(lpszDesktop))
                    desktops.Add(lpszDesktop);
                return OpenDesktop(lpszDesktop, dwFlags, false, dwDesiredAccess);
            }
        }

        internal static IntPtr OpenDesktop(String lpszDesktop, int dwFlags, bool fInherit, uint dwDesiredAccess)
        {
            lock (state)
            {
                if (!desktops.Contains(lpszDesktop))
                    return IntPtr.Zero;
                IntPtr handle = (IntPtr)Interlocked.Increment(ref lastHandle);
                desktopHandles[handle] = lpszDesktop;
                return handle;
            }
        }

        internal static IntPtr OpenInputDesktop(int dwFlags, bool fInherit, uint dwDesiredAccess)
        {
            lock (state)
                return OpenDesktop(inputDesktop, dwFlags, fInherit, dwDesiredAccess);
        }

        internal static bool SwitchDesktop(IntPtr hDesktop)
        {
            lock (state)
            {
                String name;
                if (!desktopHandles.TryGetValue(hDesktop, out name))
                    return false;
                inputDesktop = name;
                Console.WriteLine("input desktop: " + inputDesktop);
                return true;
            }
        }

        internal static bool CloseDesktop(IntPtr hDesktop)
        {
            lock (state)
            {
                String name;
                if (!desktopHandles.TryGetValue(hDesktop, out name))
                    return false;
                desktopHandles.Remove(hDesktop);
                if (name != "Default" && name != inputDesktop && !desktopHandles.ContainsValue(name))
                    desktops.Remove(name);
                return true;
            }
        }

        internal static bool GetUserObjectInformation(IntPtr hObj, int nIndex, byte[] pvInfo, uint nLength, out uint lpnLengthNeeded)
        {
            String name;
            lock (state)
                desktopHandles.TryGetValue(hObj, out name);
            byte[] info = Encoding.Unicode.GetBytes((name ?? String.Empty) + "\0");
            lpnLengthNeeded = (uint)info.Length;
            if (name == null || nIndex != UOI_NAME || info.Length > nLength)
                return false;
            info.CopyTo(pvInfo, 0);
            return true;
        }

        internal static IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId)
        {
            IntPtr display = idHook == WH_KEYBOARD_LL ? XOpenDisplay(null) : IntPtr.Zero;
            if (display == IntPtr.Zero)
                return IntPtr.Zero;
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            IntPtr handle = (IntPtr)Interlocked.Increment(ref lastHandle);
            Thread thread = new Thread(() => PollKeyboard(handle, display, lpfn, context)) { IsBackground = true };
            lock (hooks)
                hooks[handle] = thread;
            thread.Start();
            return handle;
        }

        internal static bool UnhookWindowsHookEx(IntPtr hhk)
        {
            Thread thread;
            lock (hooks)
            {
                if (!hooks.TryGetValue(hhk, out thread))
                    return false;
                hooks.Remove(hhk);
            }
            thread.Join();
            return true;
        }

        internal static IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }

        internal static bool EnumDisplaySettings(String lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode)
        {
            lock (state)
            {
                List<DEVMODE> modes = DisplayModes();
                if (iModeNum != ENUM_CURRENT_SETTINGS && (iModeNum < 0 || iModeNum >= modes.Count))
                    return false;
                lpDevMode = iModeNum == ENUM_CURRENT_SETTINGS ? currentMode : modes[iModeNum];
                return true;
            }
        }

        internal static int ChangeDisplaySettings(ref DEVMODE lpDevMode, int dwFlags)
        {
            DEVMODE wanted = lpDevMode;
            lock (state)
            {
                if (!DisplayModes().Any(m => m.dmPelsWidth == wanted.dmPelsWidth && m.dmPelsHeight == wanted.dmPelsHeight
                    && m.dmBitsPerPel == wanted.dmBitsPerPel && m.dmDisplayFrequency == wanted.dmDisplayFrequency))
                    return DISP_CHANGE_BADMODE;
                currentMode = wanted;
            }
            Console.WriteLine("display mode: {0} x {1}, {2}-Bit, {3} Hz", wanted.dmPelsWidth, wanted.dmPelsHeight, wanted.dmBitsPerPel, wanted.dmDisplayFrequency);
            return DISP_CHANGE_SUCCESSFUL;
        }

        /// <summary>
        /// The adapter's modes, read from display-modes.txt beside the program on first use; the
        /// first is the current mode until one is applied.
        /// </summary>
        private static List<DEVMODE> DisplayModes()
        {
            if (displayModes == null)
            {
                displayModes = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "display-modes.txt"))
                    .Where(line => line.Trim().Length > 0)
                    .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray())
                    .Select(v => new DEVMODE { dmPelsWidth = v[0], dmPelsHeight = v[1], dmBitsPerPel = v[2], dmDisplayFrequency = v[3] })
                    .ToList();
                currentMode = displayModes[0];
            }
            return displayModes;
        }

        /// <summary>
        /// Polls the X keyboard about every 20 ms and posts the hook procedure's call, on the
        /// installing thread's context, for every key that went down or up.
        /// </summary>
        private static void PollKeyboard(IntPtr hook, IntPtr display, LowLevelKeyboardProc proc, SynchronizationContext context)
        {
            byte[] before = new byte[32];
            byte[] now = new byte[32];
            while (IsHooked(hook))
            {
                XQueryKeymap(display, now);
                for (int keycode = 8; keycode < 256; keycode++)
                {
                    int bit = 1 << (keycode % 8);
                    bool down = (now[keycode / 8] & bit) != 0;
                    int vkCode = down == ((before[keycode / 8] & bit) != 0) ? 0 : VirtualKey(XKeycodeToKeysym(display, (byte)keycode, 0).ToInt64());
                    if (vkCode == 0)
                        continue;
                    KBDLLHOOKSTRUCT data = new KBDLLHOOKSTRUCT { vkCode = vkCode, scanCode = keycode };
                    context.Post(delegate
                    {
                        if (!IsHooked(hook))
                            return;
                        IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                        Marshal.StructureToPtr(data, lParam, false);
                        proc(HC_ACTION, (IntPtr)(down ? WM_KEYDOWN : WM_KEYUP), lParam);
                        Marshal.FreeHGlobal(lParam);
                    }, null);
                }
                now.CopyTo(before, 0);
                Thread.Sleep(20);
            }
            XCloseDisplay(display);
        }

        private static bool IsHooked(IntPtr hook)
        {
            lock (hooks)
                return hooks.ContainsKey(hook);
        }

        /// <summary>
        /// Maps an X keysym to its virtual-key code: Shift, Ctrl, Alt (left and right), the
        /// arrows, letters and digits; 0 for any other key.
        /// </summary>
        private static int VirtualKey(long keysym)
        {
            if (keysym >= 0xffe1 && keysym <= 0xffe4)
                return (int)(keysym - 0xffe1) + 0xA0;
            if (keysym == 0xffe9 || keysym == 0xffea)
                return (int)(keysym - 0xffe9) + VK_LMENU;
            if (keysym >= 0xff51 && keysym <= 0xff54)
                return (int)(keysym - 0xff51) + VK_LEFT;
            if (keysym >= 'a' && keysym <= 'z')
                return (int)keysym - 'a' + 'A';
            if (keysym >= '0' && keysym <= '9')
                return (int)keysym;
            return 0;
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(String display);

        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11")]
        private static extern int XQueryKeymap(IntPtr display, byte[] keys);

        [DllImport("libX11")]
        private static extern IntPtr XKeycodeToKeysym(IntPtr display, byte keycode, int index);
    }
}
