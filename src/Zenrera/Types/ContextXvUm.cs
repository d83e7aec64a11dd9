/*
 * Bundles a device's stream settings for several transports with its device info, discovery info,
 * activity and status into one value object. Equals compares every property through that property
 * type's == operator, and GetHashCode folds a subset of the properties into one int. DeepClone
 * creates a new instance and fills it with a deep copy of each property, so the copy can change
 * without touching the source.
 */
using System;

namespace Zenrera.Types
{
    public class ContextXvUm :  IEquatable<ContextXvUm>, IDeepCloneable
    {
        #region Properties
        public StreamSettingsTs TsSettings { get; set; }
        public StreamSettingsRtmp RtmpSettings { get; set; }
        public StreamSettingsRtp RtpSettings { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public SettingsStreamActive StreamActive { get; set; }
        public SsdpInfo SsdpInfo { get; set; }
        public StreamStatus StreamStatus { get; set; }
        public StreamSettingsRtsp RtspSettings { get; set; }
        public StreamSettingsSrt SrtSettings { get; set; }
        public SV2Client.UnitUri Uri { get; set; }
        #endregion

        #region IEquatable overrides

        #region Operators

        /// <summary>
        /// ReferenceEquals returns true for the same instance and also when both sides are null, so
        /// Equals is reached only when both objects are non-null.
        /// </summary>
        public static bool operator ==(ContextXvUm left, ContextXvUm right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;

            return left.Equals(right);
        }

        public static bool operator !=(ContextXvUm left, ContextXvUm right)
        {
            return !(left == right);
        }
        #endregion

        public override bool Equals(object obj) => Equals(obj as ContextXvUm);

        public bool Equals(ContextXvUm other)
        {
            if (other is null) return false;

            if (ReferenceEquals(this, other)) return true;

            // The runtime types must match exactly, so an instance of a derived class never equals
            // a plain ContextXvUm, even when every property matches.
            if (GetType() != other.GetType()) return false;

            // Each == calls that property type's own operator. For StreamStatus this compares
            // Status values, so two separate but equal objects still count as equal.
            return ((DeviceInfo == other.DeviceInfo) && (SsdpInfo == other.SsdpInfo) 
                && (StreamStatus == other.StreamStatus) && RtspSettings ==other.RtspSettings &&
                StreamActive == other.StreamActive && TsSettings == other.TsSettings && RtpSettings == other.RtpSettings 
                && SrtSettings == other.SrtSettings && RtmpSettings == other.RtmpSettings && Uri == other.Uri);
           
        }


        /// <summary>
        /// Equals compares StreamStatus and RtmpSettings, but the hash leaves them out, which still
        /// gives equal objects equal hashes. Each step shifts the running hash left by two and ORs
        /// in its top bits before the next property's hash is added, so a running hash of 1 becomes
        /// 4 first.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = DeviceInfo?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + StreamActive?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + SsdpInfo?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + RtspSettings?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + TsSettings?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + RtpSettings?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + SrtSettings?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + Uri?.GetHashCode() ?? 0;
            return hash;
        }
        #endregion

        #region DeepClone
        /// <summary>
        /// obj must be non-null. Each property is a deep copy of this instance's, and obj is
        /// returned for chaining.
        /// </summary>
        public ContextXvUm DeepClone(ContextXvUm obj)
        {
            // Because of ?., a null property stays null in the copy. The as cast gives null if a
            // property's DeepClone returns an object of some other type.
            obj.DeviceInfo = DeviceInfo?.DeepClone() as DeviceInfo;
            obj.StreamActive = StreamActive?.DeepClone() as SettingsStreamActive;
            obj.SsdpInfo = SsdpInfo?.DeepClone() as SsdpInfo;
            obj.StreamStatus = StreamStatus?.DeepClone() as StreamStatus;
            obj.RtspSettings = RtspSettings?.DeepClone() as StreamSettingsRtsp;
            obj.TsSettings = TsSettings?.DeepClone() as StreamSettingsTs;
            obj.RtpSettings = RtpSettings?.DeepClone() as StreamSettingsRtp;
            obj.RtmpSettings = RtmpSettings?.DeepClone() as StreamSettingsRtmp;
            obj.SrtSettings = SrtSettings?.DeepClone() as StreamSettingsSrt;
            obj.Uri = Uri?.DeepClone();
            return obj;
        }

        public virtual object DeepClone()
        {
            // Entry point for IDeepCloneable. It creates the target instance and lets the typed
            // overload do the copying.
            return this.DeepClone(new ContextXvUm());
        }
        #endregion
    }
}
