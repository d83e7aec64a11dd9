using Zenrera.WebServiceModel;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SV2Client.Internal
{
    /// <summary>
    /// Context retriever for ZenreRaEn encoders. It fetches device info through the singleton's
    /// controller.
    /// </summary>
    internal sealed class ZenreraEncContextRetriever : IContextRetriever
    {
        private readonly string uuid;
        private readonly UnitUri uri;
        private readonly ContextRequest contextRequest = new ();

        public ZenreraEncContextRetriever(string uuid, UnitUri uri)
        {
            this.uuid = uuid;
            this.uri = uri;
        }

        public async Task<object> RetrieveNewContextAsync(CancellationToken cancelToken)
        {
            var response = await UnitAccess.Instance.ZenreRaController.GetDeviceInfoAsync(uuid, uri, cancelToken).ConfigureAwait(continueOnCapturedContext: false);
            // Checked after the call returns, so a response arriving after cancellation becomes an
            // exception instead of a context.
            cancelToken.ThrowIfCancellationRequested();
            if (response != null)
            {
                Log.DebugFormat("{0}{1}[Monitoring-internal]{1}{2}{1}Response", Log.GetCallSite(),
                    Log.Separator, uuid);
                return response;
            }
            // A null response is returned as null without logging.
            return null;
        }

        /// <summary>
        /// SV2Statistics request should be unique each time (so that near identical responses can be detected)
        /// Bump a variable in the returned context so that we know it is unique (since we're storing the context, not just the hash)
        /// </summary>
        public object SaveContextRetrieverMarks()
        {
            // The field itself is not changed here. Example: with mark 4 this returns 5, and the
            // field becomes 5 only after that object is passed to LoadContextRetrieverMarks.
            return new ContextRequest() { StatisticsMark = contextRequest.StatisticsMark + 1 };
        }

        public void LoadContextRetrieverMarks(object contextRequestObject)
        {
            // Null or any other type is ignored, leaving the current mark unchanged.
            var context = contextRequestObject as ContextRequest;
            if (context != null)
            {
                this.contextRequest.StatisticsMark = context.StatisticsMark;
            }
        }

        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ZenreraEncContextRetriever));

    }
}
