/*
 * Fetches an SV2 encoder's context. On each call it resolves a REST client for the SV2 URN and the
 * stored address from the IoC container, and sends the marks copied from the General section of
 * the previous answer. The marks sit in one ContextRequest field that Save returns and Load
 * replaces, so a caller can carry them over to another instance.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using SV2.WebServiceModel;

namespace SV2Client.Internal
{
	/// <summary>
	/// Context retriever for SV2 encoders: GET of the unit's ContextRequest with the marks of the
	/// last context read, so the unit leaves out the sections that have not changed since.
	/// </summary>
	internal sealed class SV2ContextRetriever : IContextRetriever
	{
		private readonly string uuid;
		private readonly UnitUri uri;
		private ContextRequest contextRequest = new ContextRequest();

		public SV2ContextRetriever(string uuid, UnitUri uri)
		{
			this.uuid = uuid;
			this.uri = uri;
		}

		public async Task<object> RetrieveNewContextAsync(CancellationToken cancelToken)
		{
			// A lifetime scope per call, disposed when the call ends, so the resolved client
			// serves only this request.
			using (var scope = IoCContainer.Instance.BeginLifetimeScope())
			{
				var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.SV2), new NamedParameter("uri", uri));
				// Uses the interface defaults, a null timeout and harnessRequest true, and sets no
				// credentials on the client.
				var response = await client.GetAsync(contextRequest, cancelToken).ConfigureAwait(false);
				cancelToken.ThrowIfCancellationRequested();
				var general = response?.Context?.General;
				if (general != null)
				{
					// This model's request also carries DynamicSettingsMark and LogMark. A new
					// object is built so that marks saved earlier stay unchanged.
					contextRequest = new ContextRequest
					{
						BootMark = general.BootMark,
						InfoMark = general.InfoMark,
						SettingsMark = general.SettingsMark,
						DynamicSettingsMark = general.DynamicSettingsMark,
						StatisticsMark = general.StatisticsMark,
						LogMark = general.LogMark
					};
				}
				Log.DebugFormat("{0}{1}[Monitoring-internal]{1}{2}{1}Response", Log.GetCallSite(), Log.Separator, uuid);
				return response?.Context;
			}
		}

		public object SaveContextRetrieverMarks()
		{
			return contextRequest;
		}

		public void LoadContextRetrieverMarks(object marks)
		{
			// Null or marks of any other type are ignored, and the current marks stay.
			if (marks is ContextRequest request)
			{
				contextRequest = request;
			}
		}

		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(SV2ContextRetriever));
	}
}
