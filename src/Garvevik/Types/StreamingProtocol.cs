namespace Garvevik.Types
{
    /// <summary>
    /// Protocol of a decode stream. The values are the unit's; the client names none of them.
    /// </summary>
    public enum StreamingProtocol
    {
    }
}
