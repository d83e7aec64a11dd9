using System;
using System.Runtime.Serialization;

namespace SV2Client
{
	/// <summary>
	/// A serializable (now deprecated) class that contains the information about previously connected units.
	/// </summary>
	[DataContract]
	public class KnownUnit
	{
		/// <summary>
		/// Initializes an instance of the KnownUnit class.
		/// </summary>
		public KnownUnit()
		{
			// Strings start empty rather than null; both URI fields start null.
			urn = string.Empty;
			latestUrn = string.Empty;
			Uuid = string.Empty;
			LastKnownUri = null;
			LastKnownUnitUri = null;
			PhysicalAddress = string.Empty;
			Capabilities = UnitCapabilities.Unknown;
			LastKnownFriendlyName = string.Empty;
		}
		/// <summary>
		/// Initializes an instance of the KnownUnit and takes the below arguments.
		/// </summary>
		/// <param name="urn">The unit urn</param>
		/// <param name="uuid">The unit uuid</param>
		/// <param name="uri">The unit uri</param>
		/// <param name="physicalAddress">Physical address</param>
		/// <param name="capabilities">Capabilities of the unit</param>
		/// <param name="lastKnownFriendlyName">The last known friendly name for the unit</param>
		public KnownUnit(string urn,
				string uuid,
				UnitUri uri,
				String physicalAddress,
				UnitCapabilities capabilities,
				String lastKnownFriendlyName)
		{
			// Sets both Urn and LatestUrn so the old and new forms stay in step.
			UpdateURN(urn);
			Uuid = uuid;
			LastKnownUnitUri = uri;
			PhysicalAddress = physicalAddress;
			Capabilities = capabilities;
			LastKnownFriendlyName = lastKnownFriendlyName;
		}
		/// <summary>
		/// Unit type URN as a string
		/// </summary>
		/// <remarks>This property is obsoleted. Use <see cref="LatestUrn"/> instead.</remarks>
		[DataMember(Order = (int)Order.Urn)]
		[Obsolete("Use LatestUrn instead")]
		public string Urn
		{
			get { return urn; }
			set
			{
				// Only a changed value is passed on, so assigning the current value keeps the pair
				// as it is.
				if(urn != value)
					UpdateURN(value);
			}
		}

		/// <summary>
		/// Primary unit type URN as a string
		/// </summary>
		[DataMember(Order = (int)Order.LastestUrn)]
		public string LatestUrn
		{
			get { return latestUrn; }
			set
			{
				if(latestUrn != value)
					UpdateURN(value);
			}
		}

		/// <summary>
		/// Unit's UUID as a string
		/// </summary>
		[DataMember(Order = (int)Order.Uuid)]
		public String Uuid{ get; set;}

		/// <summary>
		/// Unit's last known location as a URI
		/// </summary>
		/// <remarks>This property is obsoleted. Use <see cref="LastKnownUnitUri"/> instead.</remarks>
		[DataMember(Order = (int)Order.LastKnownUri)]
		[Obsolete("This method has been deprecated. Use LastKnownUnitUri instead.",false)]
		public Uri LastKnownUri
		{
			get
			{
				// Always returns null, so only LastKnownUnitUri carries the address. The setter
				// fills LastKnownUnitUri from older saved data, and only if it is still unset.
				return null;
			}

			set
			{
				if(lastKnownUnitUri==null && value!=null)
				{
					lastKnownUnitUri = new UnitUri(value);
				}
			}
		}
		/// <summary>
		/// Unit's last known location as an <see cref="UnitUri"/>
		/// </summary>
		[DataMember(Order = (int)Order.LastKnownUnitUri, IsRequired = false)]
		public UnitUri LastKnownUnitUri
		{
			get
			{
				return lastKnownUnitUri;
			}

			set
			{
				if(this.lastKnownUnitUri != value)
				{
					// A deep copy is stored, so later changes to the caller's object do not reach
					// this record.
					lastKnownUnitUri = value.DeepClone();
				}
			}
		}

		/// <summary>
		/// Unit's physical address, also known as it MAC address
		/// </summary>
		[DataMember(Order = (int)Order.PhysicalAddress)]
		public string PhysicalAddress { get; set; }

		/// <summary>
		/// Capabilities of the unit
		/// </summary>
		[DataMember(Order = (int)Order.Capabilities)]
		public UnitCapabilities Capabilities { get; set; }

		/// <summary>
		/// The last known friendly name for the unit
		/// </summary>
		[DataMember(Order = (int)Order.LastKnownFriendlyName)]
		public string LastKnownFriendlyName { get; set; }

		/// <summary>
		/// SV2v1 and SV2 name the same unit type: Urn keeps the SV2v1 form and LatestUrn keeps the
		/// SV2 form. Any other value is stored unchanged in both.
		/// </summary>
		private void UpdateURN(string urnValue)
		{
			urn = urnValue;
			latestUrn = urnValue;

			if(urnValue == UnitURN.SV2v1)
				latestUrn = UnitURN.SV2;
			else if(urnValue == UnitURN.SV2)
				urn = UnitURN.SV2v1;
		}

		private string urn;
		private string latestUrn;
		private UnitUri lastKnownUnitUri;

		/// <summary>
		/// These values set the serialization order of the members; add new entries at the end and
		/// do not reorder them, or saved records will not read back correctly.
		/// </summary>
		private enum Order
		{
			Urn=0,
			LastestUrn,
			Uuid,
			LastKnownUri,
			LastKnownUnitUri,
			PhysicalAddress,
			Capabilities,
			LastKnownFriendlyName
		}
	}
}
