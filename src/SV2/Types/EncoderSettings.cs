/*
 * Groups an encoder's configuration: which content types are encoded, plus nested video and audio
 * settings objects. Equality and hashing cover all three. DeepClone clones the nested objects
 * through their own DeepClone, so a copy can be changed without touching the original.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class EncoderSettings : IEquatable<EncoderSettings>, IDeepCloneable
    {
        /// <summary>
        /// Both nested objects are created here, so a new instance never starts with a null Video
        /// or Audio, although the setters allow null later.
        /// </summary>
        public EncoderSettings()
        {
            ContentTypesUsed = AVCombination.AudioAndVideo;
            Video = new EncoderVideoSettings();
            Audio = new EncoderAudioSettings();
        }

        #region Properties

        /// <summary>AV Content types included in the ABR profile</summary>
        [DataMember]
        public AVCombination ContentTypesUsed { get; set; }

        [DataMember]
        public EncoderVideoSettings Video { get; set; }

        [DataMember]
        public EncoderAudioSettings Audio { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(EncoderSettings left, EncoderSettings right)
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
        public static bool operator !=(EncoderSettings left, EncoderSettings right)
        {
            return !(left == right);
        }

        #endregion

        #region Equality overrides

        public override bool Equals(Object obj)
        {
            return Equals(obj as EncoderSettings);
        }

        public bool Equals(EncoderSettings other)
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

            // Audio is compared with the operator from EncoderAudioSettings, which compares values
            // and treats two nulls as equal.
            return ContentTypesUsed == other.ContentTypesUsed &&
                   Video == other.Video &&
                   Audio == other.Audio;
        }

        public override int GetHashCode()
        {
            int hashCode = ContentTypesUsed.GetHashCode();
            // If Video or Audio is null, the lifted addition yields null and the ?? resets the
            // hash to 0, which discards the earlier fields. Otherwise the same shift-and-add
            // mixing as in the nested types applies.
            hashCode = ((hashCode << 2 | hashCode >> 30) + Video?.GetHashCode()) ?? 0;
            hashCode = ((hashCode << 2 | hashCode >> 30) + Audio?.GetHashCode()) ?? 0;
            return hashCode;
        }

        public override string ToString()
        {
            // Prints missing! for a null nested object instead of throwing.
            return string.Format(CultureInfo.InvariantCulture, "Encoding {0}, Video settings: [{1}] Audio settings: [{2}]", ContentTypesUsed, Video?.ToString() ?? "missing!", Audio?.ToString() ?? "missing!");
        }
        #endregion

        #region IDeepCloneable Members

        public virtual Object DeepClone()
        {
            return DeepClone(new EncoderSettings());
        }
        protected EncoderSettings DeepClone(EncoderSettings obj)
        {
            if(obj == null)
            {
                return null;
            }
            obj.ContentTypesUsed = ContentTypesUsed;
            // The as cast yields null if a clone comes back as another type, and a null source
            // stays null.
            obj.Video = Video?.DeepClone() as EncoderVideoSettings;
            obj.Audio = Audio?.DeepClone() as EncoderAudioSettings;
            return obj;
        }

        #endregion
    }
}
