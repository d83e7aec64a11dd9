namespace SV2Client
{
	/// <summary>
	/// What a unit can do; Unknown until its context tells.
	/// </summary>
	public enum UnitCapabilities
	{
		Unknown,
		CanDecode,
		CanEncode
	}
}
