/*
 * Describes one locally stored media file by its address, its size and whether it is complete.
 * Equality requires the same runtime type as well as equal values for all three members, and the
 * hash code uses the same three members. Its copy method fills an instance supplied by the caller
 * instead of creating one.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Device Context Information.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Device Context Information.")]
    public class MediaInformationLocalStorage : IEquatable<MediaInformationLocalStorage>
    {
        /// <summary>
        /// Uri of the file.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = "Uri", Description = "Uri of the file.")]
        public Uri Uri { get; set; }

        /// <summary>
        /// Size of the file.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = "FileSize", Description = "Size of the file.")]
        public long FileSize { get; set; }

        /// <summary>
        /// Whether the file is complete or not.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = "IsComplete", Description = "Whether the file is complete or not.")]
        public bool IsComplete { get; set; }

        /// <summary>
        /// With a null left the result is whether right is null; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(MediaInformationLocalStorage left, MediaInformationLocalStorage right) =>
            left?.Equals(right) ?? right is null;

        public static bool operator !=(MediaInformationLocalStorage left, MediaInformationLocalStorage right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as MediaInformationLocalStorage);

        public bool Equals(MediaInformationLocalStorage other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requires matching runtime types, so an instance of a derived type never equals a
            // base instance, even when all three values match.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return
                Uri == other.Uri &&
                FileSize == other.FileSize &&
                IsComplete == other.IsComplete;
        }

        /// <summary>
        /// Hashes the same three members that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return new HashCodeBuilder()
                .Add(Uri)
                .Add(FileSize)
                .Add(IsComplete);
        }

        /// <summary>
        /// Writes this instance's three values into obj and returns that same obj, overwriting what
        /// it held. It allocates nothing, so the caller must pass the target instance.
        /// </summary>
        public object DeepClone(MediaInformationLocalStorage obj)
        {
            // A null target yields null and nothing is copied.
            if(obj == null)
                return null;

            obj.Uri = Uri;
            obj.FileSize = FileSize;
            obj.IsComplete = IsComplete;

            return obj;
        }
    }
}
