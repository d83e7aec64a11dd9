namespace SV2.Types
{
    /// <summary>
    /// RS232 parity check.
    /// </summary>
    public enum RS232ParityCheck
    {
        UseNone = 0
    }
}
