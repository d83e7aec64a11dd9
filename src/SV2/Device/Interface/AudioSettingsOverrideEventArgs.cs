using SV2.Types;
using System;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Encoders can override audio information in the system.  This may be useful in the future when many audio interface modules are connected
    /// to the same sytem instead of an encoder. 
    /// </summary>
    public class AudioSettingsOverrideEventArgs : EventArgs
    {
        public AudioSettingsOverrideEventArgs(EncoderInformation encoderInfo)
        {
            // The value is stored as given and cannot be changed afterward.
            this.EncoderInfo = encoderInfo;
        }

        /// <summary>
        /// Information about the encoder and its hardware identity signature.
        /// </summary>
        public EncoderInformation EncoderInfo { get; private set; }
    }
}
