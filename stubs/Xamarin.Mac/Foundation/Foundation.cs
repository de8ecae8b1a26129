// Stand-in for Xamarin.Mac's Foundation (not served here): NSObject, [Register] and NSNotification as 001 uses them.
using System;

namespace Foundation
{
    /// <summary>Base of the Cocoa-side objects; there is no native object behind it here.</summary>
    public class NSObject
    {
        public NSObject()
        {
        }

        /// <summary>
        /// The handle is ignored here.
        /// </summary>
        public NSObject(IntPtr handle)
        {
        }
    }

    /// <summary>Names a class for the Objective-C runtime; kept only as a marker.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
        }
    }

    public class NSNotification : NSObject
    {
    }
}
