/*
 * Stand-in of the Apple Foundation API, not the real thing: only the members the macOS front-end
 * (RenraFen) calls, with plain behaviour. BeginInvokeOnMainThread queues to the loop that
 * NSApplication.Main runs (from NSApplication.Init on), or runs at once when no loop runs.
 * NSBundle reads Info.plist beside the program; NSUserDefaults reads
 * ~/Library/Preferences/<CFBundleIdentifier or program name>.plist.
 * NSDistributedNotificationCenter.PostNotificationName is an entry point for tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AppKit;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) { }
	}

	[AttributeUsage (AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector) { }
	}

	// The main-thread queue: NSApplication.Init (or Main) starts it, Main pumps it, Terminate stops it.
	internal static class MainQueue
	{
		static volatile BlockingCollection<Action> queue;

		internal static void Start () => queue ??= new BlockingCollection<Action> ();

		internal static void Stop ()
		{
			var q = queue;
			queue = null;
			q?.Add (() => { });
		}

		internal static void Post (Action action)
		{
			var q = queue;
			if (q != null)
				q.Add (action);
			else
				action ();
		}

		// Runs queued actions on the calling thread until done() or Stop; returns at once when no loop runs.
		internal static void RunUntil (Func<bool> done)
		{
			for (var q = queue; q != null && !done (); q = queue)
				q.Take () ();
		}
	}

	public class NSObject
	{
		public void BeginInvokeOnMainThread (Action action) => MainQueue.Post (action);

		public virtual void AwakeFromNib () { }
	}

	public class NSCoder : NSObject { }

	public class NSNotification : NSObject { }

	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string str) { value = str; }

		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);

		public static implicit operator string (NSString str) => str?.value;

		public override string ToString () => value;
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;

		public NSRange (nint start, nint len) { Location = start; Length = len; }
	}

	public class NSAttributedString : NSObject
	{
		public string Value { get; }

		public NSAttributedString (string str, NSFont font = null, NSColor foregroundColor = null) { Value = str; }
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString (string str) : base (str) { }

		public void AddAttribute (NSString attributeName, NSObject value, NSRange range) { }
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;

		internal NSData (byte[] bytes) { this.bytes = bytes; }

		public Stream AsStream () => new MemoryStream (bytes, false);
	}

	public class NSUrl : NSObject
	{
		public string AbsoluteString { get; }

		public NSUrl (string urlString) { AbsoluteString = urlString; }
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrl Url { get; }

		public NSUrlRequest (NSUrl url) { Url = url; }
	}

	public class NSDictionary : NSObject
	{
		internal readonly IReadOnlyDictionary<string, string> Values;

		internal NSDictionary (IReadOnlyDictionary<string, string> values) { Values = values; }
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo ();

		public string OperatingSystemVersionString => Environment.OSVersion.VersionString;
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle ();

		readonly Dictionary<string, string> info = Plist.Read (Path.Combine (AppContext.BaseDirectory, "Info.plist"));

		public NSObject ObjectForInfoDictionary (string key) => info.TryGetValue (key, out var value) ? new NSString (value) : null;
	}

	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, string> values;

		NSUserDefaults (Dictionary<string, string> values) { this.values = values; }

		// Read anew at each use, so a change of the file is seen.
		public static NSUserDefaults StandardUserDefaults => new NSUserDefaults (Plist.Read (Path.Combine (
			Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), "Library", "Preferences",
			(NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleIdentifier")?.ToString () ?? Assembly.GetEntryAssembly ().GetName ().Name) + ".plist")));

		public NSDictionary ToDictionary () => new NSDictionary (values);

		public string StringForKey (string defaultName) => values.TryGetValue (defaultName, out var value) ? value : null;
	}

	// An XML property list whose root dict holds key / value pairs; a missing file is an empty dict.
	internal static class Plist
	{
		internal static Dictionary<string, string> Read (string path)
		{
			var values = new Dictionary<string, string> ();
			if (!File.Exists (path))
				return values;
			var items = XDocument.Load (path).Root.Element ("dict").Elements ().ToList ();
			for (int i = 0; i + 1 < items.Count; i += 2)
				values [items [i].Value] = items [i + 1].Value;
			return values;
		}
	}

	public class NSDistributedNotificationCenter : NSObject
	{
		// The system posts to the default center alone; a center made with new sees none of it.
		static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter ();
		readonly List<(string name, Action<NSNotification> notify)> observers = new List<(string, Action<NSNotification>)> ();

		public static NSDistributedNotificationCenter GetDefaultCenter () => defaultCenter;

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify)
		{
			lock (observers)
				observers.Add ((aName, notify));
			return this;
		}

		// Test entry point: posts as the system does (e.g. com.apple.screenIsLocked); observers run on the caller's thread.
		public void PostNotificationName (string str, string anObject)
		{
			List<Action<NSNotification>> matching;
			lock (observers)
				matching = observers.Where (o => o.name == str).Select (o => o.notify).ToList ();
			foreach (var notify in matching)
				notify (new NSNotification ());
		}
	}
}
