/*
 * Stores a rectangle as four integer edges (left, top, right, bottom) for protobuf-net
 * serialization, with value equality, hashing, text output and copying. The == operator and both
 * Equals overloads lead to Equals(Bounds), which compares all four edges. GetHashCode combines the
 * same edges in the same order. DeepClone creates a new Bounds and hands it to the protected
 * overload to fill.
 */
using ProtoBuf;
using System;

namespace Garvevik.Types
{
    /// <summary>
    /// Bounding rectangle for window size, position etc.
    /// </summary>
    [ProtoContract]
    public class Bounds : IEquatable<Bounds>, IDeepCloneable
    {
        public Bounds()
        {
        }

        /// <summary>
        /// Values are stored as given; nothing checks that Left is at most Right or Top at most
        /// Bottom.
        /// </summary>
        public Bounds(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        [ProtoMember(1)]
        public int Left { get; set; }

        [ProtoMember(2)]
        public int Top { get; set; }

        [ProtoMember(3)]
        public int Right { get; set; }

        [ProtoMember(4)]
        public int Bottom { get; set; }

        public static bool operator ==(Bounds left, Bounds right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }
        
        public static bool operator !=(Bounds left, Bounds right)
        {
            return ! (left == right);
        }
        
        public override bool Equals(object obj)
        {
            // The is test yields false for null and for any object that is not a Bounds, so only
            // Bounds values reach the typed overload.
            if (obj is Bounds == false)
                return false;
            return this.Equals(obj as Bounds);
        }

        public bool Equals(Bounds other)
        {
            if (other == null)
            {
                return false;
            }
            
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            
            return this.Left == other.Left && 
                   this.Top == other.Top && 
                   this.Right == other.Right && 
                   this.Bottom == other.Bottom;
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 23 and adds one edge, unchecked so overflow wraps.
                // Because an int hashes to itself, Bounds(0,0,0,0) goes 17, 391, 8993, 206839 and
                // ends at 4757297.
                int hash = 17;
                hash = hash * 23 + this.Left.GetHashCode();
                hash = hash * 23 + this.Top.GetHashCode();
                hash = hash * 23 + this.Right.GetHashCode();
                hash = hash * 23 + this.Bottom.GetHashCode();

                return hash;
            }
        }

        public override string ToString()
        {
            // Produces a single line, for example "Left: 0, Top: 0, Right: 10, Bottom: 5".
            return $"Left: {Left}, Top: {Top}, Right: {Right}, Bottom: {Bottom}";
        }

        public virtual object DeepClone() {
            return DeepClone(new Bounds());
        }

        protected Bounds DeepClone(Bounds obj) {
            if (obj == null)
                return null;

            obj.Left = this.Left;
            obj.Top = this.Top;
            obj.Right = this.Right;
            obj.Bottom = this.Bottom;
            return obj;
        }

    }
}
