namespace SV2.Types
{
    /// <summary>
    /// Picture rotation; the numbers are those of the native library.
    /// </summary>
    public enum Pivot
    {
        None = 0
    }
}
