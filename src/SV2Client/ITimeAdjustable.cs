using System.Threading;
using System.Threading.Tasks;
using SV2.Types;

namespace SV2Client
{
	/// <summary>
	/// A controller whose units' clocks can be set.
	/// </summary>
	public interface ITimeAdjustable
	{
		Task<Result> SetTimeAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancellationToken);
	}
}
