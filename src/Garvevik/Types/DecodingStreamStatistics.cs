/*
 * Carries a decode stream's state, its id and its running time and traffic counters as a
 * protobuf-net message with members numbered 1 to 9. Equals, GetHashCode and DeepClone each cover
 * all nine members, so two snapshots are equal only when every value matches. The == operator, the
 * Equals(object) override and the IEqualityComparer methods all route to
 * Equals(DecodingStreamStatistics).
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Garvevik.Types
{
    /// <summary>
    /// Implements IEqualityComparer on the data type itself, so any instance can serve as the
    /// comparer for a dictionary or set of these statistics.
    /// </summary>
    [ProtoContract]
    public class DecodingStreamStatistics : IEqualityComparer<DecodingStreamStatistics>,IEquatable<DecodingStreamStatistics>, IDeepCloneable
    {
        [ProtoMember(1)]
        public DecoderState CurrentState { get; set; }

        [ProtoMember(2)]
        public DecodeStreamId StreamId { get; set; }

        [ProtoMember(3)]
        public long ElapsedTime { get; set; }

        [ProtoMember(4)]
        public long TotalBitCount { get; set; }

        [ProtoMember(5)]
        public long TotalFrameCount { get; set; }

        [ProtoMember(6)]
        public long TotalPacketCount { get; set; }

        [ProtoMember(7)]
        public long DroppedPacketCount { get; set; }

        [ProtoMember(8)]
        public long IncompleteFrameCount { get; set; }

        [ProtoMember(9)]
        public long LateFrameCount { get; set; }

        /// <summary>
        /// A null left operand is handled here, because calling Equals on it would throw. A
        /// non-null left defers to Equals, which returns false for a null right.
        /// </summary>
        public static bool operator ==(DecodingStreamStatistics? left, DecodingStreamStatistics? right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(DecodingStreamStatistics left, DecodingStreamStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DecodingStreamStatistics);
        }

        /// <summary>
        /// Requires exact equality on every member. The counters are longs, so no tolerance
        /// applies. CurrentState and StreamId use their own == operators.
        /// </summary>
        public bool Equals(DecodingStreamStatistics? other)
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

            return this.CurrentState == other.CurrentState &&
                this.StreamId == other.StreamId &&
                this.ElapsedTime == other.ElapsedTime &&
                this.TotalBitCount == other.TotalBitCount &&
                this.TotalFrameCount == other.TotalFrameCount &&
                this.TotalPacketCount == other.TotalPacketCount &&
                this.DroppedPacketCount == other.DroppedPacketCount &&
                this.IncompleteFrameCount == other.IncompleteFrameCount &&
                this.LateFrameCount == other.LateFrameCount;
        }

        /// <summary>
        /// Mixes all nine members in declaration order using the 17/23 scheme under unchecked, so
        /// large counters fold into the int without an overflow exception. Each long's own
        /// GetHashCode already folds its 64 bits down to 32.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;

                hash = hash * 23 + CurrentState.GetHashCode();

                hash = hash * 23 + StreamId.GetHashCode();
                hash = hash * 23 + ElapsedTime.GetHashCode();
                hash = hash * 23 + TotalBitCount.GetHashCode();
                hash = hash * 23 + TotalFrameCount.GetHashCode();
                hash = hash * 23 + TotalPacketCount.GetHashCode();
                hash = hash * 23 + DroppedPacketCount.GetHashCode();
                hash = hash * 23 + IncompleteFrameCount.GetHashCode();
                hash = hash * 23 + LateFrameCount.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// Delegates to the instance Equals of the first argument.
        /// </summary>
        public bool Equals(DecodingStreamStatistics? decodingStreamStatistics1, DecodingStreamStatistics? decodingStreamStatistics2)
        {
            return decodingStreamStatistics1.Equals(decodingStreamStatistics2);
        }

        public int GetHashCode(DecodingStreamStatistics decodingStreamStatistics)
        {
            return decodingStreamStatistics.GetHashCode();
        }

        /// <summary>
        /// Members are copied by plain assignment and none is cloned in turn. If StreamId is a
        /// reference type, the copy shares it with the source.
        /// </summary>
        public object DeepClone()
        {
            return DeepClone(new DecodingStreamStatistics());
        }

        /// <summary>
        /// Returns null for a null target. Otherwise it fills the target in place and returns that
        /// same instance.
        /// </summary>
        protected DecodingStreamStatistics DeepClone(DecodingStreamStatistics obj)
        {
            if ( obj == null)
            {
                return null;
            }
            else
            {
                obj.CurrentState = this.CurrentState;

                obj.StreamId = this.StreamId;

                obj.ElapsedTime = this.ElapsedTime;

                obj.TotalBitCount = this.TotalBitCount;

                obj.TotalFrameCount = this.TotalFrameCount;

                obj.TotalPacketCount = this.TotalPacketCount;

                obj.DroppedPacketCount = this.DroppedPacketCount;

                obj.IncompleteFrameCount = this.IncompleteFrameCount;
                
                obj.LateFrameCount = this.LateFrameCount;

                return obj;
            }
        }
    }
}
