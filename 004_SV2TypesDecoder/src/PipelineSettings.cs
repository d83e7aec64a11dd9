using ServiceStack;
using SV2.Types.Extensions;
using SV2.Types.Utilities;
using System;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// A PipelineSettings Pipeline module.
    /// This is a modude used to put global Pipeline settings.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "A PipelineSettings Pipeline module. This is a modude used to put global Pipeline settings.")]
    public class PipelineSettings : ModuleBase<PipelineSettings.DecoderGlobalSettings>
    {
        /// <inheritdoc/>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // This module cannot connect to anything.
            return false;
        }

        #region IDeepCloneable
        /// <inheritdoc/>
        public override object DeepClone()
        {
            // DeepClone(PipelineSettings) is inherited from ModuleBase. Its copying of the
            // settings is not shown here.
            return DeepClone(new PipelineSettings());
        }
        #endregion

        /// <summary>
        /// The PipelineSettings global module settings.
        /// These settings are for all modules and will be applied globally on the device.
        /// </summary>
        [DataContract]
        [Api(Description = "The PipelineSettings global module settings. These settings are for all modules and will be applied globally on the device.")]
        public class DecoderGlobalSettings : IEquatable<DecoderGlobalSettings>, IDeepCloneable
        {
            #region IEquatable
            /// <summary>
            /// The failsafe stream if enabled by the user.
            /// </summary>
            [DataMember]
            [ApiMember(Name = "Failsafe", Description = "The failsafe stream if enabled by the user.")]
            public IStreamContent Failsafe { get; set; }

            /// <summary>
            /// The background color of the compositing surface.
            /// Default is black.
            /// </summary>
            [DataMember]
            [ApiMember(Name = "BackgroundColor", Description = "The background color of the compositing surface. Default is black.")]
            public ArgbPixel BackgroundColor { get; set; } = new ArgbPixel
            {
                Red = 0,
                Green = 0,
                Blue = 0,
                Alpha = 255
            };

            /// <summary>
            /// Boolean value indicating whether or not to show the media name on the screen.
            /// Default is false.
            /// </summary>
            [DataMember]
            [ApiMember(Name = "DisplayMediaNamesOnScreen", Description = "Boolean value indicating whether or not to show the media name on the screen. Default is false.")]
            public bool DisplayMediaNamesOnScreen { get; set; }

            /// <summary>
            /// Boolean value indicating whether or not to show the audio icon state on the screen.
            /// Default is false.
            /// </summary>
            [DataMember]
            [ApiMember(Name = "DisplayAudioIconOnScreen", Description = "Boolean value indicating whether or not to show the audio icon state on the screen. Default is false.")]
            public bool DisplayAudioIconOnScreen { get; set; }

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="left">The left.</param>
            /// <param name="right">The right.</param>
            /// <returns></returns>
            public static bool operator ==(DecoderGlobalSettings left, DecoderGlobalSettings right)
            {
                // If left is null, the result is true only when right is also null. Otherwise
                // Equals handles a null right side.
                return left?.Equals(right) ?? right is null;
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="left">The left.</param>
            /// <param name="right">The right.</param>
            /// <returns>Not of ==.</returns>
            public static bool operator !=(DecoderGlobalSettings left, DecoderGlobalSettings right)
            {
                return !(left == right);
            }

            /// <inheritdoc/>
            public override bool Equals(object obj)
            {
                return Equals(obj as DecoderGlobalSettings);
            }

            /// <summary>
            /// Determines whether the specified <see cref="DecoderGlobalSettings"/> is equal to this instance.
            /// </summary>
            /// <param name="other">The <see cref="DecoderGlobalSettings"/> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="DecoderGlobalSettings"/> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public bool Equals(DecoderGlobalSettings other)
            {
                if (other is null)
                    return false;

                if (ReferenceEquals(this, other))
                    return true;

                return
                    DisplayMediaNamesOnScreen == other.DisplayMediaNamesOnScreen &&
                    DisplayAudioIconOnScreen == other.DisplayAudioIconOnScreen &&
                    BackgroundColor == other.BackgroundColor &&
                    string.Equals(Failsafe?.Uri, other.Failsafe?.Uri);
            }

            /// <inheritdoc/>
            public override int GetHashCode()
            {
                HashCodeBuilder builder = new(0);
                builder.Add(DisplayMediaNamesOnScreen);
                builder.Add(DisplayAudioIconOnScreen);
                builder.Add(BackgroundColor);
                // Only the Failsafe Uri is hashed, matching what Equals compares. Keep
                // these two in step if either one changes.
                builder.Add(Failsafe?.Uri);
                return builder;
            }
            #endregion

            #region IDeepCloneable
            /// <inheritdoc/>
            public object DeepClone()
            {
                // this is never null inside an instance method, so this branch is never taken.
                if (this is null)
                {
                    return null;
                }

                DecoderGlobalSettings obj = new DecoderGlobalSettings();

                obj.DisplayMediaNamesOnScreen = DisplayMediaNamesOnScreen;
                obj.DisplayAudioIconOnScreen = DisplayAudioIconOnScreen;
                // Each reference-type setting is cloned so the copy shares no mutable state with
                // the source.
                obj.BackgroundColor = BackgroundColor.DeepCloneInferred();
                obj.Failsafe = Failsafe.DeepCloneInferred();

                return obj;
            }
            #endregion
        }
    }
}
