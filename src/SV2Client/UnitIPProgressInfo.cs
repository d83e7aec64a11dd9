namespace SV2Client
{
	/// <summary>
	/// Progress of an address-range scan.
	/// </summary>
	public class UnitIPProgressInfo
	{
		/// <summary>Addresses in the range.</summary>
		public int IPCountToScan { get; set; }

		/// <summary>Contacts finished where no unit answered.</summary>
		public int IPCountScanned { get; set; }

		/// <summary>The address being contacted, or the one just answered.</summary>
		public string ScanningIp { get; set; }
	}
}
