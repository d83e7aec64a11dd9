/*
 * Groups the device information sections: static, versions, generic, pipeline and streams. A null
 * section means that section is unchanged, as the property descriptions state. Equals first
 * rejects a pair where only one side has stream information, then compares all five sections
 * through their == operators; GetHashCode uses the same five sections. DeepClone clones each
 * section that is present and leaves absent ones null, so the copy marks the same sections as
 * unchanged.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Device Context Information.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Device Context Information.")]
    public class Information : IEquatable<Information>, IDeepCloneable
    {
        /// <summary>
        /// Device static information (cannot be changed). If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "StaticInformation", Description = "Device static information (cannot be changed). If this field is null, it hasn't changed.")]
        public StaticInformation StaticInformation { get; set; }

        /// <summary>
        /// Device versions information: Device | OS | Firmware. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "VersionsInformation", Description = "Device versions information: Device | OS | Firmware. If this field is null, it hasn't changed.")]
        public InformationVersions VersionsInformation { get; set; }

        /// <summary>
        /// Device generic information. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "GenericInformation", Description = "Device generic information. If this field is null, it hasn't changed.")]
        public GenericInformation GenericInformation { get; set; }

        /// <summary>
        /// Device Pipeline information. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "PipelineInformation", Description = "Device Pipeline information. If this field is null, it hasn't changed.")]
        public PipelineInformation PipelineInformation { get; set; }

        /// <summary>
        /// Device Stream information. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "StreamsInformation", Description = "Device Stream information. If this field is null, it hasn't changed.")]
        public StreamInformation StreamsInformation { get; set; }

        /// <summary>
        /// The object cast gives reference comparison, which avoids recursion; a null left equals
        /// only a null right.
        /// </summary>
        public static bool operator ==(Information left, Information right) => left?.Equals(right) ?? ((object) right == null);
        public static bool operator !=(Information left, Information right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Information);
        public bool Equals(Information other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only the stream section gets this early check. When exactly one side has it, the
            // objects are unequal without looking at the other sections.
            if ((StreamsInformation is null && other.StreamsInformation is not null) || 
                (StreamsInformation is not null && other.StreamsInformation is null))
            {
                return false;
            }

            // Each section uses its own type's == operator, which compares by value if that type
            // overloads it and by reference otherwise.
            return StaticInformation == other.StaticInformation &&
                VersionsInformation == other.VersionsInformation &&
                GenericInformation == other.GenericInformation &&
                PipelineInformation == other.PipelineInformation &&
                StreamsInformation == other.StreamsInformation;
        }

        /// <summary>
        /// Hashes the same five sections that Equals compares, passing null sections to the builder
        /// as they are.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(this.StaticInformation);
            hashCodeBuilder.Add(this.VersionsInformation);
            hashCodeBuilder.Add(this.GenericInformation);
            hashCodeBuilder.Add(this.PipelineInformation);
            hashCodeBuilder.Add(this.StreamsInformation);

            return hashCodeBuilder;
        }

        /// <summary>
        /// Deep clone an Information.
        /// </summary>
        /// <returns>A deep cloned object.</returns>
        public object DeepClone()
        {
            if (this is null)
            {
                return null;
            }

            // The null-conditional calls keep an absent section null instead of calling
            // DeepCloneInferred on it, so the clone reports the same sections as unchanged.
            return new Information()
            {
                StaticInformation = this.StaticInformation?.DeepCloneInferred<StaticInformation>(),
                VersionsInformation = this.VersionsInformation?.DeepCloneInferred<InformationVersions>(),
                GenericInformation = this.GenericInformation?.DeepCloneInferred<GenericInformation>(),
                PipelineInformation = this.PipelineInformation?.DeepCloneInferred<PipelineInformation>(),
                StreamsInformation = this.StreamsInformation?.DeepCloneInferred<StreamInformation>(),
            };
        }
    }
}
