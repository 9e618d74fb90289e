// Part of the plain stand-in for the Unity engine: the single-thread SynchronizationContext pumped by the frame loop.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine.StandIn
{
    public sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal int mainThreadId = Environment.CurrentManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == mainThreadId)
            {
                d(state);
                return;
            }
            using ManualResetEventSlim done = new ManualResetEventSlim();
            Post(s =>
            {
                try
                {
                    d(s);
                }
                finally
                {
                    done.Set();
                }
            }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs the posts queued before this call (later ones wait for the next pump); exceptions are logged.
        /// Returns how many ran.
        /// </summary>
        public int Pump()
        {
            int count = queue.Count;
            for (int i = 0; i < count && queue.TryDequeue(out (SendOrPostCallback callback, object state) item); i++)
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return count;
        }
    }
}
