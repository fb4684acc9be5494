using System;
using AppKit;
using Foundation;
using Norsalor.Common;


namespace RenraFen
{
    [Register("UpdateWindowController")]
    public class UpdateWindowController : NSWindowController
    {
        #region Constructors

        private int nbPostponeAvailable;

        private TemplateWindow templateWindow;

        private NSTextField infoFieldLabel;

        public event EventHandler<EventArgs> LaunchUpdate;
        public event EventHandler<EventArgs> PostponeUpdate;


        // Called when created from unmanaged code
        public UpdateWindowController(IntPtr handle) : base(handle)
        { }


        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public UpdateWindowController(NSCoder coder) : base(coder)
        { }


        // Call to load from the XIB/NIB file
        public UpdateWindowController(int nbUpdatePostpone) : base("UpdateWindow")
        {
            NSWindowStyle styleMask =  NSWindowStyle.Titled | NSWindowStyle.DocModal;
            nbPostponeAvailable = nbUpdatePostpone;
            CoreGraphics.CGRect frame = new CoreGraphics.CGRect(0, 0, 1100, 550);


            templateWindow = new TemplateWindow("", false, frame, styleMask, NSBackingStore.Buffered, false);
            templateWindow.SetWindowTitle("Norsalor Notifier", TemplateWindow.BTN_NORMAL_BACKGROUND, true);
            templateWindow.AddButtonConfiguration("Update", true, true, "Postpone");
            templateWindow.ConfirmButtonActivated += TemplateWindow_UpdateButtonActivated;
            templateWindow.CancelButtonActivated += TemplateWindow_PostponeButtonActivated;

            AddFormElements();

            base.Window = (NSWindow)templateWindow;
            Window.AwakeFromNib();

            Window.WillClose += Window_WillClose;
        }

        private void AddFormElements()
        {
            int labelMargin = 10;
            int labelMarginLeft = 40;
            int positionX, positionY, width, height;


            // Tab 1  
            width = (int)(templateWindow.Frame.Width - labelMarginLeft - labelMarginLeft);
            height = 200;
            positionX = templateWindow.MARGIN_LEFT + labelMarginLeft;
            positionY = (int)(templateWindow.ColorBreak.Frame.Top - height-labelMargin);

            infoFieldLabel = new NSTextField(new CoreGraphics.CGRect(positionX, positionY, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT,
                TextColor = NSColor.Black,
                Editable = false,
                Bezeled = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
                StringValue = "A new version is available.\r\n\r\nPlease update now to ensure you continue receiving alerts.",
                UsesSingleLineMode = false
            };
            infoFieldLabel.Cell.Wraps = true;
            infoFieldLabel.Cell.Scrollable = false;
            templateWindow.ContentView.AddSubview(infoFieldLabel);


        }

        public void UpdateNbPostpone()
        {
            if(nbPostponeAvailable == 0)
            {
                infoFieldLabel.StringValue = "A new version is available.\r\n\r\nYou have postponed the maximum number of times and must update now to continue receiving alerts.";
                templateWindow.HideCancelButton();
            }
        }

        private void TemplateWindow_UpdateButtonActivated(object sender, EventArgs e)
        {
            Window.OrderOut(this);
            LaunchUpdate?.Invoke(this,null);
        }

        private void TemplateWindow_PostponeButtonActivated(object sender, EventArgs e)
        {
            if (nbPostponeAvailable > 0) nbPostponeAvailable--;
            Window.OrderOut(this);
            PostponeUpdate?.Invoke(this, null);
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            Window.OrderOut(this);
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }


        public new TemplateWindow Window
        {
            get { return (TemplateWindow)base.Window; }
        }
    }
}
