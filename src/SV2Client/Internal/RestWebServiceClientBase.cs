/*
 * Serves as an abstract REST client base. Each public verb call becomes a call on one of three
 * abstract transport members (Send, SendAsync or UploadFile), which derived classes supply along
 * with Logger, and the HTTP method is passed as an uppercase string. The base keeps the
 * scheme-and-server part of the address in UriString for log lines. HandleWebServiceException and
 * AwaitAndCatcheException let derived code log transport and service failures in one way.
 * RegisterValidator attaches ValidateRemoteCertificate to the static ServicePointManager callback,
 * so it takes part in certificate checks for every connection using that stack, and its fallback
 * flag is shared by all instances.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;

namespace SV2Client.Internal
{
	internal abstract class RestWebServiceClientBase : IRestWebServiceClient
	{
		#region Constructors

		public RestWebServiceClientBase(Uri uri, IWebProxy proxy)
		{
			UriString = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
			Proxy = proxy;
		}

		#endregion

		#region IRestWebServiceClient Members

		#region Properties

		public string UserName
		{
			get;
			set;
		}

		public virtual string Password
		{
			get;
			set;
		}

		public virtual string Token
		{
			get;
			set;
		}

		public virtual IWebProxy Proxy
		{
			get;
			set;
		}

		#endregion

		#region RestWebServiceClientBase methods

		public static void RegisterValidator()
		{
			// Adds the handler to a static, process-wide callback. Delegates are not deduplicated,
			// so each call subscribes ValidateRemoteCertificate once more.
			ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
		}

		/// <summary>
		/// The synchronous verbs differ only in the method string handed to Send, and a null
		/// timeout is passed through unchanged.
		/// </summary>
		public TResponse Put<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
		{
			return Send<TResponse>("PUT", requestDto, timeout);
		}

		public TResponse Post<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
		{
			return Send<TResponse>("POST", requestDto, timeout);
		}

		public TResponse Patch<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
		{
			return Send<TResponse>("PATCH", requestDto, timeout);
		}

		public TResponse Delete<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
		{
			return Send<TResponse>("DELETE", requestDto, timeout);
		}

		public TResponse Get<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
		{
			return Send<TResponse>("GET", requestDto, timeout);
		}

		public async Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true)
		{
			// The async verbs await SendAsync without resuming on the captured context, so callers
			// may continue on a thread-pool thread.
			return await SendAsync<TResponse>("PUT", requestDto, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false);
		}

		public async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true)
		{
			return await SendAsync<TResponse>("POST", requestDto, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false);
		}

		public async Task<TResponse> PatchAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true)
		{
			return await SendAsync<TResponse>("PATCH", requestDto, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false);
		}

		public async Task<TResponse> PostFileAsync<TResponse>(object requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
		{
			// File upload takes an untyped DTO and goes through UploadFile rather than SendAsync,
			// with no method string.
			return await UploadFile<TResponse>(requestDto, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false);
		}

		public async Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true)
		{
			return await SendAsync<TResponse>("DELETE", requestDto, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false);
		}

		public async Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null, bool harnessRequest = true)
		{
			return await SendAsync<TResponse>("GET", requestDto, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false);
		}

		#endregion

		#endregion

		#region Internals

		#region RestWebServiceClientBase methods

		/// <summary>
		/// Implementations receive one of "GET", "PUT", "POST", "PATCH" or "DELETE" from the
		/// wrappers above.
		/// </summary>
		protected abstract Task<TResponse> SendAsync<TResponse>(string method, IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

		protected abstract Task<TResponse> UploadFile<TResponse>(object requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

		protected abstract TResponse Send<TResponse>(string method, IReturn<TResponse> requestDto, TimeSpan? timeout);

		#endregion

		#region Overridables

		protected abstract ILogger Logger
		{
			get;
		}

		/// <summary>
		/// Starts empty but is replaced by the constructor; within this class it is used only in
		/// log text.
		/// </summary>
		protected string UriString
		{
			get;
			private set;
		} = string.Empty;

		#endregion

		#region Certificate Validation

		/// <summary>
		/// Accepts a certificate with no policy errors. For chain errors, it accepts a self-signed
		/// certificate (subject equals issuer) only if every chain status carries nothing but
		/// NotTimeValid or UntrustedRoot bits. For example, UntrustedRoot|NotTimeValid masks to 0
		/// and passes, while a status that adds RevocationStatusUnknown masks to non-zero and
		/// rejects. An empty ChainStatus array accepts.
		/// </summary>
		protected static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if(sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			if(remoteCertificateChainErrorsImplemented && sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
			{
				try
				{
					//
					// Signature of the self-signed certificates
					//
					if(chain?.ChainStatus != null)
					{
						var whitelistedStatusFlags = X509ChainStatusFlags.NotTimeValid;

						whitelistedStatusFlags |= X509ChainStatusFlags.UntrustedRoot;

						foreach(var chainStatus in chain.ChainStatus)
						{
							if(certificate.Subject == certificate.Issuer && (chainStatus.Status & ~whitelistedStatusFlags) == 0)
							{
								continue;
							}

							return false; // reject all other cases
						}

						return true;
					}
				}
				catch(NotImplementedException)
				{
					// Switches the static flag off for the rest of the process. From then on,
					// chain errors skip inspection and are accepted by the check below.
					remoteCertificateChainErrorsImplemented = false;
				}
			}

			// Reached when no chain verdict was returned, including when chain or its status list
			// is null. A name mismatch is accepted, and chain errors are accepted only once the
			// flag is off. Anything else, such as a missing certificate, is rejected.
			if(sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) || (!remoteCertificateChainErrorsImplemented && sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors)))
			{
				return (true);
			}

			return false;
		}

		/// <summary>
		/// Returns true when the subject, uppercased invariantly, contains the fixed name; a null
		/// certificate or subject yields false.
		/// </summary>
		private static bool ValidateCertificateSubject(X509Certificate certificate)
		{
			const string matroxName = @"MATROX";

			return certificate?.Subject?.ToUpperInvariant().Contains(matroxName) ?? false;
		}

		#endregion

		/// <summary>
		/// Logs a transport or service failure for the given operation and returns true in every
		/// case. Serialization errors, and exception types other than WebException and
		/// ServiceStack's WebServiceException, produce no log here.
		/// </summary>
		protected bool HandleWebServiceException(string operation, Exception ex)
		{
			var webException = ex as WebException;
			var serviceStackException = ex as WebServiceException;

			if(ex is SerializationException)
			{
				//
				// Not helpful to log
				//
			}
			else if(webException != null)
			{
				var httpWebResponse = webException.Response as HttpWebResponse;
				switch(webException.Status)
				{
					case WebExceptionStatus.ConnectFailure:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Connect failure");
						break;

					case WebExceptionStatus.NameResolutionFailure:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Name resolution failure");
						break;

					case WebExceptionStatus.Timeout:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Timeout");
						break;

					case WebExceptionStatus.RequestCanceled:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Request Canceled");
						break;

					case WebExceptionStatus.ProtocolError:
						// A protocol error with no HttpWebResponse attached logs nothing; status
						// codes other than 401 log the response object itself.
						if(httpWebResponse != null)
						{
							switch(httpWebResponse.StatusCode)
							{
								case HttpStatusCode.Unauthorized:
									Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Protocol error: Access denied (HTTP status 401)");
									break;

								default:
									Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, httpWebResponse);
									break;
							} 
						}
						break;

					default:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, webException.Status);
						break;
				}
			}
			else if(serviceStackException != null)
			{
				switch(serviceStackException.StatusCode)
				{
					//
					// Catch the authentication error first, there are better error messages available for other codes
					//
					case 401:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Access denied (HTTP status 401)");
						break;

					case 503:
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, "Service unavailable (HTTP status 503)");
						break;

					default:
						// Other codes log the status code and description, for example "404 (Not
						// Found)".
						Logger.WarnFormat("{0}{1}HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, UriString, $"{serviceStackException.StatusCode} ({serviceStackException.StatusDescription})");
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// Will swallow all exception
		/// </summary>
		protected async Task AwaitAndCatcheException(string method, Task taskToWrap)
		{
			// Every exception, including cancellation, ends here, and the returned task completes
			// normally.
			try
			{
				await taskToWrap.ConfigureAwait(continueOnCapturedContext: false);
			}
			catch(Exception ex)
			{
				HandleWebServiceException(method, ex);

				// Types outside WebException and WebServiceException get a generic warning, so a
				// SerializationException is logged here even though the handler stays silent on
				// it.
				if((ex as WebException == null) && (ex as WebServiceException == null))
				{
					Logger.Warn(ex, "AwaitAndCatcheException");
				}
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Static, so it is shared by every instance and thread. Once a NotImplementedException
		/// sets it to false, it is never reset.
		/// </summary>
		private static bool remoteCertificateChainErrorsImplemented = true;

		#endregion
	}
}
