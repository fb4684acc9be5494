/*
 * Starts the WPF notifier. A second instance exits at once. Otherwise, logs are set up in a folder
 * under the roaming application data, which also becomes the core's application folder, Sentry
 * crash reporting is started, and the Rainbow application id and secret for the configured host
 * are read from an embedded resource. The core is then given the command-line activation key and
 * the image check, and its events are wired before Initialize runs. Core events can arrive from
 * any thread, so their handlers switch to the Dispatcher, while systray handlers work on the
 * windows directly. Each window is created on first use and reused after that.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using NLog;
using Rainbow;
using Norsalor.Common;
using Application = System.Windows.Application;
using LogConfigurator = Sharp.Xmpp.LogConfigurator;

namespace Norsalor.Wpf
{
    /// <summary>
    /// The start, as the macOS AppDelegate does it: one instance, logs in the application folder,
    /// the application key, the core and its events, the systray and the windows. Windows are only
    /// hidden; the program ends through Shutdown alone.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// This is assigned only after InitLogs, so it writes through the configuration built
        /// there.
        /// </summary>
        private Logger log;

        private LoginWindow LoginWindow;
        private PopupWindow ExitWindow;
        private HistoryWindow HistoryWindow;
        private AlertWindow AlertWindow;
        private AboutWindow AboutWindow;
        private UpdateWindow UpdateWindow;

        readonly string LogfileName = "NorsalorNotifier.log";
        /// <summary>
        /// NLog replaces {###} with the archive number when the log file rolls over.
        /// </summary>
        readonly string LogArchivefileName = "NorsalorNotifier_{###}.log";
        readonly string LogConfigurationFileName = "NLogConfiguration.xml";
        readonly string LogFolderName = "NorsalorNotifier";

        NorsalorCore NorsalorCore = null;
        Systray systray = null;
        /// <summary>
        /// This folder holds the logs, and it is also handed to the core as its application folder.
        /// </summary>
        public string AppFolderPath = null;

        string productName;
        string fileVersion;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (SingleApplicationDetector.IsRunning())
            {
                // The exit comes before any setup, so the systray is still null and only Shutdown
                // runs.
                ExitApplication();
                return;
            }

            AppFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LogFolderName);
            // Logging is configured before the first logger is created.
            InitLogs(AppFolderPath);
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            productName = info.ProductName;
            fileVersion = info.FileVersion;

            log = LogConfigurator.GetLogger(typeof(App));
            log.Info("===============================================================================");
            log.Info("Application Has Started: {0}: [{1}]", productName, fileVersion);
            log.Info("Windows Version:[{0}]", Environment.OSVersion.VersionString);

            // The file version is reported as the Sentry release.
            Sentry.SentrySdk.Init(o =>
            {
                o.Dsn = "https://SENTRY_PUBLIC_KEY@sentry.example/0";
                o.Debug = true;
                o.TracesSampleRate = 1.0;
                o.MaxBreadcrumbs = 50;
                o.SendDefaultPii = true;
                o.Release = fileVersion;
            });
            // The current log file is attached to every event sent to Sentry.
            string fileAttachment = Path.Combine(AppFolderPath, LogfileName);
            Sentry.SentrySdk.ConfigureScope(scope => scope.AddAttachment(fileAttachment));

            NorsalorCore = NorsalorCore.Instance;
            // This creates the core's Application and must come before any other core call; its
            // ini supplies the host.
            IniFileParser ini = NorsalorCore.SetApplicationFolderPath(AppFolderPath).GetIniFileParser();

            // This reads the same Domain setting, with the same default, as
            // NorsalorCore.Initialize; here it selects the credential section.
            string hostName = ini.GetValue("Domain", "Debug", "openrainbow.com");
            log.Info("Host name used:[{0}]", hostName);

            // With ThrowException=yes in the ini's Debug section, startup reports a
            // NullReferenceException to Sentry and then throws.
            if (ini.GetValue("ThrowException", "Debug", "no") == "yes")
            {
                Sentry.SentrySdk.CaptureException(new NullReferenceException());
                throw new IndexOutOfRangeException();
            }

            // The embedded key file, decrypted and parsed: the application id and secret of the host.
            string text = ReadResource("RainbowApplicationKey.ini");
            if (string.IsNullOrEmpty(text))
            {
                log.Error("Cannot parse resource file ...");
                ExitApplication();
                return;
            }
            ini = IniFileParser.FromText(Util.Decrypt(text));
            // The decrypted key file has one section per host name; the id and secret are read
            // from the section named after the host chosen above.
            string id = ini.GetValue("APP_ID", hostName);
            string secret = ini.GetValue("APP_SECRET_KEY", hostName);
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(secret))
            {
                log.Error("Invalid host name specified:[{0}]", hostName);
                ExitApplication();
                return;
            }
            NorsalorCore.SetRainbowApplicationInfo(id, secret);

            // The activation key the installer passes on the command line.
            string activationKey = e.Args.Length > 0 ? e.Args[0] : null;
            // Only whether a key was given is logged, never the key itself.
            log.Debug("[OnStartup] Command line activationKey set: [{0}]", !string.IsNullOrEmpty(activationKey));
            // With force false, the command-line key is used only when no key was saved before.
            NorsalorCore.SetSetupInfo(activationKey, false);
            // Downloaded company logos are checked as the macOS Systray does.
            NorsalorCore.IsValidImage = Systray.IsValidImage;

            // The handlers are attached before Initialize, which can raise DisplayLoginForm before
            // it returns.
            NorsalorCore.DisplayLoginForm += NorsalorCore_DisplayLoginForm;
            NorsalorCore.NorsalorUserLoggued += NorsalorCore_NorsalorUserLoggued;
            NorsalorCore.DisplayUpdateWindow += NorsalorCore_DisplayUpdateWindow;
            // The ?. skips the hide when the update window was never created.
            NorsalorCore.HideUpdateWindow += (sender, args) => Dispatcher.InvokeAsync(() => UpdateWindow?.Hide());
            NorsalorCore.Initialize(fileVersion);

            systray = new Systray();
            systray.DisplayAboutWindow += Systray_DisplayAboutWindow;
            systray.DisplayExitWindow += Systray_DisplayExitWindow;
            systray.DisplayHistoryWindow += Systray_DisplayHistoryWindow;
            // No options or connection trouble window exists (nor on macOS).
            systray.DisplayOptionsWindow += (sender, args) => { };
            systray.DisplayConnectionTroubleWindow += (sender, args) => { };
        }

        /// <summary>
        /// Releases what SingleApplicationDetector holds for this instance.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            SingleApplicationDetector.Close();
            base.OnExit(e);
        }

        private void NorsalorCore_DisplayLoginForm(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // The single login window is reused, and its key and error message are refreshed
                // from the core before each showing.
                LoginWindow ??= new LoginWindow();
                LoginWindow.UpdateActivationKey();
                LoginWindow.UpdateErrorMessage();
                LoginWindow.Show();
                LoginWindow.Activate();
            });
        }

        /// <summary>
        /// On every login or reconnection the login window is hidden, but the alert window is
        /// created and shown only on the first one.
        /// </summary>
        private void NorsalorCore_NorsalorUserLoggued(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LoginWindow?.Hide();
                if (AlertWindow == null)
                {
                    AlertWindow = new AlertWindow();
                    AlertWindow.DisplayWindow();
                }
            });
        }

        private void NorsalorCore_DisplayUpdateWindow(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (UpdateWindow == null)
                {
                    // The window is created once with the postpone count from the ini; later
                    // requests only show it again.
                    UpdateWindow = new UpdateWindow(NorsalorCore.GetNbUpdatePostpone());
                    UpdateWindow.LaunchUpdate += (sender, args) =>
                    {
                        // The application exits only when LaunchUpdate returns true, otherwise it
                        // keeps running.
                        if (NorsalorUpdate.Instance.LaunchUpdate())
                            ExitApplication();
                    };
                }
                UpdateWindow.DisplayWindow();
            });
        }

        /// <summary>
        /// Systray events are handled directly, without going through the Dispatcher.
        /// </summary>
        private void Systray_DisplayHistoryWindow(object sender, EventArgs e)
        {
            HistoryWindow ??= new HistoryWindow();
            HistoryWindow.DisplayWindow();
        }

        private void Systray_DisplayExitWindow(object sender, EventArgs e)
        {
            if (ExitWindow == null)
            {
                ExitWindow = new PopupWindow();
                ExitWindow.SetWarningMessage("If you exit this application,\r\nyou will no longer receive alerts.");
                // Confirming in this popup ends the application through ExitApplication.
                ExitWindow.ExitApplication += (sender, args) => ExitApplication();
            }
            ExitWindow.DisplayWindow();
        }

        private void Systray_DisplayAboutWindow(object sender, EventArgs e)
        {
            if (AboutWindow == null)
            {
                AboutWindow = new AboutWindow();
                AboutWindow.SetVersion(fileVersion);
            }
            AboutWindow.DisplayWindow();
        }

        void ExitApplication()
        {
            // hide icon
            systray?.UpdateDisplay(true);
            Shutdown();
        }

        /// <summary>
        /// Read straight from the application's resources: the logs are set up with it, before
        /// any class with a logger (Systray) is touched.
        /// </summary>
        string ReadResource(string name)
        {
            // The name is resolved as a relative pack URI under /Resources/ in this assembly.
            using (var reader = new StreamReader(GetResourceStream(new Uri("/Resources/" + name, UriKind.Relative)).Stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Only the first target element and the first logger rule of the embedded NLog
        /// configuration are edited. They are renamed to the Sharp.Xmpp repository name and pointed
        /// at the log files in the given folder; Rainbow's LogFactory then gets an NLog factory.
        /// Any exception here is caught and ignored, so startup continues.
        /// </summary>
        void InitLogs(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);

                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                xml.LoadXml(ReadResource(LogConfigurationFileName));
                System.Xml.XmlElement target = (System.Xml.XmlElement)xml["nlog"]["targets"]["target"];
                target.SetAttribute("name", LogConfigurator.GetRepositoryName());
                target.SetAttribute("fileName", Path.Combine(folder, LogfileName));
                target.SetAttribute("archiveFileName", Path.Combine(folder, LogArchivefileName));
                System.Xml.XmlElement rule = (System.Xml.XmlElement)xml["nlog"]["rules"]["logger"];
                rule.SetAttribute("writeTo", LogConfigurator.GetRepositoryName());
                LogConfigurator.Configure(xml.OuterXml);
                Rainbow.LogFactory.Set(new NLog.Extensions.Logging.NLogLoggerFactory());
            }
            catch
            {
            }
        }
    }
}
