namespace DesktopLibrary {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Constants, structures and delegate types of the Windows API that the library calls
    /// </summary>
    internal static partial class NativeMethods
    {
        internal const uint GENERIC_ALL = 0x10000000;
        internal const uint DESKTOP_READOBJECTS = 0x0001;
        internal const uint DESKTOP_SWITCHDESKTOP = 0x0100;
        internal const int UOI_NAME = 2;

        internal const int WH_KEYBOARD_LL = 13;
        internal const int HC_ACTION = 0;
        internal const int WM_KEYDOWN = 0x0100;
        internal const int WM_KEYUP = 0x0101;
        internal const int WM_SYSKEYDOWN = 0x0104;
        internal const int WM_SYSKEYUP = 0x0105;
        internal const int VK_LEFT = 0x25;
        internal const int VK_RIGHT = 0x27;
        internal const int VK_LCONTROL = 0xA2;
        internal const int VK_RCONTROL = 0xA3;
        internal const int VK_LMENU = 0xA4;
        internal const int VK_RMENU = 0xA5;

        internal const int ENUM_CURRENT_SETTINGS = -1;
        internal const int DM_BITSPERPEL = 0x40000;
        internal const int DM_PELSWIDTH = 0x80000;
        internal const int DM_PELSHEIGHT = 0x100000;
        internal const int DM_DISPLAYFREQUENCY = 0x400000;
        internal const int DISP_CHANGE_SUCCESSFUL = 0;
        internal const int DISP_CHANGE_BADMODE = -2;

        /// <summary>
        /// Called by EnumDesktops once for each desktop name
        /// </summary>
        internal delegate bool EnumDesktopsDelegate([MarshalAs(UnmanagedType.LPWStr)] String desktop, IntPtr lParam);

        /// <summary>
        /// Called by a low-level keyboard hook for every key event
        /// </summary>
        internal delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// A key event passed to a low-level keyboard hook
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        /// <summary>
        /// Device mode of a display
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String dmFormName;
            public short dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public int dmDisplayFlags;
            public uint dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }
    }
}
