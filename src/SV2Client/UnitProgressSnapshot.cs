namespace SV2Client
{
	/// <summary>
	/// Represents a snapshot of a unit including its <see cref="UnitSnapshotProgressType">ProgressType</see>
	/// </summary>
	public class UnitProgressSnapshot
	{
		/// <summary>
		/// The unit snapshot
		/// </summary>
		public readonly UnitSnapshot Snapshot;
		/// <summary>
		/// The type of unit snapshot
		/// </summary>
		public readonly UnitSnapshotProgressType ProgressType;

		/// <summary>
		/// Only this library can create snapshots, and the read-only fields keep an instance
		/// unchanged after construction.
		/// </summary>
		internal UnitProgressSnapshot(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
		{
			Snapshot = snapshot;
			ProgressType = progressType;
		}
	}
}
