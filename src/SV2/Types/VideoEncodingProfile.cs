namespace SV2.Types
{
    /// <summary>
    /// H.264 profile; the numbers are those of the native library's encode profiles.
    /// </summary>
    public enum VideoEncodingProfile
    {
        Baseline = 0,
        Main = 1,
        High = 2,
        High10 = 3,
        High422 = 4,
        High444 = 5,
        Cavlc444Intra = 6
    }
}
