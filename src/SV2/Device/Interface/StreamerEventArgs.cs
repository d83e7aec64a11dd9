/*
 * Event data describing a streamer module. Besides the ID, which goes to ModuleEventArgs, it
 * carries an active flag, the server URL, protocol and session description text. It also holds the
 * friendly name, frame size, frame rate and pixel format, plus audio presence and AAC profile,
 * whether stream credentials exist, and an unavailable-source-address flag.
 */
namespace SV2.Device.Interface
{
    using System;
    using SV2.Types;

    public class StreamerEventArgs : ModuleEventArgs
    {
        /// <summary>
        /// isStreamSourceAddressUnavailable defaults to false, so callers may omit it. The
        /// audioProfile argument is stored in the AACProfile property.
        /// </summary>
        public StreamerEventArgs(Guid moduleID, bool isActive, string serverURL, StreamingProtocol protocol, string sessionDescriptionProtocol, string friendlyName, Size frameSize, FrameRate frameRate, PixelFormat pixelFormat, bool isAudioPresent, AACProfile audioProfile, bool streamCredentialsExist, bool isStreamSourceAddressUnavailable = false)
            : base(moduleID)
        {
            this.IsActive = isActive;
            this.ServerURL = serverURL;
            this.Protocol = protocol;
            this.SessionDescriptionProtocol = sessionDescriptionProtocol;
            this.FriendlyName = friendlyName;
            this.FrameSize = frameSize;
            this.FrameRate = frameRate;
            this.PixelFormat = pixelFormat;
            this.IsAudioPresent = isAudioPresent;
            this.AACProfile = audioProfile;
            this.StreamCredentialsExist = streamCredentialsExist;
            this.IsStreamSourceAddressUnavailable = isStreamSourceAddressUnavailable;
        }

        public bool IsActive { get; set; }

        /// <summary>
        /// ServerURL is the only value fixed after construction; event handlers can overwrite every
        /// other property.
        /// </summary>
        public string ServerURL { get; private set; }

        public StreamingProtocol Protocol { get; set; }

        public string SessionDescriptionProtocol { get; set; }

        public string FriendlyName { get; set; }

        public Size FrameSize { get; set; }

        public FrameRate FrameRate { get; set; }

        public PixelFormat PixelFormat { get; set; }

        public bool IsAudioPresent { get; set; }

        public AACProfile AACProfile { get; set; }

        public bool StreamCredentialsExist { get; set; }

        public bool IsStreamSourceAddressUnavailable { get; set; }
    }
}
