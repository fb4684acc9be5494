/*
 * The editable text field of the login form: a plain NSTextField whose Activated event (Enter)
 * submits the form.
 */
using AppKit;
using CoreGraphics;

namespace RenraFen
{
	[Foundation.Register ("EditNSTextField")]
	public class EditNSTextField : NSTextField
	{
		public EditNSTextField (CGRect frameRect) : base (frameRect) { }
	}
}
