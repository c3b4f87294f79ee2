[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DesktopTray.Tests {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using DesktopLibrary;
    using Xunit;

    /// <summary>
    /// The tray's jobs, driven through its menu and the X keyboard as a user drives them
    /// </summary>
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// the tray under test, with its hook installed
        /// </summary>
        private readonly DesktopTrayAppContext tray = new DesktopTrayAppContext();

        /// <summary>
        /// the hotkey events seen, in order
        /// </summary>
        private readonly List<String> hotkeys = new List<String>();

        /// <summary>
        /// Initialises a new instance of the <see cref="TrayTests"/> class.
        /// </summary>
        public TrayTests()
        {
            // Subscribed after the tray, so the tray's handler has run when one is recorded.
            DesktopHook.NextDesktop += delegate { this.hotkeys.Add("next"); };
            DesktopHook.PreviousDesktop += delegate { this.hotkeys.Add("previous"); };
        }

        [Fact]
        public void MenuListsDesktopsSortedWithCurrentBoldAndWithoutSubItems()
        {
            Desktop.Create("Desktop 4");
            Desktop.Create("Desktop 1");

            ToolStripItemCollection menu = this.OpenMenu();

            Assert.Equal(new[] { "Default", "Desktop 1", "Desktop 4", "Display Mode", String.Empty, "Create Desktop", String.Empty, "Exit" }, menu.Cast<ToolStripItem>().Select(item => item.Text));
            ToolStripMenuItem current = (ToolStripMenuItem)menu[0];
            Assert.True(current.Font.Bold);
            Assert.Empty(current.DropDownItems);
            Assert.False(menu[1].Font.Bold);
            Assert.Equal(new[] { "Switch", "Close" }, ((ToolStripMenuItem)menu[2]).DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));

            // Reopening disposes the old entries and makes no new bold font.
            ToolStripItem[] old = menu.Cast<ToolStripItem>().ToArray();
            menu = this.OpenMenu();
            Assert.Equal(new[] { true, true, true, false, true, true, true, true }, old.Select(item => item.IsDisposed));
            Assert.Same(current.Font, menu[0].Font);
        }

        [Fact]
        public void CreateDesktopNumbersAfterTheHighestAndShowsIt()
        {
            Desktop.Create("Desktop 1");
            Desktop.Create("Desktop 4");
            Desktop.Create("My Desk 7");

            this.Click("Create Desktop");

            Assert.Equal("Desktop 5", Desktop.GetDesktopForThread());
        }

        [Fact]
        public void SwitchShowsThatDesktop()
        {
            Desktop.Create("Desktop 1");

            this.Click("Desktop 1", "Switch");

            Assert.Equal("Desktop 1", Desktop.GetDesktopForThread());
        }

        [Fact]
        public void CloseRemovesTheDesktop()
        {
            Desktop.Create("Desktop 1");

            this.Click("Desktop 1", "Close");

            Assert.Equal(new[] { "Default" }, Desktop.Desktops);
        }

        [Fact]
        public void CloseOfADesktopNotCreatedHereShowsWhyAndKeepsIt()
        {
            DesktopManager.CreateDesktop();

            this.Click("Default", "Close");

            Assert.Contains("\"Default\"", this.Icon.BalloonTipText);
            Assert.Equal(new[] { "Default", "Desktop 1" }, Desktop.Desktops);
        }

        [Fact]
        public void HotkeyIsCtrlAltWithAnArrowHeldTogether()
        {
            this.Press("keydown Right sleep 0.1 keyup Right");
            this.Press("keydown ctrl+alt sleep 0.1 keyup ctrl sleep 0.1 keydown Right sleep 0.1 keyup Right keyup alt");
            this.Press("keydown ctrl+alt sleep 0.1 keydown Right sleep 0.1 keyup Right sleep 0.1 keydown Left sleep 0.1 keyup Left keyup ctrl+alt");

            Assert.Equal(new[] { "next", "previous" }, this.hotkeys);
        }

        [Fact]
        public void HotkeysStepThroughTheDesktopsInMenuOrderAndWrap()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                this.PressHotkey("Right");
                Assert.Equal(String.Empty, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }

            Desktop.Create("Desktop 2");
            Desktop.Create("Desktop 1");
            this.PressHotkey("Left");
            Assert.Equal("Desktop 2", Desktop.GetDesktopForThread());
            this.PressHotkey("Right");
            Assert.Equal("Default", Desktop.GetDesktopForThread());
            this.PressHotkey("Right");
            Assert.Equal("Desktop 1", Desktop.GetDesktopForThread());
        }

        [Fact]
        public void DisplayModeListsTheModesByResolutionDepthAndRate()
        {
            ToolStripMenuItem modes = (ToolStripMenuItem)this.OpenMenu().Cast<ToolStripItem>().Single(item => item.Text == "Display Mode");

            Assert.Equal("800 x 600(16-Bit(60 Hz) 32-Bit(60 Hz)) 1024 x 768(16-Bit(60 Hz) 32-Bit(60 Hz 75 Hz)) 1280 x 1024(32-Bit(75 Hz))", Tree(modes.DropDownItems));
        }

        [Fact]
        public void ClickingARateAppliesThatMode()
        {
            this.Click("Display Mode", "1024 x 768", "32-Bit", "75 Hz");

            DisplayMode mode = Adapter.PrimaryAdapter.CurrentDisplayMode;
            Assert.Equal(new uint[] { 1024, 768, 32, 75 }, new[] { mode.Width, mode.Height, mode.BitsPerPixel, mode.DisplayFrequency });
        }

        [Fact]
        public void ExitUninstallsTheHookAndHidesTheIcon()
        {
            this.Click("Exit");

            Assert.False(this.Icon.Visible);
            Assert.Throws<InvalidOperationException>(() => DesktopHook.Uninstall());
        }

        /// <summary>
        /// Exits the tray, drops its hotkey handlers and leaves "Default" the only, shown desktop.
        /// </summary>
        public void Dispose()
        {
            if (this.Icon.Visible)
                this.Click("Exit");
            foreach (String name in new[] { "NextDesktop", "PreviousDesktop" })
                typeof(DesktopHook).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            DesktopManager.SwitchToDesktop("Default");
            foreach (String name in DesktopManager.DesktopNames.Where(name => name != "Default"))
                DesktopManager.CloseDesktop(name);
        }

        private NotifyIcon Icon
        {
            get { return (NotifyIcon)typeof(DesktopTrayAppContext).GetField("icon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.tray); }
        }

        /// <summary>
        /// Opens the tray's menu as a right-click on the icon does.
        /// </summary>
        private ToolStripItemCollection OpenMenu()
        {
            ContextMenuStrip menu = this.Icon.ContextMenuStrip;
            menu.Show(0, 0);
            menu.Close();
            return menu.Items;
        }

        /// <summary>
        /// Opens the menu and clicks the item at the end of the path of item texts.
        /// </summary>
        private void Click(params String[] path)
        {
            ToolStripItemCollection items = this.OpenMenu();
            ToolStripItem item = null;
            foreach (String text in path)
            {
                item = items.Cast<ToolStripItem>().Single(i => i.Text == text);
                items = (item as ToolStripMenuItem)?.DropDownItems;
            }

            item.PerformClick();
        }

        /// <summary>
        /// The texts of the items and, in brackets, of their sub-items.
        /// </summary>
        private static String Tree(ToolStripItemCollection items)
        {
            return String.Join(" ", items.Cast<ToolStripMenuItem>().Select(item => item.Text + (item.HasDropDownItems ? "(" + Tree(item.DropDownItems) + ")" : String.Empty)));
        }

        /// <summary>
        /// Presses Ctrl+Alt with the given arrow key.
        /// </summary>
        private void PressHotkey(String arrow)
        {
            this.Press("keydown ctrl+alt sleep 0.1 keydown " + arrow + " sleep 0.1 keyup " + arrow + " keyup ctrl+alt");
        }

        /// <summary>
        /// Presses keys on the X display with xdotool, then runs the hook's calls until one more
        /// hotkey event is seen or one second has passed.
        /// </summary>
        private void Press(String xdotoolCommands)
        {
            int seen = this.hotkeys.Count;
            Process.Start("xdotool", xdotoolCommands + " sleep 0.1").WaitForExit();
            for (int i = 0; i < 100 && this.hotkeys.Count == seen; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
