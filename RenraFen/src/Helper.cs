/*
 * Static utilities for AppKit imaging and stream loading. Three methods render through a temporary
 * CGBitmapContext with 8 bits per component, 4 bytes per pixel and premultiplied alpha first. Each
 * then wraps the resulting CGImage in a new NSImage: a solid-colour rectangle, one image
 * composited over another, and an aspect-preserving resize. Colours come from
 * NSColorFromHexString, which falls back to gray. The stream helpers copy a TIFF encoding, a file
 * or an embedded resource into a stream positioned at its start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using CoreGraphics;
using Foundation;

namespace RenraFen
{
    public class Helper
    {
        public static NSImage DrawRectangle(int w, int h, string hexColor)
        {
            NSImage img = null;
            // Passing IntPtr.Zero lets Core Graphics allocate the pixel buffer; w * 4 is the row
            // stride for four 8-bit channels.
            using (CGBitmapContext ctx = new CGBitmapContext(IntPtr.Zero, w, h, 8, w * 4, NSColorSpace.GenericRGBColorSpace.ColorSpace, CGImageAlphaInfo.PremultipliedFirst))
            {
                CGSize sz = new CGSize(w, h);
                CGPath path = new CGPath();

                path.AddRect(new CGRect(0, 0, w, h));
                path.CloseSubpath();

                ctx.AddPath(path);
                // An unparseable colour string fills the rectangle with gray rather than failing.
                ctx.SetFillColor(NSColorFromHexString(hexColor).CGColor);
                ctx.DrawPath(CGPathDrawingMode.Fill);

                using (CGImage cgimg = ctx.ToImage())
                {
                    img = new NSImage(cgimg, sz);
                }

            }

            return img;
        }

        public static NSColor NSColorFromHexString(string hex)
        {
            // Gray is returned for null input, for unsupported lengths and for any parse failure.
            NSColor color = NSColor.Gray;
            if (hex == null) return color;
            string r = hex;
            if (r.StartsWith("#")) r = r.Substring(1);
            string a = null;
            string red = null;
            string green = null;
            string blue = null;

            // The length after an optional leading '#' decides the format: 4 means ARGB, 8 means
            // AARRGGBB, and anything else gets alpha FF. For example, '8F80' gives alpha '88' and
            // leaves 'F80' for the colour part.
            if (r.Length == 4)
            {
                // #ARGB format
                a = r.Substring(0, 1);
                r = r.Substring(1);

                a = a + a;
            }
            else if (r.Length == 8)
            {
                // #AARRGGBB format
                a = r.Substring(0, 2);
                r = r.Substring(2);
            }
            else
            {
                a = "FF";
            }

            // Single digits are doubled, so 'F80' becomes red FF, green 88 and blue 00. Any other
            // remaining length, such as five characters, leaves red null and the gray default
            // stands.
            if (r.Length == 3)
            {
                // RGB format
                red = r.Substring(0, 1);
                green = r.Substring(1, 1);
                blue = r.Substring(2, 1);
                red = red + red;
                green = green + green;
                blue = blue + blue;
            }
            else if (r.Length == 6)
            {
                // RRGGBB format
                red = r.Substring(0, 2);
                green = r.Substring(2, 2);
                blue = r.Substring(4, 2);
            }

            if (red != null)
            {
                // Non-hex characters make int.Parse throw, and the catch below leaves the gray
                // default in place.
                try
                {
                    int av = int.Parse(a, NumberStyles.HexNumber);
                    int rv = int.Parse(red, NumberStyles.HexNumber);
                    int gv = int.Parse(green, NumberStyles.HexNumber);
                    int bv = int.Parse(blue, NumberStyles.HexNumber);
                    // Each component is an integer from 0 to 255 at this point and is passed to
                    // NSColor.FromRgba in that form.
                    color = NSColor.FromRgba(rv,gv,bv,av);
                }
                catch
                {
                    // ignore failures
                }
            }
            return color;
        }

        public static NSImage DrawImage(NSImage imgSrc, NSImage imgDst, float xDest, float yDest)
        {
            NSImage img = null;
            using (CGImage imgSrcValue = imgSrc.CGImage)
            {
                using (CGImage imgDstValue = imgDst.CGImage)
                {
                    // The output canvas takes the destination image's pixel dimensions, so any
                    // part of the source drawn outside it is clipped.
                    using (CGBitmapContext ctx = new CGBitmapContext(IntPtr.Zero, imgDstValue.Width, imgDstValue.Height, 8, imgDstValue.Width * 4, NSColorSpace.GenericRGBColorSpace.ColorSpace, CGImageAlphaInfo.PremultipliedFirst))
                    {
                        CGSize sz = new CGSize(imgDstValue.Width, imgDstValue.Height);
                        ctx.DrawImage(new CGRect(0, 0, imgDstValue.Width, imgDstValue.Height), imgDstValue);
                        // Draws the source at its own pixel size over the destination. Core
                        // Graphics puts the origin at the bottom-left, so yDest counts up from the
                        // bottom edge.
                        ctx.DrawImage(new CGRect(xDest, yDest, imgSrcValue.Width, imgSrcValue.Height), imgSrcValue);
                        using (CGImage cgimg = ctx.ToImage())
                        {
                            img = new NSImage(cgimg, sz);
                        }
                    }
                }
            }

            return img;
        }

        public static NSImage ResizeNSImage(NSImage imgSrc, int imgWidth, int imgHeight)
        {
            if (imgSrc == null) return null;

            CGSize sz = imgSrc.Size;

            // Picks the smaller scale so the whole image fits. Example: a 200x100 source into
            // 50x50 gives ratio min(0.25, 0.5) = 0.25, so it is drawn at 50x25.
            double ratio = Math.Min((float)imgWidth / (float)sz.Width, (float)imgHeight / (float)sz.Height);

            float width = (float)(ratio * sz.Width);
            float height = (float)(ratio * sz.Height);

            // fit the smallest
            float xPos = (imgWidth - width) / 2;
            // Centres the scaled image. In the example above xPos is 0 and yPos is 12.5, leaving
            // transparent bands above and below.
            float yPos = (imgHeight - height) / 2;

            NSImage img = null;
            using (CGImage imgValue = imgSrc.CGImage)
            {
                using (CGBitmapContext ctx = new CGBitmapContext(IntPtr.Zero, imgWidth, imgHeight, 8, imgWidth * 4, NSColorSpace.GenericRGBColorSpace.ColorSpace, CGImageAlphaInfo.PremultipliedFirst))
                {
                    ctx.DrawImage(new CGRect(xPos, yPos, width, height), imgValue);

                    using (CGImage cgimg = ctx.ToImage())
                    {
                        img = new NSImage(cgimg, new CGSize(imgWidth, imgHeight));
                    }
                }
            }

            return img;
        }


        public static Stream StreamFromNSImage(NSImage image)
        {
            Stream stream = null;
            if (image != null)
            {
                // Encodes the image as TIFF; the result is null for a null image or when no TIFF
                // data is produced.
                NSData data = image.AsTiff();
                if (data != null)
                    stream = data.AsStream();
            }
            return stream;
        }

        public static Stream StreamFromFile(string path)
        {
            Stream stream = null;
            if (File.Exists(path))
            {
                // Copies the contents into memory so the file is closed before returning and the
                // caller's stream does not depend on it. A missing file yields null.
                using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    stream = new MemoryStream();
                    fileStream.CopyTo(stream);
                    stream.Position = 0;
                    fileStream.Close();
                }
            }
            return stream;
        }

        public static Stream StreamFromResource(string resourceName)
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();
            // Matches by the end of the manifest resource name; Single throws when no name, or
            // more than one name, ends with resourceName.
            string name = _assembly.GetManifestResourceNames().Single(str => str.EndsWith(resourceName));
            Stream resourceStream = _assembly.GetManifestResourceStream(name);
            Stream stream = null;
            if (resourceStream != null)
            {
                resourceStream.Position = 0;
                // Copies the resource into a MemoryStream and disposes the resource stream, so the
                // caller owns a seekable stream rewound to position 0.
                stream = new MemoryStream();
                resourceStream.CopyTo(stream);
                resourceStream.Dispose();
                stream.Position = 0;
            }
            return stream;
        }
    }

}
