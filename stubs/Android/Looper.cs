// Stand-in for Android's main thread (Mono.Android's Android.OS.Looper): one thread that runs the
// posted work in order, with a SynchronizationContext so that awaits come back to it. As on Android,
// an exception that nothing catches on this thread is printed and stops the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        readonly List<Func<bool>> idleHandlers = new List<Func<bool>>();

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread => thread;

        /// <summary>The exception that stopped the app, if one did.</summary>
        public Exception Crash { get; private set; }

        public bool IsRunning { get; private set; }

        public static Looper PrepareMainLooper()
        {
            MainLooper?.Quit();
            MainLooper = new Looper();
            MainLooper.IsRunning = true;
            MainLooper.thread.Start();
            return MainLooper;
        }

        public bool Post(Action action)
        {
            if (!IsRunning)
                return false;
            try
            {
                queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs each handler when the queue has run dry; a handler that returns false is removed, as
        /// with Android's MessageQueue.IdleHandler.
        /// </summary>
        public void AddIdleHandler(Func<bool> handler)
        {
            Post(() => idleHandlers.Add(handler));
        }

        public void Quit()
        {
            IsRunning = false;
            queue.CompleteAdding();
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            bool ranSinceIdle = false;
            while (IsRunning)
            {
                Action action;
                try
                {
                    if (!queue.TryTake(out action, ranSinceIdle ? 0 : Timeout.Infinite))
                    {
                        if (queue.IsCompleted)
                            break;
                        ranSinceIdle = false;
                        Run(() => idleHandlers.RemoveAll(h => !h()));
                        continue;
                    }
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                ranSinceIdle = true;
                Run(action);
            }
            IsRunning = false;
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crash = e;
                Console.Error.WriteLine("FATAL EXCEPTION: main");
                Console.Error.WriteLine(e);
                Quit();
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Looper looper;

            public MainThreadContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
