namespace SV2.Types
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines a stream information container.
    /// </summary>
    [Serializable]
    [DataContract]
    public class StreamInformation
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the streamer module identifier.
        /// </summary>
        [DataMember]
        public Guid StreamerModuleID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the stream is processing.
        /// </summary>
        [DataMember]
        public bool IsProcessing { get; set; }

        /// <summary>
        /// Gets or sets the stream address.
        /// </summary>
        [DataMember]
        public string StreamAddress { get; set; }

        /// <summary>
        /// Gets or sets the streaming protocol.
        /// </summary>
        [DataMember]
        public StreamingProtocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets the session description protocol.
        /// </summary>
        [DataMember]
        public string SessionDescriptionProtocol { get; set; }

        /// <summary>
        /// Gets or sets the friendly name.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the frame size.
        /// </summary>
        [DataMember]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Gets or sets the frame rate.
        /// </summary>
        [DataMember]
        public FrameRate FrameRate { get; set; }

        /// <summary>
        /// Gets or sets the pixel format.
        /// </summary>
        [DataMember]
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether audio is present.
        /// </summary>
        [DataMember]
        public bool IsAudioPresent { get; set; }

        /// <summary>
        /// Gets or sets the AAC profile.
        /// </summary>
        [DataMember]
        public AACProfile AACProfile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether credentials are set.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool AreCredentialsSet { get; set; }
        #endregion

        /// <summary>
        /// Used to determine whether or not the stream has an unknown address - e.g. a stream that is ONVIF but is unicast so URI location needs
        /// to be queried from the Camera.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsStreamSourceAddressUnavailable { get; set; } = false;

        #region Instance Methods

        #region Overloaded operators == and !=

        /// <summary>
        /// Both-null and same-instance cases end here by reference. Equals is reached only with two
        /// non-null operands.
        /// </summary>
        public static bool operator ==(StreamInformation left, StreamInformation right)
        {
            // Check to see if left is null, then check if both sides are
            // null using ReferenceEquals, and then if one but not both are null.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            else if (left is null || right is null)
            {
                return false;
            }

            // Call Equals() method.
            return left.Equals(right);
        }

        public static bool operator !=(StreamInformation left, StreamInformation right)
        {
            return !(left == right);
        }
        #endregion

        #region Operator: StreamInformation Equals Object Method

        /// <summary>
        /// An argument that is not a StreamInformation becomes null through the as-cast and
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as StreamInformation);
        }
        #endregion

        #region Operator: StreamInformation Equals Object Type Method

        /// <summary>
        /// Always compares the identifier, processing state, name, protocol and the
        /// address-unavailable flag. Stream details count only while processing, and the AAC
        /// profile only when audio is present. For example, two idle streams with different
        /// addresses compare equal.
        /// </summary>
        public bool Equals(StreamInformation other)
        {
            // Check for null value passed.
            if (other == null)
            {
                return false;
            }

            // Check to see if the types and reference are equal.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Check to see if any part of this object type is not equal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Mark Test
            var expression = this.StreamerModuleID == other.StreamerModuleID && this.IsProcessing == other.IsProcessing && this.FriendlyName == other.FriendlyName && this.Protocol == other.Protocol && this.IsStreamSourceAddressUnavailable == other.IsStreamSourceAddressUnavailable;

            // IsProcessing already matched on both sides, so testing this side alone is enough.
            // The same holds for IsAudioPresent below.
            if (expression && this.IsProcessing)
            {
                expression = this.StreamAddress == other.StreamAddress && this.SessionDescriptionProtocol == other.SessionDescriptionProtocol && this.FrameSize == other.FrameSize && this.FrameRate == other.FrameRate && this.PixelFormat == other.PixelFormat && this.IsAudioPresent == other.IsAudioPresent && this.AreCredentialsSet == other.AreCredentialsSet;

                if (expression && this.IsAudioPresent)
                {
                    expression = this.AACProfile == other.AACProfile;
                }
            }

            return expression;
        }
        #endregion

        /// <summary>
        /// Hashes exactly the fields Equals looks at, under the same IsProcessing and
        /// IsAudioPresent conditions. Hashing a field that Equals ignores would give equal objects
        /// different hashes.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = 2;

            int hashCode = this.StreamerModuleID.GetHashCode();

            // rotate hash left by factor bits and add the next value
            var hash1 = ((hashCode << factor) | (hashCode >> (32 - factor))) + (this.IsProcessing.GetHashCode());

            var hash2 = ((hash1 << factor) | (hash1 >> (32 - factor))) + (this.FriendlyName?.GetHashCode() ?? 0);

            var hash3 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (this.Protocol.GetHashCode());

            var hash4 = ((hash3 << factor) | (hash3 >> (32 - factor))) + (this.IsStreamSourceAddressUnavailable.GetHashCode());

            if (this.IsProcessing)
            {
                var hash5 = ((hash4 << factor) | (hash4 >> (32 - factor))) + (this.StreamAddress?.GetHashCode() ?? 0);

                var hash6 = ((hash5 << factor) | (hash5 >> (32 - factor))) + (this.SessionDescriptionProtocol?.GetHashCode() ?? 0);

                var hash7 = ((hash6 << factor) | (hash6 >> (32 - factor))) + (this.FrameSize?.GetHashCode() ?? 0);

                var hash8 = ((hash7 << factor) | (hash7 >> (32 - factor))) + (this.FrameRate?.GetHashCode() ?? 0);

                var hash9 = ((hash8 << factor) | (hash8 >> (32 - factor))) + (this.PixelFormat.GetHashCode());

                var hash10 = ((hash9 << factor) | (hash9 >> (32 - factor))) + (this.IsAudioPresent.GetHashCode());

                var hash11 = ((hash10 << factor) | (hash10 >> (32 - factor))) + (this.AreCredentialsSet.GetHashCode());

                if (this.IsAudioPresent)
                {
                    var hash12 = ((hash11 << factor) | (hash11 >> (32 - factor))) + (this.AACProfile.GetHashCode());
                    return hash12;
                }

                return hash11;
            }

            return hash4;
        }
        #endregion

        #region Cloneable interface methods

        /// <summary>
        /// A derived type that does not override this gets a base StreamInformation copy.
        /// </summary>
        public virtual object DeepClone() => this.DeepClone(new StreamInformation());

        /// <summary>
        /// Strings are shared, since they are immutable. FrameSize and FrameRate go through their
        /// own DeepClone and stay null when null. Every field is copied, including those Equals
        /// ignores while the stream is idle.
        /// </summary>
        public StreamInformation DeepClone(StreamInformation obj)
        {
            obj.StreamerModuleID = this.StreamerModuleID;
            obj.IsProcessing = this.IsProcessing;
            obj.StreamAddress = this.StreamAddress;
            obj.Protocol = this.Protocol;
            obj.SessionDescriptionProtocol = this.SessionDescriptionProtocol;
            obj.FriendlyName = this.FriendlyName;

            obj.FrameSize = this.FrameSize?.DeepClone() as Size;
            obj.FrameRate = this.FrameRate?.DeepClone() as FrameRate;

            obj.PixelFormat = this.PixelFormat;
            obj.IsAudioPresent = this.IsAudioPresent;
            obj.AACProfile = this.AACProfile;
            obj.AreCredentialsSet = this.AreCredentialsSet;
            obj.IsStreamSourceAddressUnavailable = this.IsStreamSourceAddressUnavailable;

            return obj;
        }
        #endregion
    }
}
