namespace DesktopLibrary {
    /// <summary>
    /// One mode of a display adapter
    /// </summary>
    public class DisplayMode
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DisplayMode"/> class from a device mode.
        /// </summary>
        /// <param name="devMode">the device mode</param>
        internal DisplayMode(NativeMethods.DEVMODE devMode)
        {
            this.Width = devMode.dmPelsWidth;
            this.Height = devMode.dmPelsHeight;
            this.BitsPerPixel = devMode.dmBitsPerPel;
            this.DisplayFrequency = devMode.dmDisplayFrequency;
        }

        /// <summary>
        /// Gets the width in pixels
        /// </summary>
        public uint Width { get; private set; }

        /// <summary>
        /// Gets the height in pixels
        /// </summary>
        public uint Height { get; private set; }

        /// <summary>
        /// Gets the colour depth in bits per pixel
        /// </summary>
        public uint BitsPerPixel { get; private set; }

        /// <summary>
        /// Gets the refresh rate in hertz
        /// </summary>
        public uint DisplayFrequency { get; private set; }
    }
}
