using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Per-capture audio settings: the user action, its trigger ID, and fail-safe silent audio
    /// together with the sampling format it should match.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AudioCaptureSettings : IEquatable<AudioCaptureSettings>, IDeepCloneable
    {
        public AudioCaptureSettings()
        {
            UserAction = UserAction.Stop;
            ActionButtonID = ActionButtonID.Invalid;
            ExpectedAudioSamplingFormat = AudioSamplingFormat.AudioSampleFormat_44_1_S16_Stereo;
            FailSafeAudioEnabled = false;
        }

        #region Propeties

        /// <summary>The action the user wants to perform on the Analog/Digital Audio streams.</summary>
        [DataMember]
        public UserAction UserAction { get; set; }

        /// <summary>Action button identifier or External Event ID. Only valid when using <see cref="F:SV2.Types.UserAction.ButtonTriggered" /> or <see cref="F:SV2.Types.UserAction.EventMessageIDTriggered" />.</summary>
        [DataMember(IsRequired = false)] public ActionButtonID ActionButtonID { get; set; }

        [DataMember(IsRequired = false)]
        public AudioSamplingFormat ExpectedAudioSamplingFormat { get; set; }

        /// <summary>
        /// Indicates whether failsafe audio is enabled.
        /// <para>If an audio stream is not present (e.g. no SDI embedded audio in the signal or no input signal at all), the capture card can provide a silent stream with the same sampling characteristics as the stream that would have normally been emitted by the input.</para>
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool FailSafeAudioEnabled { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(AudioCaptureSettings left, AudioCaptureSettings right)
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
        public static bool operator !=(AudioCaptureSettings left, AudioCaptureSettings right)
        {
            return !(left == right);
        }

        #endregion

        #region Equality overrides

        public override bool Equals(Object obj)
        {
            return Equals(obj as AudioCaptureSettings);
        }

        public bool Equals(AudioCaptureSettings other)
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

            // The format is compared only when fail-safe is on for both sides. With fail-safe off,
            // two instances that differ only in ExpectedAudioSamplingFormat are equal.
            bool baseEquality = UserAction == other.UserAction && ActionButtonID == other.ActionButtonID && FailSafeAudioEnabled == other.FailSafeAudioEnabled;
            if (baseEquality)
            {
                baseEquality = ((FailSafeAudioEnabled == false) || (ExpectedAudioSamplingFormat == other.ExpectedAudioSamplingFormat));
            }
            return baseEquality;
        }

        public override int GetHashCode()
        {
            int hashCode = UserAction.GetHashCode();
            // Each step shifts left two bits, ORs in the top two bits and adds the next field's
            // hash. Sums wrap in an unchecked context.
            hashCode = (hashCode << 2 | hashCode >> 30) + ActionButtonID.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + FailSafeAudioEnabled.GetHashCode();
            // This mirrors Equals: the format enters the hash only when fail-safe is on, so
            // instances that are equal despite different formats still hash alike. The last shift
            // runs on both branches.
            hashCode = FailSafeAudioEnabled ? (hashCode << 2 | hashCode >> 30) + ExpectedAudioSamplingFormat.GetHashCode() : hashCode << 2 | hashCode >> 30;
            return hashCode;
        }

        public override string ToString()
        {
            // The format is printed even when fail-safe is off and equality ignores it.
            return string.Format(CultureInfo.InvariantCulture, "User action = {0}, ActionButton = {1}, Matching audio sampling rate to capture {2} Failsafe audio = {3}", UserAction, ActionButtonID, ExpectedAudioSamplingFormat, FailSafeAudioEnabled);
        }

        #endregion

        #region IDeepCloneable Members

        /// <summary>
        /// Subclasses override this and pass their own new instance to the protected overload,
        /// which fills these four fields.
        /// </summary>
        public virtual Object DeepClone()
        {
            return DeepClone(new AudioCaptureSettings());
        }

        protected AudioCaptureSettings DeepClone( AudioCaptureSettings obj)
        {
            if (obj == null)
            {
                return null;
            }
            obj.UserAction = UserAction;
            obj.ActionButtonID = ActionButtonID;
            obj.ExpectedAudioSamplingFormat = ExpectedAudioSamplingFormat;
            obj.FailSafeAudioEnabled = FailSafeAudioEnabled;
            return obj;
        }

        #endregion

    }
}
