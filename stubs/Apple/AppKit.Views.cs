/*
 * Stand-in of the Apple AppKit API, not the real thing: the window, view, control, image, colour
 * and font members the macOS front-end (RenraFen) calls. Nothing is drawn: windows remember
 * whether they are shown, controls keep their values. NSControl.PerformClick is an entry point for
 * tests (a click, or Enter in a text field); the window's CloseButton closes it as the user does.
 * NSImage.FromStream takes PNG, JPEG or GIF data only (magic bytes) and keeps the bytes.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSWindowController : NSResponder
	{
		public NSWindowController (IntPtr handle) { }

		public NSWindowController (NSCoder coder) { }

		public NSWindowController (string windowNibName) { }

		public virtual NSWindow Window { get; set; }

		public virtual void WindowDidLoad () { }
	}

	public class NSWindow : NSResponder
	{
		readonly Dictionary<NSWindowButton, NSButton> standardButtons = new Dictionary<NSWindowButton, NSButton> ();

		public NSWindow (IntPtr handle) { }

		public NSWindow (NSCoder coder) { }

		/// <summary>
		/// This stub stores contentRect as Frame and ignores the style, backing and defer
		/// arguments, whereas in AppKit the frame of a titled window is larger than its content
		/// rectangle by the title bar.
		/// </summary>
		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			Frame = contentRect;
			ContentView = new NSView (new CGRect (0, 0, contentRect.Width, contentRect.Height));
		}

		public string Title { get; set; }
		public NSColor BackgroundColor { get; set; }
		public NSView ContentView { get; set; } = new NSView (new CGRect ());
		public CGRect Frame { get; private set; }
		public bool IsVisible { get; private set; }

		public event EventHandler WillClose;

		public void Center ()
		{
			// This stub centres the window exactly on both axes, while AppKit places it somewhat
			// above the vertical centre.
			CGRect screen = NSScreen.Screens [0].VisibleFrame;
			Frame = new CGRect (screen.X + (screen.Width - Frame.Width) / 2, screen.Y + (screen.Height - Frame.Height) / 2, Frame.Width, Frame.Height);
		}

		public void MakeKeyAndOrderFront (NSObject sender) => IsVisible = true;

		public void OrderOut (NSObject sender) => IsVisible = false;

		public void SetFrame (CGRect frameRect, bool display) => Frame = frameRect;

		// The title-bar buttons; a click on CloseButton closes the window (WillClose, then hidden).
		public NSButton StandardWindowButton (NSWindowButton b)
		{
			if (!standardButtons.TryGetValue (b, out NSButton button)) {
				standardButtons [b] = button = new NSButton (new CGRect ());
				if (b == NSWindowButton.CloseButton)
					button.Activated += (sender, e) => {
						WillClose?.Invoke (this, EventArgs.Empty);
						OrderOut (this);
					};
			}
			return button;
		}
	}

	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView> ();

		public NSView (CGRect frameRect) { Frame = frameRect; }

		public CGRect Frame { get; set; }
		public NSView [] Subviews => subviews.ToArray ();
		public bool Hidden { get; set; }
		public bool WantsLayer { get; set; }
		// Views are layer-backed, as on current macOS.
		public CALayer Layer { get; set; } = new CALayer ();
		public NSViewResizingMask AutoresizingMask { get; set; }
		public bool TranslatesAutoresizingMaskIntoConstraints { get; set; }
		public bool NeedsDisplay { get; set; }
		public NSFocusRingType FocusRingType { get; set; }
		public string Identifier { get; set; }
		public nint Tag { get; set; }

		public void AddSubview (NSView aView) => subviews.Add (aView);

		public void SetFrameOrigin (CGPoint newOrigin) => Frame = new CGRect (newOrigin.X, newOrigin.Y, Frame.Width, Frame.Height);

		public void SetContentCompressionResistancePriority (float priority, NSLayoutConstraintOrientation orientation) { }

		// The deepest shown view under aPoint (in the superview's coordinates), or null.
		public NSView HitTest (CGPoint aPoint)
		{
			if (Hidden || aPoint.X < Frame.Left || aPoint.X >= Frame.Right || aPoint.Y < Frame.Top || aPoint.Y >= Frame.Bottom)
				return null;
			var local = new CGPoint (aPoint.X - Frame.X, aPoint.Y - Frame.Y);
			return subviews.AsEnumerable ().Reverse ().Select (v => v.HitTest (local)).FirstOrDefault (v => v != null) ?? this;
		}
	}

	public class NSCell : NSObject
	{
		public bool Wraps { get; set; }
		public bool Scrollable { get; set; }
	}

	public class NSTextFieldCell : NSCell
	{
		public NSAttributedString PlaceholderAttributedString { get; set; }
	}

	public class NSButtonCell : NSCell { }

	public class NSControl : NSView
	{
		public NSControl (CGRect frameRect) : base (frameRect) { }

		public NSCell Cell { get; set; } = new NSCell ();
		public bool Enabled { get; set; } = true;
		public bool Highlighted { get; set; }
		public NSFont Font { get; set; }
		public NSTextAlignment Alignment { get; set; }
		public NSLineBreakMode LineBreakMode { get; set; }
		public string StringValue { get; set; } = "";

		public event EventHandler Activated;

		public void SendActionOn (NSEventType mask) { }

		// Test entry point: the user clicks the control (Enter in a text field); nothing when disabled.
		public void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			NSApplication.SharedApplication.CurrentEvent = new NSEvent (NSEventType.LeftMouseDown, new CGPoint (Frame.X, Frame.Y));
			Activated?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField (CGRect frameRect) : base (frameRect) { Cell = new NSTextFieldCell (); }

		public new NSTextFieldCell Cell { get => (NSTextFieldCell)base.Cell; set => base.Cell = value; }
		public NSColor BackgroundColor { get; set; }
		public NSColor TextColor { get; set; }
		public bool Editable { get; set; }
		public bool Bezeled { get; set; }
		public bool UsesSingleLineMode { get; set; }
	}

	public class NSButton : NSControl
	{
		public NSButton (CGRect frameRect) : base (frameRect) { }

		public NSImage Image { get; set; }
		public bool Bordered { get; set; }
		public NSAttributedString AttributedTitle { get; set; }
	}

	public class NSImageView : NSControl
	{
		public NSImageView (CGRect frameRect) : base (frameRect) { }

		public NSImage Image { get; set; }
	}

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator (CGRect frameRect) : base (frameRect) { }

		public bool Bezeled { get; set; }
		public bool Indeterminate { get; set; }
		public NSProgressIndicatorStyle Style { get; set; }
		public NSControlSize ControlSize { get; set; }
		public bool IsDisplayedWhenStopped { get; set; }

		// A regular spinner's natural size.
		public void SizeToFit () => Frame = new CGRect (Frame.X, Frame.Y, 32, 32);

		public void StartAnimation (NSObject sender) { }

		public void StopAnimation (NSObject sender) { }
	}

	public class NSImage : NSObject
	{
		public NSImage () { }

		public NSImage (CGImage cgImage, CGSize size)
		{
			CGImage = cgImage;
			Size = size;
		}

		public CGImage CGImage { get; }
		public CGSize Size { get; }
		public bool IsValid => CGImage != null;

		// Throws, as the real one does, when the data is no PNG, JPEG or GIF image.
		public static NSImage FromStream (Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException (nameof (stream));
			var bytes = new MemoryStream ();
			// AppKit also decodes formats such as TIFF and BMP here, which this stub rejects
			// because PixelSize knows only PNG, GIF and JPEG headers.
			stream.CopyTo (bytes);
			byte [] data = bytes.ToArray ();
			CGSize size = PixelSize (data) ?? throw new Exception ("Could not initialize an instance of the type 'AppKit.NSImage': the native 'initWithData:' method returned nil.");
			return new NSImage (new CGImage ((nint)size.Width, (nint)size.Height, data, Array.Empty<object> ()), size);
		}

		// No TIFF is encoded: the bytes the image was read from, null for a drawn one.
		public NSData AsTiff () => CGImage?.Data == null ? null : new NSData (CGImage.Data);

		// The pixel size from a PNG, GIF or JPEG header; null for other data.
		static CGSize? PixelSize (byte [] d)
		{
			if (d.Length >= 24 && d.AsSpan (0, 8).SequenceEqual (new byte [] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }))
				return new CGSize (BinaryPrimitives.ReadInt32BigEndian (d.AsSpan (16)), BinaryPrimitives.ReadInt32BigEndian (d.AsSpan (20)));
			if (d.Length >= 10 && d [0] == 'G' && d [1] == 'I' && d [2] == 'F' && d [3] == '8')
				return new CGSize (d [6] | d [7] << 8, d [8] | d [9] << 8);
			if (d.Length > 3 && d [0] == 0xFF && d [1] == 0xD8 && d [2] == 0xFF)
				for (int i = 2; i + 8 < d.Length && d [i] == 0xFF; i += 2 + (d [i + 2] << 8 | d [i + 3]))
					if (d [i + 1] >= 0xC0 && d [i + 1] <= 0xCF && d [i + 1] != 0xC4 && d [i + 1] != 0xC8 && d [i + 1] != 0xCC)
						return new CGSize (d [i + 7] << 8 | d [i + 8], d [i + 5] << 8 | d [i + 6]);
			return null;
		}
	}

	public class NSColor : NSObject
	{
		NSColor (NFloat red, NFloat green, NFloat blue, NFloat alpha) { CGColor = new CGColor (red, green, blue, alpha); }

		public CGColor CGColor { get; }

		public static NSColor Gray { get; } = new NSColor (0.5f, 0.5f, 0.5f, 1);
		public static NSColor Clear { get; } = new NSColor (0, 0, 0, 0);
		public static NSColor White { get; } = new NSColor (1, 1, 1, 1);
		public static NSColor Black { get; } = new NSColor (0, 0, 0, 1);

		public static NSColor FromRgba (int red, int green, int blue, int alpha) => new NSColor (red / 255f, green / 255f, blue / 255f, alpha / 255f);
	}

	public class NSColorSpace : NSObject
	{
		public static NSColorSpace GenericRGBColorSpace { get; } = new NSColorSpace ();

		public CGColorSpace ColorSpace { get; } = new CGColorSpace ();
	}

	public class NSFont : NSObject
	{
		/// <summary>
		/// This stub always returns a font and ignores both name and size, unlike AppKit, which
		/// returns null when no font has that name.
		/// </summary>
		public static NSFont FromFontName (string fontName, NFloat fontSize) => new NSFont ();
	}

	public class NSMutableParagraphStyle : NSObject
	{
		public NSTextAlignment Alignment { get; set; }
	}

	public static class NSStringAttributeKey
	{
		public static NSString ParagraphStyle { get; } = new NSString ("NSParagraphStyle");
		public static NSString ForegroundColor { get; } = new NSString ("NSColor");
		public static NSString Font { get; } = new NSString ("NSFont");
	}
}
