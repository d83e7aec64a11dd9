namespace Garvevik.Types
{
    /// <summary>
    /// Divider applied to the capture frame rate. The values are the unit's; the client names none
    /// of them.
    /// </summary>
    public enum CaptureFpsDivider
    {
    }
}
