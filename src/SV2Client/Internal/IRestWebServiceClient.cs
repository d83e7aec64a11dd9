/*
 * Declares REST calls to a unit by HTTP verb, in blocking and cancellable async forms. Each call
 * takes a request DTO whose IReturn type fixes the response type. Credentials and proxy are
 * properties that are set before calling.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;

namespace SV2Client.Internal
{
	/// <summary>
	/// A unit's REST service, signed in with UserName and Password (or Token once given). The timeout
	/// bounds one call.
	/// </summary>
	internal interface IRestWebServiceClient
	{
		string UserName { get; set; }
		string Password { get; set; }
		/// <summary>
		/// In the JSON client, a non-empty token is sent as a Bearer header, and user name and
		/// password are left out of both the request and the client cache key.
		/// </summary>
		string Token { get; set; }
		IWebProxy Proxy { get; set; }

		/// <summary>
		/// The blocking forms take no cancellation token; only the timeout bounds them.
		/// </summary>
		TResponse Get<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);
		TResponse Put<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);
		TResponse Post<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);
		TResponse Patch<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);
		TResponse Delete<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);

		/// <summary>
		/// The timeout defaults to null. In the JSON client, null means no limit, and an expiry
		/// surfaces as a WebException with status Timeout, while the caller's own cancellation
		/// stays an OperationCanceledException.
		/// </summary>
		Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true);
		Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true);
		Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true);
		Task<TResponse> PatchAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true);
		Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true);
		/// <summary>
		/// Takes a plain object, so only the type argument fixes the response type; the JSON client
		/// casts the DTO to IReturn to build the POST url.
		/// </summary>
		Task<TResponse> PostFileAsync<TResponse>(object requestDto, CancellationToken cancellationToken, TimeSpan? timeout);
	}
}
