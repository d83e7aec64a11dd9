namespace SV2.Types
{
    /// <summary>
    /// AAC encoder quality level; the numbers are those of the native library.
    /// </summary>
    public enum AACQualityLevel
    {
        Level2 = 2
    }
}
