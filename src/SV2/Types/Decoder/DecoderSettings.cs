/*
 * Defines decoder settings that carry no serialized data members. Because of that, equality
 * reduces to a runtime-type check and the hash code to the type's own hash. The operators handle
 * reference identity and nulls before delegating to Equals. DeepClone produces a fresh instance
 * through a protected helper that takes the target object to fill.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace SV2.Types.Decoder
{
    [ApiAttribute(Description = "The Settings of a decoder module.")] 
    [DataContract]
    [Serializable]
    public class DecoderSettings : IEquatable<DecoderSettings>
        , IDeepCloneable
    {
        #region Attributes

        private static int lastHash = 1;
        private int hash;

        #endregion

        #region Constructors

        public DecoderSettings()
        {
            this.hash = System.Threading.Interlocked.Increment(ref lastHash);
        }

        #endregion

        #region Operators

        /// <summary>
        /// Identical references, including two nulls, compare equal before any null check; exactly
        /// one null gives false, and otherwise Equals decides.
        /// </summary>
        public static bool operator ==(DecoderSettings left, DecoderSettings right)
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

        public static bool operator !=(DecoderSettings left, DecoderSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DecoderSettings);
        }

        #endregion

        #region IEquatable<DecoderSettings> Interface

        /// <summary>
        /// With no compared properties, any two non-null instances of the same runtime type are
        /// equal; a derived instance never equals a base instance because the exact types must
        /// match.
        /// </summary>
        public bool Equals(DecoderSettings other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashing the runtime type alone stays consistent with Equals, since every pair that
        /// Equals accepts shares that type and therefore the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetType().GetHashCode();
        }

        public override string ToString()
        {
            return string.Empty;
        }

        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Virtual, so a derived type can return its own instance; here a new DecoderSettings goes
        /// through the helper, which has no data members to copy.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new DecoderSettings());
        }

        /// <summary>
        /// Returns obj exactly as given, or null when obj is null.
        /// </summary>
        protected DecoderSettings DeepClone(DecoderSettings obj)
        {
            if (obj is null)
            {
                return null;
            }
            return obj;
        }

        #endregion
    }
}
