namespace SV2.Types
{
    /// <summary>
    /// AAC profile; the numbers are those of the native library.
    /// </summary>
    public enum AACProfile
    {
        Unknown = -1,
        LC = 0,
        HEV1 = 1,
        HEV2 = 2
    }
}
