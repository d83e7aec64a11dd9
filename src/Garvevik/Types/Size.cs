using ProtoBuf;
using System;

namespace Garvevik.Types
{
    /// <summary>
    /// Frame or canvas size, in pixels.
    /// </summary>
    [ProtoContract]
    public class Size : IEquatable<Size>, IDeepCloneable
    {
        /// <summary>
        /// A new Size is 0x0.
        /// </summary>
        [ProtoMember(1)]
        public int Width { get; set; }

        [ProtoMember(2)]
        public int Height { get; set; }

        /// <summary>
        /// Two nulls are equal; a null against a value is not.
        /// </summary>
        public static bool operator ==(Size left, Size right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Size left, Size right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Size);
        }

        public bool Equals(Size other)
        {
            // A derived Size never equals a plain one.
            if (Object.ReferenceEquals(other, null) || this.GetType() != other.GetType())
            {
                return false;
            }
            return this.Width == other.Width && this.Height == other.Height;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For example, 1920x1080 hashes to (391 + 1920) * 23 + 1080 = 54233.
                return (17 * 23 + this.Width.GetHashCode()) * 23 + this.Height.GetHashCode();
            }
        }

        public override string ToString()
        {
            return $"{Width}x{Height}";
        }

        public virtual object DeepClone()
        {
            return new Size { Width = this.Width, Height = this.Height };
        }
    }
}
