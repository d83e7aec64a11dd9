using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Represents a single stream element in the PlaylistEntry.
    /// Implements the <seealso cref="System.IEquatable{T}" />
    /// </summary>
    /// <seealso cref="System.IEquatable{T}" />
    [Serializable]
    [DataContract]
    [Api(Description = "A PlayList single item.")]
    public class PlayListItem : IEquatable<PlayListItem>, IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayListItem"/> class.
        /// </summary>
        public PlayListItem()
        {
            // A new item has a zero duration.
            Duration = TimeSpan.FromSeconds(0);
        }

        /// <summary>
        /// Gets or sets the URI address of the PlayList entry item.
        /// </summary>
        /// <value>The URI address of the PlayList entry item.</value>
        [DataMember]
        [ApiMember(Name = nameof(StreamContent),
            Description = "The Stream content in this PlayList item. The PlayListItem.StreamContent can either be a FileReader or a NetReceiver module."
        )]
        public IStreamContent StreamContent { get; set; }

        /// <summary>
        /// Gets or sets the play duration in milliseconds.
        /// </summary>
        /// <value>The play duration in milliseconds.</value>
        [DataMember]
        [ApiMember(Name = nameof(Duration),
            Description = "The PlayList item playback timespan duration."
        )]
        public TimeSpan Duration { get; set; }


        #region Equatable

        /// <summary>
        /// Performs an equality comparison on two <see cref="PlayListItem"/> objects.
        /// </summary>
        /// <param name="left">A first object to be compared.</param>
        /// <param name="right">The second object to be compared.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator ==(PlayListItem left, PlayListItem right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Performs an inequality comparison on two <see cref="PlayListItem"/> objects.
        /// </summary>
        /// <param name="left">A first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator !=(PlayListItem left, PlayListItem right)
        {
            return !(left == right);
        }


        /// <summary>
        /// Determines whether the specified object, is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as PlayListItem);

        /// <summary>
        /// Determines whether the specified <see cref="PlayListItem"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlayListItem"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlayListItem"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PlayListItem other)
        {
            // If this is null, then obj is not set to the instance of this class
            if (other is null)
                return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
                return true;

            // If run-time types are not exactly the same then return false.
            if (GetType() != other.GetType())
                return false;

            // StreamContent is compared through its own Equals. Two items holding separate but
            // equal content objects are equal, and two items that both have null content match on
            // this term.
            return object.Equals(StreamContent, other.StreamContent)
                && Duration == other.Duration;
        }

        /// <summary>
        /// Hashes the current instance.
        /// </summary>
        /// <returns>Hash of instance.</returns>
        public override int GetHashCode()
        {
            // Null content counts as 0. Equal content is expected to have the same hash, so items
            // that are equal here hash alike.
            int hash = StreamContent?.GetHashCode() ?? 0;
            // The running value is shifted before Duration is added, so the two terms are not
            // simply summed. For a content hash of 1: 1 << 2 is 4 and 1 >> 30 is 0, giving 4 plus
            // the Duration hash.
            hash = (hash << 2 | hash >> 30) + Duration.GetHashCode();

            return hash;
        }
        #endregion

        #region ToString

        /// <summary>
        /// To the detailed string.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Missing content prints as "None". The text starts with a space.
            return string.Format(CultureInfo.InvariantCulture,
                " StreamContent = {0}, " +
                "Duration = {1}",
                StreamContent?.ToString() ?? "None", Duration.ToString());
        }

        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Deeps the clone the object to create an exact copy of the object. Derived classes should
        /// override this method to handle their object deep cloning.
        /// </summary>
        /// <returns>
        /// Returns an exact copy of the object.
        /// </returns>
        public virtual object DeepClone()
        {
            // Virtual, so a derived item can clone into its own type. The typed overload fills the
            // fresh instance.
            return DeepClone(new PlayListItem());
        }
        #endregion
        #region Methods

        /// <summary>
        /// Deeps the clone the specified object.
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <returns>
        /// Returns an exact deep copy of the object. Derived classes should implement this to clone themselves.
        /// </returns>
        protected PlayListItem DeepClone(PlayListItem obj)
        {
            if (obj == null)
                return null;

            // Null content stays null without calling DeepCloneInferred. Otherwise the clone holds
            // whatever DeepCloneInferred returns.
            obj.StreamContent = StreamContent?.DeepCloneInferred();
            obj.Duration = Duration;

            return obj;
        }
        #endregion
    }
}
