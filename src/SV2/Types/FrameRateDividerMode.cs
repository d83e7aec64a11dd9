namespace SV2.Types
{
    /// <summary>
    /// How the encoder frame rate divider is chosen.
    /// </summary>
    public enum FrameRateDividerMode
    {
        Automatic = 0,
        Manual = 1
    }
}
