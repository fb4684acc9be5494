using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Norsalor.Common;
using RenraFen;

namespace Norsalor.Tests
{
    /// <summary>
    /// The macOS front-end behind the application-key check, on the Apple stand-in: the program's
    /// AppDelegate given what DidFinishLaunching sets after that check, its handlers subscribed to
    /// the core (until disposed) and to the Systray as there. The AppDelegate and the Systray are
    /// made once for the test run, as once for a run of the program: the windows they make stay
    /// subscribed to the core. No main-thread loop runs, so their work runs at once on the thread
    /// that raises it, and Terminate only calls WillTerminate, counted here.
    /// </summary>
    public sealed class MacFront : NSApplicationDelegate, IAsyncDisposable
    {
        public static readonly AppDelegate App = new AppDelegate();
        private static readonly string[] CoreEvents = { "DisplayLoginForm", "NorsalorUserLoggued", "DisplayUpdateWindow", "HideUpdateWindow" };
        private static Systray systray;
        private readonly List<Delegate> handlers = new List<Delegate>();
        private readonly Rainbow.Application application;

        public int Terminated { get; private set; }
        public int Logins { get; private set; }

        private MacFront(Rainbow.Application application)
        {
            this.application = application;
            NSApplication.SharedApplication.Delegate = this;
            while (NSApplication.SharedApplication.ModalWindow != null)
                NSApplication.SharedApplication.StopModal();
            SetField("NorsalorCore", NorsalorCore.Instance);
            SetField("soundWarnModalDisplay", NSSound.FromName("Blow"));
            typeof(AppDelegate).GetMethod("GetAssemblyInfo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App, null);
            foreach (string name in CoreEvents)
                handlers.Add(Subscribe(NorsalorCore.Instance, name, "NorsalorApplication_" + name));
            NorsalorCore.Instance.NorsalorUserLoggued += LoggedIn;
            if (systray == null)
            {
                SetField("systray", systray = new Systray());
                foreach (string name in new[] { "DisplayAboutWindow", "DisplayExitWindow", "DisplayHistoryWindow", "DisplayOptionsWindow", "DisplayConnectionTroubleWindow" })
                    Subscribe(systray, name, "Systray_" + name);
            }
        }

        /// <summary>
        /// The core set up as the start does (NorsalorCoreTests.SetUp), and the front-end.
        /// </summary>
        public static MacFront SetUp(PlatformServerFixture fixture, string setupKey, params (string Key, string Value)[] settings)
        {
            return new MacFront(NorsalorCoreTests.SetUp(fixture, setupKey, settings));
        }

        /// <summary>
        /// SetUp, then the core started as DidFinishLaunching does; waits for the login when a key is given.
        /// </summary>
        public static async Task<MacFront> StartAsync(PlatformServerFixture fixture, string setupKey, params (string Key, string Value)[] settings)
        {
            var front = SetUp(fixture, setupKey, settings);
            await front.StartAsync(setupKey != null);
            return front;
        }

        public async Task StartAsync(bool loggedIn = true)
        {
            NorsalorCore.Instance.Initialize("1.0.0.0");
            if (loggedIn)
                await PlatformServerFixture.WaitForAsync(() => Logins > 0);
        }

        /// <summary>
        /// The AppDelegate's window controller of that type (its field has the type's name).
        /// </summary>
        public static T Controller<T>() => Field<T>(App, typeof(T).Name);

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public NSStatusItem StatusItem => Field<NSStatusItem>(systray, "statusBarItem");

        public NSMenu Menu => Field<NSMenu>(systray, "statusBarMenu");

        /// <summary>
        /// The user clicks the status icon and chooses the menu item at index.
        /// </summary>
        public void Choose(int index)
        {
            StatusItem.Button.PerformClick(null);
            StatusItem.PoppedUpMenu.PerformActionForItem(index);
        }

        public override void WillTerminate(NSNotification notification) => Terminated++;

        private void LoggedIn(object sender, EventArgs e) => Logins++;

        private static void SetField(string name, object value)
        {
            typeof(AppDelegate).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App, value);
        }

        private static Delegate Subscribe(object source, string eventName, string handlerName)
        {
            EventInfo e = source.GetType().GetEvent(eventName);
            Delegate handler = Delegate.CreateDelegate(e.EventHandlerType, App, handlerName);
            e.AddEventHandler(source, handler);
            return handler;
        }

        public async ValueTask DisposeAsync()
        {
            NorsalorCore.Instance.NorsalorUserLoggued -= LoggedIn;
            for (int i = 0; i < CoreEvents.Length; i++)
                typeof(NorsalorCore).GetEvent(CoreEvents[i]).RemoveEventHandler(NorsalorCore.Instance, handlers[i]);
            await application.LogoutAsync();
        }
    }
}
