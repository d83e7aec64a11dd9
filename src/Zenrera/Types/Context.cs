/*
 * Bundles an SSDP record, device details and the active stream setting into one data-contract
 * object. Equality and hashing read all three properties, and copying uses each member's own
 * DeepClone. A new member must be added to Equals, GetHashCode and DeepClone together.
 */
using System.Runtime.Serialization;
namespace Zenrera.Types {
    [System.Serializable]
    [DataContract]
    public class Context : System.IEquatable<Context>, IDeepCloneable {
        /// <summary>
        /// Serialized under the contract name Ssdp rather than the property name, so renaming the
        /// property leaves the serialized name unchanged.
        /// </summary>
        [DataMember(Name = "Ssdp")]
        public SsdpInfo ssdpInfo { get; set; }
        [DataMember(Name = "DevInfo")]
        public DeviceInfo deviceInfo { get; set; }
        [DataMember(Name = "ActiveStream")]
        public SettingsStreamActive streamActive { get; set; }
        public static bool operator==(Context left, Context right) {
            // The reference check comes first, so two nulls compare equal without calling Equals
            // on a null.
            if ((object) left == (object) right) {
                return true;
            } else if ((object) left == null || (object) right == null) {
                return false;
            } else {
                return left.Equals(right);
            }
        }
        public static bool operator!=(Context left, Context right) {
            return !(left == right);
        }
        public override bool Equals(object obj) {
            return Equals(obj as Context);
        }
        public bool Equals(Context other) {
            if ((object) other == null) {
                return false;
            } else if ((object) this == (object) other) {
                return true;
            } else if (this.GetType() != other.GetType()) {
                return false;
            } else return deviceInfo == other.deviceInfo && ssdpInfo == other.ssdpInfo && streamActive == other.streamActive;
        }
        public override int GetHashCode() {
            int hash = deviceInfo?.GetHashCode() ?? 0;
            int? ssdpHash = ssdpInfo?.GetHashCode();
            // Rotates the running hash left two bits before adding. A null ssdpInfo resets hash to
            // 0 and drops deviceInfo's part. Example: deviceInfo null, ssdp hash 5, stream hash 3
            // gives 0+5=5, then 20+3=23.
            hash = ssdpHash.HasValue ? (hash << 2 | hash >> 30) + ssdpHash.GetValueOrDefault() : 0;
            int? streamHash = streamActive?.GetHashCode();
            // Likewise, a null streamActive makes the whole result 0.
            hash = streamHash.HasValue ? (hash << 2 | hash >> 30) + streamHash.GetValueOrDefault() : 0;
            return hash;
        }
        /// <summary>
        /// Throws on null, overwrites all three members of obj with deep copies of this instance's
        /// values, and returns obj.
        /// </summary>
        public Context DeepClone(Context obj) {
            if ((object) obj == null) {
                throw new System.ArgumentNullException(nameof(obj));
            }
            obj.deviceInfo = deviceInfo?.DeepClone() as DeviceInfo;
            obj.streamActive = streamActive?.DeepClone() as SettingsStreamActive;
            obj.ssdpInfo = ssdpInfo?.DeepClone() as SsdpInfo;
            return obj;
        }

        public virtual object DeepClone() {
            // Fills a fresh Context through the overload, so callers get a new instance rather
            // than this one.
            return DeepClone(new Context());
        }
    }
}
