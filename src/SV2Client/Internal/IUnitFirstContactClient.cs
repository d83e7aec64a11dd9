namespace SV2Client.Internal
{
	/// <summary>
	/// The contact made with a unit not yet known (added by address or found by a range scan).
	/// </summary>
	internal interface IUnitFirstContactClient : IUnitContactClient
	{
	}
}
