using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Decoder.ContextDetails.Types;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Immutable once built, since every setter is private; new values require a new instance.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Fixed latency status of an output.")]
    public class FixedLatencyStatus : IEquatable<FixedLatencyStatus>, IDeepCloneable
    {
        /// <summary>
        /// All latencies are in microseconds and unsigned, so a negative value cannot be
        /// represented.
        /// </summary>
        public FixedLatencyStatus(FixedLatencyStatusType statusType, uint fixedLatencyUsec, uint minLatencyUsec, uint maxLatencyUsec)
        {
            StatusType = statusType;
            FixedLatencyUsec = fixedLatencyUsec;
            MinLatencyUsec = minLatencyUsec;
            MaxLatencyUsec = maxLatencyUsec;
        }

        /// <summary>
        /// The fixed latency status type.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "StatusType", Description = "The fixed latency status type.")]
        public FixedLatencyStatusType StatusType { get; private set; }

        /// <summary>
        /// The requested fixed latency.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "FixedLatencyUsec", Description = "The requested fixed latency.")]
        public uint FixedLatencyUsec { get; private set; }

        /// <summary>
        /// The minimum latency that can be fixed by the display module.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "MinLatencyUsec", Description = "The minimum latency that can be fixed by the display module.")]
        public uint MinLatencyUsec { get; private set; }

        /// <summary>
        /// The maximum latency that can be fixed by the display module.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "MaxLatencyUsec", Description = "The maximum latency that can be fixed by the display module.")]
        public uint MaxLatencyUsec { get; private set; }

        /// <summary>
        /// Every field is a value type, so copying them through the constructor gives a full
        /// independent copy.
        /// </summary>
        public object DeepClone()
        {
            return new FixedLatencyStatus(this.StatusType, this.FixedLatencyUsec, this.MinLatencyUsec, this.MaxLatencyUsec);
        }

        /// <summary>
        /// A null argument throws NullReferenceException here, unlike the null checks in the
        /// sibling types. Equals(object) and GetHashCode are overridden to match, so hashed
        /// collections compare by value.
        /// </summary>
        public bool Equals(FixedLatencyStatus other)
        {
            return StatusType.Equals(other.StatusType)
                && FixedLatencyUsec.Equals(other.FixedLatencyUsec) 
                && MinLatencyUsec.Equals(other.MinLatencyUsec) 
                && MaxLatencyUsec.Equals(other.MaxLatencyUsec);
        }

        public override bool Equals(object obj)
        {
            var other = obj as FixedLatencyStatus;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = StatusType.GetHashCode();
                hash = (hash * 397) ^ FixedLatencyUsec.GetHashCode();
                hash = (hash * 397) ^ MinLatencyUsec.GetHashCode();
                hash = (hash * 397) ^ MaxLatencyUsec.GetHashCode();
                return hash;
            }
        }
    }
}
