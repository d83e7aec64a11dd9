/*
 * Describes one stream the decoder is currently handling: its identity, the discovered source
 * details, video format, bit rate, audio parameters, state, sync mode and which outputs use it.
 * Value equality compares all twelve stored properties, and the hash code is built from the same
 * twelve, so equal instances hash alike. Read-only properties turn the stored values into display
 * text, and FriendlyStreamInformation includes the audio summary from FriendlyAudioInformation.
 * DeepClone builds a new instance and routes only the nested DiscoveredInformation through
 * DeepCloneInferred.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using ServiceStack;

using SV2.Types.Decoder;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Active single stream information.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Active single stream information.")]
    public class ActiveStreamInformation : IDeepCloneable, IEquatable<ActiveStreamInformation>
    {
        /// <summary>
        /// Stream Unique Identifier.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = "StreamId", Description = "Stream Unique Identifier.", IsRequired = true)]
        public Guid StreamId { get; set; }

        /// <summary>
        /// Stream basic information.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "DiscoveredInformation", Description = "Stream basic information.")]
        public DiscoveredStreamInformation DiscoveredInformation { get; set; }

        /// <summary>
        /// Stream video frame size.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "FrameSize", Description = "Stream video frame size.")]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Stream video frame rate.
        /// </summary>        
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "FrameRate", Description = "Stream video frame rate.")]
        public FrameRate FrameRate { get; set; }

        /// <summary>
        /// The pixel format of the stream.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "PixelFormat", Description = "The pixel format of the stream.")]
        [ApiAllowableValues(nameof(PixelFormat), typeof(PixelFormat))]
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Stream Average bit rate. Only valid for a network stream.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AverageBitRate", Description = "Stream Average bit rate. Only valid for a network stream.")]
        public double? AverageBitRate { get; set; }

        /// <summary>
        /// The AAC encoding profile.
        /// </summary>        
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AACProfile", Description = "The AAC encoding profile.")]
        [ApiAllowableValues(nameof(AACProfile), typeof(AACProfile))]
        public AACProfile? AACProfile { get; set; }

        /// <summary>
        /// The audio sampling rate.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AudioSamplingRate", Description = "The audio sampling rate.")]
        public int? AudioSamplingRate { get; set; }

        /// <summary>
        /// The number of audio channels.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "NumberOfAudioChannels", Description = "The number of audio channels.")]
        public int? NumberOfAudioChannels { get; set; }

        /// <summary>
        /// The current stream state.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "StreamState", Description = "The current stream state.")]
        [ApiAllowableValues(nameof(StreamState), typeof(StreamState))]
        public StreamState? StreamState { get; set; }

        /// <summary>
        /// The stream is synchronized using a NetChannel 
        /// (network channel between an encoder and the Decoder).
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "NetChannelEnabled", Description = "The stream is synchronized using a NetChannel (network channel between a Matrox Encoder and the Decoder).")]
        public bool NetChannelEnabled { get; set; } = false;

        /// <summary>
        /// A 32-bit vector indicating which outputs are using this stream.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "OutputPortsUsed", Description = "A 32-bit vector indicating which outputs are using this stream.")]
        public int OutputPortsUsed { get; set; } = 0;

        /// <summary>
        /// Only the Playing state yields the full summary. Any other state shows just the state
        /// name, and a null state interpolates as an empty string. Example: Playing with
        /// AverageBitRate 4,567,890, 48000 Hz, 2 channels and no profile gives "Playing,
        /// &lt;size&gt;, &lt;rate&gt; fps, &lt;format&gt;, 4.57 Mb/s, 48 kHz, 2 Channels".
        /// </summary>
        public string FriendlyStreamInformation => (StreamState == Decoder.StreamState.Playing) 
            ? $"{StreamState}, {FrameSize}, {FrameRate} fps, " +
              $"{PixelFormat}, " +
              $"{MBitRate:0.##} Mb/s, {FriendlyAudioInformation}" 
            : $"{StreamState}";

        /// <summary>
        /// Divides AverageBitRate by 1,000,000 so it prints as Mb/s. A null rate reads as 0, and
        /// 2,500,000 gives 2.5.
        /// </summary>
        public double MBitRate => (AverageBitRate ?? 0) / 1_000_000;

        /// <summary>
        /// Joins only the audio values that are set, separated by commas. When all three are null
        /// it returns the fixed disabled text instead of an empty string. The sampling rate is
        /// divided by 1000 and rounded to whole kHz with Math.Round's default round-to-even rule,
        /// so 44100 prints as 44 kHz and 22500 (22.5) prints as 22 kHz.
        /// </summary>
        public string FriendlyAudioInformation =>
            ((AudioSamplingRate is not null) || (NumberOfAudioChannels is not null) || (AACProfile is not null))
                ? string.Join(", ",
                        new[]
                        {
                            AudioSamplingRate is not null ? $"{Math.Round((double)AudioSamplingRate / 1000)} kHz" : null, 
                            NumberOfAudioChannels is not null ? $"{NumberOfAudioChannels} Channels" : null,
                            AACProfile?.ToString()}
                        .Where(p => p is not null))
                : "(audio decoding disabled)";

        /// <summary>
        /// Maps InvalidConfig to a user-facing label. Any other state prints as its enum name, and
        /// a null state returns null.
        /// </summary>
        public string StreamStateString {
            get {
                if(StreamState == Decoder.StreamState.InvalidConfig)
                {
                    return "Unsupported stream";
                }
                return StreamState?.ToString();
            }
        }

        /// <summary>
        /// When left is null the result is whether right is also null; otherwise Equals decides.
        /// Two nulls therefore compare equal, and null never equals an instance.
        /// </summary>
        public static bool operator ==(ActiveStreamInformation left, ActiveStreamInformation right) 
        {
            return left?.Equals(right) ?? right is null;
        }

        public static bool operator !=(ActiveStreamInformation left, ActiveStreamInformation right)
        {
            return !(left == right);
        }

        public bool Equals(ActiveStreamInformation other)
        {
            if (other is null)
            {
                return false;
            }

            // The same instance short-circuits the twelve-property comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Nullable members match only when both are null or both hold the same value.
            // DiscoveredInformation is compared through its own == operator, so the nested details
            // compare by value rather than by reference.
            return StreamId == other.StreamId &&
                   DiscoveredInformation == other.DiscoveredInformation &&
                   FrameSize == other.FrameSize &&
                   PixelFormat == other.PixelFormat &&
                   FrameRate == other.FrameRate &&
                   AverageBitRate == other.AverageBitRate &&
                   AACProfile == other.AACProfile &&
                   AudioSamplingRate == other.AudioSamplingRate &&
                   NumberOfAudioChannels == other.NumberOfAudioChannels &&
                   StreamState == other.StreamState &&
                   NetChannelEnabled == other.NetChannelEnabled &&
                   OutputPortsUsed == other.OutputPortsUsed;
        }

        /// <summary>
        /// Any object that is not an ActiveStreamInformation becomes null through the as cast and
        /// so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ActiveStreamInformation);
        }

        public override int GetHashCode()
        {
            // Adds the same twelve properties that Equals compares, which keeps equal instances at
            // equal hash codes. The builder is returned where an int is expected and is converted
            // on return.
            return new HashCodeBuilder()
                .Add(StreamId)
                .Add(DiscoveredInformation)
                .Add(FrameSize)
                .Add(FrameRate)
                .Add(PixelFormat)
                .Add(AverageBitRate)
                .Add(AACProfile)
                .Add(AudioSamplingRate)
                .Add(NumberOfAudioChannels)
                .Add(StreamState)
                .Add(NetChannelEnabled)
                .Add(OutputPortsUsed);
        }

        public object DeepClone()
        {
            // Value and nullable members are assigned as they are. Only DiscoveredInformation is
            // passed through DeepCloneInferred instead of being assigned directly.
            return this == null ? null : 
                new ActiveStreamInformation() 
                {
                    StreamId = StreamId,
                    DiscoveredInformation = DiscoveredInformation.DeepCloneInferred(),
                    FrameSize = FrameSize,
                    FrameRate = FrameRate,
                    PixelFormat = PixelFormat,
                    AverageBitRate = AverageBitRate,
                    AACProfile = AACProfile,
                    AudioSamplingRate = AudioSamplingRate,
                    NumberOfAudioChannels = NumberOfAudioChannels,
                    StreamState = StreamState,
                    NetChannelEnabled = NetChannelEnabled,
                    OutputPortsUsed = OutputPortsUsed
                };
        }
    }
}
