/*
 * Owns the status-bar icon and its menu. UpdateNotifIcon rebuilds the icon and menu on the main
 * thread from two inputs: the connectionTrouble flag, set by core login and logout events or by
 * SetConnectionTrouble, and a hide argument that decides visibility. The icon is the company logo
 * path from the core when one exists, otherwise an embedded default, resized and marked with a red
 * dot while there is trouble. Menu choices are re-raised as Display events for AppDelegate to
 * handle. IsValidImage is also handed to the core for checking image bytes.
 */
using System;
using AppKit;
using Norsalor.Common;
using NLog;
using Rainbow;

namespace RenraFen
{
	public class Systray
	{
		static readonly Logger log = LogConfigurator.GetLogger (typeof (Systray));

		public event EventHandler<EventArgs> DisplayExitWindow;
		public event EventHandler<EventArgs> DisplayAboutWindow;
		public event EventHandler<EventArgs> DisplayHistoryWindow;
		public event EventHandler<EventArgs> DisplayOptionsWindow;
		public event EventHandler<EventArgs> DisplayConnectionTroubleWindow;

		NSStatusItem statusBarItem;
		NSMenu statusBarMenu;

		NorsalorCore NorsalorCore = null;
		/// <summary>
		/// When true, iconPath names an embedded resource; when false, a file on disk.
		/// </summary>
		bool useIconAsResource = true;
		string iconPath = "NorsalorMobilitySafetyIcon32x32.png";
		bool connectionTrouble = false;

		/// <summary>
		/// Edge lengths passed to Helper.ResizeNSImage: the dot is 8 and the main icon 18.
		/// </summary>
		readonly int SIZE_BUSY_ICON = 8;
		readonly int SIZE_ICON = 18;

		private NSMenuItem ConnectionTroubleMenuItem = null;
		private NSMenuItem HistoryAlertsMenuItem = null;

		public Systray ()
		{
			NorsalorCore = NorsalorCore.Instance;
			NorsalorCore.NorsalorUserLoggued += NorsalorCore_NorsalorUserLoggued;
			NorsalorCore.NorsalorUserUnloggued += NorsalorCore_NorsalorUserUnloggued;
			NorsalorCore.DisplayLoginForm += NorsalorCore_DisplayLoginForm;

			// The core checks image bytes through this delegate.
			NorsalorCore.IsValidImage = new NorsalorCore.IsValidImageDelegate (IsValidImage);

			NSStatusBar bar = NSStatusBar.SystemStatusBar;
			statusBarItem = bar.CreateStatusItem (NSStatusItem.VariableLength);
			statusBarItem.HighlightMode = true;
			// Activated fires on left down, right down and right up, but the handler only acts on
			// left down.
			statusBarItem.Button.SendActionOn ((NSEventType)(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown | NSEventMask.RightMouseUp));
			statusBarItem.Button.Activated += StatusBarItem_Activated;

			CreateContextMenu ();
			SetText ("Norsalor Notifier");

			// The icon starts hidden and is shown once a core login or logout event calls
			// UpdateDisplay(false).
			UpdateNotifIcon (true);
		}

		void NorsalorCore_DisplayLoginForm (object sender, EventArgs e)
		{
			log.Debug ("[NorsalorCore_DisplayLoginForm]");
			// A login prompt hides the icon.
			UpdateDisplay (true);
		}

		void NorsalorCore_NorsalorUserUnloggued (object sender, EventArgs e)
		{
			log.Debug ("[NorsalorCore_NorsalorUserUnloggued]");
			// Logging out marks connection trouble and shows the icon with its red dot; logging in
			// clears the mark.
			connectionTrouble = true;
			UpdateDisplay (false);
		}

		void NorsalorCore_NorsalorUserLoggued (object sender, EventArgs e)
		{
			log.Debug ("[NorsalorCore_NorsalorUserLoggued]");
			connectionTrouble = false;
			UpdateDisplay (false);
		}

		void UpdateSystrayIconPath ()
		{
			string path = NorsalorCore.GetCompanySmallLogoPath ();
			// With no company logo from the core, the embedded default icon is used.
			if (path == null) {
				useIconAsResource = true;
				iconPath = "NorsalorMobilitySafetyIcon32x32.png";
			}
			else {
				useIconAsResource = false;
				iconPath = path;
			}
		}

		public void SetConnectionTrouble (bool trouble)
		{
			// An unchanged state returns without work; otherwise the icon is redrawn, and passing
			// !Visible keeps the current visibility.
			if (trouble == connectionTrouble)
				return;

			connectionTrouble = trouble;
			UpdateNotifIcon (!statusBarItem.Visible);
		}

