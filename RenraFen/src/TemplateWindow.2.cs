/*
 * Provides a branded window template and its styled button. The TemplateWindow constructor
 * replaces the content view and places the company logo at the top left, falling back to a bundled
 * image. It puts a band in the company main colour below the logo, with every position derived
 * from the frame size and margins, and the top margins grow by 20 when the window has a title bar.
 * Callers then add a title with SetWindowTitle, an optional date with SetDateLabel, and buttons
 * with AddButtonConfiguration. Button clicks are re-raised as ConfirmButtonActivated or
 * CancelButtonActivated with the window as sender. NorsalorNSButton draws its background as a
 * solid image, styles its border through its layer and remembers its font and colour so UpdateText
 * can restyle new text.
 */
using System;
using System.Drawing;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using NLog;
using Rainbow;
using Sentry;
using NSApplication = AppKit.NSApplication;
using NSTextField = AppKit.NSTextField;
using Rainbow.Events;
using Norsalor.Common;

namespace RenraFen
{
	public class TemplateWindow : NSWindow
	{
        private static readonly NLog.Logger log = LogConfigurator.GetLogger(typeof(TemplateWindow));

        /// <summary>
        /// Colours are hex strings that Helper.NSColorFromHexString turns into NSColor values
        /// wherever they are applied.
        /// </summary>
        public static readonly string BTN_NORMAL_BACKGROUND = "#1C2C5D";
        public static readonly string BTN_WARN_BACKGROUND = "#FF0000";
        private static readonly string BTN_FOREGROUND= "#FFFFFF";
        private static readonly string ANSWER_FONT_NAME = "Avenir";
        private static readonly int ANSWER_FONT_SIZE = 20;
        public static readonly NSFont ANSWER_FONT = NSFont.FromFontName(ANSWER_FONT_NAME, ANSWER_FONT_SIZE);
        private static readonly string BTN_FONT_NAME = "Avenir Heavy";
        private static readonly int BTN_FONT_SIZE = 28;
        private static readonly NSFont BTN_FONT = NSFont.FromFontName(BTN_FONT_NAME, BTN_FONT_SIZE);
        public static readonly string TEXT_FONT_NAME = "Avenir";
        public static readonly string TEXT_FONT_NAME_BOLD = "Avenir Heavy";
        public static readonly int TEXT_FONT_SIZE = 28;
        public static readonly int TEXT_FONT_SIZE_BIG = 50;
        public static readonly NSFont TEXT_FONT = NSFont.FromFontName(TEXT_FONT_NAME, TEXT_FONT_SIZE);
        public static readonly NSFont TEXT_FONT_BOLD = NSFont.FromFontName(TEXT_FONT_NAME_BOLD, TEXT_FONT_SIZE);
        public static readonly NSFont TEXT_FONT_BOLD_BIG = NSFont.FromFontName(TEXT_FONT_NAME_BOLD, TEXT_FONT_SIZE_BIG);
        private static readonly int BTN_BORDER_WIDTH = 5;
        private static readonly int BTN_WIDTH = 325;
        private static readonly int BTN_HEIGTH = 85;
        public static readonly int LOGO_WIDTH = 360;
        public static readonly int LOGO_HEIGHT = 120;

        /// <summary>
        /// Height of the coloured band drawn below the logo.
        /// </summary>
        public static readonly int COLOR_BREAK_HEIGHT = 32;
		private NSImageView Logo;
        public NSImageView ColorBreak;
        private NorsalorNSButton CancelButton;
        public NorsalorNSButton ConfirmButton;
        private NSTextField titleLabel;
        private NSTextField dateLabel;

        // default margins
        public readonly int MARGIN_LEFT = 5;
        public readonly int MARGIN_RIGHT = 5;
        public readonly int MARGIN_BOTTOM = 5;
        /// <summary>
        /// MARGIN_TOP and LOGO_MARGIN_TOP are not readonly because the constructor adds 20 to each
        /// for titled windows.
        /// </summary>
        public int MARGIN_TOP = 5;
        public readonly int LOGO_MARGIN_LEFT = 30;
        public int LOGO_MARGIN_TOP = 10;
        /// <summary>
        /// Set only by the constructor. It switches SetWindowTitle between two layouts and is the
        /// condition SetDateLabel requires before it does anything.
        /// </summary>
        private bool WindowTitleOnCenter = false;

        public event EventHandler<EventArgs> ConfirmButtonActivated;
        public event EventHandler<EventArgs> CancelButtonActivated;

