namespace SV2.Types
{
    /// <summary>
    /// Permissions of a user account.
    /// </summary>
    public enum UserPermissions
    {
    }
}
