/*
 * Describes an output video mode as a video mode plus a pixel format, with value equality,
 * ordering and deep cloning. Equality and hashing use both members, but < and > order by VideoMode
 * alone. Two modes that differ only in pixel format are therefore unequal, yet neither is less
 * than the other.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    [DataContract]
    [Serializable]
    [Api(Description = "Output Video mode characteristics.")]
    public class VideoOutMode : IEquatable<VideoOutMode>, IDeepCloneable
    {
        #region operator ==, !=, <, >

        public static bool operator ==(VideoOutMode left, VideoOutMode right)
        {
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(VideoOutMode left, VideoOutMode right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Both operands must be non-null, since VideoMode is read from each one directly.
        /// </summary>
        public static bool operator <(VideoOutMode left, VideoOutMode right)
        {
            return left.VideoMode < right.VideoMode;
        }

        public static bool operator >(VideoOutMode left, VideoOutMode right)
        {
            return left.VideoMode > right.VideoMode;
        }

        #endregion // operator ==, !=, <, >

        #region IEquatable<VideoOutMode>

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoOutMode);
        }

        public bool Equals(VideoOutMode other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // Requires the same runtime type, so a derived instance never equals a plain
            // VideoOutMode, even with identical values.
            if (GetType() != other.GetType())
            {
                return false;
            }
            return this.VideoMode == other.VideoMode && this.PixelFormat == other.PixelFormat;
        }

        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(this.VideoMode);
            hashCodeBuilder.Add(this.PixelFormat);
            return hashCodeBuilder;
        }

        public override string ToString()
        {
            return $"Video mode: {VideoMode}, PixelFormat = {PixelFormat}";
        }

        #endregion // IEquatable<VideoOutMode>

        #region IDeepCloneable

        /// <summary>
        /// VideoMode is cloned without a null check, so it must be set. PixelFormat is copied by
        /// assignment.
        /// </summary>
        public virtual object DeepClone()
        {
            return new VideoOutMode
            {
                VideoMode = VideoMode.DeepCloneInferred(),
                PixelFormat = this.PixelFormat,
            };
        }

        #endregion // IDeepCloneable

        #region Public properties

        [DataMember]
        [ApiMember(Name = nameof(VideoMode), Description = "Video Mode.", IsRequired = true)]
        public VideoMode VideoMode { get; set; }

        /// <summary>
        /// Starts as PixelFormat.Unknown.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PixelFormat), Description = "Video Mode pixel format.")]
        [ApiAllowableValues(nameof(PixelFormat), typeof(PixelFormat))]
        public PixelFormat PixelFormat { get; set; } = PixelFormat.Unknown;

        #endregion // Public properties
    }
}
