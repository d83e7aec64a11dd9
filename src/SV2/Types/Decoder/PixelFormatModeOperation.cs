namespace SV2.Types.Decoder
{
    /// <summary>
    /// How a LocalVideoOut chooses its pixel format.
    /// </summary>
    public enum PixelFormatModeOperation
    {
        UseExplicitPixelFormat
    }
}
