/*
 * Stand-in of the Apple CoreGraphics API, not the real thing: only the members the macOS front-end
 * (RenraFen) calls. Nothing is rendered: a bitmap context records what is drawn into it (fill
 * colours and images, in order) and ToImage hands that record over as a CGImage.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public NFloat X { get; set; }
		public NFloat Y { get; set; }

		public CGPoint (NFloat x, NFloat y) { X = x; Y = y; }
	}

	public struct CGSize
	{
		public NFloat Width { get; set; }
		public NFloat Height { get; set; }

		public CGSize (NFloat width, NFloat height) { Width = width; Height = height; }
	}

	// The origin is the bottom left corner: Top is Y, Bottom is Y + Height.
	public struct CGRect
	{
		public NFloat X { get; set; }
		public NFloat Y { get; set; }
		public NFloat Width { get; set; }
		public NFloat Height { get; set; }

		public CGRect (NFloat x, NFloat y, NFloat width, NFloat height) { X = x; Y = y; Width = width; Height = height; }

		public NFloat Left => X;
		public NFloat Right => X + Width;
		public NFloat Top => Y;
		public NFloat Bottom => Y + Height;
	}

	public enum CGImageAlphaInfo : uint { PremultipliedFirst = 2 }

	public enum CGPathDrawingMode { Fill = 0 }

	public class CGColorSpace { }

	public class CGColor
	{
		// Red, green, blue, alpha in 0..1.
		public NFloat[] Components { get; }

		internal CGColor (params NFloat[] components) { Components = components; }
	}

	public class CGImage : IDisposable
	{
		public nint Width { get; }
		public nint Height { get; }
		// Stand-in: the file bytes a decoded image came from, or null.
		public byte[] Data { get; }
		// Stand-in: what was drawn into a bitmap context (CGColor fills and CGImages, in order).
		public IReadOnlyList<object> Drawn { get; }

		internal CGImage (nint width, nint height, byte[] data, IReadOnlyList<object> drawn)
		{
			Width = width;
			Height = height;
			Data = data;
			Drawn = drawn;
		}

		public void Dispose () { }
	}

	public class CGPath
	{
		public void AddRect (CGRect rect) { }

		public void CloseSubpath () { }
	}

	public class CGBitmapContext : IDisposable
	{
		readonly nint width, height;
		readonly List<object> drawn = new List<object> ();
		CGColor fillColor;

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
		{
			this.width = width;
			this.height = height;
		}

		public void AddPath (CGPath path) { }

		public void SetFillColor (CGColor color) => fillColor = color;

		public void DrawPath (CGPathDrawingMode mode) => drawn.Add (fillColor);

		public void DrawImage (CGRect rect, CGImage image) => drawn.Add (image);

		public CGImage ToImage () => new CGImage (width, height, null, drawn.ToArray ());

		public void Dispose () { }
	}
}
