using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;

namespace SV2Client.Internal
{
	/// <summary>
	/// A unit's REST service in JSON, through a ServiceStack service client. The service clients are
	/// kept per unit address, credentials and proxy until DisposeClients drops them. Basic
	/// credentials go with every request; a Token, once given, goes instead as a bearer token.
	/// </summary>
	internal class RestWebServiceClientServiceJson : RestWebServiceClientBase
	{
		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(RestWebServiceClientServiceJson));
		private static readonly ConcurrentDictionary<Tuple<Type, string, string, string, string, IWebProxy>, ServiceClientBase> Clients = new ConcurrentDictionary<Tuple<Type, string, string, string, string, IWebProxy>, ServiceClientBase>();

		public RestWebServiceClientServiceJson(Uri uri, IWebProxy proxy) : base(uri, proxy)
		{
		}

		/// <summary>
		/// Drops the kept service clients, so that the next requests are made with new ones.
		/// </summary>
		public static void DisposeClients()
		{
			Clients.Clear();
		}

		protected override ILogger Logger => Log;

		/// <summary>The service client of this format for a base address.</summary>
		protected virtual ServiceClientBase CreateServiceClient(string baseUri) => new JsonServiceClient(baseUri);

		protected override async Task<TResponse> SendAsync<TResponse>(string method, IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
		{
			return await SendToAsync<TResponse>(method, requestDto.ToUrl(method), requestDto, cancellationToken, timeout).ConfigureAwait(false);
		}

		protected override TResponse Send<TResponse>(string method, IReturn<TResponse> requestDto, TimeSpan? timeout)
		{
			return SendToAsync<TResponse>(method, requestDto.ToUrl(method), requestDto, CancellationToken.None, timeout).GetAwaiter().GetResult();
		}

		protected override async Task<TResponse> UploadFile<TResponse>(object requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
		{
			return await SendToAsync<TResponse>(HttpMethods.Post, ((IReturn)requestDto).ToUrl(HttpMethods.Post), requestDto, cancellationToken, timeout).ConfigureAwait(false);
		}

		/// <summary>
		/// A call that outlasts the timeout ends with a WebException of status Timeout.
		/// </summary>
		private async Task<TResponse> SendToAsync<TResponse>(string method, string relativeUrl, object requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
		{
			var hasToken = !string.IsNullOrEmpty(Token);
			var key = Tuple.Create(GetType(), UriString, hasToken ? null : UserName, hasToken ? null : Password, Token, Proxy);
			var client = Clients.GetOrAdd(key, k =>
			{
				var newClient = CreateServiceClient(k.Item2);
				newClient.UserName = k.Item3;
				newClient.Password = k.Item4;
				newClient.AlwaysSendBasicAuthHeader = k.Item3 != null;
				newClient.Proxy = k.Item6;
				if (hasToken)
				{
					newClient.Headers[HttpRequestHeader.Authorization.ToString()] = "Bearer " + k.Item5;
				}
				return newClient;
			});
			using (var timeoutSource = new CancellationTokenSource(timeout ?? Timeout.InfiniteTimeSpan))
			using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token))
			{
				try
				{
					return await client.SendAsync<TResponse>(method, relativeUrl, requestDto, linkedSource.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException) when (timeoutSource.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
				{
					throw new WebException($"{method} {relativeUrl} timed out", WebExceptionStatus.Timeout);
				}
			}
		}
	}
}
