/*
 * Holds the settings of one level of an HLS bitrate ladder: the video size, bitrate, level index,
 * ladder level count, an enabled flag and a frame-rate divider. Equality and hashing cover all six
 * values. The size is compared through Size's == operator and copied through its DeepClone.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [DataContract]
    [Serializable]
    public class HLSLadderLevelSettings : IEquatable<HLSLadderLevelSettings>, IDeepCloneable
    {
        [DataMember]
        public int VideoBitRate { get; set; } = 0;

        [DataMember]
        public int LadderCount { get; set; } = 0;

        [DataMember]
        public int LadderIndex { get; set; } = 0;

        [DataMember]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Defaults to 1. The other numeric members default to 0 and IsEnabled defaults to true.
        /// </summary>
        [DataMember]
        public int FrameRateDivider { get; set; } = 1;

        public HLSLadderLevelSettings()
        {
            // The property initializers run before this body, so a new instance starts with a
            // fresh Size rather than null.
            LadderVideoSize = new Size();
        }

        [DataMember]
        public Size LadderVideoSize { get; set; }

        public static bool operator ==(HLSLadderLevelSettings left, HLSLadderLevelSettings right)
        {
            if(ReferenceEquals(left, right))
            {
                return true;
            }

            if(ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(HLSLadderLevelSettings left, HLSLadderLevelSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as HLSLadderLevelSettings);
        }

        public bool Equals(HLSLadderLevelSettings other)
        {
            if(other is null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(GetType() != other.GetType())
            {
                return false;
            }

            return LadderVideoSize == other.LadderVideoSize &&
                   LadderCount == other.LadderCount &&
                   LadderIndex == other.LadderIndex &&
                   IsEnabled == other.IsEnabled &&
                   VideoBitRate == other.VideoBitRate &&
                   FrameRateDivider == other.FrameRateDivider;
        }

        public override int GetHashCode()
        {
            // Starts at 0 rather than from the first member, so the first step just yields the
            // size's hash. It calls LadderVideoSize.GetHashCode directly, so the size must be
            // non-null.
            int hash = 0;

            hash = ((hash << 2) | (hash >> 30)) + LadderVideoSize.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + VideoBitRate.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + LadderCount.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + LadderIndex.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + IsEnabled.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + FrameRateDivider.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            // The placeholders {3}/{2} print the index before the count, so LadderIndex 1 with
            // LadderCount 3 shows as "ladders 1/3".
            return string.Format(
                CultureInfo.InvariantCulture,
                "Ladder level settings for stream videoMode = {0} VideoBitRate {1} ladders {3}/{2} IsEnabled= {4} FpsRateDivider = {5}",
                LadderVideoSize.ToString(),
                VideoBitRate,
                LadderCount,
                LadderIndex,
                IsEnabled,
                FrameRateDivider);
        }

        public virtual object DeepClone()
        {
            // The object initializer runs after the constructor, so the constructor's new Size is
            // replaced by a clone of this size, or by null when this size is null.
            var obj = new HLSLadderLevelSettings
            {
                LadderVideoSize = LadderVideoSize?.DeepClone() as Size,
                VideoBitRate = VideoBitRate,
                LadderCount = LadderCount,
                LadderIndex = LadderIndex,
                IsEnabled = IsEnabled,
                FrameRateDivider = FrameRateDivider
            };
            return obj;
        }
    }
}
