/*
 * Puts an icon in the macOS menu bar and keeps it in step with the login state reported by
 * NorsalorCore. A pending login form hides the icon, a logged-in user sees it plain, and a logged-out
 * user sees it with a red dot. Every redraw goes through UpdateNotifIcon, which reloads the logo
 * path, builds the image and sets which menu items show, all on the main thread, so callers may
 * use any thread. A left click pops up a menu whose items only raise events; opening the matching
 * windows is up to the subscribers. The menu must exist before the first redraw runs.
 */
using System;

using AppKit;
using Foundation;
using Rainbow;
using Norsalor.Common;
using System.IO;
using Microsoft.Extensions.Logging;

namespace RenraFen
{
    /// <summary>
    /// Utility class to render the mac systray and provide actions
    /// </summary>
    public class Systray
    {
        private static readonly ILogger log = LogFactory.CreateLogger<Systray>();

        /// <summary>
        /// Created once in the constructor; UpdateNotifIcon toggles its Visible flag, and
        /// SetConnectionTrouble reads that flag back to keep the current visibility.
        /// </summary>
        private NSStatusItem statusBarItem;
        private NSMenu statusBarMenu;

        public event EventHandler<EventArgs> DisplayExitWindow;
        public event EventHandler<EventArgs> DisplayAboutWindow;
        public event EventHandler<EventArgs> DisplayHistoryWindow;
        public event EventHandler<EventArgs> DisplayOptionsWindow;
        public event EventHandler<EventArgs> DisplayConnectionTroubleWindow;

        // display the company safety logo to the menu bar

        private NorsalorCore NorsalorCore = null;
        // if icon as resource => load local resource icon
        // otherwhise load icon path
        private bool useIconAsResource = true;
        /// <summary>
        /// UpdateSystrayIconPath overwrites both fields on every redraw, so these starting values
        /// only matter until the first one.
        /// </summary>
        private string iconPath = "DorreZoIcon32x32.png";

        /// <summary>
        /// Sizes in points: the menu-bar icon and the menu item images are scaled to 18 x 18, and
        /// the red dot to 8 x 8.
        /// </summary>
        const int SIZE_BUSY_ICON = 8;
        const int SIZE_ICON = 18;

        /// <summary>
        /// When true, the red dot is drawn and the Connection trouble menu item is shown; the login
        /// events and SetConnectionTrouble set it.
        /// </summary>
        bool connectionTrouble = false;

        /// <summary>
        /// Kept so UpdateNotifIcon can show or hide these two items after the menu is built.
        /// </summary>
        NSMenuItem ConnectionTroubleMenuItem = null;
        NSMenuItem HistoryAlertsMenuItem = null;


        public Systray()
        {
            NorsalorCore = NorsalorCore.Instance;
            NorsalorCore.NorsalorUserLoggued += NorsalorCore_NorsalorUserLoggued;
            NorsalorCore.NorsalorUserUnloggued += NorsalorCore_NorsalorUserUnloggued;
            NorsalorCore.DisplayLoginForm += NorsalorCore_DisplayLoginForm;
            NorsalorCore.IsValidImage = IsValidImage;

            NSStatusBar statusBar = NSStatusBar.SystemStatusBar;
            statusBarItem = statusBar.CreateStatusItem(NSStatusItemLength.Variable);
            statusBarItem.HighlightMode = true;
            // The button fires Activated on a left press and on a right press and release;
            // StatusBarItem_Activated acts only on the left press.
            statusBarItem.Button.SendActionOn((NSEventType)(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown | NSEventMask.RightMouseUp));
            statusBarItem.Button.Activated += StatusBarItem_Activated;

            CreateContextMenu();
            SetText("Norsalor Notifier");
            UpdateNotifIcon(true); // hide do nto display notifier on systray at application init (need to be call after CreateContextMenu())
        }

        /// <summary>
        /// A pending login form hides the icon and leaves connectionTrouble as it was.
        /// </summary>
        private void NorsalorCore_DisplayLoginForm(object sender, EventArgs e)
        {
            log.LogDebug("[DisplayLoginForm]");
            UpdateDisplay(true);
        }

