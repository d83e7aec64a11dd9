using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SV2Client
{
	/// <summary>
	/// Filters that keep units out of monitoring: by uuid, by IPv4 address and by IPv4 range
	/// ("first-last/bits"). Restoring a filter brings its units back.
	/// </summary>
	public interface IExcludedUnits
	{
		string[] ExcludedUuids { get; }
		string[] ExcludedAddresses { get; }
		string[] ExcludedRanges { get; }
		Task ExcludeUuidsAsync(IEnumerable<string> uuids, CancellationToken cancelToken);
		Task ExcludeUuidAsync(string uuid, CancellationToken cancelToken);
		Task<bool> RestoreUuidAsync(string uuid, CancellationToken cancelToken);
		Task ExcludeIpAddressesAsync(IEnumerable<string> addresses, CancellationToken cancelToken);
		Task ExcludeIpAddressAsync(string address, CancellationToken cancelToken);
		Task<bool> RestoreIpAddressAsync(string address, CancellationToken cancelToken);
		Task ExcludeIpAddressRangesAsync(IEnumerable<string> ranges, CancellationToken cancelToken);
		Task ExcludeIpAddressRangeAsync(string range, CancellationToken cancelToken);
		Task<bool> RestoreIpAddressRangeAsync(string range, CancellationToken cancelToken);
		Task RestoreAllAsync(CancellationToken cancelToken);
	}
}