        public TemplateWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public TemplateWindow(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// A non-empty title such as "Login" gives "Norsalor Notifier - Login", and a null or empty
        /// one clears the title.
        /// </summary>
        public void SetWindowBarTitle(string barTitle)
        {
            if (!String.IsNullOrEmpty(barTitle))
                Title = "Norsalor Notifier" + (String.IsNullOrEmpty(barTitle) ? "" : " - " + barTitle);
            else
                this.Title = "";
        }

        /// <summary>
        /// Does nothing unless the window was built with the title centred. The label is created on
        /// the first call, and later calls only change its text and colour. It relies on Logo,
        /// which the main constructor creates.
        /// </summary>
        public void SetDateLabel(string strDate, string hexColor)
        {
            if (!this.WindowTitleOnCenter)
                return;
            if (this.dateLabel == null)
            {
                int width = (int)(this.Frame.Width - this.Logo.Frame.Right - (this.MARGIN_RIGHT * 2));
                int height = 40;
                int left = (int)(this.Logo.Frame.Right + this.MARGIN_RIGHT);
                // The label is vertically centred on the logo. For a 550-high titled frame,
                // LOGO_MARGIN_TOP is 30, so top = 550 - 30 - (40 + 120) / 2 = 440. The label spans
                // 440 to 480, centred at 460 like the logo, which spans 400 to 520.
                int top = (int)(this.Frame.Height - this.LOGO_MARGIN_TOP - ((height + LOGO_HEIGHT) / 2));

                this.dateLabel = new NSTextField(new CGRect(left, top, width, height))
                {
                    BackgroundColor = NSColor.Clear,
                    Font = TEXT_FONT,
                    LineBreakMode = NSLineBreakMode.ByWordWrapping,
                    Editable = false,
                    Bezeled = false,
                    Alignment = NSTextAlignment.Right,
                    UsesSingleLineMode = false,
                };
                this.dateLabel.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
                ((NSTextFieldCell)this.dateLabel.Cell).Wraps = true;
                ((NSTextFieldCell)this.dateLabel.Cell).Scrollable = false;
                this.ContentView.AddSubview(this.dateLabel);
            }
            this.dateLabel.TextColor = Helper.NSColorFromHexString(hexColor);
            this.dateLabel.StringValue = strDate;
        }


        /// <summary>
        /// Creates the label on the first call only. Later calls change the colour, font and text,
        /// but the frame, including the height chosen by big, stays as the first call set it.
        /// </summary>
        public void SetWindowTitle(string title, string hexColor, bool big = true)
		{
            if (this.titleLabel == null)
            {
                int width, height, left, top;
                if (this.WindowTitleOnCenter)
                {
                    // Centred layout: the full width between the margins, 120 high, placed 15
                    // below the logo.
                    width = (int)(this.Frame.Width - MARGIN_LEFT - MARGIN_RIGHT);
                    height = LOGO_HEIGHT;
                    left = this.MARGIN_LEFT;
                    top = (int)(this.Logo.Frame.Top - height - 15);
                } else
                {
                    width = (int)(this.Frame.Width - this.Logo.Frame.Right - (this.MARGIN_RIGHT * 2));
                    height = big? 80 : 40;
                    left = (int)(this.Logo.Frame.Right + this.MARGIN_RIGHT);
                    // Beside the logo and vertically centred on it. With big true, the height is
                    // 80, so for a 550-high titled frame top = 550 - 30 - 200 / 2 = 420, spanning
                    // 420 to 500 with its centre at 460.
                    top = (int)(this.Frame.Height - this.LOGO_MARGIN_TOP - ((height + LOGO_HEIGHT) / 2));
                }

                this.titleLabel = new NSTextField(new CGRect(left, top, width, height))
                {
                    BackgroundColor = NSColor.Clear,
                    LineBreakMode = NSLineBreakMode.ByWordWrapping,
                    Editable = false,
                    Bezeled = false,
                    Alignment = NSTextAlignment.Center,
                    UsesSingleLineMode = false,
                };
                this.titleLabel.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
                ((NSTextFieldCell)this.titleLabel.Cell).Wraps = true;
                ((NSTextFieldCell)this.titleLabel.Cell).Scrollable = false;
                this.ContentView.AddSubview(this.titleLabel);
            }

            this.titleLabel.TextColor = Helper.NSColorFromHexString(hexColor);
            this.titleLabel.Font = big? TEXT_FONT_BOLD_BIG : TEXT_FONT_BOLD;
            titleLabel.StringValue = title;
		}

        public TemplateWindow(string windowBarTitle, bool windowTitleOnCenter, CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation)
		{
            // adjust margins when title bar is present
            if ((aStyle & NSWindowStyle.Titled) == NSWindowStyle.Titled)
            {
                // Moves content down by 20 so it clears the title bar. This must happen before the
                // logo position below is computed.
                this.LOGO_MARGIN_TOP += 20;
                this.MARGIN_TOP += 20;
            }
            this.WindowTitleOnCenter = windowTitleOnCenter;

            SetWindowBarTitle(windowBarTitle);
            this.BackgroundColor = NSColor.White;

            string colorBreak = NorsalorCore.Instance.GetCompanyMainColor();

            #region Logo
            string pathLogo = NorsalorCore.Instance.GetCompanyMainLogoPath();
            // A fresh content view sized to the window frame. Every element the template and its
            // callers add goes into it.
            ContentView = new NSView(this.Frame);

            int logoWidth = LOGO_WIDTH;
            int logoHeight = LOGO_HEIGHT;
            int logoLeft = LOGO_MARGIN_LEFT;
            // For a 550-high titled frame: 550 - 120 - 30 = 400, so the logo spans 400 to 520.
            int logoTop = (int)(this.Frame.Height - LOGO_HEIGHT - this.LOGO_MARGIN_TOP);
            Logo = new NSImageView(new CGRect(logoLeft, logoTop, logoWidth, logoHeight));
            if (pathLogo != null)
            { 
                try
                {
                    Logo.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromFile(pathLogo)), logoWidth, logoHeight);
                }
                catch (Exception x)
                {
                    log.Warn("[TemplateWindow] [{0}] wrong image format, use default one, exception: [{1}]", pathLogo, Util.SerializeException(x));
                }
            } 
            // Reached with a null Image either when no path was given or when loading the file
            // threw an exception.
            if (Logo.Image == null)
                Logo.Image = Helper.ResizeNSImage(NSImage.FromStream(Helper.StreamFromResource("DorreZoMainLogo.png")), logoWidth, logoHeight);
            ContentView.AddSubview(Logo);
            #endregion

