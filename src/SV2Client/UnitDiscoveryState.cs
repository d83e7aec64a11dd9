namespace SV2Client
{
	/// <summary>
	/// The outcome of adding a unit by address.
	/// </summary>
	public enum UnitDiscoveryState
	{
		NoUnitFound,
		FoundValidUnit,
		FoundIncompatibleUnit
	}
}
