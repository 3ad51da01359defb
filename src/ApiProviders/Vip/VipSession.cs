/*
 * Represents one registered user on one server, and every API class talks to that server through
 * it. The session holds the QR registration data and the cookie token, serializes them for
 * storage, and lazily creates a connection manager that owns a single HttpClient carrying the
 * cookie. Each Http helper first awaits EnsureCompatibleHostVersionAsync, which fetches the host
 * version once and caches it, then sends the request through that client. When the base class
 * reports the server offline, the cached version is cleared and a timer probes the host every 30
 * seconds until OnServerOnline stops it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Utility;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        private class VipSession : ISession
        {
            public string Id
            {
                // Composite key of provider name, API address, client id, user id and employee id.
                // E.g. address A, client 3, user 7 and employee 9 give Vip:A:3:7:9. The API
                // classes store and look up local records by this value, so changing the format
                // stops existing records from matching.
                get { return $"{ProviderName}:{VipData.APIURL}:{VipData.ClientID}:{UserId}:{EmployeeId}"; }
            }

            public string Provider
            {
                get { return ProviderName; }
            }

            public string CompanyName
            {
                get { return VipData.ClientName; }
            }

            public string UserName
            {
                get { return (VipData.EntityName.NotNullNorEmpty() ? VipData.EntityName : VipData.UserName); }
            }

            public string PreferredLandingPage { get; set; }

            /// <summary>
            /// The local pin to lock the application at the beginning.
            /// </summary>
            public string LocalPin { get; set; }

            /// <summary>
            /// The connection manager also serves as the version informant, so version checks and
            /// requests share one cache.
            /// </summary>
            public IServerConnectionInformant ServerConnectionInformant { get { return ServerConnectionMgr; } }

            public int UserId
            {
                get { return VipData.UserID; }
            }

            public int EmployeeId
            {
                get { return VipData.EmployeeID; }
            }

            public VipQRCode VipData { get; private set; }
            /// <summary>
            /// Value of the session cookie from registration. The HTTP client refuses to build when
            /// it is null or empty.
            /// </summary>
            public string Token { get; private set; }

            private VipServerConnectionManager _serverConnectionMgr;
            public VipServerConnectionManager ServerConnectionMgr
            {
                get
                {
                    // Created on first access and reused afterwards. It is not part of the stored
                    // session data.
                    _serverConnectionMgr = _serverConnectionMgr ?? new VipServerConnectionManager(this);
                    return _serverConnectionMgr;
                }
            }

            /// <summary>
            /// Building the client can throw ConnectorServiceException when the address or token is
            /// unusable, so any request helper can fail that way.
            /// </summary>
            public HttpClient ApiClient
            {
                get { return ServerConnectionMgr.HttpClient; }
            }

            public VipSession(VipQRCode vipData, string token)
            {
                VipData = vipData;
                Token = token;
            }

            /// <summary>
            /// Restores a session from GetData output; a null or malformed string throws.
            /// </summary>
            public VipSession(string sessionData)
            {
                var data = JsonConvert.DeserializeObject<Data>(sessionData);
                VipData = data.VipData;
                Token = data.Token;
            }

            /// <summary>
            /// Stores only the token and QR data. PreferredLandingPage, LocalPin and connection
            /// state are not included.
            /// </summary>
            public string GetData()
            {
                return JsonConvert.SerializeObject(new Data
                {
                    VipData = VipData,
                    Token = Token
                });
            }

            public override string ToString()
            {
                return "Provider:" + Provider + ", Id:" + Id + ", CompanyName:" + CompanyName + ", UserName:" + UserName;
            }

            private class Data
            {
                public string Token { get; set; }
                public VipQRCode VipData { get; set; }
            }

            /// <summary>
            /// Every helper awaits the version check before sending, so on an unsupported host each
            /// request throws IncompatibleHostVersionException before anything is sent. The check
            /// adds a request of its own only when no version is cached.
            /// </summary>
            public async Task<HttpResponseMessage> HttpGetAsync(string requestUri, CancellationToken cancellationToken)
            {
                await ServerConnectionMgr.EnsureCompatibleHostVersionAsync(cancellationToken);
                return await ApiClient.GetAsync(requestUri, cancellationToken);
            }

            /// <summary>
            /// Overload with a completion option; the document downloads pass ResponseHeadersRead
            /// so the body can be streamed.
            /// </summary>
            public async Task<HttpResponseMessage> HttpGetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken)
            {
                await ServerConnectionMgr.EnsureCompatibleHostVersionAsync(cancellationToken);
                return await ApiClient.GetAsync(requestUri, completionOption, cancellationToken);
            }

            public async Task<HttpResponseMessage> HttpPostAsync<TData>(string requestUri, CancellationToken cancellationToken, TData data)
            {
                await ServerConnectionMgr.EnsureCompatibleHostVersionAsync(cancellationToken);
                return await ApiClient.PostAsync<TData>(requestUri, cancellationToken, data);
            }

            public async Task<HttpResponseMessage> HttpPostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
            {
                await ServerConnectionMgr.EnsureCompatibleHostVersionAsync(cancellationToken);
                return await ApiClient.PostAsync(requestUri, content, cancellationToken);
            }

            public async Task<HttpResponseMessage> HttpPutAsync(string requestUri, CancellationToken cancellationToken)
            {
                await ServerConnectionMgr.EnsureCompatibleHostVersionAsync(cancellationToken);
                return await ApiClient.PutAsync(requestUri, cancellationToken);
            }

            public async Task<HttpResponseMessage> HttpPutAsync<TData>(string requestUri, CancellationToken cancellationToken, TData data)
            {
                await ServerConnectionMgr.EnsureCompatibleHostVersionAsync(cancellationToken);
                return await ApiClient.PutAsync<TData>(requestUri, cancellationToken, data);
            }

            /// <summary>
            /// Owns the session's HttpClient and the cached host version, and reacts to the base
            /// class's online and offline notifications. Concurrent callers share one in-flight
            /// version fetch instead of each starting their own.
            /// </summary>
            public class VipServerConnectionManager: ServerConnectionManager, IServerConnectionInformant
            {
                private readonly VipSession _session;
                private readonly object _sharedResourceLock = new object();

                /// <summary>
                /// Starts as a completed task with a null result, so the first GetVersionAsync call
                /// sees it completed and starts a real fetch.
                /// </summary>
                private volatile Task<Version> _getVersionTask = Task.FromResult<Version>(null);
                /// <summary>
                /// Cached host version. It is volatile so readers on any thread see the value
                /// written by InternalGetVersionAsync without taking the lock.
                /// </summary>
                private volatile Version _hostVersion;
                AsyncTimer _connectionProbeTimer;
                private readonly Version MinSupportedVersion = new Version("17.1.3");
                private HttpClient _httpClient;

                /// <summary>
                /// Built once on first use, after checking that the API address has a host and port
                /// and that the token is set.
                /// </summary>
                public HttpClient HttpClient
                {
                    get
                    {
                        if (_httpClient == null)
                        {
                            var baseUri = new Uri(_session.VipData.APIURL);
                            // new Uri throws UriFormatException for a relative or malformed
                            // address before this check is reached.
                            if (string.IsNullOrEmpty(baseUri.Host) || baseUri.Port == 0)
                            {
                                throw new ConnectorServiceException("No session or session is not setup correctly");
                            }

                            if (string.IsNullOrEmpty(_session.Token))
                            {
                                throw new ConnectorServiceException("Invalid session token.");
                            }

                            var httpClientHandler = CreateMonitoredClientHandler();
                            httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                            // Client certificates are chosen automatically and the platform's
                            // default credentials are sent.
                            httpClientHandler.UseDefaultCredentials = true;
                            
                            httpClientHandler.UseCookies = true;
                            httpClientHandler.CookieContainer = new CookieContainer();
                            // The registration token is sent as the same cookie on every request
                            // to the base address. The container also keeps any cookies the server
                            // sets later.
                            httpClientHandler.CookieContainer.Add(
                                baseUri,
                                new Cookie("PeopleEssUser", _session.Token)
                            );

                            _httpClient = new HttpClient(httpClientHandler);
                            _httpClient.BaseAddress = baseUri;
                            // Accept is reset to JSON only and gzip is advertised; ConnectionClose
                            // false keeps connections open between requests.
                            _httpClient.DefaultRequestHeaders.Accept.Clear();
                            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            _httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                            _httpClient.DefaultRequestHeaders.ConnectionClose = false;
                        }
                        return _httpClient;
                    }
                }

                public VipServerConnectionManager(VipSession session)
                    : base(session)
                {
                    _session = session;
                }

                /// <summary>
                /// Returns the cached version when there is one. Otherwise, under the lock, it
                /// starts a new fetch only if the previous one has finished, so callers arriving
                /// during a fetch all await the same task. A fetch that failed or returned null is
                /// retried by the next caller. The cancellation token of the caller who started the
                /// fetch applies to everyone awaiting it.
                /// </summary>
                public async Task<Version> GetVersionAsync(CancellationToken cancellationToken)
                {
                    // Read once into a local, so the check and the return use the same value even
                    // if OnServerOffline clears the field in between.
                    var hostVersion = _hostVersion;
                    if (hostVersion != null)
                        return hostVersion;

                    lock (_sharedResourceLock)
                    {
                        if (_getVersionTask.IsCompleted)
                        {
                            _getVersionTask = InternalGetVersionAsync(cancellationToken);
                        }
                    }

                    return await _getVersionTask;
                }

                /// <summary>
                /// A null version, from an empty version reply, passes the check; only a known
                /// version below MinSupportedVersion throws. A failed version request propagates
                /// its exception to the caller.
                /// </summary>
                public async Task EnsureCompatibleHostVersionAsync(CancellationToken cancellationToken)
                {
                    var hostVersion = await GetVersionAsync(cancellationToken);
                    if (hostVersion != null && hostVersion < MinSupportedVersion)
                    {
                        var message = new System.Text.StringBuilder();
                        message.Append($"Connected host version {hostVersion} is not supported by current app.");
                        message.AppendLine();
                        message.AppendLine();
                        message.Append($"Please make sure your host is running version {MinSupportedVersion} or later in order to continue using this app.");
                        throw new IncompatibleHostVersionException(message.ToString());
                    }
                }

                /// <summary>
                /// Clears the cached version so the next request reads it again, and starts the
                /// probe timer only if none exists. Repeated offline notifications therefore do not
                /// stack timers.
                /// </summary>
                protected override void OnServerOffline()
                {
                   
                    lock (_sharedResourceLock)
                    {
                        _hostVersion = null;
                        if (_connectionProbeTimer == null)
                        {
                            // The probe runs the version check after 30 seconds, ignores any
                            // failure, and restarts itself for another 30 seconds. The
                            // null-conditional call ends the loop once OnServerOnline has cleared
                            // the field.
                            _connectionProbeTimer = AsyncTimer.Start(async () =>
                            {
                                try
                                {
                                    await this.EnsureCompatibleHostVersionAsync(_connectionProbeTimer.CancellationToken);
                                }
                                catch
                                {
                                    //Ignore when you cannot connect to host
                                }
                                _connectionProbeTimer?.Start(30 * 1000); // 30 seconds
                            }, 30 * 1000 /* 30 seconds */);
                        }
                    }
                    base.OnServerOffline();
                }

                /// <summary>
                /// Takes the timer out of the field under the lock and disposes it, so a probe
                /// already running sees null and does not restart.
                /// </summary>
                protected override void OnServerOnline()
                {
                    lock (_sharedResourceLock)
                    {
                        var connectionProbeTimer = _connectionProbeTimer;
                        _connectionProbeTimer = null;
                        if (connectionProbeTimer != null)
                            connectionProbeTimer.Dispose();
                    }
                    base.OnServerOnline();
                }

                /// <summary>
                /// Calls the client directly rather than the session helpers, so fetching the
                /// version does not itself wait on a version check.
                /// </summary>
                private async Task<Version> InternalGetVersionAsync(CancellationToken cancellationToken)
                {
                    var response = await HttpClient.GetAsync("api/database/GetPeopleVersion", cancellationToken);
                    await response.EnsureSuccessCodeAsync();
                    var peopleVersion = await response.Content.ReadAsStringAsync();
                    if(peopleVersion == null)
                    {
                        return null;
                    }
                    else
                    {
                        peopleVersion = peopleVersion.Trim('\"');
                        if (peopleVersion.Length <= 0)
                            return null;

                        // Caches the parsed version as it is returned. new Version throws for text
                        // that is not a version, and the cache then stays empty.
                        return _hostVersion = new Version(peopleVersion);
                    }
                }
            }
        }
    }
}
