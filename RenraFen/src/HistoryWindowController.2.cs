/*
 * Shows the alert history from NorsalorCore's HistoryModel as an HTML table inside a WKWebView
 * hosted in a TemplateWindow. The constructor loads an HTML template from an embedded resource
 * once, builds the window with a single Close button and lays out the web view. Each DisplayWindow
 * call regenerates the HTML on the main thread by substituting the current alerts for a
 * placeholder tag. It then either brings the window forward or, if a modal window is already
 * running, only plays a warning sound. Closing the window or pressing the button hides it, so it
 * can be displayed again.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using Norsalor.Common;
using Norsalor.Common.Model;
using System.IO;
using WebKit;
using System.Globalization;
using System.Net;

namespace RenraFen
{
    [Register("HistoryWindowController")]
    public class HistoryWindowController : NSWindowController
    {

        private TemplateWindow templateWindow;

        public HistoryModel Model { get; private set; }

        #region HTML Parameters
        private readonly string HTML_RESOURCE = "AlertsHistory.html";
        /// <summary>
        /// This is the placeholder in the template that CreateHistoryInHTML replaces with the table
        /// or with the empty-history text.
        /// </summary>
        private readonly string HTML_TAG = "<alertshistory/>";
        private readonly string TEXT_NO_HISTORY = "There are no recent alerts.";
        private readonly string HISTORY_CONTENT_HEADER = "<table><tr><th>Date</th><th>Alert</th><th>Expired / Closed</th></tr>";
        private readonly string HISTORY_CONTENT_FOOTER = "</table>";
        #endregion


        WKWebView FrameHTML;
        readonly string HtmlResourceContent;
        NSSound soundWarnModalDisplay;

        public HistoryWindowController(IntPtr handle) : base(handle)
        {
            

        }
        [Export("initWithCoder:")]
        public HistoryWindowController(NSCoder coder) : base(coder)
        {
        }

        public HistoryWindowController() : base("HistoryWindow")
        {

            this.soundWarnModalDisplay = NSSound.FromName("Blow");

            // The model is fetched once here; CreateHistoryInHTML reads Model.Alerts each time a
            // page is built.
            Model = NorsalorCore.Instance.GetHistoryModel();

            Stream s = Helper.StreamFromResource(HTML_RESOURCE);
            using (StreamReader sr = new StreamReader(s))
            {

                // The template text is cached for the controller's lifetime, and each display
                // builds a new string from it through Replace.
                this.HtmlResourceContent = sr.ReadToEnd();
            }
            s.Dispose();

            NSWindowStyle windowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.DocModal;

            CGRect rect = new CGRect(0, 0, 1000, 650);

            this.templateWindow = new TemplateWindow("", false, rect, windowStyle, NSBackingStore.Buffered, false);
            this.templateWindow.SetWindowTitle("Alert History", TemplateWindow.BTN_NORMAL_BACKGROUND, true);
            this.templateWindow.AddButtonConfiguration("Close", false, false, "Cancel");
            // Only the Confirm event is wired, and its handler just hides the window.
            this.templateWindow.ConfirmButtonActivated += this.ExitWindow_ConfirmButtonActivated;

            this.AddFormElements();

            base.Window = this.templateWindow;

            this.Window.AwakeFromNib();
            this.Window.WillClose += Window_WillClose;
        }

        public void DisplayWindow()
        {
            // Runs on the main thread because the web view and the window are touched here, so
            // DisplayWindow can be called from a background thread.
            BeginInvokeOnMainThread(() =>
            {
                string htmlString = CreateHistoryInHTML();
                FrameHTML.LoadHtmlString(htmlString, null);
                
                // If another window is running modally, the history window is not shown and the
                // Blow sound plays instead; the page is still reloaded.
                if (NSApplication.SharedApplication.ModalWindow == null)
                {
                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                    Window.Center();
                    Window.MakeKeyAndOrderFront(this);
                }
                else
                {
                    soundWarnModalDisplay.Play();
                }
            });

        }


        /// <summary>
        /// Replaces the tag with the HTML content on the document.
        /// </summary>
        /// <returns>The document content.</returns>
        private string CreateHistoryInHTML()
        {
            string html = this.HtmlResourceContent;
            string content;

            // With no alerts, the placeholder becomes plain text with no table markup.
            if (Model.Alerts.Count == 0)
            {
                content = this.TEXT_NO_HISTORY;
            }
            else
            {
                content = this.HISTORY_CONTENT_HEADER;

                
                foreach(AlertModel alert in Model.Alerts)
                {
                    // DateTime.MinValue marks an alert with no closed date, and a non-breaking
                    // space keeps that cell from collapsing. Dates are shown in local time using
                    // the invariant 'f' pattern, which gives the full date with a short time.
                    string closedEpxired = (alert.ClosedDate == DateTime.MinValue) ? "&nbsp;" : alert.ClosedDate.ToLocalTime().ToString("f", CultureInfo.InvariantCulture);

                    // The title is HTML-encoded so any markup in it shows as text instead of
                    // changing the table.
                    content += "<tr><td>" + alert.Sent.ToLocalTime().ToString("f", CultureInfo.InvariantCulture) 
                        + "</td><td>" + WebUtility.HtmlEncode(alert.AlertTitle) 
                        + "</td><td>" + closedEpxired;
                }
                content += HISTORY_CONTENT_FOOTER;
            }

            html = html.Replace(HTML_TAG, content);
            return html;
        }

        void AddFormElements()
        {
            int yDiff = 10;
            int xDiff = 0;

            int xPos, yPos;
            int width = (int)(this.templateWindow.Frame.Width - xDiff - xDiff);
            // The height spans from ColorBreak's top down to the Confirm button's bottom, less the
            // 10-point gap.
            int height = (int)(this.templateWindow.ColorBreak.Frame.Top - this.templateWindow.ConfirmButton.Frame.Bottom - yDiff);

            xPos = xDiff;
            // This works out to ColorBreak.Top - height - 10 = ConfirmButton.Frame.Bottom, so the
            // web view's bottom edge lines up with the button's bottom while it fills the full
            // window width.
            yPos = (int)(templateWindow.ColorBreak.Frame.Top - (height + yDiff));


            this.FrameHTML = new WKWebView(new CGRect(xPos, yPos, width, height), new WKWebViewConfiguration());

            templateWindow.ContentView.AddSubview(FrameHTML);
        }

        void Window_WillClose(object sender, EventArgs e)
        {
            this.Window.OrderOut(this);
        }

        private void ExitWindow_ConfirmButtonActivated(object sender, EventArgs e)
        {
            // Hides rather than closes, so the controller can show the same window again.
            this.Window.OrderOut(this);
        }


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        //strongly typed window accessor
        public new TemplateWindow Window
        {
            get { return (TemplateWindow)base.Window; }
        }
    }
}
