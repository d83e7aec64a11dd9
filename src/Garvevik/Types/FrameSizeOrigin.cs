namespace Garvevik.Types
{
    /// <summary>
    /// Where the encoded frame size comes from. The values are the unit's; the client names none
    /// of them.
    /// </summary>
    public enum FrameSizeOrigin
    {
    }
}
