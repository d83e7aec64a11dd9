/*
 * Represents a pipeline module that holds settings applied globally on the device instead of
 * processing media, so it refuses every connection. Its nested settings type carries two on-screen
 * display flags, a compositing background color and an optional failsafe stream. Settings compare
 * by value, with the failsafe compared only by its Uri, and the hash uses the same four values so
 * equal settings hash alike. Cloning copies the flags and clones the color and failsafe.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.Text;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// A PipelineSettings Pipeline module. This is a modude used to put global Pipeline settings.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "A PipelineSettings Pipeline module. This is a modude used to put global Pipeline settings.")]
    public class PipelineSettings : ModuleBase<PipelineSettings.DecoderGlobalSettings>
    {
        #region Constructors

        public PipelineSettings()
        {
        }

        #endregion

        #region MulticastSourceBase Overrides

        /// <summary>
        /// Returns false whatever endpoint or module type is passed, so nothing can be linked to or
        /// from this module.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // module with no input or output receive can not connect
            return false;
        }

        #endregion

        #region IModule Support

        /// <summary>
        /// Passes a fresh PipelineSettings instance to the inherited DeepClone overload as the
        /// target of the clone.
        /// </summary>
        public override object DeepClone() => DeepClone(new PipelineSettings());


        #endregion
        [DataContract]
        [Api(Description = "The PipelineSettings global module settings. These settings are for all modules and will be applied globally on the device.")]
        public class DecoderGlobalSettings : IEquatable<DecoderGlobalSettings>, IDeepCloneable
        {
            #region Constructors

            public DecoderGlobalSettings()
            {
            }

            #endregion

            #region Equality Members
            /// <summary>
            /// When left is null the result is true only if right is also null; otherwise Equals
            /// decides, so null == null is true and null == settings is false.
            /// </summary>
            public static bool operator ==(DecoderGlobalSettings left, DecoderGlobalSettings right) => left?.Equals(right) ?? ReferenceEquals(right, null);

            public static bool operator !=(DecoderGlobalSettings left, DecoderGlobalSettings right) => !(left == right);

            public override bool Equals(object obj) => Equals(obj as DecoderGlobalSettings);

            /// <summary>
            /// A null argument is never equal, and the same instance always is; other cases fall
            /// through to the field comparison.
            /// </summary>
            public bool Equals(DecoderGlobalSettings other)
            {
                if (ReferenceEquals(other, null))
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // Failsafe streams count as equal when their Uri values match, so two different
                // stream objects with the same Uri are equal, and a null Failsafe matches a
                // Failsafe whose Uri is null.
                return (DisplayMediaNamesOnScreen == other.DisplayMediaNamesOnScreen &&
                        DisplayAudioIconOnScreen == other.DisplayAudioIconOnScreen &&
                        BackgroundColor == other.BackgroundColor &&
                        Failsafe?.Uri == other.Failsafe?.Uri);
            }

            public override int GetHashCode()
            {
                // Hashes exactly the values Equals compares, including the failsafe Uri rather
                // than the stream object, so settings that are equal get the same hash.
                var hash = new HashCodeBuilder(0);
                hash.Add(DisplayMediaNamesOnScreen);
                hash.Add(DisplayAudioIconOnScreen);
                hash.Add(BackgroundColor);
                hash.Add(Failsafe?.Uri);
                return hash;
            }


            #endregion

            #region IDeepCloneable Support

            public object DeepClone() {
                if (this == null)
                {
                    return (object) null;
                }
                // The booleans copy by value, while the color and failsafe go through
                // DeepCloneInferred instead of being assigned directly.
                return new DecoderGlobalSettings {
                    DisplayMediaNamesOnScreen = this.DisplayMediaNamesOnScreen,
                    DisplayAudioIconOnScreen = this.DisplayAudioIconOnScreen,
                    BackgroundColor = this.BackgroundColor.DeepCloneInferred(),
                    Failsafe = this.Failsafe.DeepCloneInferred()
                };
            }
 
            #endregion
            #region Properties

            [DataMember]
            [ApiMember(Name = "DisplayMediaNamesOnScreen", Description = "Boolean value indicating whether or not to show the media name on the screen. Default is false.")]
            public bool DisplayMediaNamesOnScreen { get; set; }

            [DataMember]
            [ApiMember(Name = "DisplayAudioIconOnScreen", Description = "Boolean value indicating whether or not to show the audio icon state on the screen. Default is false.")]
            public bool DisplayAudioIconOnScreen { get; set; }

            [DataMember]
            [ApiMember(Name = "BackgroundColor", Description = "The background color of the compositing surface. Default is black.")]
            public ArgbPixel BackgroundColor { get; set; } = new(){ Red = 0, Green = 0, Blue = 0, Alpha = 255 };


            /// <summary>
            /// Null by default; Equals and GetHashCode read its Uri through null-conditional
            /// access, so a missing failsafe does not throw there.
            /// </summary>
            [DataMember]
            [ApiMember(Name = "Failsafe", Description = "The failsafe stream if enabled by the user.")]
            public IStreamContent Failsafe {
                get;
                set;
            } = null;

            #endregion
        }
    }
}
