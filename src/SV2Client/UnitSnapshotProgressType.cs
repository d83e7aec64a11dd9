namespace SV2Client
{
	/// <summary>
	/// What a progress snapshot reports about its unit.
	/// </summary>
	public enum UnitSnapshotProgressType
	{
		UnitAdded,
		UnitChanged,
		UnitRemoved,
		UnitSettingsApplied,
		UnitUserTableChanged
	}
}