        /// <summary>
        /// Logged out: the icon stays visible and gets the red dot and the trouble menu item.
        /// </summary>
        private void NorsalorCore_NorsalorUserUnloggued(object sender, EventArgs e)
        {
            log.LogDebug("[NorsalorUserUnloggued]");
            connectionTrouble = true;
            UpdateDisplay(false);
        }

        /// <summary>
        /// Logged in: the icon is visible without the red dot.
        /// </summary>
        private void NorsalorCore_NorsalorUserLoggued(object sender, EventArgs e)
        {
            log.LogDebug("[NorsalorUserLoggued]");
            connectionTrouble = false;
            UpdateDisplay(false);
        }



        // display the company safety logo to the menu bar
        //     => client logo to the menu bar.
        private void UpdateSystrayIconPath()
        {
            // A null path means there is no company logo, so the bundled icon is used; any other
            // value is read as a file path.
            var logoPath = NorsalorCore.GetCompanySmallLogoPath();
            if (logoPath == null)
            {
                useIconAsResource = true;
                iconPath = "DorreZoIcon32x32.png";
            }
            else
            {
                useIconAsResource = false;
                iconPath = logoPath;
            }
        }
        /// <summary>
        /// Redraws only when the flag actually changes. Passing !statusBarItem.Visible keeps a
        /// hidden icon hidden and a shown icon shown.
        /// </summary>
        public void SetConnectionTrouble(bool trouble)
        {
            if (trouble != connectionTrouble)
            {
                connectionTrouble = trouble;
                UpdateNotifIcon(!statusBarItem.Visible);
            }
        }

        /// <summary>
        /// display the app notifier icon to the system bar
        /// with a red point to get notification status (on connection trouble or not
        /// </summary>
        /// <param name="hide"></param>
        private void UpdateNotifIcon(bool hide)
        {
            // method UpdateNotifIcon() could be called in a non-main thread (listener thread)
            // => display app icon of an UI thread
            statusBarItem.BeginInvokeOnMainThread(() => {
                UpdateSystrayIconPath();
                Stream file_stream;
                if (useIconAsResource)
                    file_stream = Helper.StreamFromResource(iconPath);
                else
                    file_stream = Helper.StreamFromFile(iconPath);
                NSImage image = new NSImage();
                // file may have wrong file image format
                try
                {
                    image = NSImage.FromStream(file_stream);
                }
                catch (Exception e)
                {
                    log.LogWarning("[{0}] wrong image format, use default one, exception: [{1}]", iconPath, Util.SerializeException(e));
                }

                // If FromStream threw, image is still the empty NSImage created above, which is
                // not valid, so this also falls back to the bundled icon.
                if (!image.IsValid)
                    image = NSImage.FromStream(Helper.StreamFromResource("DorreZoIcon32x32.png"));
                image = Helper.ResizeNSImage(image, SIZE_ICON, SIZE_ICON);

                if (connectionTrouble)
                {
                    Stream red_file_stream = Helper.StreamFromResource("red_bullet.png");
                    NSImage red_bullet = Helper.ResizeNSImage(NSImage.FromStream(red_file_stream), SIZE_BUSY_ICON, SIZE_BUSY_ICON);

                    // The 8 x 8 dot is drawn onto the 18 x 18 icon at the offsets x = 18 - 8 = 10
                    // and y = 0.
                    int x = SIZE_ICON-SIZE_BUSY_ICON;
                    image = Helper.DrawImage(red_bullet, image, x, 0);
                    UpdateStatusBarItemIconFromNSImage(image);
                    red_file_stream.Dispose();
                }
                else
                    UpdateStatusBarItemIconFromNSImage(image);

                // The source stream is disposed only after the image has been built from it.
                if (file_stream != null)
                {
                    file_stream.Dispose();
                }


                // Menu item state is refreshed on every redraw, so the trouble item always follows
                // connectionTrouble.
                if (ConnectionTroubleMenuItem != null)
                    ConnectionTroubleMenuItem.Hidden = !connectionTrouble;

                // Alert History shows only once NorsalorCore reports an earlier connection.
                // HistoryAlertsMenuItem is used here without a null check, which is why
                // CreateContextMenu must run first.
                HistoryAlertsMenuItem.Hidden = !NorsalorCore.UserPreviouslyConnected();
                // Visibility is applied last, after the image and the menu are ready.
                statusBarItem.Visible = !hide;
            });
        }

