using System.Threading;
using System.Threading.Tasks;
using Autofac;
using SV2.Types.Decoder.ContextDetails;
using SV2.WebServiceModel.Decoder;

namespace SV2Client.Internal
{
	/// <summary>
	/// Context retriever for SV2 decoders: GET of the decoder's context with the mark map of the
	/// last context read, so the unit sends only the parts that are newer.
	/// </summary>
	internal sealed class SV2DecContextRetriever : IContextRetriever
	{
		private readonly string uuid;
		private readonly UnitUri uri;
		private MarkMap markMap = new MarkMap();

		public SV2DecContextRetriever(string uuid, UnitUri uri)
		{
			this.uuid = uuid;
			this.uri = uri;
		}

		public async Task<object> RetrieveNewContextAsync(CancellationToken cancelToken)
		{
			using (var scope = IoCContainer.Instance.BeginLifetimeScope())
			{
				var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.SV2Dec), new NamedParameter("uri", uri));
				var response = await client.GetAsync(new DecoderContextRequest { MarkMap = markMap }, cancelToken).ConfigureAwait(false);
				cancelToken.ThrowIfCancellationRequested();
				if (response?.Context?.MarkMap != null)
				{
					markMap = response.Context.MarkMap;
				}
				Log.DebugFormat("{0}{1}[Monitoring-internal]{1}{2}{1}Response", Log.GetCallSite(), Log.Separator, uuid);
				return response?.Context;
			}
		}

		public object SaveContextRetrieverMarks()
		{
			return markMap;
		}

		public void LoadContextRetrieverMarks(object marks)
		{
			if (marks is MarkMap map)
			{
				markMap = map;
			}
		}

		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(SV2DecContextRetriever));
	}
}
