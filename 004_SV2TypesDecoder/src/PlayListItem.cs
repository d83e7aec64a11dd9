using ServiceStack;
using SV2.Types.Extensions;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// A PlayList single item.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "A PlayList single item.")]
    public class PlayListItem : IEquatable<PlayListItem>, IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayListItem" /> class.
        /// </summary>
        public PlayListItem()
        {
            // New items start with a zero duration.
            Duration = TimeSpan.FromSeconds(0);
        }

        #region IEquatable

        /// <summary>
        /// The Stream content in this PlayList item.
        /// The PlayListItem.StreamContent can either be a FileReader or a NetReceiver module.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(StreamContent), Description = "The Stream content in this PlayList item. The PlayListItem.StreamContent can either be a FileReader or a NetReceiver module.")]
        public IStreamContent StreamContent { get; set; }

        /// <summary>
        /// The PlayList item playback timespan duration.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Duration", Description = "The PlayList item playback timespan duration.")]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(PlayListItem left, PlayListItem right)
        {
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Not of ==.</returns>
        public static bool operator !=(PlayListItem left, PlayListItem right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as PlayListItem);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PlayListItem"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlayListItem"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlayListItem"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PlayListItem other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return
                object.Equals(StreamContent, other.StreamContent) &&
                Duration.Equals(other.Duration);
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = StreamContent?.GetHashCode() ?? 0;
            // Rotating left by 2 bits spreads the first hash before the duration is added, so
            // swapped values tend to give different hashes. Overflow wraps silently.
            hash = (hash << 2 | hash >> 30) + Duration.GetHashCode();
            return hash;
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, " StreamContent = {0}, Duration = {1}", StreamContent?.ToString() ?? "None", Duration.ToString());
        }

        #region IDeepCloneable
        /// <summary>
        /// Gets a deep clone (may require implicit cast) of the current object, optimized for this class version.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new PlayListItem());
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected PlayListItem DeepClone(PlayListItem obj)
        {
            if (obj is null)
            {
                return null;
            }

            // A null StreamContent stays null in the clone.
            obj.StreamContent = StreamContent?.DeepCloneInferred();
            obj.Duration = Duration;

            return obj;
        }
        #endregion
    }
}