		void UpdateNotifIcon (bool hide)
		{
			// The work is queued to the main thread, so callers return before the icon changes;
			// the logo path is read again on every update.
			statusBarItem.BeginInvokeOnMainThread (() =>
			{
				UpdateSystrayIconPath ();

				System.IO.Stream stream;
				if (useIconAsResource)
					stream = Helper.StreamFromResource (iconPath);
				else
					stream = Helper.StreamFromFile (iconPath);

				// load standard image and resized it
				var standardImage = new NSImage ();
				// If FromStream throws, the empty NSImage created above remains and is then tested
				// by IsValid.
				try {
					standardImage = NSImage.FromStream (stream);
				}
				catch (Exception e) {
					log.Warn ("[UpdateNotifIcon] [{0}] wrong image format, use default one, exception: [{1}]", iconPath, Util.SerializeException (e));
				}

				if (!standardImage.IsValid)
					standardImage = NSImage.FromStream (Helper.StreamFromResource ("NorsalorMobilitySafetyIcon32x32.png"));

				NSImage systrayIconImage = Helper.ResizeNSImage (standardImage, SIZE_ICON, SIZE_ICON);

				if (connectionTrouble) {
					// add a red dot
					System.IO.Stream stream2 = Helper.StreamFromResource ("red_bullet.png");
					NSImage image = Helper.ResizeNSImage (NSImage.FromStream (stream2), SIZE_BUSY_ICON, SIZE_BUSY_ICON);
					// Worked numbers: the 8-unit dot is drawn at y = 18 - 8 = 10 on the 18-unit
					// icon.
					int y = SIZE_ICON - SIZE_BUSY_ICON;
					systrayIconImage = Helper.DrawImage (image, systrayIconImage, y, 0);

					UpdateStatusBarItemIconFromNSImage (systrayIconImage);
					stream2.Dispose ();
				}
				else {
					UpdateStatusBarItemIconFromNSImage (systrayIconImage);
				}
				stream.Dispose ();

				// Connection trouble is shown only while trouble is set, and Alert History only if
				// the core reports an earlier connection.
				if (ConnectionTroubleMenuItem != null)
					ConnectionTroubleMenuItem.Hidden = !connectionTrouble;
				HistoryAlertsMenuItem.Hidden = !NorsalorCore.UserPreviouslyConnected ();

				statusBarItem.Visible = !hide;
			});
		}

		public void SetText (string text)
		{
			statusBarItem.Title = text;
		}

		public void UpdateDisplay (bool hide)
		{
			UpdateNotifIcon (hide);
		}

		void CreateContextMenu ()
		{
			statusBarMenu = new NSMenu ();

			// Connection trouble
			NSMenuItem item = new NSMenuItem ("  Connection trouble");
			item.Image = Helper.ResizeNSImage (NSImage.FromStream (Helper.StreamFromResource ("icon_alert_32x32.png")), SIZE_ICON, SIZE_ICON);
			item.Activated += ConnectionTroubleMenuItem_Activated;
			statusBarMenu.AddItem (item);
			ConnectionTroubleMenuItem = item;
			// Hidden until UpdateNotifIcon sees connection trouble.
			ConnectionTroubleMenuItem.Hidden = true;

			// History
			item = new NSMenuItem ("  Alert History");
			item.Image = Helper.ResizeNSImage (NSImage.FromStream (Helper.StreamFromResource ("alerts_history_32-32.png")), SIZE_ICON, SIZE_ICON);
			item.Activated += HistoryMenuItem_Activated;
			statusBarMenu.AddItem (item);
			HistoryAlertsMenuItem = item;

			// About
			item = new NSMenuItem ("  About");
			item.Image = Helper.ResizeNSImage (NSImage.FromStream (Helper.StreamFromResource ("about_32-32.png")), SIZE_ICON, SIZE_ICON);
			item.Activated += AboutMenuItem_Activated;
			statusBarMenu.AddItem (item);

			// Quit
			item = new NSMenuItem ("  Quit");
			item.Image = Helper.ResizeNSImage (NSImage.FromStream (Helper.StreamFromResource ("quit_32-32.png")), SIZE_ICON, SIZE_ICON);
			item.Activated += QuitMenutItem_Activated;
			statusBarMenu.AddItem (item);
		}

		void UpdateStatusBarItemIconFromNSImage (NSImage image)
		{
			statusBarItem.Button.Image = image;
		}

		void StatusBarItem_Activated (object sender, EventArgs e)
		{
			NSEvent eventRightClick = NSApplication.SharedApplication.CurrentEvent;
			// Right clicks pass through without opening the menu; only left mouse down pops it up.
			if (eventRightClick.Type != NSEventType.LeftMouseDown)
				return;
			statusBarItem.PopUpStatusItemMenu (statusBarMenu);
		}

		void QuitMenutItem_Activated (object sender, EventArgs e)
		{
			// Quit opens the exit window through AppDelegate rather than terminating directly.
			DisplayExitWindow?.Invoke (this, null);
		}

		void OptionsMenuItem_Activated (object sender, EventArgs e)
		{
			DisplayOptionsWindow?.Invoke (this, null);
		}

		void AboutMenuItem_Activated (object sender, EventArgs e)
		{
			DisplayAboutWindow?.Invoke (this, null);
		}

		void HistoryMenuItem_Activated (object sender, EventArgs e)
		{
			DisplayHistoryWindow?.Invoke (this, null);
		}

		void ConnectionTroubleMenuItem_Activated (object sender, EventArgs e)
		{
			DisplayConnectionTroubleWindow?.Invoke (this, null);
		}

		/// <summary>
		/// Returns false only when NSImage.FromStream throws; the image it returns is not
		/// inspected, so any bytes that load without an exception count as valid.
		/// </summary>
		public static bool IsValidImage (byte[] image)
		{
			try {
				System.IO.Stream stream = new System.IO.MemoryStream (image);
				NSImage standardImage = new NSImage ();
				standardImage = NSImage.FromStream (stream);
			}
			catch (Exception e) {
				log.Error ("[IsValidImage] wrong image format, exception: [{0}]", Util.SerializeException (e));
				return false;
			}

			return true;
		}
	}
}
