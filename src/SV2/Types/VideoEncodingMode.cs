namespace SV2.Types
{
    /// <summary>
    /// Video rate control mode; the numbers are those of the native library's encode modes. FixedBitrate and VQBR are its two low-latency modes.
    /// </summary>
    public enum VideoEncodingMode
    {
        FixedBitrate = 1,
        VQBR = 2,
        RateControlHighQuality = 3
    }
}