            // color break
            logoWidth = (int)(this.Frame.Width - MARGIN_LEFT - MARGIN_RIGHT);
            logoHeight = COLOR_BREAK_HEIGHT;
            logoLeft = MARGIN_LEFT;
            // 15 below the logo: 400 - 32 - 15 = 353 in the example above. In the centred layout
            // the band moves a further 120 - 30 = 90 down, to 263.
            logoTop = (int)(this.Logo.Frame.Top - logoHeight - 15);
            if (windowTitleOnCenter)
            {
                logoTop -= LOGO_HEIGHT - 30;
            }
            this.ColorBreak = new NSImageView(new CGRect(logoLeft, logoTop, logoWidth, logoHeight));
            this.ColorBreak.Image = Helper.DrawRectangle(logoWidth, logoHeight, colorBreak);
            ContentView.AddSubview(this.ColorBreak);
        }

        /// <summary>
        /// CancelButton exists only after AddButtonConfiguration was called with cancelButton true,
        /// and before that this call and HideCancelButton fail.
        /// </summary>
        public void SetCancelButtonText(string text)
        {
            this.CancelButton.SetText(text, BTN_FONT, BTN_FOREGROUND);
        }

        public void HideCancelButton()
        {
            this.CancelButton.Hidden = true;
            // Re-centres the Confirm button: (1000 - 325) / 2 = 337 for a 1000-wide frame.
            var left = (int)((this.Frame.Width-BTN_WIDTH) / 2);
            this.ConfirmButton.SetFrameOrigin(new CGPoint(left, this.MARGIN_BOTTOM));
        }

        /// <summary>
        /// When cancelButton is true, confirmButtonCentered has no effect, because the pair is
        /// always centred together.
        /// </summary>
        public void AddButtonConfiguration(string confirmButtonText = "Confirm", bool confirmButtonCentered = false, bool cancelButton = false, string cancelButtonText = "Cancel")
        {
            if (cancelButton)
                AddCancelAndConfirmButton(confirmButtonText, cancelButtonText);
            else
                AddConfirmButton(confirmButtonText, confirmButtonCentered);
        }

        private void AddConfirmButton(string text, bool confirmButtonCentered)
        {
            int left;
            if (confirmButtonCentered)
                left = (int)((this.Frame.Width - BTN_WIDTH) / 2);
            else 
                left = (int)(this.Frame.Width - BTN_WIDTH - MARGIN_RIGHT);
            ConfirmButton = new NorsalorNSButton(new CGRect(left, this.MARGIN_BOTTOM, BTN_WIDTH, BTN_HEIGTH));
            ConfirmButton.SetBackGroundColor(BTN_NORMAL_BACKGROUND);
            ConfirmButton.SetText(text, BTN_FONT, BTN_FOREGROUND);
            ConfirmButton.SetBorderAttributes(BTN_NORMAL_BACKGROUND, BTN_BORDER_WIDTH, 0);
            ContentView.AddSubview(ConfirmButton);
            ConfirmButton.Activated += ConfirmButton_Activated;
        }

