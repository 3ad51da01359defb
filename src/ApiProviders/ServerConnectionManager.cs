using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Utility;

namespace MivoTro.ApiProviders
{
    /// <summary>
    /// Monitors the state of connectivity to the remote server and tracks
    /// the number of bytes read and written.
    /// </summary>
    public class ServerConnectionManager
    {
        #region ------- local typings -------

        /// <summary>
        /// This is the HttpMessageHandler that wires itself into the HttpClient
        /// interception pipeline and tracks connectivity, bytes read, and bytes transmitted.
        /// </summary>
        private class MonitoredClientHandler : HttpClientHandler
        {
            /// <summary>
            /// One handler belongs to exactly one manager, so every client built on it shares that
            /// manager's counters, status and error cancellation.
            /// </summary>
            private readonly ServerConnectionManager _mgr;
            public MonitoredClientHandler(ServerConnectionManager mgr)
            {
                _mgr = mgr;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The send runs inside MonitoredNetworkTask so it counts as active work and a
                // WebException here cancels other monitored operations. The linked token, not the
                // caller's, goes to base.SendAsync. If the send throws, nothing below runs and no
                // bytes are counted.
                var response = await _mgr.MonitoredNetworkTask(cancellationToken, 
                                        (ct) => base.SendAsync(request, ct)
                                                    .Timeoutable(ct));

                // Wire in byte counters
                var requestContentLength = request.Content?.Headers.ContentLength;
                // Header sizes are string lengths of the header text, and a missing part counts as
                // 0. Example: 200 request header chars, 40 cookie chars, 50 content header chars
                // and a 1000 Content-Length add 1290.
                var requestContentHeaderLength = request.Content?.Headers.ToString().Length;
                // Cookies from the handler's container are not in request.Headers, so their header
                // text is counted separately for the request URI.
                var cookieHeaderLength = CookieContainer.GetCookieHeader(request.RequestUri)?.Length;
                _mgr.OnBytesWritten(request.Headers.ToString().Length + cookieHeaderLength.GetValueOrDefault() +
                                                                        requestContentHeaderLength.GetValueOrDefault() +
                                                                        requestContentLength.GetValueOrDefault());

                // The body counts only by its declared Content-Length. A response without one adds
                // just its header text.
                var responseContentLength = response.Content?.Headers.ContentLength;
                var responseContentHeaderLength = response.Content?.Headers.ToString().Length;
                _mgr.OnBytesRead(response.Headers.ToString().Length + responseContentHeaderLength.GetValueOrDefault()
                                                                    + responseContentLength.GetValueOrDefault());

                return response;
            }
        }
        #endregion

        private readonly ISession _session;

        /// <summary>
        /// Tasks currently inside MonitoredNetworkTask. Any entry means Processing. It is guarded
        /// by locking the set itself, not _resourceLock.
        /// </summary>
        private readonly HashSet<Task> _activeNetworkOperationTasks = new HashSet<Task>();
        /// <summary>
        /// Replaced on every detected WebException. The old source is cancelled so all operations
        /// linked to it abort, while later operations link to the new one.
        /// </summary>
        private CancellationTokenSource _networkErrorCancellationSource = new CancellationTokenSource();

        private readonly object _resourceLock = new object();

        /// <summary>
        /// Stays Undefined until the first monitored operation begins.
        /// </summary>
        private ServerConnectionStatus _status = ServerConnectionStatus.Undefined;

        private WeakEvent<ServerConnectionEventArgs>.Source _serverOfflineEvent = new WeakEvent<ServerConnectionEventArgs>.Source();
        private WeakEvent<ServerConnectionEventArgs>.Source _serverOnlineEvent = new WeakEvent<ServerConnectionEventArgs>.Source();
        private WeakEvent<ServerConnectionStatusChangedEventArgs>.Source _statusChangedEvent = new WeakEvent<ServerConnectionStatusChangedEventArgs>.Source();
        private WeakEvent<ServerConnectionExceptionThrownEventArgs>.Source _connectionExceptionThrownEvent = new WeakEvent<ServerConnectionExceptionThrownEventArgs>.Source();
        private long _bytesRead;
        private long _bytesWritten;

