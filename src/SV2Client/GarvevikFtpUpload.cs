/*
 * Wraps one upload session on the controller from UnitAccess.Instance. StartAsync begins an upload
 * for the stored uuid and unit URI, and keeps the returned session key only when the whole result
 * collection succeeded. Dispose or DisposeAsync later ends that session with the same uuid, URI
 * and key.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garvevik.Types;

namespace SV2Client
{
	public class GarvevikFtpUpload : IDisposable
	{
		private string uuid;
		private UnitUri currentUri;
		private string sessionKey;

		public GarvevikFtpUpload(string uuid, UnitUri uri)
		{
			this.uuid = uuid;
			this.currentUri = uri;
		}

		public string SessionKey => sessionKey;

		public async Task<Tuple<ResultCollection, string>> StartAsync(CancellationToken cancelToken)
		{
			var controller = UnitAccess.Instance.GarvevikController;
			var result = await controller.BeginFileUploadAsync(this.uuid, this.currentUri, CancellationToken.None).ConfigureAwait(false);
			if (result.Item1.IsCompleteSuccess())
			{
				this.sessionKey = result.Item2;
			}
			return result;
		}
		public void Dispose()
		{
			this.DisposeAsync(CancellationToken.None).Wait();
		}

		public async Task DisposeAsync(CancellationToken cancelToken)
		{
			var controller = UnitAccess.Instance.GarvevikController;
			// With no key kept, because StartAsync was never called or did not fully succeed, no
			// end call is made.
			if (!string.IsNullOrEmpty(this.uuid) && !string.IsNullOrEmpty(this.SessionKey))
			{
				await controller.EndFileUploadAsync(this.uuid, this.currentUri, this.SessionKey, CancellationToken.None).ConfigureAwait(false);
			}
		}
	}
}
