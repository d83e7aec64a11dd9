namespace Garvevik.Types
{
    /// <summary>
    /// Encoded audio bit rate. The values are the unit's; the client names none of them.
    /// </summary>
    public enum AudioBitrate
    {
    }
}
