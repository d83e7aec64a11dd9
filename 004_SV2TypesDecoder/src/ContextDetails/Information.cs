/*
 * Carries the device context information as five optional parts: static, version, generic,
 * pipeline and stream information. Per the field contracts, a null part means that part has not
 * changed, so null is an expected value here and not missing data. Equality compares each part
 * through its type's == operator, and the hash code is built from the same five parts. DeepClone
 * clones each part that is present and keeps nulls as nulls, so the "unchanged" markers survive
 * copying.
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
    public class Information : IEquatable<Information>, IDeepCloneable
    {
        /// <summary>
        /// Device static information (cannot be changed).
        /// If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "StaticInformation", Description = "Device static information (cannot be changed). If this field is null, it hasn't changed.")]
        public StaticInformation StaticInformation { get; set; }

        /// <summary>
        /// Device versions information: Device | OS | Firmware.
        /// If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "VersionsInformation", Description = "Device versions information: Device | OS | Firmware. If this field is null, it hasn't changed.")]
        public InformationVersions VersionsInformation { get; set; }

        /// <summary>
        /// Device generic information. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "GenericInformation", Description = "Device generic information. If this field is null, it hasn't changed.")]
        public GenericInformation GenericInformation { get; set; }

        /// <summary>
        /// Device Pipeline information. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "PipelineInformation", Description = "Device Pipeline information. If this field is null, it hasn't changed.")]
        public PipelineInformation PipelineInformation { get; set; }

        /// <summary>
        /// Device Stream information. If this field is null, it hasn't changed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "StreamsInformation", Description = "Device Stream information. If this field is null, it hasn't changed.")]
        public StreamInformation StreamsInformation { get; set; }

        /// <summary>
        /// With a null left the result is whether right is null; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Information left, Information right) =>
            left?.Equals(right) ?? right is null;

        public static bool operator !=(Information left, Information right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Information);

        public bool Equals(Information other)
        {
            if (other is null)
            {
                return false;
            }

            // The same reference returns true before any part is compared.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Returns false early when exactly one side has StreamsInformation, before the
            // part-by-part comparison below.
            if ((StreamsInformation is null && other.StreamsInformation is not null) ||
                (StreamsInformation is not null && other.StreamsInformation is null))
            {
                return false;
            }

            // Each part is compared with the == operator of its own type. The early check above
            // has already settled the case where only one stream part is null.
            return
                StaticInformation == other.StaticInformation &&
                VersionsInformation == other.VersionsInformation &&
                GenericInformation == other.GenericInformation &&
                PipelineInformation == other.PipelineInformation &&
                StreamsInformation == other.StreamsInformation;
        }

       /// <summary>
       /// Hashes the same five parts that Equals compares.
       /// </summary>
       public override int GetHashCode()
        {
            return new HashCodeBuilder()
                .Add(StaticInformation)
                .Add(VersionsInformation)
                .Add(GenericInformation)
                .Add(PipelineInformation)
                .Add(StreamsInformation);
        }

        public object DeepClone()
        {
            // Each part is cloned through DeepCloneInferred only when it is present. A null part
            // stays null, so it keeps its "unchanged" meaning in the copy.
            return this == null ? null : new Information()
            {
                StaticInformation = StaticInformation?.DeepCloneInferred(),
                VersionsInformation = VersionsInformation?.DeepCloneInferred(),
                GenericInformation = GenericInformation?.DeepCloneInferred(),
                PipelineInformation = PipelineInformation?.DeepCloneInferred(),
                StreamsInformation = StreamsInformation?.DeepCloneInferred()
            };
        }
    }
}
