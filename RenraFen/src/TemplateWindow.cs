/*
 * Builds a branded NSWindow layout in code: a logo at the top left, a bar in the company main
 * color under it, optional title and date labels, and one or two buttons along the bottom edge.
 * Button clicks are raised again as ConfirmButtonActivated and CancelButtonActivated. AppKit puts
 * the origin at the bottom left, so every y value is counted down from Frame.Height. The custom
 * constructor must run first because it creates Logo and ColorBreak, and the label methods place
 * themselves against them. SetCancelButtonText and HideCancelButton need a prior
 * AddButtonConfiguration call with a cancel button, since only that path creates CancelButton.
 */
using System;
using System.Runtime.InteropServices;
using Rainbow;
using AppKit;
using Foundation;
using Norsalor.Common;
using System.IO;
using Microsoft.Extensions.Logging;

namespace RenraFen
{
    /// <summary>
    ///  Norsalor app template window - use NSWindow
    /// </summary>
    public class TemplateWindow : NSWindow
    {
        private static readonly ILogger log = LogFactory.CreateLogger<TemplateWindow>();

        /// <summary>
        /// Created in the constructor and never replaced; its frame anchors the title and date
        /// labels.
        /// </summary>
        NSImageView Logo;
        /// <summary>
        /// Public so content can be laid out below the bar; UpdateWindowController uses its frame
        /// this way.
        /// </summary>
        public NSImageView ColorBreak;

        /// <summary>
        /// CancelButton stays null unless AddButtonConfiguration is asked for a cancel button.
        /// </summary>
        NorsalorNSButton CancelButton;
        public NorsalorNSButton ConfirmButton;

        // buttons List
        public static readonly string BTN_NORMAL_BACKGROUND = "#1C2C5D";
        public static readonly string BTN_WARN_BACKGROUND = "#CC0000";
        static readonly string BTN_FOREGROUND = "#FFFFFF";
        static readonly string ANSWER_FONT_NAME = "Avenir";
        static readonly int ANSWER_FONT_SIZE = 20;
        /// <summary>
        /// Static readonly, so the fonts are resolved from these names and sizes once, when the
        /// class is first used.
        /// </summary>
        public static readonly NSFont ANSWER_FONT = NSFont.FromFontName(ANSWER_FONT_NAME, ANSWER_FONT_SIZE);

        static readonly string BTN_FONT_NAME = "Avenir Heavy";
        static readonly int BTN_FONT_SIZE = 28;
        static readonly NSFont BTN_FONT = NSFont.FromFontName(BTN_FONT_NAME, BTN_FONT_SIZE);

        public static readonly string TEXT_FONT_NAME = "Avenir";
        public static readonly string TEXT_FONT_NAME_BOLD = "Avenir Heavy";
        public static readonly int TEXT_FONT_SIZE = 28;

        // used for the notification date : MIST-507
        public static readonly int TEXT_FONT_SIZE_MEDIUM = 40;
        public static readonly int TEXT_FONT_SIZE_BIG = 50;
        public static readonly NSFont TEXT_FONT = NSFont.FromFontName(TEXT_FONT_NAME, TEXT_FONT_SIZE);
        public static readonly NSFont TEXT_FONT_BOLD = NSFont.FromFontName(TEXT_FONT_NAME_BOLD, TEXT_FONT_SIZE);
        public static readonly NSFont TEXT_FONT_BOLD_MEDIUM = NSFont.FromFontName(TEXT_FONT_NAME_BOLD, TEXT_FONT_SIZE_MEDIUM);
        public static readonly NSFont TEXT_FONT_BOLD_BIG = NSFont.FromFontName(TEXT_FONT_NAME_BOLD, TEXT_FONT_SIZE_BIG);

        static readonly int BTN_BORDER_WIDTH = 5;
        static readonly int BTN_WIDTH = 325;
        static readonly int BTN_HEIGTH = 85;

