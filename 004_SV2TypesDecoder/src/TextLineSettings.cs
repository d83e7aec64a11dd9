using ServiceStack;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The TextLine module Settings.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The TextLine module Settings.")]
    public class TextLineSettings : IEquatable<TextLineSettings>, IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextLineSettings" /> class.
        /// </summary>
        public TextLineSettings()
        {
            TextLine = string.Empty;
            // A rectangle of all zeros is the starting default. BackgroundRect must be changed
            // before use, because its description requires Right and Bottom to be above 0 and at
            // most 4096.
            TextRect = new Rectangle
            {
                Left = 0,
                Top = 0,
                Right = 0,
                Bottom = 0
            };
            BackgroundRect = new Rectangle
            {
                Left = 0,
                Top = 0,
                Right = 0,
                Bottom = 0
            };
            // With a speed of 0 the text does not scroll, because scrolling only happens above 0.
            ScrollingSpeed = 0;
            // The defaults are opaque white text on an opaque black background.
            TextColor = new ArgbPixel
            {
                Red = 255,
                Green = 255,
                Blue = 255,
                Alpha = 255
            };
            BackgroundColor = new ArgbPixel
            {
                Red = 0,
                Green = 0,
                Blue = 0,
                Alpha = 255
            };
        }

        /// <summary>
        /// The Line of text to be rendered.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TextLine), Description = "The Line of text to be rendered.", IsRequired = true)]
        public string TextLine { get; set; }

        /// <summary>
        /// The text rectangle area.
        /// The Left and Top coordinates are the upper left corner position of the text, and its height is the letter size.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TextRect), Description = "The text rectangle area. The Left and Top coordinates are the upper left corner position of the text, and its height is the letter size.", IsRequired = true)]
        public Rectangle TextRect { get; set; }

        /// <summary>
        /// The background color rectangle area.
        /// Both coordinates Right and Bottom must be greater than 0, and smaller than or equal to 4096 pixels.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BackgroundRect), Description = "The background color rectangle area. Both coordinates Right and Bottom must be greater than 0, and smaller than or equal to 4096 pixels.", IsRequired = true)]
        public Rectangle BackgroundRect { get; set; }

        /// <summary>
        /// The horizontal speed factor at which the text scrolls.
        /// Text line scrolling occurs if the speed is greater than 0.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ScrollingSpeed), Description = "The horizontal speed factor at which the text scrolls. Text line scrolling occurs if the speed is greater than 0.", IsRequired = true)]
        public int ScrollingSpeed { get; set; }

        /// <summary>
        /// The text color.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TextColor), Description = "The text color.", IsRequired = true)]
        public ArgbPixel TextColor { get; set; }

        /// <summary>
        /// The Background color of the area containing the text.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BackgroundColor), Description = "The Background color of the area containing the text.", IsRequired = true)]
        public ArgbPixel BackgroundColor { get; set; }

        #region IEquatable

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(TextLineSettings left, TextLineSettings right)
        {
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Not of ==.</returns>
        public static bool operator !=(TextLineSettings left, TextLineSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TextLineSettings);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TextLineSettings"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="TextLineSettings"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="TextLineSettings"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(TextLineSettings other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return
                string.Equals(TextLine, other.TextLine) &&
                TextRect == other.TextRect &&
                BackgroundRect == other.BackgroundRect &&
                ScrollingSpeed.Equals(other.ScrollingSpeed) &&
                TextColor == other.TextColor &&
                BackgroundColor == other.BackgroundColor;
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Null and whitespace text both hash as 0, which still agrees with the ordinal
            // equality in Equals.
            int hash = string.IsNullOrWhiteSpace(TextLine) ? 0 : TextLine.GetHashCode();
            // The ?? 0 turns the whole running hash into 0 when TextRect is null, which throws
            // away the text hash added so far.
            hash = ((hash << 2 | hash >> 30) + TextRect?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> 30) + BackgroundRect?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> 30) + TextColor.GetHashCode();
            // The hash adds ScrollingSpeed before TextColor, which is a different order from
            // Equals. Equality is unaffected, but reordering these lines changes the hash values.
            hash = (hash << 2 | hash >> 30) + ScrollingSpeed.GetHashCode();
            hash = (hash << 2 | hash >> 30) + BackgroundColor.GetHashCode();
            return hash;
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "TextLine = {0}, TextRect = {1}, BackgroundRect = {2}, ScrollingSpeed = {3}, TextColor = {4}, BgColor = {5}, ",
                string.IsNullOrWhiteSpace(TextLine) ? "None" : TextLine,
                TextRect?.ToString(),
                BackgroundRect?.ToString(),
                ScrollingSpeed,
                TextColor.ToString(),
                BackgroundColor.ToString());
        }

        #region IDeepCloneable
        /// <summary>
        /// Gets a deep clone (may require implicit cast) of the current object, optimized for this class version.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new TextLineSettings());
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected TextLineSettings DeepClone(TextLineSettings obj)
        {
            if (obj is null)
            {
                return null;
            }

            obj.TextLine = TextLine;
            // The ?. keeps a null rectangle or color as null in the clone instead of throwing.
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
