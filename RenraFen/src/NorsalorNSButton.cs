/*
 * A button that can have a coloured background, a border and styled text. The background is a
 * solid rectangle image drawn at the frame's size. The border uses the backing layer. The title is
 * an attributed string with centred text, a colour and a font. SetText stores the font and colour,
 * so UpdateText can later change the words while keeping the same style.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System.Runtime.InteropServices;

namespace RenraFen
{
	// Button that lets us set background color
	public class NorsalorNSButton : NSButton {
		// These are stored in case we have to redraw our text
		private NSFont font = null;
		private string hexColor = null;

		public NorsalorNSButton (CGRect rect) : base (rect) {
			// A new plain cell replaces the default one.
			Cell = new NSButtonCell ();

			// Required to use the layer code in this class
			this.WantsLayer = true;
		}

		public void SetBackGroundColor (string hexColor) {
			// The image is drawn at the current frame size. A later resize of the button does not
			// redraw it.
			Image = Helper.DrawRectangle ((int)Frame.Width, (int)Frame.Height, hexColor);
		}

		public void SetBorderAttributes (string hexColor, NFloat borderWidth, NFloat cornerRadius) {
			Bordered = true;

			// Layer is non-null because the constructor sets WantsLayer.
			if (Layer != null)
			{
				// MasksToBounds clips the background image to the rounded corners.
				Layer.MasksToBounds = true;

				Layer.BorderColor = Helper.NSColorFromHexString(hexColor).CGColor;
				Layer.BorderWidth = borderWidth;
				Layer.CornerRadius = cornerRadius;
			}
		}

		public void UpdateText(string text) {
			// Until SetText has run once, UpdateText does nothing.
			if (font == null || hexColor == null)
				return;

			SetText (text, this.font, this.hexColor);
		}

		public void SetText (string text, NSFont font, string hexColor)
		{
			// Store these in case we need to update the text later
			this.font = font;
			this.hexColor = hexColor;

			// Text alignment in button
			NSMutableParagraphStyle p_style = new NSMutableParagraphStyle ();
			p_style.Alignment = NSTextAlignment.Center;

			// The range covers the whole title. For "Close", it is (0, 5).
			NSRange range = new NSRange (0, text.Length);
			NSMutableAttributedString attr_string = new NSMutableAttributedString (text);
			attr_string.AddAttribute (NSStringAttributeKey.ParagraphStyle, p_style, range);
			attr_string.AddAttribute (NSStringAttributeKey.ForegroundColor, Helper.NSColorFromHexString(hexColor), range);
			attr_string.AddAttribute (NSStringAttributeKey.Font, font, range);

			AttributedTitle = attr_string;
		}
	}
}
