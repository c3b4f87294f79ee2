namespace DesktopTray {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using DesktopTray.Properties;
    using Microsoft.Win32;
    using DesktopLibrary;

    /// <summary>
    /// Desktop tray application.
    /// </summary>
    internal class DesktopTrayAppContext : ApplicationContext
    {
        /// <summary>
        /// notification icon
        /// </summary>
        private NotifyIcon icon;

        /// <summary>
        /// context menu strip
        /// </summary>
        private ContextMenuStrip menuStrip;

        /// <summary>
        /// menu item that contains current display modes
        /// </summary>
        private ToolStripMenuItem modesItem;

        /// <summary>
        /// bold font of the current desktop's item, made once and reused on every opening
        /// </summary>
        private System.Drawing.Font boldFont;

        /// <summary>
        /// Initialises a new instance of the <see cref="DesktopTrayAppContext"/> class.
        /// </summary>
        public DesktopTrayAppContext()
        {
            // The icon is created before the hooks are installed, so hotkey handlers that report
            // through ShowException always have an icon to show a balloon on.
            this.InitialiseMenuAndNotifyIcon();
            this.InitialiseWindowsHook();

            // wire up session ending event to shut down the hooks
            SystemEvents.SessionEnding += this.OnSessionEnding;
        }

        /// <summary>
        /// Initialises the menu and the notify icon.
        /// </summary>
        private void InitialiseMenuAndNotifyIcon()
        {
            this.menuStrip = new ContextMenuStrip();
            this.menuStrip.Opening += this.OnMenuStripOpening;

            this.CreateIcon();
        }

        /// <summary>
        /// Called when the menu strip is opening; rebuilds the menu contents before showing
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">event arguments</param>
        private void OnMenuStripOpening(object sender, CancelEventArgs e)
        {
            this.BuildMenu();
            e.Cancel = false;
        }

        /// <summary>
        /// Initialises the windows hook.
        /// </summary>
        private void InitialiseWindowsHook()
        {
            // Handlers are attached before Install so that no hotkey raised right after
            // installation goes unhandled.
            DesktopHook.NextDesktop += this.OnNextDesktop;
            DesktopHook.PreviousDesktop += this.OnPrevDesktop;
            DesktopHook.Install();
        }

        /// <summary>
        /// switches to the desktop increment away from the current desktop
        /// </summary>
        /// <param name="increment">desktop increment</param>
        private void MoveToDesktopIndex(int increment)
        {
            try
            {
                // The position is looked up by name in the sorted list, so hotkeys step through
                // desktops in the same alphabetical order the menu shows.
                String curDesktop = Desktop.GetDesktopForThread();
                List<String> desktopList = this.SortedDesktopNames;

                int index = desktopList.FindIndex(delegate(string s) { return s == curDesktop; });
                if (index != -1)
                {
                    // Steps past either end wrap around. For example, with "Default", "Desktop 1"
                    // and "Desktop 2", next from "Desktop 2" goes to "Default" and previous from
                    // "Default" goes to "Desktop 2".
                    index += increment;
                    if (index >= desktopList.Count)
                        index = 0;

                    if (index < 0)
                        index = desktopList.Count - 1;
                }

                // No switch is made when the current desktop is not listed, or when the target is
                // already the current desktop, as happens when only one desktop exists.
                if (index != -1 && desktopList[index] != curDesktop)
                    Desktop.SwitchToDesktop(desktopList[index]);
            }
            catch (Exception ex)
            {
                // Failures are shown as a balloon tip rather than escaping the hotkey handler.
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// Called when [prev desktop].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnPrevDesktop(object sender, EventArgs e)
        {
            MoveToDesktopIndex(-1);
        }

        /// <summary>
        /// Called when [next desktop].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnNextDesktop(object sender, EventArgs e)
        {
            MoveToDesktopIndex(1);
        }

        /// <summary>
        /// Called when the user is logging off or shutting down the system; shut down the desktop hook
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">event args</param>
        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Logoff and shutdown take the same path as Exit, so the hook is uninstalled before
            // the session ends.
            this.OnExit(null, null);
        }

        /// <summary>
        /// Create the notification icon
        /// </summary>
        private void CreateIcon()
        {
            this.icon = new NotifyIcon();
            this.icon.Visible = true;
            this.icon.ContextMenuStrip = this.menuStrip;
            this.icon.Text = "Desktop Switcher";
            this.icon.Icon = Resources.App;
        }

        /// <summary>
        /// Return a desktop list sorted by name
        /// </summary>
        private List<String> SortedDesktopNames
        {
            get
            {
                List<String> nameList = DesktopManager.DesktopNames;
                // Both the menu and the hotkey navigation use this order, so they always agree on
                // which desktop is next.
                nameList.Sort(delegate(String s1, String s2) { return s1.CompareTo(s2); });
                return nameList;
            }
        }

        /// <summary>
        /// build the menu contents
        /// </summary>
        private void BuildMenu()
        {
            try
            {
                String currDesktop = Desktop.GetDesktopForThread();
                // The desktop entries are rebuilt on every opening, so desktops created or closed
                // since the last opening are listed. The old entries are disposed, all but the
                // reused modes item.
                for (int i = this.menuStrip.Items.Count - 1; i >= 0; i--)
                {
                    if (this.menuStrip.Items[i] != this.modesItem)
                        this.menuStrip.Items[i].Dispose();
                }

                this.menuStrip.Items.Clear();

                foreach (String desktopName in this.SortedDesktopNames)
                {
                    ToolStripMenuItem desktopItem = new ToolStripMenuItem(desktopName, desktopName == currDesktop ? Resources.display : Resources.darkDisplay);
                    this.menuStrip.Items.Add(desktopItem);

                    // The current desktop gets no Switch or Close entries, so it cannot be closed
                    // from this menu.
                    if (desktopName != currDesktop)
                    {
                        ToolStripItem switchToItem = desktopItem.DropDownItems.Add("Switch", Resources.switchDisplay, this.OnSwitchToDesktop);
                        switchToItem.Tag = desktopName;

                        ToolStripItem closeDesktopItem = desktopItem.DropDownItems.Add("Close", Resources.closeDisplay, this.OnCloseDesktop);
                        closeDesktopItem.Tag = desktopName;
                    }
                    else
                    {
                        if (this.boldFont == null)
                            this.boldFont = new System.Drawing.Font(desktopItem.Font, System.Drawing.FontStyle.Bold);
                        desktopItem.Font = this.boldFont;
                    }
                }

                // append display modes
                if (this.modesItem == null)
                    this.BuildModesItem();
                // The modes submenu is built once on the first opening and reused afterwards, so
                // the primary adapter's mode list is read only once.
                this.menuStrip.Items.Add(this.modesItem);

                this.menuStrip.Items.Add("-");
                this.menuStrip.Items.Add("Create Desktop", Resources.newDisplay, this.OnNewDesktop);
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
            finally
            {
                // append static menu items
                this.menuStrip.Items.Add("-");
                this.menuStrip.Items.Add("Exit", null, this.OnExit);
            }
        }

        /// <summary>
        /// Called when close desktop selected; closes the selected desktop
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="args">event arguments</param>
        private void OnCloseDesktop(object sender, EventArgs args)
        {
            try
            {
                // The Tag holds the desktop name that BuildMenu stored on the item.
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                if (item != null)
                {
                    DesktopManager.CloseDesktop((String)item.Tag);
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// Called when switch to desktop selected; switches to the intended desktop
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="args">event arguments</param>
        private void OnSwitchToDesktop(object sender, EventArgs args)
        {
            try
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                if (item != null)
                {
                    DesktopManager.SwitchToDesktop((String)item.Tag);
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// Called when new desktop selected; create the new desktop
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="args">event args</param>
        private void OnNewDesktop(object sender, EventArgs args)
        {
            try
            {
                DesktopManager.CreateDesktop();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// show exception information
        /// </summary>
        /// <param name="ex">the exception</param>
        private void ShowException(Exception ex)
        {
            // Only the message is shown, with a 2000 ms (two second) timeout.
            this.icon.BalloonTipText = ex.Message;
            this.icon.ShowBalloonTip(2000);
        }

        /// <summary>
        /// Called when exit selected; cleanly shuts down whole application
        /// </summary>
        /// <param name="sender">sender of exit event</param>
        /// <param name="args">event args</param>
        private void OnExit(object sender, EventArgs args)
        {
            try
            {
                // A failure to uninstall is reported, but it does not stop the shutdown.
                DesktopHook.Uninstall();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }

            // The icon is hidden before the thread exits, so it is removed from the tray at once.
            this.icon.Visible = false;
            this.ExitThread();
        }

        /// <summary>
        /// sort display mode method, sorts by resolution, colour depth and frequency
        /// </summary>
        /// <param name="d1">first display mode</param>
        /// <param name="d2">second display mode</param>
        /// <returns>the comparison result</returns>
        private int SortDisplayModes(DisplayMode d1, DisplayMode d2)
        {
            // The unsigned values are cast to int so the difference can go negative. For example,
            // 1024 - 1280 gives -256, which sorts 1024 first; unsigned subtraction would wrap to a
            // large positive value instead.
            int diff = (int)d1.Width - (int)d2.Width;
            if (diff == 0)
                diff = (int)d1.Height - (int)d2.Height;
            if (diff == 0)
                diff = (int)d1.BitsPerPixel - (int)d2.BitsPerPixel;
            if (diff == 0)
                diff = (int)d1.DisplayFrequency - (int)d2.DisplayFrequency;

            return diff;
        }

        /// <summary>
        /// build menu item that contains refresh rate list
        /// </summary>
        private void BuildModesItem()
        {
            this.modesItem = new ToolStripMenuItem("Display Mode", Resources.resolutionDisplay);

            // sort display modes by resolution, colour depth & frequency
            List<DisplayMode> modes = new List<DisplayMode>(Adapter.PrimaryAdapter.DisplayModes);
            modes.Sort(this.SortDisplayModes);

            // iterate through modes and create a new menu trees 1) resolution 2) colour depth 3) refresh rate
            uint lastWidth = 0;
            uint lastHeight = 0;
            uint lastBitsPerPixel = 0;
            ToolStripMenuItem resolutionItem = null;
            ToolStripMenuItem bitsPerPixelItem = null;
            // The sort keeps modes with equal resolution and equal depth next to each other, so a
            // single pass can group them. For example, 1024 x 768 at 32-bit with 60 Hz and 75 Hz
            // shares one depth item.
            foreach (DisplayMode mode in modes)
            {
                // new resolution?
                if ((mode.Width != lastWidth || mode.Height != lastHeight) || resolutionItem == null)
                {
                    // create resolution item
                    resolutionItem = new ToolStripMenuItem(string.Format("{0} x {1}", mode.Width, mode.Height), Resources.resolutionDisplay);
                    this.modesItem.DropDownItems.Add(resolutionItem);

                    lastWidth = mode.Width;
                    lastHeight = mode.Height;
                    // This reset makes each new resolution start its own depth item, even when its
                    // first depth equals the previous resolution's last depth.
                    bitsPerPixelItem = null;
                }

                // new colour depth?
                if (mode.BitsPerPixel != lastBitsPerPixel || bitsPerPixelItem == null)
                {
                    // create colour depth item
                    bitsPerPixelItem = new ToolStripMenuItem(string.Format("{0}-Bit", mode.BitsPerPixel), Resources.resolutionDisplay);
                    resolutionItem.DropDownItems.Add(bitsPerPixelItem);

                    lastBitsPerPixel = mode.BitsPerPixel;
                }

                // set up refresh rate item
                ToolStripItem modeItem = bitsPerPixelItem.DropDownItems.Add(string.Format("{0} Hz", mode.DisplayFrequency), Resources.resolutionDisplay, this.OnDisplayModeChanged);
                // The Tag carries the mode that is applied when this item is clicked.
                modeItem.Tag = mode;
            }
        }

        /// <summary>
        /// Called when display mode changed; changes the displayed mode
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">event args</param>
        private void OnDisplayModeChanged(object sender, EventArgs args)
        {
            try
            {
                ToolStripItem item = (ToolStripItem)sender;
                DisplayMode mode = (DisplayMode)item.Tag;
                // Assigning this property applies the chosen mode to the primary display.
                Adapter.PrimaryAdapter.CurrentDisplayMode = mode;
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }
    }
}
