namespace SV2.Types
{
    /// <summary>
    /// Permissions of a user account.
    /// </summary>
    public enum UserPermissions
    {
        /// <summary>May apply changes (the encoder's REST service asks it of each change).</summary>
        CanApply,
    }
}
