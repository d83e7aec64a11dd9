/*
 * Holds an ip string and an int port as a data contract, with value equality, a hash over both and
 * a copy routine that DeepClone() applies to a new instance.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class StreamSettingsTs : IEquatable<StreamSettingsTs>, IDeepCloneable
    {
        [DataMember(Name = "ip")]
        public string Ip { get; set; }
        [DataMember(Name = "port")]
        public int Port { get; set; }

        public static bool operator ==(StreamSettingsTs left, StreamSettingsTs right)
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

        public static bool operator !=(StreamSettingsTs left, StreamSettingsTs right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamSettingsTs);
        }

        public bool Equals(StreamSettingsTs other)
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

            return Ip == other.Ip && Port == other.Port;
        }

        public override int GetHashCode()
        {
            // A null Ip starts the hash at 0 and the port is then added to the shifted value.
            // Example: Ip null, Port 5000 gives 0 shifted plus 5000, so 5000, since an int hashes
            // to itself.
            int hash = Ip?.GetHashCode() ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Port.GetHashCode();
            return hash;
        }

        /// <summary>
        /// obj must not be null; both members are copied and obj is returned.
        /// </summary>
        public StreamSettingsTs DeepClone(StreamSettingsTs obj)
        {
            obj.Ip = this.Ip;
            obj.Port = this.Port;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new StreamSettingsTs());
        }
    }
}
