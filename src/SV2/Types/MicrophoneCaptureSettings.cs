/*
 * Holds the settings of a microphone capture as a data contract: the requested user action, the
 * audio sampling format and a fail-safe input flag. The constructor sets Stop and false. Equality,
 * hashing, ToString and DeepClone all cover exactly these three values.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class MicrophoneCaptureSettings : IEquatable<MicrophoneCaptureSettings>, IDeepCloneable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrophoneCaptureSettings"/> class.
        /// </summary>
        public MicrophoneCaptureSettings()
        {
            // Init with default valid settings
            UserAction = UserAction.Stop;
            // SamplingFormat is not set here, so it keeps its type's default value.
            FailSafeMicInput = false;
        }

        #endregion

        #region Properties

        [DataMember]
        public UserAction UserAction { get; set; }

        [DataMember]
        public AudioSamplingFormat SamplingFormat { get; set; }

        /// <summary>
        /// Marked as not required in serialized data.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool FailSafeMicInput { get; set; }
        #endregion

        #region Equality members

        public static bool operator ==(MicrophoneCaptureSettings left, MicrophoneCaptureSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(MicrophoneCaptureSettings left, MicrophoneCaptureSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MicrophoneCaptureSettings);
        }

        public bool Equals(MicrophoneCaptureSettings other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requires an exact type match, so a derived settings object never equals a base one
            // that holds the same values.
            if (GetType() != other.GetType())
            {
                // We're in inheritance hell...
                return false;
            }

            return UserAction == other.UserAction && SamplingFormat == other.SamplingFormat && FailSafeMicInput == other.FailSafeMicInput;
        }

        public override int GetHashCode()
        {
            
            var hash = UserAction.GetHashCode();
            // Shift-and-add mixing keeps field order significant. With hashes 1 and 2 and a false
            // flag (hash 0), 1 becomes 4 + 2 = 6, then 6 becomes 24 + 0 = 24.
            hash = (hash << 2 | hash >> 30) + SamplingFormat.GetHashCode();
            hash = (hash << 2 | hash >> 30) + FailSafeMicInput.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "User action = {0}, Sampling format = {1} FailSafeMicInput {2}", UserAction, SamplingFormat, FailSafeMicInput);
        }
        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Builds a new instance and lets the protected overload copy into it. Derived types can
        /// pass their own instance to that overload.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new MicrophoneCaptureSettings());
        }

        protected MicrophoneCaptureSettings DeepClone(MicrophoneCaptureSettings obj)
        {
            if (obj is null)
            {
                return null;
            }

            // All three values are copied by assignment, since there are no nested objects to
            // clone.
            obj.UserAction = UserAction;
            obj.SamplingFormat = SamplingFormat;
            obj.FailSafeMicInput = FailSafeMicInput;

            return obj;
        }
        #endregion
    }
}
