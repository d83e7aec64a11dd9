namespace Utilities.Device.Core
{
    /// <summary>
    /// Whether DeviceHelper.ExecuteProcess waits for the process to end.
    /// </summary>
    public enum ProcessStartType
    {
        Wait,
        NoWait
    }
}
