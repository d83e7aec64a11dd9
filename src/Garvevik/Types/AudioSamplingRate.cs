namespace Garvevik.Types
{
    /// <summary>
    /// Audio sampling rate. The values are the unit's; the client names none of them.
    /// </summary>
    public enum AudioSamplingRate
    {
    }
}
