/*
 * Extensions over HttpClient and response tasks that form a request pipeline: PostAsync and
 * PutAsync send an empty or JSON body, Timeoutable turns timeouts and unreachable-server errors
 * into WebException, and GetResultAsync reads the body once EnsureSuccessCodeAsync has turned
 * failed statuses into exceptions. Calls compose, e.g. client.PostAsync(uri,
 * data).Timeoutable(token).GetResultAsync<T>(). EnsureSuccessCodeAsync raises
 * InvalidSessionException for 401 and 558, and otherwise prefers the server's JSON Message text
 * over the generic status error.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MivoTro.ExtensionMethods
{
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// Sends a POST with no body by passing null content.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(this HttpClient client, string requestUri)
        {
            return client.PostAsync(requestUri, null);
        }

        public static Task<HttpResponseMessage> PostAsync(
            this HttpClient client, string requestUri, CancellationToken cancellationToken)
        {
            return client.PostAsync(requestUri, null, cancellationToken);
        }

        public static Task<HttpResponseMessage> PostAsync<TData>(
            this HttpClient client, string requestUri, TData data)
        {
            // Serializes data with Json.NET into a UTF-8 application/json body; null data becomes
            // the text null.
            var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
            return client.PostAsync(requestUri, content);
        }

        public static Task<HttpResponseMessage> PostAsync<TData>(
            this HttpClient client, string requestUri, CancellationToken cancellationToken, TData data)
        {
            // In this overload the token comes before data in the parameter list.
            var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
            return client.PostAsync(requestUri, content, cancellationToken);
        }

        /// <summary>
        /// The PUT overloads mirror the POST ones above one for one.
        /// </summary>
        public static Task<HttpResponseMessage> PutAsync(this HttpClient client, string requestUri)
        {
            return client.PutAsync(requestUri, null);
        }

        public static Task<HttpResponseMessage> PutAsync(
            this HttpClient client, string requestUri, CancellationToken cancellationToken)
        {
            return client.PutAsync(requestUri, null, cancellationToken);
        }

        public static Task<HttpResponseMessage> PutAsync<TData>(
            this HttpClient client, string requestUri, TData data)
        {
            var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
            return client.PutAsync(requestUri, content);
        }

        public static Task<HttpResponseMessage> PutAsync<TData>(
            this HttpClient client, string requestUri, CancellationToken cancellationToken, TData data)
        {
            var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
            return client.PutAsync(requestUri, content, cancellationToken);
        }

        /// <summary>
        /// Wraps a pending request so that a timeout can be told apart from a cancellation the
        /// caller asked for.
        /// </summary>
        public static async Task<HttpResponseMessage> Timeoutable(
            this Task<HttpResponseMessage> responseTask, CancellationToken cancellationToken)
        {
            try
            {
                return await responseTask;
            }
            catch (TaskCanceledException timeOutEx)
            {
                // HttpClient also reports its own timeout as TaskCanceledException; if the
                // caller's token was not cancelled, the exception is treated as a timeout and
                // rethrown as WebException.
                if (!cancellationToken.IsCancellationRequested)
                {
                    throw new WebException("Connection request time out.", timeOutEx);
                }

                // The caller's token was cancelled, so the original exception propagates
                // unchanged.
                throw;
            }
            catch (HttpRequestException unreachableEx) when (unreachableEx.StatusCode == null)
            {
                // The server could not be reached (Xamarin's handler reported this as a WebException; .NET does not).
                throw new WebException(unreachableEx.Message, unreachableEx);
            }
        }

        /// <summary>
        /// Checks the status, reads the whole body as a string and disposes the response
        /// afterwards.
        /// </summary>
        public static async Task<string> GetResultAsync(this Task<HttpResponseMessage> responseTask)
        {
            using (var response = await responseTask)
            {
                // Runs before the content is read so that error statuses surface as exceptions
                // rather than error bodies returned to the caller.
                await response.EnsureSuccessCodeAsync();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Deserializes the body with Json.NET; the catch only rethrows, so exceptions reach the
        /// caller unchanged.
        /// </summary>
        public static async Task<TResult> GetResultAsync<TResult>(this Task<HttpResponseMessage> responseTask)
        {
            try
            {
                var responseString = await responseTask.GetResultAsync();
                return JsonConvert.DeserializeObject<TResult>(responseString);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts a failed response into an exception, testing the session statuses before it
        /// looks at the body.
        /// </summary>
        public static async Task EnsureSuccessCodeAsync(this HttpResponseMessage response)
        {
            // If response is succcessful, simply return.
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // 401: indicate current session token does not represent authorized session any more.
                throw new Exceptions.InvalidSessionException(true);
            }

            // 558 is not a standard HTTP status, so it is compared as an integer cast to
            // HttpStatusCode.
            if (response.StatusCode == (HttpStatusCode)(558))
            {
                // 558: indicate current session token is not valid any more.
                throw new Exceptions.InvalidSessionException(false);
            }

            // Reading the body is best effort: any failure, such as a body that is not JSON, is
            // swallowed and leaves responseStr null.
            string? responseStr = null;
            try
            {
                if (response.Content != null)
                {
                    var msgStr = await response.Content.ReadAsStringAsync();
                    if (msgStr != null)
                    {
                        // Expects a JSON object with a Message property, e.g. {"Message":"Invalid
                        // date"} gives Invalid date; an object without Message gives null.
                        responseStr = JsonConvert.DeserializeObject<ErrMessage>(msgStr)?.Message;
                    }
                }
            }
            catch { }

            // With no server message, the framework's EnsureSuccessStatusCode throws its generic
            // error carrying the status code, so the throw below is reached only when a message
            // was found.
            if (string.IsNullOrEmpty(responseStr))
            {
                response.EnsureSuccessStatusCode();
            }

            // For example, a 400 response with body {"Message":"Invalid date"} throws
            // HttpRequestException("Invalid date").
            throw new HttpRequestException(responseStr);
        }

        /// <summary>
        /// Private shape used only to pull Message out of an error body.
        /// </summary>
        class ErrMessage
        {
            public string? Message { get; set; }
        }
    }
}
