namespace SV2.Types
{
    /// <summary>
    /// What the RS232 port is used for.
    /// </summary>
    public enum RS232Mode
    {
        Conduit = 0,
        Tcp = 1
    }
}
