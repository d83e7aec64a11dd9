namespace SV2.Types
{
    /// <summary>
    /// How a picture is scaled into its frame; the numbers are those of the native library's scale types.
    /// </summary>
    public enum ScalingType
    {
        ScaleToFit = 2,
        ScaleToFitAllContent = 4
    }
}
