/*
 * Describes one entry in a week-long schedule: a stream item that runs from StartInterval to
 * EndInterval, both measured from Monday 00:00:00. Equality compares the stream item by reference
 * and the two intervals by value, and the hash uses the same three fields. DeepClone copies the
 * intervals and clones the stream item into a fresh instance.
 */
using ServiceStack;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder
{
    [Serializable]
    [DataContract]
    [Api(Description = "A StreamScheduler single item. Based on a week-long representation.")]
    public class ScheduleItem : IEquatable<ScheduleItem>, IDeepCloneable
    {
        public ScheduleItem()
        {
            // Both intervals default to zero, so a new item covers an empty window at the start of
            // the week until they are set.
            StartInterval = TimeSpan.FromSeconds(0);
            EndInterval = TimeSpan.FromSeconds(0);
        }

        [DataMember]
        [ApiMember(Name = "StreamItem", Description = "The Stream item described by this Schedule Item. The ScheduleItem.StreamItem can be a FileReader, a NetReceiver, or a PlayList module.", IsRequired = true)]
        public IStreamItem StreamItem { get; set; }

        [DataMember]
        [ApiMember(Name = "StartInterval", Description = "Stream item Start interval timespan since Monday 00:00:00.", IsRequired = true)]
        public TimeSpan StartInterval { get; set; }

        [DataMember]
        [ApiMember(Name = "EndInterval", Description = "Stream item End interval timespan since Monday 00:00:00.", IsRequired = true)]
        public TimeSpan EndInterval { get; set; }

        public static bool operator ==(ScheduleItem left, ScheduleItem right)
        {
            if (ReferenceEquals(left, right))
                return true;

            // Both-null is already true from the check above, so reaching here with one null means
            // the operands differ.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(ScheduleItem left, ScheduleItem right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleItem);
        }

        public bool Equals(ScheduleItem other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a derived item never equals a base
            // ScheduleItem holding the same values.
            if (GetType() != other.GetType())
                return false;

            // Stream items count as equal only if they are the same object, not merely equal in
            // content.
            var isStreamItemEqual = ReferenceEquals(StreamItem, other.StreamItem);
            var isStartIntervalEqual = Equals(StartInterval, other.StartInterval);
            var isEndIntervalEqual = Equals(EndInterval, other.EndInterval);

            return isStreamItemEqual && isStartIntervalEqual && isEndIntervalEqual;
        }

        public override int GetHashCode()
        {
            var hash = StreamItem == null ? 0 : StreamItem.GetHashCode();
            // Each step rotates the running hash left by two bits before adding the next field, so
            // swapping the start and end values usually changes the result.
            hash = ((hash << 2) | (hash >> 30)) + StartInterval.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + EndInterval.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            // The invariant culture keeps the text the same on every machine, and a null stream
            // item prints as "None".
            return string.Format(CultureInfo.InvariantCulture, " StreamItem = {0}, StartInterval = {1}, EndInterval = {2}",
                StreamItem == null ? "None" : StreamItem.ToString(), StartInterval.ToString(), EndInterval.ToString());
        }

        public virtual object DeepClone()
        {
            // Because this method is virtual, a derived class can override it and pass its own new
            // instance to the protected overload.
            return DeepClone(new ScheduleItem());
        }

        protected ScheduleItem DeepClone(ScheduleItem obj)
        {
            if (obj == null)
                return null;

            var clone = obj as ScheduleItem;
            // A null stream item stays null because of the null-conditional call.
            clone.StreamItem = StreamItem?.DeepCloneInferred();
            // TimeSpan is a value type, so assigning it copies the interval.
            obj.StartInterval = StartInterval;
            obj.EndInterval = EndInterval;

            return obj;
        }
    }
}
