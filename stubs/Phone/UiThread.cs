// Stand-in for the phone's main (UI) thread: one thread running a message pump, with a SynchronizationContext
// so that the app's async continuations and Device.BeginInvokeOnMainThread come back to it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace MivoTro.Phone
{
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        int _pending;
        long _lastBusy;
        volatile bool _appBusy;

        public UiThread()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        /// <summary>Called with what the UI thread's work threw (a real phone would crash).</summary>
        public Action<Exception> UnhandledException { get; set; }

        /// <summary>Asked on the UI thread after each piece of work: whether the app shows that it is still working.</summary>
        public Func<bool> IsAppBusy { get; set; }

        /// <summary>True when nothing has been queued or running for <paramref name="quiet"/> and the app does not look busy.</summary>
        public bool IsIdleFor(TimeSpan quiet) => Volatile.Read(ref _pending) == 0 && !_appBusy && _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastBusy) >= quiet.TotalMilliseconds;

        /// <summary>Counts as UI work now (restarts the quiet time).</summary>
        public void Touch() => Interlocked.Exchange(ref _lastBusy, _clock.ElapsedMilliseconds);

        /// <summary>
        /// The base SynchronizationContext makes a new context whose posts go to the thread pool;
        /// returning this keeps every copy posting to this one UI thread.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            Interlocked.Exchange(ref _lastBusy, _clock.ElapsedMilliseconds);
            try
            {
                _queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref _pending); // the phone is off
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs <paramref name="action"/> on the UI thread and waits for it.</summary>
        public void Invoke(Action action) => Send(_ => action(), null);

        public T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Send(_ => result = func(), null);
            return result;
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            if (Thread.CurrentThread != _thread)
                _thread.Join(TimeSpan.FromSeconds(5));
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    try
                    {
                        _appBusy = IsAppBusy?.Invoke() == true;
                    }
                    catch (Exception)
                    {
                        _appBusy = false;
                    }
                    Interlocked.Exchange(ref _lastBusy, _clock.ElapsedMilliseconds);
                    Interlocked.Decrement(ref _pending);
                }
            }
        }
    }
}
