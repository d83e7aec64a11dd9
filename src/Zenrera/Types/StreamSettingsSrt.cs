/*
 * Holds mode, address, port, latency, encryption, passphrase and overhead as a data contract, with
 * value equality over all seven, a hash over the same seven and a copy routine that DeepClone()
 * applies to a new instance.
 */
using System;
using System.Runtime.Serialization;
using Zenrera.Types;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class StreamSettingsSrt : IEquatable<StreamSettingsSrt>, IDeepCloneable
    {
        /// <summary>
        /// Explicit Names fix the serialized keys to these lowercase forms.
        /// </summary>
        [DataMember(Name = "mode")]
        public string Mode { get; set; }
        [DataMember(Name = "address")]
        public string Address { get; set; }
        [DataMember(Name = "port")]
        public int Port { get; set; }
        [DataMember(Name = "latency")]
        public int Latency { get; set; }
        [DataMember(Name = "encryption")]
        public string Encryption { get; set; }
        [DataMember(Name = "passphrase")]
        public string Passphrase { get; set; }
        [DataMember(Name = "overhead")]
        public int Overhead { get; set; }

        public static bool operator ==(StreamSettingsSrt left, StreamSettingsSrt right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(StreamSettingsSrt left, StreamSettingsSrt right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamSettingsSrt);
        }

        public bool Equals(StreamSettingsSrt other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Runtime types must match exactly, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return Mode == other.Mode && Address == other.Address && Latency == other.Latency && Encryption == other.Encryption && Passphrase == other.Passphrase && Overhead == other.Overhead && Port == other.Port;
        }

        public override int GetHashCode()
        {
            // String lines use ?? 0, so a null Address, Encryption or Passphrase resets the hash
            // to 0, while the int lines always add. Example: all strings null, Port 9000, Latency
            // 120, Overhead 25 gives 0, 0, 9000, 36000 + 120 = 36120, then 0, 0, and finally 25.
            int hash = Mode?.GetHashCode() ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Address?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Port.GetHashCode();
            hash = (hash << 2 | hash >> (32 - 2)) + Latency.GetHashCode();
            hash = ((hash << 2 | hash >> (32 - 2)) + Encryption?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Passphrase?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Overhead.GetHashCode();
            return hash;
        }

        /// <summary>
        /// obj must not be null; all seven members are overwritten, and copying string references
        /// suffices because strings are immutable.
        /// </summary>
        public StreamSettingsSrt DeepClone(StreamSettingsSrt obj)
        {
            obj.Mode = this.Mode;
            obj.Address = this.Address;
            obj.Port = this.Port;
            obj.Latency = this.Latency;
            obj.Encryption = this.Encryption;
            obj.Passphrase = this.Passphrase;
            obj.Overhead = this.Overhead;
            return obj;
        }

        /// <summary>
        /// A subclass that does not override this gets a plain StreamSettingsSrt.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new StreamSettingsSrt());
        }
    }
}
