namespace SV2.Types
{
    /// <summary>
    /// Kind of an audio signal.
    /// </summary>
    public enum AudioSignalType
    {
        Digital = 0,
        Analog = 1
    }
}
