namespace SV2.Types
{
    /// <summary>
    /// Network interface a stream leaves by.
    /// </summary>
    public enum NetworkInterfaceId
    {
        Default = 0,
        Lan1 = 1,
        Lan2 = 2,
        Unknown = 3
    }
}
