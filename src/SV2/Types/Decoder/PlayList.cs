using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// PlayList module. To provide an EPG for a continuous stream.
    /// Implements the <see cref="IOutModule" />
    /// </summary>
    /// <seealso cref="IOutModule" />
    /// <seealso cref="System.IEquatable{T}" />
    [Serializable]
    [DataContract]
    [Api(Description = "The PlayList Pipeline module.")]
    public class PlayList : ModuleBase<PlayListSettings>, IOutModule, IEquatable<PlayList>, IStreamItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayList"/> class.
        /// </summary>
        public PlayList()
        {
            // Starts as an empty list, so Equals, GetHashCode, ToString and DeepClone on a new
            // instance never meet a null PlaylistEntries.
            PlaylistEntries = new List<PlayListItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the endpoint module attached to the output of this instance. Can be null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Out),
            Description = "The module connected at the output of this module. The PlayList.Out can only be a Decoder module, or remains unconnected if it is used in a ScheduleItem.",
            IsRequired = true
        )]
        public IModule Out { get; set; }

        /// <summary>
        /// Gets or sets the playlist friendly name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FriendlyName),
            Description = "The PlayList friendly name."
        )]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Gets the URI address that identifies this module.
        /// </summary>
        /// <value>The URI.</value>
        public Uri Uri => new Uri($"playlist://{ModuleID}");

        /// <summary>
        /// Gets the pretty URI address that identifies this module.
        /// </summary>
        /// <value>The pretty URI.</value>
        public Uri PrettyUri => Uri;

        /// <summary>
        /// Gets the encoder URI. Return null.
        /// </summary>
        /// <value>Always returns null.</value>
        public Uri EncoderUri => null;

        /// <summary>
        /// Gets or sets the playlist entries.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PlaylistEntries),
            AllowMultiple = true,
            Description = "A collection of PlayListItem that this playlist should play.",
            IsRequired = true
        )]
        public List<PlayListItem> PlaylistEntries { get; set; }
        #endregion

        #region Equatable

        /// <summary>
        /// Performs an equality comparison on two <see cref="PlayList"/> objects.
        /// </summary>
        /// <param name="left">A first object to be compared.</param>
        /// <param name="right">The second object to be compared.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator ==(PlayList left, PlayList right)
        {
            if (ReferenceEquals(left, right))
                return true;

            // Exactly one null operand makes the pair unequal.
            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Performs an inequality comparison on two <see cref="PlayList"/> objects.
        /// </summary>
        /// <param name="left">A first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator !=(PlayList left, PlayList right)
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
        public override bool Equals(object obj) => Equals(obj as PlayList);

        /// <summary>
        /// Determines whether the specified IModule, is equal to this instance.
        /// </summary>
        /// <param name="other">The IModule to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(IModule other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only an exactly matching runtime type compares equal. A type derived from PlayList
            // never equals a PlayList.
            if (GetType() != other.GetType())
                return false;

            // Delegates to the typed overload, which repeats these checks and then compares the
            // fields.
            return Equals(other as PlayList);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PlayList"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlayList"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlayList"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PlayList other)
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

            // Entries must match pairwise and in the same order, using PlayListItem equality. Out
            // is not compared, so playlists wired to different modules can still be equal.
            return base.Equals(other)
            && FriendlyName == other.FriendlyName
            && PlaylistEntries.SequenceEqual(other.PlaylistEntries);
        }

        /// <summary>
        /// Hashes the current instance.
        /// </summary>
        /// <returns>Hash of instance.</returns>
        public override int GetHashCode()
        {
            HashCodeBuilder hash = new HashCodeBuilder(base.GetHashCode());
            // A null, empty or whitespace name adds nothing, so all three hash alike. Equals still
            // tells them apart.
            if (!string.IsNullOrWhiteSpace(FriendlyName))
            {
                hash.Add(FriendlyName);
            }
            hash.Add(PlaylistEntries);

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
            // A blank name and a missing Out both print as "None". PlaylistEntries is printed with
            // List's own ToString.
            return base.ToString() + string.Format(CultureInfo.InvariantCulture,
                ", PlayList Name : {0}, Output : {1}, PlayList Items = {2}",
                string.IsNullOrWhiteSpace(FriendlyName) ? "None" : FriendlyName,
                Out?.ModuleID.ToString() ?? "None",
                PlaylistEntries.ToString());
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
        public override object DeepClone()
        {
            // The typed overload fills this fresh instance. Its constructor-made list is replaced
            // there.
            return DeepClone(new PlayList());
        }

        /// <summary>
        /// Only the Out endpoint accepts a module. In and every other endpoint refuse.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.Out:
                    // This is an exact type match, so a type derived from Decoder is rejected.
                    return moduleType == typeof(Decoder);
                case ModuleEndpoint.In:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Deeps the clone the specified object.
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <returns>
        /// Returns an exact deep copy of the object. Derived classes should implement this to clone themselves.
        /// </returns>
        protected PlayList DeepClone(PlayList obj)
        {
            if (obj == null)
                return null;

            // Call the base
            base.DeepClone(obj);

            // Out is not assigned in this method.
            obj.FriendlyName = FriendlyName;

            // A new list rather than the source's, so adding or removing entries in one playlist
            // does not affect the other.
            obj.PlaylistEntries = new List<PlayListItem>();

            foreach (var item in PlaylistEntries)
            {
                // Each entry is cloned separately. A null entry throws here, and the "as" cast
                // yields null if a clone is not a PlayListItem.
                obj.PlaylistEntries.Add(item.DeepClone() as PlayListItem);
            }

            return obj;
        }

        #endregion
    }
}
