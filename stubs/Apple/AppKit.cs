/*
 * Stand-in of the Apple AppKit API, not the real thing: the application, its events, the status
 * bar, menus, workspace, screen and sound members the macOS front-end (RenraFen) calls, with
 * plain behaviour. NSApplication.Main runs the main-thread queue until Terminate; RunModalForWindow
 * pumps it until StopModal while a loop runs, and only records the modal window otherwise.
 * NSMenu.PerformActionForItem is an entry point for tests; NSWorkspace records what it opens.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Flags]
	public enum NSWindowStyle : ulong { Titled = 1, Closable = 2, Miniaturizable = 4, DocModal = 64 }

	public enum NSBackingStore : ulong { Buffered = 2 }

	public enum NSWindowButton : ulong { CloseButton = 0, DocumentIconButton = 4 }

	public enum NSTextAlignment : ulong { Right = 1, Center = 2 }

	public enum NSLineBreakMode : ulong { ByWordWrapping = 0 }

	public enum NSLayoutConstraintOrientation : long { Horizontal = 0 }

	[Flags]
	public enum NSViewResizingMask : ulong { WidthSizable = 2, MinYMargin = 8 }

	public enum NSFocusRingType : ulong { None = 1 }

	public enum NSProgressIndicatorStyle : ulong { Spinning = 1 }

	public enum NSControlSize : ulong { Regular = 0 }

	public enum NSEventType : ulong { LeftMouseDown = 1 }

	[Flags]
	public enum NSEventMask : ulong { LeftMouseDown = 2, RightMouseDown = 8, RightMouseUp = 16 }

	public enum NSStatusItemLength { Variable = -1 }

	public class NSResponder : NSObject
	{
		public virtual void MouseUp (NSEvent theEvent) { }
	}

	public class NSEvent : NSObject
	{
		public NSEventType Type { get; }
		public CGPoint LocationInWindow { get; }

		internal NSEvent (NSEventType type, CGPoint locationInWindow)
		{
			Type = type;
			LocationInWindow = locationInWindow;
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void WillFinishLaunching (NSNotification notification) { }

		public virtual void DidFinishLaunching (NSNotification notification) { }

		public virtual void WillTerminate (NSNotification notification) { }
	}

	public class NSApplication : NSResponder
	{
		public static NSApplication SharedApplication { get; } = new NSApplication ();

		readonly List<NSWindow> modalWindows = new List<NSWindow> ();

		public NSApplicationDelegate Delegate { get; set; }

		public NSEvent CurrentEvent { get; internal set; }

		public NSWindow ModalWindow => modalWindows.Count == 0 ? null : modalWindows [modalWindows.Count - 1];

		// From here on BeginInvokeOnMainThread queues for Main (a test that runs no Main does not call it).
		public static void Init () => MainQueue.Start ();

		// Launches the delegate, then runs the main-thread queue on this thread until Terminate.
		public static void Main (string [] args)
		{
			SharedApplication.modalWindows.Clear ();
			MainQueue.Start ();
			SharedApplication.Delegate?.WillFinishLaunching (new NSNotification ());
			SharedApplication.Delegate?.DidFinishLaunching (new NSNotification ());
			MainQueue.RunUntil (() => false);
		}

		public void ActivateIgnoringOtherApps (bool flag) { }

		// Ends the loop Main runs (and with it Main) after telling the delegate.
		public void Terminate (NSObject sender)
		{
			Delegate?.WillTerminate (new NSNotification ());
			MainQueue.Stop ();
		}

		public void RunModalForWindow (NSWindow theWindow)
		{
			theWindow.MakeKeyAndOrderFront (this);
			modalWindows.Add (theWindow);
			int depth = modalWindows.Count;
			MainQueue.RunUntil (() => modalWindows.Count < depth);
		}

		public void StopModal ()
		{
			if (modalWindows.Count > 0)
				modalWindows.RemoveAt (modalWindows.Count - 1);
		}
	}

	public class NSScreen : NSObject
	{
		public static NSScreen [] Screens { get; } = { new NSScreen () };

		// A 1920 x 1080 screen less a 25-point menu bar.
		public CGRect VisibleFrame => new CGRect (0, 0, 1920, 1055);
	}

	public class NSSound : NSObject
	{
		public static NSSound FromName (string name) => new NSSound ();

		public bool Play () => true;
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		readonly List<string> opened = new List<string> ();

		// Stand-in: the URLs and paths it was asked to open, in order.
		public IReadOnlyList<string> Opened => opened.ToArray ();

		public bool OpenUrl (NSUrl url)
		{
			opened.Add (url.AbsoluteString);
			return true;
		}

		public bool OpenFile (string fullPath, string appName)
		{
			opened.Add (fullPath);
			return true;
		}
	}

	public class NSStatusBar : NSObject
	{
		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		readonly List<NSStatusItem> items = new List<NSStatusItem> ();

		// Stand-in: the items created, in order.
		public IReadOnlyList<NSStatusItem> Items => items.ToArray ();

		public NSStatusItem CreateStatusItem (NSStatusItemLength length)
		{
			var item = new NSStatusItem ();
			items.Add (item);
			return item;
		}
	}

	public class NSStatusItem : NSObject
	{
		internal NSStatusItem () { }

		public bool HighlightMode { get; set; }
		public NSButton Button { get; } = new NSButton (new CGRect ());
		public string Title { get; set; }
		public bool Visible { get; set; } = true;

		// Stand-in: the menu last popped up under the item.
		public NSMenu PoppedUpMenu { get; private set; }

		public void PopUpStatusItemMenu (NSMenu menu) => PoppedUpMenu = menu;
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenuItem [] Items => items.ToArray ();

		public void AddItem (NSMenuItem newItem) => items.Add (newItem);

		// Test entry point: the user chooses the item at index.
		public void PerformActionForItem (nint index) => items [(int)index].Activate ();
	}

	public class NSMenuItem : NSObject
	{
		public string Title { get; }
		public NSImage Image { get; set; }
		public bool Hidden { get; set; }

		public event EventHandler Activated;

		public NSMenuItem (string title) { Title = title; }

		internal void Activate () => Activated?.Invoke (this, EventArgs.Empty);
	}
}
