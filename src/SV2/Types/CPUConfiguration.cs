namespace SV2.Types
{
    /// <summary>
    /// CPU configuration of the board.
    /// </summary>
    public enum CPUConfiguration
    {
        SingleNoInternal,
        SingleWithInternal,
        Stacked
    }
}
