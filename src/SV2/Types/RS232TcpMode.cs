namespace SV2.Types
{
    /// <summary>
    /// Role of the unit on the TCP link of an RS232 conduit.
    /// </summary>
    public enum RS232TcpMode
    {
        Client = 0
    }
}
