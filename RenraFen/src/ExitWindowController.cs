/*
 * Builds a fixed-size warning dialog on top of TemplateWindow that asks the user to confirm
 * quitting. The parameterless constructor creates the window, sets its title and Confirm/Cancel
 * buttons, subscribes to their events, adds a centred bold message, then installs the window as
 * this controller's Window. Confirm terminates the whole application. Cancel and closing only
 * order the window out, so the same controller and window can be shown again.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace RenraFen
{
    [Register("ExitWindowController")]
    public class ExitWindowController : NSWindowController
    {

        private TemplateWindow templateWindow;
        public ExitWindowController(IntPtr handle) : base(handle)
        {
        }
        [Export("initWithCoder:")]
        public ExitWindowController(NSCoder coder) : base(coder)
        {
        }

        public ExitWindowController() : base("ExitWindow")
        {

            NSWindowStyle windowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.DocModal;

            CGRect rect = new CGRect(0, 0, 1000, 550);

            this.templateWindow = new TemplateWindow("", false, rect, windowStyle, NSBackingStore.Buffered, false);
            this.templateWindow.SetWindowTitle("Warning!", TemplateWindow.BTN_WARN_BACKGROUND, true);
            this.templateWindow.AddButtonConfiguration("Confirm", false, true, "Cancel");
            this.templateWindow.ConfirmButtonActivated += this.ExitWindow_ConfirmButtonActivated;
            this.templateWindow.CancelButtonActivated += this.ExitWindow_CancelButtonActivated;

            // Must run after templateWindow is built and configured, because the layout reads its
            // frame and the ColorBreak position.
            this.AddFormElements();

            // Until this assignment the typed Window accessor has nothing to return, so
            // AwakeFromNib and the WillClose subscription have to come after it.
            base.Window = this.templateWindow;

            this.Window.AwakeFromNib();
            this.Window.WillClose += Window_WillClose;
        }

        private void AddFormElements()
        {
            int yDiff = 50;
            int widthDiff = 100;

            int xPos, yPos;
            // Insets the text box 100 points from each side; with the requested 1000-point frame
            // it is 800 wide.
            int width = (int)(this.templateWindow.Frame.Width - widthDiff - widthDiff);
            int height = 150;

            xPos = templateWindow.MARGIN_LEFT + widthDiff;
            // The 150-high box starts at ColorBreak's top minus 200, which puts its top edge 50
            // points below ColorBreak.
            yPos = (int)(templateWindow.ColorBreak.Frame.Top - (height + yDiff));

            NSTextField textBox = new NSTextField(new CGRect(xPos, yPos, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT_BOLD_BIG,
                TextColor = Helper.NSColorFromHexString(TemplateWindow.BTN_WARN_BACKGROUND),
                Editable = false,
                Bezeled = false,
                Alignment = NSTextAlignment.Center,
                StringValue = "If you exit this application,\r\nyou will no longer receive alerts.",
                UsesSingleLineMode = false,
            };
            textBox.Cell.Wraps = true;
            textBox.Cell.Scrollable = false;

            templateWindow.ContentView.AddSubview(textBox);
        }

        void Window_WillClose(object sender, EventArgs e)
        {
            this.Window.OrderOut(this);
        }

        private void ExitWindow_ConfirmButtonActivated(object sender, EventArgs e)
        {
            // Ends the whole process, not just this dialog.
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }
        private void ExitWindow_CancelButtonActivated(object sender, EventArgs e)
        {
            // Hides instead of closing, so the controller keeps a usable window for the next
            // display.
            this.Window.OrderOut(this);
        }


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        //strongly typed window accessor
        public new TemplateWindow Window
        {
            // The cast holds because the parameterless constructor assigns a TemplateWindow to
            // base.Window.
            get { return (TemplateWindow)base.Window; }
        }
    }
}
