namespace SV2.Types
{
    /// <summary>
    /// Video rate control mode; the numbers are those of the native library's encode modes.
    /// </summary>
    public enum VideoEncodingMode
    {
        Manual = 0,
        RateControlLowLatency = 1,
        RateControlDesktop = 2,
        RateControlHighQuality = 3,
        Cbr = RateControlLowLatency,
        Vbr = RateControlDesktop
    }
}
