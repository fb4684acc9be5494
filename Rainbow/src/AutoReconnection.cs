using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using Rainbow.Enums;
using Rainbow.Model;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Rainbow
{
    /// <summary>
    /// This class implements the auto reconnection in case of network error  
    /// 
    /// WARNING: This feature is not implemented for Windows-7,and Linux because of https://github.com/dotnet/corefx/issues/30301 
    /// </summary>
    public class AutoReconnection
    {
        private readonly ILogger log;

        public event Rainbow.Delegates.VoidDelegate MaxNbAttemptsReached;

        public event Rainbow.Delegates.SdkErrorDelegate Cancelled;

        public event Rainbow.Delegates.BooleanDelegate OneNetworkInterfaceOperational;

        public event Rainbow.Delegates.VoidDelegate TokenExpired;

        public event Rainbow.Delegates.VoidDelegate Started;

        /// <summary>
        /// <see langword="true"/> whether the service is started.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return serviceStarted;
            }
        }

        /// <summary>
        /// true whether the login/pwd used in previous login is used in case of CanNotRefreshToken, TokenHasExpired or TooManyRenewToken 
        /// </summary>
        public bool UsePreviousLoginPwd { get; set; }

        /// <summary>
        /// Define the maximum number of attempt:
        ///      -1 to attempt until calling Cancel()
        ///       0 to 150  
        /// </summary>
        public int MaxNbAttempts { get; set; }


        /// <summary>
        /// Define delay between before each attempt.
        /// For example: {1000, 5000, 10000}
        /// Considers that the delay for:
        /// 
        /// • First attempt is 1000 ms
        /// The service will attempt the connection after 1 second after the detection of the error.
        /// 
        /// • Second attempt is 5000 ms
        /// The service will attempt the connection after 5 seconds after the first failed attempt
        /// 
        /// • other attempts are 10000 ms    
        /// The service will attempt each connection every 10 seconds after the second failed attempt
        /// </summary>
        public int[] DelayBetweenAttempts { get; set; }

        /// <summary>
        /// Define the random delay between before each attempt.
        /// For example: {5000, 10000, 30000}
        /// Considers that the delay for:
        /// 
        /// • First attempt is 5000 ms
        /// The service will attempt the connection after between 0 and 5 seconds ater the detection of the error.
        /// The value is taken between 0 and 5 secondes in a random manner
        /// 
        /// • Second attempt is 10000 ms
        /// The service will attempt the connection after between 0 and 10 seconds after the first failed attempt
        /// 
        /// • other attempts are 30000 ms    
        /// The service will attempt each connection after between 0 and 30 seconds after the second failed attempt
        /// </summary>
        public int[] RandomDelayBetweenAttempts { get; set; }

        /// <summary>
        /// Upper bounds for the random part of each attempt delay;
        /// GenerateRandomDelayBetweenAttempts draws RandomDelayBetweenAttempts from them, so values
        /// set directly in RandomDelayBetweenAttempts are replaced on the next start.
        /// </summary>
        public int[] MaxRandomDelayBetwenAttemps { get; set; }

        /// <summary>
        /// Number of connection attempts done since the service has been started
        /// </summary>
        public int CurrentNbAttempts { get; private set; }

        public void GenerateRandomDelayBetweenAttempts()
        {
            if (MaxRandomDelayBetwenAttemps?.Length > 0)
            {
                int sizeArray = MaxRandomDelayBetwenAttemps.Length;

                RandomDelayBetweenAttempts = new int[sizeArray];

                for (int i = 0; i < sizeArray; i++)
                {
                    // Each random part is drawn below its bound from MaxRandomDelayBetwenAttemps,
                    // once per start rather than once per attempt.
                    RandomDelayBetweenAttempts[i] = Util.RandomNext(MaxRandomDelayBetwenAttemps[i]);
                }

                string strArray = string.Join(", ", RandomDelayBetweenAttempts);
                log.LogDebug("[GenerateRandomDelayBetweenAttempts] Values:[{randomDelayBetweenAttempts}]", strArray);
            }
            else
            {
                log.LogWarning("[GenerateRandomDelayBetweenAttempts] Array MaxRandomDelayBetwenAttemps is not defined (no element)");
            }
        }

        /// <summary>
        /// Allow the service to listen only on network interface that does not contain some keywords in their description.
        /// These network interface will not be used to start a login, or restart a login in case of network deconnection.
        /// For example, 'virtual' or 'vmware' keyworks can be used as value to use this feature.
        /// The keyworks are compared in lower case to make this feature more puissant
        /// </summary>
        public string[] AvoidNetworkInterfaceKeywordsInDescription { get; set; }

        /// <summary>
        /// This parameter will used to check if one the Network interfaces Type using static method: NetworkInterface.GetAllNetworkInterfaces().
        /// In case of any networks interface is not Operational as up, our sdk will consider that the network is always available.
        /// This parameter is used to manage this use case.
        /// Value to false allows the Sdk to use the Network Events, and avoid this issue.
        /// Warning: WE FORCE IN OUR CODE THE USE THIS FEATURE WHEN OUR SDK IS RUNNING UNDER NON-WINDOWS PLATFORM: this feature has side effect without using this parameter.
        /// We can not avoid this unless a specific use case appears.
        /// </summary>
        public bool CheckNetworkInterfaces { get; set; }

        /// <summary>
        /// Cancel relogin by dropping session information
        /// In this case, we will not check any interfaces that are up and is not described as specific.
        /// </summary>
        public void Cancel()
        {
            log.LogInformation("[Cancel]");
            StopService(SdkError.NoError());
        }

        public bool IsOneNetworkUp()
        {
            try
            {
                // When CheckNetworkInterfaces is false, or enumeration throws, the network is
                // reported as up, so attempts are never blocked by this check.
                if (CheckNetworkInterfaces)
                {
                    // Interface Loopback & Interface Tunnel are not managed
                    var nics = NetworkInterface.GetAllNetworkInterfaces()
                              .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                      nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel);

                    // Network interface Up [net5.0-android: always Up]
                    List<NetworkInterface> allNetworkInterfaceUp = nics.Where(nic => nic.OperationalStatus == OperationalStatus.Up).ToList();

                    // Interfaces with Unknown status are accepted only when none is Up, so
                    // platforms that report no operational status can still connect.
                    if (allNetworkInterfaceUp.Count == 0)
                    {
                        // Network is down or unknown status [Branch code-android: Operational is always unknow]
                        // Linux [.NET 5]    Only tunnel is up and loopback has unknown status
                        allNetworkInterfaceUp = nics.Where(nic => nic.OperationalStatus == OperationalStatus.Unknown).ToList();
                        if (allNetworkInterfaceUp.Count == 0)
                        {
                            return false; // No network interface has destinataion (it is not possible in case of network failure)
                        }
                    }

                    // Filtered on description

                    var avoidNetworkInterfaceKeywordsInDescription = AvoidNetworkInterfaceKeywordsInDescription;
                    if (avoidNetworkInterfaceKeywordsInDescription?.Length > 0)
                    {
                        foreach (var nic in allNetworkInterfaceUp)
                        {
                            // Keywords are compared in lower case against the description; one
                            // interface matching no keyword is enough. An empty keyword matches
                            // every description and so filters every interface out.
                            if (!avoidNetworkInterfaceKeywordsInDescription.Any(s => nic.Description.ToLower().Contains(s.ToLower())))
                            {
                                return true; // At least one of network interface is OK 
                            }
                        }
                        // When a filter is set, every candidate interface matching a keyword
                        // counts as no network, even though interfaces are up.
                        return false; //  Network interface are up but avoided by filter.
                    }
                }
            }
            catch { }
            return true;
        }
        #region Login

        internal async Task<SdkResult<bool>> LoginUsingPreviousCredentialsAsync()
        {
            if (serviceStarted)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "Login process already in progress", "LoginUsingPreviousCredentialsAsync"));
            }

            string token, login, pwd;
            GetTokenLoginPwdFromIniFile(out token, out login, out pwd);

            // A stored token alone is enough; otherwise both login and password must be non-empty.
            if (!string.IsNullOrEmpty(token) || (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(pwd)))
            {
                StartService();
                // StartService runs before the network check so that network events are already
                // subscribed while the first attempt is being made.
                oneNetworkIsUp = IsOneNetworkUp();
                if (!oneNetworkIsUp)
                {
                    log.LogInformation("[Login] No network interface up. Check them or perhaps set different settings: \"CheckNetworkInterfaces\" OR \"AvoidNetworkInterfaceKeywordsInDescription\" ");
                }

                // The returned task completes only through Application_InitializationPerformed
                // (success) or StopService (error), not when this method returns.
                taskCompletionSource = TaskCompletionSourceExtensions.CreateAsyncTaskSource<SdkResult<bool>>();
                // false skips both the initial MIN_DELAY pause and the backoff schedule, so the
                // first login is made at once.
                TryNewConnection(false);
                return await taskCompletionSource.Task;
            }
            return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "Previous Token or previous Login/Password are null/empty", "LoginUsingPreviousCredentialsAsync"));
        }

        internal async Task<SdkResult<bool>> LoginAsync(string login, string password)
        {
            if (serviceStarted)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "Login process already in progress", "LoginAsync"));
            }

            if (string.IsNullOrWhiteSpace(login))
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, nameof(login), "LoginAsync"));
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, nameof(password), "LoginAsync"));
            }

            // Reset token information in ini file
            application.ResetTokenInfoInIniFile();

            // Store login & pwd in ini file  
            application.SaveInfoInIniFile(login, password);

            StartService();
            oneNetworkIsUp = IsOneNetworkUp();
            if (!oneNetworkIsUp)
            {
                log.LogInformation("[Login] No network interface up. Check them or perhaps set different settings: \"CheckNetworkInterfaces\" OR \"AvoidNetworkInterfaceKeywordsInDescription\" ");
            }

            taskCompletionSource = TaskCompletionSourceExtensions.CreateAsyncTaskSource<SdkResult<bool>>();
            TryNewConnection(false);
            return await taskCompletionSource.Task;
        }
        #endregion Login

        #region SDK events


        private void Application_ConnectionStateChanged(ConnectionState state)
        {
            switch (state.Status)
            {
                case "disconnected":

                    // Stop to renew token
                    StopCancelableDelayToCheckToken();

                    // Reconnect unless the server gave a reason with fatal criticality;
                    // token-based sessions always retry here, because a fatal reason there is
                    // handled through token reset and login/password.
                    if (string.IsNullOrEmpty(state.Reason) ||
                        (!string.IsNullOrEmpty(state.Reason) && state.Criticality != "fatal") ||
                        usingTokenForAuthentication)
                    {

                        if (serviceStarted)
                        {
                            // A new "disconnected" means the previous attempt has ended, so the
                            // flag is cleared to let TryNewConnection start another attempt.
                            if (reconnectionAttemptInProgress)
                            {
                                // "disconnected" is notified again
                                reconnectionAttemptInProgress = false;
                            }

                            if (state.Reason == "429 TooManyRequests" || state.Reason == "503 ServiceUnavailable")
                            {
                                // To avoid flood
                                if (REST_TIMEOUT_ON_SERVER > restTimeout && !useRestTimeoutFromServer)
                                {
                                    useRestTimeoutFromServer = true;
                                    log.LogInformation("[Application_ConnectionStateChanged] Increase timeout to avoid flood on server:[{REST_TIMEOUT_ON_SERVER}]", REST_TIMEOUT_ON_SERVER);
                                    application.SetInternalTimeout(REST_TIMEOUT_ON_SERVER, false); // Without persistence (file) 
                                }

                                if (state.RetryAfter != 0)
                                {
                                    // RetryAfter is in seconds. Example: RetryAfter 2 gives 2000
                                    // ms plus a random 0–4999 ms, such as 2000 + 3120 = 5120 ms,
                                    // which GetNextDelay returns once.
                                    int delayProv = (int)(state.RetryAfter * 1000), rndDelay = Util.RandomNext(MAX_RND_DELAY_WITH_429);
                                    nextDelayToUse = delayProv + rndDelay;
                                    log.LogInformation("[Application_ConnectionStateChanged] Using server info and random value, next delay to use for connection: {nextDelayToUse}ms ( = RetryAfter:{retryAfterDelay}ms + RandomDelay:{rndDelay}ms [Between 0 and {MAX_RND_DELAY_WITH_429}ms] )", nextDelayToUse, delayProv, rndDelay, MAX_RND_DELAY_WITH_429);
                                }
                            }

                            // Upper when service is started
                            TryNewConnection();
                        }
                    }
                    else
                    {
                        // Errors coming with an SdkError are forwarded unchanged; otherwise a
                        // disconnection by the server is built from the reason and criticality.
                        if (state.SdkError != null)
                        {
                            StopService(state.SdkError); // Do not check in our case

                        }
                        else
                        {
                            // Rainbow authentication or internal server error (wrong client id and secret or server internal issue)
                            SdkError err = SdkError.FromSdkIncorrectUseError(SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_DISCONNECTED_BY_SERVER, state.Reason, state.Criticality));
                            StopService(err);
                        }
                    }
                    break;

                case "connecting":
                    break;

                case "connected":
                    // Stop to check interface
                    StopCancelableDelayToCheckInterface();

                    // Manage token only
                    CheckToken();

                    // Once connected, a later reconnection with login/password is refused unless
                    // UsePreviousLoginPwd is true.
                    previouslyConnected = true; // Manage UsePreviousLoginPwd
                    oneNetworkIsUp = true;
                    // Clearing resumeId stops TryNewConnectionWithLoginPwdAsync from pushing this
                    // object's resume fields; resume data from the ini file is still applied in
                    // TryNewConnection.
                    resumeId = null;
                    break;
            }
        }

        private void Application_AuthenticationSucceeded()
        {
            //  Authenticated with new token
            if (!IsStarted)
            {
                StartService();
            }
        }

        private void Application_InitializationPerformed()
        {
            // REST and XMPP connection are OK
            StartService();

            // The overload timeout is reverted only after a full successful initialization, back
            // to the value last set through SetRestTimeout.
            if (useRestTimeoutFromServer)
            {
                useRestTimeoutFromServer = false;
                log.LogInformation("[Application_InitializationPerformed] We now use again timeout previously specified:{restTimeout}", restTimeout);
                application.SetInternalTimeout(restTimeout, false);
            }
            // REST and XMPP connection is validated at first login 
            taskCompletionSource.TrySetResult(new SdkResult<bool>(true));
        }
        #endregion SDK events

        #region Network events

        /// <summary>
        /// Whether event raised when one network interface is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (serviceStarted)
            {
                // The event is raised only on a change of availability, but a connection is tried
                // on every notification while available.
                bool raiseEvent = (oneNetworkIsUp != e.IsAvailable);
                oneNetworkIsUp = e.IsAvailable;

                log.LogDebug("[NetworkChange_NetworkAvailabilityChanged] Network Available:[{oneNetworkIsUp}] - RaiseEvent:[{raiseEvent}]", oneNetworkIsUp, raiseEvent);

                if (oneNetworkIsUp)
                {
                    // At least one interface is OK => try a connection
                    TryNewConnection();
                }
                else
                {
                    // Polling for interface availibility to fix this issue: https://github.com/dotnet/corefx/issues/30301
                    StartCancelableDelayToCheckInterface();
                }

                if (raiseEvent)
                {
                    Util.RaiseEvent(() => OneNetworkInterfaceOperational, application, oneNetworkIsUp);
                }
            }
        }

        /// <summary>
        /// Whether event raised when one network interface is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            if (serviceStarted)
            {
                bool raiseEvent, socketClose;
                // The system event does not say whether the network is up or down, so the state is
                // recomputed with IsOneNetworkUp.
                socketClose = IsOneNetworkUp();
                raiseEvent = (oneNetworkIsUp != socketClose);
                oneNetworkIsUp = socketClose;

                if (raiseEvent)
                {
                    log.LogDebug("[NetworkChange_NetworkAddressChanged] Network Available:[{oneNetworkIsUp}] - RaiseEvent:[{raiseEvent}]", oneNetworkIsUp, raiseEvent);
                }

                if (oneNetworkIsUp)
                {
                    // At least one interface is OK => try a connection
                    TryNewConnection();
                }
                else
                {
                    // Polling for interface availibility to fix this issue: https://github.com/dotnet/corefx/issues/30301
                    StartCancelableDelayToCheckInterface();
                }

                if (raiseEvent)
                {
                    Util.RaiseEvent(() => OneNetworkInterfaceOperational, application, oneNetworkIsUp);
                }
            }
        }
        #endregion Network events

        #region ini file

        /// <summary>
        /// Get token, login and pwd from ini file
        /// </summary>
        /// <param name="token"></param>
        /// <param name="login"></param>
        /// <param name="pwd"></param>
        private void GetTokenLoginPwdFromIniFile(out string token, out string login, out string pwd)
        {
            login = application.GetUserLogin();
            pwd = application.GetUserPassword();

            ApplicationToken applicationToken = application.GetApplicationToken();
            if (applicationToken != null)
            {
                // WARNING about Issue on Android https://stackoverflow.com/questions/15942749/android-datetime-now-issue-problem-on-2-different-phones

                if (DateTime.UtcNow < applicationToken.ValidTo &&
                    applicationToken.CountRenewed < applicationToken.MaxTokenRenew)
                {
                    token = applicationToken.Token;
                    return;
                }
            }
            token = ""; // No token

        }
        #endregion ini file

        #region Polling with CancelableDelay

        // Polling for availibility detection if something goes wrong with network events
        // https://github.com/dotnet/corefx/issues/30301

        // Polling for token renew with CountRenewed and MaxTokenRenew count from Rainbow server 

        private const int DELAY_CHECK_INTERFACE = 1000;

        private const int DELAY_CHECK_INTERFACE_WITH_POLLING = 500;

        private void StartCancelableDelayToCheckInterface()
        {
            // Start polling if not already started
            if (cancelableDelayToCheckInterface?.IsRunning() != true)
            {
                // Avoid flood when network events does not work
                int delay = (networkEventsManagedByPolling) ? DELAY_CHECK_INTERFACE_WITH_POLLING : DELAY_CHECK_INTERFACE;

                cancelableDelayToCheckInterface = CancelableDelay.StartAfter(delay, () =>
                {
                    // Each tick either reconnects when the network comes back up or postpones
                    // itself, so polling continues while the network stays down and also while it
                    // stays up with the state unchanged.
                    if (IsOneNetworkUp())
                    {
                        // We wait periodically that one network interface is up
                        if (!oneNetworkIsUp)
                        {
                            // Stop to check interface
                            oneNetworkIsUp = true;

                            // At least one interface is OK => try a connection
                            TryNewConnection();

                            // Info for SDK Client
                            Util.RaiseEvent(() => OneNetworkInterfaceOperational, application, oneNetworkIsUp);
                        }
                    }
                    else
                    {
                        // PostPone re-arms the same delay, keeping a single poll running.
                        cancelableDelayToCheckInterface?.PostPone();
                    }
                });
            }
        }

        private void StopCancelableDelayToCheckInterface()
        {
            if (cancelableDelayToCheckInterface != null)
            {
                cancelableDelayToCheckInterface.Cancel();
                cancelableDelayToCheckInterface = null;
            }
        }

        private void StopCancelableDelayToCheckToken()
        {
            if (cancelableDelayToCheckToken != null)
            {
                cancelableDelayToCheckToken.Cancel();
                cancelableDelayToCheckToken = null;
            }
        }

        /// <summary>
        /// Manage delay to renew token in background.
        /// </summary>
        private void CheckToken()
        {
            // Any pending renewal is cancelled first, so only one renewal or expiry timer exists
            // at a time.
            StopCancelableDelayToCheckToken();

            ApplicationToken applicationToken = application.GetApplicationToken();
            if (applicationToken == null)
            {
                // With no stored token, session expiry is triggered at once instead of scheduled.
                TokenHasExpired();  // special case with login
                return;
            }


            // WARNING about Issue on Android https://stackoverflow.com/questions/15942749/android-datetime-now-issue-problem-on-2-different-phones

            DateTime now = DateTime.UtcNow;
            TimeSpan diff = applicationToken.ValidTo.ToUniversalTime().Subtract(now);

            // Use Jitter (Random value) to limit the risk of dead fish effect 
            // https://fr.wikipedia.org/wiki/Effet_poisson_mort

            TimeSpan random = TimeSpan.FromMilliseconds(Util.RandomNext((int)(diff.TotalMilliseconds / 4), (int)(diff.TotalMilliseconds / 2)));
            DateTime jitter = now.Add(random);

            // Renewals left schedule a renew; otherwise the session is ended at the jittered time,
            // since the token can no longer be extended.
            if (applicationToken.CountRenewed < applicationToken.MaxTokenRenew)
            {
                // Request a renew
                cancelableDelayToCheckToken = CancelableDelay.StartAfter(random, RenewTokenAsync);
                log.LogDebug("[CheckToken] - CountRenewed:[{countRenewed}] - MaxTokenRenew:[{maxTokenRenew}] - ValidTo:[{tokenValidTo}] - Renew Date (using Jitter):[{jitterDate}]",
                                applicationToken.CountRenewed,
                                applicationToken.MaxTokenRenew,
                                applicationToken.ValidTo.ToLocalTime().ToString("u"), // Info use UTC
                                jitter.ToLocalTime().ToString("u")); // Info use UTC
            }
            else
            {
                // Token has expired
                cancelableDelayToCheckToken = CancelableDelay.StartAfter(random, TokenHasExpired);
                log.LogDebug("[CheckToken] - CountRenewed:[{countRenewed}] - MaxTokenRenew:[{maxTokenRenew}] - ValidTo:[{tokenValidTo}] - Expiration Date (using Jitter):[{jitterDate}]",
                                applicationToken.CountRenewed,
                                applicationToken.MaxTokenRenew,
                                applicationToken.ValidTo.ToLocalTime().ToString("u"), // Info use UTC
                                jitter.ToLocalTime().ToString("u")); // Info use UTC
            }
        }

        private async Task RenewTokenAsync()
        {
            SdkResult<bool> result = await application.RenewTokenAsync();
            if (!result.Success)
            {
                // A failure carrying an HTTP status ends the session; a status of 0 (no HTTP
                // reply) reschedules the check instead of giving up.
                if (result.Result.HttpStatusCode != 0)
                {
                    log.LogWarning("[RenewToken] Failed:[{result}]", result.Result);
                    TokenHasExpired();
                }
                else
                {
                    // Error is insignificant error => retry again
                    CheckToken();
                }
            }
            else
            {
                // Check Token Time
                CheckToken();
            }
        }

        internal const int REST_TIMEOUT_ON_SERVER = 90000;
        internal const int REST_KEEPALIVE_ON_SERVER = 5000;

        private const int MAX_RND_DELAY_WITH_429 = 5000;

        /// <summary>
        /// Token info is reset before logout so the relogin path cannot reuse the expired token;
        /// the logout error code is the one StopService tests to trigger a relogin.
        /// </summary>
        private void TokenHasExpired()
        {
            log.LogWarning("[TokenHasExpired]");
            StopCancelableDelayToCheckToken();
            application.ResetTokenInfoInIniFile();
            application.LogoutAsync(SdkError.FromSdkIncorrectUseError(SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_TOKEN_EXPIRED)));
        }
        #endregion Polling with CancelableDelay

        #region Common

        readonly object lockNetworkConnection = new object();

        private readonly Application application;

        private TaskCompletionSource<SdkResult<bool>> taskCompletionSource;


        CancelableDelay cancelableDelayToCheckToken;
        CancelableDelay cancelableDelayToCheckInterface;        

        CancelableDelay cancelableDelayToLogUsingPreviousCredentials;

        // XMPP
        string resumeId;
        uint lastStanzasReceivedHandled;
        uint lastStanzasSentHandled;

        internal AutoReconnection(Application application)
        {
            // Logger
            log = LogFactory.CreateLogger<AutoReconnection>(application.LoggerPrefix);

            this.application = application;
            application.ConnectionStateChanged += Application_ConnectionStateChanged;
            application.AuthenticationSucceeded += Application_AuthenticationSucceeded;
            application.InitializationPerformed += Application_InitializationPerformed;


            // Default values
            MaxNbAttempts = 50; //                     Wwe will stop to auto connect after 50 attempts

            // The first interval is kept low so that a short network drop reconnects quickly;
            // longer outages move to the larger values.
            DelayBetweenAttempts = new[] {
                                        200, // ms    Formerly MIN_DELAY,     200
                                        400, //       Formerly NOM_DELAY,     400
                                        800, // *2    Formerly NOM_DELAY * 2, 800
                                        1600, // *4   Formerly NOM_DELAY * 4, 1600
                                        3200, // *8   Formerly NOM_DELAY * 8 => after 6 attempts, 6400
                                        6400 // *8    Formerly NOM_DELAY * 8 
            }; //       => it is very important that the first reconnection interval is low

            // Each entry is an upper bound for the random part added to the matching
            // DelayBetweenAttempts entry, so attempt 1 waits 200–299 ms and attempt 2 waits
            // 400–599 ms.
            MaxRandomDelayBetwenAttemps = new[] {
                                                 100,  // ms    Formerly MIN_DELAY,       200 / 2
                                                 200,  //       Formerly NOM_DELAY,       400 / 2            AVERAGE
                                                 400,  // *2    Formerly IO_DELAY,        800 / 2
                                                 800,  // *4    Formerly IO_DELAY + 1000, 1600/ 2
                                                1600,
                                                3200,  // *8    Formerly IO_DELAY + 3000, 3200/ 2
            }; //       => {100, 200, 400, 800, 1600, 3200} means that between [200+0 and 200+100] ms, [400+0 and 400+200] ms...

            AvoidNetworkInterfaceKeywordsInDescription = null;
            CheckNetworkInterfaces = true;

            // Use login and pwd to relogin
            UsePreviousLoginPwd = true;
        }
        #endregion Common

        #region Private tools methods
        /// <summary>
        /// Used for Cancelable service
        /// </summary>
        bool serviceStarted;

        bool previouslyConnected;
        bool oneNetworkIsUp;


        bool networkEventsManaged;
        bool networkEventsManagedByPolling;


        // ATTEMPTS
        bool reconnectionAttemptInProgress;

        /// <summary>
        /// Start the service
        /// </summary>
        private void StartService()
        {
            // Random delays are drawn again on every start, including a restart of a running
            // service, which also resets the attempt count.
            GenerateRandomDelayBetweenAttempts();

            // A second start keeps the existing subscriptions and does not raise Started again; it
            // only resets the attempt counter.
            if (serviceStarted)
            {
                log.LogInformation("[StartService] Service is already started ... We set CurrentNbAttempts to 0.");
                CurrentNbAttempts = 0;
            }
            else
            {
                log.LogInformation("[StartService]");

                // Cancelable
                serviceStarted = true;
                reconnectionAttemptInProgress = false;

                // Start service(s)
                CurrentNbAttempts = 0;
                StartToManageNetworkEvents();

                // For SDK client
                Util.RaiseEvent(() => Started, application);
            }

        }

        Task attemptTask = null;

        internal void StopService(SdkError sdkError)
        {
            if (serviceStarted)
            {
                previouslyConnected = false;

                // Cancelable
                serviceStarted = false;
                reconnectionAttemptInProgress = false;

                StopToManageNetworkEvents();

                // Token expiry does not end the session when UsePreviousLoginPwd is true: the host
                // is notified, then a relogin with the stored credentials is scheduled and the
                // Cancelled event and the pending task result are skipped here.
                if (sdkError.IncorrectUseError?.ErrorDetailsCode == (long)SdkInternalErrorEnum.LOGIN_PROCESS_TOKEN_EXPIRED)
                {
                    Util.RaiseEvent(() => TokenExpired, application);

                    if (UsePreviousLoginPwd)
                    {
                        int count = 0;
                        int maxCount = 5;
                        cancelableDelayToLogUsingPreviousCredentials = CancelableDelay.StartAfter(200, async () =>
                        {
                            // The relogin waits until the REST connection state is "disconnected",
                            // polling every 200 ms, and proceeds anyway after more than maxCount
                            // postponements, about 1.2 s in total.
                            if ((application.restConnectionState.Status == "disconnected" && application.restConnectionState.Status == "disconnected") || count > maxCount)
                            {
                                log.LogInformation("[StopService] - TOKEN_EXPIRED - DON'T STOP SERVICE - Try to login using previous credentials");
                                // LoginUsingPreviousCredentialsAsync refuses to run while
                                // serviceStarted is true, so it must run after the service was
                                // marked stopped above.
                                var res = await LoginUsingPreviousCredentialsAsync();

                                if (!res.Success)
                                {
                                    log.LogInformation("[StopService] - TOKEN_EXPIRED - SdkError:[{SdkError}]", res.Result);

                                    Util.RaiseEvent(() => Cancelled, application, sdkError);
                                }
                            }
                            else
                            {
                                count++;
                                log.LogInformation("[StopService] Waiting to login using previous credentials - Step:[{Step}] - MaxSteps::[{MaxStep}] ", count, maxCount);
                                cancelableDelayToLogUsingPreviousCredentials?.PostPone();
                            }
                        });
                        return;
                    }
                }

                log.LogInformation("[StopService] - SdkError:[{SdkError}]", sdkError);

                // For SDK client
                Util.RaiseEvent(() => Cancelled, application, sdkError);

                // The error is delivered to any pending login call; TrySetResult has no effect if
                // that call already completed.
                taskCompletionSource.TrySetResult(new SdkResult<bool>(sdkError));
            }
        }

        internal void SetRestTimeout(int value)
        {
            restTimeout = value;
        }

        #region Connection to event pipe

        /// <summary>
        /// Against multi-entry problem we use this lock
        /// We can have two problems in case of issue on network:
        /// 
        /// o First part
        /// When one network interface is tried just after connection, one network interface becomes Operationnal, and we might have one equal to false just after...
        /// => Two connections are made in that case => the same first part with the same XMPP resumeId
        /// 
        /// o Second part
        /// When the network transitions from off to on, we may have the same issue with two XMPP first part (but with the same resumeId)
        /// that conflicts with the other XMPP first part.
        /// In that case, the previous first part is automatically destroyed
        /// </summary>
        /// <param name="useTempo"></param>
        private void TryNewConnection(bool useTempo = true)
        {
            // All attempt starts go through this lock, so the network, connection and polling
            // callbacks cannot start two attempts in parallel.
            lock (lockNetworkConnection)
            {
                if (!oneNetworkIsUp)
                {
                    log.LogDebug("[TryNewConnection] No network connection up. Waiting for one.");
                }
                if (oneNetworkIsUp && !application.IsConnected() && !reconnectionAttemptInProgress)
                {
                    // The flag is set before the task check so that concurrent network and
                    // connection events inside this lock do not each start an attempt; it is
                    // cleared again by a fresh "disconnected" notification, by StopService, by
                    // StartService, or when the network is found down inside the task.
                    reconnectionAttemptInProgress = true;

                    // Try a new connection
                    if (attemptTask != null && !attemptTask.IsCompleted)
                    {
                        return;
                    }

                    // The task is created cold and started explicitly after the field is assigned,
                    // so the IsCompleted check above always sees this task. Because the body is an
                    // async lambda, the Task only tracks the body up to its first await, not the
                    // whole attempt.
                    attemptTask = new Task(async () =>
                    {
                        if (useTempo)
                        {
                            await Task.Delay(MIN_DELAY);
                        }

                        // The network state may have changed during the initial pause; clearing
                        // the flag lets the next network event start a new attempt.
                        if (!oneNetworkIsUp)
                        {
                            reconnectionAttemptInProgress = false;
                            return; // No connection available.
                        }

                        // MaxNbAttempts -1 sets no limit: attempts go on until Cancel().
                        if (MaxNbAttempts >= 0 && CurrentNbAttempts >= MaxNbAttempts)
                        {
                            log.LogInformation("[TryNewConnection] Max Nb attempts reached");
                            Util.RaiseEvent(() => MaxNbAttemptsReached, application);

                            // Something is wrong we stop the service
                            SdkError sdkError = SdkError.FromSdkIncorrectUseError(
                                SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_MAX_ATTEMPTS_REACHED)
                                );

                            StopService(sdkError);
                            return;
                        }

                        string resumeIdToUse = "";
                        uint lastStanzasReceivedHandledToUse = 0;
                        uint lastStanzasSentHandledToUse = 0;
                        // When stream management is allowed, the stored resume id and stanza
                        // counters are copied into the stream state before reconnecting, so the
                        // XMPP session can be resumed instead of recreated.
                        if (application.Restrictions.StreamManagement)
                        {
                            // Get resume Id from ini file for XMPP steam reconnection
                            application.GetResumeInfoFromIniFile(out resumeIdToUse, out lastStanzasReceivedHandledToUse, out lastStanzasSentHandledToUse);
                            if (!string.IsNullOrEmpty(resumeIdToUse))
                            {
                                StreamManagement streamManagement = application.GetStreamManagement();
                                streamManagement.ResumeId = resumeIdToUse;
                                streamManagement.LastStanzasReceivedHandled = lastStanzasReceivedHandledToUse;
                                streamManagement.LastStanzasSentHandled = lastStanzasSentHandledToUse;
                            }
                        }

                        int delay = 0;
                        if (useTempo)
                        {
                            // Increasing delay
                            delay = GetNextDelay(CurrentNbAttempts);
                            log.LogDebug("[TryNewConnection] - Delay used:[{delay}]", delay);
                            // MIN_DELAY has already been awaited at the start of this attempt, so
                            // only the remainder is awaited here; the total wait before the
                            // attempt equals the computed delay when it is at least MIN_DELAY.
                            if (delay - MIN_DELAY > 0)
                            {
                                await Task.Delay(delay - MIN_DELAY);
                            }
                        }

                        log.LogDebug("[TryNewConnection] - CurrentNbAttempts:[{currentNbAttempts}]", CurrentNbAttempts);
                        // The counter is incremented before the attempt itself, so the delay for
                        // attempt n uses index n and the max check above counts attempts already
                        // started.
                        CurrentNbAttempts++;

                        // When the REST side is disconnected, a full authentication (token, then
                        // login/password) is needed; otherwise only the event pipe is reopened on
                        // the existing REST session.
                        if (application.DisconnectedToRestRequest())
                        {
                            // Get token, login and pwd from ini file
                            string token, login, pwd;
                            GetTokenLoginPwdFromIniFile(out token, out login, out pwd);

                            await TryNewConnectionWithTokenThenLoginPwdAsync(token, login, pwd);

                            return;
                        }
                        else
                        {
                            // Try a new login just to instantiate a new XMPP connection
                            var result = await application.LoginToEventPipeAsync();
                            // A failed event-pipe login calls back into TryNewConnection. This
                            // only proceeds if a "disconnected" notification has cleared
                            // reconnectionAttemptInProgress in the meantime, and the running task
                            // must have completed.
                            if (!result.Success)
                            {
                                // Try again
                                TryNewConnection();
                            }
                        }
                    });

                    attemptTask.Start();
                }
            }
        }

        readonly int MIN_DELAY = 200;

        int restTimeout = REST_TIMEOUT_ON_SERVER;

        async Task TryNewConnectionWithTokenThenLoginPwdAsync(string token, string login, string pwd)
        {
            if (!string.IsNullOrEmpty(token))
            {
                usingTokenForAuthentication = true;
                var result = await application.CommonLoginWithTokenAsync(application.autoLoginToEventPipe, token);
                if (!result.Success)
                {
                    // A 401 on token login discards the stored token, so the next attempt falls
                    // through to login/password instead of retrying the same token.
                    if (result.Result.HttpStatusCode == 401)
                    {
                        // Reset token value
                        application.ResetTokenInfoInIniFile();
                        log.LogWarning("[TryNewConnection] LoginWithToken failed:[{result}]", result.Result);
                    }
                    else
                    {
                        CheckRestError(result.Result);
                    }
                }
            }
            else
            {
                await TryNewConnectionWithLoginPwdAsync(login, pwd);
            }
        }

        async Task TryNewConnectionWithLoginPwdAsync(string login, string pwd)
        {
            usingTokenForAuthentication = false;

            // After a first successful connection, stored credentials are reused only when
            // UsePreviousLoginPwd is true; before that, the first login is always allowed.
            if (UsePreviousLoginPwd || !previouslyConnected) // don't use to reconnect after the first connection unless UsePreviousLoginPwd is set
            {
                if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(pwd))
                {
                    // Update resume info
                    if (!string.IsNullOrEmpty(resumeId))
                    {
                        application.GetStreamManagement().ResumeId = resumeId;
                        application.GetStreamManagement().LastStanzasReceivedHandled = lastStanzasReceivedHandled;
                        application.GetStreamManagement().LastStanzasSentHandled = lastStanzasSentHandled;
                    }
                    var result = await application.CommonLoginAsync(application.autoLoginToEventPipe, login, pwd);
                    if (!result.Success)
                    {
                        // A 401 with login/password is final and stops the service; other errors
                        // are left to the retry schedule, with overload handling in
                        // CheckRestError.
                        if (result.Result.HttpStatusCode == 401)
                        {
                            log.LogWarning("[TryNewConnectionWithLoginPwd] Login with previous Login/Pwd failed:[{result}]", result.Result);
                            // Stop the service
                            StopService(result.Result);
                        }

                        else
                        {
                            CheckRestError(result.Result);
                        }
                    }

                }
                else
                {
                    log.LogWarning("[TryNewConnectionWithLoginPwd] CANNOT USE PREVIOUS LOGIN / PWD: empty values");
                    // Stop the service
                    StopService(SdkError.FromSdkIncorrectUseError(SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_INVALID_CREDENTIALS)));
                }
            }
            else
            {
                log.LogWarning("[TryNewConnectionWithLoginPwd] CANNOT USE PREVIOUS LOGIN / PWD: UsePreviousLoginPwd property is not set");
                // Stop the service
                StopService(SdkError.FromSdkIncorrectUseError(SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_INVALID_CREDENTIALS)));
            }
        }

        private void CheckRestError(SdkError sdkError)
        {
            if (sdkError.HttpStatusCode == 429 || sdkError.HttpStatusCode == 503)
            {
                // To avoid flood
                if (REST_TIMEOUT_ON_SERVER > restTimeout && !useRestTimeoutFromServer)
                {
                    useRestTimeoutFromServer = true;
                    log.LogInformation("[CheckRestError] Increase timeout to avoid flood on server:[{REST_TIMEOUT_ON_SERVER}]", REST_TIMEOUT_ON_SERVER);
                    application.SetInternalTimeout(REST_TIMEOUT_ON_SERVER, false); // Without persistence (file)
                }

                // Check if we can use next info with this error 
                if (sdkError.RetryAfter != 0)
                {
                    // Unlike the disconnection path, no random part is added here; the raw
                    // Retry-After value in ms is used once by GetNextDelay.
                    nextDelayToUse = (int)(sdkError.RetryAfter * 1000);
                    log.LogInformation("[CheckRestError] Using server info, next delay to use for connection: {nextDelayToUse}ms", nextDelayToUse);
                }
            }

        }




        bool useRestTimeoutFromServer;

        int nextDelayToUse;

        bool usingTokenForAuthentication;


        /// <summary>
        /// Get next delay before next connection. 
        /// WARNING: the formerly delay value is not-null or non-postive one
        /// </summary>
        /// <param name="nbAttempt"></param>
        /// <returns></returns>
        private int GetNextDelay(int nbAttempt)
        {
            // A server-supplied delay (from Retry-After) takes precedence over the schedule and is
            // consumed once; the next call falls back to the arrays. It is returned as is, so it
            // may be below MIN_DELAY or even zero, unlike the scheduled path.
            if (nextDelayToUse != 0)
            {
                int result = nextDelayToUse;
                nextDelayToUse = 0; // To be used only one time
                return result;      // In this case, the next delay won't be upper or equal to MIN_DELAY 
            }

            if (DelayBetweenAttempts?.Length > 0)
            {
                // There is at least one element
                int fixedDelay;
                // Attempts past the end of the array reuse the last entry, so with the defaults
                // every attempt from the sixth on waits 6400 ms plus its random part.
                if (nbAttempt >= DelayBetweenAttempts.Length)
                {
                    fixedDelay = DelayBetweenAttempts[DelayBetweenAttempts.Length - 1];
                }
                else
                {
                    fixedDelay = DelayBetweenAttempts[nbAttempt];
                }

                int rndDelay;
                if (RandomDelayBetweenAttempts?.Length > 0)
                {
                    // There is at least one element
                    if (nbAttempt >= RandomDelayBetweenAttempts.Length)
                    {
                        rndDelay = RandomDelayBetweenAttempts[RandomDelayBetweenAttempts.Length - 1];
                    }
                    else
                    {
                        rndDelay = RandomDelayBetweenAttempts[nbAttempt];
                    }
                }
                else
                {
                    // With no random array, a fresh random value below MIN_DELAY is drawn on every
                    // call.
                    rndDelay = Util.RandomNext(MIN_DELAY); // Use declared MIN_DELAY
                }

                // Example with defaults: attempt index 2 gives 800 fixed plus a random part drawn
                // once below 400, such as 800 + 137 = 937 ms. The random parts are drawn in
                // StartService, not per attempt, so the same values repeat until the service is
                // started again.
                int delay = fixedDelay + rndDelay;

                // Negative or tiny configured values are clamped so an attempt never waits less
                // than MIN_DELAY on the scheduled path.
                if (delay < MIN_DELAY)
                {
                    delay = MIN_DELAY;
                }

                return delay;
            }
            else
            {
                // An empty or null DelayBetweenAttempts turns the schedule into a flat MIN_DELAY
                // with no randomness.
                return MIN_DELAY; // MIN_DELAY 
            }
        }
        #endregion Connection to EventPipe

        #endregion private tools methods

        #region Manage of network events
        /// <summary>
        /// Start the listener for network events.
        /// We manage interface UP and DOWN for WINDOWS.
        /// We manage only network DOWN for LINUX because interface UP is not managed.
        /// 
        /// Nota about Linux:
        /// Because of this issue: https://github.com/dotnet/corefx/issues/30301 our sdk is not 100% sure to detect network lost just after network interface up without using POLLING 
        /// As a consequence, we don't send network interface UP events:
        /// </summary>
        private void StartToManageNetworkEvents()
        {
            if (!networkEventsManaged)
            {
                networkEventsManaged = true;

                // Network events
                try
                {
                    // Network interface LINUX iOS Android
                    NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged; // Available: Linux, iOS, Android and Windows => managed in every case

                    // Network interface WINDOWS
                    NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged; // Not available: Android, Linux (please read comment in summary), iOS

                    networkEventsManagedByPolling = false;
                }
                catch
                {
                    networkEventsManagedByPolling = true;
                }

                // Manage polling because of bug https://github.com/dotnet/corefx/issues/30301 or because network events don't work
                if (networkEventsManagedByPolling)
                {

                    log.LogDebug("[StartToManageNetworkEvents] NetworkInformation.NetworkChange is not supported on the current platform. Use only polling.");
                    StartCancelableDelayToCheckInterface();
                }

            }
        }

        /// <summary>
        /// Stop the listener for network events
        /// </summary>
        private void StopToManageNetworkEvents()
        {
            // Both subscribe and unsubscribe are guarded by networkEventsManaged, so repeated
            // start or stop calls never add or remove handlers twice.
            if (networkEventsManaged)
            {
                networkEventsManaged = false;

                // Network tool service
                if (networkEventsManagedByPolling)
                {
                    networkEventsManagedByPolling = false;

                    // Delayed action
                    StopCancelableDelayToCheckInterface();
                }
                else
                {
                    // Network event service
                    NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
                    NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
                }
            }
        }
        #endregion Manage of network events

    }


}