        /// <summary>
        /// The event that's raised when the server connection transitions into offline status
        /// </summary>
        public event EventHandler<ServerConnectionEventArgs> ServerOffline
        {
            add
            {
                _serverOfflineEvent.Add(value);
            }

            remove
            {
                _serverOfflineEvent.Remove(value);
            }
        }

        /// <summary>
        /// The event that's raised when the server connection transitions into online status
        /// </summary>
        public event EventHandler<ServerConnectionEventArgs> ServerOnline
        {
            add
            {
                _serverOnlineEvent.Add(value);
            }

            remove
            {
                _serverOnlineEvent.Remove(value);
            }
        }

        /// <summary>
        /// The raised when the connection status changes
        /// </summary>
        public event EventHandler<ServerConnectionStatusChangedEventArgs> StatusChanged
        {
            add
            {
                _statusChangedEvent.Add(value);
            }

            remove
            {
                _statusChangedEvent.Remove(value);
            }
        }

        /// <summary>
        /// Raised when a connection attempt to the server encounters a connection exception.
        /// </summary>
        public event EventHandler<ServerConnectionExceptionThrownEventArgs> ConnectionExceptionThrown
        {
            add
            {
                _connectionExceptionThrownEvent.Add(value);
            }

            remove
            {
                _connectionExceptionThrownEvent.Remove(value);
            }
        }

        /// <summary>
        /// The exception that was last reported when attempting to connect to the server.  If null
        /// then there are no outstanding errors.
        /// </summary>
        public WebException LastConnectionException { get; private set; }

        /// <summary>
        /// Returns the accumulative number of bytes read from the server.
        /// </summary>
        public long BytesRead => _bytesRead;

        /// <summary>
        /// Returns the accumulative number of bytes transmitted to the server.
        /// </summary>
        public long BytesWritten => _bytesWritten;

        /// <summary>
        /// Represents the connection status to the remote server
        /// </summary>
        public ServerConnectionStatus Status
        {
            get
            {
                return _status;
            }

            private set
            {
                // The comparison, assignment and event raising share one lock, so two threads
                // can't both see the same old value and raise a transition twice. Handlers run
                // while the lock is held. StatusChanged always comes first, then at most one of
                // ServerOffline or ServerOnline.
                lock (_resourceLock)
                {
                    if (_status != value)
                    {
                        var oldStatus = _status;
                        _status = value;

                        OnStatusChanged(oldStatus, _status);

                        if (oldStatus != ServerConnectionStatus.Offline && _status == ServerConnectionStatus.Offline)
                        {
                            OnServerOffline();
                        }
                        else if ((oldStatus != ServerConnectionStatus.Online &&
                                    oldStatus != ServerConnectionStatus.Processing) &&
                                    (_status == ServerConnectionStatus.Online ||
                                     _status == ServerConnectionStatus.Processing))
                        {
                            OnServerOnline();
                        }
                    }
                }
            }
        }

        public ServerConnectionManager(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Constructs a new <see cref="HttpMessageHandler"/> object that supports monitoring
        /// while allowing for uses to augment it with other message handlers.
        /// </summary>
        /// <returns></returns>
        public HttpClientHandler CreateMonitoredClientHandler()
        {
            // Each call returns a new handler bound to this manager.
            return new MonitoredClientHandler(this);
        }


        /// <summary>
        /// This function is used to surround a monitored network access.  This should be
        /// called to enclose all network accesses in the entire Core library.
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="networkOperationAsync"></param>
        /// <returns></returns>
        public async Task<TResult> MonitoredNetworkTask<TResult>(CancellationToken cancellationToken, Func<CancellationToken, Task<TResult>> networkOperationAsync)
        {
            // The operation stops on the caller's cancellation or on a WebException from any other
            // monitored operation. The error source is read once here, so an earlier cancellation
            // doesn't reach operations started after the swap. The linked source is disposed only
            // after the awaited work finishes.
            using (var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _networkErrorCancellationSource.Token))
            {
                return await MonitoredNetworkTask(() => networkOperationAsync(cancelSource.Token));
            }
        }

