/*
 * Holds an axis-aligned rectangle as four double edges, with Width, Height, Position, Size and
 * Center derived from them instead of stored. Each geometric operation (intersect, offset, scale,
 * normalize, union, round) builds a new rectangle and leaves the receiver unchanged; only the
 * Position and Size setters change it in place. The intersection methods pass their result through
 * Validate or ValidateWindow, so callers get null rather than a degenerate rectangle.
 * RectangleDoubleEqualityComparer adds equality within a chosen number of decimals for use in
 * collections and lookups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SV2.Types.Utilities;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// Double version of the Rectangle that doesn't use any Snap classes but preserves the same functionality
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Rectangle with double values in 2-dimensional space.")]
    public class RectangleDouble : IEquatable<RectangleDouble>, IDeepCloneable
    {
        /// <summary>
        /// Each access returns a new instance, so callers may mutate it freely; Empty is all zeros
        /// and therefore reports IsEmpty, while Default is the unit square.
        /// </summary>
        public static RectangleDouble Empty => new RectangleDouble();
        public static RectangleDouble Default => new RectangleDouble() { Top = 0, Left = 0, Right = 1, Bottom = 1 };

        [DataMember]
        [ApiMember(Name = "Left", Description = "Rectangle Left edge.")]
        public double Left { get; set; }
        [DataMember]
        [ApiMember(Name = "Top", Description = "Rectangle Top edge.")]
        public double Top { get; set; }
        [DataMember]
        [ApiMember(Name = "Right", Description = "Rectangle Right edge.")]
        public double Right { get; set; }
        [DataMember]
        [ApiMember(Name = "Bottom", Description = "Rectangle Bottom edge.")]
        public double Bottom { get; set; }
        
        /// <summary>
        /// Not clamped: a rectangle whose Right lies left of Left has a negative Width, and
        /// SizeDouble.IsEmpty then treats it as empty.
        /// </summary>
        public double Width => Right - Left;
        public double Height => Bottom - Top;

        /// <summary>
        /// Sets or gets the Position of the rectangle.
        /// </summary>
        public PositionDouble Position
        {
            get
            {
                return new PositionDouble() { X = Left, Y = Top };
            }

            set
            {
                // The old size must be captured before Left and Top change, because Width and
                // Height are computed from the edges. Moving (0,0,4,3) to (10,5) gives
                // (10,5,14,8); without the capture Width would read 4 - 10 = -6.
                var size = Size;
                
                Left = value.X;
                Top = value.Y;
                Right = Left + size.Width;
                Bottom = Top + size.Height;
            }
        }

        public SizeDouble Size
        {
            get { return new SizeDouble() { Width = Width, Height = Height }; }
            // Left and Top stay fixed and only the far edges move, so the rectangle grows or
            // shrinks from its top-left corner.
            set
            {
                Right = Left + value.Width;
                Bottom = Top + value.Height;
            }
        }

        public bool IsEmpty => Size.IsEmpty;
        
        /// <summary>
        /// Uses the PositionDouble + SizeDouble operator on half the size, e.g. (0,0,4,2) has
        /// centre (2,1).
        /// </summary>
        public PositionDouble Center => Position + Size / 2;

        #region Operators

        public static bool operator ==(RectangleDouble left, RectangleDouble right)
        {
            // ReferenceEquals covers the case where both sides are null, so Equals is only reached
            // with a non-null left operand.
            if (ReferenceEquals(left, right))
                return true;

            if (left is null)
                return right is null;

            return left.Equals(right);
        }

        public static bool operator !=(RectangleDouble left, RectangleDouble right)
        {
            return !(left == right);
        }
        
        #endregion

        public RectangleDouble Round(int decimals) => new RectangleDouble()
        {
            Left = Math.Round(Left, decimals),
            Top = Math.Round(Top, decimals),
            Right = Math.Round(Right, decimals),
            Bottom = Math.Round(Bottom, decimals)
        };
        
        /// <summary>
        /// Overlap is the larger of the near edges and the smaller of the far edges. (0,0,10,10)
        /// with (10,0,20,10) gives a zero-width strip, which Validate turns into null; disjoint
        /// rectangles give negative sizes and also null.
        /// </summary>
        public RectangleDouble Intersect(RectangleDouble other) => new RectangleDouble()
        {
            Left = Math.Max(Left, other.Left),
            Top = Math.Max(Top, other.Top),
            Right = Math.Min(Right, other.Right),
            Bottom = Math.Min(Bottom, other.Bottom)
        }.Validate();
        
        /// <summary>
        /// Same overlap as Intersect but allows zero width or height, so the touching case
        /// (0,0,10,10) with (10,0,20,10) returns the rectangle (10,0,10,10) instead of null.
        /// </summary>
        public RectangleDouble IntersectWindow(RectangleDouble other) => new RectangleDouble()
        {
            Left = Math.Max(Left, other.Left),
            Top = Math.Max(Top, other.Top),
            Right = Math.Min(Right, other.Right),
            Bottom = Math.Min(Bottom, other.Bottom)
        }.ValidateWindow();

        /// <summary>
        /// Edges are inclusive, so a point lying exactly on Right or Bottom counts as inside.
        /// </summary>
        public bool Intersects(PositionDouble point) => point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;

        /// <summary>
        /// Expresses the edges as fractions of the reference's size and ignores its position:
        /// (50,25,100,50) against a 200x100 reference gives (0.25,0.25,0.5,0.5). A zero reference
        /// width or height yields infinite or NaN coordinates under IEEE division.
        /// </summary>
        public RectangleDouble Normalize(RectangleDouble refe) => new RectangleDouble()
        {
            Left = Left / refe.Width,
            Top = Top / refe.Height,
            Right = Right / refe.Width,
            Bottom = Bottom / refe.Height
        };

        /// <summary>
        /// Offsets the rectangle by the amount specified by the position.
        /// </summary>
        /// <param name="offset">Position of the offset</param>
        public RectangleDouble Offset(PositionDouble offset) => new RectangleDouble()
        {
            Left = Left + offset.X,
            Top = Top + offset.Y,
            Right = Right + offset.X,
            Bottom = Bottom + offset.Y
        };
        /// <summary>
        /// Only the other rectangle's top-left corner is used as the shift; its size plays no part.
        /// </summary>
        public RectangleDouble Offset(RectangleDouble offset) => Offset(offset.Position);
        public RectangleDouble Offset(double offsetX, double offsetY) => new RectangleDouble()
        {
            Left = Left + offsetX,
            Top = Top + offsetY,
            Right = Right + offsetX,
            Bottom = Bottom + offsetY
        };

        public RectangleDouble Scale(double scaleX, double scaleY) => new RectangleDouble()
        {
            Left = Left * scaleX,
            Top = Top * scaleY,
            Right = Right * scaleX,
            Bottom = Bottom * scaleY
        };
        public RectangleDouble Scale(SizeDouble size) => new RectangleDouble()
        {
            Left = Left * size.Width,
            Top = Top * size.Height,
            Right = Right * size.Width,
            Bottom = Bottom * size.Height
        };
        /// <summary>
        /// Multiplies by the other rectangle's width and height, which reverses Normalize against
        /// the same reference.
        /// </summary>
        public RectangleDouble Scale(RectangleDouble rect) => Scale(rect.Size);

        /// <summary>
        /// Builds the bounding box of both rectangles without checking either for emptiness.
        /// </summary>
        public RectangleDouble Union(RectangleDouble other) => new RectangleDouble()
        {
            Left = Math.Min(Left, other.Left),
            Top = Math.Min(Top, other.Top),
            Bottom = Math.Max(Bottom, other.Bottom),
            Right = Math.Max(Right, other.Right)
        };

        /// <summary>
        /// Returns the same instance rather than a copy when valid, and null when either side is
        /// zero or negative.
        /// </summary>
        public RectangleDouble Validate() => Width > 0 && Height > 0 ? this : null;
        public RectangleDouble ValidateWindow() => Width >= 0 && Height >= 0 ? this : null; // used to check whether a visible area intersection is valid. since intersecting with a document that has padding would render a completely offset area and it seems that intersect adds that area, we need to validate it differently


        #region Interface Implementations

        public override bool Equals(object obj) => Equals(obj as RectangleDouble);

        public bool Equals(RectangleDouble other)
        {
            if(ReferenceEquals(this, other))
                return true;

            if(other is null)
                return false;

            if(GetType() != other.GetType())
                return false;

            // Exact floating-point comparison; the GetType check above makes an instance of a
            // derived type unequal to a base instance with the same edges.
            return Left == other.Left && 
                   Top == other.Top &&
                   Right == other.Right &&
                   Bottom == other.Bottom;
        }

        public override int GetHashCode()
        {
            HashCodeBuilder hash = new HashCodeBuilder();

            hash.Add(Left);
            hash.Add(Top);
            hash.Add(Right);
            hash.Add(Bottom);

            return hash;
        }
        
        public override string ToString() => $"({Left}, {Top}, {Right}, {Bottom})";

        public virtual object DeepClone() => new RectangleDouble()
        {
            Left = Left,
            Top = Top,
            Right = Right,
            Bottom = Bottom
        };

        #endregion
    }

    [Api(Description = "Rectangle comparer that also provides a precision parameter.")]
    public class RectangleDoubleEqualityComparer : IEqualityComparer<RectangleDouble>
    {
        private readonly int decimals;

        /// <summary>
        /// int.MaxValue acts as the marker for exact comparison; any other value is passed to
        /// Math.Round, which accepts only 0 to 15 decimals.
        /// </summary>
        public RectangleDoubleEqualityComparer(int decimals = int.MaxValue) { this.decimals = decimals; }

        private bool RoundingEnabled => decimals != int.MaxValue;

        public bool Equals(RectangleDouble x, RectangleDouble y)
        {
            if (RoundingEnabled)
            {
                // Compares rounded differences rather than rounded edges: with decimals 2, a gap
                // of 0.004 rounds to 0 and counts as equal, while 0.006 rounds to 0.01 and does
                // not.
                return Math.Round((x.Left - y.Left), decimals) == 0 &&
                       Math.Round((x.Top - y.Top), decimals) == 0 &&
                       Math.Round((x.Right - y.Right), decimals) == 0 &&
                       Math.Round((x.Bottom - y.Bottom), decimals) == 0;
            }
            
            return x.Equals(y);
        }

        /// <summary>
        /// Hashes the exact values when rounding is disabled. With rounding, the tolerance comparison
        /// admits no finer hash that agrees with it, so a constant hash is used.
        /// </summary>
        public int GetHashCode(RectangleDouble obj)
        {
            return RoundingEnabled ? 0 : obj.GetHashCode();
        }
    }
}
