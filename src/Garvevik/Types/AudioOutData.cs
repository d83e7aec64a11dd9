/*
 * Carries a device's audio output settings (an enable flag, a volume and a mute flag) as a
 * protobuf-net contract, with value equality, hashing, text output and copying built on those
 * three fields. Equality runs from the operators and Equals(object) into Equals(AudioOutData),
 * which compares the fields, and GetHashCode mixes the same fields so equal objects hash alike.
 * Copying goes from the public DeepClone into the protected overload, which fills a fresh
 * instance.
 */
using ProtoBuf;
using System;
using System.Text;

namespace Garvevik.Types
{
    /// <summary>
    /// Holds the audio output configuration for a device
    /// </summary>
    [ProtoContract]
    public class AudioOutData : IEquatable<AudioOutData>, IDeepCloneable
    {
        public AudioOutData()
        {
        }

        public AudioOutData(bool enable, int volume, bool mute)
        {
            this.Enable = enable;
            this.Volume = volume;
            this.Mute = mute;
        }

        [ProtoMember(1)]
        public bool Enable { get; set; }

        [ProtoMember(2)]
        public bool Mute { get; set; }

        [ProtoMember(3)]
        public int Volume { get; set; }

        /// <summary>
        /// A null left operand is handled here because calling Equals on it would throw; two nulls
        /// are equal, and null against non-null is not.
        /// </summary>
        public static bool operator ==(AudioOutData left, AudioOutData right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(AudioOutData left, AudioOutData right)
        {
            return ! (left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as AudioOutData);
        }
        
        public bool Equals(AudioOutData other)
        {
            // This uses the == operator. For a non-null argument it calls Equals(null), which
            // returns false. For a null argument it returns true. The check ends after one extra
            // call.
            if (other == null)
            {
                return false;
            }
            
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            
            // The exact runtime types must match, so a derived instance never equals a base one
            // even when the fields agree.
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            
            return this.Enable == other.Enable && 
                    this.Volume == other.Volume && 
                    this.Mute == other.Mute;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + this.Enable.GetHashCode();
                hash = hash * 23 + this.Volume.GetHashCode();
                hash = hash * 23 + this.Mute.GetHashCode();

                return hash;
            }
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Enable: ").AppendLine(this.Enable.ToString());
            sb.Append("Volume: ").AppendLine(this.Volume.ToString());
            sb.Append("Mute: ").AppendLine(this.Mute.ToString());
            return sb.ToString();
        }

        public virtual object DeepClone() {
            return DeepClone(new AudioOutData());
        }

        /// <summary>
        /// Fills the given target rather than creating one, and returns null if the target is null,
        /// so a derived type can pass in its own instance.
        /// </summary>
        protected AudioOutData DeepClone(AudioOutData obj) {
            if (obj == null)
                return null;

            obj.Enable = this.Enable;
            obj.Volume = this.Volume;
            obj.Mute = this.Mute;
            
            return obj;
        }
    }
}
