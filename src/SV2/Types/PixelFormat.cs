namespace SV2.Types
{
    /// <summary>
    /// Pixel formats; the numbers are those of the native library's pixel formats.
    /// </summary>
    public enum PixelFormat
    {
        Unknown = -1,
        YUV420_8bits = 0,
        YUV422_8bits = 1,
        YUV444_8bits = 2,
        YUV420_10bits = 3,
        YUV400_8bits = 8,
        YUV400_10bits = 9
    }
}
