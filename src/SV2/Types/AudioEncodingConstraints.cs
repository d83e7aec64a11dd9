/*
 * Checks AAC encoder settings against sampling-rate ranges for each profile and against a bitrate
 * window, and corrects them. GetMaxBitrate works out a bitrate ceiling from the sampling rate, the
 * channel count and the profile. It throws when an input is outside what that profile accepts.
 * EnforceConstraints first moves a non-LC profile to LC when the rate is outside the HE range. It
 * then clamps the bitrate between 32 and the ceiling, changing the passed settings object in
 * place.
 */
using System;

namespace SV2.Types
{
    public static class AudioEncodingConstraints
    {
        /// <summary>
        /// EnforceConstraints compares against the literal 32 rather than reading this field, so
        /// changing this value alone does not move the lower clamp.
        /// </summary>
        public static readonly int MinimumBitrate = 32;

        // AAC-LC
        public static readonly int MinimumSamplingRateSupportedByAACProfileLC = 8000;
        public static readonly int MaximumSamplingRateSupportedByAACProfileLC = 128000;

        // HE-AAC v1
        public static readonly int MinimumSamplingRateSupportedByAACProfileHEV1 = 32000;
        public static readonly int MaximumSamplingRateSupportedByAACProfileHEV1 = 48000;

        // HE-AAC v2
        public static readonly int MinimumSamplingRateSupportedByAACProfileHEV2 = 32000;
        public static readonly int MaximumSamplingRateSupportedByAACProfileHEV2 = 48000;

        /// <summary>
        /// Returns an integer ceiling computed as a per-profile multiplier times sampling rate,
        /// divided by 1000 with truncation.
        /// </summary>
        public static int GetMaxBitrate(int samplingRate, int channelCount, AACProfile encodingProfile)
        {
            if (channelCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(channelCount), channelCount, $"Channel count must be 1 or above");
            }

            switch (encodingProfile)
            {
                case AACProfile.HEV1:
                    if (samplingRate < MinimumSamplingRateSupportedByAACProfileHEV1 ||
                        samplingRate > MaximumSamplingRateSupportedByAACProfileHEV1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(samplingRate), samplingRate,
                            $"Sampling rate outside valid range ofr AACProfile.HEV1");
                    }
                    // For example, 48000 Hz stereo gives 3 * 48000 * 2 / 1000 = 288.
                    return 3 * samplingRate * channelCount / 1000;
                case AACProfile.HEV2:
                    if (samplingRate < MinimumSamplingRateSupportedByAACProfileHEV2 ||
                        samplingRate > MaximumSamplingRateSupportedByAACProfileHEV2)
                    {
                        throw new ArgumentOutOfRangeException(nameof(samplingRate), samplingRate,
                            $"Sampling rate outside valid range ofr AACProfile.HEV2");
                    }
                    // Channel count is not part of this formula, so 48000 Hz gives 144 for mono
                    // and stereo alike.
                    return 3 * samplingRate / 1000;
                case AACProfile.LC:
                    if (samplingRate < MinimumSamplingRateSupportedByAACProfileLC ||
                        samplingRate > MaximumSamplingRateSupportedByAACProfileLC)
                    {
                        throw new ArgumentOutOfRangeException(nameof(samplingRate), samplingRate,
                            $"Sampling rate outside valid range ofr AACProfile.LC");
                    }
                    // For example, 48000 Hz stereo gives 6 * 48000 * 2 / 1000 = 576.
                    return 6 * samplingRate * channelCount / 1000;
            }

            // Reached only for profile values outside the three cases, because each case either
            // returns or throws.
            throw new ArgumentException($"Invalid encoding profile: {encodingProfile}", nameof(encodingProfile));
        }

        /// <summary>
        /// Attempts adjust the audio encoding setting to comply with our constraints.
        /// </summary>
        /// <param name="audioSettings">Audio Encoding settings we'd like to cout to or are already using</param>
        /// <returns>true if the audio encoding settings were adjusted to make then compliant with our constraints</returns>
        public static bool EnforceConstraints(EncoderAudioSettings audioSettings, int samplingRate, int sampleSize, int channelCount)
        {
            if (audioSettings == null)
            {
                throw new ArgumentNullException(nameof(audioSettings));
            }

            var adjusted = false;

            // If not LC, adjust the AAC profile to LC if the sampling rate falls out of the range for HEV1
            if (audioSettings.Profile != AACProfile.LC)
            {
                // HEV2 is also tested against the HEV1 range, which gives the same result because
                // both ranges are 32000 to 48000.
                if (samplingRate < MinimumSamplingRateSupportedByAACProfileHEV1 ||
                    samplingRate > MaximumSamplingRateSupportedByAACProfileHEV1)
                {
                    audioSettings.Profile = AACProfile.LC;
                    adjusted = true;
                }
            }

            // Runs after any profile change so the ceiling matches the profile now set. It can
            // still throw for a rate outside 8000 to 128000 or a channel count below 1, and by
            // then Profile may already have been changed.
            var maxBitrate = GetMaxBitrate(samplingRate, channelCount, audioSettings.Profile);
            // The lower bound is tested first, so a value below 32 is raised to 32 without being
            // compared to the ceiling.
            if (audioSettings.Bitrate < 32)
            {
                audioSettings.Bitrate = 32;
                adjusted = true;
            }
            else if (audioSettings.Bitrate > maxBitrate)
            {
                audioSettings.Bitrate = maxBitrate;
                adjusted = true;
            }

            return adjusted;
        }
    }
}
