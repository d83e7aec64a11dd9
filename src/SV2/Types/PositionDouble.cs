using System;
using System.Runtime.Serialization;
using SV2.Types.Utilities;

namespace SV2.Types
{
    /// <summary>
    /// Double version of the Position that doesn't inherit from any Snap class.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PositionDouble : IEquatable<PositionDouble>, IDeepCloneable
    {
        /// <summary>
        /// Returns a new instance on every access, so callers may mutate the result without
        /// affecting other users of Origin.
        /// </summary>
        public static PositionDouble Origin => new()
        {
            X = 0d,
            Y = 0d
        };

        [DataMember]
        public double X { get; set; }
        [DataMember]
        public double Y { get; set; }

        #region Operators

        public static PositionDouble operator +(PositionDouble left, PositionDouble right)
        {
            return new PositionDouble
            {
                X = left.X + right.X,
                Y = left.Y + right.Y
            };
        }

        public static PositionDouble operator +(PositionDouble left, SizeDouble right)
        {
            return new PositionDouble
            {
                X = left.X + right.Width,
                Y = left.Y + right.Height
            };
        }

        public static PositionDouble operator -(PositionDouble elem)
        {
            return new PositionDouble
            {
                X = -elem.X,
                Y = -elem.Y
            };
        }

        public static PositionDouble operator -(PositionDouble left, PositionDouble right)
        {
            return new PositionDouble
            {
                X = left.X - right.X,
                Y = left.Y - right.Y
            };
        }

        public static PositionDouble operator -(PositionDouble left, SizeDouble right)
        {
            return new PositionDouble
            {
                X = left.X - right.Width,
                Y = left.Y - right.Height
            };
        }

        /// <summary>
        /// Dividing by zero does not throw; each coordinate becomes infinity or NaN, for example
        /// (4, 0) / 0 gives (+∞, NaN).
        /// </summary>
        public static PositionDouble operator /(PositionDouble elem, double scalar)
        {
            return new PositionDouble
            {
                X = elem.X / scalar,
                Y = elem.Y / scalar
            };
        }

        public static bool operator ==(PositionDouble left, PositionDouble right)
        {
            // Two nulls compare equal; a null on only one side compares unequal without calling
            // Equals on the null operand.
            return left?.Equals(right) ?? right is null;
        }

        public static bool operator !=(PositionDouble left, PositionDouble right)
        {
            return !(left == right);
        }

        #endregion

        public override bool Equals(object obj) => Equals(obj as PositionDouble);
        
        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 with 0 decimals becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        public PositionDouble Round(int decimals) => new PositionDouble()
        {
            X = Math.Round(X, decimals),
            Y = Math.Round(Y, decimals)
        };
        
        /// <summary>
        /// Since this region translates into a rectangle that has left and top corners equal to the position coordinates
        /// it allows us to find the translated rectangle simply by adding the width and the height.
        /// </summary>
        /// <param name="width">Width of the region to convert to rectangle</param>
        /// <param name="height">Height of the region to convert to rectangle</param>
        /// <returns>Rectangle translating the Position into the corners where the width and height are shifted by the position coordinates</returns>
        public RectangleDouble ToRectangleDouble(double width, double height) => new()
        {
            Left = X,
            Top = Y,
            Right = X + width,
            Bottom = Y + height
        };

        #region Interface Implementations

        public bool Equals(PositionDouble other)
        {
            if(ReferenceEquals(this, other))
                return true;

            if(other is null)
                return false;

            // Exact type match is required, so a derived instance with the same coordinates is not
            // equal to a base instance.
            if(GetType() != other.GetType())
                return false;

            // Exact floating point comparison: values differing only by rounding noise are
            // unequal, and NaN never equals itself.
            return X == other.X && Y == other.Y;
        }

        /// <summary>
        /// Hashes the same fields Equals compares, keeping equal instances in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            HashCodeBuilder hash = new HashCodeBuilder();

            hash.Add(X);
            hash.Add(Y);

            return hash;
        }
        
        public override string ToString() => $"({X}, {Y})";

        /// <summary>
        /// Virtual so derived types can clone their own fields; this base version returns only a
        /// PositionDouble.
        /// </summary>
        public virtual object DeepClone() => new PositionDouble()
        {
            X = X,
            Y = Y
        };

        #endregion
    }
}