        public static readonly int LOGO_WIDTH = 360;
        public static readonly int LOGO_HEIGHT = 120;

        /// <summary>
        /// 32 points tall.
        /// </summary>
        public static readonly int COLOR_BREAK_HEIGHT = 8 * 4;

        // windows margin values
        public readonly int MARGIN_LEFT = 5;
        public readonly int MARGIN_RIGHT = 5;
        public readonly int MARGIN_BOTTOM = 5;
        /// <summary>
        /// MARGIN_TOP and LOGO_MARGIN_TOP are not readonly because the constructor adds 20 to each
        /// when the window has a title bar.
        /// </summary>
        public int MARGIN_TOP = 5;
        public readonly int LOGO_MARGIN_LEFT = 30;
        public int LOGO_MARGIN_TOP = 10;

        #region Events

        public event EventHandler<EventArgs> ConfirmButtonActivated;
        public event EventHandler<EventArgs> CancelButtonActivated;

        #endregion

        /// <summary>
        /// Set in the constructor. It moves the title into a full-width block under the logo, and
        /// it is the only mode in which SetDateLabel draws anything.
        /// </summary>
        bool WindowTitleOnCenter = false;

        #region Constructors

        // Called when created from unmanaged code
        public TemplateWindow(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public TemplateWindow(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// set the window bar title
        /// </summary>
        /// <param name="barTitle"></param>
        public void SetWindowBarTitle(string barTitle)
        {
            // A non-empty argument gives "Norsalor Notifier - " followed by that argument; null or
            // empty clears the title.
            if (!String.IsNullOrEmpty(barTitle))
                Title = "Norsalor Notifier" + (string.IsNullOrEmpty(barTitle) ? "" : " - " + barTitle);
            else
                Title = "";
        }

        // MIST-507 - Write notification date on notification window : added for creating title on center
        NSTextField dateLabel = null;
        public void SetDateLabel(string strDate, string hexColor)
        {
            // Without the centered title, the space right of the logo is where SetWindowTitle puts
            // the title, so no date is drawn.
            if (!WindowTitleOnCenter) return;
            if (dateLabel == null)
            {
                int x, y;
                // calculate label size with Logo right margin
                int width = (int)(Frame.Width - Logo.Frame.Right - (MARGIN_RIGHT * 2));
                int height = 40;
                x = (int)(Logo.Frame.Right + MARGIN_RIGHT);
                // Centers the 40-high label on the logo. The logo's lower edge is at H -
                // LOGO_MARGIN_TOP - 120, so its middle is H - LOGO_MARGIN_TOP - 60; a label bottom
                // at H - LOGO_MARGIN_TOP - 80 puts the label's middle at the same height.
                y = (int)(Frame.Height - LOGO_MARGIN_TOP - (height + LOGO_HEIGHT) / 2);
                dateLabel = new NSTextField(new CoreGraphics.CGRect(x, y, width, height));

                dateLabel.BackgroundColor = NSColor.Clear;
                dateLabel.Font = TEXT_FONT;
                dateLabel.LineBreakMode = NSLineBreakMode.ByWordWrapping;
                dateLabel.Editable = false;
                dateLabel.Bezeled = false;
                dateLabel.Alignment = NSTextAlignment.Right;
                dateLabel.UsesSingleLineMode = false;
                // Low horizontal compression resistance, word wrapping and a non-scrolling cell
                // make long text wrap inside the fixed frame instead of widening it.
                dateLabel.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
                dateLabel.Cell.Wraps = true;
                dateLabel.Cell.Scrollable = false;

                ContentView.AddSubview(dateLabel);
            }

            // Later calls only change the color and the text; the frame set on the first call
            // stays.
            dateLabel.TextColor = Helper.NSColorFromHexString(hexColor);
            dateLabel.StringValue = strDate;
        }

        NSTextField titleLabel = null;
        public void SetWindowTitle(string title, string hexColor, bool big = true)
        {
            // The frame is decided on the first call only, so a later call with a different big
            // value changes the font but not the label height.
            if (titleLabel == null)
            {
                int x, y;
                int width, height;
                if (WindowTitleOnCenter)
                {
                    width = (int)Frame.Width - (MARGIN_LEFT + MARGIN_RIGHT);
                    height = LOGO_HEIGHT;
                    x = (int)MARGIN_LEFT;
                    // Logo.Frame.Top is the logo's Y origin, its lower edge in AppKit coordinates,
                    // so the 120-high title sits 15 points below the logo and spans the full
                    // width.
                    y = (int)(Logo.Frame.Top - height - 15);
                }
                else
                {
                    // calculate label size with Logo right margin
                    width = (int)(Frame.Width - Logo.Frame.Right - (MARGIN_RIGHT * 2));
                    // Beside the logo, the label is 80 high for the big font and 40 otherwise,
                    // centered on the logo as in SetDateLabel.
                    height = big ? 80 : 40;
                    x = (int)(Logo.Frame.Right + MARGIN_RIGHT);
                    y = (int)(Frame.Height - LOGO_MARGIN_TOP - (height + LOGO_HEIGHT) / 2);
                }
                titleLabel = new NSTextField(new CoreGraphics.CGRect(x, y, width, height));

                titleLabel.BackgroundColor = NSColor.Clear;
                titleLabel.LineBreakMode = NSLineBreakMode.ByWordWrapping;
                titleLabel.Editable = false;
                titleLabel.Bezeled = false;
                titleLabel.Alignment = NSTextAlignment.Center;
                titleLabel.UsesSingleLineMode = false;
                titleLabel.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
                titleLabel.Cell.Wraps = true;
                titleLabel.Cell.Scrollable = false;

                ContentView.AddSubview(titleLabel);
            }

            titleLabel.TextColor = Helper.NSColorFromHexString(hexColor);
            // big selects the 50-point bold font; otherwise the 28-point bold font is used.
            titleLabel.Font = big ? TEXT_FONT_BOLD_BIG : TEXT_FONT_BOLD;
            titleLabel.StringValue = title;
        }

        /// <summary>
        /// Standard constructor for a template window - create windows margins
        /// </summary>
        /// <param name="windowBarTitle">window title used on taskbar</param>
        /// <param name="contentRect"></param>
        /// <param name="aStyle"></param>
        /// <param name="bufferingType"></param>
        /// <param name="deferCreation"></param>
        public TemplateWindow(string windowBarTitle, bool windowTitleOnCenter,
            CoreGraphics.CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) :
            base(contentRect, aStyle, bufferingType, deferCreation)
        {
            // NSWindowStyle.Titled : windows with a title bar
            if (((long)aStyle & (long)NSWindowStyle.Titled) == (long)NSWindowStyle.Titled)
            {
                // Only windows with a title bar get these extra 20 points, which push the logo and
                // the top margin down below the bar.
                LOGO_MARGIN_TOP += 20;

                // also add bottom to title margin
                MARGIN_TOP += 20;
            }
            WindowTitleOnCenter = windowTitleOnCenter;

            SetWindowBarTitle(windowBarTitle);
            BackgroundColor = NSColor.White;

            string mainColor = NorsalorCore.Instance.GetCompanyMainColor();
            string mainLogoImagePath = NorsalorCore.Instance.GetCompanyMainLogoPath();

            // The content view is replaced by a fresh view the size of the window frame before any
            // control is added, so every control below goes into it.
            ContentView = new NSView(this.Frame);

            // mac origin is on bottomleft
            // containsControlWidth and containsControlHeight contains control length and height
            int containsControlWidth, containsControlHeight;
            int containsControlX, containsControlY;

            #region Logo
            containsControlWidth = LOGO_WIDTH;
            containsControlHeight = LOGO_HEIGHT;

            containsControlX = LOGO_MARGIN_LEFT;
            // Example: a titled window 550 high has LOGO_MARGIN_TOP 30, so the logo's lower edge
            // is at 550 - 120 - 30 = 400.
            containsControlY = (int)(Frame.Height - LOGO_HEIGHT - LOGO_MARGIN_TOP);

            Logo = new NSImageView(new CoreGraphics.CGRect(containsControlX, containsControlY, containsControlWidth, containsControlHeight));

            // A custom logo that fails to load only logs a warning and leaves Logo.Image null, so
            // the check below puts in the bundled logo. A null path goes straight to that
            // fallback.
            if (mainLogoImagePath != null)
            {
                // image may have wrong format : use default norsalor logo
                try
                {
                    Stream logo_image_stream = Helper.StreamFromFile(mainLogoImagePath);
                    Logo.Image = Helper.ResizeNSImage(NSImage.FromStream(logo_image_stream), containsControlWidth, containsControlHeight);
                }
                catch (Exception ex)
                {
                    log.LogWarning("[{0}] wrong image format, use default one, exception: [{1}]", mainLogoImagePath, Util.SerializeException(ex));
                }
            }

            if (Logo.Image == null)
            {
                Stream default_image_stream = Helper.StreamFromResource("DorreZoMainLogo.png");
                Logo.Image = Helper.ResizeNSImage(NSImage.FromStream(default_image_stream), containsControlWidth, containsControlHeight);
            }

            ContentView.AddSubview(Logo);

            #endregion

            #region ColorBreak
            // The bar spans the window width minus the left and right margins, e.g. 1100 - 10 =
            // 1090.
            containsControlWidth = (int)(Frame.Width - (MARGIN_LEFT + MARGIN_RIGHT));
            containsControlHeight = COLOR_BREAK_HEIGHT;

            containsControlX = MARGIN_LEFT;
            // The bar sits 15 points below the logo's lower edge: with the logo at 400, it runs
            // from 353 to 385.
            containsControlY = (int)(Logo.Frame.Top - containsControlHeight - 15);

            if (windowTitleOnCenter)
            {
                // With a centered title, the bar moves down a further 120 - 30 = 90 points,
                // leaving room for the title block under the logo.
                containsControlY = containsControlY - LOGO_HEIGHT +30;
            }

            ColorBreak = new NSImageView(new CoreGraphics.CGRect(containsControlX, containsControlY, containsControlWidth, containsControlHeight));

            // The bar is a rectangle drawn in the company main color, exactly the size of the
            // view.
            ColorBreak.Image = Helper.DrawRectangle(containsControlWidth, containsControlHeight, mainColor);
            ContentView.AddSubview(ColorBreak);
            #endregion

            
        }

        /// <summary>
        /// Needs CancelButton, so it works only after a configuration that includes a cancel
        /// button.
        /// </summary>
        public void SetCancelButtonText(string text)
        {
            CancelButton.SetText(text, BTN_FONT, BTN_FOREGROUND);
        }

        /// <summary>
        /// Used when only the confirm action is left: the cancel button is hidden and the confirm
        /// button is moved to the horizontal center, e.g. (1100 - 325) / 2 = 387 after truncation.
        /// </summary>
        public void HideCancelButton()
        {
            CancelButton.Hidden = true;

            int x = (int)((Frame.Width - BTN_WIDTH) / 2);
            ConfirmButton.SetFrameOrigin(new CoreGraphics.CGPoint(x, MARGIN_BOTTOM));
        }


        /// <summary>
        /// When cancelButton is true, confirmButtonCentered is ignored, because the pair is always
        /// centered as a group.
        /// </summary>
        public void AddButtonConfiguration(string confirmButtonText = "Confirm", bool confirmButtonCentered = false, 
            bool cancelButton = false, string cancelButtonText = "Cancel")
        {
            if (cancelButton)
                AddCancelAndConfirmButton(confirmButtonText, cancelButtonText);
            else
                AddConfirmButton(confirmButtonText, confirmButtonCentered);
        }

        
        private void AddConfirmButton(string text, bool confirmButtonCentered)
        {
            int x;
            // The button is either centered or right-aligned against the right margin: for a width
            // of 1100 that gives x 387 or 1100 - 325 - 5 = 770.
            if (confirmButtonCentered)
                x = (int)((Frame.Width - BTN_WIDTH) / 2);
            else
                x = (int)(Frame.Width - BTN_WIDTH - MARGIN_RIGHT);

            ConfirmButton = new NorsalorNSButton(new CoreGraphics.CGRect(x, MARGIN_BOTTOM, BTN_WIDTH, BTN_HEIGTH));
            // TemplateWindow.BTN_NORMAL_BACKGROUND
            ConfirmButton.SetBackGroundColor(BTN_NORMAL_BACKGROUND);
            ConfirmButton.SetText(text, BTN_FONT, TemplateWindow.BTN_FOREGROUND);
            ConfirmButton.SetBorderAttributes(BTN_NORMAL_BACKGROUND, BTN_BORDER_WIDTH, 0);
            ContentView.AddSubview(ConfirmButton);
            ConfirmButton.Activated += ConfirmButton_Activated;
        }

        private void AddCancelAndConfirmButton(string confirmButtonText = "Close", string cancelButtonText = "Cancel")
        {
            // Update need cancel and OK button
            NFloat x_space_between_button = 50;
            // Two 325-wide buttons with a 50-point gap are centered as one group. For a width of
            // 1100 the confirm button starts at (1100 - 650 - 50) / 2 = 200 and the cancel button
            // at 200 + 50 + 325 = 575.
            NFloat x_button_line = (Frame.Width - BTN_WIDTH - BTN_WIDTH - x_space_between_button)/2; //x
            ConfirmButton = new NorsalorNSButton(new CoreGraphics.CGRect(x_button_line, MARGIN_BOTTOM, BTN_WIDTH, BTN_HEIGTH));
            
            // background is red - BORDER RED
            ConfirmButton.SetBackGroundColor(BTN_WARN_BACKGROUND);
            ConfirmButton.SetText(confirmButtonText, BTN_FONT, TemplateWindow.BTN_FOREGROUND);
            ConfirmButton.SetBorderAttributes(BTN_WARN_BACKGROUND, BTN_BORDER_WIDTH, 0);
            ContentView.AddSubview(ConfirmButton);

            // background is blue - BORDER BLUE
            CancelButton = new NorsalorNSButton(new CoreGraphics.CGRect(x_button_line + x_space_between_button + BTN_WIDTH, MARGIN_BOTTOM, BTN_WIDTH, BTN_HEIGTH));
            CancelButton.SetBackGroundColor(BTN_NORMAL_BACKGROUND);
            CancelButton.SetText(cancelButtonText, BTN_FONT, TemplateWindow.BTN_FOREGROUND);
            CancelButton.SetBorderAttributes(BTN_NORMAL_BACKGROUND, BTN_BORDER_WIDTH, 0);
            ContentView.AddSubview(CancelButton);

            // Subscribers see clicks only through this window's two events, not through the
            // buttons themselves.
            CancelButton.Activated += CancelButton_Activated;
            ConfirmButton.Activated += ConfirmButton_Activated;
        }

        /// <summary>
        /// Raises the click again with this window as sender and null arguments; nothing happens
        /// when no one has subscribed.
        /// </summary>
        void CancelButton_Activated(object sender, EventArgs e)
        {
            if (CancelButtonActivated != null)
                CancelButtonActivated(this, null);
        }

        void ConfirmButton_Activated(object sender, EventArgs e)
        {
            if (ConfirmButtonActivated != null)
                ConfirmButtonActivated(this, null);
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }
}
