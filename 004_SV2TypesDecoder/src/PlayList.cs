using ServiceStack;
using SV2.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The PlayList Pipeline module.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The PlayList Pipeline module.")]
    public class PlayList : ModuleBase<PlayListSettings>, IOutModule, IEquatable<PlayList>, IStreamItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayList" /> class.
        /// </summary>
        public PlayList()
        {
            // Initialize an empty playlist.
            PlaylistEntries = new List<PlayListItem>();
        }

        /// <summary>
        /// <inheritdoc cref="IOutModule.Out" />
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Out), Description = "The module connected at the output of this module. The PlayList.Out can only be a Decoder module, or remains unconnected if it is used in a ScheduleItem.", IsRequired = true)]
        public IModule Out { get; set; }

        /// <summary>
        /// The FriendlyName for this PlayList.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FriendlyName", Description = "The PlayList friendly name.")]
        public string FriendlyName { get; set; }

        /// <inheritdoc cref="IStreamIdentity.Uri" />
        public Uri Uri => new Uri($"playlist://{ModuleID}");

        /// <inheritdoc cref="IStreamIdentity.PrettyUri" />
        public Uri PrettyUri => Uri;

        /// <inheritdoc cref="IModule" />
        public Uri EncoderUri => null;

        /// <summary>
        /// A collection of PlayListItem that this playlist should play.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PlaylistEntries", Description = "A collection of PlayListItem that this playlist should play.", AllowMultiple = true, IsRequired = true)]
        public List<PlayListItem> PlaylistEntries { get; set; }

        #region IEquatable
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(PlayList left, PlayList right)
        {
            // Both sides null counts as equal. Exactly one null counts as unequal, so Equals is
            // only called on a non-null left.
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
        public static bool operator !=(PlayList left, PlayList right)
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
            return Equals(obj as PlayList);
        }

        /// <summary>
        /// Determines whether the specified <see cref="IModule" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="IModule" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="IModule" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(IModule other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a subclass instance never equals a PlayList
            // even when the fields agree.
            if (GetType() != other.GetType())
                return false;

            return Equals(other as PlayList);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PlayList"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlayList"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlayList"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PlayList other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return
                base.Equals(other) &&
                string.Equals(FriendlyName, other.FriendlyName) &&
                PlaylistEntries.SequenceEqual(other.PlaylistEntries);
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            HashCodeBuilder hashCodeBuilder = new(base.GetHashCode());
            // A null or whitespace name adds nothing to the hash. Equals still tells whitespace
            // and null apart, which is allowed because equal objects still hash alike.
            if (!string.IsNullOrWhiteSpace(FriendlyName))
            {
                hashCodeBuilder.Add(FriendlyName);
            }
            // The list object itself is hashed, not its items. How HashCodeBuilder treats a list
            // decides whether this matches the SequenceEqual used in Equals.
            hashCodeBuilder.Add(PlaylistEntries);
            return hashCodeBuilder;
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return
                base.ToString() +
                $", PlayList Name : {(string.IsNullOrWhiteSpace(FriendlyName) ? "None" : FriendlyName)}, Output : {Out?.ModuleID.ToString() ?? "None"}, PlayList Items = {PlaylistEntries.ToString()}";
        }

        #region IDeepCloneable
        /// <inheritdoc/>
        public override object DeepClone()
        {
            return DeepClone(new PlayList());
        }

        /// <inheritdoc/>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // Only the Out endpoint can connect, and only to a Decoder. Every other pairing is
            // refused.
            if (endPoint == ModuleEndpoint.Out && moduleType == typeof(Decoder))
                return true;

            return false;
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected PlayList DeepClone(PlayList obj)
        {
            if (obj is null)
            {
                return null;
            }

            base.DeepClone(obj);

            obj.FriendlyName = FriendlyName;

            // Deep clone the playlist entries.
            obj.PlaylistEntries = new List<PlayListItem>();
            // Each entry is cloned separately, so edits to the clone's items never reach the
            // source playlist. A null entry throws here.
            foreach (PlayListItem entry in PlaylistEntries)
            {
                obj.PlaylistEntries.Add(entry.DeepClone() as PlayListItem);
            }

            return obj;
        }
        #endregion
    }
}
