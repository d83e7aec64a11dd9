namespace SV2.Types
{
    /// <summary>
    /// Picture mirroring; the numbers are those of the native library.
    /// </summary>
    public enum Flip
    {
        None = 0
    }
}
