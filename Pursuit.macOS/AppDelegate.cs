/*
 * Hosts the Forms app in a window of its own. The constructor builds a titled, resizable window,
 * and MainWindow hands it to Forms. DidFinishLaunching loads the app and starts AppClient, and
 * WillTerminate closes it.
 */
using AppKit;
using Foundation;

namespace Pursuit.macOS
{
	[Register("AppDelegate")]
	public class AppDelegate : Xamarin.Forms.Platform.MacOS.FormsApplicationDelegate
    {
        NSWindow window;     
        public AppDelegate()
		{

            var style = NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable | NSWindowStyle.Titled;
            // Cocoa puts the screen origin at the bottom left, so this places the window at x 200,
            // y 1000 with a size of 1024 by 768.
            var rect = new CoreGraphics.CGRect(200, 1000, 1024, 768);
            window = new NSWindow(rect, style, NSBackingStore.Buffered, false);
            window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            window.Title = "Pursuit";
        }

        public override NSWindow MainWindow
        {
            get { return window; }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            global::Xamarin.Forms.Forms.Init();

            var xamFormsApp = new Pursuit.XamForms.App();
            LoadApplication(xamFormsApp);

            // Launch comes after LoadApplication because it uses the app's MainPage.
            AppClient.Launch(xamFormsApp);
            base.DidFinishLaunching(notification);
		}

        public override void WillTerminate(NSNotification notification)
        {
            AppClient.Close();
        }
    }
}
