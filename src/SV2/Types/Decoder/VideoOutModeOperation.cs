namespace SV2.Types.Decoder
{
    /// <summary>
    /// How a LocalVideoOut chooses its video mode.
    /// </summary>
    public enum VideoOutModeOperation
    {
        UseExplicitVideoParameters
    }
}
