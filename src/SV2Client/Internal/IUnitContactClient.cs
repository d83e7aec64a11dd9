using System.Threading;
using System.Threading.Tasks;

namespace SV2Client.Internal
{
	/// <summary>
	/// Checks that a unit of a type answers at an address, and tells its uuid.
	/// </summary>
	internal interface IUnitContactClient
	{
		Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken);
	}
}
