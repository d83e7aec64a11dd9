/*
 * Describes a pixel area by its four edges, giving its top-left point and its size from them, with
 * value equality and copying.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A rectangle in pixels, by its edges.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Rectangle : IEquatable<Rectangle>, IDeepCloneable
    {
        /// <summary>
        /// All edges at zero.
        /// </summary>
        public static Rectangle Empty => new Rectangle();

        [DataMember]
        public int Left { get; set; }
        [DataMember]
        public int Top { get; set; }
        [DataMember]
        public int Right { get; set; }
        [DataMember]
        public int Bottom { get; set; }

        public Position GetTopLeft() => new Position { X = Left, Y = Top };

        /// <summary>
        /// Width and height are edge differences: edges (10, 20, 110, 70) give 100 by 50, and edges
        /// in reverse order give negative sizes.
        /// </summary>
        public Size GetSize() => new Size { Width = Right - Left, Height = Bottom - Top };

        public static bool operator ==(Rectangle left, Rectangle right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(Rectangle left, Rectangle right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Rectangle);

        public bool Equals(Rectangle other)
        {
            // The runtime types must match too, so an instance of a derived type never equals a
            // plain Rectangle with the same edges.
            return other is not null && GetType() == other.GetType()
                && Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        }

        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

        public override string ToString() => $"({Left}, {Top}, {Right}, {Bottom})";

        /// <summary>
        /// Virtual so a derived type can clone its own members; this one builds a plain Rectangle.
        /// </summary>
        public virtual object DeepClone() => new Rectangle { Left = Left, Top = Top, Right = Right, Bottom = Bottom };
    }
}
