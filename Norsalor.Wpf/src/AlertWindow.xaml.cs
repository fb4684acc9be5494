/*
 * Shows alert messages from NorsalorCore in a custom-chromed window that nearly fills the work
 * area and has an HTML body, and reports each stage of an alert back to NorsalorCore.
 * AlertReceived drives DisplayWindow, which loads the view model's HTML and title and then shows
 * the window. An answer, a followed link, a close request and AlertExpired each go through
 * ChangeAlertStatus and then HideWindow. Closing is cancelled and turned into a hide, so one
 * instance serves every alert. Session lock events delay reporting a displayed alert as read until
 * the session is unlocked.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Rainbow;
using Norsalor.Common;
using Norsalor.Wpf.ViewModel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace Norsalor.Wpf
{
    /// <summary>
    /// Interaction logic for AlertWindow.xaml
    /// </summary>
    public partial class AlertWindow : Window
    {
        private static readonly ILogger log = Rainbow.LogFactory.CreateLogger<AlertWindow>();
        /// <summary>
        /// Serializes the show sequence in DisplayWindow and the hide sequence in HideWindow, so
        /// blanking and hiding cannot interleave with showing.
        /// </summary>
        private readonly object LockDisplayAction = new object();
        private AlertViewModel AlertViewModel;

        /// <summary>
        /// True between a SessionLock and a SessionUnlock event. While it is set, a displayed alert
        /// is not reported as read.
        /// </summary>
        private bool SessionLock;
        /// <summary>
        /// The last status passed to ChangeAlertStatus. EXPIRED and ANSWERED fall back to NONE
        /// right after they are reported.
        /// </summary>
        private AlertStatusEnum AlertStatus;
        private enum AlertStatusEnum
        {
            NONE = 0,
            URL_USED,
            CLOSED,
            EXPIRED,
            ANSWERED,
            DISPLAYED,
            READ
        };

        public AlertWindow()
        {
            InitializeComponent();

            CreateModel();

            // With a debugger attached the alert does not stay above other windows, so it cannot
            // cover the debugger.
            if (Debugger.IsAttached)
            {
                Topmost = false; // Do not stick at the top in debug mode
            }
            else
            {
                Topmost = true;
            }

            // The size is set before the first show. SystemEvents_DisplaySettingsChanged
            // recomputes it later.
            SetHeightAndWidth();

            Icon = (ImageSource)Systray.GetBitmapImageFromFile(NorsalorCore.Instance.GetCompanyMediumLogoPath(), NorsalorCore.Instance.GetCompanyMediumLogoDefault());
            ImageLogo.Source = (ImageSource)Systray.GetBitmapImageFromFile(NorsalorCore.Instance.GetCompanyMainLogoPath(), NorsalorCore.Instance.GetCompanyMainLogoDefault());

            var color = NorsalorCore.Instance.GetCompanyMainColor();
            color ??= "#1C2C5D";

            AlertViewModel.Model.MainColor = color;

            this.WindowTopPanel.PreviewMouseLeftButtonDown += WindowTopPanel_PreviewMouseLeftButtonDown;
            this.WindowBtnClose.PreviewMouseLeftButtonUp += WindowBtnClose_PreviewMouseLeftButtonUp;
            this.WindowBtnMaximize.PreviewMouseLeftButtonUp += WindowBtnMaximize_PreviewMouseLeftButtonUp;
            this.WindowBtnMinimize.PreviewMouseLeftButtonUp += WindowBtnMinimize_PreviewMouseLeftButtonUp;
            this.StateChanged += AlertWindow_StateChanged;

            // Turns every close request into a reported CLOSED status and a hide.
            this.Closing += AlertWindow_Closing;
            this.IsVisibleChanged += AlertWindow_IsVisibleChanged;

            // Every navigation in the HTML frame passes through this handler, so followed links
            // open outside the window.
            this.FrameHTML.Navigating += FrameHTML_Navigating;

            NorsalorCore.Instance.AlertReceived += NorsalorCore_AlertReceived;
            NorsalorCore.Instance.AlertExpired += NorsalorCore_AlertExpired;

            // Session lock tracking feeds the read reporting, and display changes resize the
            // window.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private void FrameHTML_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigations without a Uri are not cancelled and load normally.
            if (e.Uri != null)
            {
                if (!IsBrowserUri(e.Uri))
                {
                    // Only web and mail links are handed over to the system
                    e.Cancel = true;
                    return;
                }

                // Open the URL in the default browser 
                var uri = e.Uri.AbsoluteUri;
                // opened records whether either start call returned without throwing. A null
                // process returned by Process.Start still counts as opened.
                Process process = null;
                bool opened = false;
                try
                {
                    process = Process.Start(uri);
                    opened = true;
                }
                catch
                {
                    // The browser has not been found. Try to open it via the shell
                    try
                    {
                        // The second attempt uses the shell, so the operating system picks the
                        // handler registered for the scheme.
                        process = Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                        opened = true;
                    }
                    catch
                    {
                        // Ignore this exception
                    }
                }

                // Disposing releases only the process handle. The started program keeps running.
                process?.Dispose();

                // The status is only reported as URL_USED when a start attempt succeeded; if
                // both attempts fail the alert stays on screen.
                if (opened)
                {
                    ChangeAlertStatus(AlertStatusEnum.URL_USED);
                    HideWindow();
                }

                // Don't load the new URL in the webview
                e.Cancel = true;
            }
        }

        /// <summary>
        /// IsAbsoluteUri is tested first because Scheme cannot be read from a relative Uri. A
        /// relative link or a file URI therefore returns false, and its navigation is cancelled.
        /// </summary>
        private static bool IsBrowserUri(Uri uri)
        {
            return uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp
                    || uri.Scheme == Uri.UriSchemeHttps
                    || uri.Scheme == Uri.UriSchemeMailto);
        }

        private void HideWindow()
        {
            // Runs on the UI thread under the display lock. Each step has its own try, so a
            // failure while blanking the frame still lets Hide run.
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (LockDisplayAction)
                {
                    // To be able to close a webview,  force an empty document is shown
                    try
                    {
                        FrameHTML.NavigateToString("<!DOCTYPE html><html lang='en'><head></head><body></body></html>");
                    }
                    catch (Exception e)
                    {
                        log.LogWarning("Exception:[{exc}]", Util.SerializeException(e));
                    }
                    try
                    {
                        Hide();
                    }
                    catch (Exception e)
                    {
                        log.LogWarning("Exception:[{exc}]", Util.SerializeException(e));
                    }
                }
            });
        }

        private void SetAlertTitleDisplayed(string title)
        {
            // Shorter titles get a larger font: a 40-character title is shown at 70 and a
            // 41-character one at 42. A null title leaves the previous text and size in place.
            if (title != null)
            {
                int fontsize = 42;
                if (title.Length <= 40)
                {
                    fontsize = 70;
                }
                TextBlockAlertTitle.FontSize = (double)fontsize;
                TextBlockAlertTitle.Text = title;
            }
        }

        public void DisplayWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Body and title are read from the view model at call time, so they must already
                // hold the new alert.
                var html = AlertViewModel.Model.AlertHtmlBody;

                if (!string.IsNullOrEmpty(html))
                {
                    // Injection is skipped when either marker is already present, so the meta tag
                    // is never added twice.
                    if (!html.Contains(NorsalorCore.HTML_META_IE_ID1) && !html.Contains(NorsalorCore.HTML_META_IE_ID2))
                    {
                        // Force the webview to run in IE11 emulation to be sure that JS API like WebSocket are available.
                        var idx = html.IndexOf("<head");
                        if (idx > -1)
                        {
                            // Example: for "<html><head><title>A</title>..." the search finds
                            // "<head", then its closing ">", and the meta tag is inserted right
                            // after it as the first child of head. If there is no "<head", or its
                            // ">" is the last character, the HTML is left unchanged.
                            idx = html.IndexOf(">", idx);
                            if (idx > -1 && idx < (html.Length - 1))
                            {
                                html = html.Insert(idx + 1, NorsalorCore.HTML_META_IE);
                            }
                        }
                    }
                }

                // If there is no HTML but alert infos received, ensure the body is empty.
                bool displayWindowOnce = true;
                if (string.IsNullOrEmpty(html))
                {
                    // Can't load a null string as html.
                    html = "<html><body></body></html>";
                    // In this case, don't display the window
                    displayWindowOnce = false;
                }

                // The title is set even when the window stays hidden for an empty body.
                SetAlertTitleDisplayed(AlertViewModel.Model.AlertTitle);

                FrameHTML.NavigateToString(html);

                if (displayWindowOnce)
                {
                    lock (LockDisplayAction)
                    {
                        try
                        {
                            // Recentring on every display keeps the window in place after display
                            // settings change.
                            SetWindowLocation();
                            Show();
                            Activate();
                            // Reporting DISPLAYED can chain straight into READ inside
                            // ChangeAlertStatus, depending on SessionLock.
                            ChangeAlertStatus(AlertStatusEnum.DISPLAYED);
                        }
                        catch (Exception e)
                        {
                            log.LogWarning("Exception:[{exc}]", Util.SerializeException(e));
                        }
                    }
                }
            });
        }

        private void SetWindowLocation()
        {
            // Center the window
            Left = (SystemParameters.WorkArea.Width - Width) / 2;
            Top = (SystemParameters.WorkArea.Height - Height) / 2;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void CreateModel()
        {
            if (AlertViewModel == null)
            {
                AlertViewModel = new AlertViewModel();
                // The view invokes this command with the chosen answer as its parameter.
                AlertViewModel.Model.AnswerCommand = new RelayCommand<object>(AnswerCommand);
                DataContext = AlertViewModel;
            }
        }

        public void AnswerCommand(object obj)
        {
            // Only string parameters count as answers. A null or non-string parameter is ignored,
            // and the window stays open.
            if (obj != null)
            {
                if (obj is string s)
                {
                    var answer = s;
                    ChangeAlertStatus(AlertStatusEnum.ANSWERED, answer);
                    HideWindow();
                }
            }
        }

        private void SetHeightAndWidth()
        {
            // Calculate the window size from the primary working area bounds
            Height = SystemParameters.WorkArea.Height - 24;
            Width = SystemParameters.WorkArea.Width - 24;
            MaxHeight = Height;
            MaxWidth = Width;
        }

        /// <summary>
        /// Reports each transition to NorsalorCore. URL_USED and CLOSED share one call, and its
        /// flag is true only for URL_USED.
        /// </summary>
        private void ChangeAlertStatus(AlertStatusEnum status, string answer = null)
        {
            AlertStatus = status;
            log.LogInformation("Identifier:[{alertIdentifier}] New Status:[{alertStatus}]", AlertViewModel.Model.AlertIdentifier, AlertStatus.ToString("G"));
            switch (status)
            {
                case AlertStatusEnum.NONE:
                    break;
                case AlertStatusEnum.URL_USED:
                case AlertStatusEnum.CLOSED:
                    NorsalorCore.Instance.AlertMessageClosed(AlertViewModel.Model.MessageAlert, (AlertStatus == AlertStatusEnum.URL_USED));
                    break;
                case AlertStatusEnum.EXPIRED:
                    NorsalorCore.Instance.AlertMessageExpired(AlertViewModel.Model.MessageAlert);
                    // The status is not kept as EXPIRED: it returns to NONE right after the
                    // report, as the second log line records.
                    AlertStatus = AlertStatusEnum.NONE;
                    log.LogInformation("(internal) New Status:[{alertStatus}]", AlertStatus.ToString("G"));
                    break;
                case AlertStatusEnum.ANSWERED:
                    NorsalorCore.Instance.AlertMessageAnswered(AlertViewModel.Model.MessageAlert, answer);
                    AlertStatus = AlertStatusEnum.NONE;
                    log.LogInformation("(internal) New Status:[{alertStatus}]", AlertStatus.ToString("G"));
                    break;
                case AlertStatusEnum.DISPLAYED:
                    NorsalorCore.Instance.AlertMessageDisplayed(AlertViewModel.Model.MessageAlert);
                    // While the session is locked, the alert stays DISPLAYED. SessionLockChanged
                    // reports READ once the session is unlocked.
                    if (!SessionLock)
                    {
                        ChangeAlertStatus(AlertStatusEnum.READ);
                    }
                    break;
                case AlertStatusEnum.READ:
                    NorsalorCore.Instance.AlertMessageRead(AlertViewModel.Model.MessageAlert);
                    break;
                default:
                    break;
            }
        }

        private void SessionLockChanged(bool isLock)
        {
            SessionLock = isLock;
            log.LogDebug("SessionLock:[{sessionLocl}]", SessionLock);
            // Example: an alert shown while locked reports DISPLAYED but not READ. On unlock this
            // check sees DISPLAYED and reports READ, which moves the status to READ, so a later
            // unlock reports nothing more.
            if (!SessionLock && AlertStatus == AlertStatusEnum.DISPLAYED)
            {
                ChangeAlertStatus(AlertStatusEnum.READ);
            }
        }

        #region Event Handler

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            log.LogDebug("{powerMode}", e.Mode.ToString());
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only the size is recomputed here. The position is set again on the next
            // DisplayWindow.
            SetHeightAndWidth();
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    SessionLockChanged(true);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    SessionLockChanged(false);
                    break;
                // Other session switch reasons do not change SessionLock.
                default:
                    break;
            }
        }

        private void NorsalorCore_AlertReceived(object sender, EventArgs e)
        {
            DisplayWindow();
        }

        private void NorsalorCore_AlertExpired(object sender, EventArgs e)
        {
            // The expiry is reported before hiding, whether or not the window was showing.
            ChangeAlertStatus(AlertStatusEnum.EXPIRED);
            HideWindow();
        }

        private void AlertWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowBtnMaximizeIcon.Kind = UI.VectorIconKind.WindowRestore;
            }
            else if (WindowState == WindowState.Normal)
            {
                WindowBtnMaximizeIcon.Kind = UI.VectorIconKind.WindowMaximize;
            }
        }

        private void AlertWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void AlertWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window object alive for later alerts. Any close request,
            // including the close button below, is reported as CLOSED.
            ChangeAlertStatus(AlertStatusEnum.CLOSED);
            HideWindow();
            e.Cancel = true;
        }


        private void WindowBtnMaximize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Picks the target state from the icon, which AlertWindow_StateChanged keeps in step
            // with WindowState.
            if (WindowBtnMaximizeIcon.Kind == UI.VectorIconKind.WindowMaximize)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        private void WindowBtnMinimize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void WindowBtnClose_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Close goes through AlertWindow_Closing, so the alert is reported as CLOSED and
            // hidden rather than destroyed.
            Close();
        }

        private void WindowTopPanel_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the custom top panel move the window and is valid only while the left
            // button is down.
            OnMouseLeftButtonDown(e);
            DragMove();
        }

        #endregion

    }

}
