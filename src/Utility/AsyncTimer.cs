/*
 * Runs a callback once after a delay, using a cancellable Task.Delay, and lets the caller cancel
 * it before it fires. Only one countdown may run at a time; this is tracked by whether a
 * cancellation source is held. Stop cancels the countdown, and Dispose drops the callback so a
 * pending countdown does nothing and a later Start throws ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MivoTro.Utility
{
    public class AsyncTimer : IDisposable
    {
        private CancellationTokenSource _cancellationSource;
        private Action _callback;

        public static AsyncTimer Start(Action callback, int millisecondsDuration)
        {
            var timer = new AsyncTimer(callback);
            timer.Start(millisecondsDuration);
            return timer;
        }

        /// <summary>
        /// Gives CancellationToken.None while no countdown is running.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationSource?.Token ?? CancellationToken.None;

        public AsyncTimer(Action callback)
        {
            if(callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            _callback = callback;
        }

        public async void Start(int millisecondsDuration)
        {
            if(_callback == null)
            {
                throw new ObjectDisposedException(nameof(AsyncTimer));
            }
            if(_cancellationSource != null)
            {
                throw new InvalidOperationException("Cannot start AsyncTimer while it is still running.");
            }
            // A duration of zero or less invokes the callback at once, on the caller's thread.
            if(millisecondsDuration > 0)
            {
                using(var source = _cancellationSource = new CancellationTokenSource())
                {
                    try
                    {
                        await Task.Delay(millisecondsDuration, _cancellationSource.Token);
                        if(!_cancellationSource.IsCancellationRequested)
                        {
                            // The source is cleared before the callback runs, so the callback may
                            // call Start again without hitting the still-running check.
                            _cancellationSource = null;
                            _callback?.Invoke();
                        }
                    }
                    catch(TaskCanceledException)
                    { }
                    catch(Exception)
                    { }
                    finally
                    {
                        // Only clears the field if it still holds this run's source; if the
                        // callback started a new countdown, that newer source is kept.
                        if(_cancellationSource == source)
                            _cancellationSource = null;
                    }
                }
            }
            else
            {
                _callback.Invoke();
            }
        }

        public void Stop() => _cancellationSource?.Cancel();

        public void Dispose()
        {
            _callback = null;
            Stop();
        }
    }
}
