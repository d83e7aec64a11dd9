/*
 * Extends the local storage file description with PartsPresence, which per its description is the
 * base-64 text of a bit array marking which parts of an incomplete file are present. Equality,
 * hashing and copying are extended to cover it.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Device Context Information.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Device Context Information.")]
    public class MediaInformationLocalStorageStatus : MediaInformationLocalStorage, IEquatable<MediaInformationLocalStorageStatus>
    {
        /// <summary>
        /// Array of bits of the parts present in the incomplete file converted to base 64
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMemberAttribute(Name = "PartsPresence", Description = "Array of bits of the parts present in the incomplete file converted to base 64")]
        public string? PartsPresence { get; set; }

        public static bool operator ==(MediaInformationLocalStorageStatus left, MediaInformationLocalStorageStatus right) => left?.Equals(right) ?? ((object)right == null);
        public static bool operator !=(MediaInformationLocalStorageStatus left, MediaInformationLocalStorageStatus right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as MediaInformationLocalStorageStatus);

        public bool Equals(MediaInformationLocalStorageStatus? other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Matching runtime types keep an instance of a further derived type from being treated
            // as equal to this one.
            if (this.GetType() != other.GetType())
            {
                return false;
            }


            // base.Equals resolves to the MediaInformationLocalStorage overload, so the three
            // inherited fields are compared first and then PartsPresence by ordinal string
            // equality.
            var result = base.Equals(other) && PartsPresence == other.PartsPresence;
            return result;
        }

        public override int GetHashCode()
        {
            // XORs the base hash with the hash of the text, using 0 for a null PartsPresence, so a
            // null value leaves the base hash unchanged.
            return base.GetHashCode() ^ (PartsPresence != null ? PartsPresence.GetHashCode() : 0);
        }

        public object DeepClone(MediaInformationLocalStorageStatus obj)
        {
            if (obj == null)
            {
                return null;
            }

            // The base method fills the three inherited fields of obj in place. Its return value
            // is not needed because obj is already known to be non-null.
            base.DeepClone(obj);
            obj.PartsPresence = PartsPresence is not null ? PartsPresence.Clone() as String : null;

            return obj;
        }
    }
}
