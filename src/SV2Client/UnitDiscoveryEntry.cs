namespace SV2Client
{
	/// <summary>
	/// Class which represents a partial data returned for the Discover method
	/// </summary>
	public class UnitDiscoveryEntry
	{
		/// <summary>
		/// An uri in the form of UnitURN:UUID
		/// </summary>
		public readonly string UnitTypeUrn;
		/// <summary>
		/// The device uuid
		/// </summary>
		public readonly string Uuid;
		/// <summary>
		/// The device location uri
		/// </summary>
		public readonly UnitUri Uri;

		/// <summary>
		/// Constructs a instance of the class
		/// </summary>
		public UnitDiscoveryEntry(string unitTypeUrn, string uuid, UnitUri uri)
		{
			// Values are stored as given, with no null or format checks, so the entry holds
			// exactly what the caller passed.
			UnitTypeUrn = unitTypeUrn;
			Uuid = uuid;
			Uri = uri;
		}
	}
}
