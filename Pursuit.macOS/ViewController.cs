/*
 * A Cocoa view controller registered as "ViewController". Its overrides only call the base, and
 * the IntPtr constructor lets the runtime wrap an existing native instance.
 */
using System;

using Foundation;
using AppKit;

namespace Pursuit.macOS
{
    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        public ViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
