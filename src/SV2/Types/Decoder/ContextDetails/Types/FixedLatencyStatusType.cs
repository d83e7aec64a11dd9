namespace SV2.Types.Decoder.ContextDetails.Types
{
    /// <summary>
    /// State of the fixed latency of a decoder output.
    /// </summary>
    public enum FixedLatencyStatusType
    {
    }
}
