namespace SV2.Types
{
    /// <summary>
    /// CPU configuration of the board.
    /// </summary>
    public enum CPUConfiguration
    {
        SingleNoInternal = 0,
        SingleWithInternal = 1,
        Stacked = 2
    }
}
