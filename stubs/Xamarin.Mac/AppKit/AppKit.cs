// Stand-in for Xamarin.Mac's AppKit (not served here): the application, its delegate, window, view
// controller and alert as 001 calls them. No drawing: the console host (ConsoleHost.cs) is the screen.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; private set; }

        public NSApplicationDelegate Delegate { get; set; }

        public static void Init()
        {
            if (SharedApplication == null)
                SharedApplication = new NSApplication();
        }

        /// <summary>Finishes launching through the delegate, then runs the console main loop until quit.</summary>
        public static void Main(string[] args)
        {
            ConsoleHost.Run(SharedApplication.Delegate);
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }
    }

    [Flags]
    public enum NSWindowStyle
    {
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8,
    }

    public enum NSBackingStore
    {
        Buffered = 2,
    }

    public enum NSWindowTitleVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    public class NSWindow : NSObject
    {
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
        }

        public string Title { get; set; }
        public NSWindowTitleVisibility TitleVisibility { get; set; }
    }

    public class NSViewController : NSObject
    {
        public NSViewController(IntPtr handle) : base(handle)
        {
        }

        public virtual void ViewDidLoad()
        {
        }

        public virtual NSObject RepresentedObject { get; set; }
    }

    public enum NSAlertStyle
    {
        Warning = 0,
        Informational = 1,
    }

    public class NSAlert : NSObject
    {
        public NSAlertStyle AlertStyle { get; set; }
        public string MessageText { get; set; }
        public string InformativeText { get; set; }

        /// <summary>Prints the alert to the console; its only button is the first one (1000).</summary>
        public nint RunModal()
        {
            Console.WriteLine("alert (" + AlertStyle + "): " + MessageText);
            if (!string.IsNullOrEmpty(InformativeText))
                Console.WriteLine("  " + InformativeText.Replace(Environment.NewLine, Environment.NewLine + "  "));
            return 1000;
        }
    }
}
