/*
 * A form where the user types the activation key. The constructor builds the window and adds an
 * information label, a key label, a text field on a shaded background, an error label and a hidden
 * spinner. Pressing Enter in the field and pressing Confirm both go to SubmitForm. SubmitForm
 * ignores an empty key, otherwise puts the form into a waiting state and passes the key to the
 * shared core after one second. UpdateErrorMessage reads the core's error text and ends the
 * waiting state; it is the only path here that enables the form again. Closing the window
 * terminates the application.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using Norsalor.Common;
using Norsalor.Common.Model;
using Rainbow;
using Microsoft.Extensions.Logging;

namespace RenraFen {
    [Foundation.Register ("LoginWindowController")]
	public class LoginWindowController : NSWindowController {
        private static readonly ILogger log = LogFactory.CreateLogger<LoginWindowController>();

		// Our window holding all the UI elements
		private TemplateWindow templateWindow;

		// User activation key entry field
		private EditNSTextField activationKey;

		// Error message for when saving the activation key fails
		private NSTextField errorMessage;

		// Progress indicator for when waiting on Norsalor to check the activation key (one second delay)
		private NSProgressIndicator progressIndicator;

		// Reference to our model in Common
		private LoginModel loginModel;

        #region Constructors

        public LoginWindowController (IntPtr handle) : base (handle) { }

		[Foundation.Export ("initWithCoder:")]
		public LoginWindowController (NSCoder coder) : base (coder) { }

		/// <summary>
		/// The form that allows the user to manually enter their activation key.
		/// </summary>
		public LoginWindowController () : base ("LoginWindow") {
			log.LogDebug("");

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
			templateWindow.SetWindowTitle("Norsalor Notifier", TemplateWindow.BTN_NORMAL_BACKGROUND, true);

			// Create login button
			templateWindow.AddButtonConfiguration("Confirm", false);

			// Set events
			templateWindow.ConfirmButtonActivated += LoginWindow_ConfirmButtonActivated;

			// Add UI elements to window content view
			AddFormElments();

			// Window must exist before we can use it
			base.Window = templateWindow;
			// The Window accessor casts base.Window, so it is usable only after the assignment
			// above.
			Window.AwakeFromNib ();

			// On user closing the window
			Window.WillClose += Window_WillClose;

			// Model
			loginModel = new LoginModel();
			// Waiting starts false, so the first submit passes the guard in SubmitForm.
			loginModel.Waiting = false;
        }

        #endregion
		
		/// <summary>
		/// Each control is placed below the one before it, using y = previous.Top - (h + div). For
		/// example, with ColorBreak.Top 450, the information label gets y 360, the key label 360 -
		/// 50 = 310, and the text field 310 - 50 = 260.
		/// </summary>
		private void AddFormElments() {
			int div = 10;
			int margin_left = 40;
			int w, h, x, y;

			// Information label
			w = ((int)templateWindow.Frame.Width - (int)(margin_left + margin_left));
			h = 80;

			x = templateWindow.MARGIN_LEFT + margin_left;
			y = (int)(templateWindow.ColorBreak.Frame.Top - (h + div));
			NSTextField information_label = new NSTextField(new CGRect(x, y, w, h)) {
				BackgroundColor = NSColor.Clear
			};
			information_label.Font = TemplateWindow.TEXT_FONT;
			information_label.TextColor = NSColor.Black;
			information_label.Editable = false;
			information_label.Bezeled = false;
			information_label.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
			// The leading line break moves the visible text one line down inside the label.
			information_label.StringValue = "\r\nPlease enter your organizations Activation Key for Norsalor Notifier.";
			information_label.UsesSingleLineMode = false;
			information_label.Cell.Wraps = true;
			information_label.Cell.Scrollable = false;

			templateWindow.ContentView.AddSubview (information_label);

			// Array our controls based on positioning of the above label
			w = (int)information_label.Frame.Width;
			h = 40;

			x = (int)information_label.Frame.Left;
			y = (int)(information_label.Frame.Top - (h + div));

			// Activation key label
			NSTextField activation_key_label = new NSTextField(new CGRect(x, y, w, h)) {
				BackgroundColor = NSColor.Clear
			};
			activation_key_label.Font = TemplateWindow.TEXT_FONT_BOLD;
			activation_key_label.TextColor = Helper.NSColorFromHexString(TemplateWindow.BTN_NORMAL_BACKGROUND);
			activation_key_label.Editable = false;
			activation_key_label.Bezeled = false;
			activation_key_label.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
			activation_key_label.StringValue = "Activation Key:";

			templateWindow.ContentView.AddSubview (activation_key_label);

			// Array our controls based on positioning of the above label
			int text_x_padding = 15;
			w = 580;
			h = 40;

			// The entry field is inset 15 points from the key label's left edge. The background
			// view below it extends 15 points past the field on every side.
			x = (int)activation_key_label.Frame.Left + text_x_padding;
			y = (int)(activation_key_label.Frame.Top - (h + div));

			// Text field background
			NSImageView textField_background = new NSImageView (new CGRect (x - text_x_padding, y - text_x_padding, 
				w + (text_x_padding + text_x_padding), h + (text_x_padding + text_x_padding)));
			// The image is drawn at the view's own size, so it fills the view exactly.
			textField_background.Image = Helper.DrawRectangle (w + (text_x_padding + text_x_padding),
				h + (text_x_padding + text_x_padding), "#EEEFF3");

			templateWindow.ContentView.AddSubview (textField_background);

			// Text entry where activation key is entered
			activationKey = new EditNSTextField(new CGRect(x, y, w, h)) {
				Highlighted = false,
				BackgroundColor = NSColor.Clear
			};
			activationKey.Font = TemplateWindow.TEXT_FONT;
			activationKey.TextColor = NSColor.Black;
			activationKey.Editable = true;
			activationKey.Bezeled = false;
			activationKey.FocusRingType = NSFocusRingType.None;
			// The layer must exist before the BorderWidth assignment below. Without WantsLayer,
			// Layer would be null.
			activationKey.WantsLayer = true;
			activationKey.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
			var style = new NSAttributedString("Enter your activation key", 
				font: TemplateWindow.TEXT_FONT,
				foregroundColor: Helper.NSColorFromHexString ("#C3C7D4"));
			activationKey.Cell.PlaceholderAttributedString = style;

            // Remove the border since the textfield_background NSImageView gives it an aesthetic border
            activationKey.Layer.BorderWidth = 0;

			templateWindow.ContentView.AddSubview (activationKey);

			// Use Activated event, which triggers on hitting <Enter> key, and so user can just hit enter after entering the key
			activationKey.Activated += ActivationKey_Activated;

			// Array our controls based on positioning of the above label
			w = (int)textField_background.Frame.Width;
			h = 40;

			x = (int)information_label.Frame.Left;
			// The error label is placed from the bottom margin and not from the controls above it:
			// y = 40 + MARGIN_BOTTOM - 10.
			y = h + templateWindow.MARGIN_BOTTOM - 10;

			// Error message
			errorMessage = new NSTextField(new CGRect(x, y, w, h)) {
				BackgroundColor = NSColor.Clear
			};
			errorMessage.Font = TemplateWindow.TEXT_FONT;
			errorMessage.TextColor = Helper.NSColorFromHexString (TemplateWindow.BTN_WARN_BACKGROUND);
			errorMessage.Alignment = NSTextAlignment.Center;
			errorMessage.Editable = false;
			errorMessage.Bezeled = false;
			errorMessage.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;

			templateWindow.ContentView.AddSubview (errorMessage);
		
			// Array our controls based on positioning of the above label
			w = 80;
			h = 80;

			// The 80 x 80 frame is centred in the window. SizeToFit then resizes it to the
			// spinner's natural size while keeping that origin.
			x = (int)((templateWindow.Frame.Width - w) / 2);
			y = (int)((templateWindow.Frame.Height - h) / 2);

			// Progress indicator
			progressIndicator = new NSProgressIndicator (new CGRect (x, y, w, h)) {
				Bezeled = false,
				Indeterminate = true,
				Style = NSProgressIndicatorStyle.Spinning,
				ControlSize = NSControlSize.Regular,
				IsDisplayedWhenStopped = false
			};
			progressIndicator.SizeToFit ();
			
			templateWindow.ContentView.AddSubview (progressIndicator);
		}

		public void UpdateActivationKey() {
			String activation_key = NorsalorCore.Instance.GetNorsalorActivationKey();

			// A null or empty stored key becomes an empty string, so the field is cleared and
			// shows its placeholder.
			if (String.IsNullOrEmpty(activation_key))
				activation_key = "";

			activationKey.StringValue = activation_key;
		}

		public void UpdateErrorMessage() {
			String mess = NorsalorCore.Instance.GetLoginFormErrorMessage();

			// An empty message clears any earlier error text.
			if (String.IsNullOrEmpty(mess))
				mess = "";

			errorMessage.StringValue = mess;

			// When we get the error message we know the waiting is done
			UpdateFormElements(false);
		}

		// Center the spinner, hide button
		private void UpdateFormElements(Boolean waiting) {
			loginModel.Waiting = waiting;

			if (loginModel.Waiting)
				progressIndicator.StartAnimation(null);
			else
				progressIndicator.StopAnimation(null);

			// While waiting, the button and the field are both disabled. The Waiting check in
			// SubmitForm also stops a second submit.
			templateWindow.ConfirmButton.Enabled = !loginModel.Waiting;
			activationKey.Enabled = !loginModel.Waiting;
		}

		private void SubmitForm () {
			string key = activationKey.StringValue;

			// Check for empty key
			if (String.IsNullOrEmpty(key)) {
				// An empty key returns silently: no error is shown and the form does not enter the
				// waiting state.
				return;
			}

			if (!loginModel.Waiting) {
				UpdateFormElements(true);

				// Create a small delay to help visually convey activity to the user
				CancelableDelay.StartAfter(1000, () => {
					NorsalorCore.Instance.SetLoginFormNorsalorActivationKey(key);
				});
			}
		}

		// Called when user hits 'Enter' in field
		void ActivationKey_Activated (object sender, EventArgs e) {
			SubmitForm ();
		}

		void LoginWindow_ConfirmButtonActivated (object sender, EventArgs e) {
			SubmitForm ();
		}

		// Called when user wants to close the window
		void Window_WillClose (object sender, EventArgs e) {
			// Closing this form ends the whole application, not just the window.
			NSApplication.SharedApplication.Terminate (NSApplication.SharedApplication);
		}

		/// <summary>
		/// Tries to load the company's small logo, resized to 18 x 18, into the window's document
		/// icon button.
		/// </summary>
		public override void WindowDidLoad () {
			base.WindowDidLoad ();
			log.LogDebug("");

			// Load company logo
			string image_file_path = NorsalorCore.Instance.GetCompanySmallLogoPath ();
			int image_dimension = 18;
			NSButton minimize_button = this.Window.StandardWindowButton (NSWindowButton.DocumentIconButton);
			if (image_file_path != null) {
				try {
					minimize_button.Image = Helper.ResizeNSImage (NSImage.FromStream (Helper.StreamFromFile (image_file_path)), image_dimension, image_dimension);
				}
				catch (Exception ex)
				{
					// A file that cannot be loaded as an image is logged and then falls through to
					// the default icon below.
					log.LogWarning("[{0}] wrong image format, use default one, exception: [{1}]", image_file_path, ex.SerializeException());
				}
			}
			// The null check covers both a null logo path and a failed load, so the button gets
			// the embedded icon in either case.
			if(minimize_button.Image == null) {
				minimize_button.Image = Helper.ResizeNSImage (NSImage.FromStream (
						Helper.StreamFromResource ("NorsalorMobilitySafetyIcon32x32.png")), image_dimension, image_dimension);
			}
		}

		public override void AwakeFromNib () {
			base.AwakeFromNib ();
		}

		//strongly typed window accessor
		public new TemplateWindow Window {
			get {
				return (TemplateWindow)base.Window;
			}
		}
	}
}
