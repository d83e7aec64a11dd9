/*
 * Reports an output's fixed-latency status type together with the requested latency and the
 * minimum and maximum latency the display module can fix. Every setter is private, so the values
 * can only be set through the constructor, and instances cannot be changed from outside. DeepClone
 * rebuilds an instance from the same four values, and Equals and GetHashCode both cover those
 * four.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

using SV2.Types.Extensions;

using static SV2.Types.Decoder.ContextDetails.Types;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Fixed latency status of an output.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Fixed latency status of an output.")]
    public class FixedLatencyStatus : IEquatable<FixedLatencyStatus>, IDeepCloneable
    {
        /// <summary>
        /// Stores the four arguments as given. No order between the minimum, fixed and maximum
        /// latency is enforced here.
        /// </summary>
        public FixedLatencyStatus(FixedLatencyStatusType statusType, uint fixedLatencyUsec, uint minLatencyUsec,
            uint maxLatencyUsec)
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
        [ApiMember(Name = "StatusType", Description = "The fixed latency status type.")]
        public FixedLatencyStatusType StatusType { get; private set; }

        /// <summary>
        /// The requested fixed latency.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "FixedLatencyUsec", Description = "The requested fixed latency.")]
        public uint FixedLatencyUsec { get; private set; }

        /// <summary>
        /// The minimum latency that can be fixed by the display module.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "MinLatencyUsec", Description = "The minimum latency that can be fixed by the display module.")]
        public uint MinLatencyUsec { get; private set; }

        /// <summary>
        /// The maximum latency that can be fixed by the display module.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "MaxLatencyUsec", Description = "The maximum latency that can be fixed by the display module.")]
        public uint MaxLatencyUsec { get; private set; }

        /// <summary>
        /// Every member is a value type, so passing them to the constructor yields a fully
        /// independent copy.
        /// </summary>
        public object DeepClone()
        {
            return new FixedLatencyStatus(StatusType, FixedLatencyUsec, MinLatencyUsec,
                MaxLatencyUsec);
        }

        /// <summary>
        /// Compares all four members, and a null argument is never equal. The class declares no ==
        /// operator, so == between two instances still compares references.
        /// </summary>
        public bool Equals(FixedLatencyStatus other)
        {
            return (other is not null) &&
                   (StatusType == other.StatusType) &&
                   (FixedLatencyUsec == other.FixedLatencyUsec) &&
                   (MinLatencyUsec == other.MinLatencyUsec) &&
                   (MaxLatencyUsec == other.MaxLatencyUsec);
        }

        public override bool Equals(object obj) => Equals(obj as FixedLatencyStatus);

        /// <summary>
        /// Combines the same four members that Equals compares, so equal statuses give equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(StatusType, FixedLatencyUsec, MinLatencyUsec, MaxLatencyUsec);
    }
}
