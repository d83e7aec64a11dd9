namespace SV2.Types
{
    /// <summary>
    /// How a stream is routed.
    /// </summary>
    public enum RoutingScheme
    {
        Unicast = 0,
        Multicast = 1
    }
}
