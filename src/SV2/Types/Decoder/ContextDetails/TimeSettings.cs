using ServiceStack;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Device time settings.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Device time settings.")]
    public class TimeSettings : IEquatable<TimeSettings>, IDeepCloneable
    {
        /// <summary>
        /// Device time zone.
        /// </summary>
        [ApiMember(
            Name = "TimeZone",
            Description = "Device time zone."),
            ApiAllowableValues("TimeZone", typeof(DeviceTimeZone)),
            DataMember]
        public DeviceTimeZone TimeZone { get; set; } = DeviceTimeZone.America_Toronto;

        /// <summary>
        /// NTP (Network Time Protocol) server address.
        /// </summary>
        [ApiMember(Name = "NTPServerAddress", Description = "NTP (Network Time Protocol) server address."), DataMember]
        public string NTPServerAddress { get; set; } = string.Empty;

        /// <summary>
        /// Reference UTC time.
        /// </summary>
        [ApiMember(Name = "ReferenceTimeUtc", Description = "Reference UTC time."),
         DataMember]
        public SystemTime ReferenceTimeUtc { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSettings" /> class.
        /// </summary>
        public TimeSettings()
        {
        }

        /// <summary>
        /// Same null handling as the other types: two nulls are equal, and one null is not equal to
        /// an instance.
        /// </summary>
        public static bool operator ==(TimeSettings left, TimeSettings right)
        {
            return left?.Equals(right) ?? Equals(right, null);
        }

        public static bool operator !=(TimeSettings left, TimeSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TimeSettings);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TimeSettings" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="TimeSettings" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="TimeSettings" />, is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(TimeSettings other)
        {
            // Here the reference check comes first, so comparing an instance with itself returns
            // before the null test.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is null)
            {
                return false;
            }

            // NTPServerAddress uses string ==, which is ordinal and case-sensitive. A null address
            // equals only another null; it does not equal the empty default.
            return
                (TimeZone == other.TimeZone
                    && NTPServerAddress == other.NTPServerAddress
                    && ReferenceTimeUtc == other.ReferenceTimeUtc);
        }

        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();

            // Must stay in step with the three members compared in Equals.
            hashCodeBuilder.Add(TimeZone);
            hashCodeBuilder.Add(NTPServerAddress);
            hashCodeBuilder.Add(ReferenceTimeUtc);

            return hashCodeBuilder;
        }

        /// <summary>
        /// The fields are copied directly, which is a full copy here because the string is
        /// immutable. The method is virtual, so a subclass should override it to return its own
        /// type and copy its extra members.
        /// </summary>
        public virtual object DeepClone()
        {
            return new TimeSettings
            {
                TimeZone = TimeZone,
                NTPServerAddress = NTPServerAddress,
                ReferenceTimeUtc = ReferenceTimeUtc
            };
        }

        public override string ToString()
        {
            // The interpolated string is built before string.Format runs, using the current
            // culture. The invariant culture only applies to the already formatted text, so
            // ReferenceTimeUtc is rendered in the current culture.
            var invariant = CultureInfo.InvariantCulture;

            return string.Format(invariant, $"Timezone = {TimeZone.ToString()} NTP Address = {NTPServerAddress} Reference Time (UTC) = {ReferenceTimeUtc}");
        }
    }
}
