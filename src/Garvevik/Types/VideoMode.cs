/*
 * Describes a video mode as a frame size, a rate in frames per second and an interlace flag, which
 * protobuf serializes under tags 1 to 3. Equality compares all three: the frame size through
 * Size's == operator and the rate as an exact double. The hash code combines the same three
 * values. DeepClone returns a new instance whose size comes from Size.DeepClone.
 */
using ProtoBuf;
using System;

namespace Garvevik.Types
{
    /// <summary>
    /// Frame size, rate and scan type of a video signal, such as the encoder's HDMI input.
    /// </summary>
    [ProtoContract]
    public class VideoMode : IEquatable<VideoMode>, IDeepCloneable
    {
        public VideoMode()
        {
            // FrameSize starts as an empty Size rather than null. Only a later assignment can make
            // it null, a case that GetHashCode and DeepClone both handle.
            FrameSize = new Size();
        }

        [ProtoMember(1)]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Frames per second.
        /// </summary>
        [ProtoMember(2)]
        public double FrameRate { get; set; }

        [ProtoMember(3)]
        public bool IsInterlaced { get; set; }

        public static bool operator ==(VideoMode left, VideoMode right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(VideoMode left, VideoMode right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as VideoMode);
        }

        public bool Equals(VideoMode other)
        {
            if (Object.ReferenceEquals(other, null) || this.GetType() != other.GetType())
            {
                return false;
            }
            return this.FrameSize == other.FrameSize &&
                   this.FrameRate == other.FrameRate &&
                   this.IsInterlaced == other.IsInterlaced;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash is seeded with 17 and multiplied by 23 at each step, and unchecked lets
                // the products wrap on overflow. A null FrameSize adds nothing to the hash.
                int hash = 17;
                if (this.FrameSize != null)
                {
                    hash = hash * 23 + this.FrameSize.GetHashCode();
                }
                hash = hash * 23 + this.FrameRate.GetHashCode();
                hash = hash * 23 + this.IsInterlaced.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            // Prints the size, then i or p, then the rate formatted in the current culture. A
            // progressive mode at 25 ends in p25, and one at 59.94 ends in p59.94, with the
            // culture's decimal separator.
            return $"{FrameSize}{(IsInterlaced ? "i" : "p")}{FrameRate}";
        }

        public virtual object DeepClone()
        {
            return new VideoMode
            {
                FrameSize = this.FrameSize != null ? this.FrameSize.DeepClone() as Size : null,
                FrameRate = this.FrameRate,
                IsInterlaced = this.IsInterlaced
            };
        }
    }
}
