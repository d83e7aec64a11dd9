namespace SV2.Types
{
    using ServiceStack;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Container for system time details.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Defines a system time.")]
    public class SystemTime : IEquatable<SystemTime>, IDeepCloneable
    {
        #region SystemTime Class Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTime"/> class.
        /// A non-parameterized Constructor.
        /// </summary>
        public SystemTime()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTime"/> class.
        /// Parameterized constructor to support container initialization.
        /// </summary>
        /// <param name="dateTime">The date and time.</param>
        public SystemTime(DateTime dateTime)
        {
            // Copies calendar fields only. Ticks below a millisecond and the Kind are dropped, so
            // a local time reads back from DateTime labelled UTC without conversion. Reading
            // DateTime on a default instance throws, because Year, Month and Day are zero.
            this.Year = dateTime.Year;
            this.Month = dateTime.Month;
            this.Day = dateTime.Day;
            this.Hour = dateTime.Hour;
            this.Minute = dateTime.Minute;
            this.Second = dateTime.Second;
            this.Millisecond = dateTime.Millisecond;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the Year.
        /// The Year.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Year", Description = "The Year.")]
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets the Month.
        /// The Month.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Month", Description = "The Month.")]
        public int Month { get; set; }

        /// <summary>
        /// Gets or sets the Day.
        /// The Day.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Day", Description = "The Day.")]
        public int Day { get; set; }

        /// <summary>
        /// Gets or sets the Hour.
        /// The Hour.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Hour", Description = "The Hour.")]
        public int Hour { get; set; }

        /// <summary>
        /// Gets or sets the Minute.
        /// The Minute.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Minute", Description = "The Minute.")]
        public int Minute { get; set; }

        /// <summary>
        /// Gets or sets the Second.
        /// The Second.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Second", Description = "The Second.")]
        public int Second { get; set; }

        /// <summary>
        /// Gets or sets the Millisecond.
        /// The Millisecond.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Millisecond", Description = "The Millisecond.")]
        public int Millisecond { get; set; }

        /// <summary>
        /// Gets  the ConvertedDateTime to UTC timezone.
        /// </summary>
        /// <value>
        /// The System Date and Time as a <see cref="DateTime"/> UTC datatype.
        /// </value>
        public DateTime DateTime => new DateTime(this.Year, this.Month, this.Day, this.Hour, this.Minute, this.Second, this.Millisecond, DateTimeKind.Utc);
        #endregion

        #region Overloaded operators == and !=

        /// <summary>
        /// Defines a static operator method for equals - ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// True if both objects are equal.
        /// </returns>
        public static bool operator ==(SystemTime left, SystemTime right)
        {
            // Both-null and same-instance cases end here by reference, so Equals(SystemTime) can
            // test other == null through this operator without recursing back.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            else if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Defines a static operator method for not equals - !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// True if both objects are not equal.
        /// </returns>
        public static bool operator !=(SystemTime left, SystemTime right)
        {
            return !(left == right);
        }
        #endregion

        #region Operator: SystemTime Equals Object Method

        /// <summary>
        /// Equals the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>True if both objects are equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument that is not a SystemTime becomes null and compares unequal. Comparison
            // uses the raw fields, so components DateTime would reject, such as Month 13, compare
            // without throwing.
            return this.Equals(obj as SystemTime);
        }
        #endregion

        #region Operator: SystemTime Equals Method

        /// <summary>
        /// Checks to see if this SystemTime object is equal to object being checked.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// True if the objects are equal.
        /// </returns>
        public bool Equals(SystemTime other)
        {
            // Standard Checks
            if (other == null)
            {
                return false;
            }

            // Check to see if the types and reference are equal.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Check to see if any part of this object type is not equal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Return true if all data matches
            return this.Year == other.Year && this.Month == other.Month && this.Day == other.Day && this.Hour == other.Hour && this.Minute == other.Minute && this.Second == other.Second && this.Millisecond == other.Millisecond;
        }
        #endregion

        #region HashCode generator function

        /// <summary>
        /// int.GetHashCode returns the value itself. Below 2^30 the OR adds nothing, so the first
        /// step is Year * 4 + Month; Year 3 and Month 2 give 14.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = 2;

            int hashCode = this.Year.GetHashCode();

            // rotate hash left by factor bits and add the next value
            var hash1 = ((hashCode << factor) | (hashCode >> (32 - factor))) + (this.Month.GetHashCode());

            var hash2 = ((hash1 << factor) | (hash1 >> (32 - factor))) + (this.Day.GetHashCode());

            var hash3 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (this.Hour.GetHashCode());

            var hash4 = ((hash3 << factor) | (hash3 >> (32 - factor))) + (this.Minute.GetHashCode());

            var hash5 = ((hash4 << factor) | (hash4 >> (32 - factor))) + (this.Second.GetHashCode());

            var hash6 = ((hash5 << factor) | (hash5 >> (32 - factor))) + (this.Millisecond.GetHashCode());

            return hash6;
        }
        #endregion

        #region Cloneable interface methods

        /// <summary>
        /// Copy Constructor.
        /// Returns a fully copied instance of this object type.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// An object.
        /// </returns>
        public SystemTime DeepClone(SystemTime obj)
        {
            // Overwrites every field of the target. All fields are ints, so nothing is shared.
            obj.Year = this.Year;
            obj.Month = this.Month;
            obj.Day = this.Day;
            obj.Hour = this.Hour;
            obj.Minute = this.Minute;
            obj.Second = this.Second;
            obj.Millisecond = this.Millisecond;

            return obj;
        }

        /// <summary>
        /// Clones this instance.
        /// Performs a deep copy of the current object.
        /// </summary>
        /// <returns>An deeply copied object.</returns>
        public virtual object DeepClone() => this.DeepClone(new SystemTime());
        #endregion
    }
}
