/*
 * Holds how one source is drawn on the processing surface: crop region, opacity, pivot, flip,
 * scaling, processor amplification, Z order and destination rectangle. Equals and GetHashCode
 * cover the same eight members, so equal settings hash alike as long as each member's hash agrees
 * with its ==. DeepClone builds a new instance member by member, cloning ProcAmps and LayoutRect
 * and assigning the rest.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    [DataContract]
    [Serializable]
    [Api(Description = "The Video Panel Settings.")]
    public class VideoPanelSettings : IEquatable<VideoPanelSettings>, IDeepCloneable
    {
        /// <summary>
        /// Gets or sets the source Z Order in the processing surface composition. Source content with a higher Z order is drawn over
        /// source content with a lower Z order. Default is zero (0).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ZOrder), Description = "Defines the source Z Order in the processing surface composition. Source content with a higher Z order is drawn over source content with a lower Z order. Default is zero (0).")]
        public int ZOrder { get; set; }
        
        /// <summary>
        /// A null left operand equals only a null right; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(VideoPanelSettings left, VideoPanelSettings right)
        {
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(VideoPanelSettings left, VideoPanelSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoPanelSettings);
        }

        public bool Equals(VideoPanelSettings other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // The two rectangles and ProcAmps are compared with their types' == operators, and the
            // remaining members with ==.
            return SourceRegion == other.SourceRegion &&
                Opacity == other.Opacity &&
                Pivot == other.Pivot &&
                Flip == other.Flip &&
                ScalingType == other.ScalingType &&
                ProcAmps == other.ProcAmps &&
                ZOrder == other.ZOrder &&
                LayoutRect == other.LayoutRect;
        }

        /// <summary>
        /// ProcAmps and LayoutRect must be non-null, because DeepClone is called on them directly.
        /// SourceRegion is assigned, so the copy shares the same RectangleDouble instance as the
        /// original.
        /// </summary>
        public object DeepClone()
        {
            return new VideoPanelSettings
            {
                SourceRegion = SourceRegion,
                Opacity = Opacity,
                Pivot = Pivot,
                Flip = Flip,
                ScalingType = ScalingType,
                ProcAmps = ProcAmps.DeepClone() as ProcAmps,
                ZOrder = ZOrder,
                LayoutRect = LayoutRect.DeepClone() as RectangleDouble,
            };
        }

        public override int GetHashCode()
        {
            // Hashes the same eight members Equals compares, in a fixed order.
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(SourceRegion);
            hashCodeBuilder.Add(Opacity);
            hashCodeBuilder.Add(Pivot);
            hashCodeBuilder.Add(Flip);
            hashCodeBuilder.Add(ScalingType);
            hashCodeBuilder.Add(ProcAmps);
            hashCodeBuilder.Add(ZOrder);
            hashCodeBuilder.Add(LayoutRect);
            return hashCodeBuilder;
        }

        public override string ToString()
        {
            // Pivot, Flip, ScalingType and ProcAmps print without labels, through their own
            // ToString.
            return $"SourceRegion:{SourceRegion}, Opacity:{Opacity}, ZOrder:{ZOrder}, LayoutRect:{LayoutRect}, {Pivot}, {Flip}, {ScalingType}, {ProcAmps}";
        }

        /// <summary>
        /// Starts as RectangleDouble.Default, the same starting value as LayoutRect.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(SourceRegion), Description = "The portion of the source stream to use (in a normalized coordinate space: from 0.0 to 1.0).")]
        public RectangleDouble SourceRegion { get; set; } = RectangleDouble.Default;

        /// <summary>
        /// Defaults to 1000, the fully opaque end of the documented 0 to 1000 scale. The setter
        /// stores any int it is given.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Opacity), Description = "Used to set the opacity of the source when drawn on the processing surface. Integer between 0 and 1000. A value of 0 is completely transparent while a value of 1000 (default) is completely opaque.")]
        public int Opacity { get; set; } = 1000;

        [DataMember]
        [ApiMember(Name = nameof(Pivot), Description = "Defines how the source is to be pivoted when drawn on the processing surface. Default is None (0).")]
        [ApiAllowableValues(nameof(Pivot), typeof(Pivot))]
        public Pivot Pivot { get; set; } = Pivot.None;

        [DataMember]
        [ApiMember(Name = nameof(Flip), Description = "Defines how the source is to be flipped when drawn on the processing surface. Default is Do not Flip.")]
        [ApiAllowableValues(nameof(Flip), typeof(Flip))]
        public Flip Flip { get; set; } = Flip.None;

        [DataMember]
        [ApiMember(Name = nameof(ScalingType), Description = "Defines the scaling to use on the source when drawn on the processing surface. Default is Scale to Fit.")]
        [ApiAllowableValues(nameof(ScalingType), typeof(ScalingType))]
        public ScalingType ScalingType { get; set; } = ScalingType.ScaleToFit;

        /// <summary>
        /// Each settings object gets its own ProcAmps instance.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ProcAmps), Description = "Defines the processor amplification on the source when drawn on the processing surface. Defaults are (Brightness = 500, Contrast = 500, Saturation = 500, and Hue = 0).")]
        public ProcAmps ProcAmps { get; set; } = new ProcAmps();

        /// <summary>
        /// Starts as RectangleDouble.Default, the value the description gives as (0,0,1,1).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(LayoutRect), Description = "Defines the destination rectangle of the source in the VideoLayout coordinate space (in a normalized coordinate space: from 0.0 to 1.0). Default (0,0,1,1).")]
        public RectangleDouble LayoutRect { get; set; } = RectangleDouble.Default;
    }
}
