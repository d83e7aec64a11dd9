namespace SV2.Types.Decoder
{
    /// <summary>
    /// AAC profile of a decoded stream.
    /// </summary>
    public enum AACProfile
    {
    }
}
