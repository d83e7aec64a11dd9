namespace SV2.Types
{
    /// <summary>
    /// RS232 data bits.
    /// </summary>
    public enum RS232DataBits
    {
        Use8 = 8
    }
}
