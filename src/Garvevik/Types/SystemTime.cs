/*
 * Holds a date and time as seven separate integer fields, which protobuf serializes under tags 1
 * to 7, and copies them from a DateTime's calendar parts. Equality, == and != all go through
 * ToString, and so does the hash code: two instances match when their runtime types are the same
 * and their formatted text matches. DeepClone is a memberwise copy, which gives an independent
 * instance here because every field is an int.
 */
using ProtoBuf;
using System;

namespace Garvevik.Types
{
    /// <summary>
    /// A date and time as calendar fields, as the unit keeps and sets its clock. The kind of the
    /// DateTime it is made from is not kept.
    /// </summary>
    [ProtoContract]
    public class SystemTime : IEquatable<SystemTime>, IDeepCloneable
    {
        public SystemTime()
        {
        }

        /// <summary>
        /// Sub-millisecond ticks are dropped, because DateTime.Millisecond holds only whole
        /// milliseconds, 0 to 999.
        /// </summary>
        public SystemTime(DateTime dateTime)
        {
            Year = dateTime.Year;
            Month = dateTime.Month;
            Day = dateTime.Day;
            Hour = dateTime.Hour;
            Minute = dateTime.Minute;
            Second = dateTime.Second;
            Millisecond = dateTime.Millisecond;
        }

        [ProtoMember(1)]
        public int Year { get; set; }

        [ProtoMember(2)]
        public int Month { get; set; }

        [ProtoMember(3)]
        public int Day { get; set; }

        [ProtoMember(4)]
        public int Hour { get; set; }

        [ProtoMember(5)]
        public int Minute { get; set; }

        [ProtoMember(6)]
        public int Second { get; set; }

        [ProtoMember(7)]
        public int Millisecond { get; set; }

        public static bool operator ==(SystemTime left, SystemTime right)
        {
            // Two null references count as equal, and a null compared with an instance does not.
            // Otherwise the instance's Equals decides.
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(SystemTime left, SystemTime right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SystemTime);
        }

        public bool Equals(SystemTime other)
        {
            if (Object.ReferenceEquals(other, null) || this.GetType() != other.GetType())
            {
                return false;
            }
            // Each field is printed with a fixed minimum width, so Hour 9, Minute 5, Second 0 and
            // Millisecond 42 print as 09:05:00.042. The widths are minimums only, so a larger
            // value such as Millisecond 1234 is printed in full.
            return this.ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            // Hashing the same text that Equals compares keeps equal instances on equal hash
            // codes.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            return $"{Year:D4}-{Month:D2}-{Day:D2} {Hour:D2}:{Minute:D2}:{Second:D2}.{Millisecond:D3}";
        }

        public virtual object DeepClone()
        {
            return this.MemberwiseClone();
        }
    }
}
