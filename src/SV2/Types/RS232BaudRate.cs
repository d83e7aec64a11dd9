namespace SV2.Types
{
    /// <summary>
    /// RS232 baud rate.
    /// </summary>
    public enum RS232BaudRate
    {
        Baud115200 = 115200
    }
}
