using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Represents the settings for a NetReceiver SRT module.
    /// Implements the <seealso cref="NetReceiverSettingsBase" />
    /// </summary>
    /// <seealso cref="System.IEquatable{T}" />
    /// <seealso cref="NetReceiverSettingsBase" />
    [Serializable]
    [DataContract]
    [Api(Description = "The settings for the NetReceiver SRT module.")]
    public class NetReceiverSettingsSRT : NetReceiverSettingsBase,
        IEquatable<NetReceiverSettingsSRT>, IDeepCloneable, IStreamIdentity
    {
        /// <summary>
        /// A value indicating whether this instance requires credentials.
        /// Defaults to false.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(AreCredentialsRequired),
            IsRequired = false,
            Description = "Value indicating whether or not the stream requires authentication."
        )]
        public bool AreCredentialsRequired { get; set; } = false;

        /// <summary>
        /// The SRT mode.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [ApiMember(Name = nameof(Mode),
            Description = "The SRT mode to use.")]
        [ApiAllowableValues(nameof(Mode), typeof(SrtConnectionMode))]
        public SrtConnectionMode Mode { get; set; }

        /// <summary>
        /// Unicast address, as string. Depending on the mode, this can either be the remote encoder address or the address of network interface on which to listen for connections.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UnicastAddress),
        Description = "The Unicast address (IPv4, IPv6, or DNS hostname). Unicast is the only supported routing scheme. The valid range excludes the multicast address range. Depending on the mode, this can either be the remote encoder address or the address of the decoder device. If unspecified (null) or '0.0.0.0' the decoder's first IPv4 address is used. If set to '::' the decoder's first IPv6 address is used.")]
        public string UnicastAddress { get; set; }

        /// <summary>
        /// Port number (may differ from stream port)
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BasePort),
        Description = "The base port value. Valid range is [1..65535].")]
        public ushort BasePort { get; set; }

        /// <summary>
        /// The legacy field, before the encryption support was added.
        /// </summary>
        [Obsolete("Retrocompatibility")]
        [ApiMember(Name = "Passphrase",
        Description = "The passphrase used to generate the encryption/decryption key.")]
        public string Passphrase { get; } = string.Empty;

        /// <summary>
        /// The SRT end-to-end latency in milliseconds. The latency is set to 40. Must be >= 20.
        /// SRT_SENDERLATENCY and SRT_RECVERLATENCY is then modified until the maximum between them is the configured latency value.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Latency),
        Description = "The latency in milliseconds. The latency is set to 40. Must be >= 20.")]
        public int Latency { get; set; } = 40;

        /// <summary>
        /// Gets the encryption AES key length. If not set, encryption is disabled.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EncryptionKeyLength),
        Description = "The encryption key length to use.")]
        public uint EncryptionKeyLength { get; set; }

        #region IStreamIdentity

        /// <summary>
        /// Gets the URI address.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri => new UriBuilder(Protocol.ToScheme(), Host, BasePort).Uri;

        /// <summary>
        /// Gets the pretty URI.
        /// </summary>
        /// <value>
        /// The pretty URI.
        /// </value>
        public Uri PrettyUri => new UriBuilder(Uri)
            {
            Host = Host == IPv4Any || Host == IPv6Any ? "localhost" : Host
            }.Uri;

        /// <summary>Gets the host name or IP address used to receive the stream.</summary>
        public string Host => UnicastAddress ?? IPv4Any;

        #endregion

        #region Equatable

        /// <summary>
        /// Performs an equality comparison on two <see cref="NetReceiverSettingsSRT" /> objects.
        /// </summary>
        /// <param name="left">A first object to be compared.</param>
        /// <param name="right">The second object to be compared.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator ==(NetReceiverSettingsSRT left, NetReceiverSettingsSRT right)
        {
            // The same reference, including both operands being null, counts as equal without
            // calling Equals.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // A null left operand gives false here, because by this point the right operand is
            // non-null. A null right operand reaches Equals, which rejects it.
            return left?.Equals(right) ?? false;
        }

        /// <summary>
        /// Performs an inequality comparison on two <see cref="NetReceiverSettingsSRT" /> objects.
        /// </summary>
        /// <param name="left">A first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator !=(NetReceiverSettingsSRT left, NetReceiverSettingsSRT right)
            => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as NetReceiverSettingsSRT);

        /// <summary>
        /// Determines whether the specified <see cref="NetReceiverSettingsSRT" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="NetReceiverSettingsSRT" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="NetReceiverSettingsSRT" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(NetReceiverSettingsSRT other)
        {
            // If this is null, then obj is not set to the instance of this class
            if (other == null)
                return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
                return true;

            // If run-time types are not exactly the same then return false. 
            if (GetType() != other.GetType())
                return false;

            // AreCredentialsRequired is not compared, and Passphrase is always empty in this
            // class, so settings that differ only in those two are equal. UnicastAddress is
            // compared as stored, not through Host. A null address and an explicit IPv4Any string
            // are therefore unequal, even though both give the same Host.
            return base.Equals(other)
                && Mode == other.Mode
                && UnicastAddress == other.UnicastAddress
                && BasePort == other.BasePort
                && Latency == other.Latency
                && EncryptionKeyLength == other.EncryptionKeyLength;
        }

        /// <summary>
        /// Hashes the current instance.
        /// </summary>
        /// <returns>Hash of instance.</returns>
        public override int GetHashCode()
        {
            // Seeded with the base hash so that base fields count. It then adds the same fields
            // Equals compares, so instances that are equal here also hash alike as far as these
            // fields go.
            HashCodeBuilder hash = new HashCodeBuilder(base.GetHashCode());
            hash.Add(Mode);
            hash.Add(UnicastAddress);
            hash.Add(BasePort);
            hash.Add(Latency);
            hash.Add(EncryptionKeyLength);

            // The builder becomes an int through its conversion operator.
            return hash;
        }

        #endregion

        #region ToString

        /// <summary>
        /// To the detailed string.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Unlike Equals, this text includes AreCredentialsRequired. UnicastAddress is printed
            // as stored, so a null address prints empty rather than as the Host default.
            // Passphrase is left out.
            return base.ToString() +
                $", Mode = {Mode}" +
                $", UnicastAddress = {UnicastAddress}" +
                $", BasePort = {BasePort}" +
                $", Latency = {Latency}" +
                $", AreCredentialsRequired = {AreCredentialsRequired}" +
                $", EncryptionKeyLength = {EncryptionKeyLength}";
        }

        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Deeps the clone the object to create an exact copy of the object. Derived classes should
        /// override this method to handle their object deep cloning.
        /// </summary>
        /// <returns>
        /// Returns an exact copy of the object.
        /// </returns>
        public override object DeepClone()
        {
            // The fresh instance starts with Latency 40 and AreCredentialsRequired false. The
            // typed overload then overwrites every settable field.
            return DeepClone(new NetReceiverSettingsSRT());
        }

        /// <summary>
        /// Deeps the clone the specified object.
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <returns>
        /// Returns an exact deep copy of the object. Derived classes should implement this to clone themselves.
        /// </returns>
        protected NetReceiverSettingsSRT DeepClone(NetReceiverSettingsSRT obj)
        {
            // This goes through operator ==. For a non-null obj that calls obj.Equals(null), which
            // returns false without recursing further.
            if (obj == null)
                return null;

            // Call the base
            base.DeepClone(obj);

            // Base fields are copied first by base.DeepClone.
            obj.Mode = Mode;
            // UnicastAddress is an immutable string, and BasePort, Latency, EncryptionKeyLength
            // and AreCredentialsRequired are value types, so plain assignment leaves nothing
            // shared that can be changed through the other object.
            obj.UnicastAddress = UnicastAddress;
            obj.BasePort = BasePort;
            obj.Latency = Latency;
            obj.EncryptionKeyLength = EncryptionKeyLength;
            // Copied even though Equals ignores it, so the clone also matches the source in
            // ToString output.
            obj.AreCredentialsRequired = AreCredentialsRequired;
            return obj;
        }

        #endregion
    }
}
