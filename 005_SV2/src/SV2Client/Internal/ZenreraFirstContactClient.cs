using System.Threading;
using System.Threading.Tasks;

namespace SV2Client.Internal
{
	/// <summary>
	/// Contact client for ZenreRaEn encoders: the unit answers when its device information can be
	/// read (through the controller, with its credentials, on port 8443); the uuid is its SSDP
	/// unique id.
	/// </summary>
	internal sealed class ZenreraFirstContactClient : IUnitFirstContactClient, IUnitContactClient
	{
		public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
		{
			var context = await UnitAccess.Instance.ZenreRaController.GetDeviceInfoAsync(string.Empty, uri, cancellationToken).ConfigureAwait(false);
			var uuid = context?.SsdpInfo?.Unique_id;
			return new UnitPresenceEntry(unitTypeUrn, !string.IsNullOrWhiteSpace(uuid), uri, uuid ?? string.Empty);
		}
	}
}
