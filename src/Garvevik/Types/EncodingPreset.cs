namespace Garvevik.Types
{
    /// <summary>
    /// Encoder quality preset. The values are the unit's; the client names none of them.
    /// </summary>
    public enum EncodingPreset
    {
    }
}