        private void AddCancelAndConfirmButton(string confirmButtonText = "Close", string cancelButtonText = "Cancel")
        {
            nfloat betweenButtonMargin = 50;
            // Centres the pair with a 50 gap: (1000 - 325 - 325 - 50) / 2 = 150. Confirm then sits
            // at 150 and Cancel at 150 + 50 + 325 = 525.
            nfloat left = (this.Frame.Width - BTN_WIDTH - BTN_WIDTH - betweenButtonMargin) / 2;

            ConfirmButton = new NorsalorNSButton(new CGRect(left, this.MARGIN_BOTTOM, BTN_WIDTH, BTN_HEIGTH));
            // In the two-button layout, Confirm uses the warning colour and Cancel uses the normal
            // colour.
            ConfirmButton.SetBackGroundColor(BTN_WARN_BACKGROUND);
            ConfirmButton.SetText(confirmButtonText, BTN_FONT, BTN_FOREGROUND);
            ConfirmButton.SetBorderAttributes(BTN_WARN_BACKGROUND, BTN_BORDER_WIDTH, 0);
            ContentView.AddSubview(ConfirmButton);

            CancelButton = new NorsalorNSButton(new CGRect(left + betweenButtonMargin + BTN_WIDTH, this.MARGIN_BOTTOM, BTN_WIDTH, BTN_HEIGTH));
            CancelButton.SetBackGroundColor(BTN_NORMAL_BACKGROUND);
            CancelButton.SetText(cancelButtonText, BTN_FONT, BTN_FOREGROUND);
            CancelButton.SetBorderAttributes(BTN_NORMAL_BACKGROUND, BTN_BORDER_WIDTH, 0);
            ContentView.AddSubview(CancelButton);

            CancelButton.Activated += CancelButton_Activated;
            ConfirmButton.Activated += ConfirmButton_Activated;
        }

        private void CancelButton_Activated(object sender, EventArgs e)
        {
            // Subscribers receive this window as sender and null instead of an EventArgs instance.
            if (CancelButtonActivated != null)
                CancelButtonActivated(this, null);
        }

        private void ConfirmButton_Activated(object sender, EventArgs e)
        {
            if (ConfirmButtonActivated != null)
                ConfirmButtonActivated(this, null);
        }

		public override void AwakeFromNib () {
			base.AwakeFromNib ();
		}
	}

    public class NorsalorNSButton : NSButton
    {
        private NSFont font = null;
        private string hexColor = null;

        /// <summary>
        /// A plain NSButtonCell replaces the default cell. The view is made layer-backed so that
        /// SetBorderAttributes finds a Layer to style.
        /// </summary>
        public NorsalorNSButton(CGRect rect) : base(rect)
        {
            Cell = new NSButtonCell();
            this.WantsLayer = true;
        }

        public void SetBackGroundColor(string hexColor)
        {
            // The image is drawn at the frame size current when this is called and is not redrawn
            // if the button is later resized.
            Image = Helper.DrawRectangle((int)this.Frame.Width, (int)this.Frame.Height, hexColor);
            
            
        }

        public void SetBorderAttributes(string hexColor, nfloat borderWidth, nfloat cornerRadius)
        {
            Bordered = true;
            if (Layer != null)
            {
                // MasksToBounds clips the background image to the layer's rounded corners when
                // cornerRadius is above zero.
                Layer.MasksToBounds = true;
                Layer.BorderColor = Helper.NSColorFromHexString(hexColor).CGColor;
                Layer.BorderWidth = borderWidth;
                Layer.CornerRadius = cornerRadius;
            }
        }

        public void UpdateText(string text)
        {
            // Does nothing until SetText has run at least once, because until then no font or
            // colour has been stored.
            if (this.font == null || this.hexColor == null)
                return;
            SetText(text, this.font, this.hexColor);
        }

        public void SetText(string text, NSFont font, string hexColor)
        {
            this.font = font;
            this.hexColor = hexColor;
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Center;

            // Centring, colour and font each apply to the whole string. The text must not be null,
            // because its Length is read here.
            NSRange range = new NSRange(0, text.Length);
            NSMutableAttributedString mutableText = new NSMutableAttributedString(text);
            mutableText.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
            mutableText.AddAttribute(NSStringAttributeKey.ForegroundColor, Helper.NSColorFromHexString(hexColor), range);
            mutableText.AddAttribute(NSStringAttributeKey.Font, font, range);
            AttributedTitle = mutableText;
        }
    }
}
