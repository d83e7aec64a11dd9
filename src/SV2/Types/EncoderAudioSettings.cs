/*
 * Holds AAC audio encoder options: bitrate, profile, stream format, quality level and temporal
 * noise shaping. All five fields drive both equality and the hash. DeepClone copies each field
 * into a new instance, so a clone compares equal to its source and shares no state with it.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class EncoderAudioSettings : IEquatable<EncoderAudioSettings>, IDeepCloneable
    {
        /// <summary>
        /// Defaults are bitrate 128, LC profile, quality level 2, ADTS stream format and temporal
        /// noise shaping on, so any two freshly built instances compare equal.
        /// </summary>
        public EncoderAudioSettings()
        {
            Bitrate = 128;
            Profile = AACProfile.LC;
            QualityLevel = AACQualityLevel.Level2;
            StreamFormat = AACStreamFormat.ADTS;
            UseTemporalNoiseShaping = true;
        }

        #region Properties

        [DataMember]
        public int Bitrate { get; set; }

        /// <summary>Profile: LC AAC fixed profile</summary>
        [DataMember]
        public AACProfile Profile { get; set; }

        [DataMember]
        public AACStreamFormat StreamFormat { get; set; }

        /// <summary>AAC encoding quality (at the same bitrate, higher quality gives better sound).</summary>
        [DataMember]
        public AACQualityLevel QualityLevel { get; set; }

        [DataMember]
        public bool UseTemporalNoiseShaping { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(EncoderAudioSettings left, EncoderAudioSettings right)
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
        public static bool operator !=(EncoderAudioSettings left, EncoderAudioSettings right)
        {
            return !(left == right);
        }

        #endregion

        #region Equality overrides

        public override bool Equals(Object obj)
        {
            return Equals(obj as EncoderAudioSettings);
        }

        public bool Equals(EncoderAudioSettings other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type must match, so a derived settings class never equals this
            // one.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return Bitrate == other.Bitrate &&
                   Profile == other.Profile &&
                   QualityLevel == other.QualityLevel &&
                   StreamFormat == other.StreamFormat &&
                   UseTemporalNoiseShaping == other.UseTemporalNoiseShaping;
        }

        public override int GetHashCode()
        {
            // Folds the fields in the same order that Equals checks them: shift the running hash
            // left two bits, OR in its bits shifted right by 30, then add the next field. Example:
            // the default bitrate 128 becomes 512 before Profile's hash is added.
            int hashCode = Bitrate.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + Profile.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + QualityLevel.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + StreamFormat.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + UseTemporalNoiseShaping.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Uses the invariant culture so the numeric bitrate formats the same under any machine
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "Bitrate = [{0}], Profile = {1}, Quality level = {2}, Stream format = {3}, UseTNS = {4}", Bitrate, Profile, QualityLevel, StreamFormat, UseTemporalNoiseShaping);
        }

        #endregion

        #region IDeepCloneable Members

        public virtual Object DeepClone()
        {
            return DeepClone(new EncoderAudioSettings());
        }

        /// <summary>
        /// Copies into a caller-supplied instance so that the public DeepClone and derived classes
        /// can share the copying. A null target returns null.
        /// </summary>
        protected EncoderAudioSettings DeepClone( EncoderAudioSettings obj)
        {
            if (obj == null)
            {
                return null;
            }
            obj.Bitrate = Bitrate;
            obj.Profile = Profile;
            obj.QualityLevel = QualityLevel;
            obj.StreamFormat = StreamFormat;
            obj.UseTemporalNoiseShaping = UseTemporalNoiseShaping;
            return obj;
        }

        #endregion
    }
}
