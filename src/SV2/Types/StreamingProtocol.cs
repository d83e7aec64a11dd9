namespace SV2.Types
{
    /// <summary>
    /// Streaming protocol; the member names are the URL schemes, the numbers those of the native library's protocols (SRT has no native twin).
    /// </summary>
    public enum StreamingProtocol
    {
        RTSP = 0,
        RTMP = 1,
        RTP = 2,
        MPEG2TS = 3,
        HLS = 6,
        SRT = 8
    }
}
