using System;
using AppKit;
using Foundation;
using Norsalor.Common;

namespace RenraFen
{
    [Register("AboutWindowController")]
    public class AboutWindowController : NSWindowController
    {

        readonly string VERSION_LABEL = "Norsalor Desktop Notifier version: ";

        #region Constructors

        private TemplateWindow templateWindow;
        private bool dwlInProgress;
        private NSTextField versionFieldLabel;
        private NSTextField downloadFieldLabel;

        // Called when created from unmanaged code
        public AboutWindowController(IntPtr handle) : base(handle)
        { }


        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWindowController(NSCoder coder) : base(coder)
        {}


        // Call to load from the XIB/NIB file
        public AboutWindowController() : base("AboutWindow")
        {
            NSWindowStyle styleMask = NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.DocModal;
            CoreGraphics.CGRect frame = new CoreGraphics.CGRect(0, 0, 1100, 550);


            templateWindow = new TemplateWindow("", false, frame, styleMask, NSBackingStore.Buffered, false);
            templateWindow.SetWindowTitle("Norsalor Notifier", TemplateWindow.BTN_NORMAL_BACKGROUND, true);
            templateWindow.AddButtonConfiguration("Close", false, false, "Cancel");
            templateWindow.ConfirmButtonActivated += TemplateWindow_ConfirmButtonActivated;

            AddFormElements();

            base.Window = (NSWindow)templateWindow;
            Window.AwakeFromNib();

            Window.WillClose += Window_WillClose;
            NorsalorUpdate.Instance.DownloadStatusChanged += NorsalorUpdate_DownloadStatusChanged;
        }

        private void NorsalorUpdate_DownloadStatusChanged(object sender, EventArgs e)
        {
            NorsalorUpdate.DownloadStatus status = NorsalorUpdate.Instance.GetDownloadStatus();
            switch (status)
            {
                case NorsalorUpdate.DownloadStatus.DL_IN_PROGRESS: dwlInProgress = true; break;
                default: dwlInProgress = false; break;
            }

            BeginInvokeOnMainThread(() =>
            {
                downloadFieldLabel.Hidden = !dwlInProgress;
            });
        }

        public void SetVersion(string version)
        {
            BeginInvokeOnMainThread(() =>
            {
                versionFieldLabel.StringValue = VERSION_LABEL + version;
            });
        }

        private void AddFormElements()
        {
            int labelMargin = 10;
            int labelMarginLeft = 40;
            int positionX, positionY, width, height;


            // Tab 1  

            width = (int)(templateWindow.Frame.Width - labelMarginLeft - labelMarginLeft);
            height = 80;
            positionX = templateWindow.MARGIN_LEFT + labelMarginLeft;
            positionY = (int)(templateWindow.ColorBreak.Frame.Top - height - labelMargin);

            NSTextField marqListLabel = new NSTextField(new CoreGraphics.CGRect(positionX, positionY, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT,
                TextColor = NSColor.Black,
                Editable = false,
                Bezeled = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
                StringValue = "This application is used to display notifications and communications on your\r\ncomputer.",
                UsesSingleLineMode = false
            };
            marqListLabel.Cell.Wraps = true;
            marqListLabel.Cell.Scrollable = false;
            templateWindow.ContentView.AddSubview(marqListLabel);

            // VERSION
            width = (int)(templateWindow.Frame.Width - labelMarginLeft - labelMarginLeft);
            height = 35;
            positionX = templateWindow.MARGIN_LEFT + labelMarginLeft;
            positionY = (int)(marqListLabel.Frame.Top - height - labelMargin * 3);
            versionFieldLabel = new NSTextField(new CoreGraphics.CGRect(positionX, positionY, width, height))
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

            // DOWNLOAD
            width = (int)(templateWindow.Frame.Width - labelMarginLeft - labelMarginLeft);
            height = 35;
            positionX = templateWindow.MARGIN_LEFT + labelMarginLeft;
            positionY = (int)(versionFieldLabel.Frame.Top-height);
            downloadFieldLabel = new NSTextField(new CoreGraphics.CGRect(positionX, positionY, width, height))
            {
                BackgroundColor = NSColor.Clear,
                Font = TemplateWindow.TEXT_FONT,
                TextColor = NSColor.Red,
                Editable = false,
                Bezeled = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
                StringValue = "New version available: download in progress ...",
                UsesSingleLineMode = false
            };
            downloadFieldLabel.Cell.Wraps = true;
            downloadFieldLabel.Cell.Scrollable = false;
            downloadFieldLabel.Hidden = true;
            templateWindow.ContentView.AddSubview(downloadFieldLabel);



            // LICENSE 
            width = (int)(templateWindow.Frame.Width - labelMarginLeft - labelMarginLeft);
            height = 35;


            positionX = templateWindow.MARGIN_LEFT + labelMarginLeft;
            positionY = (int) (downloadFieldLabel.Frame.Top - height);

            /// Copyright
            NSTextField lblCopyright = new NSTextField(new CoreGraphics.CGRect(positionX, positionY, width, height))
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
            lblCopyright.Cell.Wraps = true;
            lblCopyright.Cell.Scrollable = false;
            templateWindow.ContentView.AddSubview(lblCopyright);

            
            /// Rainbow Logo
            width = 73;
            height = 85;
            positionX = 45;
            positionY = templateWindow.MARGIN_BOTTOM;
            var fabrik_image = new NSImageView(new CoreGraphics.CGRect(positionX, positionY, width, height));
            fabrik_image.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("RainbowLogo.png")), width, height);
            templateWindow.ContentView.AddSubview(fabrik_image);

            width = 222;
            height = 85;
            positionX = (int)(fabrik_image.Frame.Left + fabrik_image.Frame.Width + 40);
            positionY = templateWindow.MARGIN_BOTTOM;
            var partner_image = new NSImageView(new CoreGraphics.CGRect(positionX, positionY, width, height));
            partner_image.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("ALELogo.png")), width, height);
            templateWindow.ContentView.AddSubview(partner_image);

            /// Norsalor Logo
            width = 64;
            height = 64;
            positionX = (int)(partner_image.Frame.Left + partner_image.Frame.Width + 40);
            positionY = templateWindow.MARGIN_BOTTOM + 10;
            var norsalor_image = new NSImageView(new CoreGraphics.CGRect(positionX, positionY, width, height));
            norsalor_image.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("NorsalorMobilitySafetyIcon64x64.png")), width, height);
            templateWindow.ContentView.AddSubview(norsalor_image);

        }

        private void TemplateWindow_ConfirmButtonActivated(object sender, EventArgs e)
        {
            Window.OrderOut(this);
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
