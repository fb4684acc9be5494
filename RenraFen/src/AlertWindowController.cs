/*
 * Shows each incoming alert in one reusable window: an HTML web view sits above a band of answer
 * buttons, two per row. The constructor builds every button once and hooks the alert received and
 * expired events plus the screen lock notifications. DisplayWindow then fills the shared model's
 * body and answers into the view, sizes the band and web view to the answer count, and runs the
 * window modally. Every outcome goes through ChangeAlertStatus, which reports it to NorsalorCore, and
 * HideWindow clears the page and ends the modal session.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Rainbow;
using Norsalor.Common;
using Norsalor.Common.Model;
using Microsoft.Extensions.Logging;
using WebKit;
using System.Linq;

namespace RenraFen
{
	[Register("AlertWindowController")]
	public class AlertWindowController : NSWindowController
	{
		private static readonly ILogger log = LogFactory.CreateLogger<AlertWindowController>();

		/// <summary>
		/// EXPIRED and ANSWERED fall back to NONE once reported; DISPLAYED is promoted to READ when
		/// the screen is unlocked.
		/// </summary>
		public enum AlertStatusEnum
		{
			NONE,
			URL_USED,
			CLOSED,
			EXPIRED,
			ANSWERED,
			DISPLAYED,
			READ
		}
		private TemplateWindow templateWindow;
		private WKWebView FrameHTML;
		/// <summary>
		/// Fetched once from NorsalorCore; DisplayWindow reads whatever this instance holds when an
		/// alert arrives.
		/// </summary>
		private AlertModel Model;
		/// <summary>
		/// Last reported status; SessionLockChanged checks it for DISPLAYED to send a deferred
		/// READ.
		/// </summary>
		private AlertStatusEnum AlertStatus = AlertStatusEnum.NONE;
		/// <summary>
		/// True while the screen is locked; while it is set, a displayed alert is not reported as
		/// read.
		/// </summary>
		bool SessionLock = false;

		//Answers
		private List<NorsalorNSButton> answersButtons;
		/// <summary>
		/// Drawn at the height needed for every possible answer, then shifted in DisplayWindow to
		/// fit the actual count.
		/// </summary>
		private NSImageView answersBackground;
		/// <summary>
		/// Layout in points: 20 between buttons and rows, 10 inner and 5 outer side margins, 30
		/// padding above and below the band, and 40 button height.
		/// </summary>
		readonly int answer_margin_between = 20;
		readonly int answer_margin_h = 10;
		readonly int answer_margin_background = 5;
		readonly int answer_margin_border = 30;
		readonly int answer_btn_height = 40;
		/// <summary>
		/// Set once in AddFormElements from the window width so that two columns fill the band.
		/// </summary>
		int answer_btn_width;

		NSDistributedNotificationCenter notificationCenter;

		// Maximum size of alert
		readonly float WINDOW_DELTA = 40;
		readonly float WINDOW_WIDTH = 1200;
		readonly float WINDOW_HEIGHT = 900;

		public AlertWindowController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public AlertWindowController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Clamp example: a visible frame 800 high gives a height of 760. The clamped size is
		/// reused to centre the window in DisplayWindow.
		/// </summary>
		public AlertWindowController() : base("AlertWindow")
		{
			Model = NorsalorCore.Instance.GetAlertModel();

			NSWindowStyle xStyle = NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Titled;

			// Get size of current display
			CGRect screenFrame = NSScreen.Screens[0].VisibleFrame;
			if (WINDOW_HEIGHT > screenFrame.Height - WINDOW_DELTA)
				WINDOW_HEIGHT = (float)(screenFrame.Height - WINDOW_DELTA);
			if (WINDOW_WIDTH > screenFrame.Width - WINDOW_DELTA)
				WINDOW_WIDTH = (float)(screenFrame.Width - WINDOW_DELTA);

			// Create Window Template with defined size
			var rect = new CGRect(0, 0, WINDOW_WIDTH, WINDOW_HEIGHT);
			templateWindow = new TemplateWindow("", true, rect, xStyle, NSBackingStore.Buffered, false);
			templateWindow.SetWindowTitle("Alert", TemplateWindow.BTN_WARN_BACKGROUND, true);
			templateWindow.SetDateLabel("", TemplateWindow.BTN_WARN_BACKGROUND);

			AddFormElements();

			base.Window = templateWindow;
			Window.AwakeFromNib();
			Window.WillClose += Window_WillClose;

			NorsalorCore.Instance.AlertReceived += NorsalorCore_AlertReceived;
			NorsalorCore.Instance.AlertExpired += NorsalorCore_AlertExpired;

			// Screen lock and unlock notifications drive SessionLock, which defers the read
			// report.
			notificationCenter = NSDistributedNotificationCenter.GetDefaultCenter();
			notificationCenter.AddObserver(new NSString("com.apple.screenIsLocked"), delegate (NSNotification nsNotification)
			{
				SessionLockChanged(true);
			});
			notificationCenter.AddObserver(new NSString("com.apple.screenIsUnlocked"), delegate (NSNotification nsNotification)
			{
				SessionLockChanged(false);
			});
		}

		/// <summary>
		/// Height = ColorBreak Top - 10 - band height, so the web view fills the space between the
		/// answer band and the ColorBreak.
		/// </summary>
		private int GetFrameHTMLHeight(int nbAnswers)
		{
			int deltaMargin = 10;
			return ((int)templateWindow.ColorBreak.Frame.Top - deltaMargin - GetAnswersBackgroundHeight(nbAnswers));
		}

		/// <summary>
		/// Works out to the band height itself (Top - (Top - 10 - band + 10)), so the view starts
		/// exactly where the band ends, or at 0 when there are no answers.
		/// </summary>
		private int GetFrameHTMLPositionY(int nbAnswers)
		{
			int deltaMargin = 10;
			return (int)(templateWindow.ColorBreak.Frame.Top - (GetFrameHTMLHeight(nbAnswers) + deltaMargin));
		}

		/// <summary>
		/// Rows = ceil(n / 2), each 40 high with 20 between them, plus 30 padding above and below.
		/// For n = 3: 2 * 60 + 60 - 20 = 160; n = 1 gives 100.
		/// </summary>
		private int GetAnswersBackgroundHeight(int nbAnswers)
		{
			if (nbAnswers == 0)
				return 0;
			else
				return (int)(Math.Ceiling(nbAnswers / 2.0) * (answer_btn_height + answer_margin_between) + 2 * answer_margin_border - answer_margin_between);
		}

		/// <summary>
		/// Even indexes go in the left column at x = 15; odd ones start at 15 + button width + 20.
		/// In a 1200-wide window the button width is 575, so the right column starts at 610 and
		/// ends 15 from the edge.
		/// </summary>
		private int GetAnswerButtonPositionX(int buttonIndex)
		{
			int xPosition;
			if ((buttonIndex % 2) == 0)
				xPosition = answer_margin_background + answer_margin_h;
			else
				xPosition = answer_margin_background + answer_margin_h + answer_btn_width + answer_margin_between;
			return xPosition;
		}

		/// <summary>
		/// Counts down from the top row: the first row sits at band height - 30 - 40, and each
		/// further row is 60 lower. For n = 3, index 2: 160 - 70 - 60 = 30, which is exactly the
		/// bottom padding.
		/// </summary>
		private int GetAnswerButtonPositionY(int nbAnswers, int buttonIndex)
		{
			if (nbAnswers == 0)
				return 0;
			else
			{
				int yPosition = GetAnswersBackgroundHeight(nbAnswers) - answer_margin_border - answer_btn_height;
				yPosition -= (int)(Math.Floor(buttonIndex / 2.0) * (answer_btn_height + answer_margin_between));
				return yPosition;
			}
		}

		/// <summary>
		/// Builds the maximum number of buttons once; DisplayWindow only shows, hides, relabels and
		/// moves them. Button width = (window width - 30 - 20) / 2, truncated to int.
		/// </summary>
		private void AddFormElements()
		{
			int xPosition, yPosition, w, h;

			int deltaMargin = 0;
			int nbAnswersPossible = NorsalorCore.MAX_ANSWERS_POSSIBLE;

			answer_btn_width = (int)(templateWindow.Frame.Width - ((answer_margin_background + answer_margin_h) * 2) - answer_margin_between) / 2;
			answersButtons = new List<NorsalorNSButton>();
			w = (int)templateWindow.Frame.Width;
			h = GetAnswersBackgroundHeight(nbAnswersPossible);
			answersBackground = new NSImageView(new CGRect(0, 0, w, h));
			answersBackground.Image = Helper.DrawRectangle(w, h, NorsalorCore.Instance.GetCompanyMainColor());
			templateWindow.ContentView.AddSubview(answersBackground);

			yPosition = h - answer_margin_border - answer_btn_height;
			for (int index = 0; index < nbAnswersPossible; index++)
			{
				xPosition = GetAnswerButtonPositionX(index);
				yPosition = GetAnswerButtonPositionY(nbAnswersPossible, index);

				NorsalorNSButton btn = new NorsalorNSButton(new CGRect(xPosition, yPosition, answer_btn_width, answer_btn_height));
				btn.SetBackGroundColor("#FFFFFF");
				btn.SetBorderAttributes("#FFFFFF", 2, 5);
				btn.SetText("Btn " + index, TemplateWindow.ANSWER_FONT, "#000000");
				templateWindow.ContentView.AddSubview(btn);
				answersButtons.Add(btn);
				// Starts as the index and is replaced by the answer id in DisplayWindow; the click
				// handler sends it back as the answer.
				btn.Identifier = index.ToString();
				btn.Activated += AnswerButton_Activated;
			}

			w = (int)(templateWindow.Frame.Width - deltaMargin - deltaMargin);
			h = GetFrameHTMLHeight(nbAnswersPossible);
			xPosition = deltaMargin;
			yPosition = GetFrameHTMLPositionY(nbAnswersPossible);
			FrameHTML = new WKWebView(new CGRect(xPosition, yPosition, w, h), new WKWebViewConfiguration());
			templateWindow.ContentView.AddSubview(FrameHTML);
			// The delegate holds this controller so that a followed link can report and hide the
			// alert.
			FrameHTML.NavigationDelegate = new WebNavigationDelegate(this);
		}

		/// <summary>
		/// The button's Identifier carries the answer id, which is reported before the window is
		/// hidden.
		/// </summary>
		private void AnswerButton_Activated(object sender, EventArgs e)
		{
			if (sender is NorsalorNSButton btn)
			{
				string answerId = btn.Identifier;
				ChangeAlertStatus(AlertStatusEnum.ANSWERED, answerId);
				HideWindow();
			}
		}

		/// <summary>
		/// All work is queued on the main thread, so the alert event can call this method. An empty
		/// body keeps the window hidden: a blank page is loaded and no status is sent.
		/// </summary>
		public void DisplayWindow()
		{
			BeginInvokeOnMainThread(() =>
			{
				log.LogDebug("");
				NFloat xPosition, yPosition, width, height;
				string finalHtmlBody;
				bool isVisible = true;

				finalHtmlBody = Model.AlertHtmlBody;
				if (!string.IsNullOrEmpty(finalHtmlBody))
				{
					// Inserts NorsalorCore.HTML_META_IE right after the closing bracket of the opening
					// head tag. This happens only when neither marker is already present and that
					// bracket is not the last character; a body without a head tag is left
					// unchanged.
					if (!finalHtmlBody.Contains(NorsalorCore.HTML_META_IE_ID1) && !finalHtmlBody.Contains(NorsalorCore.HTML_META_IE_ID2))
					{
						int idx = finalHtmlBody.IndexOf("<head");
						if (idx > -1)
						{
							idx = finalHtmlBody.IndexOf(">", idx);
							if (idx > -1 && idx < (finalHtmlBody.Length - 1))
							{
								finalHtmlBody = finalHtmlBody.Substring(0, idx + 1) + NorsalorCore.HTML_META_IE + finalHtmlBody.Substring(idx + 1);
							}
						}
					}
				}

				if (string.IsNullOrEmpty(finalHtmlBody))
				{
					finalHtmlBody = "<html><body style='background-color:transparent'></body></html>";
					isVisible = false;
				}

				// Counts answers up to the first empty Id. For ids a, b, empty, lastAnswerId is 1
				// and two buttons show; any non-empty entries after the gap are ignored.
				int lastAnswerId = -1;
				for (int index = 0; index < NorsalorCore.MAX_ANSWERS_POSSIBLE; index++)
				{
					if (string.IsNullOrEmpty(Model.Answers[index].Id))
					{
						break;
					}
					lastAnswerId = index;
				}
				int nbAnswers = lastAnswerId + 1;
				for (int index = 0; index < NorsalorCore.MAX_ANSWERS_POSSIBLE; index++)
				{
					if (index <= lastAnswerId)
					{
						// Missing text falls back to a placeholder showing the index and the last
						// index.
						string answerText = string.IsNullOrEmpty(Model.Answers[index].Text) ? "Btn " + index + "/" + lastAnswerId : Model.Answers[index].Text;
						string answerId = string.IsNullOrEmpty(Model.Answers[index].Id) ? index.ToString() : Model.Answers[index].Id;
						answersButtons[index].UpdateText(answerText);
						answersButtons[index].Identifier = answerId;
						answersButtons[index].Hidden = false;
						width = answersButtons[index].Frame.Width;
						height = answersButtons[index].Frame.Height;
						xPosition = GetAnswerButtonPositionX(index);
						yPosition = GetAnswerButtonPositionY(nbAnswers, index);
						// Positions are recomputed for the actual count, so rows pack from the top
						// of the smaller band.
						answersButtons[index].Frame = new CGRect(xPosition, yPosition, width, height);
					}
					else
					{
						answersButtons[index].Hidden = true;
					}
				}
				if (nbAnswers == 0)
					answersBackground.Hidden = true;
				else
				{
					answersBackground.Hidden = false;
					// The offset, band height for nbAnswers minus the full image height, is zero
					// or negative. It lowers the full-height image so that its top meets the
					// smaller band's top.
					answersBackground.Layer.Position = new CGPoint(0, GetAnswersBackgroundHeight(nbAnswers) - answersBackground.Frame.Height);
				}
				width = FrameHTML.Frame.Width;
				height = GetFrameHTMLHeight(nbAnswers);
				xPosition = FrameHTML.Frame.Left;
				yPosition = GetFrameHTMLPositionY(nbAnswers);
				FrameHTML.Frame = new CGRect(xPosition, yPosition, width, height);
				// Lets the frame set above drive the layout instead of constraints.
				FrameHTML.TranslatesAutoresizingMaskIntoConstraints = true;
				FrameHTML.NeedsDisplay = true;
				FrameHTML.LoadHtmlString(finalHtmlBody, null);
				
				if (isVisible)
				{
					log.LogDebug("set to visible");

					// Titles shorter than 40 characters use the single-line title layout.
					bool singleLine = Model.AlertTitle.Length < 40;
					templateWindow.SetWindowTitle(Model.AlertTitle, TemplateWindow.BTN_WARN_BACKGROUND, singleLine);
					templateWindow.SetDateLabel(Model.AlertDisplayDate, TemplateWindow.BTN_WARN_BACKGROUND);

					CGRect screenFrame = NSScreen.Screens[0].VisibleFrame;
					width = WINDOW_WIDTH;
					height = WINDOW_HEIGHT;
					// Centres the clamped size in the main screen's visible frame.
					xPosition = screenFrame.X + (screenFrame.Width - width) / 2;
					yPosition = screenFrame.Y + (screenFrame.Height - height) / 2;
					CGRect frame = new CGRect(xPosition, yPosition, width, height);

					// Ends any modal session still running, such as one from an earlier alert,
					// before starting this one.
					if (NSApplication.SharedApplication.ModalWindow != null)
						NSApplication.SharedApplication.StopModal();
					NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
					Window.SetFrame(frame, true);
					// Reported before RunModalForWindow, which blocks in a modal loop until
					// HideWindow calls StopModal.
					ChangeAlertStatus(AlertStatusEnum.DISPLAYED);
					NSApplication.SharedApplication.RunModalForWindow(Window);
				}
			});
		}

		/// <summary>
		/// Stores the status, then notifies NorsalorCore with the alert's message; answer is used only
		/// for ANSWERED. URL_USED and CLOSED share one call, and a flag tells which of the two it
		/// was. DISPLAYED reports READ at once unless the screen is locked.
		/// </summary>
		public void ChangeAlertStatus(AlertStatusEnum status, string answer = null)
		{
			AlertStatus = status;
			log.LogInformation("New Status:[{0}]", AlertStatus.ToString("G"));
			switch (status)
			{
				case AlertStatusEnum.URL_USED:
				case AlertStatusEnum.CLOSED:
					NorsalorCore.Instance.AlertMessageClosed(Model.MessageAlert, AlertStatus == AlertStatusEnum.URL_USED);
					break;
				case AlertStatusEnum.EXPIRED:
					NorsalorCore.Instance.AlertMessageExpired(Model.MessageAlert);
					AlertStatus = AlertStatusEnum.NONE;
					log.LogInformation("(internal) New Status:[{0}]", AlertStatus.ToString("G"));
					break;
				case AlertStatusEnum.ANSWERED:
					NorsalorCore.Instance.AlertMessageAnswered(Model.MessageAlert, answer);
					AlertStatus = AlertStatusEnum.NONE;
					log.LogInformation("(internal) New Status:[{0}]", AlertStatus.ToString("G"));
					break;
				case AlertStatusEnum.DISPLAYED:
					NorsalorCore.Instance.AlertMessageDisplayed(Model.MessageAlert);
					if (!SessionLock)
						ChangeAlertStatus(AlertStatusEnum.READ);
					break;
				case AlertStatusEnum.READ:
					NorsalorCore.Instance.AlertMessageRead(Model.MessageAlert);
					break;

			}
		}

		/// <summary>
		/// On unlock, an alert still in DISPLAYED is promoted to READ; once it is READ, it is not
		/// reported again.
		/// </summary>
		private void SessionLockChanged(bool isLock)
		{
			SessionLock = isLock;
			log.LogDebug("SessionLock:[{0}]", SessionLock);
			if (!SessionLock)
			{
				if (AlertStatus == AlertStatusEnum.DISPLAYED)
					ChangeAlertStatus(AlertStatusEnum.READ);
			}
		}

		private void NorsalorCore_AlertReceived(object sender, EventArgs e)
		{
			log.LogDebug("");
			DisplayWindow();
		}

		/// <summary>
		/// Reports the expiry, then hides the window; the status is already back to NONE by then.
		/// </summary>
		private void NorsalorCore_AlertExpired(object sender, EventArgs e)
		{
			ChangeAlertStatus(AlertStatusEnum.EXPIRED);
			HideWindow();
		}

		/// <summary>
		/// Queued on the main thread. The blank page drops the previous alert's content, StopModal
		/// ends the session started in DisplayWindow, and OrderOut keeps the window for reuse
		/// instead of closing it.
		/// </summary>
		public void HideWindow()
		{
			BeginInvokeOnMainThread(() =>
			{
				FrameHTML.LoadHtmlString("<html><body style='background-color:transparent'></body></html>", null);
				if (NSApplication.SharedApplication.ModalWindow != null)
					NSApplication.SharedApplication.StopModal();
				Window.OrderOut(this);
			});
		}

		/// <summary>
		/// Closing from the title bar counts as CLOSED; HideWindow then tidies up the same way as
		/// for the other outcomes.
		/// </summary>
		private void Window_WillClose(object sender, EventArgs e)
		{
			ChangeAlertStatus(AlertStatusEnum.CLOSED);
			HideWindow();
		}

		/// <summary>
		/// Typed access to the window; the parameterless constructor assigns a TemplateWindow, so
		/// the cast holds.
		/// </summary>
		public new TemplateWindow Window
		{
			get { return (TemplateWindow)base.Window; }
		}


		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