        /// <summary>
        /// This function is used to surround a monitored network access.  This should be
        /// called to enclose all network accesses in the entire Core library.
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="networkOperationAsync"></param>
        /// <returns></returns>
        public async Task<TResult> MonitoredNetworkTask<TResult>(Func<Task<TResult>> networkOperationAsync)
        {
            // This stays null if the delegate throws before returning a task. In that case nothing
            // was registered, so the finally block skips removal.
            Task<TResult> networkTask = null;

            try
            {
                networkTask = networkOperationAsync();
                // Registering before the await makes the status Processing for the duration,
                // unless an outstanding exception keeps it Offline.
                NetworkActivityBegin(networkTask);

                var ret = await networkTask;

                // Clearing the last exception before the finally block lets the recount there
                // return the status to Online or Processing after an earlier failure.
                NotifyConnectionSuccess();

                return ret;
            }
            catch (Exception ex)
            {
                // Only a WebException somewhere in the InnerException chain marks the connection
                // as failed. Any other exception, including cancellation, is rethrown without
                // touching LastConnectionException.
                var webEx = TryGetWebException(ex);
                if (webEx != null)
                {
                    NotifyConnectionException(webEx);
                }
                
                throw;
            }
            finally
            {
                if (networkTask != null)
                {
                    // Runs on both success and failure, after the outcome has been recorded, so
                    // the recomputed status reflects it.
                    NetworkActivityEnded(networkTask);
                }
            }
        }

        /// <summary>
        /// This function is used to surround a monitored network access.  This should be
        /// called to enclose all network accesses in the entire Core library.
        /// </summary>
        /// <param name="networkOperationAsync"></param>
        /// <returns></returns>
        public Task MonitoredNetworkTask(CancellationToken cancellationToken, Func<CancellationToken, Task> networkOperationAsync)
        {
            // Void operations are wrapped to return true so they share the generic path.
            return MonitoredNetworkTask(cancellationToken, async (ct) => { await networkOperationAsync(ct); return true; });
        }

        /// <summary>
        /// This function is used to surround a monitored network access.  This should be
        /// called to enclose all network accesses in the entire Core library.
        /// </summary>
        /// <param name="networkOperationAsync"></param>
        /// <returns></returns>
        public Task MonitoredNetworkTask(Func<Task> networkOperationAsync)
        {
            return MonitoredNetworkTask(async () => { await networkOperationAsync(); return true; });
        }

        /// <summary>
        /// Called internally whenever the connectivity status changes
        /// </summary>
        /// <param name="oldStatus"></param>
        /// <param name="newStatus"></param>
        protected virtual void OnStatusChanged(ServerConnectionStatus oldStatus, ServerConnectionStatus newStatus)
        {
            // Only the new status reaches the event args; oldStatus is not passed on.
            _statusChangedEvent.RaiseEvent(this, new ServerConnectionStatusChangedEventArgs(_session, newStatus));
        }

        /// <summary>
        /// Raised to signal to the user that the connection state transitioned into offline.
        /// </summary>
        protected virtual void OnServerOffline()
        {
            _serverOfflineEvent.RaiseEvent(this, new ServerConnectionEventArgs(_session));
        }

        /// <summary>
        /// Raised to signal to the user that the connection state transitioned into online.
        /// </summary>
        protected virtual void OnServerOnline()
        {
            _serverOnlineEvent.RaiseEvent(this, new ServerConnectionEventArgs(_session));
        }

        #region ------- private-functions -------

