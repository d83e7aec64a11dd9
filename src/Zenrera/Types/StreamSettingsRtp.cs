/*
 * Holds two int ports, an ip string and an sdp string as a data contract, with value equality over
 * all four, a hash over the same four and a copy routine that DeepClone() runs on a new instance.
 */
using System;
using System.Runtime.Serialization;
using Zenrera.Types;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class StreamSettingsRtp : IEquatable<StreamSettingsRtp>, IDeepCloneable
    {
        [DataMember(Name = "videoport")]
        public int Videoport { get; set; }
        [DataMember(Name = "audioport")]
        public int Audioport { get; set; }
        [DataMember(Name = "ip")]
        public string Ip { get; set; }
        [DataMember(Name = "sdp")]
        public string Sdp { get; set; }

        public static bool operator ==(StreamSettingsRtp left, StreamSettingsRtp right)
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

        public static bool operator !=(StreamSettingsRtp left, StreamSettingsRtp right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamSettingsRtp);
        }

        public bool Equals(StreamSettingsRtp other)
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

            return Videoport == other.Videoport && Audioport == other.Audioport && Sdp == other.Sdp && Ip == other.Ip;
        }

        public override int GetHashCode()
        {
            // Here each null string adds 0 inside the parentheses rather than making the sum null,
            // so the ports stay in the hash. Example: Videoport 5004, Audioport 5006, Ip and Sdp
            // null: 5004, then 20016 + 5006 = 25022, then 100088, then 400352.
            int hash = Videoport.GetHashCode();
            hash = (hash << 2 | hash >> (32 - 2)) + Audioport.GetHashCode();
            hash = (hash << 2 | hash >> (32 - 2)) + (Ip?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> (32 - 2)) + (Sdp?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// obj must not be null; all four members are copied and obj is returned.
        /// </summary>
        public StreamSettingsRtp DeepClone(StreamSettingsRtp obj)
        {
            obj.Videoport = this.Videoport;
            obj.Audioport = this.Audioport;
            obj.Ip = this.Ip;
            obj.Sdp = this.Sdp;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new StreamSettingsRtp());
        }
    }
}
