namespace SV2Client
{
	/// <summary>
	/// How quickly a present unit answers the monitor.
	/// </summary>
	public enum UnitResponsiveness
	{
		Unknown,
		Responsive,
		SlowToRespond
	}
}