        #region ------- network-activity -------

        /// <summary>
        /// Called whenever a network operation is starting
        /// </summary>
        /// <param name="networkTask"></param>
        private void NetworkActivityBegin(Task networkTask)
        {
            lock (_activeNetworkOperationTasks)
            {
                _activeNetworkOperationTasks.Add(networkTask);
            }

            UpdateConnectionStatus();
        }

        /// <summary>
        /// Called whenever a network operation is completing
        /// </summary>
        /// <param name="networkTask"></param>
        private void NetworkActivityEnded(Task networkTask)
        {
            lock (_activeNetworkOperationTasks)
            {
                _activeNetworkOperationTasks.Remove(networkTask);
            }

            UpdateConnectionStatus();
        }

        #endregion

        #region ------- notify exception -------

        /// <summary>
        /// This is internal method called when no exception has been thrown returning 
        /// from a successful connection.
        /// </summary>
        private void NotifyConnectionSuccess()
        {
            LastConnectionException = null;
        }

        /// <summary>
        /// Called interally whenever an exception has been detected when attempting to connect to the remote server.
        /// </summary>
        /// <param name="ex"></param>
        private void NotifyConnectionException(WebException ex)
        {
            // The exception is recorded before the event is raised, so handlers already see it in
            // LastConnectionException.
            LastConnectionException = ex;

            _connectionExceptionThrownEvent.RaiseEvent(this, new ServerConnectionExceptionThrownEventArgs(_session, ex));

            var oldNetworkErrorCancellationSource = _networkErrorCancellationSource;
            // The swap happens before Cancel, so operations started from cancellation callbacks
            // link to the fresh source.
            _networkErrorCancellationSource = new CancellationTokenSource();

            try
            {
                // Cancel runs registered callbacks synchronously. Exceptions from them, or from a
                // source already disposed, are dropped so the original error still propagates.
                oldNetworkErrorCancellationSource.Cancel();
            }
            catch
            {
                // ignored
            }

            try
            {
                oldNetworkErrorCancellationSource.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        #endregion

        /// <summary>
        /// Synchronizes the <see cref="Status"/> property with the working set of connectivity information
        /// </summary>
        private void UpdateConnectionStatus()
        {
            // If processes are active then we're processing
            if (LastConnectionException == null)
            {
                // The count is read under the same lock that NetworkActivityBegin and
                // NetworkActivityEnded use to change the set.
                lock (_activeNetworkOperationTasks)
                {
                    if (_activeNetworkOperationTasks.Count > 0)
                    {
                        Status = ServerConnectionStatus.Processing;
                        return;
                    }

                    Status = ServerConnectionStatus.Online;
                }
            }
            else
            {
                Status = ServerConnectionStatus.Offline;
            }
        }

        /// <summary>
        /// This is a helper that returns a WebException found if one exists within the parameter
        /// exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static WebException TryGetWebException(Exception ex)
        {
            // Drill down to find any web exceptions in the stack
            do
            {
                // Only InnerException is followed, so for an AggregateException only its first
                // inner exception's chain is searched.
                if (ex is WebException)
                {
                    return (WebException)ex;
                }

                ex = ex.InnerException;
            }
            while (ex != null);

            return null;
        }

        /// <summary>
        /// Called from the handler to track the number of bytes written.
        /// This should add the headers and any COOKIES.  It's only used for
        /// diagnostic purposes.
        /// </summary>
        /// <param name="size"></param>
        private void OnBytesWritten(long size)
        {
            // Handlers for concurrent requests add to this at the same time, hence Interlocked.
            Interlocked.Add(ref _bytesWritten, size);
        }

        /// <summary>
        /// Called from the handler to track the nnumber of bytes read
        /// </summary>
        /// <param name="size"></param>
        private void OnBytesRead(long size)
        {
            Interlocked.Add(ref _bytesRead, size);
        }
        #endregion
    }
}
