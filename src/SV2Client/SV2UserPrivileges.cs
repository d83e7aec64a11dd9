namespace SV2Client
{
	/// <summary>
	/// Privileges on an SV2 unit: those of the user it signed in (authorized), or none when it
	/// refused the sign-in.
	/// </summary>
	public sealed class SV2UserPrivileges : UserPrivileges
	{
		internal SV2UserPrivileges()
		{
		}

		internal SV2UserPrivileges(SV2.Types.User user)
		{
			IsAuthorized = true;
			IsAdmin = user.IsAdmin;
			CanDoBasicEdit = user.IsAdmin || (user.Permissions?.Count ?? 0) > 0;
			CanReboot = user.IsAdmin;
		}

		/// <summary>The unit accepted the credentials.</summary>
		public bool IsAuthorized { get; }

		public override bool Equals(object obj)
		{
			return base.Equals(obj) && IsAuthorized == ((SV2UserPrivileges)obj).IsAuthorized;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() | (IsAuthorized ? 8 : 0);
		}

		public override string ToString()
		{
			return base.ToString() + $"Authorized {IsAuthorized}";
		}
	}
}
