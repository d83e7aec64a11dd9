namespace Garvevik.Types
{
    /// <summary>
    /// Time zone of a unit. The values are the unit's; the client names none of them.
    /// </summary>
    public enum DeviceTimeZone
    {
    }
}
