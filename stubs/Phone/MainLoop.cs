// The stand-in phone's main thread: the app's work runs here, one piece at a time, until it has finished.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Xamarin.Essentials;

namespace Phone
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        // Runs what is queued until nothing is left and no async work is open; work that waits on the user
        // (the camera, a popup's answer) or that stays silent for a while no longer holds the screen back.
        public void RunUntilIdle()
        {
            var quiet = Stopwatch.StartNew();
            while (true)
            {
                if (queue.TryTake(out var item, 20))
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Console.WriteLine("[app error] " + e); }
                    quiet.Restart();
                    continue;
                }
                var settled = quiet.ElapsedMilliseconds >= 100;
                if (settled && (Volatile.Read(ref operations) == 0 || MediaPicker.OpenFor != null)) return;
                if (quiet.ElapsedMilliseconds >= 3000) return;
            }
        }
    }
}
