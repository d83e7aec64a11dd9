using System.Threading;
using System.Threading.Tasks;

namespace SV2Client.Internal
{
	/// <summary>
	/// Reads a unit's context. The marks of the last context read go with the next request, so the
	/// unit sends only what changed; they can be saved and loaded back.
	/// </summary>
	internal interface IContextRetriever
	{
		Task<object> RetrieveNewContextAsync(CancellationToken cancelToken);
		object SaveContextRetrieverMarks();
		void LoadContextRetrieverMarks(object marks);
	}
}
