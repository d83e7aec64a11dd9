/*
 * Holds the counters of one module, compared on all five members and hashed from the same five.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Work done by one pipeline module since it started.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ModuleStatistics : IEquatable<ModuleStatistics>, IDeepCloneable
    {
        [DataMember]
        public Guid ModuleID { get; set; }
        [DataMember]
        public string ModuleType { get; set; }
        [DataMember]
        public long TimeSinceModuleStart { get; set; }
        [DataMember]
        public long BuffersProcessedCount { get; set; }
        [DataMember]
        public long BytesProcessedCount { get; set; }

        public override bool Equals(object obj) => Equals(obj as ModuleStatistics);

        /// <summary>
        /// Equal only when every member matches, so two snapshots of the same module with different
        /// counts differ.
        /// </summary>
        public bool Equals(ModuleStatistics other)
        {
            return other is not null && ModuleID == other.ModuleID && ModuleType == other.ModuleType && TimeSinceModuleStart == other.TimeSinceModuleStart
                && BuffersProcessedCount == other.BuffersProcessedCount && BytesProcessedCount == other.BytesProcessedCount;
        }

        public override int GetHashCode() => HashCode.Combine(ModuleID, ModuleType, TimeSinceModuleStart, BuffersProcessedCount, BytesProcessedCount);

        /// <summary>
        /// A shallow copy is a full copy here: the Guid and the longs are values and the string
        /// cannot change, so nothing mutable is shared.
        /// </summary>
        public object DeepClone() => MemberwiseClone();
    }
}
