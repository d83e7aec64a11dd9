/*
 * Describes a video timing: a video mode, pixel clock, horizontal and vertical porch and sync
 * widths, and the two sync polarities, exposed as a serializable ServiceStack API type. Equals
 * compares all ten members, with Mode going through VideoMode's == operator. GetHashCode mixes the
 * same ten members in the same order, so equal instances hash alike as long as VideoMode's own
 * equality and hash agree. ToString formats the values in invariant culture, and DeepClone copies
 * the integers and flags and clones Mode.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// Video detailed parameters.
    /// </summary>
    [DataContract]
    [Serializable]
#pragma warning disable CS8775
    [Api(Description = "Video detailed parameters.")]
#pragma warning restore CS8775
    public class VideoParameters : IEquatable<VideoParameters>, IDeepCloneable
    {
        /// <summary>
        /// Video mode.
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "Mode", Description = "Video mode.")]
#pragma warning restore CS8775
        public VideoMode Mode { get; set; }

        /// <summary>
        /// Pixel clock (in kHz).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "PixelClock", Description = "Pixel clock (in kHz).")]
#pragma warning restore CS8775
        public int PixelClock { get; set; }

        /// <summary>
        /// Horizontal front porch (in pixels).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "HorizontalFrontPorch", Description = "Horizontal front porch (in pixels).")]
#pragma warning restore CS8775
        public int HorizontalFrontPorch { get; set; }

        /// <summary>
        /// Horizontal back porch (in pixels).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "HorizontalBackPorch", Description = "Horizontal back porch (in pixels).")]
#pragma warning restore CS8775
        public int HorizontalBackPorch { get; set; }

        /// <summary>
        /// Horizontal sync (in pixels).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "HorizontalSync", Description = "Horizontal sync (in pixels).")]
#pragma warning restore CS8775
        public int HorizontalSync { get; set; }

        /// <summary>
        /// Vertical front porch (in lines).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "VerticalFrontPorch", Description = "Vertical front porch (in lines).")]
#pragma warning restore CS8775
        public int VerticalFrontPorch { get; set; }

        /// <summary>
        /// Vertical back porch (in lines).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "VerticalBackPorch", Description = "Vertical back porch (in lines).")]
#pragma warning restore CS8775
        public int VerticalBackPorch { get; set; }

        /// <summary>
        /// Vertical sync (in lines).
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "VerticalSync", Description = "Vertical sync (in lines).")]
#pragma warning restore CS8775
        public int VerticalSync { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not the horizontal sync polarity is positive.
        /// </summary>
        [DataMember(IsRequired = false)]
#pragma warning disable CS8775
        [ApiMember(Name = "HorizontalSyncPolarity", Description = "Boolean value indicating whether or not the horizontal sync polarity is positive.")]
#pragma warning restore CS8775
        public bool HorizontalSyncPolarity { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not the vertical sync polarity is positive.
        /// </summary>
        [DataMember(IsRequired = false)]
#pragma warning disable CS8775
        [ApiMember(Name = "VerticalSyncPolarity", Description = "Boolean value indicating whether or not the vertical sync polarity is positive.")]
#pragma warning restore CS8775
        public bool VerticalSyncPolarity { get; set; }

        /// <summary>
        /// Two null operands compare equal through the reference check. A single null makes them
        /// unequal before Equals is called.
        /// </summary>
        public static bool operator ==(VideoParameters left, VideoParameters right)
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

        public static bool operator !=(VideoParameters left, VideoParameters right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The as cast yields null for any object that is not a VideoParameters, and the typed
        /// Equals returns false for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as VideoParameters);
        }

        public bool Equals(VideoParameters other)
        {
            if(other is null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime types must match, so a derived instance never equals a base
            // instance with the same values.
            if(GetType() != other.GetType())
            {
                return false;
            }

            // The conditions run in order and stop at the first mismatch. Mode comes first and
            // uses VideoMode's == operator, so its result depends on that type.
            return Mode == other.Mode &&
                   PixelClock == other.PixelClock &&
                   HorizontalFrontPorch == other.HorizontalFrontPorch &&
                   HorizontalBackPorch == other.HorizontalBackPorch &&
                   HorizontalSync == other.HorizontalSync &&
                   VerticalFrontPorch == other.VerticalFrontPorch &&
                   VerticalBackPorch == other.VerticalBackPorch &&
                   VerticalSync == other.VerticalSync &&
                   HorizontalSyncPolarity == other.HorizontalSyncPolarity &&
                   VerticalSyncPolarity == other.VerticalSyncPolarity;
        }

        public override int GetHashCode()
        {
            // A null Mode contributes 0. Each later step shifts the running value left two bits,
            // ORs in the value shifted right 30, and adds the next member's hash. Int hashes are
            // the values themselves, so with a Mode hash of 0 and PixelClock 148500, the second
            // step gives 148500.
            int hash = Mode?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + PixelClock.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + HorizontalFrontPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + HorizontalBackPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + HorizontalSync.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + VerticalFrontPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + VerticalBackPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + VerticalSync.GetHashCode();
            // bool hashes to 1 or 0, so each polarity adds at most one at its step.
            hash = ((hash << 2) | (hash >> 30)) + HorizontalSyncPolarity.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + VerticalSyncPolarity.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            // Placeholders 0 to 9 match the argument order below. Adding a member means extending
            // the template and the argument list together.
            const string template = "Mode = {0}, " +
                                    "PixelClock = {1}, " +
                                    "Horizontal front porch = {2}, " +
                                    "Horizontal back porch = {3}, " +
                                    "Horizontal sync = {4}, " +
                                    "Vertical front porch = {5}, " +
                                    "Vertical back porch = {6}, " +
                                    "Vertical sync = {7}, " +
                                    "Horizontal Sync Polarity = {8}, " +
                                    "Vertical Sync Polarity = {9}";

            // A null Mode prints as "missing!" instead of throwing. The polarity flags print as
            // "positive" for true and "negative" for false, and invariant culture keeps number
            // formatting the same on every machine.
            return string.Format(
                CultureInfo.InvariantCulture,
                template,
                Mode?.ToString() ?? "missing!",
                PixelClock,
                HorizontalFrontPorch,
                HorizontalBackPorch,
                HorizontalSync,
                VerticalFrontPorch,
                VerticalBackPorch,
                VerticalSync,
                HorizontalSyncPolarity ? "positive" : "negative",
                VerticalSyncPolarity ? "positive" : "negative");
        }

        public virtual object DeepClone()
        {
            // Mode is cloned, or left null when this Mode is null. The other members are value
            // types and are copied directly.
            var obj = new VideoParameters
            {
                Mode = Mode?.DeepClone() as VideoMode,
                PixelClock = PixelClock,
                HorizontalFrontPorch = HorizontalFrontPorch,
                HorizontalBackPorch = HorizontalBackPorch,
                HorizontalSync = HorizontalSync,
                VerticalFrontPorch = VerticalFrontPorch,
                VerticalBackPorch = VerticalBackPorch,
                VerticalSync = VerticalSync,
                HorizontalSyncPolarity = HorizontalSyncPolarity,
                VerticalSyncPolarity = VerticalSyncPolarity
            };
            return obj;
        }
    }
}
