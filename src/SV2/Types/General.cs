/*
 * Holds the change marks of the unit context parts and the unit's clock, compared field by field
 * and copied deeply. Two instances are equal only when all ten members match, and a copy made by
 * DeepClone shares no SystemTime with its source, so changing one side's time leaves the other
 * untouched.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// General part of the unit context: the marks of the other parts (each changes when its part
    /// changes), and the unit's time.
    /// </summary>
    [Serializable]
    [DataContract]
    public class General : IEquatable<General>, IDeepCloneable
    {
        [DataMember]
        public long BootMark { get; set; }
        [DataMember]
        public long GeneralMark { get; set; }
        [DataMember]
        public long InfoMark { get; set; }
        [DataMember]
        public long SettingsMark { get; set; }
        [DataMember]
        public long DynamicSettingsMark { get; set; }
        [DataMember]
        public long StatisticsMark { get; set; }
        [DataMember]
        public long LogMark { get; set; }
        [DataMember]
        public long UserAccountMark { get; set; }
        [DataMember]
        public SystemTime UtcTime { get; set; }
        [DataMember]
        public TimeSpan UtcOffset { get; set; }

        /// <summary>
        /// Null equals only null; otherwise the left side's Equals decides.
        /// </summary>
        public static bool operator ==(General left, General right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(General left, General right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as General);

        public bool Equals(General other)
        {
            // The static object.Equals lets two null times match, and a null time never matches a
            // set one.
            return other is not null && BootMark == other.BootMark && GeneralMark == other.GeneralMark && InfoMark == other.InfoMark
                && SettingsMark == other.SettingsMark && DynamicSettingsMark == other.DynamicSettingsMark
                && StatisticsMark == other.StatisticsMark && LogMark == other.LogMark && UserAccountMark == other.UserAccountMark
                && Equals(UtcTime, other.UtcTime) && UtcOffset == other.UtcOffset;
        }

        public override int GetHashCode()
        {
            // HashCode.Combine takes at most eight values, so the ten members are hashed in two
            // groups of five and the two results are combined.
            return HashCode.Combine(HashCode.Combine(BootMark, GeneralMark, InfoMark, SettingsMark, DynamicSettingsMark),
                HashCode.Combine(StatisticsMark, LogMark, UserAccountMark, UtcTime, UtcOffset));
        }

        public object DeepClone()
        {
            // MemberwiseClone already copies the longs and the TimeSpan; only UtcTime is a
            // reference that must be replaced.
            var obj = (General)MemberwiseClone();
            obj.UtcTime = UtcTime?.DeepClone() as SystemTime;
            return obj;
        }
    }
}
