/*
 * Holds the result of a first-contact probe: the type URN that was asked for, whether the unit
 * reported itself present, its address and its product UUID. When ContactUnitAsync gives up,
 * PresentOnNetwork is false and Uuid is empty.
 */
namespace SV2Client.Internal
{
	internal class UnitPresenceEntry
	{
		#region Constructor

		public UnitPresenceEntry(string unitTypeUrn, bool presentOnNetwork, UnitUri uri, string uuid)
		{
			UnitTypeUrn = unitTypeUrn;
			PresentOnNetwork = presentOnNetwork;
			Uri = uri;
			Uuid = uuid;
		}

		#endregion

		#region Properties

		public string UnitTypeUrn
		{
			get;
			private set;
		}

		public bool PresentOnNetwork
		{
			get;
			private set;
		}

		public UnitUri Uri
		{
			get;
			private set;
		}

		public string Uuid
		{
			get;
			private set;
		}

		#endregion
	}
}
