/*
 * Fetches a Garvevik unit's context through the REST client it was given. Each request carries the
 * marks copied from the General section of the previous answer. The marks live in one
 * ContextRequest field: SaveContextRetrieverMarks returns it and LoadContextRetrieverMarks
 * replaces it, so a caller can move them to another instance.
 */
using System.Threading;
using System.Threading.Tasks;
using Garvevik.WebServiceModel;

namespace SV2Client.Internal
{
	/// <summary>
	/// Context retriever for Garvevik units: the protobuf GET of /api/context with the marks of the
	/// last context read.
	/// </summary>
	internal sealed class GarvevikContextRetriever : IContextRetriever
	{
		private readonly string uuid;
		private readonly IRestWebServiceClient client;
		/// <summary>
		/// Starts as a fresh request with no marks set, so the first call asks relative to nothing.
		/// </summary>
		private ContextRequest contextRequest = new ContextRequest();

		public GarvevikContextRetriever(string uuid, IRestWebServiceClient client)
		{
			this.uuid = uuid;
			this.client = client;
		}

		public async Task<object> RetrieveNewContextAsync(CancellationToken cancelToken)
		{
			var response = await client.GetAsync(contextRequest, cancelToken, null, harnessRequest: false).ConfigureAwait(false);
			// Checked after the await, so a cancellation that arrives alongside a completed
			// response still throws and leaves the marks unchanged.
			cancelToken.ThrowIfCancellationRequested();
			var general = response?.ContextData?.General;
			// An answer without a General section keeps the old marks, so the next request repeats
			// the last one.
			if (general != null)
			{
				// A new object is built instead of editing the old one, so marks returned earlier
				// by SaveContextRetrieverMarks keep their values.
				contextRequest = new ContextRequest
				{
					InfoMark = general.InfoMark,
					SettingsMark = general.SettingsMark,
					StatisticsMark = general.StatisticsMark,
					BootMark = general.BootMark,
					GeneralMark = general.GeneralMark
				};
			}
			Log.DebugFormat("{0}{1}[Monitoring-internal]{1}{2}{1}Response", Log.GetCallSite(), Log.Separator, uuid);
			return response?.ContextData;
		}

		public object SaveContextRetrieverMarks()
		{
			return contextRequest;
		}

		public void LoadContextRetrieverMarks(object marks)
		{
			// Null, or marks of another type such as another retriever's, are ignored and the
			// current marks stay.
			if (marks is ContextRequest request)
			{
				contextRequest = request;
			}
		}

		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(GarvevikContextRetriever));
	}
}
