/*
 * Settings type for audio processor sources that carries no configurable data. Every instance of
 * exactly this type equals every other, and its hash is the type's hash, so equal instances always
 * hash alike. Each instance still draws a number from a shared counter when it is constructed.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AudioProcessorSourceSettings : IEquatable<AudioProcessorSourceSettings>, IDeepCloneable
    {
        public AudioProcessorSourceSettings()
        {
            // Interlocked keeps the increment atomic across threads. lastHash starts at 1, so the
            // first instance gets 2 and the next gets 3.
            hash = Interlocked.Increment(ref lastHash);
        }

        private int hash;
        private static int lastHash = 1;

        #region Operators

        public static bool operator ==(AudioProcessorSourceSettings left, AudioProcessorSourceSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if(left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }
        public static bool operator !=(AudioProcessorSourceSettings left, AudioProcessorSourceSettings right)
        {
            return !(left == right);
        }

        #endregion

        #region Equality overrides

        public override bool Equals(Object obj)
        {
            return Equals(obj as AudioProcessorSourceSettings);
        }

        public bool Equals(AudioProcessorSourceSettings other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // There are no fields to compare, so a matching runtime type is enough for equality.
            return true;
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        #endregion

        #region IDeepCloneable Members

        public virtual Object DeepClone()
        {
            return DeepClone(new AudioProcessorSourceSettings());
        }

        /// <summary>
        /// There is no state to copy, so the given instance is returned as is. It keeps its own
        /// counter value from its construction.
        /// </summary>
        protected AudioProcessorSourceSettings DeepClone(AudioProcessorSourceSettings obj)
        {
            if (obj == null)
            {
                return null;
            }
            return obj;
        }

        #endregion
    }
}
