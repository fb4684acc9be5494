/*
 * Builds a fixed-size about window on a TemplateWindow. It stacks intro, version, download-status
 * and licence labels below the window's ColorBreak and lines three logos up along the bottom
 * margin. The parameterless constructor creates the labels in AddFormElements before handing the
 * window to the controller, because SetVersion and the update-download event change them later.
 * Both of those later updates are queued onto the main thread. Closing through the title bar or
 * the template's confirm button only orders the window out, so the same controller and views serve
 * every later showing.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using Norsalor.Common;

namespace RenraFen
{
	[Register("AboutWindowController")]
	public class AboutWindowController : NSWindowController
	{
		/// <summary>
		/// Window built in code; it replaces the nib window and is read back through the Window
		/// property below.
		/// </summary>
		private TemplateWindow templateWindow;
		private readonly string VERSION_LABEL = "Beacon Desktop Notifier version: ";
		/// <summary>
		/// Kept as fields because SetVersion and the download-status handler change them after
		/// construction.
		/// </summary>
		private NSTextField versionFieldLabel;
		private NSTextField downloadFieldLabel;
		/// <summary>
		/// True only while the updater reports IN_PROGRESS; written by the status handler before its
		/// queued label update reads it.
		/// </summary>
		private bool dwlInProgress;

		public AboutWindowController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public AboutWindowController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Views are added to templateWindow before it becomes the controller's window.
		/// AwakeFromNib is called by hand because no nib loads this window.
		/// </summary>
		public AboutWindowController() : base("AboutWindow")
		{
			NSWindowStyle xStyle = NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Titled;
			// Fixed 1100 x 550 size at origin zero; unlike the alert window, no screen clamping is
			// done.
			var rect = new CGRect(0, 0, 1100, 550);

			templateWindow = new TemplateWindow("", false, rect, xStyle, NSBackingStore.Buffered, false);
			templateWindow.SetWindowTitle("Beacon Notifier", TemplateWindow.BTN_NORMAL_BACKGROUND, true);

			// A single Close button; its activation arrives as ConfirmButtonActivated, which just
			// hides the window.
			templateWindow.AddButtonConfiguration("Close", false, false, "Cancel");
			
			templateWindow.ConfirmButtonActivated += TemplateWindow_ConfirmButtonActivated;
			AddFormElements();

			base.Window = templateWindow;
			Window.AwakeFromNib();
			Window.WillClose += Window_WillClose;
			NorsalorUpdate.Instance.DownloadStatusChanged += NorsalorUpdate_DownloadStatusChanged;
		}

		/// <summary>
		/// The event carries no status, so the updater is queried. The flag is true only for
		/// IN_PROGRESS and is applied to the label's Hidden property on the main thread, because
		/// AppKit views must be changed there.
		/// </summary>
		private void NorsalorUpdate_DownloadStatusChanged(object sender, EventArgs e)
		{
			var status = NorsalorUpdate.Instance.GetDownloadStatus();
			dwlInProgress = status switch
			{
				NorsalorUpdate.DownloadStatus.IN_PROGRESS => true,
				_ => false,
			};
			BeginInvokeOnMainThread(() =>
			{
				downloadFieldLabel.Hidden = !dwlInProgress;
			});
		}

		/// <summary>
		/// Can be called from any thread; the label already exists from construction, so only the
		/// text change is queued. A version "x" shows as the prefix followed by x.
		/// </summary>
		public void SetVersion(string version)
		{
			BeginInvokeOnMainThread(() =>
			{
				versionFieldLabel.StringValue = VERSION_LABEL + "" + version;
			});
		}

		/// <summary>
		/// Each label's Y is taken from the frame of the element above it, so reordering the blocks
		/// moves everything below. All labels share x = MARGIN_LEFT + 40 and width = window width -
		/// 80, which is 1020 for this window.
		/// </summary>
		private void AddFormElements()
		{
			int deltaSpace = 10;
			int sideDelta = 40;
			int xPosition, yPosition;
			int w = (int)(templateWindow.Frame.Width - sideDelta - sideDelta);
			int h = 80;

			xPosition = templateWindow.MARGIN_LEFT + sideDelta;
			// The intro's Y is the ColorBreak's Top value minus 90: its 80-point height plus a
			// 10-point gap.
			yPosition = (int)(templateWindow.ColorBreak.Frame.Top - (h + deltaSpace));

			var introText = new NSTextField(new CGRect(xPosition, yPosition, w, h))
			{
				BackgroundColor = NSColor.Clear,
				Font = TemplateWindow.TEXT_FONT,
				TextColor = NSColor.Black,
				Editable = false,
				Bezeled = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
				StringValue = "This application is used to display notifications and communications on your" + "\r\n" + "computer.",
				UsesSingleLineMode = false
			};
			// Wrapping without scrolling lets the two-line intro fill its 80-point box.
			introText.Cell.Wraps = true;
			introText.Cell.Scrollable = false;
			templateWindow.ContentView.AddSubview(introText);

			w = (int)(templateWindow.Frame.Width - sideDelta - sideDelta);
			h = 35;

			xPosition = templateWindow.MARGIN_LEFT + sideDelta;
			// Gap of 30 (deltaSpace * 3) plus the 35-point height, so version Y = intro Top - 65.
			yPosition = (int)(introText.Frame.Top - (h + deltaSpace*3));

			versionFieldLabel = new NSTextField(new CGRect(xPosition, yPosition, w, h))
			{
				BackgroundColor = NSColor.Clear,
				Font = TemplateWindow.TEXT_FONT,
				TextColor = NSColor.Black,
				Editable = false,
				Bezeled = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
				UsesSingleLineMode = false
			};
			versionFieldLabel.Cell.Wraps = true;
			versionFieldLabel.Cell.Scrollable = false;
			templateWindow.ContentView.AddSubview(versionFieldLabel);

			w = (int)(templateWindow.Frame.Width - sideDelta - sideDelta);
			h = 35;

			xPosition = templateWindow.MARGIN_LEFT + sideDelta;
			// No extra gap: the download notice sits directly against the version line, and the
			// licence line is placed against it the same way.
			yPosition = (int)(versionFieldLabel.Frame.Top - h);

			downloadFieldLabel = new NSTextField(new CGRect(xPosition, yPosition, w, h))
			{
				BackgroundColor = NSColor.Clear,
				Font = TemplateWindow.TEXT_FONT,
				TextColor = Helper.NSColorFromHexString(TemplateWindow.BTN_WARN_BACKGROUND),
				Editable = false,
				Bezeled = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
				StringValue = "New version available: download in progress ...",
				UsesSingleLineMode = false
			};
			downloadFieldLabel.Cell.Wraps = true;
			downloadFieldLabel.Cell.Scrollable = false;
			// Starts hidden; only the download-status handler changes its visibility.
			downloadFieldLabel.Hidden = true;
			templateWindow.ContentView.AddSubview(downloadFieldLabel);

			w = (int)(templateWindow.Frame.Width - sideDelta - sideDelta);
			h = 35;

			xPosition = templateWindow.MARGIN_LEFT + sideDelta;
			yPosition = (int)(downloadFieldLabel.Frame.Top - h);

			var licenceText = new NSTextField(new CGRect(xPosition, yPosition, w, h))
			{
				BackgroundColor = NSColor.Clear,
				Font = TemplateWindow.TEXT_FONT,
				TextColor = NSColor.Black,
				Editable = false,
				Bezeled = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
				StringValue = "Licence and Copyrights @2020",
				UsesSingleLineMode = false
			};
			licenceText.Cell.Wraps = true;
			licenceText.Cell.Scrollable = false;
			templateWindow.ContentView.AddSubview(licenceText);

			w = 73;
			h = 85;

			// Logos run left to right on the bottom margin with 40 points between them: x = 45,
			// then 45 + 73 + 40 = 158, then 158 + 222 + 40 = 420.
			xPosition = 45;
			yPosition = templateWindow.MARGIN_BOTTOM;

			var logo = new NSImageView(new CGRect(xPosition, yPosition, w, h));
			logo.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("RainbowLogo.png")), w, h);
			templateWindow.ContentView.AddSubview(logo);

			w = 222;
			h = 85;

			xPosition = (int)(logo.Frame.Left + logo.Frame.Width + sideDelta);
			yPosition = templateWindow.MARGIN_BOTTOM;

			var logo2 = new NSImageView(new CGRect(xPosition, yPosition, w, h));
			logo2.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("ALELogo.png")), w, h);
			templateWindow.ContentView.AddSubview(logo2);

			w = 64;
			h = 64;

			xPosition = (int)(logo2.Frame.Left + logo2.Frame.Width + sideDelta);
			// Raised 10 points so the 64-point icon sits about centred against the 85-point logos
			// ((85 - 64) / 2 ≈ 10).
			yPosition = templateWindow.MARGIN_BOTTOM + 10;

			var logo3 = new NSImageView(new CGRect(xPosition, yPosition, w, h));
			logo3.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("DorreZoIcon64x64.png")), w, h);
			templateWindow.ContentView.AddSubview(logo3);
		}

		private void TemplateWindow_ConfirmButtonActivated(object sender, EventArgs e)
		{
			Window.OrderOut(this);
		}

		/// <summary>
		/// Only hides the window; the controller and its labels stay alive for the next showing.
		/// </summary>
		private void Window_WillClose(object sender, EventArgs e)
		{
			//Hide window
			Window.OrderOut(this);
		}

		#region Properties

		/// <summary>
		/// Typed view of the base window; the cast holds because the parameterless constructor
		/// assigns a TemplateWindow.
		/// </summary>
		public new TemplateWindow Window
		{
			get { return (TemplateWindow)base.Window; }
		}

		#endregion


		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
