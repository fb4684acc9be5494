/*
 * The SDK's entry point for one user session: the application id/secret and the host, the ini
 * file of the application folder, the main and secondary HttpClient, the services, and the
 * connection: REST login (login/password or token), the XMPP event pipe, token renewal, logout.
 * The REST and event-pipe states make one global state raised through ConnectionStateChanged;
 * AutoReconnection drives the logins and the reconnections from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Rainbow.Delegates;
using Rainbow.Enums;
using Rainbow.Model;
using Rainbow.Private;

namespace Rainbow
{
    public class Application
    {
        private const string INI_FILE_NAME = "Sdk.ini";
        private const string INI_SECTION_LOGIN = "Login";
        private const string INI_SECTION_TOKEN = "Token";
        private const string INI_SECTION_RESUME = "Resume";
        private const string INI_SECTION_SETTINGS = "Settings";

        private const string ROUTE_LOGIN = "api/rainbow/authentication/v1.0/login";
        private const string ROUTE_TOKEN_LOGIN = "api/rainbow/authentication/v1.0/validator";
        private const string ROUTE_RENEW = "api/rainbow/authentication/v1.0/renew";
        private const string ROUTE_LOGOUT = "api/rainbow/authentication/v1.0/logout";

        internal readonly ILogger log;
        internal readonly string clientUID = Util.GetGUID();
        internal readonly string clientName = "sdk_net";
        internal readonly string shortClientVersion;
        internal string applicationId = "";
        private string applicationSecret = "";
        private string hostName = "";
        private readonly string resource;

        /// <summary>
        /// Headers of every request of the main HttpClient: the session's Bearer token once logged.
        /// Replaced, never changed, so that a request reading it meets no change.
        /// </summary>
        internal Dictionary<string, string> defaultHeaders = new Dictionary<string, string>();

        private readonly IniFileParser iniFileParser;
        private readonly HttpClient secondaryHttpClient;
        private WebProxy webProxy;

        private readonly Xmpp xmpp;
        private readonly StreamManagement streamManagement;
        private readonly Comparers comparers;
        private readonly Administration administration;
        private readonly S2SClient s2sClient;
        private readonly Contacts contacts;
        private readonly Bubbles bubbles;
        private readonly Conversations conversations;
        private readonly InstantMessaging instantMessaging;
        private readonly Invitations invitations;
        private readonly Alerts alerts;
        private readonly AutoReconnection autoReconnection;

        private readonly Dictionary<string, string> userCapabilities = new Dictionary<string, string>();
        private readonly HashSet<string> enabledFeatures = new HashSet<string>();

        // The session: the user of the last login (with its XMPP password), the password given
        // with the login (kept in memory only: the ini file has no working cipher), and the
        // refusal of the last token login.
        private Contact loggedInUser;
        private string userPassword = "";
        private SdkError tokenRefusal;
        private TaskCompletionSource<SdkResult<bool>> eventPipeLogin;
        private ConnectionState connectionState = new ConnectionState("disconnected", "info");
        private readonly object lockConnectionState = new object();

        internal string LoggerPrefix { get; }

        internal HttpClient HttpClient { get; }

        internal Restrictions Restrictions { get; } = new Restrictions();

        internal ApiSettings apiSettings { get; set; }

        /// <summary>
        /// https://{host}/: the base of the main HttpClient's routes.
        /// </summary>
        internal string baseUrl { get; private set; }

        /// <summary>
        /// Set when the proxy or the timeout changed: the next request builds a new HttpClient.
        /// </summary>
        internal bool httpConfigurationUpdated { get; set; }

        internal int HttpRequestTimeout { get; private set; } = AutoReconnection.REST_TIMEOUT_ON_SERVER;

        internal List<string> Roles { get; set; } = new List<string>();

        /// <summary>
        /// Whether a REST login goes on with the event pipe (XMPP) login.
        /// </summary>
        internal bool autoLoginToEventPipe { get; set; } = true;

        internal ConnectionState restConnectionState { get; private set; } = new ConnectionState("disconnected", "info");

        internal ConnectionState eventPipeConnectionState { get; private set; } = new ConnectionState("disconnected", "info");

        /// <summary>
        /// The global state: "connected" when REST and the event pipe are; each "disconnected" is
        /// raised (with its reason, criticality and error), the other states when they change.
        /// </summary>
        public event ConnectionStateDelegate ConnectionStateChanged;

        /// <summary>
        /// A REST login succeeded.
        /// </summary>
        public event VoidDelegate AuthenticationSucceeded;

        /// <summary>
        /// REST and the event pipe are up (after a login or a reconnection).
        /// </summary>
        public event VoidDelegate InitializationPerformed;

        /// <summary>
        /// The SDK for the application folder iniFolderPath, where its ini file lives.
        /// </summary>
        public Application(string iniFolderPath, string loggerPrefix = "")
        {
            LoggerPrefix = loggerPrefix;
            log = LogFactory.CreateLogger<Application>(loggerPrefix);
            shortClientVersion = typeof(Application).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
            resource = clientName + "_" + Guid.NewGuid().ToString("N").Substring(0, 12);

            Directory.CreateDirectory(iniFolderPath);
            string iniFile = Path.Combine(iniFolderPath, INI_FILE_NAME);
            if (!File.Exists(iniFile))
                File.WriteAllText(iniFile, "");
            iniFileParser = IniFileParser.FromFile(iniFile);
            if (int.TryParse(iniFileParser.GetValue("RestTimeout", INI_SECTION_SETTINGS, ""), out int timeout) && timeout > 0)
                HttpRequestTimeout = timeout;

            HttpClient = new HttpClient(this, true);
            secondaryHttpClient = new HttpClient(this, false);

            xmpp = new Xmpp(this);
            xmpp.SetClientInfo(clientName, shortClientVersion, resource);
            xmpp.ConnectionStatus += Xmpp_ConnectionStatus;
            streamManagement = new StreamManagement(this);
            comparers = new Comparers(this);
            administration = new Administration(this);
            s2sClient = new S2SClient(this);
            contacts = new Contacts(this);
            bubbles = new Bubbles(this);
            conversations = new Conversations(this);
            instantMessaging = new InstantMessaging(this);
            invitations = new Invitations(this);
            alerts = new Alerts(this);
            autoReconnection = new AutoReconnection(this);
        }

        #region Settings and services

        public IniFileParser GetIniFileParser() => iniFileParser;

        public void SetApplicationInfo(string appId, string appSecret)
        {
            applicationId = appId ?? "";
            applicationSecret = appSecret ?? "";
        }

        /// <summary>
        /// The platform host, such as "localhost:8443": REST at https://{host}/, XMPP at
        /// wss://{host}//websocket.
        /// </summary>
        public void SetHostInfo(string hostName)
        {
            this.hostName = hostName ?? "";
            baseUrl = "https://" + this.hostName + "/";
        }

        public string GetHostName() => hostName;

        /// <summary>
        /// The XMPP resource of this application, also sent as the HTTP user agent.
        /// </summary>
        public string GetResource() => resource;

        public void SetWebProxy(WebProxy proxy)
        {
            webProxy = proxy;
            xmpp.SetWebProxy(proxy);
            httpConfigurationUpdated = true;
        }

        internal IWebProxy GetWebProxy() => webProxy;

        internal int GetKeepAliveTimeout() => AutoReconnection.REST_KEEPALIVE_ON_SERVER;

        /// <summary>
        /// Sets the REST timeout (ms), saved in the ini file when saveInIniFile.
        /// </summary>
        internal void SetInternalTimeout(int milliseconds, bool saveInIniFile)
        {
            HttpRequestTimeout = milliseconds;
            httpConfigurationUpdated = true;
            if (saveInIniFile)
                WriteIniValues(INI_SECTION_SETTINGS, ("RestTimeout", milliseconds.ToString()));
        }

        public HttpClient GetSecondaryHttpClient() => secondaryHttpClient;

        public AutoReconnection GetAutoReconnection() => autoReconnection;

        public Contacts GetContacts() => contacts;

        public Administration GetAdministration() => administration;

        public Bubbles GetBubbles() => bubbles;

        public Conversations GetConversations() => conversations;

        public InstantMessaging GetInstantMessaging() => instantMessaging;

        public Invitations GetInvitations() => invitations;

        public Comparers GetComparers() => comparers;

        public Alerts GetAlerts() => alerts;

        internal Xmpp GetXmpp() => xmpp;

        internal S2SClient GetS2SClient() => s2sClient;

        internal StreamManagement GetStreamManagement() => streamManagement;

        public ApplicationToken GetApplicationToken()
        {
            lock (iniFileParser)
                return ApplicationToken.FromJson(iniFileParser.GetValue("ApplicationToken", INI_SECTION_TOKEN, ""));
        }

        #endregion Settings and services

        #region Capabilities and features

        /// <summary>
        /// A capability of the user's profile, as the server gives it ("enabled", "disabled"...).
        /// </summary>
        internal void SetUserCapability(string capability, string value)
        {
            lock (userCapabilities)
                userCapabilities[capability] = value;
        }

        /// <summary>
        /// A capability is available unless the server disabled it.
        /// </summary>
        public bool IsCapabilityAvailable(string capability)
        {
            lock (userCapabilities)
                return !userCapabilities.TryGetValue(capability, out string value) || value != "disabled";
        }

        internal void LogUserCapabilities()
        {
            lock (userCapabilities)
                log.LogDebug("[LogUserCapabilities] Roles:[{Roles}] - Capabilities:[{Capabilities}]", string.Join(", ", Roles ?? new List<string>()),
                    string.Join(", ", userCapabilities.Select(c => c.Key + ":" + c.Value)));
        }

        /// <summary>
        /// Whether a feature of the user's profile is enabled: the SDK reads no profile features,
        /// so none is.
        /// </summary>
        public bool IsFeatureEnabled(string feature)
        {
            lock (enabledFeatures)
                return enabledFeatures.Contains(feature);
        }

        #endregion Capabilities and features

        #region ini file

        private void WriteIniValues(string section, params (string Key, string Value)[] values)
        {
            lock (iniFileParser)
            {
                foreach (var (key, value) in values)
                    iniFileParser.WriteValue(key, section, value ?? "");
                iniFileParser.Save();
            }
        }

        /// <summary>
        /// Keeps the credentials of a login/password login: the login in the ini file, the
        /// password in memory.
        /// </summary>
        internal void SaveInfoInIniFile(string login, string password)
        {
            userPassword = password ?? "";
            WriteIniValues(INI_SECTION_LOGIN, ("Login", login));
        }

        internal string GetUserLogin()
        {
            lock (iniFileParser)
                return iniFileParser.GetValue("Login", INI_SECTION_LOGIN, "");
        }

        internal string GetUserPassword() => userPassword;

        private void SaveApplicationToken(ApplicationToken applicationToken)
        {
            WriteIniValues(INI_SECTION_TOKEN, ("ApplicationToken", ApplicationToken.ToJson(applicationToken)));
        }

        internal void ResetTokenInfoInIniFile()
        {
            WriteIniValues(INI_SECTION_TOKEN, ("ApplicationToken", ""));
        }

        internal void GetResumeInfoFromIniFile(out string resumeId, out uint lastStanzasReceivedHandled, out uint lastStanzasSentHandled)
        {
            lock (iniFileParser)
            {
                resumeId = iniFileParser.GetValue("ResumeId", INI_SECTION_RESUME, "");
                uint.TryParse(iniFileParser.GetValue("LastStanzasReceivedHandled", INI_SECTION_RESUME, "0"), out lastStanzasReceivedHandled);
                uint.TryParse(iniFileParser.GetValue("LastStanzasSentHandled", INI_SECTION_RESUME, "0"), out lastStanzasSentHandled);
            }
        }

        internal void SaveResumeInfoInIniFile(string resumeId, uint lastStanzasReceivedHandled, uint lastStanzasSentHandled)
        {
            WriteIniValues(INI_SECTION_RESUME, ("ResumeId", resumeId), ("LastStanzasReceivedHandled", lastStanzasReceivedHandled.ToString()),
                ("LastStanzasSentHandled", lastStanzasSentHandled.ToString()));
        }

        #endregion ini file

        #region Login and logout

        /// <summary>
        /// Logs in with the login and password, through AutoReconnection (which then keeps the
        /// session up); completes when REST and XMPP are up, or with the error (401 for a refused
        /// password).
        /// </summary>
        public Task<SdkResult<bool>> LoginAsync(string login, string password)
        {
            return autoReconnection.LoginAsync(login, password);
        }

        /// <summary>
        /// Logs in with a user token (one handed out on behalf of the user), through
        /// AutoReconnection's stored-token path; completes when REST and XMPP are up, or with the
        /// error (401 for a refused token).
        /// </summary>
        public async Task<SdkResult<bool>> LoginWithTokenAsync(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, nameof(token), "LoginWithTokenAsync"));

            // The token replaces the credentials kept before; its validity comes from the server
            // once it is accepted.
            SaveInfoInIniFile("", "");
            SaveApplicationToken(new ApplicationToken { Peer = new Peer(), Token = token, ValidTo = DateTime.UtcNow.AddHours(1), MaxTokenRenew = 1 });
            tokenRefusal = null;
            SdkResult<bool> result = await autoReconnection.LoginUsingPreviousCredentialsAsync();
            // A refused token falls back to login/password, of which there is none: the refusal
            // is the answer.
            if (!result.Success && tokenRefusal != null)
                return new SdkResult<bool>(tokenRefusal);
            return result;
        }

        /// <summary>
        /// Asks a token for the user (login and password) with the application id and secret.
        /// With useAsSession, the token and the user become this application's session;
        /// otherwise (a token on behalf of another user) nothing of the session changes.
        /// </summary>
        internal Task<SdkResult<ApplicationToken>> LoginAsync(string login, string password, bool useAsSession)
        {
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
            return AuthenticateAsync(ROUTE_LOGIN, new AuthenticationHeaderValue("Basic", credentials), useAsSession);
        }

        private async Task<SdkResult<ApplicationToken>> AuthenticateAsync(string route, AuthenticationHeaderValue authentication, bool useAsSession)
        {
            var httpRequestDescriptor = HttpRequestDescriptor.JsonRequest(useAsSession ? route : baseUrl + route, "GET");
            httpRequestDescriptor.CheckApplicationInitialization = false;
            httpRequestDescriptor.UseDefaultHeaders = false;
            httpRequestDescriptor.SetAuthenticationHeaderValue(authentication);
            httpRequestDescriptor.AddHeader("x-rainbow-app-auth", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(applicationId + ":" + applicationSecret)));
            // The secondary client does not report its errors as a lost connection.
            SdkResult<string> sdkResult = await (useAsSession ? HttpClient : secondaryHttpClient).RequestAsStringAsync(httpRequestDescriptor);
            if (!sdkResult.Success)
                return new SdkResult<ApplicationToken>(sdkResult.Result);

            ApplicationToken applicationToken = ApplicationToken.FromJson(sdkResult.Data);
            Contact user = Contact.FromJson(true, sdkResult.Data, "loggedInUser");
            if (string.IsNullOrEmpty(applicationToken?.Token) || string.IsNullOrEmpty(user?.Peer.Jid))
                return new SdkResult<ApplicationToken>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ApplicationToken", "AuthenticateAsync"));

            if (useAsSession)
            {
                loggedInUser = user;
                SetSessionToken(applicationToken);
            }
            return new SdkResult<ApplicationToken>(applicationToken);
        }

        private void SetSessionToken(ApplicationToken applicationToken)
        {
            SaveApplicationToken(applicationToken);
            defaultHeaders = new Dictionary<string, string> { ["Authorization"] = "Bearer " + applicationToken.Token };
        }

        internal async Task<SdkResult<bool>> CommonLoginAsync(bool loginToEventPipe, string login, string password)
        {
            await ConnectionStatusChangedForRestAsync(new ConnectionState("connecting", "info"));
            SdkResult<ApplicationToken> sdkResult = await LoginAsync(login, password, true);
            if (!sdkResult.Success)
                return await LoginFailedAsync(sdkResult.Result);
            return await InitializeSessionAsync(loginToEventPipe);
        }

        internal async Task<SdkResult<bool>> CommonLoginWithTokenAsync(bool loginToEventPipe, string token)
        {
            await ConnectionStatusChangedForRestAsync(new ConnectionState("connecting", "info"));
            SdkResult<ApplicationToken> sdkResult = await AuthenticateAsync(ROUTE_TOKEN_LOGIN, new AuthenticationHeaderValue("Bearer", token), true);
            if (!sdkResult.Success)
            {
                if (sdkResult.Result.HttpStatusCode == 401)
                    tokenRefusal = sdkResult.Result;
                return await LoginFailedAsync(sdkResult.Result);
            }
            return await InitializeSessionAsync(loginToEventPipe);
        }

        /// <summary>
        /// A login attempt failed: when the HttpClient has not reported it already, REST is
        /// reported disconnected, so that AutoReconnection tries again.
        /// </summary>
        private async Task<SdkResult<bool>> LoginFailedAsync(SdkError sdkError)
        {
            if (restConnectionState.Status != "disconnected")
                await ConnectionStatusChangedForRestAsync(new ConnectionState("disconnected", "error", $"{sdkError.HttpStatusCode} {sdkError.ResponseStatus}", 0, sdkError));
            return new SdkResult<bool>(sdkError);
        }

        /// <summary>
        /// After the REST login: the current user and its company, then the event pipe.
        /// </summary>
        private async Task<SdkResult<bool>> InitializeSessionAsync(bool loginToEventPipe)
        {
            await ConnectionStatusChangedForRestAsync(new ConnectionState("connected", "info"));
            Util.RaiseEvent(() => AuthenticationSucceeded, this);

            contacts.SetCurrentContactId(loggedInUser.Peer.Id);
            contacts.SetCurrentContactJid(loggedInUser.Peer.Jid);
            contacts.SetCurrentCompanyId(loggedInUser.CompanyId);
            administration.SetCurrentContactId(loggedInUser.Peer.Id);
            administration.SetCurrentContactJid(loggedInUser.Peer.Jid);

            SdkResult<Contact> contactResult = await contacts.GetCurrentContactInfoAsync();
            if (!contactResult.Success)
                return await LoginFailedAsync(contactResult.Result);
            SdkResult<Company> companyResult = await contacts.GetCurrentCompanyInternalAsync(usedInInitializationProcess: true);
            if (!companyResult.Success)
                return await LoginFailedAsync(companyResult.Result);

            if (!loginToEventPipe)
                return new SdkResult<bool>(true);
            return await LoginToEventPipeAsync();
        }

        /// <summary>
        /// Opens the event pipe of the logged user (XMPP, resuming the stream kept by
        /// StreamManagement when there is one); completes with its outcome.
        /// </summary>
        internal async Task<SdkResult<bool>> LoginToEventPipeAsync()
        {
            if (Restrictions.EventMode == SdkEventMode.S2S)
                return await S2SEventPipe.Instance.CreateConnectionAsync(this);

            string jid = loggedInUser?.Peer.Jid;
            if (string.IsNullOrEmpty(jid))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.NOT_CONNECTED_OR_NOT_INITIALIZED, "LoginToEventPipeAsync"));

            var login = TaskCompletionSourceExtensions.CreateAsyncTaskSource<SdkResult<bool>>();
            EndEventPipeLogin(login, "Replaced by a new login");
            await ConnectionStatusChangedForEventPipeAsync(new ConnectionState("connecting", "info"));
            xmpp.Login(hostName, jid.Substring(jid.IndexOf('@') + 1), jid, loggedInUser.Jid_password, Restrictions.StreamManagement,
                streamManagement.ResumeId ?? "", streamManagement.LastStanzasReceivedHandled, streamManagement.LastStanzasSentHandled);
            return await login.Task;
        }

        /// <summary>
        /// The event-pipe login waited for gives way to next (or to none): it fails for the reason.
        /// </summary>
        private void EndEventPipeLogin(TaskCompletionSource<SdkResult<bool>> next, string reason)
        {
            Interlocked.Exchange(ref eventPipeLogin, next)?.TrySetResult(
                new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, reason, "LoginToEventPipeAsync")));
        }

        internal async Task<SdkResult<bool>> RenewTokenAsync()
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(HttpClient, ROUTE_RENEW, "GET");
            if (!sdkResult.Success)
                return new SdkResult<bool>(sdkResult.Result);
            ApplicationToken applicationToken = ApplicationToken.FromJson(sdkResult.Data);
            if (string.IsNullOrEmpty(applicationToken?.Token))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ApplicationToken", "RenewTokenAsync"));
            SetSessionToken(applicationToken);
            return new SdkResult<bool>(true);
        }

        /// <summary>
        /// Logs out and stops AutoReconnection: the session ends on the server, XMPP is closed.
        /// </summary>
        public async Task<SdkResult<bool>> LogoutAsync()
        {
            autoReconnection.Cancel();
            return await LogoutAsync(null);
        }

        /// <summary>
        /// Ends the session; the "disconnected" state raised carries sdkError (fatal) when there is
        /// one, such as the expiry of the token.
        /// </summary>
        internal async Task<SdkResult<bool>> LogoutAsync(SdkError sdkError)
        {
            var result = new SdkResult<bool>(true);
            if (restConnectionState.Status == "connected")
                result = await Util.RestRequestAsBooleanAsync(HttpClient, ROUTE_LOGOUT, "GET", interruptIfNoConnexion: false);

            defaultHeaders = new Dictionary<string, string>();
            EndEventPipeLogin(null, "Logout");
            xmpp.CloseXmppClient();
            streamManagement.ResumeId = "";
            SaveResumeInfoInIniFile("", 0, 0);
            contacts.ResetCache(true, true);

            restConnectionState = new ConnectionState("disconnected", "info");
            eventPipeConnectionState = restConnectionState;
            UpdateConnectionState(sdkError == null
                ? new ConnectionState("disconnected", "info")
                : new ConnectionState("disconnected", "fatal", sdkError.IncorrectUseError?.ErrorMsg ?? "Logout", 0, sdkError));
            return result;
        }

        #endregion Login and logout

        #region Connection state

        public bool IsConnected()
        {
            return restConnectionState.Status == "connected" && eventPipeConnectionState.Status == "connected";
        }

        /// <summary>
        /// True when REST is not connected: a new login is needed, not only the event pipe.
        /// </summary>
        internal bool DisconnectedToRestRequest()
        {
            return restConnectionState.Status != "connected";
        }

        internal Task ConnectionStatusChangedForRestAsync(ConnectionState state)
        {
            restConnectionState = state;
            if (state.Status == "disconnected")
                contacts.ResetCache(true, false);
            UpdateConnectionState(state);
            return Task.CompletedTask;
        }

        internal Task ConnectionStatusChangedForEventPipeAsync(ConnectionState state)
        {
            eventPipeConnectionState = state;
            streamManagement.SetConnectionStatus(state.Status);
            if (state.Status == "disconnected")
                contacts.ResetCache(false, true);
            UpdateConnectionState(state);
            if (state.Status != "connecting")
                eventPipeLogin?.TrySetResult(state.Status == "connected" ? new SdkResult<bool>(true)
                    : new SdkResult<bool>(state.SdkError ?? SdkError.FromSdkIncorrectUseError(SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_DISCONNECTED_BY_SERVER, state.Reason, state.Criticality))));
            return Task.CompletedTask;
        }

        private void Xmpp_ConnectionStatus(ConnectionState state)
        {
            ConnectionStatusChangedForEventPipeAsync(state);
        }

        /// <summary>
        /// Works out the global state from the REST and event-pipe ones after the change and
        /// raises it; on "connected", sends the user's presence and raises InitializationPerformed.
        /// </summary>
        private void UpdateConnectionState(ConnectionState changed)
        {
            ConnectionState state;
            lock (lockConnectionState)
            {
                string status = IsConnected() ? "connected" : changed.Status == "disconnected" ? "disconnected" : "connecting";
                if (status != "disconnected" && status == connectionState.Status)
                    return;
                state = status == changed.Status ? changed : new ConnectionState(status, "info");
                connectionState = state;
            }
            log.LogInformation("[ConnectionStateChanged] {State}", state.ToString("small"));
            Util.RaiseEvent(() => ConnectionStateChanged, this, state);
            if (state.Status == "connected")
            {
                if (Restrictions.EventMode == SdkEventMode.XMPP)
                    _ = Task.Run(() => contacts.SetPresenceLevelAsync(contacts.CreatePresence("online")));
                Util.RaiseEvent(() => InitializationPerformed, this);
            }
        }

        #endregion Connection state
    }
}
