/*
 * Describes one stream the decoder is handling as a serializable data contract: its identifier,
 * its discovered source details, video format, bit rate, audio parameters, state and which outputs
 * use it. The read-only properties build display text, and FriendlyStreamInformation combines the
 * state with the video fields, MBitRate and FriendlyAudioInformation while the stream is playing.
 * Equals, the == and != operators and GetHashCode all work over the same twelve stored properties.
 * DeepClone copies those properties into a new instance and clones DiscoveredInformation
 * separately.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Active single stream information.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Active single stream information.")]
    public class ActiveStreamInformation : IDeepCloneable, IEquatable<ActiveStreamInformation>        
    {

        /// <summary>
        /// Stream Unique Identifier.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMemberAttribute(Name = "StreamId", Description = "Stream Unique Identifier.", IsRequired = true)]
        public System.Guid StreamId { get; set; }

        /// <summary>
        /// Stream basic information.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "DiscoveredInformation", Description = "Stream basic information.")]
        public DiscoveredStreamInformation DiscoveredInformation { get; set; }

        /// <summary>
        /// Stream video frame size.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "FrameSize", Description = "Stream video frame size.")]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Stream video frame rate.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "FrameRate", Description = "Stream video frame rate.")]
        public SV2.Types.Decoder.FrameRate FrameRate { get; set; }

        /// <summary>
        /// The pixel format of the stream.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "PixelFormat", Description = "The pixel format of the stream.")]
        [ApiAllowableValues("PixelFormat", typeof(SV2.Types.Decoder.PixelFormat))]
        public SV2.Types.Decoder.PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Stream Average bit rate. Only valid for a network stream.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "AverageBitRate", Description = "Stream Average bit rate. Only valid for a network stream.")]
        public double? AverageBitRate { get; set; }

        /// <summary>
        /// The AAC encoding profile.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "AACProfile", Description = "The AAC encoding profile.")]
        [ApiAllowableValues("AACProfile", typeof(SV2.Types.Decoder.AACProfile))]
        public SV2.Types.Decoder.AACProfile? AACProfile { get; set; }

        /// <summary>
        /// The audio sampling rate.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "AudioSamplingRate", Description = "The audio sampling rate.")]
        public int? AudioSamplingRate { get; set; }

        /// <summary>
        /// The number of audio channels.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "NumberOfAudioChannels", Description = "The number of audio channels.")]
        public int? NumberOfAudioChannels { get; set; }

        /// <summary>
        /// The current stream state.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "StreamState", Description = "The current stream state.")]
        [ApiAllowableValues("StreamState", typeof(SV2.Types.Decoder.StreamState))]
        public SV2.Types.Decoder.StreamState? StreamState { get; set; }

        /// <summary>
        /// The stream is synchronized using a NetChannel (network channel between a Matrox Encoder and the Decoder).
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "NetChannelEnabled", Description = "The stream is synchronized using a NetChannel (network channel between a Matrox Encoder and the Decoder).")]
        public bool NetChannelEnabled { get; set; }

        /// <summary>
        /// A 32-bit vector indicating which outputs are using this stream.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "OutputPortsUsed", Description = "A 32-bit vector indicating which outputs are using this stream.")]
        public int OutputPortsUsed { get; set; }

        /// <summary>
        /// Computed from the stored properties on every read; nothing is cached.
        /// </summary>
        public string FriendlyStreamInformation
        {
            get
            {
                // A null StreamState does not equal Playing, so a missing state takes the short
                // branch.
                if (this.StreamState == SV2.Types.Decoder.StreamState.Playing)
                {
                    // Example: a playing stream at 2,500,000 b/s with 48000 Hz, two channels and
                    // no AAC profile gives the state, frame size, frame rate followed by " fps",
                    // pixel format, "2.5 Mb/s" and "48 kHz, 2 Channels", joined by commas. How
                    // FrameSize and FrameRate print depends on their own ToString.
                    return $"{this.StreamState}, " +
                        $"{this.FrameSize}, " +
                        $"{this.FrameRate} fps, " +
                        $"{(this.PixelFormat)}, " +
                        $"{this.MBitRate:0.##} Mb/s, " +
                        $"{this.FriendlyAudioInformation}";

                }
                else
                {
                    // Interpolating a null StreamState produces an empty string, not the text
                    // "null".
                    return $"{this.StreamState}";
                }
            }
        }

        /// <summary>
        /// Converts bits per second to megabits, and a missing rate reads as 0. Example: 1,234,567
        /// gives 1.234567, which the "0.##" format above shows as 1.23.
        /// </summary>
        public double MBitRate => (this.AverageBitRate ?? 0) / 1000000;

        /// <summary>
        /// Any one of the three audio fields being set is enough to build the list, and missing
        /// parts are filtered out rather than shown as blanks. The rate is divided by 1000.0 and
        /// rounded with Math.Round's default to-even rounding, so 44100 shows as "44 kHz" and 48000
        /// as "48 kHz". When all three are null, the placeholder text is returned instead.
        /// </summary>
        public string FriendlyAudioInformation => (this.AudioSamplingRate != null || this.NumberOfAudioChannels != null || this.AACProfile != null) ? string.Join(", ", new string[]{
            this.AudioSamplingRate != null ? $"{Math.Round(this.AudioSamplingRate.Value / 1000.0 ) } kHz" : null,
            this.NumberOfAudioChannels != null ? $"{this.NumberOfAudioChannels.Value} Channels" : null,
            this.AACProfile?.ToString()
        }.Where(p => p != null)) : "(audio decoding disabled)";

        /// <summary>
        /// InvalidConfig is the only state given custom wording. A null StreamState yields null
        /// here, whereas FriendlyStreamInformation yields an empty string.
        /// </summary>
        public string StreamStateString => this.StreamState == SV2.Types.Decoder.StreamState.InvalidConfig ? "Unsupported stream" : this.StreamState?.ToString();
        
        /// <summary>
        /// Casting right to object makes the null test use reference equality, so this operator
        /// does not call itself. With a null left, the result is true only when right is also null;
        /// otherwise Equals decides.
        /// </summary>
        public static bool operator ==(ActiveStreamInformation left, ActiveStreamInformation right) => left?.Equals(right) ?? ((object) right == null);
        public static bool operator !=(ActiveStreamInformation left, ActiveStreamInformation right) => !(left == right);

        /// <summary>
        /// Compares every stored property in turn and stops at the first difference.
        /// DiscoveredInformation goes through its own == operator, so two separate instances with
        /// matching fields count as equal. Nullable members are equal when both are null.
        /// </summary>
        public bool Equals(ActiveStreamInformation other)
        {
            // This test goes through the overloaded ==, which for a non-null other calls
            // other.Equals(null) one level down and gets false, so the check yields the expected
            // result.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.StreamId != other.StreamId)
            {
                return false;
            }

            if (this.DiscoveredInformation != other.DiscoveredInformation)
            {
                return false;
            }

            if (this.FrameSize != other.FrameSize)
            {
                return false;
            }

            if (this.PixelFormat != other.PixelFormat)
            {
                return false;
            }

            if (this.FrameRate != other.FrameRate)
            {
                return false;
            }

            // The double? values are compared exactly, with no tolerance, so rates that differ
            // only by rounding are unequal.
            if (this.AverageBitRate != other.AverageBitRate)
            {
                return false;
            }

            if (this.AACProfile != other.AACProfile)
            {
                return false;
            }

            if (this.AudioSamplingRate != other.AudioSamplingRate)
            {
                return false;
            }

            if (this.NumberOfAudioChannels != other.NumberOfAudioChannels)
            {
                return false;
            }

            if (this.StreamState != other.StreamState)
            {
                return false;
            }

            if (this.NetChannelEnabled != other.NetChannelEnabled)
            {
                return false;
            }

            if (this.OutputPortsUsed != other.OutputPortsUsed)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj) => Equals(obj as ActiveStreamInformation);
        /// <summary>
        /// Feeds the builder the same twelve properties that Equals compares. FrameRate and
        /// PixelFormat are added in a different order than Equals checks them, which has no effect
        /// on equality.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(this.StreamId);
            hashCodeBuilder.Add(this.DiscoveredInformation);
            hashCodeBuilder.Add(this.FrameSize);
            hashCodeBuilder.Add(this.FrameRate);
            hashCodeBuilder.Add(this.PixelFormat);
            hashCodeBuilder.Add(this.AverageBitRate);
            hashCodeBuilder.Add(this.AACProfile);
            hashCodeBuilder.Add(this.AudioSamplingRate);
            hashCodeBuilder.Add(this.NumberOfAudioChannels);
            hashCodeBuilder.Add(this.StreamState);
            hashCodeBuilder.Add(this.NetChannelEnabled);
            hashCodeBuilder.Add(this.OutputPortsUsed);

            // The builder is returned as the int hash through an implicit conversion that
            // HashCodeBuilder must provide.
            return hashCodeBuilder;
        }

        /// <summary>
        /// Deep clone an ActiveStreamInformation.
        /// </summary>
        /// <returns>A deep cloned object.</returns>
        public object DeepClone()
        {
            if (this is null)
            {
                return null;
            }

            // DiscoveredInformation is cloned through DeepCloneInferred rather than assigned.
            // Every other member is assigned directly, so whether FrameSize and FrameRate end up
            // shared depends on whether their types are value types.
            return new ActiveStreamInformation()
            {
                StreamId = this.StreamId,
                DiscoveredInformation = this.DiscoveredInformation.DeepCloneInferred<DiscoveredStreamInformation>(),
                FrameSize = this.FrameSize,
                FrameRate = this.FrameRate,
                PixelFormat = this.PixelFormat,
                AverageBitRate = this.AverageBitRate,
                AACProfile = this.AACProfile,
                AudioSamplingRate = this.AudioSamplingRate,
                NumberOfAudioChannels = this.NumberOfAudioChannels,
                StreamState = this.StreamState,
                NetChannelEnabled = this.NetChannelEnabled,
                OutputPortsUsed = this.OutputPortsUsed
            };
        }
    }
}
