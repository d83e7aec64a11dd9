using ServiceStack;
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The PlayList module settings.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The PlayList module settings.")]
    public class PlayListSettings : IEquatable<PlayListSettings>, IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayListSettings" /> class.
        /// </summary>
        public PlayListSettings()
        {
            // Each instance gets its own increasing hash. Interlocked keeps the values distinct
            // when instances are constructed on several threads.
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
        public static bool operator ==(PlayListSettings left, PlayListSettings right)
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
        public static bool operator !=(PlayListSettings left, PlayListSettings right)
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
            return Equals(obj as PlayListSettings);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PlayListSettings"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlayListSettings"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlayListSettings"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PlayListSettings other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Any two instances of the same exact type are equal, and they share the hash of that type.
            return true;
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal instances are those of the same exact type, so the hash follows the type.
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
            return DeepClone(new PlayListSettings());
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected PlayListSettings DeepClone(PlayListSettings obj)
        {
            if (obj is null)
            {
                return null;
            }

            // There are no fields to copy, so the fresh instance keeps the new hash from its own
            // constructor.
            return obj;
        }
        #endregion
    }
}
