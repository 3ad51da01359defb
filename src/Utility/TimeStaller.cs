/*
 * Measures time since construction or the last Reset, and pads an awaited step so it lasts at
 * least a given number of milliseconds.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.Utility
{
    public class TimeStaller
    {
        DateTime _startTime = DateTime.Now;
        public void Reset()
        {
            _startTime = DateTime.Now;
        }

        public async Task WaitMinimumDurationAsync(int durationMilliseconds)
        {
            int duration = (int)(DateTime.Now - _startTime).TotalMilliseconds;
            // Example: if the timer started 300 ms ago and the duration is 1000, the delay is 700
            // ms. At or past 1000 ms it returns without waiting.
            if (durationMilliseconds > duration)
            {
                await Task.Delay(durationMilliseconds - duration);
            }
        }

        public async Task EnsureMinimumWaitAsync(int durationMilliseconds, Action action)
        {
            try
            {
                action.Invoke();
            }
            finally
            {
                // Runs even if action throws, so the exception surfaces only after the wait.
                await WaitMinimumDurationAsync(durationMilliseconds);
            }
        }
    }
}
