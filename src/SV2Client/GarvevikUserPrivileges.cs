namespace SV2Client
{
	/// <summary>
	/// Privileges on a Garvevik unit: everything for its administrator, nothing otherwise.
	/// </summary>
	public sealed class GarvevikUserPrivileges : UserPrivileges
	{
		internal GarvevikUserPrivileges(bool isAdmin)
		{
			IsAdmin = isAdmin;
			CanDoBasicEdit = isAdmin;
			CanReboot = isAdmin;
		}
	}
}
