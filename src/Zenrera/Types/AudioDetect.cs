/*
 * Holds audio detection settings, serialized under the data-member names given on each property.
 * Equals compares all five properties by value, GetHashCode mixes the same five, and DeepClone
 * copies them into a fresh instance.
 */
namespace Zenrera.Types
{
  using System;
  using System.Runtime.Serialization;
  using SV2.Types.Utilities;

  [Serializable, DataContract]
  internal class AudioDetect : IEquatable<AudioDetect>, IDeepCloneable
  {
    [DataMember(Name = "enable")]
    public bool Enable { get; set; }

    [DataMember(Name = "source")]
    public string Source { get; set; }

    [DataMember(Name = "DetectedSampleRate")]
    public int DetectedSampleRate { get; set; }

    [DataMember(Name = "bitrate")]
    public int Bitrate { get; set; }

    [DataMember(Name = "coding")]
    public string Coding { get; set; }

        public bool Equals(AudioDetect other)
        {
            // A null argument is never equal; with five properties that all match, the result is
            // true.
            if (other == null)
                return false;

            return
                this.Enable == other.Enable
                &&
                this.Source == other.Source
                &&
                this.DetectedSampleRate == other.DetectedSampleRate
                &&
                this.Bitrate == other.Bitrate
                &&
                this.Coding == other.Coding;
        }

        /// <summary>
        /// Overwrites the given object's five properties and returns that same object, so a null
        /// argument throws NullReferenceException. Copying string references is enough because
        /// strings are immutable.
        /// </summary>
        public AudioDetect DeepClone(AudioDetect obj)
        {
            obj.Enable = this.Enable;
            obj.Source = this.Source;
            obj.DetectedSampleRate = this.DetectedSampleRate;
            obj.Bitrate = this.Bitrate;
            obj.Coding = this.Coding;
            return obj;
        }
        /// <summary>
        /// Virtual, so a subclass can return its own type.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new AudioDetect());
        }

        /// <summary>
        /// Null strings add 0. Example: Enable false gives 0, Source null gives 0, a rate of 48000
        /// gives 48000, a Bitrate of 0 gives 1488000, and Coding null gives 46128000. Overflow
        /// wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Enable.GetHashCode();
            hash = hash * 31 + (Source != null ? Source.GetHashCode() : 0);
            hash = hash * 31 + DetectedSampleRate.GetHashCode();
            hash = hash * 31 + Bitrate.GetHashCode();
            hash = hash * 31 + (Coding != null ? Coding.GetHashCode() : 0);
            return hash;
        }

    }
}
