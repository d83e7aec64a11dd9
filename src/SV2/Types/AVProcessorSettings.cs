/*
 * Holds video processing settings (frame size, pixel format, frame rate, background color and
 * fail-safe options) as a data contract with value equality and deep cloning. The constructor
 * seeds a complete default set. Equals, GetHashCode and DeepClone each cover the same seven
 * properties. The fail-safe state is carried both by the obsolete InputFailSafe flag and by
 * InputFailSafeMode, while IsFailSafeModeEnabled reads only the mode.
 */
using System.Runtime.Serialization;
using System.Globalization;
using System;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AVProcessorSettings : IEquatable<AVProcessorSettings>, IDeepCloneable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AVProcessorSettings"/> class.
        /// </summary>
        public AVProcessorSettings()
        {
            // Init with default valid settings
            FrameSize = new Size { Width = 1920, Height = 1080 };
            PixelFormat = PixelFormat.YUV420_8bits;
            // Black with alpha 0xFF, which is fully opaque under the ARGB convention the type name
            // follows.
            BackgroundColor = new ArgbPixel { Red = 0x00, Green = 0x00, Blue = 0x00, Alpha = 0xFF };
            FrameRate = new FrameRate { Numerator = 60, Denominator = 1 };
            FailSafeImageName = string.Empty;

#pragma warning disable 612
            InputFailSafe = false;
#pragma warning restore 612

            // IsFailSafeModeEnabled treats Unknown as not enabled, so a freshly built instance
            // reports fail-safe off.
            InputFailSafeMode = FailSafeType.Unknown;
        }

        #endregion

        #region Properties

        [DataMember]
        public Size FrameSize { get; set; }

        [DataMember]
        public PixelFormat PixelFormat { get; set; }

        [DataMember]
        public FrameRate FrameRate { get; set; }

        [DataMember]
        public ArgbPixel BackgroundColor { get; set; }

        /// <summary>
        /// Kept alongside InputFailSafeMode and still compared, hashed and cloned, so two instances
        /// that differ only in this flag are unequal.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Obsolete("This property is deprecated. Use InputFailSafeMode property", false)]
        public bool InputFailSafe { get; set; }
        
        [DataMember(IsRequired = false)]
        public string FailSafeImageName { get; set; }

        [DataMember(IsRequired = false)]
        public FailSafeType InputFailSafeMode { get; set; }
        #endregion

        #region Equality members

        /// <summary>
        /// The reference check comes first and covers both the both-null and same-instance cases.
        /// The object casts make the null tests plain reference tests instead of calling this
        /// operator again.
        /// </summary>
        public static bool operator ==(AVProcessorSettings left, AVProcessorSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(AVProcessorSettings left, AVProcessorSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AVProcessorSettings);
        }

        public bool Equals(AVProcessorSettings other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requiring an exact type match keeps equality symmetric: a derived instance never
            // equals a base instance that holds the same values.
            if (GetType() != other.GetType())
            {
                // We're in inheritance hell...
                return false;
            }

            // These are the same seven properties GetHashCode mixes, so instances that compare
            // equal here also produce the same hash.
            return FrameSize == other.FrameSize && PixelFormat == other.PixelFormat && BackgroundColor == other.BackgroundColor && FrameRate == other.FrameRate && InputFailSafe == other.InputFailSafe && InputFailSafeMode == other.InputFailSafeMode && FailSafeImageName == other.FailSafeImageName;
        }

        public override int GetHashCode()
        {
            var hash = FrameSize?.GetHashCode() ?? 0;
            // Each step shifts the running value left two places, ORs in its top bits shifted
            // down, then adds the next hash, so field order matters. For example, a running 1
            // becomes 4 plus the pixel format's hash. Null reference properties contribute 0.
            hash = (hash << 2 | hash >> 30) + PixelFormat.GetHashCode();
            hash = (hash << 2 | hash >> 30) + (BackgroundColor?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (FrameRate?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (FailSafeImageName?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + InputFailSafe.GetHashCode();
            hash = (hash << 2 | hash >> 30) + InputFailSafeMode.GetHashCode();
            return hash;
        }

        public bool IsFailSafeModeEnabled()
        {
            // True for any mode other than Disabled and Unknown.
            return InputFailSafeMode is not FailSafeType.Disabled and not FailSafeType.Unknown;
        }
        
        public override string ToString()
        {
            // Null nested values print as placeholder text, and the invariant culture keeps the
            // output the same on every machine.
            return string.Format(CultureInfo.InvariantCulture, "Frame size = {0}, Pixel format = {1}, Background color = {2}, Frame rate = {3}, Input always active {4}, Failsafe mode {5} Failsafe image {6}",
                FrameSize?.ToString() ?? "None!", PixelFormat, BackgroundColor?.ToString() ?? "None", FrameRate?.ToString() ?? "Not specified", InputFailSafeMode != FailSafeType.Disabled, InputFailSafeMode, FailSafeImageName);
        }
        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Virtual so derived types can supply their own instance. This version hands a fresh
        /// AVProcessorSettings to the protected overload that fills it.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new AVProcessorSettings());
        }

        protected AVProcessorSettings DeepClone(AVProcessorSettings obj)
        {
            // A null target yields null rather than throwing.
            if (obj is null)
            {
                return null;
            }

            // Nested objects are cloned through their own DeepClone. The as cast turns a clone of
            // an unexpected type into null instead of throwing.
            obj.FrameSize = FrameSize?.DeepClone() as Size;
            obj.PixelFormat = PixelFormat;
            obj.BackgroundColor = BackgroundColor?.DeepClone() as ArgbPixel;
            obj.FrameRate = FrameRate?.DeepClone() as FrameRate;
            obj.InputFailSafe = InputFailSafe;
            obj.InputFailSafeMode = InputFailSafeMode;
            // Strings are immutable, so sharing the reference is enough.
            obj.FailSafeImageName = FailSafeImageName;

            return obj;
        }

        #endregion
    }
}
