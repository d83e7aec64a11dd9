namespace SV2.Types
{
    /// <summary>
    /// RS232 flow control.
    /// </summary>
    public enum RS232FlowControl
    {
        UseNone = 0
    }
}
