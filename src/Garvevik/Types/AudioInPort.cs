namespace Garvevik.Types
{
    /// <summary>
    /// Audio input of a capture. The values are the unit's; the client names none of them.
    /// </summary>
    public enum AudioInPort
    {
    }
}
