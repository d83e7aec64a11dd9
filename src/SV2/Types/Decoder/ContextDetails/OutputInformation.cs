using System;
using System.Linq;
using SV2.Types.Utilities;
using System.Collections.Generic;
using SV2.Types.Extensions;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder.ContextDetails
{
    #region SimpleClasses

    /// <summary>
    /// Complex type describing the output information.
    /// </summary>
    [Serializable]
    [DataContract]
    [ServiceStack.Api(Description = "Information about a device's audio/video output.")]
    public class OutputInformation : IEquatable<OutputInformation>, IDeepCloneable
    {
        /// <summary>
        /// The supported combination for the output.
        /// </summary>
        /// <remarks>Default value = None</remarks>
        [DataMember]
        [ServiceStack.ApiMember(Name = "AVSupport", Description = "Supported signals of this output.")]
        [ServiceStack.ApiAllowableValues("AVSupport", typeof(AVCombination))]
        public AVCombination AVSupport { get; set; } = AVCombination.None;

        /// <summary>
        /// The presence combination for the output.
        /// </summary>
        /// <remarks>Default value = None</remarks>
        [DataMember]
        [ServiceStack.ApiMember(Name = "AVPresence", Description = "Present and available signals on this output.")]
        [ServiceStack.ApiAllowableValues("AVPresence", typeof(AVCombination))]
        public AVCombination AVPresence { get; set; } = AVCombination.None;

        /// <summary>
        /// Device output label.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "DeviceLabel", Description = "Device output label.")]
        public string DeviceLabel { get; set; }

        /// <summary>
        /// The analog port index.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "PortIndex", Description = "Index of the output port.")]
        public int PortIndex { get; set; }

        /// <summary>
        /// Manufacturer of the attached monitor.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "Manufacturer", Description = "Manufacturer of the attached monitor.")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Model of the attached monitor.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "Model", Description = "Model of the attached monitor.")]
        public string Model { get; set; }

        /// <summary>
        /// Value indicating whether or not the monitor supports HDCP protocol.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "IsHDCPCapable", Description = "Value indicating whether or not the monitor supports HDCP.")]
        public bool IsHDCPCapable { get; set; }

        /// <summary>
        /// HDMI revision of the attached monitor.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "HdmiRevision", Description = "HDMI revision of the attached monitor.")]
        public string HdmiRevision { get; set; }

        /// <summary>
        /// Complex type describing the audio output type.
        /// </summary>
        /// <remarks>Default value = Digital</remarks>
        [DataMember]
        [ServiceStack.ApiMember(Name = "AudioOutputType", Description = "Audio output signal type. Relevant only if the AVSupport value includes audio.")]
        [ServiceStack.ApiAllowableValues("AudioOutputType", typeof(AudioSignalType))]
        public AudioSignalType AudioOutputType { get; set; } = AudioSignalType.Digital;

        /// <summary>
        /// Complex type describing the video mode.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "VideoMode", Description = "Current Video mode.")]
        public VideoMode VideoMode { get; set; }

        /// <summary>
        /// List of supported video parameters.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "SupportedVideoParameters", Description = "List of supported video parameters.", AllowMultiple = true)]
        public IEnumerable<VideoParameters> SupportedVideoParameters { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not the audio of this output is muted. Relevant only if the AVSupport value includes audio.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "AudioMuted", Description = "Boolean value indicating whether or not the audio of this output is muted. Relevant only if the AVSupport value includes audio.")]
        public bool AudioMuted { get; set; }

        /// <summary>
        /// Uint value, between 0 and 100, indicating the current audio volume level of this output. Relevant only if the AVSupport value includes audio.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "AudioVolumeLevel", Description = "Uint value, between 0 and 100, indicating the current audio volume level of this output. Relevant only if the AVSupport value includes audio.")]
        public uint AudioVolumeLevel { get; set; }

        /// <summary>
        /// Enum value representing the latency mode.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "LatencyMode", Description = "Enum value representing the latency mode.")]
        public LatencyMode LatencyMode { get; set; }

        /// <summary>Returns if the left object 'OutputInformation' matches the one on right, otherweise false.</summary>
        /// <param name="left">Left: OutputInformation.</param>
        /// <param name="right">Right: OutputInformation.</param>
        public static bool operator ==(OutputInformation left, OutputInformation right) { return (left is null ? right is null : left.Equals(right)); }

        /// <summary>Returns if the left object 'OutputInformation' does not match the one on right, otherweise true.</summary>
        /// <param name="left">Left: OutputInformation.</param>
        /// <param name="right">Right: OutputInformation.</param>
        public static bool operator !=(OutputInformation left, OutputInformation right) { return !(left == right); }

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <param name="obj">The object to compare with the current object.</param>
        ///
        /// <returns>
        /// Boolean value indicating whether the specified object equals to the current <see cref="OutputInformation"/>.
        /// </returns>
        public override bool Equals(object obj) { return Equals(obj as OutputInformation); }

        #region IEquatable implementation
        /// <summary>
        /// Determines whether the specified <see cref="OutputInformation"/> is equal to the current <see cref="OutputInformation"/>.
        /// </summary>
        public bool Equals(OutputInformation other)
        {
            // The identity check comes first, so comparing an instance with itself never walks the
            // parameter list.
            if (ReferenceEquals(this, other)) return true;
            if (other is null) return false;
            // An exact type match is required, so a derived type never equals a base
            // OutputInformation even when every field matches.
            if (GetType() != other.GetType()) return false;
            // These fields are always compared, whatever the output supports. AVSupport must be
            // among them, because the audio and video blocks below read only this instance's
            // flags.
            bool isEqual = DeviceLabel == other.DeviceLabel &&
                           Manufacturer == other.Manufacturer &&
                           Model == other.Model &&
                           IsHDCPCapable == other.IsHDCPCapable &&
                           PortIndex == other.PortIndex &&
                           AVSupport == other.AVSupport &&
                           AVPresence == other.AVPresence &&
                           LatencyMode == other.LatencyMode;

            // Audio settings are compared only when the output supports audio. AVSupport has
            // already been found equal by this point, so checking this instance's flag is the same
            // as checking both. Two outputs without audio support are equal even if their
            // AudioOutputType, AudioMuted or AudioVolumeLevel differ.
            if (isEqual && AVSupport.HasFlag(AVCombination.Audio))
            {
                isEqual = AudioOutputType == other.AudioOutputType &&
                          AudioMuted == other.AudioMuted &&
                          AudioVolumeLevel == other.AudioVolumeLevel;
            }

            // Video settings count only when the output supports video, just as audio does above.
            // The parameter lists must hold equal items in the same order; a list in another order
            // makes the outputs unequal.
            if (isEqual && AVSupport.HasFlag(AVCombination.Video))
            {
                isEqual = HdmiRevision == other.HdmiRevision &&
                          VideoMode == other.VideoMode &&
                          (SupportedVideoParameters == null ? other.SupportedVideoParameters == null : other.SupportedVideoParameters != null && SupportedVideoParameters.SequenceEqual(other.SupportedVideoParameters));
            }

            return isEqual;
        }
        #endregion

        /// <summary>
        /// Returns the hash code of the current object.
        /// </summary>
        public override int GetHashCode()
        {
            // The field order here only has to match between instances. It does not have to follow
            // the order used in Equals.
            HashCodeBuilder builder = new HashCodeBuilder(0);
            builder.Add(DeviceLabel);
            builder.Add(Manufacturer);
            builder.Add(Model);
            builder.Add(IsHDCPCapable);
            builder.Add(PortIndex);
            builder.Add(AVSupport);
            builder.Add(AVPresence);
            builder.Add(LatencyMode);
            // Hash the audio fields under the same flag test that Equals uses. Two outputs that
            // Equals treats as equal then get the same hash code, since fields Equals ignores are
            // left out here too. Change this block and the matching block in Equals together.
            if (AVSupport.HasFlag(AVCombination.Audio))
            {
                builder.Add(AudioOutputType);
                builder.Add(AudioMuted);
                builder.Add(AudioVolumeLevel);
            }

            // Mirrors the video block in Equals. Hashing HdmiRevision, VideoMode or the parameter
            // list without the Video flag would give different hashes to outputs that Equals
            // treats as equal.
            if (AVSupport.HasFlag(AVCombination.Video))
            {
                builder.Add(HdmiRevision);
                builder.Add(VideoMode);
                builder.Add(SupportedVideoParameters);
            }

            return (int)builder;
        }

        #region IDeepCloneable implementation

        /// <summary>
        /// Returns an instance of a new object of the current object's type, which is a deep copy of the current object.
        /// </summary>
        public virtual object DeepClone() { return DeepClone(new OutputInformation()); }

        /// <summary>
        /// Returns a copy of a new object, which is a deep copy of the current object.
        /// </summary>
        public OutputInformation DeepClone(OutputInformation obj)
        {
            // Every field is copied, including those that Equals ignores for the current AVSupport
            // value. The clone therefore also keeps the audio and video values that were not
            // compared.
            obj.DeviceLabel = DeviceLabel;
            obj.Manufacturer = Manufacturer;
            obj.Model = Model;
            obj.IsHDCPCapable = IsHDCPCapable;
            obj.PortIndex = PortIndex;
            obj.AVSupport = AVSupport;
            obj.AVPresence = AVPresence;
            obj.AudioOutputType = AudioOutputType;
            obj.HdmiRevision = HdmiRevision;
            // VideoMode and the parameter entries are cloned rather than shared, so changing them
            // on the copy leaves this instance untouched. Strings, enums and numbers are copied by
            // value.
            obj.VideoMode = VideoMode?.DeepCloneInferred();
            // ToList materialises the sequence. The entries are cloned once, when this line runs,
            // not each time the copy's sequence is enumerated.
            obj.SupportedVideoParameters = SupportedVideoParameters?.Select(p => p.DeepCloneInferred()).ToList();
            obj.AudioMuted = AudioMuted;
            obj.AudioVolumeLevel = AudioVolumeLevel;
            obj.LatencyMode = LatencyMode;
            return obj;
        }
        #endregion
    }

    #endregion
}
