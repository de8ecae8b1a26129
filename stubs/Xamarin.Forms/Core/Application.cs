// Stand-in for Xamarin.Forms Application, Forms.Init and Device: the application object, its main page
// and resources, and the main-thread queue that the console host's main loop runs.
using System;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        Page mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                mainPage = value;
                if (value != null)
                    value.Parent = this;
                OnPropertyChanged();
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
    }

    public static class Forms
    {
        // Makes the calling thread the main thread: work posted to it (Device.BeginInvokeOnMainThread,
        // await continuations started on it) runs when the host's main loop calls MainThread.RunPending().
        public static void Init()
        {
            MainThread.SetCurrentThreadAsMain();
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string macOS = "macOS";

        public static string RuntimePlatform => macOS;

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        // Point sizes of the named font sizes, as on macOS.
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Small: return 11;
                case NamedSize.Medium: return 14;
                case NamedSize.Large: return 18;
                default: return 13;
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    using System.Collections.Generic;

    // The main thread's work queue. The console host's main loop calls RunPending() and WaitForWork().
    public static class MainThread
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static int mainThreadId = -1;

        public static void Post(Action action)
        {
            lock (Gate)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        // Runs queued actions on the calling thread until the queue is empty; true when any ran.
        public static bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action action;
                lock (Gate)
                {
                    if (Queue.Count == 0)
                        return ran;
                    action = Queue.Dequeue();
                }
                action();
                ran = true;
            }
        }

        // Blocks until something is queued or the time passes; true when work is waiting.
        public static bool WaitForWork(int milliseconds)
        {
            lock (Gate)
            {
                if (Queue.Count > 0)
                    return true;
                Monitor.Wait(Gate, milliseconds);
                return Queue.Count > 0;
            }
        }

        internal static bool IsInvokeRequired => mainThreadId != -1 && Thread.CurrentThread.ManagedThreadId != mainThreadId;

        internal static void SetCurrentThreadAsMain()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
        }

        sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!IsInvokeRequired)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainThread.Post(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
