/*
 * Holds a width and height pair that RectangleDouble uses for its Size and Center, with arithmetic
 * operators that each return a new instance and leave their operands unchanged. Equality is exact
 * per component and requires the same runtime type, and the == operator handles null on either
 * side. It can be built explicitly from a Size, normalized against another size, or rounded.
 */
using System;
using System.Runtime.Serialization;
using SV2.Types.Utilities;

namespace SV2.Types
{
    /// <summary>
    /// A Converted version of the Size that doesn't use any Snap classes but provides the same functionality.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SizeDouble: IEquatable<SizeDouble>, IDeepCloneable
    {
        [DataMember]
        public double Width { get; set; }
        [DataMember]
        public double Height { get; set; }

        /// <summary>
        /// A size counts as empty when either side is zero or negative, so 0x5 is empty, and an
        /// inverted rectangle with a negative width is empty as well.
        /// </summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;
        
        #region Operators
        
        /// <summary>
        /// Explicit, so converting from Size always needs a cast; it copies that value's Width and
        /// Height.
        /// </summary>
        public static explicit operator SizeDouble(Size value)
        {
            return new SizeDouble
            {
                Width = value.Width, Height = value.Height
            };
        }
        
        public static SizeDouble operator +(SizeDouble left, SizeDouble right)
        {
            return new SizeDouble
            {
                Width = left.Width + right.Width,
                Height = left.Height + right.Height
            }; 
        }
        
        public static SizeDouble operator -(SizeDouble left, SizeDouble right)
        {
            return new SizeDouble
            {
                Width = left.Width - right.Width,
                Height = left.Height - right.Height
            };
        }

        /// <summary>
        /// Used by RectangleDouble.Center to halve the size; a scalar of zero gives infinite or NaN
        /// components under IEEE division.
        /// </summary>
        public static SizeDouble operator /(SizeDouble elem, double scalar)
        {
            return new SizeDouble
            {
                Width = elem.Width / scalar,
                Height = elem.Height / scalar
            };
        }

        public static bool operator ==(SizeDouble left, SizeDouble right)
        {
            // When left is null the result is true only if right is also null; otherwise Equals
            // decides.
            return left?.Equals(right) ?? right is null;
        }

        public static bool operator !=(SizeDouble left, SizeDouble right)
        {
            return !(left == right);
        }

        #endregion

        public override bool Equals(object obj) => Equals(obj as SizeDouble);

        /// <summary>
        /// Divides each side by the matching side of the reference, e.g. 50x25 against 200x100
        /// gives 0.25x0.25.
        /// </summary>
        public SizeDouble Normalize(SizeDouble refElem) => new SizeDouble
        {
            Width = Width / refElem.Width,
            Height = Height / refElem.Height
        };
        
        public SizeDouble Round(int decimals) => new SizeDouble()
        {
            Width = Math.Round(Width, decimals),
            Height = Math.Round(Height, decimals)
        };
        
        #region Interface Implementations

        public bool Equals(SizeDouble other)
        {
            if(ReferenceEquals(this, other))
                return true;

            if(other is null)
                return false;

            if(GetType() != other.GetType())
                return false;

            return Width == other.Width && Height == other.Height;
        }

        public override int GetHashCode()
        {
            HashCodeBuilder hash = new HashCodeBuilder();

            hash.Add(Width);
            hash.Add(Height);

            return hash;
        }
        
        public override string ToString() => $"({Width}, {Height})";

        public virtual object DeepClone() => new SizeDouble()
        {
            Width = Width,
            Height = Height
        };

        #endregion
    }
}
