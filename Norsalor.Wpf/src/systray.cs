/*
 * Manages the tray icon. It reflects NorsalorCore login events in icon visibility and in a red
 * connection-trouble badge, and turns context-menu choices into events the host uses to open
 * windows. UpdateNotifIcon resolves the company small logo or the bundled default and scales it to
 * 32x32 on the UI dispatcher. When connectionTrouble is set it overlays a 16x16 bullet in the
 * bottom-right corner, then converts the result to a single-image ICO in memory. The static
 * helpers pass images as in-memory streams rewound to position 0, so one stream can be decoded
 * repeatedly; missing files and resources yield null streams, and GetScaled yields null for
 * undecodable images.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Rainbow;
using Norsalor.Common;
using Norsalor.Common.Model;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using WindowsFormsApplication = System.Windows.Forms.Application;

namespace Norsalor.Wpf
{
    public class Systray
    {
        private static readonly ILogger log = LogFactory.CreateLogger<Systray>();

        /// <summary>
        /// Singleton captured once; its login events are subscribed in the constructor.
        /// </summary>
        private readonly NorsalorCore NorsalorCore;

        /// <summary>
        /// Paired with iconPath and re-chosen by UpdateSystayIconPath before each icon rebuild:
        /// true means iconPath names an entry under /Resources, false means a file path.
        /// </summary>
        private bool useIconAsResource = true;

        private string iconPath = "NorsalorMobilitySafetyIcon32x32.png";
        /// <summary>
        /// Size of the connection-trouble bullet; drawn at offset SIZE_ICON - SIZE_BUSY_ICON = 16,
        /// it fills the bottom-right quarter of the 32x32 icon.
        /// </summary>
        private readonly int SIZE_BUSY_ICON = 16;
        private readonly int SIZE_ICON = 32;

        /// <summary>
        /// Drives both the bullet overlay and the visibility of the Connection trouble menu item.
        /// </summary>
        private bool connectionTrouble = false;
        /// <summary>
        /// Kept as fields so UpdateNotifIcon and UpdateDisplay can toggle their visibility;
        /// assigned in CreateContextMenu.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem ConnectionTroubleMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HistoryAlertsMenuItem;
        private readonly System.Windows.Forms.NotifyIcon notifyIcon;


        /// <summary>
        /// Raised with null args from ContextMenuItem_Click; subscribers open the matching window.
        /// </summary>
        public event EventHandler<EventArgs> DisplayExitWindow;
        public event EventHandler<EventArgs> DisplayAboutWindow;
        public event EventHandler<EventArgs> DisplayHistoryWindow;
        public event EventHandler<EventArgs> DisplayOptionsWindow;
        public event EventHandler<EventArgs> DisplayConnectionTroubleWindow;


        /// <summary>
        /// The menu is built before UpdateNotifIcon so the connection-trouble item exists when its
        /// visibility is set. Application.Current must already exist because UpdateNotifIcon
        /// dispatches through it. The icon is not shown until UpdateDisplay(false) sets Visible.
        /// </summary>
        public Systray()
        {
            NorsalorCore = NorsalorCore.Instance;
            NorsalorCore.NorsalorUserLoggued += NorsalorCore_NorsalorUserLoggued;
            NorsalorCore.NorsalorUserUnloggued += NorsalorCore_NorsalorUserUnloggued;
            NorsalorCore.DisplayLoginForm += NorsalorCore_DisplayLoginForm;

            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.MouseUp += NotifyIcon_MouseUp;

            CreateContextMenu();

            SetText("Norsalor Notifier");

            UpdateNotifIcon();
        }

        /// <summary>
        /// While the login form is requested, the tray icon is hidden.
        /// </summary>
        private void NorsalorCore_DisplayLoginForm(object? sender, EventArgs e)
        {
            log.LogDebug("[DisplayLoginForm]");
            UpdateDisplay(true);
        }

        /// <summary>
        /// Logging out counts as connection trouble, so the icon gains the red bullet and the
        /// Connection trouble item appears.
        /// </summary>
        private void NorsalorCore_NorsalorUserUnloggued(object? sender, EventArgs e)
        {
            log.LogDebug("[NorsalorUserUnloggued]");
            connectionTrouble = true;
            UpdateDisplay(false);
        }

        private void NorsalorCore_NorsalorUserLoggued(object? sender, EventArgs e)
        {
            log.LogDebug("[NorsalorUserLoggued]");
            connectionTrouble = false;
            UpdateDisplay(false);
        }

        /// <summary>
        /// Re-read on every rebuild, so a company logo configured later is picked up; a null path
        /// falls back to the bundled icon.
        /// </summary>
        private void UpdateSystayIconPath()
        {
            var path = NorsalorCore.GetCompanySmallLogoPath();
            if (path == null)
            {
                useIconAsResource = true;
                iconPath = "NorsalorMobilitySafetyIcon32x32.png";
            }
            else
            {
                useIconAsResource = false;
                iconPath = path;
            }
        }

        /// <summary>
        /// Only a right-button release opens the menu; other buttons are ignored here.
        /// </summary>
        private void NotifyIcon_MouseUp(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                DisplayContextMenu();
            }
        }

        /// <summary>
        /// Rebuilds only when the flag actually changes, avoiding a redundant decode and redraw;
        /// unlike UpdateDisplay it does not change visibility.
        /// </summary>
        public void SetConnectionTrouble(bool trouble)
        {
            if (trouble != connectionTrouble)
            {
                connectionTrouble = trouble;
                UpdateNotifIcon();
            }
        }

        /// <summary>
        /// The source image is loaded on the calling thread, while scaling, compositing and the
        /// NotifyIcon update run on the UI dispatcher.
        /// </summary>
        private void UpdateNotifIcon()
        {
            Stream mainIconStream;
            log.LogDebug("");
            UpdateSystayIconPath();
            if (useIconAsResource)
            {
                mainIconStream = GetStreamFromResource(iconPath);
            }
            else
            {
                mainIconStream = GetStreamFromFile(iconPath);
            }

            // Dispatch to UI thread (this method could be called from another thread)
            Application.Current.Dispatcher.Invoke(() =>
            {
                // GetScaled returns null for a null or undecodable stream, which triggers the
                // default-icon fallback below.
                mainIconStream = GetScaled(mainIconStream, SIZE_ICON, SIZE_ICON);

                // If we got an error with the file, use the default icon
                if (mainIconStream == null)
                {
                    log.LogWarning("[{0}] icon wrong file or file does not exist, use default icon", iconPath);
                    mainIconStream = GetStreamFromResource("NorsalorMobilitySafetyIcon32x32.png");
                    mainIconStream = GetScaled(mainIconStream, SIZE_ICON, SIZE_ICON);
                }

                if (connectionTrouble)
                {
                    var bulletImg = GetStreamFromResource("red_bullet.png");
                    bulletImg = GetScaled(bulletImg, SIZE_BUSY_ICON, SIZE_BUSY_ICON);
                    var offset = SIZE_ICON - SIZE_BUSY_ICON;
                    // Example: offset = 32 - 16 = 16, so the bullet covers pixels 16 to 31 on both
                    // axes of the scaled icon.
                    using (var iconWithBusyStream = DrawImage(bulletImg, mainIconStream, offset, offset))
                    {
                        UpdateIconFromStream(iconWithBusyStream);
                    }

                    bulletImg?.Dispose();
                }
                else
                {
                    UpdateIconFromStream(mainIconStream);
                }

                // By this point UpdateIconFromStream has built the Icon from its own copy, so the
                // scaled stream is no longer needed.
                mainIconStream?.Dispose();

                if (ConnectionTroubleMenuItem is not null)
                {
                    ConnectionTroubleMenuItem.Visible = connectionTrouble;
                }
            });
        }

        private void SetText(string text)
        {
            notifyIcon.Text = text;
        }

        /// <summary>
        /// Converts to a 16-pixel-wide ICO, so a 32x32 image becomes 16x16. The old icon is
        /// disposed only after the new one is assigned. Any exception is swallowed, leaving the
        /// previous icon in place.
        /// </summary>
        private void UpdateIconFromStream(Stream stream)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    if (ConvertToIcon(stream, ms, 16, true))
                    {
                        var previousIcon = notifyIcon.Icon;
                        notifyIcon.Icon = new Icon(ms);
                        previousIcon?.Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// hide=true hides the tray icon while the login form is shown, and false shows it. The
        /// icon is rebuilt either way, and Alert History is offered only if NorsalorCore reports an
        /// earlier connection.
        /// </summary>
        public void UpdateDisplay(bool hide)
        {
            // Dispatch to UI thread (this method could be called from another thread)
            Application.Current.Dispatcher.Invoke(() =>
            {
                notifyIcon.Visible = !hide;

                UpdateNotifIcon();

                HistoryAlertsMenuItem.Visible = NorsalorCore.UserPreviouslyConnected();
            });
        }

        /// <summary>
        /// Each item's Name is the key ContextMenuItem_Click matches on, so renaming an item breaks
        /// its dispatch. Connection trouble starts hidden until UpdateNotifIcon shows it.
        /// </summary>
        private void CreateContextMenu()
        {
            var contextMenu = new System.Windows.Forms.ContextMenuStrip();
            // Connection trouble
            var item = new System.Windows.Forms.ToolStripMenuItem
            {
                Name = "ConnectionTrouble",
                Text = "Connection trouble",
                Image = GetImageFromResource("icon_alert_32x32.png")
            };
            item.Click += ContextMenuItem_Click;
            contextMenu.Items.Add(item);
            ConnectionTroubleMenuItem = item;
            ConnectionTroubleMenuItem.Visible = false;

            // Alerts history
            item = new System.Windows.Forms.ToolStripMenuItem
            {
                Name = "AlertsHistory",
                Text = "Alert History",
                Image = GetImageFromResource("alerts_history_32-32.png")
            };
            item.Click += ContextMenuItem_Click;
            contextMenu.Items.Add(item);
            HistoryAlertsMenuItem = item;

            // About
            item = new System.Windows.Forms.ToolStripMenuItem
            {
                Name = "About",
                Text = "About",
                Image = GetImageFromResource("about_32-32.png")
            };
            item.Click += ContextMenuItem_Click;
            contextMenu.Items.Add(item);

            // Exit
            item = new System.Windows.Forms.ToolStripMenuItem
            {
                Name = "Quit",
                Text = "Quit",
                Image = GetImageFromResource("quit_32-32.png")
            };
            item.Click += ContextMenuItem_Click;
            contextMenu.Items.Add(item);

            notifyIcon.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// Dispatches by item Name; clicks on items with no matching name do nothing.
        /// </summary>
        private void ContextMenuItem_Click(object? sender, EventArgs e)
        {
            if (sender is not System.Windows.Forms.ToolStripItem menuItem) return;
            log.LogDebug("MenuItem.Name:[{0}]", menuItem.Name);
            if (menuItem.Name == "Quit")
            {
                DisplayExitWindow?.Invoke(this, null);
            }
            else if (menuItem.Name == "About")
            {
                DisplayAboutWindow?.Invoke(this, null);
            }
            else if (menuItem.Name == "Options")
            {
                DisplayOptionsWindow?.Invoke(this, null);
            }
            else if (menuItem.Name == "AlertsHistory")
            {
                DisplayHistoryWindow?.Invoke(this, null);
            }
            else if (menuItem.Name == "ConnectionTrouble")
            {
                DisplayConnectionTroubleWindow?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Opens the assigned ContextMenuStrip through NotifyIcon's non-public ShowContextMenu
        /// method, found by reflection; if GetMethod finds no such method it returns null and
        /// Invoke throws.
        /// </summary>
        private void DisplayContextMenu()
        {
            MethodInfo? mi = typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu",
                BindingFlags.Instance | BindingFlags.NonPublic);
            mi.Invoke(notifyIcon, null);
        }

        /// <summary>
        /// Draw an image (source) on another (destination)
        /// </summary>
        public static Stream DrawImage(Stream msSrc, Stream msDst, float xDest, float yDest)
        {
            // The source is drawn at its native size onto a bitmap decoded from msDst, and the
            // result is returned as a new PNG stream owned by the caller. msDst itself is not
            // modified.
            Stream retVal;
            using (Bitmap srcBMP = new Bitmap(msSrc))
            {
                using (Bitmap dstBMP = new Bitmap(msDst))
                {
                    using (var grDest = Graphics.FromImage(dstBMP))
                    {
                        // Copy fond image in dest
                        grDest.DrawImage(srcBMP, xDest, yDest);
                    }

                    // Encoded before dstBMP is disposed, since the bitmap is unusable afterwards.
                    retVal = GetStreamFromBitmap(dstBMP);
                    dstBMP.Dispose();
                }
            }

            // Reset stream position to 0
            msSrc.Position = 0;
            msDst.Position = 0;

            return retVal;
        }

        /// <summary>
        /// The output is always an imgWidth x imgHeight canvas with the image centered. Larger
        /// images shrink with their aspect ratio kept, and smaller ones are placed at natural size
        /// and never enlarged. The input is rewound only on success.
        /// </summary>
        public static Stream GetScaled(Stream stream, int imgWidth, int imgHeight)
        {
            Stream retVal = null;
            if (stream == null)
            {
                log.LogWarning("null input stream");
            }
            else
            {
                try
                {
                    Bitmap src = new Bitmap(stream);
                    Bitmap dest = new Bitmap(imgWidth, imgHeight);
                    using (var gr = Graphics.FromImage(dest))
                    {
                        // Either dimension exceeding the target is enough to take the shrinking
                        // path.
                        if (src.Width > imgWidth || src.Height > imgHeight)
                        {
                            // Keep ratio
                            var ratio = Math.Min((float)imgWidth / (float)src.Width, (float)imgHeight / (float)src.Height);
                            // Example: 64x32 into 32x32 gives ratio min(0.5, 1) = 0.5, drawn as
                            // 32x16 at offset (0, 8).
                            float offsetXDest = (imgWidth - src.Width * ratio) / 2;
                            float offsetYDest = (imgHeight - src.Height * ratio) / 2;

                            float toDrawWidth = src.Width * ratio;
                            float toDrawHeight = src.Height * ratio;
                            gr.DrawImage(src, offsetXDest, offsetYDest, toDrawWidth, toDrawHeight);
                        }
                        else
                        {
                            // Example: a 20x20 image on a 32x32 canvas is drawn at (6, 6).
                            var offsetXDest = (float)((float)imgWidth - (float)src.Width) / 2;
                            var offsetYDest = (float)((float)imgHeight - (float)src.Height) / 2;
                            gr.DrawImage(src, offsetXDest, offsetYDest);
                        }
                    }

                    src.Dispose();

                    retVal = GetStreamFromBitmap(dest);
                    dest.Dispose();

                    // Reset stream position to 0
                    stream.Position = 0;
                }
                catch (Exception e)
                {
                    // Any decode or draw failure leaves retVal null, which callers treat as a
                    // signal to use the default image.
                    log.LogWarning("wrong image format, exception: [{0}]", Util.SerializeException(e));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Copies the input from its current position into a MemoryStream owned by the BitmapImage,
        /// so the caller keeps ownership of the input; a null stream yields null.
        /// </summary>
        public static BitmapImage GetBitmapImageFromStream(Stream stream)
        {
            BitmapImage retVal = null;
            if (stream != null)
            {
                retVal = new BitmapImage();
                retVal.BeginInit();
                retVal.StreamSource = new MemoryStream();
                stream.CopyTo(retVal.StreamSource);
                retVal.StreamSource.Position = 0;
                retVal.EndInit();
            }

            return retVal;
        }

        /// <summary>
        /// A missing file gives a null stream and therefore a null bitmap without an exception;
        /// decode exceptions are logged and also give null.
        /// </summary>
        public static BitmapImage GetBitmapImageFromFile(string filePath)
        {
            try
            {
                return GetBitmapImageFromStream(GetStreamFromFile(filePath));
            }
            catch (Exception e)
            {
                log.LogWarning("[{0}] wrong image format, exception: [{1}]", filePath, Util.SerializeException(e));
                return null;
            }
        }

        /// <summary>
        /// The file is tried first when a path is given, then the bundled resource if the path is
        /// null or the file fails. The result is null only if the resource also fails, e.g. a
        /// missing logo file falls through to defaultResource.
        /// </summary>
        public static BitmapImage GetBitmapImageFromFile(string? filePath, string defaultResource)
        {
            BitmapImage bitmap = null;
            if (filePath is not null)
            {
                try
                {
                    bitmap = GetBitmapImageFromStream(GetStreamFromFile(filePath));
                }
                catch (Exception e)
                {
                    log.LogWarning("[{0}] wrong image format, use default one, exception: [{1}]", filePath,
                        Util.SerializeException(e));
                }
            }

            if (bitmap is null)
            {
                try
                {
                    return GetBitmapImageFromStream(GetStreamFromResource(defaultResource));
                }
                catch (Exception e)
                {
                    log.LogError("[{0}] wrong resource format, exception: [{1}]", defaultResource,
                        Util.SerializeException(e));
                    return null;
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Rewound so callers can read the PNG from the start immediately.
        /// </summary>
        private static Stream GetStreamFromBitmap(Bitmap bitmap)
        {
            var retVal = new MemoryStream();
            bitmap.Save(retVal, System.Drawing.Imaging.ImageFormat.Png);
            retVal.Position = 0;
            return retVal;
        }

        /// <summary>
        /// A new Bitmap is copied from the loaded image because GDI+ needs the source stream for an
        /// image's lifetime, and that stream is disposed here. Returns null when the resource is
        /// absent.
        /// </summary>
        public static System.Drawing.Image GetImageFromResource(string resourceName)
        {
            System.Drawing.Image img = null;
            using (var stream = GetStreamFromResource(resourceName))
            {
                if (stream != null)
                {
                    using (var loaded = System.Drawing.Image.FromStream(stream))
                    {
                        img = new Bitmap(loaded);
                    }
                }
            }

            return img;
        }

        /// <summary>
        /// Copies the whole file into memory and closes it, so no file handle outlives the call. A
        /// missing file is logged and gives null, while open or read errors propagate.
        /// </summary>
        public static Stream GetStreamFromFile(string path)
        {
            Stream stream = null;
            if (File.Exists(path))
            {
                using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    stream = new MemoryStream();
                    fileStream.CopyTo(stream);
                    stream.Position = 0;
                    fileStream.Close();
                }
            }
            else
            {
                log.LogWarning("[{0}] file does not exist", path);
            }

            return stream;
        }

        /// <summary>
        /// Looks up /Resources/{resourceName} in the application's resources and copies it into a
        /// MemoryStream so the resource stream can be disposed; returns null when no stream comes
        /// back.
        /// </summary>
        public static Stream GetStreamFromResource(string resourceName)
        {
            Stream stream = null;
            var resInfo = Application.GetResourceStream(
                new Uri($"/Resources/{resourceName}", UriKind.RelativeOrAbsolute));
            if (resInfo is not null && resInfo.Stream is not null)
            {
                resInfo.Stream.Position = 0;
                stream = new MemoryStream();
                resInfo.Stream.CopyTo(stream);
                resInfo.Stream?.Dispose();
                stream.Position = 0;
            }

            return stream;
        }

        /// <summary>
        /// Writes a single-image ICO whose image data is PNG: a 6-byte header, one 16-byte
        /// directory entry, then the PNG bytes. The output is rewound to position 0 on success.
        /// </summary>
        public static bool ConvertToIcon(Stream input, Stream output, int size = 16, bool preserveAspectRatio = false)
        {
            // Load the bitmap
            using Bitmap bm = (Bitmap)System.Drawing.Image.FromStream(input);
            if (bm is not null)
            {
                int width = size;
                int height = size;
                if (preserveAspectRatio)
                {
                    width = size;
                    // Example: a 40x20 bitmap with size 16 gives height 20*16/40 = 8, so 16x8;
                    // integer division truncates.
                    height = bm.Height * size / bm.Width;
                }

                // Resize the image
                using var resizedImage = new Bitmap(bm, new System.Drawing.Size(width, height));

                // Make a memory stream to hold the output
                if (resizedImage is not null)
                {
                    using (var iconMemoryStream = new MemoryStream())
                    {
                        // Save the PNG data to a memory stream
                        resizedImage.Save(iconMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        // Write the .ICO file header
                        var iconFileData = new BinaryWriter(output);
                        if (output is not null && iconFileData is not null)
                        {
                            // Header: two zero bytes form the reserved word, followed by type 1
                            // (icon) and an image count of 1.
                            iconFileData.Write((byte)0);
                            iconFileData.Write((byte)0);
                            iconFileData.Write((short)1);
                            iconFileData.Write((short)1);
                            // Directory entry: width and height as single bytes, where a size of
                            // 256 wraps to 0, which ICO reads as 256. Then palette count 0, a
                            // reserved byte, planes 0, 32 bits per pixel, the PNG length and the
                            // data offset.
                            iconFileData.Write((byte)width);
                            iconFileData.Write((byte)height);
                            iconFileData.Write((byte)0);
                            iconFileData.Write((byte)0);
                            iconFileData.Write((short)0);
                            iconFileData.Write((short)32);
                            iconFileData.Write((int)iconMemoryStream.Length);
                            // Offset 22 = 6-byte header + 16-byte entry, so the PNG data follows
                            // directly.
                            iconFileData.Write((int)22);

                            iconFileData.Write(iconMemoryStream.ToArray());
                            iconFileData.Flush();

                            // Reset output position to the beginning
                            output.Position = 0;

                            return true;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// File-based overload. The output is opened with FileMode.Create, so an existing file is
        /// truncated even if the conversion then fails.
        /// </summary>
        public static bool ConvertToIcon(string inputPath, string outputPath, int size = 16,
            bool preserveAspectRatio = false)
        {
            bool retVal = false;
            using (FileStream inputStream = new System.IO.FileStream(inputPath, System.IO.FileMode.Open))
            {
                using (FileStream outputStream = new System.IO.FileStream(outputPath, System.IO.FileMode.Create))
                {
                    retVal = ConvertToIcon(inputStream, outputStream, size, preserveAspectRatio);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Validity means GetBitmapImageFromStream completes on the bytes without throwing; any
        /// exception is logged and gives false.
        /// </summary>
        public static bool IsValidImage(byte[] image)
        {
            try
            {
                GetBitmapImageFromStream(new MemoryStream(image));
            }
            catch (Exception e)
            {
                log.LogError("wrong image format, exception: [{0}]", Util.SerializeException(e));
                return false;
            }

            return true;
        }
    }
}
