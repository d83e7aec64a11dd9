/*
 * Value object for an audio stream format whose four fields all take part in equality, hashing and
 * cloning. Two instances are equal exactly when every field matches, and the hash mixes the fields
 * in the same order. The ServiceStack Api and ApiMember attributes attach descriptions to the type
 * and its members for service metadata.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// No constructor sets defaults, so a new instance has zero rate, zero size, zero channels and
    /// IsPCM false until they are assigned.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Audio detailed parameters.")]
    public class AudioParameters: IEquatable<AudioParameters>, IDeepCloneable
    {
        /// <summary>Audio sampling rate, in Hz.</summary>
        [DataMember]
        [ApiMember(Name="SamplingRate", Description = "Audio sampling rate, in Hz.")]
         public int SamplingRate { get; set; }
        /// <summary>Audio sampling size, in bits, of each sample.</summary>
        [DataMember]
        [ApiMember(Name = "SampleSize", Description = "Audio sampling size, in bits, of each sample.")]
        public int SampleSize { get; set; }
        /// <summary>Number of audio channels.</summary>
        [DataMember]
        [ApiMember(Name = "ChannelCount", Description = "Number of audio channels.")]
        public int ChannelCount { get; set; }
        /// <summary>Value indicating whether data is in PCM (Pulse-Coded Modulation) format.</summary>
        [DataMember]
        [ApiMember(Name = "IsPCM", Description = "Value indicating whether data is in PCM (Pulse-Coded Modulation) format.")]
        public bool IsPCM { get; set; }

        #region Operators

        public static bool operator ==(AudioParameters left, AudioParameters right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }
        public static bool operator !=(AudioParameters left, AudioParameters right)
        {
            return !(left == right);
        }

        #endregion

        #region Equality overrides

        public override bool Equals(Object obj)
        {
            return Equals(obj as AudioParameters);
        }

        public bool Equals(AudioParameters other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type must match, so a derived type never equals a plain
            // AudioParameters.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return SamplingRate == other.SamplingRate &&
                   SampleSize == other.SampleSize &&
                   ChannelCount == other.ChannelCount &&
                   IsPCM == other.IsPCM;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left two bits, ORs in its bits shifted right by
            // 30, then adds the next field. Example: 48000 Hz, 16 bits, 2 channels and PCM give
            // 192016, then 768066, then 3072265, because an int hashes to its own value and true
            // hashes to 1.
            int hashCode = SamplingRate.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + SampleSize.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + ChannelCount.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + IsPCM.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Sampling Rate = {0} Hz, Sample size = {1} bits, {2} Channels, IsPCM = {3}", SamplingRate, SampleSize, ChannelCount, IsPCM);
        }

        #endregion

        #region IDeepCloneable Members

        /// <summary>
        /// All four fields are value types, so copying them yields a fully independent instance
        /// that compares equal to the source.
        /// </summary>
        public virtual object DeepClone()
        {
            AudioParameters clone = new AudioParameters();
            clone.SamplingRate = SamplingRate;
            clone.SampleSize = SampleSize;
            clone.ChannelCount = ChannelCount;
            clone.IsPCM = IsPCM;
            return clone;
        }

        #endregion
    }
}
