using System.Collections.Generic;

namespace SV2Client
{
	/// <summary>
	/// The unit type URNs: the SSDP search target of each unit family, and the key that selects its
	/// clients and controller.
	/// </summary>
	public static class UnitURN
	{
		public const string SV2 = "urn:schemas-upnp-org:device:SV2-UpnpDevice:2";
		/// <summary>The earlier URN of the SV2 encoder, still found in known-unit lists.</summary>
		public const string SV2v1 = "urn:schemas-upnp-org:device:SV2-UpnpDevice:1";
		public const string SV2Dec = "urn:schemas-upnp-org:device:SV2Dec-UpnpDevice:1";
		public const string Garvevik1 = "urn:schemas-upnp-org:device:Garvevik-UpnpDevice:1";
		public const string ZenreRaEn = "urn:schemas-upnp-org:device:ZenreRaEn-UpnpDevice:1";

		/// <summary>The URNs discovered, scanned and monitored (a new list each time).</summary>
		public static List<string> SupportedURNs => new List<string> { SV2, SV2Dec, Garvevik1, ZenreRaEn };
	}
}
