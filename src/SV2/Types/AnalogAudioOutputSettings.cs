/*
 * Settings for an analog audio output that carry no data of their own. Any two non-null instances
 * of the same runtime type are equal and share a hash code, and cloning just yields a new
 * instance. Each construction also takes a number from a static counter shared by all instances.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AnalogAudioOutputSettings : IEquatable<AnalogAudioOutputSettings>, IDeepCloneable
    {
        #region Construction

        /// <summary>
        /// Interlocked.Increment makes each step of the counter atomic, so instances built on
        /// different threads get distinct values. The counter starts at 1, so the first instance
        /// receives 2.
        /// </summary>
        public AnalogAudioOutputSettings() => hash = Interlocked.Increment(ref lastHash);
        #endregion

        #region Equality

        // ReSharper disable once UnusedMember.Global
        public static bool operator ==(AnalogAudioOutputSettings? left, AnalogAudioOutputSettings? right)
        {
            if (ReferenceEquals(left, right)) return true;

            return left is not null && right is not null && left.Equals(right);
        }

        // ReSharper disable once UnusedMember.Global
        public static bool operator !=(AnalogAudioOutputSettings? left, AnalogAudioOutputSettings? right) => !(left == right);

        public override bool Equals(object? obj) => Equals(obj as AnalogAudioOutputSettings);
        public bool Equals(AnalogAudioOutputSettings? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;

            // No fields are compared, so reaching this point means the two objects are equal.
            return true;
        }

        /// <summary>
        /// The number depends only on the runtime type, so it stays the same for the object's lifetime.
        /// </summary>
        public override int GetHashCode() => GetType().GetHashCode();

        #endregion

        public virtual object DeepClone() => DeepClone(new AnalogAudioOutputSettings());

        protected AnalogAudioOutputSettings DeepClone(AnalogAudioOutputSettings? obj)
        {
            // A null target returns null. Otherwise there is nothing to copy, and obj comes back
            // unchanged.
            if (obj == (AnalogAudioOutputSettings)null)
                return null;

            return obj;
        }

        #region Private implementation

        private static int lastHash = 1;

        private int hash;

        #endregion
    }
}
