/*
 * Entry point: sets up AppKit, installs the app delegate, then runs the event loop.
 */
using AppKit;

namespace RenraFen
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.SharedApplication.Delegate = new AppDelegate ();
			NSApplication.Main (args);
		}
	}
}
