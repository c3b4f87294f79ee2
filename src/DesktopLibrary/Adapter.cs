namespace DesktopLibrary {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A display adapter and its modes
    /// </summary>
    public class Adapter
    {
        /// <summary>
        /// the adapter of the primary display
        /// </summary>
        private static readonly Adapter primaryAdapter = new Adapter();

        /// <summary>
        /// Gets the adapter of the primary display
        /// </summary>
        public static Adapter PrimaryAdapter { get { return primaryAdapter; } }

        /// <summary>
        /// Gets every mode the adapter lists, in its order
        /// </summary>
        public List<DisplayMode> DisplayModes
        {
            get
            {
                List<DisplayMode> modes = new List<DisplayMode>();
                NativeMethods.DEVMODE devMode = NewDevMode();
                for (int i = 0; NativeMethods.EnumDisplaySettings(null, i, ref devMode); i++)
                    modes.Add(new DisplayMode(devMode));

                return modes;
            }
        }

        /// <summary>
        /// Gets or sets the current mode; setting it applies the mode to the display
        /// </summary>
        public DisplayMode CurrentDisplayMode
        {
            get
            {
                NativeMethods.DEVMODE devMode = NewDevMode();
                if (!NativeMethods.EnumDisplaySettings(null, NativeMethods.ENUM_CURRENT_SETTINGS, ref devMode))
                    throw new InvalidOperationException("Cannot read the current display mode");

                return new DisplayMode(devMode);
            }

            set
            {
                NativeMethods.DEVMODE devMode = NewDevMode();
                devMode.dmFields = NativeMethods.DM_PELSWIDTH | NativeMethods.DM_PELSHEIGHT | NativeMethods.DM_BITSPERPEL | NativeMethods.DM_DISPLAYFREQUENCY;
                devMode.dmPelsWidth = value.Width;
                devMode.dmPelsHeight = value.Height;
                devMode.dmBitsPerPel = value.BitsPerPixel;
                devMode.dmDisplayFrequency = value.DisplayFrequency;
                int result = NativeMethods.ChangeDisplaySettings(ref devMode, 0);
                if (result != NativeMethods.DISP_CHANGE_SUCCESSFUL)
                    throw new InvalidOperationException(String.Format("Cannot set display mode {0} x {1}, {2}-Bit, {3} Hz (error {4})", value.Width, value.Height, value.BitsPerPixel, value.DisplayFrequency, result));
            }
        }

        /// <summary>
        /// Create a device mode with its size set
        /// </summary>
        /// <returns>the device mode</returns>
        private static NativeMethods.DEVMODE NewDevMode()
        {
            NativeMethods.DEVMODE devMode = new NativeMethods.DEVMODE();
            devMode.dmSize = (short)Marshal.SizeOf(typeof(NativeMethods.DEVMODE));
            return devMode;
        }
    }
}
