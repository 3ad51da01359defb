/*
 * Runs the life cycle of a session for this provider. It decrypts the registration payload,
 * registers the device to get a session token, checks a password against the token endpoint, and
 * converts sessions to and from stored text. The calls go in order: RetrieveRegistrationInfo
 * returns a RegistrationInfo, RegisterSession casts it back and returns a VipSession carrying the
 * token, and GetSessionData and ConstructSession round-trip that session through JSON.
 * Registration and authentication each create their own short-lived HttpClient rather than the
 * session's client; registration runs before any token exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Utility;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {

        private class VipSessionModule : ISessionModule
        {
            public string Name { get { return ProviderName; } }

            private readonly ISecurity _security;

            public VipSessionModule(ISecurity security, IDataStore dataStore)
            {
                _security = security;
            }

            /// <summary>
            /// Decrypts the scanned data with ISecurity, then parses it as JSON. A failure in
            /// either step, such as a wrong key or malformed text, is rethrown as
            /// UnsupportedRegistrationInfoException wrapping the original exception.
            /// </summary>
            public ISessionRegistrationInfo RetrieveRegistrationInfo(string authorizationData)
            {
                VipQRCode qrCode;
                try
                {
                    qrCode = JsonConvert.DeserializeObject<VipQRCode>(_security.Decrypt(authorizationData));
                }
                catch (Exception ex)
                {
                    throw new UnsupportedRegistrationInfoException(ex);
                }

                // The JSON literal null deserializes to a null object without throwing, which is
                // why this check is separate from the try block.
                if(qrCode == null)
                    throw new ConnectorServiceException("Invalid QrCode.");

                // The API address is required because the session's HTTP client and the token
                // request are both built on it.
                if (string.IsNullOrEmpty(qrCode.APIURL))
                {
                    throw new ConnectorServiceException(
                        "Target Server URL is not configured correctly." + Environment.NewLine + Environment.NewLine +
                        "Please check with your administrator.");
                }

                return new RegistrationInfo(qrCode);
            }

            /// <summary>
            /// Posts the device identifier and name as a URL-encoded form to the registration
            /// address from the QR data. The session token is then taken from a cookie in the
            /// response headers.
            /// </summary>
            public async Task<ISession> RegisterSession(CancellationToken cancellationToken, ISessionRegistrationInfo registrationInfo, string deviceId, string deviceName)
            {
                var vipRegistrationInfo = (RegistrationInfo)registrationInfo;

                using (var client = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Post, vipRegistrationInfo.VipData.RegistrationURL))
                    {
                        request.Content = new FormUrlEncodedContent(new[]{
                            new KeyValuePair<string, string>("deviceIdentifier", deviceId),
                            new KeyValuePair<string, string>("deviceName", deviceName),
                            new KeyValuePair<string, string>("deviceType", "P")
                        });

                        using (var response = await client.SendAsync(request, cancellationToken).Timeoutable(cancellationToken))
                        {
                            await response.EnsureSuccessCodeAsync();

                            // Picks the first Set-Cookie header that starts with the expected
                            // cookie name. When there is no such header, or no headers at all, an
                            // empty string is used.
                            var responseToken = (response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies.FirstOrDefault(x => x.StartsWith("PeopleEssUser")) : null).NullToEmpty();
                            // Removes the cookie name and its equals sign, leaving the value
                            // followed by any cookie attributes.
                            responseToken = Regex.Replace(responseToken, "(PeopleEssUser=)", "").NullToEmpty();
                            // Keeps only the text before the first semicolon. For a header
                            // NAME=abc; path=/, the two steps give abc; path=/ and then abc.
                            responseToken = responseToken.Split(';')[0].NullToEmpty();
                            // An empty token means the cookie was absent or had no value. In
                            // either case no session is created.
                            if (string.IsNullOrEmpty(responseToken)) //Non-existent SetCookies in responseMessage
                            {
                                throw new ConnectorServiceException("Unable to register your device. Please contact your system administrator.");
                            }

                            // The session keeps the QR data and the token. Its HTTP client, built
                            // on first use, sends the token back as the same cookie.
                            return new VipSession(vipRegistrationInfo.VipData, responseToken);
                        }
                    }
                }
            }

            /// <summary>
            /// Posts a password-grant request to the token path under the API address, with the
            /// stored user name and the given phrase. Only the status code is examined: the body is
            /// not read and the session is left unchanged.
            /// </summary>
            public async Task AuthenticateSession(CancellationToken cancellationToken, ISession session, string authenticatePhrase)
            {
                var vipSession = (VipSession)session;
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(vipSession.VipData.APIURL);

                    using (var request = new HttpRequestMessage(HttpMethod.Post, "token"))
                    {
                        request.Content = new FormUrlEncodedContent(new[]{
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("username", vipSession.VipData.UserName),
                    new KeyValuePair<string, string>("password", authenticatePhrase),
                    new KeyValuePair<string, string>("scope", "2"),
                    new KeyValuePair<string, string>("scope", "true portalType=SS")
                });

                        using (var response = await client.SendAsync(request, cancellationToken).Timeoutable(cancellationToken))
                        {
                            try
                            {
                                await response.EnsureSuccessCodeAsync();
                            }
                            catch (HttpRequestException ex)
                            {
                                // A non-success status turns into AuthenticationException. This
                                // catch relies on EnsureSuccessCodeAsync throwing
                                // HttpRequestException; any other exception type propagates as it
                                // is.
                                throw new AuthenticationException("Re-Authentication failed.", ex);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Both activation hooks are empty for this provider.
            /// </summary>
            public void ActivateSession(ISession session)
            {
            }

            public void DeactivateSession(ISession session)
            {
            }

            /// <summary>
            /// Rebuilds a session from the JSON written by GetSessionData. The connection manager
            /// and its cached host version are not stored; they are recreated when first used.
            /// </summary>
            public ISession ConstructSession(string sessionData)
            {
                return new VipSession(sessionData);
            }

            public string GetSessionData(ISession session)
            {
                return ((VipSession)session).GetData();
            }

            /// <summary>
            /// Carries the decrypted QR data from RetrieveRegistrationInfo to RegisterSession.
            /// UserName uses the entity name when NotNullNorEmpty holds for it, otherwise the user
            /// name, the same rule as VipSession.UserName.
            /// </summary>
            private class RegistrationInfo : ISessionRegistrationInfo
            {
                public string Provider { get { return ProviderName; } }

                public string CompanyName { get { return VipData.ClientName; } }

                public string UserName { get { return (VipData.EntityName.NotNullNorEmpty() ? VipData.EntityName : VipData.UserName); } }

                public VipQRCode VipData { get; private set; }

                public RegistrationInfo(VipQRCode vipData)
                {
                    VipData = vipData;
                }
            }
        }
    }
}
