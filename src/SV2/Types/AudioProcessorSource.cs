/*
 * Models the audio entry point of the processing chain. It has one upstream module In, taken from
 * an audio, analog audio or microphone capture, and one downstream module Out, which may only be
 * an AVProcessor. Equality, hashing and cloning defer to the base module, so In and Out never
 * affect whether two sources are equal.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AudioProcessorSource : ModuleBase<AudioProcessorSourceSettings>, IInModule, IOutModule
    {
        /// <summary>
        /// In and Out start null, and ToString prints None for each until a connection is made.
        /// </summary>
        public AudioProcessorSource()
        {
        }

        #region Properties

        [DataMember]
        public IModule In { get; set; }

        [DataMember]
        public IModule Out { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(AudioProcessorSource left, AudioProcessorSource right)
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
        public static bool operator !=(AudioProcessorSource left, AudioProcessorSource right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of ModuleBase<AudioProcessorSourceSettings>

        public override bool Equals(Object obj)
        {
            return Equals(obj as AudioProcessorSource);
        }

        public override bool Equals(IModule other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Checks the exact runtime type before casting, so the cast in the next step cannot
            // yield null.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return Equals(other as AudioProcessorSource);
        }
        public bool Equals(AudioProcessorSource other)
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

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() + 
                string.Format(CultureInfo.InvariantCulture, ", Input = {0}, Output = {1}", In?.ModuleID.ToString() ?? "None", Out?.ModuleID.ToString() ?? "None");
        }

        /// <summary>
        /// Passes a fresh instance to the inherited DeepClone overload; this class adds no copying
        /// of its own.
        /// </summary>
        public override object DeepClone()
        {
            return DeepClone(new AudioProcessorSource());
        }
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    return ((moduleType == typeof(AudioCapture)) || (moduleType == typeof(AnalogAudioCapture)) || (moduleType == typeof(MicrophoneCapture)));
                case ModuleEndpoint.Out:
                    // This is an exact type match, so a type derived from AVProcessor is refused
                    // as an output.
                    return  (moduleType == typeof(AVProcessor));
            }
            return false;
        }

        #endregion
    }
}
