// Stand-in for the phone's UI thread and its message loop: a queue of actions that the console loop (and tests) pump.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ConsolePlatform
{
    static class MainThread
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly Context SyncContext = new Context();
        static Thread _thread;

        public static DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        public static bool IsCurrent => Thread.CurrentThread == _thread;

        // The thread that pumps is the main thread.
        public static void Claim() => _thread = Thread.CurrentThread;

        public static void Post(Action action)
        {
            lock (Gate)
            {
                Queue.Enqueue(action);
                LastActivity = DateTime.UtcNow;
                Monitor.PulseAll(Gate);
            }
        }

        public static void Touch()
        {
            lock (Gate)
            {
                LastActivity = DateTime.UtcNow;
            }
        }

        // Runs one action; false when the queue is empty.
        public static bool RunOne(Action<Exception> onError)
        {
            Action action;
            lock (Gate)
            {
                if (Queue.Count == 0)
                {
                    return false;
                }
                action = Queue.Dequeue();
                LastActivity = DateTime.UtcNow;
            }
            Run(action, onError);
            return true;
        }

        // Runs an action as the main thread does: with its synchronization context, so awaits come back here.
        public static void Run(Action action, Action<Exception> onError)
        {
            Claim();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(SyncContext);
            try
            {
                action();
            }
            catch (Exception e)
            {
                onError(e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                Touch();
            }
        }

        public static void Wait(TimeSpan timeout)
        {
            lock (Gate)
            {
                if (Queue.Count == 0 && timeout > TimeSpan.Zero)
                {
                    Monitor.Wait(Gate, timeout);
                }
            }
        }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            /// <summary>
            /// The base SynchronizationContext.Send runs the callback at once on the calling
            /// thread. This one does that only on the main thread; from any other thread it queues
            /// the callback and blocks until a pump runs it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainThread.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            /// <summary>
            /// The base class returns a new SynchronizationContext here, but this stub returns the
            /// same instance, so a copy still posts to this queue.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
