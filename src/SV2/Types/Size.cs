/*
 * Holds a width and height in pixels with value equality, copying and a "WxH" text form such as
 * 1920x1080.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Size : IEquatable<Size>, IDeepCloneable
    {
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int Height { get; set; }

        public static bool operator ==(Size left, Size right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(Size left, Size right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Size);

        /// <summary>
        /// Runtime types must match, as in Rectangle.
        /// </summary>
        public bool Equals(Size other) => other is not null && GetType() == other.GetType() && Width == other.Width && Height == other.Height;

        /// <summary>
        /// Width is shifted and its top bits folded back before Height is added: 1920 by 1080 gives
        /// 7680 + 0 + 1080 = 8760.
        /// </summary>
        public override int GetHashCode() => ((Width << 2) | (Width >> 30)) + Height;

        public override string ToString() => $"{Width}x{Height}";

        public virtual object DeepClone() => new Size { Width = Width, Height = Height };
    }
}
