namespace SV2Client
{
	/// <summary>
	/// What the library's user may do on a unit, as the unit told it.
	/// </summary>
	public abstract class UserPrivileges
	{
		public bool IsAdmin { get; protected internal set; }

		public bool CanDoBasicEdit { get; protected internal set; }

		public bool CanReboot { get; protected internal set; }

		public override bool Equals(object obj)
		{
			return obj is UserPrivileges other && GetType() == other.GetType()
				&& IsAdmin == other.IsAdmin && CanDoBasicEdit == other.CanDoBasicEdit && CanReboot == other.CanReboot;
		}

		public override int GetHashCode()
		{
			return (IsAdmin ? 1 : 0) | (CanDoBasicEdit ? 2 : 0) | (CanReboot ? 4 : 0);
		}

		public override string ToString()
		{
			return $"Admin {IsAdmin} BasicEdit {CanDoBasicEdit} Reboot {CanReboot} ";
		}
	}
}
