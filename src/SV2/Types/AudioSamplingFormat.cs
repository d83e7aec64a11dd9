using System;

namespace SV2.Types
{
    /// <summary>
    /// Audio sampling format, one bit per format as in the native library's audio formats (the first three names stand for the 22050, 24000 and 32000 Hz bits).
    /// </summary>
    [Flags]
    public enum AudioSamplingFormat
    {
        Unknown = 0,
        AudioSampleFormat_11_025_S16_Stereo = 1,
        AudioSampleFormat_12S16Stereo = 2,
        AudioSampleFormat_16S16Stereo = 4,
        AudioSampleFormat_44_1_S16_Stereo = 8,
        AudioSampleFormat_48_S16_Stereo = 16,
        AudioSampleFormat_88_2_S16_Stereo = 32,
        AudioSampleFormat_96_S16_Stereo = 64,
        AudioSampleFormat_176_4_S16_Stereo = 128,
        AudioSampleFormat_192_S16_Stereo = 256
    }
}
