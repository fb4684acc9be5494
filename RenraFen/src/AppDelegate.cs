/*
 * Runs the macOS application lifecycle for the notifier. On launch it sets up file logging from an
 * embedded NLog template and starts Sentry error reporting with the log file attached. It then
 * reads host and debug settings from the core's ini file and loads an encrypted embedded key file,
 * whose section for that host supplies the application id and secret passed to NorsalorCore. After
 * that it hooks core events, initialises the core and builds the status-bar Systray, whose events
 * open windows through handlers that run on the main thread. Shutdown from this class goes through
 * ExitApplication, and WillTerminate closes the single-instance detector.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using NLog;
using Rainbow;
using LogConfigurator = Sharp.Xmpp.LogConfigurator;
using Norsalor.Common;

namespace RenraFen
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		private Logger log;

		/// <summary>
		/// Each window controller starts null, is created by the first event that needs it and is
		/// then reused for the life of the delegate.
		/// </summary>
		private LoginWindowController LoginWindowController;
		private ExitWindowController ExitWindowController;
		private HistoryWindowController HistoryWindowController;
		private AlertWindowController AlertWindowController;
		private AboutWindowController AboutWindowController;
		private UpdateWindowController UpdateWindowController;

		/// <summary>
		/// System sound played when a window is requested while another window is modal and so
		/// cannot be brought forward.
		/// </summary>
		NSSound soundWarnModalDisplay;

		readonly string LogfileName = "NorsalorNotifier.log";
		/// <summary>
		/// NLog replaces {###} with the archive number, so archives are named like
		/// NorsalorNotifier_001.log next to the live log.
		/// </summary>
		readonly string LogArchivefileName = "NorsalorNotifier_{###}.log";
		readonly string LogConfigurationFileName = "NLogConfiguration.xml";
		readonly string LogFolderName = "NorsalorNotifier";

		NorsalorCore NorsalorCore = null;
		Systray systray = null;
		/// <summary>
		/// Set in DidFinishLaunching to the ApplicationData special folder joined with
		/// LogFolderName; logs, the Sentry attachment and the core's application folder all use it.
		/// </summary>
		public string AppFolderPath = null;

		string productName;
		string fileVersion;

		public AppDelegate()
		{
			// A second instance terminates itself; ExitApplication only queues termination on the
			// main thread, so the constructor still returns normally.
			if (SingleApplicationDetector.IsRunning())
				ExitApplication();
		}

		public override void WillFinishLaunching(NSNotification notification)
		{
		}

		public override void DidFinishLaunching (NSNotification notification)
		{
			AppFolderPath = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
			AppFolderPath = Path.Combine (AppFolderPath, LogFolderName);
			// Logging must be configured and bundle info read before the logger is fetched,
			// because productName and fileVersion are logged and fileVersion becomes the Sentry
			// release.
			InitLogs (AppFolderPath);
			GetAssemblyInfo ();

			log = LogConfigurator.GetLogger (typeof (AppDelegate));

			log.Info ("===============================================================================");
			log.Info ("Application Has Started: {0}: [{1}]", productName, fileVersion);
			log.Info ("MacOS Version:[{0}]", NSProcessInfo.ProcessInfo.OperatingSystemVersionString);

			Sentry.SentrySdk.Init (o =>
			{
				o.Dsn = "https://SENTRY_PUBLIC_KEY@sentry.example/0";
				o.Debug = true;
				o.TracesSampleRate = 1.0;
				o.MaxBreadcrumbs = 50;
				o.SendDefaultPii = true;
				o.Release = fileVersion;
			});

			// Attaching the log file to the scope makes every event captured after this point
			// carry the current log.
			string fileAttachment = AppFolderPath + "/" + LogfileName;
			Sentry.SentrySdk.ConfigureScope (scope =>
			{
				scope.AddAttachment (fileAttachment);
			});

			NorsalorCore = NorsalorCore.Instance;

			Application app = NorsalorCore.SetApplicationFolderPath (AppFolderPath);
			// Settings in this ini file choose which host section of the key file is used and
			// whether the exception test path below runs.
			IniFileParser ini = app.GetIniFileParser ();

			// get hostname.
			string hostName = ini.GetValue ("Domain", "Debug", "openrainbow.com");
			log.Info ("Host name used:[{0}]", hostName);

			// set throw exception
			string throwExceptionValue = ini.GetValue ("ThrowException", "Debug", "no");
			// With ThrowException set to "yes", throw null raises a NullReferenceException that is
			// reported to Sentry, then an IndexOutOfRangeException escapes DidFinishLaunching and
			// launching goes no further.
			if (throwExceptionValue == "yes") {
				try {
					throw null;
				}
				catch (Exception exception) {
					Sentry.SentrySdk.CaptureException (exception);
				}

				throw new IndexOutOfRangeException ();
			}

			// get embedded file.
			Stream stream = Helper.StreamFromResource ("RainbowApplicationKey.ini");
			string text;
			using (StreamReader reader = new StreamReader (stream)) {
				text = reader.ReadToEnd ();
			}
			stream.Dispose ();

			// An empty key resource queues termination and skips all core setup.
			if (string.IsNullOrEmpty (text)) {
				log.Error ("Cannot parse resource file ...");
				ExitApplication ();
				return;
			}

			// decrypt and parse it
			text = Util.Decrypt (text);
			// The host name read above selects the section holding APP_ID and APP_SECRET_KEY; if
			// either is empty for that host the application exits.
			ini = IniFileParser.FromText (text);
			string id = ini.GetValue ("APP_ID", hostName);
			string secret = ini.GetValue ("APP_SECRET_KEY", hostName);
			if (string.IsNullOrEmpty (id) || string.IsNullOrEmpty (secret)) {
				log.Error ("Invalid host name specified:[{0}]", hostName);
				ExitApplication ();
				return;
			}

			NorsalorCore.SetRainbowApplicationInfo (id, secret);//Set app id & secret into API library

			// get activation key from client
			var userDefaults = NSUserDefaults.StandardUserDefaults;
			NSDictionary defaultsDictionary = userDefaults.ToDictionary ();
			// Only whether the activation key is present is logged, not its value.
			string activationKey = userDefaults.StringForKey ("com.ale.norsalor.activationkey");
			log.Debug ("[DidFinishLaunching] UserDefaults activationKey set: [{0}]", !string.IsNullOrEmpty (activationKey));
			NorsalorCore.SetSetupInfo (activationKey, false);

			ini = null;
			text = null;

			// Handlers are attached before Initialize so that any of these events raised during
			// initialisation is received.
			NorsalorCore.DisplayLoginForm += NorsalorApplication_DisplayLoginForm;
			NorsalorCore.NorsalorUserLoggued += NorsalorApplication_NorsalorUserLoggued;
			NorsalorCore.DisplayUpdateWindow += NorsalorApplication_DisplayUpdateWindow;
			NorsalorCore.HideUpdateWindow += NorsalorApplication_HideUpdateWindow;
			NorsalorCore.Initialize (fileVersion);

			// Systray is built after the core is initialised, subscribes to the same core events
			// on its own and starts with its icon hidden.
			systray = new Systray ();
			systray.DisplayAboutWindow += Systray_DisplayAboutWindow;
			systray.DisplayExitWindow += Systray_DisplayExitWindow;
			systray.DisplayHistoryWindow += Systray_DisplayHistoryWindow;
			systray.DisplayOptionsWindow += Systray_DisplayOptionsWindow;
			systray.DisplayConnectionTroubleWindow += Systray_DisplayConnectionTroubleWindow;

			soundWarnModalDisplay = NSSound.FromName ("Blow");
		}

		private void Systray_DisplayConnectionTroubleWindow (object sender, EventArgs e)
		{
		}

		private void NorsalorApplication_HideUpdateWindow (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{

			});
		}

		/// <summary>
		/// Core events can arrive off the main thread, so all window work is queued onto it.
		/// </summary>
		private void NorsalorApplication_DisplayUpdateWindow (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{
				if (UpdateWindowController == null) {
					// The postpone count is passed only when the controller is first built;
					// UpdateNbPostpone runs on every display.
					UpdateWindowController = new UpdateWindowController (NorsalorCore.GetNbUpdatePostpone ());
					UpdateWindowController.LaunchUpdate += UpdateWindow_LaunchUpdate;
					UpdateWindowController.PostponeUpdate += UpdateWindow_PostponeUpdate;
				}

				// While another window is modal the update window stays hidden, and unlike the
				// other windows no warning sound plays.
				if (NSApplication.SharedApplication.ModalWindow == null) {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					UpdateWindowController.UpdateNbPostpone ();
					UpdateWindowController.Window.Center ();
					UpdateWindowController.Window.MakeKeyAndOrderFront (this);
				}
			});
		}

		private void UpdateWindow_LaunchUpdate (object sender, EventArgs e)
		{
			// The application exits only when LaunchUpdate returns true.
			if (NorsalorUpdate.Instance.LaunchUpdate ())
				ExitApplication ();
		}

		private void UpdateWindow_PostponeUpdate (object sender, EventArgs e)
		{
			NorsalorUpdate.Instance.PostponePerformed ();
		}

		private void NorsalorApplication_NorsalorUserLoggued (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{
				// The login window is ordered out, not closed, so the same controller can be shown
				// again on the next login request.
				if (LoginWindowController != null)
					LoginWindowController.Window.OrderOut (LoginWindowController);

				// The alert window is created and displayed once, on the first login only.
				if (AlertWindowController == null) {
					AlertWindowController = new AlertWindowController ();
					AlertWindowController.DisplayWindow ();
				}
			});
		}

		private void NorsalorApplication_DisplayLoginForm (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{
				if (LoginWindowController == null) {
					LoginWindowController = new LoginWindowController ();
				}

				// Activation key and error message are refreshed on every request, even when a
				// modal window prevents showing the form.
				LoginWindowController.UpdateActivationKey ();
				LoginWindowController.UpdateErrorMessage ();

				if (NSApplication.SharedApplication.ModalWindow == null) {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					LoginWindowController.Window.Center ();
					LoginWindowController.Window.MakeKeyAndOrderFront (this);
				}
				else
					soundWarnModalDisplay.Play ();
			});
		}

		public override void WillTerminate (NSNotification notification)
		{
			SingleApplicationDetector.Close ();
		}

		private void Systray_DisplayOptionsWindow (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{

			});
		}

		private void Systray_DisplayHistoryWindow (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{
				if (HistoryWindowController == null) {
					HistoryWindowController = new HistoryWindowController ();
				}

				// DisplayWindow is called on every request, including the first one that creates
				// the controller.
				HistoryWindowController.DisplayWindow ();
			});
		}

		private void Systray_DisplayExitWindow (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{
				if (ExitWindowController == null)
					ExitWindowController = new ExitWindowController ();
				if (NSApplication.SharedApplication.ModalWindow == null) {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					ExitWindowController.Window.Center ();
					ExitWindowController.Window.MakeKeyAndOrderFront (this);
				}
				else
					soundWarnModalDisplay.Play ();
			});
		}

		private void Systray_DisplayAboutWindow (object sender, EventArgs e)
		{
			BeginInvokeOnMainThread (() =>
			{
				if (AboutWindowController == null) {
					AboutWindowController = new AboutWindowController ();
					// The version is set only once, when the controller is created.
					AboutWindowController.SetVersion (fileVersion);
				}

				if (NSApplication.SharedApplication.ModalWindow == null) {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					AboutWindowController.Window.Center ();
					AboutWindowController.Window.MakeKeyAndOrderFront (this);
				}
				else
					soundWarnModalDisplay.Play ();
			});
		}

		/// <summary>
		/// The status icon is hidden first, then Terminate runs on the main thread, which in turn
		/// leads to WillTerminate.
		/// </summary>
		void ExitApplication ()
		{
			BeginInvokeOnMainThread (() =>
			{
				//hide icon
				if (systray != null)
					systray.UpdateDisplay (true);

				NSApplication.SharedApplication.Terminate (NSApplication.SharedApplication);
			});
		}

		void InitLogs (string folder)
		{
			string logfileName = LogfileName;
			string logArchivefileName = LogArchivefileName;
			string logConfigurationFileName = LogConfigurationFileName;

			// Any exception in this block is caught and ignored, and launching continues.
			try {
				System.IO.Directory.CreateDirectory (folder);

				string logfile = System.IO.Path.Combine (folder, logfileName);
				logfile = System.IO.Path.Combine (folder, logfileName);
				string archivefile = System.IO.Path.Combine (folder, logArchivefileName);

				Stream stream = Helper.StreamFromResource (logConfigurationFileName);
				string text;
				using (StreamReader reader = new StreamReader (stream)) {
					text = reader.ReadToEnd ();
				}
				stream.Dispose ();

				System.Xml.XmlDocument xml = new System.Xml.XmlDocument ();
				xml.LoadXml (text);
				// The first target and first logger rule of the template are rewritten: the target
				// gets the repository name plus the log and archive paths, and the rule writes to
				// that same name so the two stay linked. A missing element throws and lands in the
				// catch below.
				System.Xml.XmlElement itemlog4net = (System.Xml.XmlElement)xml ["nlog"] ["targets"] ["target"];
				itemlog4net.SetAttribute ("name", LogConfigurator.GetRepositoryName ());
				itemlog4net.SetAttribute ("fileName", logfile);
				itemlog4net.SetAttribute ("archiveFileName", archivefile);
				System.Xml.XmlElement rule = (System.Xml.XmlElement)xml ["nlog"] ["rules"] ["logger"];
				rule.SetAttribute ("writeTo", LogConfigurator.GetRepositoryName ());
				LogConfigurator.Configure (xml.OuterXml);
				// The Rainbow library's logging is routed through NLog as well, so it writes to
				// the same files.
				Rainbow.LogFactory.Set (new NLog.Extensions.Logging.NLogLoggerFactory ());
			}
			catch {
			}
		}

		void GetAssemblyInfo ()
		{
			// Both values come from the main bundle's Info.plist: CFBundleVersion gives
			// fileVersion and CFBundleName gives productName.
			fileVersion = NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleVersion").ToString ();
			productName = NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleName").ToString ();
		}
	}
}
