using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using WebKit;

using Sentry;

using Norsalor.Common;
using NLog;
using Rainbow;
using Norsalor.Common.Model;

using CoreGraphics;

namespace RenraFen
{
	[Register("AlertWindowController")]
	public class AlertWindowController : NSWindowController
	{
        private  static readonly Logger log = LogConfigurator.GetLogger(typeof(AlertWindowController));

        public enum AlertStatusEnum
        {
            NONE = 0,
            URL_USED = 1,
            CLOSED = 2,
            EXPIRED = 3,
            ANSWERED = 4,
            DISPLAYED = 5,
            READ = 6
        };

        AlertStatusEnum AlertStatus = AlertStatusEnum.NONE;
        bool SessionLock = false;

        int answer_btn_width;
        readonly int answer_margin_between = 20;
        readonly int answer_margin_h = 10;
        readonly int answer_margin_background = 5;
        readonly int answer_margin_border = 30;
        readonly int answer_btn_height = 40;

        readonly float WINDOW_DELTA = 40;
        readonly float WINDOW_WIDTH = 1200;
        readonly float WINDOW_HEIGHT = 900;


        #region Constructors
        private TemplateWindow templateWindow;
        private WKWebView FrameHTML;
        private AlertModel Model;

        private List<NorsalorNSButton> answersButtons;
        private NSImageView answersBackground;

        private NSDistributedNotificationCenter notificationCenter;

