namespace SV2.Types
{
    /// <summary>
    /// RS232 stop bits.
    /// </summary>
    public enum RS232StopBits
    {
        Use1 = 1
    }
}
