namespace Garvevik.Types
{
    /// <summary>
    /// Duplex mode of a network link.
    /// </summary>
    public enum NetworkDuplex
    {
        Unknown
    }
}
