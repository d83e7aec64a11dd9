using ServiceStack;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Utilities;
using System;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The settings for the NetReceiver SRT module.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The settings for the NetReceiver SRT module.")]
    public class NetReceiverSettingsSRT : NetReceiverSettingsBase, IEquatable<NetReceiverSettingsSRT>, IDeepCloneable, IStreamIdentity
    {
        /// <summary>
        /// The SRT mode to use.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [ApiMember(Name = "Mode", Description = "The SRT mode to use.")]
        [ApiAllowableValues("Mode", typeof(SrtConnectionMode))]
        public SrtConnectionMode Mode { get; set; }

        /// <summary>
        /// The Unicast address (IPv4, IPv6, or DNS hostname). Unicast is the only supported routing
        /// scheme. The valid range excludes the multicast address range. Depending on the mode,
        /// this can either be the remote encoder address or the address of the decoder device.
        /// If unspecified (null) or '0.0.0.0' the decoder's first IPv4 address is used.
        /// If set to '::' the decoder's first IPv6 address is used.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UnicastAddress", Description = "The Unicast address (IPv4, IPv6, or DNS hostname). Unicast is the only supported routing scheme. The valid range excludes the multicast address range. Depending on the mode, this can either be the remote encoder address or the address of the decoder device. If unspecified (null) or '0.0.0.0' the decoder's first IPv4 address is used. If set to '::' the decoder's first IPv6 address is used.")]
        public string UnicastAddress { get; set; }

        /// <summary>
        /// The base port value. Valid range is [1..65535].
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BasePort", Description = "The base port value. Valid range is [1..65535].")]
        public ushort BasePort { get; set; }

        /// <summary>
        /// The passphrase used to generate the encryption/decryption key.
        /// </summary>
        [Obsolete("Retrocompatibility")]
        [ApiMember(Name = "Passphrase", Description = "The passphrase used to generate the encryption/decryption key.")]
        public string Passphrase { get; } = string.Empty;

        /// <summary>
        /// The latency in milliseconds.
        /// The latency is set to 40. Must be >= 20.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Latency", Description = "The latency in milliseconds. The latency is set to 40. Must be >= 20.")]
        public int Latency { get; set; } = 40;

        /// <summary>
        /// Value indicating whether or not the stream requires authentication.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AreCredentialsRequired", IsRequired = false, Description = "Value indicating whether or not the stream requires authentication.")]
        public bool AreCredentialsRequired { get; set; }

        /// <summary>
        /// The encryption key length to use.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EncryptionKeyLength", Description = "The encryption key length to use.")]
        public uint EncryptionKeyLength { get; set; }

        /// <summary>
        /// Full SRT based URI (including host).
        /// </summary>
        public Uri Uri => new UriBuilder(Protocol.ToScheme(), Host, BasePort).Uri;

        /// <summary>
        /// When a "any" address is used for the host (ex. ::, 0.0.0.0), then we return localhost in the PrettyUri instead. 
        /// </summary>
        public Uri PrettyUri
        {
            get
            {
                // if we are "any" address, then we use localhost
                UriBuilder uri = new(Uri);
                // The "any" addresses map to localhost only in this display URI; Uri keeps the raw
                // host so that binding still uses the wildcard address.
                uri.Host = Host == IPv4Any || Host == IPv6Any ? "localhost" : Host;
                return uri.Uri;
            }
        }
        /// <summary>
        /// The host part that should be used when parsing the base address in the Decoder web URI builders. Can mean a unicast or multicast
        /// address (or even local addresses). Defaults to 0.0.0.0 if not set.
        /// </summary>
        public string Host => UnicastAddress ?? IPv4Any;

        #region IEquatable

        /// <summary>
        /// Equalses the specified left.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(NetReceiverSettingsSRT left, NetReceiverSettingsSRT right)
        {
            // ReferenceEquals covers two nulls; a null left side with a non-null right side falls
            // through to false.
            return ReferenceEquals(left, right) || (left?.Equals(right) ?? false);
        }

        /// <summary>
        /// Not equalses the specified left.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator !=(NetReceiverSettingsSRT left, NetReceiverSettingsSRT right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as NetReceiverSettingsSRT);
        }

        /// <summary>
        /// Determines whether the specified <see cref="NetReceiverSettingsSRT"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="NetReceiverSettingsSRT"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="NetReceiverSettingsSRT"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(NetReceiverSettingsSRT other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Passphrase and AreCredentialsRequired are left out, so two settings that differ only
            // in those still compare equal and hash alike.
            return base.Equals(other) &&
                Mode.Equals(other.Mode) &&
                string.Equals(UnicastAddress, other.UnicastAddress) &&
                BasePort.Equals(other.BasePort) &&
                Latency.Equals(other.Latency) &&
                EncryptionKeyLength.Equals(other.EncryptionKeyLength);
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Seeding with the base hash keeps GetHashCode in step with Equals, which also checks
            // base.Equals first.
            HashCodeBuilder hashCodeBuilder = new(base.GetHashCode());
            hashCodeBuilder.Add(Mode);
            hashCodeBuilder.Add(UnicastAddress);
            hashCodeBuilder.Add(BasePort);
            hashCodeBuilder.Add(Latency);
            hashCodeBuilder.Add(EncryptionKeyLength);
            // Only the fields that Equals compares are added, so equal instances always get the
            // same hash.
            return hashCodeBuilder;
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() +
                $", Mode = {Mode}, UnicastAddress = {UnicastAddress}, BasePort = {BasePort}, Latency = {Latency}" +
                $", AreCredentialsRequired = {AreCredentialsRequired}, EncryptionKeyLength = {EncryptionKeyLength}";
        }

        #region IDeepCloneable
        /// <summary>
        /// Gets a deep clone (may require implicit cast) of the current object, optimized for this class version.
        /// </summary>
        public override object DeepClone()
        {
            // A fresh instance is passed to the protected overload so the base fields and this
            // class's fields land on the same object.
            return DeepClone(new NetReceiverSettingsSRT());
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected NetReceiverSettingsSRT DeepClone(NetReceiverSettingsSRT obj)
        {
            if (obj is null)
            {
                return null;
            }

            // Base fields are copied first, then the SRT fields. Passphrase is get-only, so the
            // clone keeps its own initial empty value.
            base.DeepClone(obj);

            obj.Mode = Mode;
            obj.UnicastAddress = UnicastAddress;
            obj.BasePort = BasePort;
            obj.Latency = Latency;
            obj.EncryptionKeyLength = EncryptionKeyLength;
            // AreCredentialsRequired is copied even though Equals ignores it, so a clone matches
            // the source on every settable field.
            obj.AreCredentialsRequired = AreCredentialsRequired;

            return obj;
        }
        #endregion
    }
}
