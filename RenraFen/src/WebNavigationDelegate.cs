/*
 * Sends link clicks in the alert's web view to the default browser and, once the browser opens,
 * marks the alert's link as used and hides it.
 */
using System;
using AppKit;
using Foundation;
using WebKit;

namespace RenraFen
{
	public class WebNavigationDelegate : WKNavigationDelegate
	{
		private AlertWindowController AlertWindowController = null;

		public WebNavigationDelegate(AlertWindowController AlertWindowController) : base()
		{
			this.AlertWindowController = AlertWindowController;
		}

		/// <summary>
		/// Any URL starting with http in any letter case, so https too, is cancelled in the view
		/// and handed to the workspace. Everything else is allowed, which includes the inline HTML
		/// load. The status change and hide run only when the open succeeded.
		/// </summary>
		public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
		{
			string absoluteString = navigationAction.Request.Url.AbsoluteString;
			if (!string.IsNullOrEmpty(absoluteString) && absoluteString.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
			{
				decisionHandler(WKNavigationActionPolicy.Cancel);

				var result = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(absoluteString));
				if (result)
				{
					if (AlertWindowController != null)
					{
						AlertWindowController.ChangeAlertStatus(AlertWindowController.AlertStatusEnum.URL_USED);
						AlertWindowController.HideWindow();
					}
				}
			}
			else
			{
				decisionHandler(WKNavigationActionPolicy.Allow);
			}
		}
	}
}
