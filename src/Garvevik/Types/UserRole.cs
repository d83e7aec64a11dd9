namespace Garvevik.Types
{
    /// <summary>
    /// Role of a unit user account.
    /// </summary>
    public enum UserRole
    {
        Administrator
    }
}
