/*
 * Holds a port, a name and a multicast flag as a data contract, with value equality over all
 * three, a hash over the same three and a copy routine that DeepClone() applies to a new instance.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class StreamSettingsRtsp : IEquatable<StreamSettingsRtsp>, IDeepCloneable
    {
        [DataMember(Name = "port")]
        public int Port { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "multicast")]
        public bool Multicast { get; set; }

        public static bool operator ==(StreamSettingsRtsp left, StreamSettingsRtsp right)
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

        public static bool operator !=(StreamSettingsRtsp left, StreamSettingsRtsp right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamSettingsRtsp);
        }

        public bool Equals(StreamSettingsRtsp other)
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

            return Port == other.Port && Name == other.Name && Multicast == other.Multicast;
        }

        public override int GetHashCode()
        {
            int hash = Port.GetHashCode();
            // A null Name makes the int? sum null and ?? 0 sets the hash to 0, so Port's
            // contribution is lost and only Multicast's hash is added after it.
            hash = ((hash << 2 | hash >> (32 - 2)) + Name?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Multicast.GetHashCode();
            return hash;
        }

        /// <summary>
        /// obj must not be null; all three members are copied and obj is returned.
        /// </summary>
        public StreamSettingsRtsp DeepClone(StreamSettingsRtsp obj)
        {
            obj.Port = this.Port;
            obj.Name = this.Name;
            obj.Multicast = this.Multicast;
            return obj;
        }

        /// <summary>
        /// A subclass that does not override this gets a plain StreamSettingsRtsp.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new StreamSettingsRtsp());
        }
    }
}
