namespace SV2.Types.Decoder
{
    /// <summary>
    /// Pixel format of a decoder video output.
    /// </summary>
    public enum PixelFormat
    {
        Unknown,
        Yuv420PBiPlanarLimitedRange,
        Yuv420PBiPlanarFullRange
    }
}
