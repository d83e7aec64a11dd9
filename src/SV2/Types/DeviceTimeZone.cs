namespace SV2.Types
{
    /// <summary>
    /// Time zone of the device.
    /// </summary>
    public enum DeviceTimeZone
    {
        America_Toronto = 0
    }
}
