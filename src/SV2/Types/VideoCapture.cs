/*
 * Defines the video capture module and its settings. VideoCapture is a module tied to an input
 * port by PortIndex, with downstream modules listed in Outs, and CanConnect lets its output feed
 * only a VideoProcessorSource. VideoCaptureSettings holds the user action, pixel format, EDID
 * options, action button and periodic snapshot options. Both classes use the same pattern: Equals
 * requires an exact type match, GetHashCode is built from the same fields, and DeepClone fills a
 * new instance through a protected overload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using log4net;
using System.Globalization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class VideoCapture : ModuleBase<VideoCaptureSettings>, IOutModules, IEquatable<VideoCapture>
    {
        /// <summary>
        /// Starts with an empty output list, so Outs is not null on a newly built module.
        /// </summary>
        public VideoCapture() : base()
        {
            Outs = new List<IModule>();
        }

        [DataMember]
        public int PortIndex { get; set; }

        [DataMember]
        public List<IModule> Outs { get; set; }

        public static bool operator ==(VideoCapture left, VideoCapture right)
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

        public static bool operator !=(VideoCapture left, VideoCapture right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as VideoCapture);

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
            return Equals(other as VideoCapture);
        }

        public bool Equals(VideoCapture other)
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
            // Equality covers the base module state and PortIndex only; the Outs list is part of
            // neither equality nor the hash.
            return base.Equals(other) &&
                PortIndex == other.PortIndex;
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            // Shifts the base hash left two places, ORs in its value shifted right 30 places, and
            // adds the PortIndex hash.
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.PortIndex.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            string resp = base.ToString();
            CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            // If Outs is null, the output count is written as "0".
            return resp + string.Format(ci, ", Port index = {0}, {1} Outputs: {2}", PortIndex, Outs?.Count.ToString() ?? "0", FormatIDsFromModuleCollection(Outs));
        }

        public override object DeepClone()
        {
            return DeepClone(new VideoCapture());
        }

        /// <summary>
        /// Only the Out endpoint accepts a link, and only from the exact type VideoProcessorSource.
        /// Subclasses of it, the In endpoint and any other endpoint are all refused.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.Out:
                    return (moduleType == typeof(VideoProcessorSource));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Copies the base state and then PortIndex into the given instance; a null target returns
        /// null.
        /// </summary>
        protected VideoCapture DeepClone(VideoCapture obj)
        {
            if (obj == null)
            {
                return null;
            }

            base.DeepClone(obj);
            obj.PortIndex = PortIndex;

            return obj;
        }
    }

    [Serializable]
    [DataContract]
    public class VideoCaptureSettings : IEquatable<VideoCaptureSettings>, IDeepCloneable

    {
        /// <summary>
        /// The defaults are UserAction.Stop, YUV420_8bits pixels, no EDID override, pass-through
        /// left on and no action button. Snapshots are off, but a two-second period, PNG format and
        /// width 192 are ready for when they are turned on.
        /// </summary>
        public VideoCaptureSettings() : base()
        {
            UserAction = UserAction.Stop;
            PixelFormat = PixelFormat.YUV420_8bits;
            EDIDOverride = string.Empty;
            DisableEDIDPassThrough = false;
            ActionButtonID = ActionButtonID.Invalid;
            EnablePeriodicSnapshot = false;
            SnapshotPeriod = TimeSpan.FromSeconds(2);
            SnapshotFormat = ImageFileFormat.Png;
            SnapshotWidth = 192;
        }

        [DataMember]
        public UserAction UserAction { get; set; }

        [DataMember]
        public PixelFormat PixelFormat { get; set; }

        [DataMember(IsRequired = false)]
        public string EDIDOverride { get; set; }

        [DataMember(IsRequired = false)]
        public bool DisableEDIDPassThrough { get; set; }

        [DataMember(IsRequired = false)]
        public ActionButtonID ActionButtonID { get; set; }

        [DataMember(IsRequired = false)]
        public bool EnablePeriodicSnapshot { get; set; }

        [DataMember(IsRequired = false)]
        public TimeSpan SnapshotPeriod { get; set; }

        [DataMember(IsRequired = false)]
        public ImageFileFormat SnapshotFormat { get; set; }

        [DataMember(IsRequired = false)]
        public uint SnapshotWidth { get; set; }

        public static bool operator ==(VideoCaptureSettings left, VideoCaptureSettings right)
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

        public static bool operator !=(VideoCaptureSettings left, VideoCaptureSettings right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as VideoCaptureSettings);

        public bool Equals(VideoCaptureSettings other)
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
            bool ret = UserAction == other.UserAction &&
                PixelFormat == other.PixelFormat &&
                EDIDOverride == other.EDIDOverride &&
                DisableEDIDPassThrough == other.DisableEDIDPassThrough &&
                ActionButtonID == other.ActionButtonID &&
                EnablePeriodicSnapshot == other.EnablePeriodicSnapshot;
            // The snapshot period, format and width count only when snapshots are on. Both flags
            // already match here, so two objects with snapshots off are equal whatever those
            // fields hold.
            if (ret && this.EnablePeriodicSnapshot)
            {
                ret = SnapshotPeriod == other.SnapshotPeriod &&
                    SnapshotFormat == other.SnapshotFormat &&
                    SnapshotWidth == other.SnapshotWidth;
            }
            return ret;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running value left two places, ORs in the value shifted right
            // 30 places, and adds the next field's hash.
            int hashCode = UserAction.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (PixelFormat.GetHashCode());
            // A null, empty or whitespace EDIDOverride adds 0. Equals compares the strings
            // exactly, so "" and " " are unequal but hash alike, which hashing allows.
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (string.IsNullOrWhiteSpace(EDIDOverride) ? 0 : EDIDOverride.GetHashCode());
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (DisableEDIDPassThrough.GetHashCode());
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ActionButtonID.GetHashCode());
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (EnablePeriodicSnapshot.GetHashCode());
            // Matches Equals: the snapshot fields enter the hash only when snapshots are enabled.
            if (EnablePeriodicSnapshot)
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (SnapshotPeriod.GetHashCode());
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (SnapshotFormat.GetHashCode());
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (SnapshotWidth.GetHashCode());
            }
            return hashCode;
        }

        public override string ToString()
        {
            string resp = string.Format(System.Globalization.CultureInfo.InvariantCulture, "User action = {0}, Pixel format = {1}, EDID override = {2}, disable EDID pass through = {3}, Action button = {4}, Periodic snapshot = {5}",
                UserAction, PixelFormat, string.IsNullOrWhiteSpace(EDIDOverride) ? "None" : EDIDOverride, DisableEDIDPassThrough, ActionButtonID, EnablePeriodicSnapshot);
            // Snapshot details are appended only when snapshots are enabled; with the defaults
            // they read ", period = 00:00:02, Format = Png, Width = 192".
            if (EnablePeriodicSnapshot)
            {
                resp += string.Format(CultureInfo.InvariantCulture, ", period = {0}, Format = {1}, Width = {2}", SnapshotPeriod, SnapshotFormat, SnapshotWidth);
            }
            return resp;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new VideoCaptureSettings());
        }

        /// <summary>
        /// DataContractSerializer does not run constructors, so this hook sets EDIDOverride to an
        /// empty string before the members are read. A payload without that optional member then
        /// leaves it empty rather than null.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            EDIDOverride = string.Empty;
        }

        /// <summary>
        /// Copies every setting, including the inactive snapshot fields, into the given instance; a
        /// null target returns null.
        /// </summary>
        protected VideoCaptureSettings DeepClone(VideoCaptureSettings obj)
        {
            if (obj == null)
            {
                return null;
            }

            obj.UserAction = this.UserAction;
            obj.PixelFormat = this.PixelFormat;
            obj.EDIDOverride = this.EDIDOverride;
            obj.DisableEDIDPassThrough = DisableEDIDPassThrough;
            obj.ActionButtonID = ActionButtonID;
            obj.EnablePeriodicSnapshot = this.EnablePeriodicSnapshot;
            obj.SnapshotPeriod = this.SnapshotPeriod;
            obj.SnapshotFormat = SnapshotFormat;
            obj.SnapshotWidth = SnapshotWidth;


            return obj;
        }
    }
}
