/*
 * Stand-in of the Apple WebKit API, not the real thing: only the members the macOS front-end
 * (RenraFen) calls. Nothing is rendered. Every load asks the navigation delegate first, as
 * WebKit does: LoadHtmlString as a navigation to its base URL (about:blank without one), and
 * LoadRequest, the test entry point for "the user follows a link", to its URL.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	public enum WKNavigationActionPolicy { Cancel = 0, Allow = 1 }

	public class WKWebViewConfiguration : NSObject { }

	public class WKNavigationAction : NSObject
	{
		public NSUrlRequest Request { get; }

		internal WKNavigationAction (NSUrlRequest request) { Request = request; }
	}

	public class WKNavigationDelegate : NSObject
	{
		public virtual void DecidePolicy (WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
		{
			decisionHandler (WKNavigationActionPolicy.Allow);
		}
	}

	public class WKWebView : NSView
	{
		public WKNavigationDelegate NavigationDelegate { get; set; }

		// Stand-in: the HTML string of the page shown, null once a request was loaded instead.
		public string Html { get; private set; }

		public WKWebView (CGRect frame, WKWebViewConfiguration configuration) : base (frame) { }

		public void LoadHtmlString (string htmlString, NSUrl baseUrl)
		{
			Navigate (new NSUrlRequest (baseUrl ?? new NSUrl ("about:blank")), htmlString);
		}

		// Test entry point: the user follows a link to request.Url.
		public void LoadRequest (NSUrlRequest request) => Navigate (request, null);

		void Navigate (NSUrlRequest request, string html)
		{
			if (NavigationDelegate == null)
				Html = html;
			else
				NavigationDelegate.DecidePolicy (this, new WKNavigationAction (request), policy =>
				{
					if (policy == WKNavigationActionPolicy.Allow)
						Html = html;
				});
		}
	}
}
