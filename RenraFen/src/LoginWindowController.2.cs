/*
 * Builds an activation-key entry form inside a TemplateWindow and manages its waiting state. The
 * constructor creates a titled, closable window with a single Confirm button, lays out the form,
 * installs the window as the controller's window and makes closing it terminate the application.
 * Pressing Enter in the key field or clicking Confirm both go through SubmitForm. SubmitForm
 * ignores an empty key and any repeat while waiting, disables the inputs, starts the spinner, and
 * hands the key to NorsalorCore through CancelableDelay.StartAfter(1000, ...). Only the public
 * UpdateErrorMessage clears the waiting state again, while UpdateActivationKey copies the stored
 * key into the field.
 */
using System;
using System.Drawing;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using NLog;
using System.Diagnostics;
using Rainbow;
using Sentry;
using NSApplication = AppKit.NSApplication;
using NSTextField = AppKit.NSTextField;
using Rainbow.Events;
using Norsalor.Common;
using Norsalor.Common.Model;

namespace RenraFen
{
    [Register("LoginWindowController")]
    public class LoginWindowController : NSWindowController
    {
        /// <summary>
        /// Same object as base.Window. With the handle and coder constructors this field and the
        /// controls below stay null, so the update methods only work on instances built by the
        /// parameterless constructor.
        /// </summary>
        private TemplateWindow templateWindow;
        private NSTextField activationKey;
        private NSTextField errorMessage;
        private NSProgressIndicator progressIndicator;
        /// <summary>
        /// Waiting is the single flag that blocks resubmission and decides whether the inputs are
        /// enabled.
        /// </summary>
        private LoginModel loginModel;
        private static readonly NLog.Logger log = LogConfigurator.GetLogger(typeof(LoginWindowController));


        public LoginWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public LoginWindowController(NSCoder coder) : base(coder)
        {
        }


        /// <summary>
        /// Order matters here: the Confirm button must exist before anything calls
        /// UpdateFormElements. The window must also be assigned before the typed Window getter is
        /// used on the following lines.
        /// </summary>
        public LoginWindowController() : base("LoginWindow")
        {
            log.Debug("[LoginWindowController]");
            NSWindowStyle style = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.DocModal;
            CGRect rect = new CGRect(0, 0, 1000, 550);
            // An empty bar title makes SetWindowBarTitle clear the title. Passing false selects
            // the layout with the title beside the logo, and the Titled style shifts the
            // template's top margins down by 20.
            templateWindow = new TemplateWindow("", false, rect, style, NSBackingStore.Buffered, false);
            templateWindow.SetWindowTitle("Norsalor Notifier", TemplateWindow.BTN_NORMAL_BACKGROUND);
            // With cancelButton false, only a right-aligned Confirm button is created, and the
            // "Cancel" text goes unused.
            templateWindow.AddButtonConfiguration("Confirm", false, false, "Cancel");
            templateWindow.ConfirmButtonActivated += LoginWindow_ConfirmButtonActivated;
            AddFormElments();
            base.Window = templateWindow;
            Window.AwakeFromNib();

            // Closing this window ends the whole application.
            Window.WillClose += Window_WillClose;

            loginModel = new LoginModel();
            // UpdateFormElements is not called here, so the controls keep their default enabled
            // state. The spinner stays invisible because IsDisplayedWhenStopped is false.
            loginModel.Waiting = false;
        }

