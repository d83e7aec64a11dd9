namespace SV2.Types
{
    /// <summary>
    /// A process of the unit that logs.
    /// </summary>
    public enum DeviceProcess
    {
    }
}
