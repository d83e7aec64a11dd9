// Stand-in for the ServiceStack framework (client side): the HTTP client of a service whose
// requests are DTOs with [Route]s. Over HttpWebRequest, so the process's certificate validation
// callback (ServicePointManager) and a request filter's own callback apply. Basic credentials go
// with the first request when AlwaysSendBasicAuthHeader is set, else only after a 401 that asks
// for Basic. An HTTP error status comes back as a WebServiceException with the body's
// ResponseStatus.
using System.Collections.Specialized;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace ServiceStack
{
    public abstract class ServiceClientBase
    {
        protected ServiceClientBase(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool AlwaysSendBasicAuthHeader { get; set; }

        /// <summary>Called on each request just before it is sent.</summary>
        public Action<HttpWebRequest> RequestFilter { get; set; }

        /// <summary>Headers sent with each request.</summary>
        public NameValueCollection Headers { get; } = new NameValueCollection();

        public IWebProxy Proxy { get; set; }

        public TimeSpan? Timeout { get; set; }

        /// <summary>The content type of the bodies this client sends and asks for.</summary>
        public abstract string ContentType { get; }

        protected abstract void Serialize(object requestDto, Stream stream);

        protected abstract object Deserialize(Type type, Stream stream);

        public TResponse Get<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>(HttpMethods.Get, requestDto.ToUrl(HttpMethods.Get), requestDto);
        public TResponse Get<TResponse>(string relativeOrAbsoluteUrl) => Send<TResponse>(HttpMethods.Get, relativeOrAbsoluteUrl, null);
        public TResponse Delete<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>(HttpMethods.Delete, requestDto.ToUrl(HttpMethods.Delete), requestDto);
        public TResponse Delete<TResponse>(string relativeOrAbsoluteUrl) => Send<TResponse>(HttpMethods.Delete, relativeOrAbsoluteUrl, null);
        public TResponse Post<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>(HttpMethods.Post, requestDto.ToUrl(HttpMethods.Post), requestDto);
        public TResponse Post<TResponse>(string relativeOrAbsoluteUrl, object requestDto) => Send<TResponse>(HttpMethods.Post, relativeOrAbsoluteUrl, requestDto);
        public TResponse Put<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>(HttpMethods.Put, requestDto.ToUrl(HttpMethods.Put), requestDto);
        public TResponse Put<TResponse>(string relativeOrAbsoluteUrl, object requestDto) => Send<TResponse>(HttpMethods.Put, relativeOrAbsoluteUrl, requestDto);
        public TResponse Patch<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>(HttpMethods.Patch, requestDto.ToUrl(HttpMethods.Patch), requestDto);
        public TResponse Patch<TResponse>(string relativeOrAbsoluteUrl, object requestDto) => Send<TResponse>(HttpMethods.Patch, relativeOrAbsoluteUrl, requestDto);

        public TResponse Send<TResponse>(string httpMethod, string relativeOrAbsoluteUrl, object requestDto) =>
            SendAsync<TResponse>(httpMethod, relativeOrAbsoluteUrl, requestDto).GetAwaiter().GetResult();

        /// <summary>
        /// Sends the DTO (as the body for POST, PUT and PATCH; a byte[] goes as it is) and reads the
        /// response as TResponse: an HttpWebResponse is handed over open, a string or byte[] is the
        /// body as it is, an empty body gives default (JSON).
        /// </summary>
        public async Task<TResponse> SendAsync<TResponse>(string httpMethod, string relativeOrAbsoluteUrl, object requestDto, CancellationToken token = default)
        {
            var response = await GetResponseAsync(httpMethod, relativeOrAbsoluteUrl, requestDto, AlwaysSendBasicAuthHeader, token).ConfigureAwait(false);
            if (!AlwaysSendBasicAuthHeader && UserName != null && response.StatusCode == HttpStatusCode.Unauthorized
                && (response.Headers[HttpResponseHeader.WwwAuthenticate]?.StartsWith("Basic", StringComparison.OrdinalIgnoreCase) ?? false))
            {
                response.Dispose();
                response = await GetResponseAsync(httpMethod, relativeOrAbsoluteUrl, requestDto, true, token).ConfigureAwait(false);
            }
            if ((int)response.StatusCode >= 400)
            {
                using (response)
                {
                    // Only the status code, the description and the ResponseStatus read as an
                    // ErrorResponse go into the exception, whereas ServiceStack's own client also
                    // keeps the raw error body and the body read as the response DTO.
                    throw new WebServiceException((int)response.StatusCode, response.StatusDescription, ReadResponseStatus(response));
                }
            }
            return ReadResponse<TResponse>(response);
        }

        /// <summary>The response, also when its status is an error.</summary>
        private async Task<HttpWebResponse> GetResponseAsync(string httpMethod, string relativeOrAbsoluteUrl, object requestDto, bool sendBasicAuth, CancellationToken token)
        {
            var url = relativeOrAbsoluteUrl.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || relativeOrAbsoluteUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
                ? relativeOrAbsoluteUrl
                : BaseUri.TrimEnd('/') + "/" + relativeOrAbsoluteUrl.TrimStart('/');
            // No CookieContainer is given to the request, so cookies the server sets are not sent
            // back on later calls, unlike ServiceStack's own client, which keeps them in its
            // CookieContainer by default.
            var request = WebRequest.CreateHttp(url);
            request.Method = httpMethod.ToUpperInvariant();
            request.Accept = ContentType;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (Proxy != null)
            {
                request.Proxy = Proxy;
            }
            if (Timeout.HasValue)
            {
                request.Timeout = (int)Timeout.Value.TotalMilliseconds;
            }
            foreach (string name in Headers)
            {
                request.Headers[name] = Headers[name];
            }
            if (sendBasicAuth && UserName != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{UserName}:{Password}"));
            }
            RequestFilter?.Invoke(request);

            using (token.Register(request.Abort))
            {
                try
                {
                    if (UrlExtensions.HasBody(httpMethod))
                    {
                        var body = new MemoryStream();
                        if (requestDto is byte[] bytes)
                        {
                            request.ContentType = "application/octet-stream";
                            body.Write(bytes);
                        }
                        else if (requestDto != null)
                        {
                            request.ContentType = ContentType;
                            Serialize(requestDto, body);
                        }
                        request.ContentLength = body.Length;
                        using (var requestStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        {
                            body.Position = 0;
                            await body.CopyToAsync(requestStream, token).ConfigureAwait(false);
                        }
                    }
                    return (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
                }
                catch (WebException) when (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException(token);
                }
                catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
                {
                    return errorResponse;
                }
            }
        }

        private TResponse ReadResponse<TResponse>(HttpWebResponse response)
        {
            if (typeof(TResponse) == typeof(HttpWebResponse))
            {
                return (TResponse)(object)response;
            }
            using (response)
            using (var stream = response.GetResponseStream())
            {
                var body = new MemoryStream();
                stream.CopyTo(body);
                body.Position = 0;
                // A Stream TResponse gets no case of its own here and goes on to Deserialize,
                // unlike ServiceStack's own client, which hands back the response stream for it.
                if (typeof(TResponse) == typeof(byte[]))
                {
                    return (TResponse)(object)body.ToArray();
                }
                if (typeof(TResponse) == typeof(string))
                {
                    return (TResponse)(object)Encoding.UTF8.GetString(body.ToArray());
                }
                // An empty protobuf body is a message whose fields all hold their defaults.
                return body.Length == 0 && !(this is ProtoBufServiceClient) ? default : (TResponse)Deserialize(typeof(TResponse), body);
            }
        }

        /// <summary>The ResponseStatus of an error body; null when it has none or can't be read.</summary>
        private ResponseStatus ReadResponseStatus(HttpWebResponse response)
        {
            try
            {
                using (var stream = response.GetResponseStream())
                {
                    var body = new MemoryStream();
                    stream.CopyTo(body);
                    body.Position = 0;
                    return body.Length == 0 ? null : (Deserialize(typeof(ErrorResponse), body) as ErrorResponse)?.ResponseStatus;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        [DataContract]
        public class ErrorResponse
        {
            [DataMember(Order = 1)]
            public ResponseStatus ResponseStatus { get; set; }
        }
    }
}
