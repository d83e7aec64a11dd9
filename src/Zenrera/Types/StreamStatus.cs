/*
 * Holds a single status string for a stream, marked for data-contract serialization, with value
 * equality on that string and a copy method.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class StreamStatus :  IEquatable<StreamStatus>, IDeepCloneable
    { 
        #region Properties
        [DataMember()]
        public string Status { get; set; }
        #endregion

        #region IEquatable overrides

        #region Operators

        public static bool operator ==(StreamStatus left, StreamStatus right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;

            return left.Equals(right);
        }

        public static bool operator !=(StreamStatus left, StreamStatus right)
        {
            return !(left == right);
        }
        #endregion

        public override bool Equals(object obj) => Equals(obj as StreamStatus);

        public bool Equals(StreamStatus other)
        {
            if (other is null) return false;

            if (ReferenceEquals(this, other)) return true;

            if (GetType() != other.GetType()) return false;

            // String == compares the text ordinally, and two null values count as equal.
            return (Status == other.Status );
        }

        /// <summary>
        /// A null Status hashes to 0, which agrees with Equals treating two null Status values as
        /// equal.
        /// </summary>
        public override int GetHashCode()=>Status?.GetHashCode() ?? 0;
        #endregion

        #region DeepClone

        public StreamStatus DeepClone(StreamStatus obj)
        {
            // A null target throws ArgumentNullException before any assignment is made.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Sharing the string reference is enough for a deep copy, because .NET strings are
            // immutable.
            obj.Status = Status;
            return obj;
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new StreamStatus());
        }
        #endregion
    }
}
