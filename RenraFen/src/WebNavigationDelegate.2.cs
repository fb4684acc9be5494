/*
 * Routes navigation in an alert's WKWebView. Web links go to the default browser instead of
 * loading in place, and a successful open marks the alert as URL_USED and hides its window. Every
 * other request is allowed to load.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;

namespace RenraFen
{
    public class WebNavigationDelegate : WKNavigationDelegate
    {

        private AlertWindowController AlertWindowController = null;

        public WebNavigationDelegate(AlertWindowController AlertWindowController)
        {
            this.AlertWindowController = AlertWindowController;
        }

        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            string url = navigationAction.Request.Url.AbsoluteString;
            // The prefix check is case-insensitive and matches both http and https; empty URLs
            // fall through to Allow.
            if (!string.IsNullOrEmpty(url) && url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                //Cancel the web loading and open the URL in browser.
                decisionHandler(WKNavigationActionPolicy.Cancel);

                if (NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url)))
                {
                    // The status change and hiding happen only when the browser open succeeded and
                    // a controller was supplied.
                    if (this.AlertWindowController != null)
                    {
                        this.AlertWindowController.ChangeAlertStatus(AlertWindowController.AlertStatusEnum.URL_USED, null);
                        this.AlertWindowController.HideWindow();
                    }
                }
                
            }
            else 
            {
                //Proceed with the loading of webpage.
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }
    }
}
