// Part of the phone stand-in: counts the app's HTTP requests in flight (through HttpClient's diagnostic events),
// so that the phone waits for the server's answers before it shows the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MivoTro.Phone
{
    public sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        const string RequestOut = "System.Net.Http.HttpRequestOut";
        readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        readonly Action _onStop;
        int _inFlight;

        public HttpWatch(Action onStop)
        {
            _onStop = onStop;
            lock (_subscriptions)
                _subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
        }

        public bool IsBusy => Volatile.Read(ref _inFlight) > 0;

        public void Dispose()
        {
            lock (_subscriptions)
            {
                _subscriptions.ForEach(s => s.Dispose());
                _subscriptions.Clear();
            }
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                lock (_subscriptions)
                    _subscriptions.Add(listener.Subscribe(this, name => name.StartsWith(RequestOut, StringComparison.Ordinal)));
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == RequestOut + ".Start")
                Interlocked.Increment(ref _inFlight);
            else if (e.Key == RequestOut + ".Stop")
            {
                Interlocked.Decrement(ref _inFlight);
                _onStop();
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
