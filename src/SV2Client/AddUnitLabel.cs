namespace SV2Client
{
	/// <summary>
	/// Where a unit being added comes from.
	/// </summary>
	internal enum AddUnitLabel
	{
		FromDiscovery,
		FromAddUnit,
		FromRestore,
		BackFromExcluded
	}
}
