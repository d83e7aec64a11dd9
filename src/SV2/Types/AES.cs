namespace SV2.Types
{
    /// <summary>
    /// Stream encryption.
    /// </summary>
    public enum AES
    {
        Off = 0
    }
}
