using ServiceStack;
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The StreamScheduler module settings.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The StreamScheduler module settings.")]
    public class StreamSchedulerSettings : IEquatable<StreamSchedulerSettings>, IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamSchedulerSettings" /> class.
        /// </summary>
        public StreamSchedulerSettings()
        {
            // Interlocked gives each instance its own hash, even under concurrent construction.
            this.hash = Interlocked.Increment(ref lastHash);
        }

        #region IEquatable

        private static int lastHash = 1;
        private int hash;

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(StreamSchedulerSettings left, StreamSchedulerSettings right)
        {
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Not of ==.</returns>
        public static bool operator !=(StreamSchedulerSettings left, StreamSchedulerSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as StreamSchedulerSettings);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StreamSchedulerSettings"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="StreamSchedulerSettings"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="StreamSchedulerSettings"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(StreamSchedulerSettings other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Every instance of the exact same type is equal, and GetHashCode is derived from
            // the type, so equal instances share a hash code.
            return true;
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        #region IDeepCloneable
        /// <summary>
        /// Gets a deep clone (may require implicit cast) of the current object, optimized for this class version.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new StreamSchedulerSettings());
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected StreamSchedulerSettings DeepClone(StreamSchedulerSettings obj)
        {
            if (obj is null)
            {
                return null;
            }

            // There is no state to copy, so the returned object keeps the hash from its own
            // constructor.
            return obj;
        }
        #endregion
    }
}
