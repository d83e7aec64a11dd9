/*
 * Holds a video layout module's settings: whether to match the source resolution, and the
 * fixed-latency settings. Equality, hashing and ToString cover both members. Cloning is split so a
 * subclass can override DeepClone, create its own instance, and pass it to the protected DeepClone
 * to copy these two members.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    [DataContract]
    [Serializable]
    [Api(Description = "The VideoLayout module Settings.")]
    public class VideoLayoutSettings : IEquatable<VideoLayoutSettings>, IDeepCloneable
    {
        #region IEquatable<VideoLayoutSettings> 

        public static bool operator ==(VideoLayoutSettings left, VideoLayoutSettings right)
        {
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(VideoLayoutSettings left, VideoLayoutSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoLayoutSettings);
        }

        public bool Equals(VideoLayoutSettings other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (ReferenceEquals(other, null))
                return false;

            // FixedLatencySettings counts as equal when both are null; otherwise its Equals
            // decides. One null and one non-null is unequal.
            return MatchSourceResolutionWhenPossible == other.MatchSourceResolutionWhenPossible &&
                (FixedLatencySettings == null ? other.FixedLatencySettings == null : FixedLatencySettings.Equals(other.FixedLatencySettings));
        }

        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(MatchSourceResolutionWhenPossible);
            // Hashes the same two members Equals compares, so equal settings give equal hashes as
            // long as FixedLatencySettings' hash agrees with its Equals.
            hashCodeBuilder.Add(FixedLatencySettings);
            return hashCodeBuilder;
        }

        public override string ToString()
        {
            return $"MatchSourceResolutionWhenPossible = {MatchSourceResolutionWhenPossible}, FixedLatencySettings = {FixedLatencySettings}";
        }

        public virtual object DeepClone()
        {
            return DeepClone(new VideoLayoutSettings());
        }

        /// <summary>
        /// Fills the instance the caller supplies and returns it; a null instance yields null.
        /// FixedLatencySettings is cloned, and a null value stays null.
        /// </summary>
        protected VideoLayoutSettings DeepClone(VideoLayoutSettings obj)
        {
            if (obj == null)
                return null;

            obj.MatchSourceResolutionWhenPossible = MatchSourceResolutionWhenPossible;
            obj.FixedLatencySettings = (FixedLatencySettings)FixedLatencySettings?.DeepClone();
            return obj;
        }

        #endregion // IEquatable<VideoLayoutSettings> 

        /// <summary>
        /// Defaults to true.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(MatchSourceResolutionWhenPossible), Description = "Boolean value indicating whether or not to automatically match the video stream resolution when possible. Default value is true.")]
        public bool MatchSourceResolutionWhenPossible { get; set; } = true;

        /// <summary>
        /// Starts as FixedLatencySettings.DefaultSettings rather than null.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(FixedLatencySettings), Description = "The layout's forced latency settings.")]
        public FixedLatencySettings FixedLatencySettings { get; set; } = FixedLatencySettings.DefaultSettings;
    }
}
