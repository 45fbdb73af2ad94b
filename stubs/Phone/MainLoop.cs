// The stand-in phone's main thread: the app's work runs here, one piece at a time, until it has finished.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xamarin.Essentials;

namespace Phone
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;

        // The app's requests to its server that have not had their answer yet: work that a command started, though the app
        // may not wait for it (a view model's constructor that loads a list), so the screen waits for them too.
        static int requests;
        static long answered;
        static MainLoop() => DiagnosticListener.AllListeners.Subscribe(new Watch<DiagnosticListener>(l =>
        {
            if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(new Watch<KeyValuePair<string, object>>(e =>
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
                if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { Volatile.Write(ref answered, Stopwatch.GetTimestamp()); Interlocked.Decrement(ref requests); }
            }));
        }));

        sealed class Watch<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Watch(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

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

        // Runs what is queued until nothing is left, no async work is open, no pool work is queued and the last answer
        // has had 100 ms to be taken in (a view model sets what it read on a pool thread); work that waits on the user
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
                var settled = quiet.ElapsedMilliseconds >= 100 && ThreadPool.PendingWorkItemCount == 0
                    && Stopwatch.GetElapsedTime(Volatile.Read(ref answered)).TotalMilliseconds >= 100;
                if (settled && (Volatile.Read(ref operations) == 0 && Volatile.Read(ref requests) == 0 || MediaPicker.OpenFor != null)) return;
                if (quiet.ElapsedMilliseconds >= (Volatile.Read(ref requests) > 0 ? 15000 : 3000)) return;
            }
        }
    }
}
