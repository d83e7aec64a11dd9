using System;
using System.Runtime.Serialization;
using System.Threading;
using ServiceStack;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The Settings for the PlayList module.
    /// Implements the <seealso cref="IDeepCloneable" />
    /// Implements the <seealso cref="System.IEquatable{T}" />
    /// </summary>
    /// <seealso cref="IDeepCloneable" />
    /// <seealso cref="System.IEquatable{T}" />
    [Serializable]
    [DataContract]
    [Api(Description = "The PlayList module settings.")]
    public class PlayListSettings : IEquatable<PlayListSettings>, IDeepCloneable
    {
        #region Private Fields

        /// <summary>
        /// One counter is shared by all instances of this class. It starts at 1, so the first
        /// instance built gets 2.
        /// </summary>
        private static int lastHash = 1;
        private int hash;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayListSettings"/> class.
        /// </summary>
        public PlayListSettings()
        {
            // Interlocked gives concurrent constructors distinct values. Past int.MaxValue the
            // counter wraps to int.MinValue.
            hash = Interlocked.Increment(ref lastHash);
        }
        #endregion

        #region Equatable

        /// <summary>
        /// Performs an equality comparison on two <see cref="PlayListSettings"/> objects.
        /// </summary>
        /// <param name="left">A first object to be compared.</param>
        /// <param name="right">The second object to be compared.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator ==(PlayListSettings left, PlayListSettings right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Performs an inequality comparison on two <see cref="PlayListSettings"/> objects.
        /// </summary>
        /// <param name="left">A first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator !=(PlayListSettings left, PlayListSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified object, is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as PlayListSettings);

        /// <summary>
        /// Determines whether the specified <see cref="PlayListSettings"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlayListSettings"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlayListSettings"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PlayListSettings other)
        {
            // If this is null, then obj is not set to the instance of this class
            if (other is null)
                return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
                return true;

            // If run-time types are not exactly the same then return false.
            if (GetType() != other.GetType())
                return false;

            // There are no fields to compare, so any two instances of exactly this type are equal.
            return true;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Returns the hash code.</returns>
        public override int GetHashCode()
        {
            // Depends only on the run-time type, as Equals does, so equal instances share it.
            return GetType().GetHashCode();
        }
        #endregion

        #region ToString

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Always empty, so appending this text to another string adds nothing.
            return string.Empty;
        }
        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Deeps the clone the object to create an exact copy of the object. Derived classes should
        /// override this method to handle their object deep cloning.
        /// </summary>
        /// <returns>
        /// Returns an exact copy of the object.
        /// </returns>
        public virtual object DeepClone()
        {
            // The new instance's constructor draws its own counter value; the clone's hash
            // matches the source's, since it depends only on the type.
            return DeepClone(new PlayListSettings());
        }

        /// <summary>
        /// Deeps the clone the specified object.
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <returns>
        /// Returns an exact deep copy of the object. Derived classes should implement this to clone themselves.
        /// </returns>
        protected PlayListSettings DeepClone(PlayListSettings obj)
        {
            if (obj == null)
                return null;

            // There are no fields to copy, so obj is returned as passed.
            return obj;
        }
        #endregion
    }
}
