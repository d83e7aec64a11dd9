using System.Threading;
using System.Threading.Tasks;

namespace SV2Client.Internal
{
	/// <summary>
	/// Contact client for ZenreRaEn encoders: the unit answers when its device information can be
	/// read (through the controller, with its credentials, over https on port 8443, whatever scheme
	/// the caller hands in); the uuid is its SSDP unique id, and the presence entry carries the
	/// https address.
	/// </summary>
	internal sealed class ZenreraFirstContactClient : IUnitFirstContactClient, IUnitContactClient
	{
		public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
		{
			var secureUri = uri.WithScheme("https");
			var context = await UnitAccess.Instance.ZenreRaController.GetDeviceInfoAsync(string.Empty, secureUri, cancellationToken).ConfigureAwait(false);
			var uuid = context?.SsdpInfo?.Unique_id;
			return new UnitPresenceEntry(unitTypeUrn, !string.IsNullOrWhiteSpace(uuid), secureUri, uuid ?? string.Empty);
		}
	}
}
