using System;

namespace SV2.Types
{
    /// <summary>
    /// Audio sampling format, one bit per format as in the native library's audio formats.
    /// </summary>
    [Flags]
    public enum AudioSamplingFormat
    {
        SampleAt16BitStereo44100Hz = 8
    }
}
