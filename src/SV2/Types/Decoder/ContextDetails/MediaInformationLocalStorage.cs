/*
 * Describes one file in local storage by its URI, its size and whether it is complete. It provides
 * value equality and a copy method that fills an existing instance rather than creating one. The
 * derived status type builds on both its Equals and its DeepClone.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Device Context Information.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Device Context Information.")]
    public class MediaInformationLocalStorage : IEquatable<MediaInformationLocalStorage>
    {
        /// <summary>
        /// Uri of the file.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMemberAttribute(Name = "Uri", Description = "Uri of the file.")]
        public Uri Uri { get; set; }

        /// <summary>
        /// Size of the file.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMemberAttribute(Name = "FileSize", Description = "Size of the file.")]
        public long FileSize { get; set; }

        /// <summary>
        /// Whether the file is complete or not.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMemberAttribute(Name = "IsComplete", Description = "Whether the file is complete or not.")]
        public bool IsComplete { get; set; }

        public static bool operator ==(MediaInformationLocalStorage left, MediaInformationLocalStorage right) => left?.Equals(right) ?? ((object) right == null);
        public static bool operator !=(MediaInformationLocalStorage left, MediaInformationLocalStorage right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as MediaInformationLocalStorage);

        public bool Equals(MediaInformationLocalStorage other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requiring identical runtime types means a base instance never equals a
            // MediaInformationLocalStorageStatus, even when their shared fields match. This keeps
            // equality symmetric with the derived class's override.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Uri is compared with its value-based == operator.
            var result = (Uri == other.Uri) && FileSize == other.FileSize && IsComplete == other.IsComplete;

            return result;
        }

        /// <summary>
        /// Combines the same three fields that Equals compares; the derived class mixes this value
        /// into its own hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(this.Uri);
            hashCodeBuilder.Add(this.FileSize);
            hashCodeBuilder.Add(this.IsComplete);

            return hashCodeBuilder;
        }

        /// <summary>
        /// Copies this object's values into the given object.
        /// </summary>
        /// <returns>The given object, or null if it is null.</returns>
        public object DeepClone(MediaInformationLocalStorage obj)
        {
            // Copies into the caller's object instead of creating a new one. The target is
            // modified in place and returned, and a null target returns null with nothing copied.
            if (obj == null)
            {
                return null;
            }

            obj.Uri = this.Uri;
            obj.FileSize = this.FileSize;
            obj.IsComplete = this.IsComplete;

            return obj;
        }
    }
}
