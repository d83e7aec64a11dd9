namespace Garvevik.Types
{
    /// <summary>
    /// Source routed to the encoder's HDMI output. The values are the unit's; the client names
    /// none of them.
    /// </summary>
    public enum HdmiSignalPath
    {
    }
}
