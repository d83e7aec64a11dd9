namespace SV2.Types
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class to define SV2.Types.TimeSettings container.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TimeSettings : IEquatable<TimeSettings>, IDeepCloneable
    {
        #region TimeSettings Class Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSettings" /> class.
        /// </summary>
        public TimeSettings()
        {
            // A new instance defaults to America_Toronto with NTP off, and an empty address rather
            // than null.
            this.TimeZone = DeviceTimeZone.America_Toronto;
            this.NTPServerEnabled = false;
            this.NTPServerAddress = string.Empty;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the Device Time Zone.
        /// The Device Time Zone.
        /// </summary>
        [DataMember]
        public DeviceTimeZone TimeZone { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the NTP Server is enabled.
        /// A NTP server runs on a host system.
        /// </summary>
        [DataMember]
        public bool NTPServerEnabled { get; set; }

        /// <summary>
        /// Gets or sets the NTP Server Address.
        /// Should be an IP address or DNS Name e.g., north-america.pool.ntp.org.
        /// </summary>
        [DataMember]
        public string NTPServerAddress { get; set; }
        #endregion

        #region Instance Methods
        #region Overloaded operators == and !=

        /// <summary>
        /// Implements the operator .
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(TimeSettings left, TimeSettings right)
        {
            // Both-null and same-instance cases end here by reference. Equals is reached only with
            // two non-null operands.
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
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(TimeSettings left, TimeSettings right)
        {
            return !(left == right);
        }
        #endregion

        #region Operator: TimeSettings Equals Object Method

        /// <summary>
        /// Check to see if this TimeSettings is Equal to object checked.
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>
        /// True if the objects are equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as TimeSettings);
        }
        #endregion

        #region Operator: TimeSettings Equals Object Type Method

        /// <summary>
        /// Check to see if this TimeSettings is Equal to object checked.
        /// </summary>
        /// <param name="other">Object to check.</param>
        /// <returns>
        /// True if the objects are equal.
        /// </returns>
        public bool Equals(TimeSettings other)
        {
            // Check for null value passed.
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

            // The address counts even while NTP is disabled. It is compared ordinally and
            // case-sensitively, and null differs from empty.
            return (this.TimeZone == other.TimeZone) && (this.NTPServerEnabled == other.NTPServerEnabled) && (this.NTPServerAddress == other.NTPServerAddress);
        }
        #endregion

        /// <summary>
        /// Combines fields in the order Equals compares them, so equal settings hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = 2;

            int hashCode = this.TimeZone.GetHashCode();

            // rotate hash left by factor bits and add the next value
            var hash1 = ((hashCode << factor) | (hashCode >> (32 - factor))) + (this.NTPServerEnabled.GetHashCode());

            var hash2 = ((hash1 << factor) | (hash1 >> (32 - factor))) + this.NTPServerAddress?.GetHashCode() ?? 0;

            return hash2;
        }
        #endregion

        #region Cloneable interface methods

        /// <summary>
        /// The object initializer runs after the constructor, so the defaults are set and then
        /// replaced. The copy is always a base TimeSettings.
        /// </summary>
        public virtual object DeepClone() => new TimeSettings { TimeZone = this.TimeZone, NTPServerEnabled = this.NTPServerEnabled, NTPServerAddress = this.NTPServerAddress };

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Timezone = {0}{3} NTP Enabled = {1}{3} NTP Address = {2}{3}", this.TimeZone.ToString(), this.NTPServerEnabled, this.NTPServerAddress, Environment.NewLine);
        #endregion
    }
}
