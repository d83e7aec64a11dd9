namespace SV2.Types
{
    /// <summary>
    /// Latency mode of a decoder output.
    /// </summary>
    public enum LatencyMode
    {
    }
}
