/*
 * Describes one pixel as four byte channels (alpha, red, green and blue), exposed as data-contract
 * members with ServiceStack API metadata. A new pixel is opaque black. Equality compares all four
 * channels of objects of the same type, and cloning copies the bytes into a new instance.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
{
    [Api(Description = "ARGB Pixel description.")]
    [Serializable]
    [DataContract]
    public class ArgbPixel : IEquatable<ArgbPixel>, IDeepCloneable
    {
        public ArgbPixel()
        {
            Blue = Green = Red = 0;
            Alpha = 0xFF;
        }

        #region Properties

        [DataMember]
        [ApiMember(Name = "Red", Description = "Red color component.")]
        public byte Red { get; set; }

        [DataMember]
        [ApiMember(Name = "Green", Description = "Green color component.")]
        public byte Green { get; set; }

        [DataMember]
        [ApiMember(Name = "Blue", Description = "Blue color component.")]
        public byte Blue { get; set; }

        [DataMember]
        [ApiMember(Name = "Alpha", Description = "Alpha color transparency component. A value of 0 is fully transparent, while 255 is fully opaque.")]
        public byte Alpha { get; set; }

        #endregion

        #region Equality

        // ReSharper disable once UnusedMember.Global
        public static bool operator ==(ArgbPixel left, ArgbPixel right)
        {
            if (ReferenceEquals(left, right)) return true;

            return left is not null && right is not null && left.Equals(right);
        }

        // ReSharper disable once UnusedMember.Global
        public static bool operator !=(ArgbPixel left, ArgbPixel right) => !(left == right);

        public override bool Equals(object? obj) => Equals(obj as ArgbPixel);
        public bool Equals(ArgbPixel other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Objects of a different runtime type never compare equal, even when their channels
            // match.
            if (GetType() != other.GetType()) return false;

            return Blue == other.Blue
                   && Green == other.Green
                   && Red == other.Red
                   && Alpha == other.Alpha;
        }

        /// <summary>
        /// Starts from Blue, then for Green, Red and Alpha in turn rotates the running value left
        /// by two bits and adds the next byte, whose hash is its own value. For Blue 1, Green 2,
        /// Red 3, Alpha 255 the steps give 1, then 4+2=6, then 24+3=27, then 108+255=363.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = Blue.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + Green.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + Red.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + Alpha.GetHashCode();
            return hash;
        }

        #endregion

        /// <summary>
        /// Prints the channels in A, R, G, B order, so a default pixel shows [255, 0, 0, 0].
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "ArgbPixel = [{0}, {1}, {2}, {3}]",
                                                           Alpha,
                                                           Red,
                                                           Green,
                                                           Blue);

        /// <summary>
        /// Every channel is a byte, so copying them leaves the clone independent of the source.
        /// </summary>
        public virtual object DeepClone() => new ArgbPixel {Red = Red, Green = Green, Blue = Blue, Alpha = Alpha};
    }
}
