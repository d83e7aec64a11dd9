/*
 * Wraps one string, active, as a data contract with value equality, a hash and a copy routine; the
 * member has no Name, so it serializes under its property name.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class SettingsStreamActive : IEquatable<SettingsStreamActive>, IDeepCloneable
    {
        [DataMember]
        public string active { get; set; }

        public static bool operator ==(SettingsStreamActive left, SettingsStreamActive right)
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

        public static bool operator !=(SettingsStreamActive left, SettingsStreamActive right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SettingsStreamActive);
        }

        public bool Equals(SettingsStreamActive other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A subclass instance never equals a plain SettingsStreamActive.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return active == other.active;
        }

        public override int GetHashCode()
        {
            // Equal instances hold equal strings, so they hash alike; a null active hashes to 0.
            return ((active?.GetHashCode() ?? 0));
        }

        /// <summary>
        /// Assigns active onto obj and returns it; obj must not be null, and since strings are
        /// immutable the copy is independent.
        /// </summary>
        public SettingsStreamActive DeepClone(SettingsStreamActive obj)
        {
            obj.active = this.active;
            return obj;
        }

        /// <summary>
        /// A subclass that does not override this gets a plain SettingsStreamActive back.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new SettingsStreamActive());
        }
    }
}
