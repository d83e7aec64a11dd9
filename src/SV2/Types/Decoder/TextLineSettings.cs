using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// <para>Settings for the text burn-in operation.</para>
    /// <para>Implements the <see cref="System.IEquatable{T}" /></para>
    /// </summary>
    /// <seealso cref="System.IEquatable{T}" />
    [Serializable]
    [DataContract]
    [Api(Description = "The TextLine module Settings.")]
    public class TextLineSettings : IEquatable<TextLineSettings>, IDeepCloneable
    {
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="TextLineSettings" /> class.</para>
        /// </summary>
        public TextLineSettings()
        {
            // Empty rather than null, so a new instance never holds a null TextLine.
            TextLine = string.Empty;
            // Both rectangles start as zero-sized at the origin. The API text requires
            // BackgroundRect Right and Bottom in 1..4096, so callers must set them.
            TextRect = new Rectangle
            {
                Left = 0,
                Top = 0,
                Right = 0,
                Bottom = 0,
            };

            BackgroundRect = new Rectangle
            {
                Left = 0,
                Top = 0,
                Right = 0,
                Bottom = 0,
            };

            // Zero means no scrolling. Text scrolls only with a speed above 0.
            ScrollingSpeed = 0;

            // The default is opaque white text (all four channels 255) on an opaque black
            // background (RGB 0, alpha 255).
            TextColor = new ArgbPixel
            {
                Red = 255,
                Green = 255,
                Blue = 255,
                Alpha = 255,
            };

            BackgroundColor = new ArgbPixel
            {
                Red = 0,
                Green = 0,
                Blue = 0,
                Alpha = 255,
            };
        }

        /// <summary>
        /// <para>Gets or sets the text line.</para>
        /// </summary>
        /// <value>
        /// The text line.
        /// </value>
        [DataMember]
        [ApiMember(Name = nameof(TextLine), Description = "The Line of text to be rendered.", IsRequired = true)]
        public string TextLine { get; set; }
        
        /// <summary>
        /// <para>Gets or sets the text rectangle.</para>
        /// </summary>
        /// <value>
        /// The text rect.
        /// </value>
        [DataMember]
        [ApiMember(Name = nameof(TextRect), Description = "The text rectangle area. The Left and Top coordinates are the upper left corner position of the text, and its height is the letter size.", IsRequired = true)]
        public Rectangle TextRect { get; set; }
        
        /// <summary>
        /// <para>Gets or sets the background rectangle.</para>
        /// </summary>
        /// <value>
        /// The background rect.
        /// </value>
        [DataMember]
        [ApiMember(Name = nameof(BackgroundRect), Description = "The background color rectangle area. Both coordinates Right and Bottom must be greater than 0, and smaller than or equal to 4096 pixels.", IsRequired = true)]
        public Rectangle BackgroundRect { get; set; }
        
        /// <summary>
        /// <para>Gets or sets the scrolling speed factor.</para>
        /// </summary>
        /// <value>
        /// The scrolling speed.
        /// </value>
        [DataMember]
        [ApiMember(Name = nameof(ScrollingSpeed), Description = "The horizontal speed factor at which the text scrolls. Text line scrolling occurs if the speed is greater than 0.", IsRequired = true)]
        public int ScrollingSpeed { get; set; }
        
        /// <summary>
        /// <para>Gets or sets the text color.</para>
        /// </summary>
        /// <value>
        /// The color of the text.
        /// </value>
        [DataMember]
        [ApiMember(Name = nameof(TextColor), Description = "The text color.", IsRequired = true)]
        public ArgbPixel TextColor { get; set; }

        /// <summary>
        /// <para>Gets or sets the background color.</para>
        /// </summary>
        /// <value>
        /// The color of the background.
        /// </value>
        [DataMember]
        [ApiMember(Name = nameof(BackgroundColor), Description = "The Background color of the area containing the text.", IsRequired = true)]
        public ArgbPixel BackgroundColor { get; set; }

        #region Equatable

        /// <summary>
        /// <para>Performs an equality comparison on two <see cref="TextLineSettings" /> objects.</para>
        /// </summary>
        /// <param name="left">A first object to be compared.</param>
        /// <param name="right">The second object to be compared.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator ==(TextLineSettings left, TextLineSettings right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// <para>Performs an inequality comparison on two <see cref="TextLineSettings" /> objects.</para>
        /// </summary>
        /// <param name="left">A first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator !=(TextLineSettings left, TextLineSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// <para>Determines whether the specified <see cref="object" />, is equal to this instance.</para>
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as TextLineSettings);

        /// <summary>
        /// <para>Determines whether the specified <see cref="TextLineSettings" />, is equal to this instance.</para>
        /// </summary>
        /// <param name="other">The <see cref="TextLineSettings" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="TextLineSettings" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(TextLineSettings other)
        {
            // If this is null, then obj is not set to the instance of this class
            if (other is null)
                return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
                return true;

            // If run-time types are not exactly the same then return false.
            if (GetType() != other.GetType())
                return false;

            // Rectangles and colors are compared with the == operators of Rectangle and ArgbPixel.
            return (TextLine == other.TextLine) && TextRect == other.TextRect && BackgroundRect == other.BackgroundRect && ScrollingSpeed == other.ScrollingSpeed
                && TextColor == other.TextColor && BackgroundColor == other.BackgroundColor;
        }

        /// <summary>
        /// <para>Hashes the current instance.</para>
        /// </summary>
        /// <returns>A hash code for the current <see cref="TextLineSettings" />.</returns>
        public override int GetHashCode()
        {
            // Null, empty and whitespace text all start from 0. Equals still tells them apart.
            int hash = string.IsNullOrWhiteSpace(TextLine) ? 0 : TextLine.GetHashCode();

            // Each step shifts the running value before adding the next field, so the field order
            // affects the result. For a text hash of 1, the value is 4 before TextRect's hash is
            // added. Equals compares the same six fields.
            hash = ((hash << 2 | hash >> 30) + TextRect?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> 30) + BackgroundRect?.GetHashCode()) ?? 0;
            // Both colors are dereferenced directly, so hashing requires non-null TextColor and
            // BackgroundColor.
            hash = (hash << 2 | hash >> 30) + TextColor.GetHashCode();
            hash = (hash << 2 | hash >> 30) + ScrollingSpeed.GetHashCode();
            hash = (hash << 2 | hash >> 30) + BackgroundColor.GetHashCode();

            return hash;
        }

        #endregion

        #region ToString

        /// <summary>
        /// <para>To the detailed string.</para>
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents the current <see cref="object" />.
        /// </returns>
        public override string ToString()
        {
            // Blank text prints as "None", and null rectangles print empty. Both colors must be
            // non-null here as well. The text ends with ", ".
            return string.Format(CultureInfo.InvariantCulture, "TextLine = {0}, TextRect = {1}, BackgroundRect = {2}, ScrollingSpeed = {3}, TextColor = {4}, BgColor = {5}, ",
                string.IsNullOrWhiteSpace(TextLine) ? "None" : TextLine, TextRect?.ToString(), BackgroundRect?.ToString(), ScrollingSpeed, TextColor.ToString(), BackgroundColor.ToString());
        }

        #endregion

        #region IDeepCloneable

        /// <summary>
        /// <para>Deeps the clone the object to create an exact copy of the object. Derived classes should</para>
        /// <para>override this method to handle their object deep cloning.</para>
        /// </summary>
        /// <returns>Returns an exact copy of the object.</returns>
        public virtual object DeepClone()
        {
            // Virtual, so a derived type can clone into its own class. The typed overload fills
            // this fresh instance.
            return DeepClone(new TextLineSettings());
        }

        /// <summary>
        /// <para>Deeps the clone the specified object.</para>
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <returns>
        /// Returns an exact deep copy of the object. Derived classes should implement this to clone themselves.
        /// </returns>
        protected TextLineSettings DeepClone(TextLineSettings obj)
        {
            if (obj == null)
                return null;

            // The immutable string is shared. Rectangles and colors are cloned, so edits to the
            // clone's geometry or colors do not reach the source.
            obj.TextLine = TextLine;
            // A null rectangle or color stays null. The "as" cast yields null if a clone comes
            // back as another type.
            obj.TextRect = TextRect?.DeepClone() as Rectangle;
            obj.BackgroundRect = BackgroundRect?.DeepClone() as Rectangle;
            obj.ScrollingSpeed = ScrollingSpeed;
            obj.TextColor = TextColor?.DeepClone() as ArgbPixel;
            obj.BackgroundColor = BackgroundColor?.DeepClone() as ArgbPixel;

            return obj;
        }

        #endregion
    }
}
