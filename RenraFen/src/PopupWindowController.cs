/*
 * A warning window that hides itself after a delay. The constructor builds the window with a
 * warning-coloured title, adds a bold warning label and a detail label, and starts a one-shot
 * timer. When the timer fires after PopupTime milliseconds (5000 by default), the window is
 * ordered out on the main thread. Closing the window stops the timer. Setting PopupTime restarts
 * the countdown with the new interval. A click on the detail label opens the application folder in
 * Finder.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using Norsalor.Common;
using Norsalor.Common.Model;
using Rainbow;
using Microsoft.Extensions.Logging;
using System.Timers;

namespace RenraFen {
    [Foundation.Register ("PopupWindowController")]
	public class PopupWindowController : NSWindowController {
        private static readonly ILogger log = LogFactory.CreateLogger<PopupWindowController>();

		/// <summary>
		/// The delay is in milliseconds, so the popup hides after 5 seconds unless PopupTime
		/// changes it.
		/// </summary>
		private static readonly int DEFAULT_POPUP_TIME = 5000;
		private static readonly int WARN_MARGIN_HEIGHT = 40;
		private static readonly int WARN_MARGIN_LEFT = 100;
		private static readonly int WARN_HEIGHT = 200;

		private static readonly int DETAIL_MARGIN_HEIGHT = 10;
		private static readonly int DETAIL_HEIGHT = 100;

		// Our window holding all the UI elements
		private TemplateWindow templateWindow;

		// Window display time
		private int CurPopupTime = DEFAULT_POPUP_TIME;

		// Display timer function
		private System.Timers.Timer TimerWindowDisplay;

		private NSTextField warnLabel;
		private NSTextField detailLabel;

        #region Constructors

        public PopupWindowController (IntPtr handle) : base (handle) { }

		[Foundation.Export ("initWithCoder:")]
		public PopupWindowController (NSCoder coder) : base (coder) { }

		/// <summary>
		/// The popup display window
		/// </summary>
		public PopupWindowController () : base ("PopupWindow") {
			// Our window's style
			NSWindowStyle window_style = NSWindowStyle.Titled
										| NSWindowStyle.Closable
										| NSWindowStyle.DocModal;

			// Our window's default dimensions
			CGRect window_rectangle = new CGRect (0, 0, 1000, 550);

			// Create window
			templateWindow = new TemplateWindow ("", false, window_rectangle, window_style,
										  NSBackingStore.Buffered, false);

			// Title text
			templateWindow.SetWindowTitle("Warning!", TemplateWindow.BTN_WARN_BACKGROUND, true);

			// Add UI elements to window content view
			AddFormElements();

			// Window must exist before we can use it
			base.Window = templateWindow;
			Window.AwakeFromNib ();

			// On user closing the window
			Window.WillClose += Window_WillClose;

			// Timer
			StartTimerWindowDisplay();
		}

        #endregion
		
		private void AddFormElements () {
			int w, h, x, y;

			// Information label
			w = ((int)templateWindow.Frame.Width - (int)(WARN_MARGIN_LEFT + WARN_MARGIN_LEFT));
			h = WARN_HEIGHT;

			x = templateWindow.MARGIN_LEFT + WARN_MARGIN_LEFT;
			y = (int)(templateWindow.ColorBreak.Frame.Top - (h + WARN_MARGIN_HEIGHT));
			warnLabel = new NSTextField(new CGRect(x, y, w, h)) {
				BackgroundColor = NSColor.Clear
			};
			warnLabel.Font = TemplateWindow.TEXT_FONT_BOLD_MEDIUM;
			warnLabel.TextColor = Helper.NSColorFromHexString (TemplateWindow.BTN_WARN_BACKGROUND);
			warnLabel.Editable = false;
			warnLabel.Bezeled = false;
			warnLabel.Alignment = NSTextAlignment.Center;
			// This is the default text; SetWarningMessage replaces it.
			warnLabel.StringValue = "Norsalor Notifier cannot start.\r\nThe same application is running for a different user.\r\nPlease stop it and try again.";
			warnLabel.UsesSingleLineMode = false;
			warnLabel.Cell.Wraps = true;
			warnLabel.Cell.Scrollable = false;

			templateWindow.ContentView.AddSubview (warnLabel);

			// Array our controls based on positioning of the above label
			h = DETAIL_HEIGHT;

			// The detail label sits 110 below the warning label and has the same x and width. In
			// the example above, its y is 210 - 110 = 100.
			y = y - (h + DETAIL_MARGIN_HEIGHT);

			// Information label
			detailLabel = new NSTextField(new CGRect(x, y, w, h)) {
				BackgroundColor = NSColor.Clear
			};
			detailLabel.Font = TemplateWindow.ANSWER_FONT;
			detailLabel.TextColor = Helper.NSColorFromHexString (TemplateWindow.BTN_NORMAL_BACKGROUND);
			detailLabel.Editable = false;
			detailLabel.Bezeled = false;
			detailLabel.Alignment = NSTextAlignment.Center;
			detailLabel.StringValue = "";
			detailLabel.UsesSingleLineMode = false;
			// MouseUp matches this exact Tag to detect a click on this label. Changing one value
			// means changing the other.
			detailLabel.Tag = 1234;
			detailLabel.Identifier = "detailLabel";
			detailLabel.Cell.Wraps = true;
			detailLabel.Cell.Scrollable = false;

			templateWindow.ContentView.AddSubview (detailLabel);
		}

		// Called when user wants to close the window
		void Window_WillClose (object sender, EventArgs e) {
			log.LogDebug("");

            // Stop the timer so it does not fire again
            if (TimerWindowDisplay != null)
            {
                TimerWindowDisplay.Stop();
            }

			Window.OrderOut (this);
		}

		public override void AwakeFromNib () {
			base.AwakeFromNib ();
		}

		public override void WindowDidLoad () {
			// Setting Interval before Start restarts any countdown already running. A second start
			// here therefore resets the delay rather than adding a second timer.
			StartTimerWindowDisplay();
		}

		private void StartTimerWindowDisplay () {
			log.LogDebug("");

			// The timer is created once and reused, so its Elapsed handler is attached only once.
			if (TimerWindowDisplay == null) {
				TimerWindowDisplay = new System.Timers.Timer();
				// With AutoReset false, the timer fires once per Start.
				TimerWindowDisplay.AutoReset = false;
				TimerWindowDisplay.Elapsed += new ElapsedEventHandler(TimerWindowDisplay_Tick);
			}

			TimerWindowDisplay.Interval = CurPopupTime;
			TimerWindowDisplay.Start();
		}

		private void TimerWindowDisplay_Tick (object sender, ElapsedEventArgs e) {
			log.LogDebug("");

			// Hide the popup on the main thread
			BeginInvokeOnMainThread(() => {
				Window.OrderOut(this);
			});
		}

		//strongly typed window accessor
		public new TemplateWindow Window {
			get {
				return (TemplateWindow)base.Window;
			}
		}

		public int PopupTime {
			get {
				return CurPopupTime;
			}
			set {
				CurPopupTime = value;
				// The new interval restarts the countdown from now. For example, setting 10000
				// three seconds after display hides the window 13 seconds after it first appeared.
				StartTimerWindowDisplay();
			}
		}

		public void SetWarningMessage(String mess) {
			warnLabel.StringValue = mess;
		}

		public void SetWarningDetail(String mess) {
			detailLabel.StringValue = mess;
		}

		public override void MouseUp (NSEvent theEvent)
		{
			CGPoint locationInWindow = theEvent.LocationInWindow;
			var view = Window.ContentView.HitTest(locationInWindow);
			// Only a click that lands on the detail label opens the folder. The event is always
			// passed on to the base class afterwards.
			if (view.Tag == 1234) {
				NSString str_log_folder = (NSString)NorsalorCore.Instance.GetApplicationFolderPath();

				NSWorkspace.SharedWorkspace.OpenFile (str_log_folder, "finder");
			}

			base.MouseUp (theEvent);
		}
	}
}
