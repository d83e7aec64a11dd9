/*
 * Settings for a LocalVideoOut: how the video mode and the pixel format are chosen, and the mode
 * to force. Equality, hashing and deep copy all cover the same three properties. A clone therefore
 * compares equal to its source whenever VideoOutMode's own Equals compares by value.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The settings of the LocalVideoOut Pipeline module: the video mode and pixel format the
    /// output is forced to when the operations say so.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The settings of the LocalVideoOut Pipeline module.")]
    public class LocalVideoOutSettings : IEquatable<LocalVideoOutSettings>, IDeepCloneable
    {
        [DataMember]
        public VideoOutModeOperation ModeOperation { get; set; }

        [DataMember]
        public PixelFormatModeOperation PixelFormatModeOperation { get; set; }

        [DataMember]
        public VideoOutMode ForcedVideoOutMode { get; set; }

        public bool Equals(LocalVideoOutSettings other)
        {
            // The static object.Equals copes with a null ForcedVideoOutMode on either side and
            // otherwise uses VideoOutMode's Equals.
            return other is not null && ModeOperation == other.ModeOperation && PixelFormatModeOperation == other.PixelFormatModeOperation
                && Equals(ForcedVideoOutMode, other.ForcedVideoOutMode);
        }

        public override bool Equals(object obj) => Equals(obj as LocalVideoOutSettings);

        /// <summary>
        /// Uses the same three members as Equals, so equal settings hash alike as long as
        /// VideoOutMode's hash agrees with its Equals.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(ModeOperation, PixelFormatModeOperation, ForcedVideoOutMode);

        public override string ToString() => $"Mode operation = {ModeOperation}, Pixel format mode operation = {PixelFormatModeOperation}, Forced video out mode = {ForcedVideoOutMode}";

        /// <summary>
        /// ForcedVideoOutMode is cloned, not shared, so changing the copy's mode leaves the
        /// original alone. A null mode stays null, and a clone that is not a VideoOutMode becomes
        /// null through the as cast.
        /// </summary>
        public object DeepClone() => new LocalVideoOutSettings
        {
            ModeOperation = ModeOperation,
            PixelFormatModeOperation = PixelFormatModeOperation,
            ForcedVideoOutMode = ForcedVideoOutMode?.DeepClone() as VideoOutMode,
        };
    }
}
