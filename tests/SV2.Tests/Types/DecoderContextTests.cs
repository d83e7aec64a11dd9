/*
 * Checks how a decoder Context cache merges unit reports by marks. A part is taken only when its
 * mark is newer. A new boot key clears the cache first, and incoming log lines are cut to the
 * cache's limit.
 */
using SV2.Types.Decoder;
using SV2.Types.Decoder.ContextDetails;
using SV2.Types.Decoder.Extensions;
using Xunit;

namespace SV2.Tests.Types
{
    public class DecoderContextTests
    {
        /// <summary>
        /// Builds a unit report with a boot key mark, a settings mark and settings that hold only
        /// the friendly name.
        /// </summary>
        private static Context Unit(ulong boot, ulong settingsMark, string friendlyName)
        {
            return new Context
            {
                MarkMap = new MarkMap { { "General.BootKey", boot }, { "SettingsKey", settingsMark } },
                Settings = new Settings { FriendlyName = friendlyName },
            };
        }

        [Fact]
        public void CacheTakesOnlyNewerPartsAndResetsOnReboot()
        {
            var cache = new Context();
            var unit = Unit(1, 5, "first");

            // The empty cache has no settings mark yet, so any mark from the unit counts as new.
            Assert.True(cache.NeedUpdate(unit, "SettingsKey"));
            cache.UpdateFrom(unit);
            Assert.Equal("first", cache.Settings.FriendlyName);
            // UpdateFrom keeps its own settings object rather than sharing the unit's reference.
            Assert.NotSame(unit.Settings, cache.Settings);
            Assert.False(cache.NeedUpdate(unit, "SettingsKey"));

            // Same mark: the cached settings stay as they are.
            cache.UpdateFrom(Unit(1, 5, "ignored"));
            Assert.Equal("first", cache.Settings.FriendlyName);

            // A reboot drops the cache, then the lower settings mark is taken as new.
            cache.UpdateFrom(Unit(2, 1, "rebooted"));
            Assert.Equal("rebooted", cache.Settings.FriendlyName);
            Assert.Equal(1ul, cache.GetMark("SettingsKey"));
        }

        [Fact]
        public void CacheKeepsTheNewestLogLinesWhenMoreArriveThanItHolds()
        {
            var unit = Unit(1, 5, "first");
            // Five more lines than the cache holds, with each line's message equal to its index.
            unit.NewLogs = Enumerable.Range(0, ContextExtensions.MaxDevCacheLogLines + 5).Select(i => new SV2.Types.LogMessage { Message = i.ToString() }).ToArray();
            // The logs mark is set so the cache takes the new logs.
            unit.SetMark("NewLogsKey", (ulong)unit.NewLogs.Length);
            var cache = new Context();

            cache.UpdateFrom(unit);

            // The five oldest lines (0 to 4) are dropped, and the rest keep their order.
            Assert.Equal(unit.NewLogs.Skip(5), cache.NewLogs);
        }
    }
}
