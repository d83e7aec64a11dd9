using System.Threading;
using System.Threading.Tasks;
using SV2.Types;

namespace SV2Client
{
	/// <summary>
	/// A controller whose units can be rebooted.
	/// </summary>
	public interface IRebootable
	{
		Task<Result> RebootAsync(string uuid, UnitUri uri, CancellationToken cancelToken);
	}
}
