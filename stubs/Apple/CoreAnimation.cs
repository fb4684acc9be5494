/*
 * Stand-in of the Apple CoreAnimation API, not the real thing: the CALayer members the macOS
 * front-end (RenraFen) sets, kept as plain values.
 */
using System.Runtime.InteropServices;
using CoreGraphics;

namespace CoreAnimation
{
	public class CALayer
	{
		public bool MasksToBounds { get; set; }
		public CGColor BorderColor { get; set; }
		public NFloat BorderWidth { get; set; }
		public NFloat CornerRadius { get; set; }
		public CGPoint Position { get; set; }
	}
}