        /// <summary>
        /// Sets the text shown next to the icon in the menu bar.
        /// </summary>
        public void SetText(string text)
        {
            statusBarItem.Title = text;
        }

        /// <summary>
        /// Show or hide the notifier icon.
        /// </summary>
        public void UpdateDisplay(bool hide)
        {
            UpdateNotifIcon(hide);
        }

        /// <summary>
        /// application menu
        /// </summary>
        private void CreateContextMenu()
        {
            // Builds the four items in display order. Connection trouble starts hidden until a
            // redraw shows it, and every item image is resized to the same 18 x 18 as the menu-bar
            // icon.
            statusBarMenu = new NSMenu();

            NSMenuItem menuItem;

            // add connection trouble to system menu bar
            menuItem = new NSMenuItem("  Connection trouble");
            menuItem.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("icon_alert_32x32.png")), SIZE_ICON, SIZE_ICON);
            menuItem.Activated += ConnectionTroubleMenuItem_Activated;
            statusBarMenu.AddItem(menuItem);
            this.ConnectionTroubleMenuItem = menuItem;
            this.ConnectionTroubleMenuItem.Hidden = true;

            // alert history
            menuItem = new NSMenuItem("  Alert History");
            menuItem.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("alerts_history_32-32.png")), SIZE_ICON, SIZE_ICON);
            menuItem.Activated += HistoryMenuItem_Activated;
            statusBarMenu.AddItem(menuItem);
            HistoryAlertsMenuItem = menuItem;


            menuItem = new NSMenuItem("  About");
            menuItem.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("about_32-32.png")), SIZE_ICON, SIZE_ICON);
            menuItem.Activated += AboutMenuItem_Activated;
            statusBarMenu.AddItem(menuItem);

            menuItem = new NSMenuItem("  Quit");
            menuItem.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("quit_32-32.png")), SIZE_ICON, SIZE_ICON);
            menuItem.Activated += QuitMenutItem_Activated;
            statusBarMenu.AddItem(menuItem);
        }

        private void UpdateStatusBarItemIconFromNSImage(NSImage image)
        {
            statusBarItem.Button.Image = image;
        }

        private void StatusBarItem_Activated(object sender, EventArgs e)
        {
            var ev = NSApplication.SharedApplication.CurrentEvent;
            //  only 1 action on mouse event => display menu elements
            switch(ev.Type)
            {
                // Only a left press opens the menu; the right-button events the button also sends
                // pass through the switch with no action.
                case NSEventType.LeftMouseDown:
                    statusBarItem.PopUpStatusItemMenu(statusBarMenu);
                    break;
            }
        }

        /// <summary>
        /// Each handler raises its event with null arguments and does nothing when no one has
        /// subscribed.
        /// </summary>
        private void QuitMenutItem_Activated(object sender, EventArgs e)
        {
            DisplayExitWindow?.Invoke(this, null);
        }
        private void OptionsMenuItem_Activated(object sender, EventArgs e)
        {
            DisplayOptionsWindow?.Invoke(this, null); //raise event
        }
        private void AboutMenuItem_Activated(object sender, EventArgs e)
        {
            DisplayAboutWindow?.Invoke(this, null);   //raise event
        }
        private void HistoryMenuItem_Activated(object sender, EventArgs e)
        {
            DisplayHistoryWindow?.Invoke(this, null); //raise event
        }

        private void ConnectionTroubleMenuItem_Activated(object sender, EventArgs e)
        {
            DisplayConnectionTroubleWindow?.Invoke(this, null); //raise event
        }

        /// <summary>
        /// Returns false when wrapping the bytes in a stream or NSImage.FromStream throws, for
        /// example on null input, where the MemoryStream constructor throws, and logs the error. It
        /// returns true whenever no exception occurs.
        /// </summary>
        public static bool IsValidImage(byte[] image)
        {
            try
            {
                Stream streamFile = new MemoryStream(image);
                NSImage nsImage = new NSImage();
                nsImage = NSImage.FromStream(streamFile);
            }
            catch (Exception e)
            {
                log.LogError("[wrong image format, exception: [{0}]", Util.SerializeException(e));
                return false;
            }
            return true;
        }

    }
}
