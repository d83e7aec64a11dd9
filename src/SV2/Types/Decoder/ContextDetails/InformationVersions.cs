using ServiceStack;
using System;
using System.Runtime.Serialization;

using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Device version Information.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Device version Information.")]
    public class InformationVersions : IEquatable<InformationVersions>, IDeepCloneable
    {
        /// <summary>
        /// Device AV Processor revision.
        /// </summary>
        [ApiMember(Name = "AVProcRevision", Description = "Device AudioVideo processor revision."), DataMember]
        public int AVProcRevision { get; set; }

        /// <summary>
        /// Device Firmware revision.
        /// </summary>
        [ApiMember(Name = "FirmwareRevision", Description = "Device Firmware revision."), DataMember]
        public string FirmwareRevision { get; set; }

        /// <summary>
        /// Device image version.
        /// </summary>
        [ApiMember(Name = "ImageVersion", Description = "Device Image version."), DataMember]
        public string ImageVersion { get; set; }

        /// <summary>
        /// Date of release of the PINS structure.
        /// </summary>
        [ApiMember(Name = "PINSReleaseDate", Description = "Release date of the PINS structure."), DataMember]
        public string PINSReleaseDate { get; set; }

        /// <summary>
        /// Two nulls compare equal; otherwise the call goes through Equals.
        /// </summary>
        public static bool operator ==(InformationVersions left, InformationVersions right)
        {
            return left?.Equals(right) ?? Equals(right, null);
        }

        public static bool operator !=(InformationVersions left, InformationVersions right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Gets a value indicating a deep comparison between this object and the other object.
        /// </summary>
        /// <param name="other">The other object to compare with.</param>
        /// <returns>A value indicating whether or not the values of the object, including the referenced objects, are the same.</returns>
        public bool Equals(InformationVersions other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The strings are compared ordinally and case-sensitively. A null field equals only
            // another null, not an empty string.
            return AVProcRevision == other.AVProcRevision
                   && FirmwareRevision == other.FirmwareRevision
                   && ImageVersion == other.ImageVersion
                   && PINSReleaseDate == other.PINSReleaseDate;
        }

        /// <summary>
        /// Returns a value that indicates whether the values of two <see cref="T:System.Object" /> are equal.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if the <paramref name="obj" /> parameter is equal to the value of this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as InformationVersions);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();

            // These members are the same set Equals compares, which keeps equal instances hashing
            // alike.
            hashCodeBuilder.Add(AVProcRevision);
            hashCodeBuilder.Add(FirmwareRevision);
            hashCodeBuilder.Add(ImageVersion);
            hashCodeBuilder.Add(PINSReleaseDate);

            return hashCodeBuilder;
        }

        public object DeepClone()
        {
            // The strings can be shared because they are immutable, so this copy is already deep.
            // The null branch never runs on an instance.
            return this == null
                ? null
                : new InformationVersions
                {
                    AVProcRevision = AVProcRevision,
                    FirmwareRevision = FirmwareRevision,
                    ImageVersion = ImageVersion,
                    PINSReleaseDate = PINSReleaseDate
                };
        }
    }
}
