/*
 * Holds a device's time settings (uptime and clock text, NTP switch and server, time zone and DST
 * flag) for DataContract serialization under lowercase keys. It gives value equality across all
 * six properties and a property-by-property copy through IDeepCloneable.
 */
using System;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using Garvevik.WebServiceModel;

namespace Zenrera.Types
{
    [Serializable, DataContract]
    public class TimeSettings
        : IEquatable<TimeSettings>, IDeepCloneable
    {
        [DataMember(Name="uptime")]
        public string Uptime { get; set; }

        [DataMember(Name="time")]
        public string Time { get; set; }

        [DataMember(Name="ntpenable")]
        public bool Ntpenable { get; set; }

        [DataMember(Name="ntpserver")]
        public string Ntpserver { get; set; }

        [DataMember(Name="timezone")]
        public string Timezone { get; set; }

        [DataMember(Name="dst")]
        public bool Dst { get; set; }

        /// <summary>
        /// Uptime is part of the comparison, so two snapshots that differ only in their uptime text
        /// are not equal.
        /// </summary>
        public bool Equals(TimeSettings other)
        {
            if (other == null) return false;
            return true
                   && Uptime == other.Uptime
                   && Time == other.Time
                   && Ntpenable == other.Ntpenable
                   && Ntpserver == other.Ntpserver
                   && Timezone == other.Timezone
                   && Dst == other.Dst;
        }

        /// <summary>
        /// The as cast yields null for any object that is not a TimeSettings, and
        /// Equals(TimeSettings) then returns false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as TimeSettings);
        /// <summary>
        /// Null strings hash as 0 and the two bools add their own hashes; all six are combined with
        /// XOR, the same fields that Equals compares, so equal objects get equal hashes.
        /// </summary>
        public override int GetHashCode() =>
            (Uptime?.GetHashCode() ?? 0)
            ^ (Time?.GetHashCode() ?? 0)
            ^ Ntpenable.GetHashCode()
            ^ (Ntpserver?.GetHashCode() ?? 0)
            ^ (Timezone?.GetHashCode() ?? 0)
            ^ Dst.GetHashCode();
        public TimeSettings DeepClone(TimeSettings obj)
        {
            obj = new TimeSettings();
            obj.Uptime = Uptime;
            obj.Time = Time;
            obj.Ntpenable = Ntpenable;
            obj.Ntpserver = Ntpserver;
            obj.Timezone = Timezone;
            obj.Dst = Dst;
            return obj;
        }

        public virtual object DeepClone() => DeepClone(new TimeSettings());
    }
}
