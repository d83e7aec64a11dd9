namespace Garvevik.Types
{
    /// <summary>
    /// Hardware type of a unit; Unknown until the info subtype sets Decoder or Encoder.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        Decoder,
        Encoder
    }
}
