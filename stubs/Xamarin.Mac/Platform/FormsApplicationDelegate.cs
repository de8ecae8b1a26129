// Stand-in for Xamarin.Forms.Platform.MacOS (not served here): the application delegate that hosts a
// Xamarin.Forms Application; the console host shows its pages.
using AppKit;
using Foundation;

namespace Xamarin.Forms.Platform.MacOS
{
    public abstract class FormsApplicationDelegate : NSApplicationDelegate
    {
        public abstract NSWindow MainWindow { get; }

        private Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            application?.SendStart();
        }
    }
}
