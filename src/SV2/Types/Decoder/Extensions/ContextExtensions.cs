/*
 * Keeps a cached Context in step with a source Context through per-section counters ("marks")
 * stored in MarkMap. A section is copied from source to cache only when the source's mark for it
 * is strictly greater than the cache's mark. UpdateFromAndFillResponse first raises the cache's
 * marks for sections whose values differ from the source. It then builds a reply that starts from
 * the requester's marks and takes from the cache only the sections whose marks have moved past
 * them. Log entries are merged into a bounded array by CopyNewLogs, and NewLogsKey counts messages
 * rather than entries.
 */
using System;
using System.Linq;
using SV2.Types.Decoder;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.Extensions
{
    // ReSharper disable once UnusedMember.Global
    public static class ContextExtensions
    {
        /// <summary>
        /// Upper bound on the number of entries kept in NewLogs; CopyNewLogs drops the oldest ones
        /// first.
        /// </summary>
        public const int MaxDevCacheLogLines = 1000;

        public static void UpdateFrom(this Context cache, Context source)
        {
            if (cache.MarkMap == null)
            {
                cache.MarkMap = new ContextDetails.MarkMap();
            }

            // When the source's BootKey is ahead, every cached section and mark is dropped, so
            // later checks compare against zero and copy any section the source has marked with a
            // value above zero.
            if (cache.NeedUpdate(source, "General.BootKey"))
            {
                cache.Reset();
            }

            // These two marks carry no data of their own; only their values are copied, and after
            // a Reset this is where BootKey is restored.
            foreach (var markName in new[]
            {
                "General.BootKey",
                "General.UserAccountKey",
            })
            {
                if (cache.NeedUpdate(source, markName))
                {
                    // Value cannot be null here, because NeedUpdate returns true only for a
                    // non-null source mark.
                    cache.SetMark(markName, source.GetMark(markName).Value);
                }
            }

            // Info sections go through CheckedUpdateInfo so that an Info cleared by Reset is
            // recreated before one of its members is assigned.
            cache.CheckedUpdate(source, "Info.StaticInformationKey", () => cache.CheckedUpdateInfo(() => cache.Info.StaticInformation = source.Info.StaticInformation.DeepCloneInferred()));
            cache.CheckedUpdate(source, "Info.VersionsInformationKey", () => cache.CheckedUpdateInfo(() => cache.Info.VersionsInformation = source.Info.VersionsInformation.DeepCloneInferred()));
            cache.CheckedUpdate(source, "Info.GenericInformationKey", () => cache.CheckedUpdateInfo(() => cache.Info.GenericInformation = source.Info.GenericInformation.DeepCloneInferred()));
            cache.CheckedUpdate(source, "Info.PipelineInformationKey", () => cache.CheckedUpdateInfo(() => cache.Info.PipelineInformation = source.Info.PipelineInformation.DeepCloneInferred()));
            cache.CheckedUpdate(source, "Info.StreamInformationKey", () => cache.CheckedUpdateInfo(() => cache.Info.StreamsInformation = source.Info.StreamsInformation.DeepCloneInferred()));
            cache.CheckedUpdate(source, "SettingsKey", () => cache.Settings = source.Settings.DeepCloneInferred());
            cache.CheckedUpdate(source, "StatisticsKey", () => cache.Statistics = source.Statistics.DeepCloneInferred());

            // Logs are merged last and are driven only by NewLogsKey.
            CopyNewLogs(source, cache);
        }

        /// <summary>
        /// The cache must already have a non-null Info and MarkMap, because both are dereferenced
        /// below without checks.
        /// </summary>
        public static Context UpdateFromAndFillResponse(this Context cache, Context source, ContextDetails.MarkMap requestMarkMap)
        {
            // A null source Info or section makes the comparison null rather than false, so the
            // cache keeps its current value and its mark is unchanged.
            if (source.Info?.StaticInformation?.Equals(cache.Info.StaticInformation) == false)
            {
                cache.IncMark("Info.StaticInformationKey");
                cache.Info.StaticInformation = source.Info.StaticInformation.DeepCloneInferred();
            }

            if (source.Info?.VersionsInformation?.Equals(cache.Info.VersionsInformation) == false)
            {
                cache.IncMark("Info.VersionsInformationKey");
                cache.Info.VersionsInformation = source.Info.VersionsInformation.DeepCloneInferred();
            }

            if (source.Info?.GenericInformation?.Equals(cache.Info.GenericInformation) == false)
            {
                cache.IncMark("Info.GenericInformationKey");
                cache.Info.GenericInformation = source.Info.GenericInformation.DeepCloneInferred();
            }

            if (source.Info?.PipelineInformation?.Equals(cache.Info.PipelineInformation) == false)
            {
                cache.IncMark("Info.PipelineInformationKey");
                cache.Info.PipelineInformation = source.Info.PipelineInformation.DeepCloneInferred();
            }

            if (source.Info?.StreamsInformation?.Equals(cache.Info.StreamsInformation) == false)
            {
                cache.IncMark("Info.StreamInformationKey");
                cache.Info.StreamsInformation = source.Info.StreamsInformation.DeepCloneInferred();
            }

            CopyNewLogs(source, cache);

            if (source.Settings?.Equals(cache.Settings) == false)
            {
                cache.IncMark("SettingsKey");
                cache.Settings = source.Settings.DeepCloneInferred();
            }

            if (source.Statistics?.Equals(cache.Statistics) == false)
            {
                cache.IncMark("StatisticsKey");
                cache.Statistics = source.Statistics.DeepCloneInferred();
            }

            // Starting from the requester's marks means UpdateFrom copies only what the requester
            // has not seen. For example, if the request has StatisticsKey 4 and the cache has 5,
            // Statistics is included and the reply's mark becomes 5, while an equal SettingsKey
            // leaves Settings null.
            var result = new Context
            {
                MarkMap = requestMarkMap.DeepCloneInferred(),
            };

            result.UpdateFrom(cache);

            return result;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static bool NeedUpdate(this Context cache, Context source, string markName)
        {
            // A missing cache mark counts as 0, but a missing source mark stays null, so the
            // lifted comparison is false and an unmarked source never triggers an update.
            var cacheMark = cache.GetMark(markName) ?? 0ul;
            var thatMark = source.GetMark(markName);

            return
                thatMark > cacheMark;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static ulong? GetMark(this Context instance, string markName)
        {
            // A null map is read as empty and is not stored back on the instance.
            var markMap = instance.MarkMap ?? new ContextDetails.MarkMap();

            if (markMap.TryGetValue(markName, out var markValue))
            {
                return markValue;
            }

            return null;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static void Reset(this Context instance)
        {
            // The fresh, empty map makes every mark read as absent, which forces the next update
            // to copy everything that is marked.
            instance.MarkMap = new ContextDetails.MarkMap();
            instance.Info = null;
            instance.Settings = null;
            instance.NewLogs = null;
            instance.Statistics = null;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static void SetMark(this Context instance, string markName, ulong value)
        {
            if (instance.MarkMap == null)
            {
                instance.MarkMap = new ContextDetails.MarkMap();
            }

            instance.MarkMap[markName] = value;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static void IncMark(this Context instance, string markName)
        {
            // Unlike SetMark, this requires MarkMap to be non-null; a missing mark becomes 1.
            instance.MarkMap[markName] = (instance.GetMark(markName) ?? 0) + 1;
        }

        // ReSharper disable once UnusedMember.Global
        public static void Log(this Context dstContext, params string[] messages)
        {
            // The messages are joined into one LogMessage, but the mark advances by the message
            // count. With the mark at 10 and three messages, the source mark is 13, so CopyNewLogs
            // appends one entry and sets the mark to 13.
            var timestamp = new SystemTime(DateTime.UtcNow);

            var srcContext = new Context
            {
                MarkMap = new ContextDetails.MarkMap
                {
                    { "NewLogsKey", (dstContext.GetMark("NewLogsKey") ?? 0) + (ulong) messages.Length },
                },
                NewLogs = new[]
                {
                    new LogMessage
                    {
                        Time = timestamp,
                        Message = string.Join("\n", messages),
                    },
                },
            };

            CopyNewLogs(srcContext, dstContext);
        }

        /// <summary>
        /// Appends the newest source entries, limited both by the gap between the marks and by the
        /// number of source entries available, and then keeps only the last MaxDevCacheLogLines.
        /// For example, with 995 cached entries, cache mark 50, source mark 60 and 20 source
        /// entries: cnt is 10, dstLen is 1000, and grabLen is 990.
        /// </summary>
        private static void CopyNewLogs(Context source, Context cache)
        {
            {
                long newLogLeMark = (long) (source?.GetMark("NewLogsKey") ?? 0ul);
                long newLogMark = (long) (cache?.GetMark("NewLogsKey") ?? 0ul);

                if (newLogLeMark > newLogMark)
                {
                    // The mark is advanced before the arrays are built, to the source's value.
                    cache.SetMark("NewLogsKey", (ulong) newLogLeMark);

                    var srcLogs = source.NewLogs;

                    var cacheLen = cache.NewLogs?.Length ?? 0;
                    // Source entries older than the mark gap are skipped, because the cache is
                    // counted as already holding them.
                    var cnt = (int) Math.Min(srcLogs.Count(), newLogLeMark - newLogMark);

                    var dstLen = Math.Min(cacheLen + cnt, MaxDevCacheLogLines);
                    var dstLog = new LogMessage[dstLen];
                    // cnt is clipped so it never exceeds the new array's length.
                    cnt = Math.Min(cnt, dstLen);

                    // Zero when more new lines arrive than fit; then no cached line is
                    // kept.
                    var grabLen = dstLen - cnt;

                    if (grabLen > 0)
                    {
                        Array.Copy(
                            cache.NewLogs,
                            cache.NewLogs.Length - grabLen,
                            dstLog,
                            0,
                            grabLen
                        );
                    }

                    // The newest cnt source entries are placed after the kept tail of the cache.
                    Array.Copy(
                        srcLogs,
                        srcLogs.Count() - cnt,
                        dstLog,
                        grabLen,
                        cnt
                    );

                    cache.NewLogs = dstLog;
                }
            }
        }

        /// <summary>
        /// The mark is stored before the action runs.
        /// </summary>
        private static void CheckedUpdate(this Context cache, Context source, string markName, Action action)
        {
            if (cache.NeedUpdate(source, markName))
            {
                cache.SetMark(markName, source.GetMark(markName).Value);
                action.Invoke();
            }
        }

        /// <summary>
        /// Creates Info on demand so that the action can assign one of its members.
        /// </summary>
        private static void CheckedUpdateInfo(this Context instance, Action action)
        {
            if (instance.Info == null)
            {
                instance.Info = new ContextDetails.Information();
            }

            action.Invoke();
        }

    }
}
