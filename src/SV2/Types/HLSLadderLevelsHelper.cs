/*
 * Builds an adaptive-streaming ladder of video sizes and bitrates from a source video's size and
 * bitrate. BuildLadderSizes puts the source size first. It then adds smaller sizes, taken from the
 * static preset table for a 16:9, 4:3 or 16:10 source or made by repeatedly shrinking any other
 * source. It pads the list to the requested count by repeating its last size. GetLadderLevels
 * turns each size into a settings object whose bitrate scales with pixel count, and GetLadderLevel
 * picks one entry from that list. The static constructor fills the preset table once, and it is
 * only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SV2.Types
{
    public class HLSLadderLevelsHelper
    {
        public enum AspectRatio { Aspect16by9, Aspect4by3, Aspect16by10, AspectNotStandard };

        /// <summary>
        /// Each tuple holds a ratio, a width and a height, listed largest first within each ratio.
        /// BuildLadderSizes relies on that order, treating a filtered list's first entry as the
        /// largest step and its last entry as the smallest.
        /// </summary>
        static List<Tuple<AspectRatio, int, int>> presetEncodingLevels;
        static HLSLadderLevelsHelper()
        {
            presetEncodingLevels = new List<Tuple<AspectRatio, int, int>>();

            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 3840, 2160));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 1920, 1080));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 1280, 720));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 960, 540));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 640, 360));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 480, 270));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 416, 234));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by9, 256, 144));

            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 3200, 2400));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 1600, 1200));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 1280, 960));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 640, 480));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 320, 240));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 240, 180));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect4by3, 160, 120));

            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 2560, 1600));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 1680, 1050));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 1280, 800));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 960, 600));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 768, 480));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 640, 400));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 480, 300));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 384, 240));
            presetEncodingLevels.Add(Tuple.Create(AspectRatio.Aspect16by10, 240, 150));

        }

        public static HLSLadderLevelSettings GetLadderLevel(int requiredLadderLevelIndex, int maxLadderCount, Size sourceVideoSize, int sourceBitRate)
        {
            // Only the upper bound is checked here; a negative index fails in the list indexer
            // below. The whole ladder is rebuilt on every call.
            if (requiredLadderLevelIndex >= maxLadderCount) throw new ArgumentOutOfRangeException($"{nameof(requiredLadderLevelIndex)}", $"{requiredLadderLevelIndex} exceeds {nameof(maxLadderCount)} which is {maxLadderCount}.");

            var ladderLevels = GetLadderLevels(maxLadderCount, sourceVideoSize, sourceBitRate);
            return ladderLevels[requiredLadderLevelIndex];
        }

        public static List<HLSLadderLevelSettings> GetLadderLevels(int maxLadderCount, Size sourceVideoSize, int sourceBitRate)
        {
            var ladderLevels = HLSLadderLevelsHelper.BuildLadderSizes(maxLadderCount, sourceVideoSize);
            var results = new List<HLSLadderLevelSettings>();

            // The source size serves as the bitrate reference for every level. Each level also
            // gets its own new Size below, so the results never share the instances returned by
            // BuildLadderSizes, where padded entries are one object repeated.
            var sourceVideoSizeCopy = sourceVideoSize?.DeepClone() as Size;

            var index = 0;
            foreach (var ladderLevel in ladderLevels)
            {
                var width = ladderLevel.Width;
                var height = ladderLevel.Height;

                var ladderLevelSize = new Size { Width = width, Height = height };

                results.Add(new HLSLadderLevelSettings
                {
                    LadderVideoSize = ladderLevelSize,
                    VideoBitRate = HLSLadderLevelsHelper.GetBitRate(sourceVideoSizeCopy, ladderLevelSize, (uint)sourceBitRate),
                    LadderIndex = index++,
                    LadderCount = maxLadderCount
                });
            }

            // BuildLadderSizes pads its list up to the requested count, so this guard only fires
            // if that list comes back short.
            if (results.Count() < maxLadderCount)
            {
                throw new InvalidOperationException("Unable to generate ladder levels.");
            }
            return results;
        }

        public static List<Size> BuildLadderSizes(int maxLadderStepCount, Size sourceVideoSize)
        {
            var aspectRatio = (AspectRatio?)CalculateAspectRatio(sourceVideoSize.Width, sourceVideoSize.Height);

            var ladderLevels = new List<Size>();
            ladderLevels.Add(sourceVideoSize);

            // Multiplying both sides by about 1/√2 roughly halves the pixel count at each step.
            const double LargstScaleStopRatio = 0.707107d;

            int skipCount;
            if (aspectRatio == AspectRatio.AspectNotStandard)
            {
                // Each side is scaled and then rounded up to a multiple of 16. For example,
                // 1000x500 gives ceil(707.1/16)*16 = 720 by ceil(353.6/16)*16 = 368, and the next
                // step gives 512x272.
                var width = (int)(Math.Ceiling((double)sourceVideoSize.Width * LargstScaleStopRatio / 16) * 16d);
                var height = (int)(Math.Ceiling((double)sourceVideoSize.Height * LargstScaleStopRatio / 16) * 16d);

                // The height test applies to the size about to be added, so no step of height 120
                // or less is added. The count test stops the loop once the requested count is
                // reached, including the source.
                while (ladderLevels.Count < maxLadderStepCount && height > 120)
                {
                    ladderLevels.Add(new Size { Width = width, Height = height });
                    width = (int)(Math.Ceiling((double)width * LargstScaleStopRatio / 16) * 16d);
                    height = (int)(Math.Ceiling((double)height * LargstScaleStopRatio / 16) * 16d);
                }
            }
            else
            {
                // Keeps presets of the same ratio that are strictly shorter than the source, in
                // table order. For 1920x1080 this leaves the six 16:9 rows from 720 down to 144.
                var levels = presetEncodingLevels.Where(i => i.Item1 == aspectRatio && i.Item3 < sourceVideoSize.Height).ToList();
                skipCount = levels.Count();
                if (levels.Count() >= maxLadderStepCount)
                {
                    // With the source already in the list, each case adds count minus one steps:
                    // the largest presets first, then the smallest. For 1920x1080 with a count of
                    // 4, the ladder is 1080, 720, 540 and 144. Counts outside 2 to 6 add nothing
                    // here.
                    switch (maxLadderStepCount)
                    {
                        case 2:
                            ladderLevels.Add(new Size { Width = levels[0].Item2, Height = levels[0].Item3 });
                            break;
                        case 3:
                            ladderLevels.Add(new Size { Width = levels[0].Item2, Height = levels[0].Item3 });
                            ladderLevels.Add(new Size { Width = levels[skipCount - 1].Item2, Height = levels[skipCount - 1].Item3 });
                            break;
                        case 4:
                            ladderLevels.Add(new Size { Width = levels[0].Item2, Height = levels[0].Item3 });
                            ladderLevels.Add(new Size { Width = levels[1].Item2, Height = levels[1].Item3 });
                            ladderLevels.Add(new Size { Width = levels[skipCount - 1].Item2, Height = levels[skipCount - 1].Item3 });
                            break;
                        case 5:
                            ladderLevels.Add(new Size { Width = levels[0].Item2, Height = levels[0].Item3 });
                            ladderLevels.Add(new Size { Width = levels[1].Item2, Height = levels[1].Item3 });
                            ladderLevels.Add(new Size { Width = levels[skipCount - 2].Item2, Height = levels[skipCount - 2].Item3 });
                            ladderLevels.Add(new Size { Width = levels[skipCount - 1].Item2, Height = levels[skipCount - 1].Item3 });
                            break;
                        case 6:
                            ladderLevels.Add(new Size { Width = levels[0].Item2, Height = levels[0].Item3 });
                            ladderLevels.Add(new Size { Width = levels[1].Item2, Height = levels[1].Item3 });
                            ladderLevels.Add(new Size { Width = levels[2].Item2, Height = levels[2].Item3 });
                            ladderLevels.Add(new Size { Width = levels[skipCount - 2].Item2, Height = levels[skipCount - 2].Item3 });
                            ladderLevels.Add(new Size { Width = levels[skipCount - 1].Item2, Height = levels[skipCount - 1].Item3 });
                            break;
                    }
                }
                else
                {
                    // There are fewer usable presets than requested, so every one is added and the
                    // padding below fills the rest.
                    levels.ForEach(i => ladderLevels.Add(new Size { Width = i.Item2, Height = i.Item3 }));
                }
            }

            // Fills any remaining slots with the last size, which may be the source itself when
            // nothing smaller was found.
            skipCount = maxLadderStepCount - ladderLevels.Count();
            for (int i = 0; i < skipCount; i++)
            {
                ladderLevels.Add(ladderLevels[ladderLevels.Count() - 1]);
            }

            return ladderLevels;
        }

        private static int GetBitRate(Size sourceVideoSize, Size videoSize, uint sourceBitRate)
        {
            // Splits the source bitrate into a part that scales with pixel count (source / 1.075)
            // and a fixed remainder of about 7% that every level keeps. For example, 5,000,000 at
            // 1920x1080 gives part1 4,651,162 and part2 348,838.
            var part1 = (uint)(sourceBitRate / (1 + 0.075));
            var part2 = (uint)(sourceBitRate - part1);

            var t = part1 / (double)(sourceVideoSize.Width * (double)sourceVideoSize.Height);
            // Scales part1 by the ratio of the level's pixels to the source's pixels and adds the
            // fixed part. For 1280x720 from the example above, 4,651,162 * 4/9 + 348,838 gives
            // 2,416,021.
            var result = (uint)((t * videoSize.Height * videoSize.Width) + part2);

            // Rounds up to the next 1000, so 2,416,021 becomes 2,417,000. The source level comes
            // out at about its own bitrate, rounded up the same way.
            return (int)(Math.Ceiling(result / 1000d) * 1000d);
        }

        private static AspectRatio CalculateAspectRatio(int width, int height)
        {
            // Compares ratios by cross-multiplying, so only exact ratios match. For example,
            // 1920*9 and 1080*16 are both 17280, while 1366x768 falls through to not standard.
            if (width * 9 == height * 16)
                return AspectRatio.Aspect16by9;
            else if (width * 10 == height * 16)
                return AspectRatio.Aspect16by10;
            else if (width * 3 == height * 4)
                return AspectRatio.Aspect4by3;

            return AspectRatio.AspectNotStandard;
        }

    }
}
