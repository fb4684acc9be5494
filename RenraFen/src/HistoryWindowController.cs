/*
 * Shows a window that lists recent alerts as an HTML table inside a web view. The constructor
 * reads an HTML template from an embedded resource once, then builds the window, its Close button
 * and the web view, and wires up both ways of closing. Each DisplayWindow call rebuilds the table
 * from the shared history model, puts it in place of the placeholder tag in the template, and
 * loads the result on the main thread. Closing only orders the window out, so the same controller
 * and window are shown again on the next display.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using AppKit;
using CoreGraphics;
using Norsalor.Common;
using Norsalor.Common.Model;

namespace RenraFen {
	[Foundation.Register("HistoryWindowController")]
	public class HistoryWindowController : NSWindowController {
		// HTML resource
		private readonly string HTML_RESOURCE = "AlertsHistory.html";
		/// <summary>
		/// The template must contain this exact placeholder. CreateHistoryInHTML replaces every
		/// occurrence of it. If the tag is absent, string.Replace returns the template unchanged
		/// and no history appears.
		/// </summary>
		private readonly string HTML_TAG = "<alertshistory/>";
		private readonly string TEXT_NO_HISTORY = "There are no recent alerts.";
		private readonly string HISTORY_CONTENT_HEADER = "<table><tr><th>Date</th><th>Alert</th><th>Expired / Closed</th></tr>";
		private readonly string HISTORY_CONTENT_FOOTER = "</table>";

		// Our window holding all the UI elements
		private TemplateWindow templateWindow;

		// HTML element
		private WebKit.WKWebView FrameHTML;

		// HTML resource content
		private readonly string HtmlResourceContent;

		// Sound played when window is displayed while alert window is being displayed
		NSSound soundWarnModalDisplay;

		/// <summary>
		/// This reference is taken once, in the constructor. Its Alerts collection is read again on
		/// every DisplayWindow call, so alerts added to this model appear on the next display.
		/// </summary>
		public HistoryModel Model { get; private set; }

		#region Constructors

		public HistoryWindowController (IntPtr handle) : base (handle) { }

		[Foundation.Export ("initWithCoder:")]
		public HistoryWindowController (Foundation.NSCoder coder) : base (coder) { }

		public HistoryWindowController () : base("HistoryWindow") {
			soundWarnModalDisplay = NSSound.FromName("Blow");

			// Get model
			Model = NorsalorCore.Instance.GetHistoryModel();

			// Get HTML template
			Stream html_stream = Helper.StreamFromResource (HTML_RESOURCE);
			// The template text is cached here because CreateHistoryInHTML starts from it on every
			// display.
			using (StreamReader stream_reader = new StreamReader (html_stream)) {
				HtmlResourceContent = stream_reader.ReadToEnd ();
			}
			html_stream.Dispose ();

			// Our window's style
			NSWindowStyle window_style = NSWindowStyle.Titled
										| NSWindowStyle.Closable
										| NSWindowStyle.DocModal;

			// Our window's default dimensions
			CGRect window_rectangle = new CGRect (0, 0, 1000, 650);

			// Create window
			templateWindow = new TemplateWindow ("", false, window_rectangle, window_style,
						NSBackingStore.Buffered, false);

			// Title text
			templateWindow.SetWindowTitle("Alert History", TemplateWindow.BTN_NORMAL_BACKGROUND, true);

			// Create close button
			templateWindow.AddButtonConfiguration("Close", false);

			// Set events
			templateWindow.ConfirmButtonActivated += ExitWindow_ConfirmButtonActivated;

			// Add UI elements to window content view
			AddFormElements();

			// Window must exist before we can use it
			base.Window = templateWindow;
			// The Window accessor casts base.Window, so it can only be used after the assignment
			// above.
			Window.AwakeFromNib ();

			// On user closing the window
			Window.WillClose += Window_WillClose;
		}

		#endregion

		/// <summary>
		/// The popup display window
		/// </summary>
		public void DisplayWindow () {
			// WKWebView and window calls must run on the main thread, and callers of DisplayWindow
			// may be on any thread. The HTML is therefore built and loaded inside this block.
			BeginInvokeOnMainThread(() => {
				string str = CreateHistoryInHTML();
				FrameHTML.LoadHtmlString(str, null);

				// ModalWindow is null only when no modal session is running. Only then is the app
				// activated and the window brought forward. Otherwise the window order is left as
				// it is and only the sound plays.
				if (NSApplication.SharedApplication.ModalWindow == null) {
					// The user is in another app, bring our 'window' to foreground,
					// position it in the center of the screen, then make it the key window, so we can use keyboard with it
					// <left control> + <Ctrl key> combination, to position the cursor in the UI, or select element
					// <left control> + <Alt key + shift key>, then <u> = mouse up, <d> = mouse down, and <<- -> = direction mouse left-right,
					// <space> = click
					// For more info, Voice Over, which is a screen reader.
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					Window.Center ();
					Window.MakeKeyAndOrderFront(this);
				} else {
					// If the user is using system modal windows, seems we are obligated to display our window on top of the
					// alert one, we create a sound alert so the screen reader, spell the content of the window, as it is presented on top of the alert
					// and display the window down below, it does not steal the focus from the alert window if displayed in this way

					// Play sound
					soundWarnModalDisplay.Play();
				}
			});
		}

		/// <summary>
		/// Create the HTML elements from our model
		/// </summary>
		/// <returns>The history in HTML.</returns>
		private string CreateHistoryInHTML() {
			string str = HtmlResourceContent;

			string str_history;
			// An empty list replaces the placeholder with plain text and no table.
			if (Model.Alerts.Count == 0) {
				str_history = TEXT_NO_HISTORY;	
			} else {
				str_history = HISTORY_CONTENT_HEADER;
				foreach (AlertModel alert in Model.Alerts) {
					string expired;
					// DateTime.MinValue marks an alert that has not been closed. That cell gets a
					// non-breaking space, so the row keeps its third cell.
					if (alert.ClosedDate != DateTime.MinValue) {
						DateTime temp = alert.ClosedDate;
						// ToLocalTime treats a value of Utc or Unspecified kind as UTC. For
						// example, 14:30 UTC on a machine at UTC+2 is shown as 16:30.
						temp = temp.ToLocalTime();
						expired = temp.ToString("f", CultureInfo.InvariantCulture);
					} else
						expired = "&nbsp;";
					// Only the title is HTML-encoded. The date strings come from a fixed "f"
					// pattern in the invariant culture, so they do not change with the user's
					// locale.
					str_history += $"<tr><td>{alert.Sent.ToLocalTime().ToString("f", CultureInfo.InvariantCulture)}</td><td>{WebUtility.HtmlEncode(alert.AlertTitle)}</td><td>{expired}";
				}
				str_history += HISTORY_CONTENT_FOOTER;
			}

			// Strings are immutable, so HtmlResourceContent stays untouched and each display
			// starts again from the clean template.
			str = str.Replace(HTML_TAG, str_history);

			return str;
		}

		/// <summary>
		/// Add the elements to the window content view
		/// </summary>
		private void AddFormElements () {
			int div = 10;
			int margin_left = 0;
			int w, h, x, y;

			// HTML element
			w = ((int)templateWindow.Frame.Width - (int)(margin_left + margin_left));
			// The web view fills the whole width (margin 0). Its height runs from the confirm
			// button's Bottom up to 10 below ColorBreak's Top. For example, with ColorBreak.Top
			// 560 and ConfirmButton.Bottom 80, h is 470.
			h = (int)(templateWindow.ColorBreak.Frame.Top - templateWindow.ConfirmButton.Frame.Bottom - div);

			x = margin_left;
			// Substituting h gives y equal to ConfirmButton.Frame.Bottom. In the example above, y
			// = 560 - 480 = 80.
			y = (int)(templateWindow.ColorBreak.Frame.Top - (h + div));
			FrameHTML = new WebKit.WKWebView(new CGRect(x, y, w, h), new WebKit.WKWebViewConfiguration());

			templateWindow.ContentView.AddSubview (FrameHTML);
		}

		// Called when user wants to close the window
		void Window_WillClose (object sender, EventArgs e) {
			// Hiding the window rather than disposing of it lets DisplayWindow show the same
			// window again.
			Window.OrderOut (this);
		}

		// Called when user wants to close the window
		void ExitWindow_ConfirmButtonActivated (object sender, EventArgs e) {
			Window.OrderOut (this);
		}

		public override void AwakeFromNib () {
			base.AwakeFromNib ();
		}

		//strongly typed window accessor
		public new TemplateWindow Window {
			get {
				// The cast throws InvalidCastException if base.Window holds anything other than a
				// TemplateWindow.
				return (TemplateWindow)base.Window;
			}
		}
	}
}
