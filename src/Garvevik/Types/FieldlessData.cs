using System;

namespace Garvevik.Types
{
    /// <summary>
    /// Base of the settings records whose fields the client never names, so they carry none: any
    /// two instances of the same type are equal, and the unit's own fields are skipped on reading.
    /// </summary>
    public abstract class FieldlessData<T> : IEquatable<T>, IDeepCloneable where T : FieldlessData<T>, new()
    {
        public static bool operator ==(FieldlessData<T> left, FieldlessData<T> right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(FieldlessData<T> left, FieldlessData<T> right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as T);
        }

        public bool Equals(T other)
        {
            return !Object.ReferenceEquals(other, null) && this.GetType() == other.GetType();
        }

        public override int GetHashCode()
        {
            return 17;
        }

        public virtual object DeepClone()
        {
            return new T();
        }
    }
}
