/*
 * Records which encoder module is used, plus optional audio bitrate and AAC profile overrides,
 * each gated by its own flag. Equality and hashing look at an override value only when its flag is
 * set, so a leftover value behind a cleared flag does not make two instances differ. DeepClone
 * copies every field, flags and values alike.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class EncoderInformation
    {
        #region [Properties]
        [DataMember]
        public Guid EncoderModuleID { get; set; }

        [DataMember]
        public bool IsAudioBitrateOverridden { get; set; } = false;

        [DataMember]
        public int AudioBitrateOverride { get; set; }

        [DataMember]
        public bool IsAudioAACProfileOverridden { get; set; } = false;

        [DataMember]
        public AACProfile AudioAACProfileOverride { get; set; }
        #endregion

        #region [Equality]
        public static bool operator ==(EncoderInformation left, EncoderInformation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Reached only when the references differ, so at most one side can be null here, and
            // that case is unequal.
            if (((object)left == null) || ((object)right == (EncoderInformation)null))
            {
                return false;
            }

            return left.Equals(right);
        }
        public static bool operator !=(EncoderInformation left, EncoderInformation right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as EncoderInformation);
        public bool Equals(EncoderInformation other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // The flags are compared before the values. Once they match, checking only this side's
            // flag below gives the same result as checking the other side's.
            bool equals = this.EncoderModuleID == other.EncoderModuleID && this.IsAudioBitrateOverridden == other.IsAudioBitrateOverridden
                && this.IsAudioAACProfileOverridden == other.IsAudioAACProfileOverridden;

            if (equals && this.IsAudioBitrateOverridden)
            {
                equals = this.AudioBitrateOverride == other.AudioBitrateOverride;
            }
            if (equals && this.IsAudioAACProfileOverridden)
            {
                equals = this.AudioAACProfileOverride == other.AudioAACProfileOverride;
            }
            return equals;
        }

        public override int GetHashCode()
        {
            // Mirrors Equals: an override value contributes 0 unless its flag is set, so instances
            // that are equal under Equals hash alike even if their hidden override values differ.
            var hashDontChange = this.EncoderModuleID.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + IsAudioBitrateOverridden.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + IsAudioAACProfileOverridden.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (IsAudioBitrateOverridden ? AudioBitrateOverride.GetHashCode() : 0);
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (IsAudioAACProfileOverridden ? AudioAACProfileOverride.GetHashCode() : 0);
            return hashDontChange;
        }
        #endregion

        public virtual object DeepClone()
        {
            return DeepClone(new EncoderInformation());
        }

        /// <summary>
        /// Protected so that a subclass overriding DeepClone() can pass its own new instance and
        /// reuse these copies. Every field is copied, whether or not its flag is set.
        /// </summary>
        protected EncoderInformation DeepClone(EncoderInformation obj)
        {
            obj.EncoderModuleID = EncoderModuleID;
            obj.IsAudioBitrateOverridden = IsAudioBitrateOverridden;
            obj.AudioBitrateOverride = AudioBitrateOverride;
            obj.IsAudioAACProfileOverridden = IsAudioAACProfileOverridden;
            obj.AudioAACProfileOverride = AudioAACProfileOverride;
            return obj;
        }
    }
}