        // Called when created from unmanaged code
        public AlertWindowController (IntPtr handle) : base (handle)
		{
		}

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AlertWindowController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public AlertWindowController() : base("AlertWindow")
        {
            Model = NorsalorCore.Instance.GetAlertModel();

			NSWindowStyle styleMask = NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.DocModal;
            

            CGRect screenRect = NSScreen.Screens[0].VisibleFrame;
            if (WINDOW_HEIGHT > screenRect.Height - WINDOW_DELTA) WINDOW_HEIGHT = (float) (screenRect.Height-WINDOW_DELTA);
            if (WINDOW_WIDTH > screenRect.Width - WINDOW_DELTA) WINDOW_WIDTH = (float)(screenRect.Width - WINDOW_DELTA);
            CGRect frame = new CGRect(0, 0, WINDOW_WIDTH, WINDOW_HEIGHT);

            
            templateWindow = new TemplateWindow("", true, frame, styleMask, NSBackingStore.Buffered, false);
            templateWindow.SetWindowTitle("Alert", TemplateWindow.BTN_WARN_BACKGROUND,true);
            templateWindow.SetDateLabel("", TemplateWindow.BTN_WARN_BACKGROUND);

            AddFormElements();

            base.Window = (NSWindow)templateWindow;
            Window.AwakeFromNib();

            this.Window.WillClose += Window_WillClose;

            NorsalorCore.Instance.AlertReceived += NorsalorCore_AlertReceived;
            NorsalorCore.Instance.AlertExpired += NorsalorCore_AlertExpired;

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

        private int GetFrameHTMLHeight(int nbAnswers)
        {
            int answer_margin_top = 10;
            return (int) (templateWindow.ColorBreak.Frame.Top - answer_margin_top - GetAnswersBackgroundHeight(nbAnswers));
        }

        private int GetFrameHTMLPositionY(int nbAnswers)
        {
            int answer_margin_top = 10;
            return (int) (templateWindow.ColorBreak.Frame.Top - (GetFrameHTMLHeight(nbAnswers) + answer_margin_top));
        }


        private int GetAnswersBackgroundHeight(int nbAnswers)
        {
            if ( nbAnswers==0) return 0;
            return (int) (Math.Ceiling(nbAnswers/2.0)*(answer_btn_height+ answer_margin_between) + 2* answer_margin_border - answer_margin_between);
        }

        private int GetAnswerButtonPositionX(int buttonIndex)
        {
            int X;
            if (buttonIndex%2==0) X= answer_margin_background + answer_margin_h;
            else X= answer_margin_background + answer_margin_h + answer_btn_width + answer_margin_between;
            return X;
        }

        private int GetAnswerButtonPositionY(int nbAnswers, int buttonIndex)
        {
            if (nbAnswers==0) return 0;
            int Y = GetAnswersBackgroundHeight(nbAnswers) - answer_margin_border - answer_btn_height;
            Y -= (int)(Math.Floor(buttonIndex / 2.0) * (answer_btn_height + answer_margin_between));
            return Y;
        }

        private void AddFormElements()
        {
            int answer_margin_bottom = 0;
            int positionX, positionY, width, height;

            int max_answers = NorsalorCore.MAX_ANSWERS_POSSIBLE;

            answer_btn_width = (int)((templateWindow.Frame.Width - (answer_margin_background + answer_margin_h) *2 - answer_margin_between) / 2);
            answersButtons = new List<NorsalorNSButton >();



            // Answers BackgroundFrame
            width = (int)(templateWindow.Frame.Width);
            height = GetAnswersBackgroundHeight(max_answers);


            answersBackground = new NSImageView(new CGRect(0.0f, 0.0f, (float)width, (float)height));
            answersBackground.Image = Helper.DrawRectangle(width, height, NorsalorCore.Instance.GetCompanyMainColor());
            templateWindow.ContentView.AddSubview(answersBackground);




            // Answers Buttons
            positionY = height - answer_margin_border - answer_btn_height;
            for (int i = 0; i < max_answers; i++)
            {

                positionX = GetAnswerButtonPositionX(i);
                positionY = GetAnswerButtonPositionY(max_answers, i);

                NorsalorNSButton btn = new NorsalorNSButton(new CGRect(positionX, positionY, answer_btn_width, answer_btn_height));

                btn.SetBackGroundColor("#FFFFFF");
                btn.SetBorderAttributes("#FFFFFF", 2, 5);
                btn.SetText("Btn " + i.ToString(), TemplateWindow.ANSWER_FONT, "#000000");
                templateWindow.ContentView.AddSubview(btn);

                answersButtons.Add(btn);
                btn.Identifier = i.ToString();
                btn.Activated += AnswerButton_Activated;
            }



            // HTML View
            width = (int)(templateWindow.Frame.Width - answer_margin_bottom - answer_margin_bottom);
            height = GetFrameHTMLHeight(max_answers);
            
            positionX = answer_margin_bottom;
            positionY = GetFrameHTMLPositionY(max_answers);


            FrameHTML = new WKWebView(new CGRect(positionX, positionY , width, height), new WKWebViewConfiguration());
            templateWindow.ContentView.AddSubview(FrameHTML);
            FrameHTML.NavigationDelegate = new WebNavigationDelegate(this);
        }



        private void AnswerButton_Activated(object sender, EventArgs e)
        {
            if (sender is NorsalorNSButton)
            {
                NorsalorNSButton btn = sender as NorsalorNSButton;
                string foreignIndex = btn.Identifier;
                ChangeAlertStatus(AlertStatusEnum.ANSWERED, foreignIndex);
                HideWindow();
            }
        }



        
        public void DisplayWindow()
        {
            
            BeginInvokeOnMainThread(() =>
            {
                log.Debug($"[DisplayWindow]");
                string HtmlBody = this.Model.AlertHtmlBody;

                if (!String.IsNullOrEmpty(HtmlBody))
                {
                    if (!HtmlBody.Contains(NorsalorCore.HTML_META_IE_ID1) && !HtmlBody.Contains(NorsalorCore.HTML_META_IE_ID2))
                    {
                        int j = HtmlBody.IndexOf("<html");
                        if (j > -1)
                        {
                            j = HtmlBody.IndexOf(">", j);
                            if (j > -1 && j < HtmlBody.Length - 1)
                            {
                                HtmlBody = HtmlBody.Substring(0, j + 1) + NorsalorCore.HTML_META_IE + HtmlBody.Substring(j + 1);
                            }
                        }
                    }
                }

                bool showWindow = true;


                if (string.IsNullOrEmpty(HtmlBody))
                {
                    HtmlBody = "<html><body style='background-color:transparent'></body></html>";
                    showWindow = false;
                }

                int nbAnswers = 0;
                for (int i = 0; i < NorsalorCore.MAX_ANSWERS_POSSIBLE; i++)
                {
                    if (string.IsNullOrEmpty(Model.Answers[i].Id))
                    {
                        break;
                    }
                    nbAnswers = i + 1;
                }

                for (int i = 0; i < NorsalorCore.MAX_ANSWERS_POSSIBLE; i++)
                {
                    if (i >= nbAnswers)
                    {
                        answersButtons[i].Hidden = true;
                        continue;
                    }

                    string text = String.IsNullOrEmpty(Model.Answers[i].Text) ? "Btn " + i.ToString() + "/" + nbAnswers.ToString() : Model.Answers[i].Text;
                    string foreignIndex = String.IsNullOrEmpty(Model.Answers[i].Id) ? i.ToString() : Model.Answers[i].Id;
                    answersButtons[i].UpdateText(text);
                    answersButtons[i].Identifier = foreignIndex;
                    answersButtons[i].Hidden = false;

                    nfloat width = answersButtons[i].Frame.Width;
                    nfloat height = answersButtons[i].Frame.Height;
                    nfloat X = GetAnswerButtonPositionX(i);
                    nfloat Y = GetAnswerButtonPositionY(nbAnswers, i);
                    answersButtons[i].Frame = new CGRect(X, Y, width, height);
                }

                if (nbAnswers==0) answersBackground.Hidden = true;
                else
                {
                    answersBackground.Hidden = false;
                    answersBackground.Layer.Position = new CGPoint(0, GetAnswersBackgroundHeight(nbAnswers) - answersBackground.Frame.Height);
                }


                // Update Height
                nfloat w = FrameHTML.Frame.Width;
                nfloat h = GetFrameHTMLHeight(nbAnswers);
                nfloat a = FrameHTML.Frame.Left;
                nfloat l = GetFrameHTMLPositionY(nbAnswers);
                FrameHTML.Frame = new CoreGraphics.CGRect(a, l, w, h);

                FrameHTML.TranslatesAutoresizingMaskIntoConstraints = true;
                FrameHTML.NeedsDisplay = true;



                FrameHTML.LoadHtmlString(HtmlBody, null);

                if(showWindow)
                {
                    log.Debug($"[DisplayWindow] set to visible");

                    bool lessCharacters = (this.Model.AlertTitle.Length < 40);
                    templateWindow.SetWindowTitle(Model.AlertTitle, TemplateWindow.BTN_WARN_BACKGROUND, lessCharacters);
                    templateWindow.SetDateLabel(Model.AlertDisplayDate, TemplateWindow.BTN_WARN_BACKGROUND);

                    // Recenter Window
                    CGRect screenRect = NSScreen.Screens[0].VisibleFrame;
                    w = (nfloat)WINDOW_WIDTH;
                    h = (nfloat)WINDOW_HEIGHT;

                    a = screenRect.X + (screenRect.Width - w) / 2;
                    l = screenRect.Y + (screenRect.Height - h) / 2;


                    var f = new CGRect(a, l, w, h);

                    if (NSApplication.SharedApplication.ModalWindow != null) NSApplication.SharedApplication.StopModal();
                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                    
                    Window.SetFrame(f, true);

                    ChangeAlertStatus(AlertStatusEnum.DISPLAYED);
                    NSApplication.SharedApplication.RunModalForWindow(Window);


                }

            });
        }


        public void ChangeAlertStatus(AlertStatusEnum  status,string  answer = null)
        {
            AlertStatus = status;
            log.Info($"[ChangeAlertStatus] New Status:[{AlertStatus.ToString("G")}]");
            switch (status)
            {
                case AlertStatusEnum.URL_USED:
                case AlertStatusEnum.CLOSED:
                    NorsalorCore.Instance.AlertMessageClosed(Model.AlertId, AlertStatus == AlertStatusEnum.URL_USED);
                    break;
                case AlertStatusEnum.EXPIRED:
                    NorsalorCore.Instance.AlertMessageExpired(Model.AlertId);
                    AlertStatus = AlertStatusEnum.NONE;
                    log.Info($"[ChangeAlertStatus] (internal) New Status:[{AlertStatus.ToString("G")}]");
                    break;
                case AlertStatusEnum.ANSWERED:
                    NorsalorCore.Instance.AlertMessageAnswered( Model.AlertId,answer);
                    AlertStatus = AlertStatusEnum.NONE;
                    log.Info($"[ChangeAlertStatus] (internal) New Status:[{AlertStatus.ToString("G")}]");
                    break;
                case AlertStatusEnum.DISPLAYED:
                    NorsalorCore.Instance.AlertMessageDisplayed(Model.AlertId);
                    if(!SessionLock) ChangeAlertStatus(AlertStatusEnum.READ);
                    break;
                case AlertStatusEnum.READ:
                    NorsalorCore.Instance.AlertMessageRead(Model.AlertId, Model.AlertFromJid);
                    break;
            }
        }


        private void SessionLockChanged(bool isLock)
        {
            SessionLock = isLock;
            log.Debug($"[SessionLockChanged] SessionLock:[{SessionLock}]");
            if (!SessionLock)
            {
                if(AlertStatus == AlertStatusEnum.DISPLAYED) ChangeAlertStatus(AlertStatusEnum.READ);

            }
        }


        private void NorsalorCore_AlertReceived(object sender, EventArgs e)
        {
            log.Debug($"[NorsalorCore_AlertReceived]");
            DisplayWindow();
        }


        private void NorsalorCore_AlertExpired(object sender, EventArgs e)
        {
            ChangeAlertStatus(AlertStatusEnum.EXPIRED); 
            HideWindow();
        }

        public void HideWindow()
        {
            BeginInvokeOnMainThread(() =>
            {
                if (NSApplication.SharedApplication.ModalWindow != null) NSApplication.SharedApplication.StopModal();
                Window.OrderOut(this);
            });
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            ChangeAlertStatus(AlertStatusEnum.CLOSED);
            HideWindow();
        }
        #endregion

        public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}



        public new TemplateWindow Window
        {
            get { return (TemplateWindow)base.Window; }
        }
    }
}
