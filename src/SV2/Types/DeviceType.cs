namespace SV2.Types
{
    /// <summary>
    /// Kind of unit.
    /// </summary>
    public enum DeviceType
    {
        Encoder,
        Decoder
    }
}
