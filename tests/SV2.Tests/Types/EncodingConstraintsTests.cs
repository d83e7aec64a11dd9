/*
 * Checks two calculations in SV2.Types: the HLS ladder derived from a source size and bitrate, and
 * the AAC constraints that EnforceConstraints applies in place to encoder audio settings.
 */
using System.Linq;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Types
{
    public class EncodingConstraintsTests
    {
        [Theory]
        [InlineData(1920, 1080, 16, 9)]
        [InlineData(1920, 1200, 16, 10)]
        [InlineData(1600, 1200, 4, 3)]
        public void HlsLadderStartsAtTheSourceAndKeepsItsAspectRatio(int width, int height, int ratioW, int ratioH)
        {
            var source = new Size { Width = width, Height = height };

            // Six levels for a 6_000_000 source bitrate; index 0 must be the source itself.
            var levels = HLSLadderLevelsHelper.GetLadderLevels(6, source, 6_000_000);

            Assert.Equal(Enumerable.Range(0, 6), levels.Select(p => p.LadderIndex));
            Assert.Equal(source, levels[0].LadderVideoSize);
            // Cross-multiplying checks the ratio without division, e.g. 1920 × 9 = 1080 × 16 =
            // 17280.
            Assert.All(levels, p => Assert.Equal(p.LadderVideoSize.Width * ratioH, p.LadderVideoSize.Height * ratioW));
            // Bitrates fall with the picture size and the source level keeps the source bitrate.
            Assert.Equal(6_000_000, levels[0].VideoBitRate);
            // Zip pairs each level with the next one, so no level's bitrate exceeds that of the
            // level before it.
            Assert.True(levels.Zip(levels.Skip(1), (a, b) => a.VideoBitRate >= b.VideoBitRate).All(p => p));
        }

        [Fact]
        public void AacHighEfficiencyOutsideItsRatesFallsBackToLcAndTheBitrateIsCapped()
        {
            var settings = new EncoderAudioSettings { Profile = AACProfile.HEV1, Bitrate = 5000 };

            // True means the settings were changed: the profile leaves HEV1 at 96000 Hz and 5000
            // is above the cap.
            Assert.True(AudioEncodingConstraints.EnforceConstraints(settings, 96000, 16, 2));

            Assert.Equal(AACProfile.LC, settings.Profile);
            // The cap is 6 × 96000 × 2 / 1000 = 1152 for this rate and two channels.
            Assert.Equal(6 * 96000 * 2 / 1000, settings.Bitrate);
            settings.Bitrate = 8;
            Assert.True(AudioEncodingConstraints.EnforceConstraints(settings, 96000, 16, 2));
            // A bitrate below the floor is raised to MinimumBitrate.
            Assert.Equal(AudioEncodingConstraints.MinimumBitrate, settings.Bitrate);
            // A call on settings already within the constraints changes nothing and returns false.
            Assert.False(AudioEncodingConstraints.EnforceConstraints(settings, 96000, 16, 2));
        }
    }
}
