namespace SV2.Types.Decoder
{
    /// <summary>
    /// State of a decoded stream.
    /// </summary>
    public enum StreamState
    {
        Playing,
        InvalidConfig
    }
}
