using System;
using System.Linq;
using System.Text;

namespace SV2Client.Shared
{
	/// <summary>
	/// The SSDP search request and response, as SSDPCasterLite sends and reads them: the request is
	/// an M-SEARCH for one URN; a unit answers "HTTP/1.1 200 OK" with LOCATION (its address) and
	/// USN "uuid:&lt;uuid&gt;::&lt;urn&gt;".
	/// </summary>
	internal static class SsdpUtils
	{
		public const int MulticastPort = 1900;
		public const int UnicastPort = 11900;
		public const string MulticastAddress = "239.255.255.250";

		/// <summary>
		/// An M-SEARCH for the URN: multicast (to the SSDP group, with MX) or unicast (to the host on
		/// the unicast port, without MX).
		/// </summary>
		public static byte[] CreateSsdpRequest(string host, string urn, bool multicast)
		{
			var lines = multicast
				? new[] { "M-SEARCH * HTTP/1.1", $"HOST: {MulticastAddress}:{MulticastPort}", "MAN: \"ssdp:discover\"", "MX: 5", $"ST: {urn}" }
				: new[] { "M-SEARCH * HTTP/1.1", $"HOST: {host}:{UnicastPort}", "MAN: \"ssdp:discover\"", $"ST: {urn}" };
			return Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n\r\n");
		}

		/// <summary>
		/// The unit of an answer for the URN; null when the answer is not a 200 OK for it with a
		/// LOCATION and a uuid.
		/// </summary>
		public static UnitDiscoveryEntry ParseSsdpResponse(string urn, byte[] response)
		{
			var lines = Encoding.UTF8.GetString(response).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length == 0 || !lines[0].Contains("200 OK"))
			{
				return null;
			}
			string HeaderValue(string name) => lines.Skip(1).Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
				.Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();
			var location = HeaderValue("LOCATION");
			var usn = HeaderValue("USN");
			if (string.IsNullOrEmpty(location) || usn == null || !usn.Contains(urn) || !Uri.TryCreate(location, UriKind.Absolute, out var uri))
			{
				return null;
			}
			var udn = usn.StartsWith("uuid:", StringComparison.OrdinalIgnoreCase) ? usn.Substring(5) : usn;
			var uuid = udn.Split(':')[0];
			return string.IsNullOrEmpty(uuid) ? null : new UnitDiscoveryEntry(urn, uuid, new UnitUri(uri));
		}
	}
}
