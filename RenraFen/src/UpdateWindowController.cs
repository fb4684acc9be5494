/*
 * Shows an update prompt with Update and Postpone buttons on a titled TemplateWindow and counts
 * how many postpones remain. Both buttons hide the window before raising LaunchUpdate or
 * PostponeUpdate, so the owner decides what happens next. Postponing only lowers the count; the
 * owner must call UpdateNbPostpone to switch the prompt into its final state once the count
 * reaches zero.
 */
using System;
using AppKit;
using Foundation;

namespace RenraFen
{
    /// <summary>
    /// Our Update window controller : contains function for update or postpone update
    /// This class also contains other standardized outputs and message functions
    /// </summary>
    [Register("UpdateWindowController")]
    public class UpdateWindowController : NSWindowController
    {
        #region Events

        public event EventHandler<EventArgs> LaunchUpdate;
        public event EventHandler<EventArgs> PostponeUpdate;

        #endregion

        /// <summary>
        /// Postpones left; each Postpone click lowers it, but never below zero.
        /// </summary>
        int nbPostponeAvailable;

        TemplateWindow templateWindow;

        NSTextField infoFieldLabel;

        #region Constructors

        public UpdateWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public UpdateWindowController(NSCoder coder) : base(coder)
        {
        }

        public UpdateWindowController(int nbUpdatePostpone) : base("UpdateWindow")
        {
            // The Titled flag makes TemplateWindow move its logo and top margin down by 20 points.
            var style = NSWindowStyle.DocModal | NSWindowStyle.Titled;
            nbPostponeAvailable = nbUpdatePostpone;
            // A 1100 x 550 window at origin 0, 0.
            var rect = new CoreGraphics.CGRect(0, 0, 275*4, 550);

            templateWindow = new TemplateWindow("", false, rect, style, NSBackingStore.Buffered, false);
            templateWindow.SetWindowTitle("Norsalor Notifier", TemplateWindow.BTN_NORMAL_BACKGROUND);
            // Update is the confirm button and Postpone the cancel button; the centered flag has
            // no effect once a cancel button is requested.
            templateWindow.AddButtonConfiguration("Update", true, true, "Postpone");
            templateWindow.ConfirmButtonActivated += TemplateWindow_UpdateButtonActivated;
            templateWindow.CancelButtonActivated += TemplateWindow_PostponeButtonActivated;

            // text label
            AddFormElements();
            // AddFormElements has to come after the TemplateWindow constructor, because it places
            // its text against ColorBreak.
            base.Window = templateWindow;
            Window.AwakeFromNib();

            // Closing the window only orders it out.
            Window.WillClose += Window_WillClose;
        }

        void AddFormElements()
        {
            // minimal space between form elements
            int Y_SPACE = 10;
            int xOrigin = 10 * 4;

            int containsControlWidth;
            int containsControlHeight;

            int containsControlX;
            int containsControlY;


            // The label spans the window width minus 40 on each side, e.g. 1100 - 80 = 1020,
            // starting at x 45.
            containsControlWidth = (int)(templateWindow.Frame.Width - xOrigin - xOrigin);
            // height set for several text lines
            containsControlHeight = 200; 

            containsControlX = (int)templateWindow.MARGIN_LEFT+ xOrigin;
            // The label's top edge sits 10 points below the color bar: with the bar's lower edge
            // at 353, the 200-high label runs from 143 to 343.
            containsControlY = (int)(templateWindow.ColorBreak.Frame.Top - (containsControlHeight+ Y_SPACE));

            infoFieldLabel = new NSTextField(new CoreGraphics.CGRect(containsControlX, containsControlY,
                                                                 containsControlWidth, containsControlHeight));
            infoFieldLabel.BackgroundColor = NSColor.Clear;
            infoFieldLabel.Font = TemplateWindow.TEXT_FONT;
            infoFieldLabel.TextColor = NSColor.Black;
            infoFieldLabel.Editable = false;
            infoFieldLabel.Bezeled = false;
            // On resize, the label's width follows the window while its distance to the top stays
            // fixed.
            infoFieldLabel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
            infoFieldLabel.StringValue = "A new version is available.\r\n\r\nPlease update now to ensure you continue receiving alerts.";
            infoFieldLabel.UsesSingleLineMode = false;
            infoFieldLabel.Cell.Wraps = true;
            infoFieldLabel.Cell.Scrollable = false;
            templateWindow.ContentView.AddSubview(infoFieldLabel);
        }

        /// <summary>
        /// reload the maximum number of postpone
        /// </summary>
        public void UpdateNbPostpone()
        {
            // Acts only at exactly zero and cannot be undone: the text becomes final and Postpone
            // is hidden, which also recenters Update.
            if (nbPostponeAvailable == 0)
            {
                infoFieldLabel.StringValue = "A new version is available.\r\n\r\nYou have postponed the maximum number of times and must update now to continue receiving alerts.";
                templateWindow.HideCancelButton();
            }
        }

        /// <summary>
        /// Hides the prompt, then asks the owner to start the update.
        /// </summary>
        void TemplateWindow_UpdateButtonActivated(object sender, EventArgs e)
        {
            Window.OrderOut(this);
            if (LaunchUpdate != null)
                LaunchUpdate(this, null);
        }

        /// <summary>
        /// Example: starting from 2, two clicks leave 0, and the next UpdateNbPostpone call then
        /// removes the button.
        /// </summary>
        void TemplateWindow_PostponeButtonActivated(object sender, EventArgs e)
        {
            if (nbPostponeAvailable > 0)
                nbPostponeAvailable--;

            // OrderOut hides the window without closing it, so the controller and its count stay
            // usable.
            Window.OrderOut(this);

            if (PostponeUpdate != null)
                PostponeUpdate(this, null);
        }

        void Window_WillClose(object sender, EventArgs e)
        {
            Window.OrderOut(this);
        }

        #endregion

        #region Override Methods

        //strongly typed window accessor
        public new TemplateWindow Window
        {
            // Casts the base window, which the constructor replaced with the TemplateWindow.
            get
            {
                return (TemplateWindow)base.Window;
            }
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }
}
