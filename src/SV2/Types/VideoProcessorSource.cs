/*
 * Defines the video processor source module, which links a capture module to an AV processor, and
 * the settings that place its picture. VideoProcessorSource keeps single In and Out links, and
 * CanConnect accepts only a VideoCapture on In and an AVProcessor on Out.
 * VideoProcessorSourceSettings covers cropping, placement, clipping, scaling, frame pacing,
 * opacity, pivot, flip, layering, sync group and ProcAmps. Equality, hashing and ToString cover
 * every setting, and DeepClone clones the rectangles and ProcAmps rather than sharing them.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using System.Reflection;
using System.Globalization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class VideoProcessorSource : ModuleBase<VideoProcessorSourceSettings>, IInModule, IOutModule, IEquatable<VideoProcessorSource>
    {
        /// <summary>
        /// In and Out start null, which ToString shows as "None".
        /// </summary>
        public VideoProcessorSource() : base()
        {
        }

        [DataMember]
        public IModule In { get; set; }

        [DataMember]
        public IModule Out { get; set; }

        public static bool operator ==(VideoProcessorSource left, VideoProcessorSource right)
        {

            if ((left is null) && (right is null))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(VideoProcessorSource left, VideoProcessorSource right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as VideoProcessorSource);

        /// <summary>
        /// This is the entry point for comparisons made through IModule; after the null, identity
        /// and exact type checks it passes control to the typed overload.
        /// </summary>
        public override bool Equals(IModule other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            return Equals(other as VideoProcessorSource);
        }

        public bool Equals(VideoProcessorSource other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // Equality and the hash rest on the base module state alone; the In and Out links are
            // not compared.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            return hashCode;
        }

        public override string ToString()
        {
            string resp = base.ToString();
            CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            return resp + (string.Format(ci,
                ", Input = {0}" +
                ", Output = {1}",
                In?.ModuleID.ToString() ?? "None",
                Out?.ModuleID.ToString() ?? "None"));
        }

        public override object DeepClone()
        {
            // Passes a new instance straight to the base copy, since this class declares no copy
            // overload of its own for In and Out.
            return base.DeepClone(new VideoProcessorSource());
        }

        /// <summary>
        /// The link types must match exactly: In takes only VideoCapture and Out takes only
        /// AVProcessor. Subclasses of those types and any other endpoint are refused.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    return (moduleType == typeof(VideoCapture));
                case ModuleEndpoint.Out:
                    return moduleType == typeof(AVProcessor);
                default:
                    return false;
            }
        }
    }

    [Serializable]
    [DataContract]
    public class VideoProcessorSourceSettings : IEquatable<VideoProcessorSourceSettings>, IDeepCloneable
    {
        /// <summary>
        /// The defaults are fit-all-content scaling, automatic frame rate division with a divider
        /// of 1, opacity 1000 (opaque), no pivot or flip, ZOrder 0, no sync group and a new
        /// ProcAmps; the three rectangles stay null.
        /// </summary>
        public VideoProcessorSourceSettings() : base()
        {
            ScalingType = ScalingType.ScaleToFitAllContent;
            FrameRateDividerMode = FrameRateDividerMode.Automatic;
            FrameRateDivider = 1;
            SourceOpacity = 1000;
            Pivot = Pivot.None;
            Flip = Flip.None;
            ZOrder = 0;
            SynchronizationGroupID = null;
            ProcAmps = new ProcAmps();
        }

        [DataMember]
        public Rectangle SourceRegion { get; set; }

        [DataMember]
        public Rectangle DestinationRegion { get; set; }

        [DataMember]
        public Rectangle DestinationClippingRegion { get; set; }

        [DataMember]
        public ScalingType ScalingType { get; set; }

        /// <summary>
        /// A divider of 1 keeps every frame, and ToString shows a divider of 3 as "1 every 3".
        /// </summary>
        [DataMember]
        public int FrameRateDivider { get; set; }

        [DataMember]
        public FrameRateDividerMode FrameRateDividerMode { get; set; }

        /// <summary>
        /// Opacity from 0 (transparent) to 1000 (opaque)
        /// </summary>
        [DataMember]
        public int SourceOpacity { get; set; }

        [DataMember]
        public Pivot Pivot { get; set; }

        [DataMember]
        public Flip Flip { get; set; }
        /// <summary>
        /// Allow overriding the default layering of the source.
        /// May range from 0 -> N (no inherent upper limit). 0 = above background AND below every other source.
        /// </summary>
        [DataMember]
        public int ZOrder { get; set; }

        /// <summary>
        /// Null means the source belongs to no synchronization group; ToString shows it as "None".
        /// </summary>
        [DataMember]
        public int? SynchronizationGroupID { get; set; }

        [DataMember]
        public ProcAmps ProcAmps { get; set; }

        public static bool operator ==(VideoProcessorSourceSettings left, VideoProcessorSourceSettings right)
        {

            if ((left is null) && (right is null))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(VideoProcessorSourceSettings left, VideoProcessorSourceSettings right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as VideoProcessorSourceSettings);

        public bool Equals(VideoProcessorSourceSettings other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // The rectangles and ProcAmps are compared with their own == operators. The nullable
            // ID is equal when both are null or both hold the same value.
            return SourceRegion == other.SourceRegion &&
                DestinationRegion == other.DestinationRegion &&
                DestinationClippingRegion == other.DestinationClippingRegion &&
                ScalingType == other.ScalingType &&
                FrameRateDivider == other.FrameRateDivider &&
                FrameRateDividerMode == other.FrameRateDividerMode &&
                SourceOpacity == other.SourceOpacity &&
                Pivot == other.Pivot &&
                Flip == other.Flip &&
                ZOrder == other.ZOrder &&
                SynchronizationGroupID == other.SynchronizationGroupID &&
                ProcAmps == other.ProcAmps;
        }

        public override int GetHashCode()
        {
            // Null rectangles and a null ProcAmps add 0, and a null SynchronizationGroupID hashes
            // to 0 through Nullable<int>. Each later step shifts the running value left two
            // places, ORs in the value shifted right 30 places, and adds the next field.
            int hashCode = (this.SourceRegion?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (this.DestinationRegion?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (this.DestinationClippingRegion?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.ScalingType.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.FrameRateDivider.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.FrameRateDividerMode.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.SourceOpacity.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.Pivot.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.Flip.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.ZOrder.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.SynchronizationGroupID.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (this.ProcAmps?.GetHashCode() ?? 0);
            return hashCode;
        }

        public override string ToString()
        {
            CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            // Null regions print as "all source", "all destination" and "none". A divider of 1
            // prints "all frames". Opacity 0 prints "transparent", 1000 prints "opaque", and 500
            // prints "500". A divider mode other than Manual or Automatic prints "Unknown", and a
            // null ProcAmps prints "Missing!".
            return string.Format(ci,
                "Source region = {0}" +
                ", Destination region = {1}" +
                ", Destination clipping = {2}" +
                ", Scaling = {3}" +
                ", Frame rate divider = {4}" +
                ", Divider Mode = {5}" +
                ", Transparency = {6}" +
                ", Pivot = {7}" +
                ", Flip = {8}" +
                ", Z Order = {9}" +
                ", Sync ID = {10}" +
                ", ProcAmps = {11}" ,
                SourceRegion?.ToString() ?? "all source",
                DestinationRegion?.ToString() ?? "all destination",
                DestinationClippingRegion?.ToString()??"none",
                ScalingType,
                FrameRateDivider == 1 ? "all frames" : "1 every " + FrameRateDivider.ToString(),
                FrameRateDividerMode == FrameRateDividerMode.Manual ? "Manual" : FrameRateDividerMode == FrameRateDividerMode.Automatic ? "Automatic" : "Unknown",
                SourceOpacity == 0 ? "transparent" : SourceOpacity == 1000 ? "opaque" : SourceOpacity.ToString(),
                Pivot,
                Flip,
                ZOrder,
                SynchronizationGroupID?.ToString() ?? "None",
                ProcAmps?.ToString() ?? "Missing!");
        }

        public virtual object DeepClone()
        {
            return DeepClone(new VideoProcessorSourceSettings());
        }

        /// <summary>
        /// The three rectangles and ProcAmps are cloned through their own DeepClone, and null ones
        /// stay null. The enums, integers and nullable ID are copied as values, and a null target
        /// returns null.
        /// </summary>
        protected VideoProcessorSourceSettings DeepClone(VideoProcessorSourceSettings obj)
        {
            if (obj == null)
            {
                return null;
            }

            obj.SourceRegion = this.SourceRegion?.DeepClone() as Rectangle;
            obj.DestinationRegion = this.DestinationRegion?.DeepClone() as Rectangle;
            obj.DestinationClippingRegion = this.DestinationClippingRegion?.DeepClone() as Rectangle;
            obj.ScalingType = this.ScalingType;
            obj.FrameRateDivider = this.FrameRateDivider;
            obj.FrameRateDividerMode = this.FrameRateDividerMode;
            obj.SourceOpacity =this.SourceOpacity;
            obj.Pivot = this.Pivot;
            obj.Flip = this.Flip;
            obj.ZOrder = this.ZOrder;
            obj.SynchronizationGroupID = this.SynchronizationGroupID;
            obj.ProcAmps = this.ProcAmps?.DeepClone() as ProcAmps;

            return obj;
        }
    }
}
