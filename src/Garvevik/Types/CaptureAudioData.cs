/*
 * Holds a device's audio input choice (the input port, bitrate and sampling rate) as a
 * protobuf-net contract keyed 1 to 3, with value equality, hashing, multi-line text and copying
 * over those three values. Equality flows from the operators and Equals(object) into
 * Equals(CaptureAudioData). GetHashCode uses the same three fields, so equal instances hash the
 * same. CaptureData holds one of these and relies on its equality, hashing, ToString and
 * DeepClone.
 */
using ProtoBuf;
using System;
using System.Text;

namespace Garvevik.Types
{
    /// <summary>
    /// Holds the input audio information of a device
    /// </summary>
    [ProtoContract]
    public class CaptureAudioData : IEquatable<CaptureAudioData>, IDeepCloneable
    {

        public CaptureAudioData()
        {
        }

        /// <summary>
        /// The argument order (port, bitrate, sampling rate) differs from the protobuf member
        /// order, which puts Bitrate first and Port last.
        /// </summary>
        public CaptureAudioData(AudioInPort port, AudioBitrate bitRate, AudioSamplingRate samplingRate)
        {
            this.Port = port;
            this.Bitrate = bitRate;
            this.SamplingRate = samplingRate;
        }

        [ProtoMember(1)]
        public AudioBitrate Bitrate { get; set; }

        [ProtoMember(2)]
        public AudioSamplingRate SamplingRate { get; set; }

        [ProtoMember(3)]
        public AudioInPort Port { get; set; }

        public static bool operator ==(CaptureAudioData left, CaptureAudioData right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(CaptureAudioData left, CaptureAudioData right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The as cast turns any argument that is not a CaptureAudioData into null, and the typed
        /// overload treats null as unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as CaptureAudioData);
        }

        public bool Equals(CaptureAudioData other)
        {
            if (other == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Compares all three settings with ==, and the result is true only when the port,
            // bitrate and sampling rate all match.
            return this.Port == other.Port &&
                   this.Bitrate == other.Bitrate &&
                   this.SamplingRate == other.SamplingRate;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + this.Port.GetHashCode();
                hash = hash * 23 + this.Bitrate.GetHashCode();
                hash = hash * 23 + this.SamplingRate.GetHashCode();

                return hash;
            }
        }


        /// <summary>
        /// Each field goes on its own line ending with a newline; CaptureData embeds this output
        /// directly after its own header line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Port: ").AppendLine(this.Port.ToString());
            sb.Append("Bitrate: ").AppendLine(this.Bitrate.ToString());
            sb.Append("SamplingRate: ").AppendLine(this.SamplingRate.ToString());
            return sb.ToString();
        }

        public virtual object DeepClone()
        {
            return DeepClone(new CaptureAudioData());
        }

        /// <summary>
        /// Copies the three settings into the supplied target; a null target yields null.
        /// </summary>
        protected CaptureAudioData DeepClone(CaptureAudioData obj)
        {
            if (obj == null)
                return null;

            obj.Bitrate = this.Bitrate;
            obj.Port = this.Port;
            obj.SamplingRate = this.SamplingRate;
            return obj;
        }
    }
}
