/*
 * Carries hardware readings, three float temperatures and two fan speeds, serialized under the
 * lowercase member names set in DataMember. Equals compares all five fields exactly, and the hash
 * mixes in all five, so the two stay consistent. DeepClone copies the value-type fields into a new
 * instance or one supplied by the caller.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class SystemStatus :  IEquatable<SystemStatus>, IDeepCloneable
    {
        [DataMember(Name = "soctemp")]
        public float Soctemp { get; set; }

        [DataMember(Name = "fanstemp")]
        public float Fanstemp { get; set; }

        [DataMember(Name = "fpgatemp")]
        public float Fpgatemp { get; set; }

        [DataMember(Name = "fan1speed")]
        public int Fan1speed { get; set; }

        [DataMember(Name = "fan2speed")]
        public int Fan2speed { get; set; }

        #region IEquatable overrides

        #region Operators

        public static bool operator ==(SystemStatus left, SystemStatus right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;

            return left.Equals(right);
        }

        public static bool operator !=(SystemStatus left, SystemStatus right)
        {
            return !(left == right);
        }
        #endregion

        public override bool Equals(object obj) => Equals(obj as SystemStatus);

        public bool Equals(SystemStatus other)
        {
            if (other is null) return false;

            if (ReferenceEquals(this, other)) return true;

            if (GetType() != other.GetType()) return false;

            // Floats are compared with exact ==, so readings that differ only in the last bit are
            // unequal. A NaN reading makes two separate instances unequal.
            return (Soctemp == other.Soctemp && Fanstemp == other.Fanstemp && Fpgatemp == other.Fpgatemp && 
                Fan1speed == other.Fan1speed && Fan2speed == other.Fan2speed);
        }

        /// <summary>
        /// Combines the fields in order using the multiplier 31. For example, with all temperatures
        /// at 0, Fan1speed 1 and Fan2speed 2, the result is (((0*31+0)*31+0)*31+1)*31+2 = 33, since
        /// an int hashes to itself.
        /// </summary>
        public override int GetHashCode()=>((((Soctemp.GetHashCode () * 31 + Fanstemp.GetHashCode()) * 31 + Fpgatemp.GetHashCode ()) * 31 +  
            Fan1speed.GetHashCode ()) * 31 + Fan2speed.GetHashCode ());
        #endregion

        #region DeepClone
        public SystemStatus DeepClone(SystemStatus obj)
        {
            // obj must be non-null, or this first assignment throws NullReferenceException.
            obj.Soctemp = Soctemp;
            obj.Fanstemp = Fanstemp;
            obj.Fpgatemp = Fpgatemp;
            obj.Fan1speed = Fan1speed;
            obj.Fan2speed = Fan2speed;
            return obj;
        }

        public virtual object DeepClone()
        {
            // Creates a new target so the copy shares no instance with the source.
            return this.DeepClone(new SystemStatus());
        }
        #endregion
    }
}
