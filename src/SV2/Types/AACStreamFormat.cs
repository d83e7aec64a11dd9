namespace SV2.Types
{
    /// <summary>
    /// AAC stream format; the numbers are those of the native library.
    /// </summary>
    public enum AACStreamFormat
    {
        ADTS = 1
    }
}
