using System;

namespace SV2Client
{
	/// <summary>
	/// A unit in the form of a data transfer object
	/// </summary>
	public class UnitSnapshot
	{
		/// <summary>
		/// The unit type URN
		/// </summary>
		public readonly String Urn;
		/// <summary>
		/// The unit UUID
		/// </summary>
		public readonly String Uuid;
		/// <summary>
		/// Whether or not the unit is present, or offline
		/// </summary>
		public readonly Boolean IsPresent;
		/// <summary>
		/// The unit location information
		/// </summary>
		[Obsolete("Use instead the UnitUri field")]
		public readonly Uri Uri;

		/// <summary>
		/// The unit UrnAddress location information
		/// </summary>
		public readonly UnitUri UnitUri;

		/// <summary>
		/// Whether or not the unit is reached via an IPv6 Address
		/// </summary>
		public readonly bool IsReachedViaIPv6;
		/// <summary>
		/// The last known level the control client believes this unit should communicate at
		/// </summary>
		public readonly UnitResponsiveness Responsiveness;
		/// <summary>
		/// Privileges assigned to the control client
		/// </summary>
		public readonly UserPrivileges UserPrivileges;
		/// <summary>
		/// Capabilities of this unit
		/// </summary>
		public readonly UnitCapabilities Capabilities;
		/// <summary>
		/// Context information about this unit
		/// </summary>
		public readonly Object Context;
		/// <summary>
		/// Default settings for this unit
		/// </summary>
		public readonly Object DefaultSettings;
		/// <summary>
		/// This unit's Physical Address or Mac Address
		/// </summary>
		public readonly String PhysicalAddress;
		/// <summary>
		/// The last known friendly name for this unit
		/// </summary>
		public readonly string LastKnownFriendlyName;

		/// <summary>
		/// uri must not be null, because its Primary value and IPv6 lookup are read right away.
		/// </summary>
		internal UnitSnapshot(String urn,
			String uuid,
			Boolean isPresent,
			UnitUri uri,
			UnitResponsiveness responsiveness,
			UserPrivileges privileges,
			UnitCapabilities capabilities,
			Object context,
			Object defaultSettings,
			String physicalAddress,
			String lastKnownFriendlyName)
		{
			Urn = urn;
			Uuid = uuid;
			IsPresent = isPresent;
			// The obsolete Uri field copies UnitUri.Primary, so older callers see the same address
			// as newer ones.
			Uri = uri.Primary;
			UnitUri = uri;
			Responsiveness = responsiveness;
			UserPrivileges = privileges;
			Capabilities = capabilities;
			Context = context;
			DefaultSettings = defaultSettings;
			PhysicalAddress = physicalAddress;
			LastKnownFriendlyName = lastKnownFriendlyName;

			// Worked out once here; later changes to the UnitUri object do not update this flag.
			IsReachedViaIPv6 = uri.TryResolveIPv6()!=null;
		}
		/// <summary>
		/// Returns the concatenation of the Urn, Uuid and Uri.
		/// </summary>
		/// <returns>The string representing this object.</returns>
		public override string ToString()
		{
			// Only the primary address is included, so two snapshots that differ only in other
			// addresses give the same text.
			return $"{Urn}:{Uuid}:{UnitUri.Primary}";
		}
	}
}