        /// <summary>
        /// Lays out the form from top to bottom, each element placed relative to the frame of the
        /// previous one. CGRect.Top is the minimum Y, which in AppKit's bottom-left coordinates is
        /// the visual lower edge, so subtracting a height and a margin moves the next element below
        /// it.
        /// </summary>
        private void AddFormElments()
        {
            int fieldMargin = 10;
            int leftMargin = 40;
            // With a 1000-wide frame, this gives 1000 - 40 - 40 = 920.
            int width = (int)(this.templateWindow.Frame.Width - leftMargin - leftMargin);
            int height = 80;

            // 5 + 40 = 45 from the left edge.
            int left = this.templateWindow.MARGIN_LEFT + leftMargin;
            int top = (int)(this.templateWindow.ColorBreak.Frame.Top - height - fieldMargin);
            var label = new NSTextField(new CGRect(left, top, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT,
                TextColor = NSColor.Black,
                Editable = false,
                Bezeled = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
                StringValue = "\r\nPlease enter your organizations Activation Key for Norsalor Notifier.",
                UsesSingleLineMode = false,
            };
            ((NSTextFieldCell)label.Cell).Wraps = true;
            ((NSTextFieldCell)label.Cell).Scrollable = false;
            this.templateWindow.ContentView.AddSubview(label);
            
            width = (int)label.Frame.Width;
            height = 40;
            left = (int)label.Frame.Left;
            top = (int)(label.Frame.Top - height - fieldMargin);
            var activationKeyLabel = new NSTextField(new CGRect(left, top, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT_BOLD,
                TextColor = Helper.NSColorFromHexString(TemplateWindow.BTN_NORMAL_BACKGROUND),
                Editable = false,
                Bezeled = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
                StringValue = "Activation Key:"
            };
            this.templateWindow.ContentView.AddSubview(activationKeyLabel);

            // The field is unbezeled, so a light rectangle drawn 15 larger on every side serves as
            // its box: 580 + 30 = 610 wide and 40 + 30 = 70 high.
            int borderMargin = 15;
            width = 580;
            height = 40;
            left = (int)activationKeyLabel.Frame.Left + borderMargin;
            top = (int)(activationKeyLabel.Frame.Top - height - fieldMargin);
            NSImageView imageView = new NSImageView(new CGRect(left - borderMargin, top - borderMargin, width + borderMargin + borderMargin, height + borderMargin + borderMargin));
            imageView.Image = Helper.DrawRectangle(width + borderMargin + borderMargin, height + borderMargin + borderMargin, "#EEEFF3"); 
            this.templateWindow.ContentView.AddSubview(imageView);
            
            activationKey = new NSTextField(new CGRect(left, top, width, height)) { 
                Highlighted = false,
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT,
                TextColor = NSColor.Black,
                Editable = true,
                Bezeled = false,
                FocusRingType = NSFocusRingType.None,
                WantsLayer = true,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
            };
            
            activationKey.Cell.PlaceholderString = "Enter your activation key";
            activationKey.Layer.BorderWidth = 0;
            this.templateWindow.ContentView.AddSubview(activationKey);
            // Enter in the field submits the form the same way the Confirm button does.
            activationKey.Activated += ActivationKey_Activated;

            width = (int)imageView.Frame.Width;
            height = 40;
            left = (int)label.Frame.Left;
            // 40 + 5 - 10 = 35. This is a 40-high strip at the bottom, 610 wide from x = 45, which
            // ends left of the Confirm button at x = 670 in a 1000-wide window.
            top = height + this.templateWindow.MARGIN_BOTTOM - fieldMargin;

            errorMessage = new NSTextField(new CGRect(left, top, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT,
                TextColor = Helper.NSColorFromHexString(TemplateWindow.BTN_WARN_BACKGROUND),
                Alignment = NSTextAlignment.Center,
                Editable = false,
                Bezeled = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
            };
            this.templateWindow.ContentView.AddSubview(errorMessage);

            width = 80;
            height = 80;
            // Centred over the whole window frame rather than over the form.
            left = (int)((this.templateWindow.Frame.Width - width) / 2);
            top = (int)((this.templateWindow.Frame.Height - height) / 2);
            progressIndicator = new NSProgressIndicator(new CGRect(left, top, width, height))
            {
                Bezeled = false,
                Indeterminate = true,
                Style = NSProgressIndicatorStyle.Spinning,
                ControlSize = NSControlSize.Regular,
                IsDisplayedWhenStopped = false
            };
            progressIndicator.SizeToFit();
            this.templateWindow.ContentView.AddSubview(this.progressIndicator);
        }

        /// <summary>
        /// A null or empty stored key becomes an empty field.
        /// </summary>
        public void UpdateActivationKey()
        {
            string activationKey = NorsalorCore.Instance.GetNorsalorActivationKey();
            if (string.IsNullOrEmpty(activationKey))
                activationKey = "";
            this.activationKey.StringValue = activationKey;
        }

        /// <summary>
        /// Showing a message also ends the waiting state. This is the only place that re-enables
        /// the inputs after a submit.
        /// </summary>
        public void UpdateErrorMessage()
        {
            string message = NorsalorCore.Instance.GetLoginFormErrorMessage();
            if (string.IsNullOrEmpty(message))
                message = "";
            this.errorMessage.StringValue = message;
            UpdateFormElements(false);
        }

        /// <summary>
        /// Keeps the model flag, the spinner, the button and the field in step.
        /// </summary>
        private void UpdateFormElements(bool waiting)
        {
            this.loginModel.Waiting = waiting;
            if (this.loginModel.Waiting)
                this.progressIndicator.StartAnimation(null);
            else
                this.progressIndicator.StopAnimation(null);
            this.templateWindow.ConfirmButton.Enabled = !this.loginModel.Waiting;
            this.activationKey.Enabled = !this.loginModel.Waiting;
        }

        /// <summary>
        /// An empty key returns silently without a message. The key is read before the delay, and
        /// the field is disabled meanwhile, so the submitted value cannot change.
        /// </summary>
        private void SubmitForm()
        {
            string key = this.activationKey.StringValue;
            if (string.IsNullOrEmpty(key))
                return;

            if (!loginModel.Waiting)
            {
                UpdateFormElements(true);
                CancelableDelay.StartAfter(1000, () =>
                {
                    NorsalorCore.Instance.SetLoginFormNorsalorActivationKey(key);
                });
            }
        }

        private void ActivationKey_Activated(object sender, EventArgs e)
        {
            SubmitForm();
        }

        private void LoginWindow_ConfirmButtonActivated(object sender, EventArgs e)
        {
            SubmitForm();
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        /// <summary>
        /// Puts an 18x18 company logo on the document icon button. The bundled icon is used when no
        /// path is given or the file fails to load, because in both cases Image is still null
        /// afterwards.
        /// </summary>
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            log.Debug("[WindowDidLoad]");
            
            string pathLogo = NorsalorCore.Instance.GetCompanySmallLogoPath();
            int logoHeight = 18;
            NSButton logoButton = Window.StandardWindowButton(NSWindowButton.DocumentIconButton);
            if (pathLogo != null)
            {
                try
                {
                    logoButton.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromFile(pathLogo)), logoHeight, logoHeight);
                }
                catch (Exception x)
                {
                    log.Warn("[WindowDidLoad] [{0}] wrong image format, use default one, exception: [{1}]", pathLogo, Util.SerializeException(x));
                }
            }
            if (logoButton.Image == null)
                logoButton.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("DorreZoIcon32x32.png")), logoHeight, logoHeight);
        }

    	public override void AwakeFromNib() {
            base.AwakeFromNib();
        }

        // Strongly typed window accessor
        public new TemplateWindow Window
        {
		    // The cast fails if base.Window was set to anything other than a TemplateWindow.
		    get {
                return (TemplateWindow)base.Window;
            }
        }
	}
}
