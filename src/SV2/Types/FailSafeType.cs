namespace SV2.Types
{
    /// <summary>
    /// What a processor shows when its input fails.
    /// </summary>
    public enum FailSafeType
    {
        Unknown = 0,
        Disabled = 1
    }
}
