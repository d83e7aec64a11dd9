using System;

namespace SV2.Types
{
    /// <summary>
    /// Which media a port carries.
    /// </summary>
    [Flags]
    public enum AVCombination
    {
        None = 0,
        Video = 1,
        Audio = 2,
        AudioAndVideo = 3
    }
}
