/*
 * Holds base device statistics, a mark value plus CPU and process usage, serialized with
 * protobuf-net, with the two derived statistics types tagged 1 and 2. Equality, hashing and
 * cloning cover the same three members. The IEqualityComparer methods add null handling on top, so
 * an instance can serve as a comparer.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Garvevik.Types
{
    [ProtoContract]
    [ProtoInclude(1, typeof(DecoderStatistics))]
    [ProtoInclude(2, typeof(EncoderStatistics))]
    public class DeviceStatistics : IEqualityComparer<DeviceStatistics>, IEquatable<DeviceStatistics>, IDeepCloneable
    {

        [ProtoMember(3)]
        public long Mark { get; set; }

        [ProtoMember(4)]
        public float CpuUsage { get; set; }

        [ProtoMember(5)]
        public float ProcessUsage { get; set; }

        public static bool operator ==(DeviceStatistics? left, DeviceStatistics? right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(DeviceStatistics left, DeviceStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DeviceStatistics);
        }

        /// <summary>
        /// The floats are compared exactly with ==, so a tiny rounding difference makes two
        /// snapshots unequal. A NaN usage value never equals another instance's NaN.
        /// </summary>
        public bool Equals(DeviceStatistics? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            return this.Mark == other.Mark &&
                this.CpuUsage == other.CpuUsage &&
                this.ProcessUsage == other.ProcessUsage;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;

                hash = hash * 23 + Mark.GetHashCode();

                hash = hash * 23 + CpuUsage.GetHashCode();
                hash = hash * 23 + ProcessUsage.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// Unlike the instance Equals, two nulls count as equal here, while one null against a
        /// value is unequal.
        /// </summary>
        public bool Equals(DeviceStatistics? deviceStatistics1, DeviceStatistics? deviceStatistics2)
        {
            if ( deviceStatistics1 != null)
            {
                return deviceStatistics1.Equals(deviceStatistics2);
            }
            else
            {
                return deviceStatistics2 == null;
            }
        }

        /// <summary>
        /// A null argument hashes to 0, matching the null handling in the comparer Equals.
        /// </summary>
        public int GetHashCode(DeviceStatistics deviceStatistics)
        {
            if (deviceStatistics != null)
            {
                return deviceStatistics.GetHashCode();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Virtual, so derived statistics return their own kind via the protected overload. That
        /// overload copies the three members into the given instance, or returns null for a null
        /// one.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new DeviceStatistics());
        }

        protected DeviceStatistics DeepClone(DeviceStatistics obj)
        {
            if(obj == null)
            {
                return null;
            }
            else
            {
                obj.Mark = Mark;

                obj.CpuUsage = CpuUsage;

                obj.ProcessUsage = ProcessUsage;

                return obj;
            }
        }
        
    }
}
