/*
 * Holds a snapshot of a unit's monitoring state: its UUID, its address, a nullable presence flag,
 * a nullable responsiveness and an untyped caller context object. All values are set once by the
 * constructor, since every setter is private.
 */
namespace SV2Client.Internal
{
	internal class MonitoringProgressInfo
	{
		#region Constructors

		public MonitoringProgressInfo(string uuid, bool? isPresent, UnitUri uri, UnitResponsiveness? responsiveness, object context)
	    {
		    Uuid = uuid;
		    IsPresentOnNetwork = isPresent;
		    Uri = uri;
		    Responsiveness = responsiveness;
		    Context = context;
	    }

		#endregion

		#region Properties

		public string Uuid
		{
			get; 
			private set;
		}

		public bool? IsPresentOnNetwork
		{
			get;
			private set;
		}

		public UnitUri Uri
		{
			get;
			private set;
		}

		public UnitResponsiveness? Responsiveness
		{
			get;
			private set;
		}

		public object Context
		{
			get;
			private set;
		}

		#endregion
	}
}
