namespace SV2.Types
{
    /// <summary>
    /// Content delivery network an RTMP streamer publishes to.
    /// </summary>
    public enum CdnProviders
    {
        Custom = 0
    }
}
