/*
 * Sits between the Rainbow Application and the WPF or macOS front-end as one process-wide
 * instance. SetApplicationFolderPath must come first, then SetRainbowApplicationInfo and
 * SetSetupInfo, then Initialize, because each later call uses the Application and the setup key
 * that the earlier ones leave behind. Initialize either asks for the login form or starts a
 * background login; a successful login saves the key, loads the company colour and logos, and only
 * then reports the user as logged in. Every incoming alert is copied into the one shared
 * alertModel and added to the history, and an expiry timer is started for it; the front-end then
 * reports back through the AlertMessage* methods how the alert was shown and how it ended. Changes
 * in the update download status become requests to show or hide the update window.
 */
using Microsoft.Extensions.Logging;
using Norsalor.Common.Model;
using Rainbow;
using Rainbow.Events;
using Rainbow.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Norsalor.Common
{
    /// <summary>
    /// The notifier's core, shared by the front-ends: settings, activation (login with the
    /// activation key), the alert in display and its history, company branding and update.
    /// Its events may be raised from any thread.
    /// </summary>
    public sealed class NorsalorCore
    {
        private static readonly ILogger log = LogFactory.CreateLogger<NorsalorCore>();

        /// <summary>
        /// SetAnswers indexes alertModel.Answers from 0 to 3, so that list must hold at least this
        /// many entries, and instruction lines past the fourth are ignored.
        /// </summary>
        public const int MAX_ANSWERS_POSSIBLE = 4;

        public const string HTML_META_IE = "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" />";
        /// <summary>
        /// ID1 is the http-equiv value exactly as written in HTML_META_IE, and ID2 is the same
        /// value in lower case.
        /// </summary>
        public const string HTML_META_IE_ID1 = "X-UA-Compatible";
        public const string HTML_META_IE_ID2 = "x-ua-compatible";

        /// <summary>
        /// Every setting read by ReadSetting and every value written after a login lives in this
        /// ini section; only the host Domain is read from the Debug section.
        /// </summary>
        private const string INI_SECTION = "Norsalor";
        /// <summary>
        /// These file names are returned by GetCompanyMainLogoDefault and
        /// GetCompanyMediumLogoDefault; there is no default for the small logo.
        /// </summary>
        private const string MAIN_LOGO_DEFAULT = "DorreZoMainLogo.png";
        private const string MEDIUM_LOGO_DEFAULT = "DorreZoIcon64x64.png";

        /// <summary>
        /// DownloadLogoAsync keeps a logo only when this returns true, so while IsValidImage is
        /// unset every downloaded logo is rejected.
        /// </summary>
        public delegate bool IsValidImageDelegate(byte[] image);

        /// <summary>
        /// Set by the front-end: tells whether downloaded bytes make an image it can show.
        /// </summary>
        public IsValidImageDelegate IsValidImage { get; set; }

        /// <summary>
        /// DisplayLoginForm is raised when Initialize finds no key or a login fails.
        /// NorsalorUserLoggued is raised after a successful login and after a reconnection, and
        /// NorsalorUserUnloggued after a disconnection. The update events follow download status
        /// changes, AlertReceived is raised once the models are updated, and AlertExpired is raised
        /// by the expiry timer.
        /// </summary>
        public event EventHandler<EventArgs> DisplayLoginForm;
        public event EventHandler<EventArgs> NorsalorUserLoggued;
        public event EventHandler<EventArgs> NorsalorUserUnloggued;
        public event EventHandler<EventArgs> DisplayUpdateWindow;
        public event EventHandler<EventArgs> HideUpdateWindow;
        public event EventHandler<EventArgs> AlertReceived;
        public event EventHandler<EventArgs> AlertExpired;

        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        public static NorsalorCore Instance { get; } = new NorsalorCore();

        private Application application;
        private string applicationFolderPath;
        /// <summary>
        /// This stays null unless SetSetupInfo decided the setup key wins; Initialize then prefers
        /// it over the key saved in the ini.
        /// </summary>
        private string setupKey;
        private string activationKey;
        private string loginFormErrorMessage;
        private int nbUpdatePostpone;
        /// <summary>
        /// This becomes true only once login and branding are complete; until then, connection
        /// state changes are ignored.
        /// </summary>
        private bool userLoggued;
        /// <summary>
        /// This turns every run of equal connection statuses into a single Unloggued/Loggued pair.
        /// </summary>
        private bool connectionLost;
        /// <summary>
        /// Holds the previous download status, so HideUpdateWindow fires only on a change away from
        /// SUCCESSFUL.
        /// </summary>
        private NorsalorUpdate.DownloadStatus lastDownloadStatus;

        /// <summary>
        /// These are filled after each login and stay null when the company gives no value or a
        /// logo cannot be used.
        /// </summary>
        private string companyMainColor;
        private string companyMainLogoPath;
        private string companyMediumLogoPath;
        private string companySmallLogoPath;

        /// <summary>
        /// The front-end binds to this single object; each alert is cloned into it, and it is never
        /// replaced.
        /// </summary>
        private readonly AlertModel alertModel = new AlertModel();
        /// <summary>
        /// This list only grows; each entry is built from a received alert and is closed later by
        /// EndAlert.
        /// </summary>
        private readonly HistoryModel historyModel = new HistoryModel { Alerts = new ObservableCollection<AlertModel>() };
        /// <summary>
        /// The timer for the alert on display; it is cancelled when a new alert arrives or when the
        /// displayed one ends.
        /// </summary>
        private CancelableDelay alertExpiry;

        private NorsalorCore()
        {
            // The singleton lives for the whole process, so this subscription is never removed.
            NorsalorUpdate.Instance.DownloadStatusChanged += NorsalorUpdate_DownloadStatusChanged;
        }

        #region Settings

        public Application SetApplicationFolderPath(string path)
        {
            // The old Application's handlers are removed so that it can no longer feed events into
            // the core after being replaced.
            if (application != null)
            {
                application.ConnectionStateChanged -= Application_ConnectionStateChanged;
                application.GetAlerts().AlertMessageReceived -= Alerts_AlertMessageReceived;
            }
            applicationFolderPath = path;
            application = new Application(path);
            application.ConnectionStateChanged += Application_ConnectionStateChanged;
            application.GetAlerts().AlertMessageReceived += Alerts_AlertMessageReceived;
            return application;
        }

        public string GetApplicationFolderPath()
        {
            return applicationFolderPath;
        }

        public void SetRainbowApplicationInfo(string id, string secret)
        {
            // This needs SetApplicationFolderPath to have created the Application first.
            application.SetApplicationInfo(id, secret);
        }

        /// <summary>
        /// A key given by the installer or the user defaults: without force it is used only when
        /// no key was saved before.
        /// </summary>
        public void SetSetupInfo(string key, bool force)
        {
            // With force false, a saved key "K1" and a setup key "K2", setupKey becomes null and
            // Initialize uses K1; with no saved key it uses K2. With force true, K2 is always used
            // unless it is empty, in which case the saved key is used.
            setupKey = force || string.IsNullOrEmpty(ReadSetting("ActivationKey", "")) ? key : null;
        }

        /// <summary>
        /// Must follow SetApplicationFolderPath, SetRainbowApplicationInfo and SetSetupInfo, since
        /// it reads the Application, its ini and setupKey.
        /// </summary>
        public void Initialize(string version)
        {
            IniFileParser ini = application.GetIniFileParser();
            // The Domain in the ini's Debug section overrides a built-in default host.
            application.SetHostInfo(ini.GetValue("Domain", "Debug", "openrainbow.com"));

            activationKey = string.IsNullOrEmpty(setupKey) ? ReadSetting("ActivationKey", "") : setupKey;
            // Three update postponements are allowed by default; the value is passed to the update
            // window.
            nbUpdatePostpone = ReadIntSetting("NbUpdatePostpone", 3);

            // The first update check runs between 1 and 10 minutes after start, and later checks
            // every 240 minutes (4 hours); values that are missing or not numbers fall back to
            // these defaults.
            NorsalorUpdate.Instance.Initialize(version, ReadSetting("UpdateURL", ""), applicationFolderPath, application,
                ReadIntSetting("MinDelayFirstUpdateCheckInMinutes", 1),
                ReadIntSetting("MaxDelayFirstUpdateCheckInMinutes", 10),
                ReadIntSetting("DelayBetweenUpdateCheckInMinutes", 240));

            // The login runs unawaited, and its outcome reaches the front-end only through
            // DisplayLoginForm or NorsalorUserLoggued.
            if (string.IsNullOrEmpty(activationKey))
                Raise(DisplayLoginForm);
            else
                _ = LoginAsync(activationKey);
        }

        public int GetNbUpdatePostpone()
        {
            return nbUpdatePostpone;
        }

        /// <summary>
        /// "true" is written after the first successful login and is never reset here.
        /// </summary>
        public bool UserPreviouslyConnected()
        {
            return ReadSetting("PreviouslyConnected", "false") == "true";
        }

        private string ReadSetting(string key, string defaultValue)
        {
            return application.GetIniFileParser().GetValue(key, INI_SECTION, defaultValue);
        }

        private int ReadIntSetting(string key, int defaultValue)
        {
            // An empty or non-numeric value such as "abc" gives the default, while "0" or "-5" is
            // kept as it is.
            return int.TryParse(ReadSetting(key, ""), out int value) ? value : defaultValue;
        }

        #endregion Settings

        #region Activation

        public string GetNorsalorActivationKey()
        {
            return activationKey;
        }

        public string GetLoginFormErrorMessage()
        {
            return loginFormErrorMessage;
        }

        /// <summary>
        /// The key typed in the login form; ends in NorsalorUserLoggued or DisplayLoginForm.
        /// </summary>
        public void SetLoginFormNorsalorActivationKey(string key)
        {
            // The typed key is stored even if the login then fails, so GetNorsalorActivationKey
            // gives back what the user entered.
            activationKey = key;
            _ = LoginAsync(key);
        }

        private async Task LoginAsync(string key)
        {
            // Cleared first so that connection state changes during a new login do not raise the
            // logged-in or logged-out events.
            userLoggued = false;
            SdkResult<bool> result = await application.LoginWithTokenAsync(key);
            if (!result.Success)
            {
                log.LogWarning("Login with the activation key failed:[{Error}]", result.Result);
                // An HTTP 401 or an invalid-parameter error means the key itself was rejected; any
                // other failure is reported as a server or network problem.
                loginFormErrorMessage = result.Result.HttpStatusCode == 401 || result.Result.IncorrectUseError?.ErrorDetailsCode == (int)Rainbow.Enums.SdkInternalErrorEnum.INVALID_PARAMETER
                    ? "Invalid activation key."
                    : "Cannot connect to the server, please try again later.";
                Raise(DisplayLoginForm);
                return;
            }

            // The key and PreviouslyConnected are saved only after a successful login, so a wrong
            // key never replaces a working one in the ini.
            loginFormErrorMessage = "";
            IniFileParser ini = application.GetIniFileParser();
            ini.WriteValue("ActivationKey", INI_SECTION, key);
            ini.WriteValue("PreviouslyConnected", INI_SECTION, "true");
            ini.Save();

            // Branding is awaited before the flag and the event, so handlers of
            // NorsalorUserLoggued already find the colour and logo paths; a branding failure does
            // not stop the login.
            await UpdateCompanyBrandingAsync();
            userLoggued = true;
            connectionLost = false;
            Raise(NorsalorUserLoggued);
        }

        /// <summary>
        /// Example: after login, "disconnected" raises Unloggued once; a second "disconnected" is
        /// ignored, and "connected" then raises Loggued. Any other status value does nothing.
        /// </summary>
        private void Application_ConnectionStateChanged(ConnectionState state)
        {
            if (!userLoggued)
                return;
            if (state.Status == "disconnected" && !connectionLost)
            {
                connectionLost = true;
                Raise(NorsalorUserUnloggued);
            }
            else if (state.Status == "connected" && connectionLost)
            {
                connectionLost = false;
                Raise(NorsalorUserLoggued);
            }
        }

        #endregion Activation

        #region Company branding

        public string GetCompanyMainColor() => companyMainColor;
        public string GetCompanyMainLogoPath() => companyMainLogoPath;
        public string GetCompanyMediumLogoPath() => companyMediumLogoPath;
        public string GetCompanySmallLogoPath() => companySmallLogoPath;
        public string GetCompanyMainLogoDefault() => MAIN_LOGO_DEFAULT;
        public string GetCompanyMediumLogoDefault() => MEDIUM_LOGO_DEFAULT;

        private async Task UpdateCompanyBrandingAsync()
        {
            SdkResult<Company> result = await application.GetContacts().GetCompanyAsync();
            if (!result.Success)
            {
                log.LogWarning("Cannot get the company:[{Error}]", result.Result);
                return;
            }
            // When CustomData is null, an empty dictionary makes each lookup below give null.
            Dictionary<string, object> customData = result.Data.CustomData ?? new Dictionary<string, object>();
            // A value that is not a string gives null; the colour is pushed into both models so
            // that the alert and history views share it.
            companyMainColor = customData.GetValueOrDefault("mainColor") as string;
            alertModel.MainColor = companyMainColor;
            historyModel.MainColor = companyMainColor;
            // The three logos are downloaded one after another, and a failed download leaves only
            // its own path null.
            companyMainLogoPath = await DownloadLogoAsync(customData.GetValueOrDefault("mainLogoUrl") as string, "CompanyMainLogo");
            companyMediumLogoPath = await DownloadLogoAsync(customData.GetValueOrDefault("mediumLogoUrl") as string, "CompanyMediumLogo");
            companySmallLogoPath = await DownloadLogoAsync(customData.GetValueOrDefault("smallLogoUrl") as string, "CompanySmallLogo");
        }

        /// <summary>
        /// Downloads the logo and saves it in the application folder; null when there is no URL
        /// or the bytes are no valid image.
        /// </summary>
        private async Task<string> DownloadLogoAsync(string url, string fileName)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            var request = new HttpRequestDescriptor(url, "GET", null, null);
            // The request's accepted content types are limited to PNG, JPEG and GIF.
            request.AddAcceptContentTypes(new List<string> { "image/png", "image/jpeg", "image/gif" });
            SdkResult<byte[]> result = await application.GetSecondaryHttpClient().RequestAsByteArrayAsync(request);
            // When IsValidImage is null, the null result is not equal to true, so the logo is
            // rejected as an invalid image.
            if (!result.Success || IsValidImage?.Invoke(result.Data) != true)
            {
                log.LogWarning("Logo [{Url}] not used:[{Error}]", url, result.Result);
                return null;
            }
            // The file name is fixed and has no extension, so each login overwrites the previous
            // download.
            string path = Path.Combine(applicationFolderPath, fileName);
            File.WriteAllBytes(path, result.Data);
            return path;
        }

        #endregion Company branding

        #region Alerts

        public AlertModel GetAlertModel()
        {
            return alertModel;
        }

        public HistoryModel GetHistoryModel()
        {
            return historyModel;
        }

        private void Alerts_AlertMessageReceived(object sender, AlertMessageEventArgs e)
        {
            AlertMessage alertMessage = e.AlertMessage;
            var received = new AlertModel(alertMessage)
            {
                AlertTitle = alertMessage.Info?.Headline ?? "",
                AlertHtmlBody = GetHtmlBody(alertMessage.Info),
            };
            // A local is passed by ref, so even if Clone assigns it, the field keeps the same
            // object the front-end is bound to.
            AlertModel model = alertModel;
            AlertModel.Clone(ref model, received);
            // The answers are written straight into alertModel, after the clone, so the clone
            // cannot overwrite them.
            SetAnswers(alertMessage.Info?.Instruction);
            // The history receives a new AlertModel built from received, not the shared
            // alertModel.
            historyModel.Alerts.Add(new AlertModel(received));

            // The previous alert's timer is cancelled even when the new alert has no expiry of its
            // own.
            alertExpiry?.Cancel();
            // Expires is DateTime.MinValue when the alert has no expiry or its date could not be
            // parsed.
            if (alertMessage.Info != null && alertMessage.Info.Expires != DateTime.MinValue)
            {
                alertExpiry = CancelableDelay.StartAfter(alertMessage.Info.Expires.ToUniversalTime() - DateTime.UtcNow, () =>
                {
                    // The alert is checked to still be the one on display, so an older timer that
                    // fires after a newer alert arrived stays silent.
                    if (alertModel.MessageAlert == alertMessage)
                        Raise(AlertExpired);
                });
            }
            // This is raised last, so handlers find the model, the history and the timer already
            // updated.
            Raise(AlertReceived);
        }

        private static string GetHtmlBody(AlertMessageInfo info)
        {
            string description = info?.Description ?? "";
            // Only the application/base64 type is decoded, as UTF-8; every other type is returned
            // unchanged.
            if (info?.DescriptionMimeType == "application/base64")
                description = Encoding.UTF8.GetString(Convert.FromBase64String(description));
            return description;
        }

        /// <summary>
        /// The instruction holds one answer a line, as "id:text".
        /// </summary>
        private void SetAnswers(string instruction)
        {
            // Blank lines are dropped and each line is trimmed, which also removes the carriage
            // return of CRLF line ends.
            var lines = (instruction ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (int index = 0; index < MAX_ANSWERS_POSSIBLE; index++)
            {
                AnswerModel answer = alertModel.Answers[index];
                // For "1:Yes\n2:No", slot 0 gets Id "1" and Text "Yes", slot 1 gets "2" and "No",
                // and slots 2 and 3 get null for both. "a:b:c" splits only once, giving Id "a" and
                // Text "b:c"; a line without a colon such as "Maybe" is used as both Id and Text.
                string[] parts = index < lines.Length ? lines[index].Split(':', 2) : new string[] { null };
                answer.Id = parts[0];
                answer.Text = parts.Length > 1 ? parts[1] : parts[0];
            }
        }

        public void AlertMessageDisplayed(AlertMessage alertMessage)
        {
            // The result is not awaited, and this method and MarkAlertMessageAsReadAsync both
            // discard it.
            _ = application.GetAlerts().MarkAlertMessageAsReceivedAsync(alertMessage);
        }

        public void AlertMessageRead(AlertMessage alertMessage)
        {
            _ = application.GetAlerts().MarkAlertMessageAsReadAsync(alertMessage);
        }

        public void AlertMessageAnswered(AlertMessage alertMessage, string answerId)
        {
            EndAlert(alertMessage, answerId);
        }

        public void AlertMessageClosed(AlertMessage alertMessage, bool urlUsed)
        {
            // When closing, URL_USED is sent if the alert's link was followed, and CLOSED
            // otherwise.
            EndAlert(alertMessage, urlUsed ? "URL_USED" : "CLOSED");
        }

        public void AlertMessageExpired(AlertMessage alertMessage)
        {
            EndAlert(alertMessage, "EXPIRED");
        }

        /// <summary>
        /// Reports how the alert ended (an answer id, or CLOSED, URL_USED, EXPIRED) and closes
        /// its history entry.
        /// </summary>
        private void EndAlert(AlertMessage alertMessage, string answer)
        {
            // A null alert is ignored, so nothing is sent and no history entry changes.
            if (alertMessage == null)
                return;
            // The timer is cancelled only when the ended alert is the one on display, since the
            // timer belongs to that alert.
            if (alertModel.MessageAlert == alertMessage)
                alertExpiry?.Cancel();
            foreach (AlertModel alert in historyModel.Alerts)
            {
                // Every open history entry for this alert is closed; an entry that is already
                // closed keeps its first ClosedDate.
                if (alert.MessageAlert == alertMessage && alert.ClosedDate == DateTime.MinValue)
                    alert.ClosedDate = DateTime.UtcNow;
            }
            // The answer is sent unawaited, and its result is discarded.
            _ = application.GetAlerts().SendAlertMessageAnswerAsync(alertMessage, answer);
        }

        #endregion Alerts

        /// <summary>
        /// Example: SUCCESSFUL raises DisplayUpdateWindow, and each repeat of SUCCESSFUL raises it
        /// again; the first other status after it raises HideUpdateWindow, and later non-successful
        /// statuses raise nothing.
        /// </summary>
        private void NorsalorUpdate_DownloadStatusChanged(object sender, EventArgs e)
        {
            NorsalorUpdate.DownloadStatus status = NorsalorUpdate.Instance.GetDownloadStatus();
            if (status == NorsalorUpdate.DownloadStatus.SUCCESSFUL)
                Raise(DisplayUpdateWindow);
            else if (lastDownloadStatus == NorsalorUpdate.DownloadStatus.SUCCESSFUL)
                Raise(HideUpdateWindow);
            lastDownloadStatus = status;
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            // The delegate is passed in as a value, so a handler removed after the call starts
            // cannot make it null here.
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
