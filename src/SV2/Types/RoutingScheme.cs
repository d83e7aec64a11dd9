namespace SV2.Types
{
    /// <summary>
    /// How a stream is routed.
    /// </summary>
    public enum RoutingScheme
    {
        Unspecified = -1,
        Unicast = 0,
        Multicast = 1,
        Switched = 2
    }
}
