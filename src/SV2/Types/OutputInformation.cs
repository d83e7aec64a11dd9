/*
 * Describes one output port: what it carries, its audio output type, its volume range and current
 * level in raw units and dB, and details of an attached display. Equality always compares the port
 * index, the AV support flags and the volume-adjustable flag. It then compares only the groups
 * those flags enable: volume ranges and dB levels when adjustable, the audio type when audio is
 * supported, and label and display details when video is supported. GetHashCode follows the same
 * gating, and DeepClone copies every field, cloning the video mode.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class OutputInformation: IEquatable<OutputInformation>, IDeepCloneable
    {
        /// <summary>
        /// Label only takes part in equality and hashing when AVSupport includes Video.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Label { get; set; }

        [DataMember]
        public int PortIndex { get; set; }

        [DataMember]
        public AVCombination AVSupport { get; set; } = AVCombination.None;

        [DataMember]
        public AudioSignalType AudioOutputType { get; set; } = AudioSignalType.Digital;

        /// <summary>
        /// MinVolume and MaxVolume take part in equality only when IsVolumeAdjustable is true.
        /// </summary>
        [DataMember]
        public int MinVolume { get; set; } = 0;
        [DataMember]
        public int MaxVolume { get; set; } = 0;

        [DataMember]
        public bool IsVolumeAdjustable { get; set; } = false;

        [DataMember(IsRequired = false)]
        public double MinVolumeInDb { get; set; } = 0;
        [DataMember(IsRequired = false)]
        public double MaxVolumeInDb { get; set; } = 0;

        [DataMember(IsRequired = false)]
        public double CurrentVolumeInDb { get; set; } = 0;

        [DataMember(IsRequired = false)]
        public bool MonitorIsPresent { get; set; }

        [DataMember(IsRequired = false)]
        public string Manufacturer { get; set; }

        [DataMember(IsRequired = false)]
        public string Model { get; set; }

        /// <summary>
        /// Copied by DeepClone but neither compared in Equals nor hashed, so two outputs that
        /// differ only here are equal.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsHDCPCapable { get; set; }

        [DataMember(IsRequired = false)]
        public string HdmiRevision { get; set; }

        [DataMember(IsRequired = false)]
        public VideoMode VideoMode { get; set; }

        #region [Equality]
        public static bool operator ==(OutputInformation left, OutputInformation right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (((object)left == null) || ((object)right == (OutputInformation)null))
            {
                return false;
            }

            return left.Equals(right);
        }
        public static bool operator !=(OutputInformation left, OutputInformation right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as OutputInformation);
        public bool Equals(OutputInformation other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // These fields gate the checks below. Since they must already be equal, testing only
            // this side's flags afterwards stays symmetric.
            bool equals = this.PortIndex == other.PortIndex && this.AVSupport == other.AVSupport
                && this.IsVolumeAdjustable == other.IsVolumeAdjustable;
            if (equals && this.IsVolumeAdjustable)
            {
                // dB values count as equal within 0.00001, so -20.000004 and -20.000001 match,
                // while the raw volume limits must match exactly.
                equals = this.MinVolume == other.MinVolume  && this.MaxVolume == other.MaxVolume
                    && Math.Abs(this.MinVolumeInDb - other.MinVolumeInDb) <= 0.00001 && Math.Abs(this.MaxVolumeInDb - other.MaxVolumeInDb) <= 0.00001
                    && Math.Abs(this.CurrentVolumeInDb - other.CurrentVolumeInDb) <= 0.00001;
            }
            // HasFlag tests bits of AVSupport, so a value carrying both Audio and Video runs this
            // check and the next one.
            if (equals && this.AVSupport.HasFlag(AVCombination.Audio))
            {
                equals = this.AudioOutputType == other.AudioOutputType;
            }
            if (equals && this.AVSupport.HasFlag(AVCombination.Video))
            {
                equals &= this.Label == other.Label && this.MonitorIsPresent == other.MonitorIsPresent
                && this.Manufacturer == other.Manufacturer && this.Model == other.Model
                && this.HdmiRevision == other.HdmiRevision && this.VideoMode == other.VideoMode;
            }
            return equals;
        }

        public override int GetHashCode()
        {
            var hashDontChange = this.PortIndex.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + AVSupport.GetHashCode();
            // Uses the same Audio condition as Equals and adds 0 otherwise, so the audio type of a
            // video-only output never affects its hash.
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (AVSupport.HasFlag(AVCombination.Audio) ? AudioOutputType.GetHashCode() : 0);
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + IsVolumeAdjustable.GetHashCode();
            if (IsVolumeAdjustable)
            {
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + MinVolume.GetHashCode();
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + MaxVolume.GetHashCode();
                // The dB values are compared within a tolerance in Equals, so they are not hashed.
            }
            if (AVSupport.HasFlag(AVCombination.Video))
            {
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (Label?.GetHashCode() ?? 0);
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + MonitorIsPresent.GetHashCode();
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (Manufacturer?.GetHashCode() ?? 0);
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (Model?.GetHashCode() ?? 0);
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (HdmiRevision?.GetHashCode() ?? 0);
                // A null VideoMode is skipped, so no member is called on null.
                if (this.VideoMode != null)
                {
                    hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + VideoMode.GetHashCode();
                }
            }
            return hashDontChange;
        }
        #endregion

        public virtual object DeepClone()
        {
            return this.DeepClone(new OutputInformation());
        }

        /// <summary>
        /// Fills the given instance and returns it. Strings are shared, VideoMode is cloned through
        /// its own DeepClone, and a null VideoMode stays null.
        /// </summary>
        public OutputInformation DeepClone(OutputInformation obj)
        {
            obj.Label = this.Label;
            obj.PortIndex = this.PortIndex;
            obj.AVSupport = this.AVSupport;
            obj.AudioOutputType = this.AudioOutputType;
            obj.IsVolumeAdjustable = this.IsVolumeAdjustable;
            obj.MinVolume = this.MinVolume;
            obj.MaxVolume = this.MaxVolume;
            obj.MinVolumeInDb = this.MinVolumeInDb;
            obj.MaxVolumeInDb = this.MaxVolumeInDb;
            obj.CurrentVolumeInDb = this.CurrentVolumeInDb;
            obj.MonitorIsPresent = this.MonitorIsPresent;
            obj.Manufacturer = this.Manufacturer;
            obj.Model = this.Model;
            obj.HdmiRevision = this.HdmiRevision;
            obj.IsHDCPCapable = this.IsHDCPCapable;
            obj.VideoMode = this.VideoMode?.DeepClone() as VideoMode;

            return obj;
        }

    }
}
