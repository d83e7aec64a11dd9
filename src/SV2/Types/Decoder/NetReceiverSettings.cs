/*
 * Defines the settings types for network stream receivers. An abstract base holds the routing
 * scheme, friendly name, expected bitrate and encoder address, and concrete MPEG-2 TS, RTP and
 * RTSP types add their own addressing fields. Each type implements value equality by chaining to
 * the base comparison and requiring identical runtime types, so settings for different protocols
 * never compare equal. Hash codes follow the same chain: a HashCodeBuilder is seeded with the base
 * hash before the derived fields are added. Deep cloning runs in two steps: the public override
 * allocates a fresh instance of its own type, and the protected overloads copy the base fields
 * first and then their own.
 */
namespace SV2.Types.Decoder
{
    using System;
    using System.Runtime.Serialization;
    using ServiceStack;
    using SV2.Types.Decoder.Extensions;
    using SV2.Types.Utilities;

    /// <summary>
    /// Base for all receiver settings. Protocol is derived from the runtime subtype, so any
    /// concrete subtype needs a branch in that getter, or reading Protocol throws.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The base settings of a NetReceiver Pipeline module.")]
    public abstract class NetReceiverSettingsBase : IEquatable<NetReceiverSettingsBase>, IDeepCloneable
    {
        /// <summary>
        /// Wildcard addresses. Host falls back to IPv4Any when Address is null, and PrettyUri
        /// replaces either wildcard with "localhost".
        /// </summary>
        public const string IPv4Any = "0.0.0.0";
        public const string IPv6Any = "::";

        /// <summary>
        /// Gets the protocol based on the configuration subtype.
        /// </summary>
        public StreamingProtocol Protocol
        {
            get
            {
                // Every branch that completes overwrites this initial value, and the final else
                // throws, so the initial value is never returned unchanged.
                StreamingProtocol protocol = StreamingProtocol.RTSP;

                // The type tests run in order and the first match wins, so a class deriving from
                // one of these subtypes would report its ancestor's protocol.
                if (this is NetReceiverSettingsMP2TS)
                {
                    protocol = StreamingProtocol.MPEG2TS;
                }
                else if (this is NetReceiverSettingsSRT)
                {
                    protocol = StreamingProtocol.SRT;
                }
                else if (this is NetReceiverSettingsRTSP)
                {
                    protocol = StreamingProtocol.RTSP;
                }
                else if (this is NetReceiverSettingsRTP)
                {
                    protocol = StreamingProtocol.RTP;
                }
                else
                {
                    // Any other subclass fails here, so members built on Protocol, such as Uri on
                    // the MP2TS and RTP settings, propagate this exception.
                    throw new NotImplementedException($"Support for {this.GetType()} settings isn't implemented!");
                }

                return protocol;
            }
        }

        /// <summary>
        /// Gets or sets an optional routing scheme.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RoutingScheme", Description = "The routing scheme of the stream. This scheme must be set accordingly with the used Protocol. The routing scheme can be omitted with an RTSP NetReceiver, and in this case, we try an automatic routing mode.")]
        public RoutingScheme? RoutingScheme { get; set; }

        /// <summary>
        /// Gets or sets an optional friendly name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FriendlyName", Description = "The friendly name of the stream.")]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets an optional expected maximum bitrate.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExpectedMaxBitRate", Description = "The expected maximum bitrate of the stream. It can be ommited when unknown (set to zero 0). This is only used to reduce memory consumption.")]
        public uint ExpectedMaxBitRate { get; set; }

        /// <summary>
        /// Gets or sets an optional known encoder device address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EncoderAddress", Description = "The encoder device address, if known.")]
        public string EncoderAddress { get; set; }

        #region Operators and Equality stuff

        /// <summary>
        /// The reference check comes first, so two nulls or the same instance give true. A single
        /// null then gives false before Equals is reached.
        /// </summary>
        public static bool operator ==(NetReceiverSettingsBase left, NetReceiverSettingsBase right)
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

        public static bool operator !=(NetReceiverSettingsBase left, NetReceiverSettingsBase right)
        {
            // Defined through == so that both operators keep identical null rules.
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The as-cast turns null or an object of an unrelated type into null, which
            // Equals(NetReceiverSettingsBase) rejects.
            return this.Equals(obj as NetReceiverSettingsBase);
        }

        public bool Equals(NetReceiverSettingsBase other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime types must match, so an MP2TS settings and an RTP settings with
            // identical base fields are unequal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // String == compares by value, and two null strings match. The nullable RoutingScheme
            // also treats two nulls as equal.
            bool equal = this.RoutingScheme == other.RoutingScheme && this.FriendlyName == other.FriendlyName && this.ExpectedMaxBitRate == other.ExpectedMaxBitRate && this.EncoderAddress == other.EncoderAddress;
            return equal;
        }

        public override int GetHashCode()
        {
            // The hash covers exactly the four fields that Equals compares, so equal objects get
            // equal hashes. The builder is returned through its conversion to int.
            HashCodeBuilder builder = new HashCodeBuilder(0);
            builder.Add(this.RoutingScheme);
            builder.Add(this.FriendlyName);
            builder.Add(this.ExpectedMaxBitRate);
            builder.Add(this.EncoderAddress);
            return builder;
        }

        public override string ToString()
        {
            // A null routing scheme and a zero bitrate both print as "(automatic)", and a null
            // name prints as "(unknown)". For example, a bitrate of 0 gives "ExpectedMaxBitRate =
            // (automatic)". base.ToString() is object's and yields the type name.
            string routingScheme = this.RoutingScheme?.ToString() ?? "(automatic)";
            string friendlyName = this.FriendlyName ?? "(unknown)";
            string expectedMaxBitRate = this.ExpectedMaxBitRate > 0 ? this.ExpectedMaxBitRate.ToString() : "(automatic)";

            return $"{base.ToString()}, RoutingScheme = {routingScheme}, FriendlyName = {friendlyName}, ExpectedMaxBitRate = {expectedMaxBitRate}, EncoderAddress = {this.EncoderAddress}";
        }

        #endregion Operators and Equality stuff

        /// <summary>
        /// Each concrete type creates its own instance here and fills it through the protected
        /// overload chain.
        /// </summary>
        public abstract object DeepClone();

        /// <summary>
        /// Copies the base fields into the caller-supplied obj and returns that same instance. A
        /// null obj returns null. The string fields are shared by reference, which is harmless
        /// because strings are immutable.
        /// </summary>
        protected NetReceiverSettingsBase DeepClone(NetReceiverSettingsBase obj)
        {
            if (obj == null)
            {
                return null;
            }

            obj.RoutingScheme = this.RoutingScheme;
            obj.FriendlyName = this.FriendlyName;
            obj.ExpectedMaxBitRate = this.ExpectedMaxBitRate;
            obj.EncoderAddress = this.EncoderAddress;

            return obj;
        }
    }

    /// <summary>
    /// Defines all the configuration settings for the <see cref="NetReceiverMP2TS"/> module.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The settings for the NetReceiver MPEG2TS module.")]
    public class NetReceiverSettingsMP2TS : NetReceiverSettingsBase, IEquatable<NetReceiverSettingsMP2TS>, IDeepCloneable, IStreamIdentity
    {
        /// <summary>
        /// Gets or sets an optional destination address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Address", Description = "This is either a multicast address or one of the decoder addresses. If unspecified (null) or '0.0.0.0' the decoder's first IPv4 address is used. If set to '::' the decoder's first IPv6 address is used.")]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the base port.
        /// </summary>
        /// <remarks>This is the base port, according to SMPTE-2022-7: https://ieeexplore.ieee.org/document/7101612 </remarks>
        [DataMember]
        [ApiMember(Name = "BasePort", Description = "The base port value. Can be set to 0 (automatic) or a multiple of 6 member of the range [6..65526].")]
        public ushort BasePort { get; set; }

        public Uri Uri => new UriBuilder(this.Protocol.ToScheme(), this.Host, this.BasePort).Uri;

        /// <summary>
        /// Builds the same URI, but a wildcard host (either IPv4Any or IPv6Any) becomes "localhost"
        /// for display. A concrete address is kept unchanged.
        /// </summary>
        public Uri PrettyUri => new UriBuilder(this.Uri) { Host = this.Host == IPv4Any || this.Host == IPv6Any ? "localhost" : this.Host }.Uri;

        /// <summary>
        /// Only a null Address maps to the IPv4 wildcard. An empty string passes through as the
        /// host.
        /// </summary>
        public string Host => this.Address ?? IPv4Any;

        #region Operators and Equality stuff

        /// <summary>
        /// Overloads for MP2TS-typed operands, with the same null handling as the base operators.
        /// </summary>
        public static bool operator ==(NetReceiverSettingsMP2TS left, NetReceiverSettingsMP2TS right)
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

        public static bool operator !=(NetReceiverSettingsMP2TS left, NetReceiverSettingsMP2TS right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as NetReceiverSettingsMP2TS);
        }

        public bool Equals(NetReceiverSettingsMP2TS other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // base.Equals repeats the null, reference and type checks and compares the shared
            // fields. Address and BasePort are compared only if those pass.
            var equal = base.Equals(other) && this.Address == other.Address && this.BasePort == other.BasePort;
            return equal;
        }

        public override int GetHashCode()
        {
            // Seeded with the base hash, so the base fields are included alongside Address and
            // BasePort.
            HashCodeBuilder builder = new HashCodeBuilder(base.GetHashCode());
            builder.Add(this.Address);
            builder.Add(this.BasePort);
            return builder;
        }

        public override string ToString()
        {
            string s = base.ToString();

            // A null, empty or whitespace-only Address takes this branch.
            if (string.IsNullOrWhiteSpace(this.Address))
            {
                s += "unicast";
            }
            else
            {
                s += $", Address = {this.Address}";
            }

            s += $", base port = {this.BasePort}";
            return s;
        }
        #endregion Operators and Equality stuff

        public override object DeepClone()
        {
            // Passes a new instance into the copy chain, and the result is returned as object.
            return this.DeepClone(new NetReceiverSettingsMP2TS());
        }

        protected NetReceiverSettingsMP2TS DeepClone(NetReceiverSettingsMP2TS obj)
        {
            if (obj == null)
            {
                return null;
            }

            // The base fields are copied first, into the same obj. The return value is not needed
            // because obj is filled in place.
            base.DeepClone(obj);

            obj.Address = this.Address;
            obj.BasePort = this.BasePort;
            return obj;
        }
    }

    /// <summary>
    /// RTP receiver settings. Address and base port work as in the MP2TS settings, with an audio
    /// port, an audio sampling rate and SDP text added.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The settings for the NetReceiver RTP module.")]
    public class NetReceiverSettingsRTP : NetReceiverSettingsBase, IEquatable<NetReceiverSettingsRTP>, IDeepCloneable, IStreamIdentity
    {
        /// <summary>
        /// Gets or sets an optional destination address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Address", Description = "This is either a multicast address or one of the decoder addresses. If unspecified (null) or '0.0.0.0' the decoder's first IPv4 address is used. If set to '::' the decoder's first IPv6 address is used.")]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the base port.
        /// </summary>
        /// <remarks>This is the base port, according to SMPTE-2022-7: https://ieeexplore.ieee.org/document/7101612 </remarks>
        [DataMember]
        [ApiMember(Name = "BasePort", Description = "The base port value. Valid range is [1..65535].")]
        public ushort BasePort { get; set; } = 0;

        /// <summary>
        /// Gets or sets the RTP audio port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = 
            "AudioPort", Description = "The RTP audio port.")]
        public ushort AudioPort { get; set; }

        /// <summary>
        /// Gets or sets the RTP audio sampling rate.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AudioSamplingRate", Description = "The RTP audio sampling rate.")]
        public int AudioSamplingRate { get; set; }

        /// <summary>
        /// Gets or sets the SDP.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "Sdp", Description = "SDP content for RTP")]
        public string Sdp { get; set; }

        public Uri Uri => new UriBuilder(this.Protocol.ToScheme(), this.Host, this.BasePort).Uri;

        public Uri PrettyUri => new UriBuilder(this.Uri) { Host = this.Host == IPv4Any || this.Host == IPv6Any ? "localhost" : this.Host }.Uri;

        public string Host => this.Address ?? IPv4Any;

        #region Operators and Equality stuff

        /// <summary>
        /// Overloads for RTP-typed operands, with the same null handling as the base operators.
        /// </summary>
        public static bool operator ==(NetReceiverSettingsRTP left, NetReceiverSettingsRTP right)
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

        public static bool operator !=(NetReceiverSettingsRTP left, NetReceiverSettingsRTP right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as NetReceiverSettingsRTP);
        }

        public bool Equals(NetReceiverSettingsRTP other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Beyond the base fields, compares Address, BasePort, AudioPort, the SDP text by value
            // (two nulls count as equal) and AudioSamplingRate.
            var equal = base.Equals(other) && this.Address == other.Address && this.BasePort == other.BasePort && this.AudioPort == other.AudioPort && (this.Sdp == other.Sdp || (this.Sdp != null && this.Sdp.Equals(other.Sdp))) && this.AudioSamplingRate == other.AudioSamplingRate;
            return equal;
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields that Equals compares, on top of the base hash.
            HashCodeBuilder builder = new HashCodeBuilder(base.GetHashCode());
            builder.Add(this.Address);
            builder.Add(this.BasePort);
            builder.Add(this.AudioPort);
            builder.Add(this.Sdp);
            builder.Add(this.AudioSamplingRate);
            return builder;
        }

        public override string ToString()
        {
            // A null or whitespace-only Address prints as "(none)".
            var address = string.IsNullOrWhiteSpace(this.Address) ? "(none)" : this.Address;
            var s = $"{base.ToString()}, Address = {address}, BasePort = {this.BasePort}, AudioPort = {this.AudioPort}, Sdp = {this.Sdp}";
            return s;
        }
        #endregion Operators and Equality stuff

        public override object DeepClone()
        {
            // Starts the copy chain with a fresh RTP instance.
            return this.DeepClone(new NetReceiverSettingsRTP());
        }

        protected NetReceiverSettingsRTP DeepClone(NetReceiverSettingsRTP obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Base fields first, then the five RTP fields on the same instance.
            base.DeepClone(obj);

            obj.Address = this.Address;
            obj.BasePort = this.BasePort;
            obj.AudioPort = this.AudioPort;
            obj.Sdp = this.Sdp;
            obj.AudioSamplingRate = this.AudioSamplingRate;
            return obj;
        }
    }

    /// <summary>
    /// Defines all the configuration settings for the NetReceiver RTSP module.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The settings for the NetReceiver RTSP module.")]
    public class NetReceiverSettingsRTSP : NetReceiverSettingsBase, IEquatable<NetReceiverSettingsRTSP>, IDeepCloneable, IStreamIdentity
    {
        /// <summary>
        /// Gets the Uniform Resource Identifier of the RTSP stream.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = "Uri", IsRequired = true, Description = "The address Uniform Resource Identifier of the stream." )]
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets or sets an optional multicast address.
        /// </summary>
        [DataMember]
        [ApiMember(
            Name = "SuggestedMulticastAddress",
            Description = "The suggested multicast address (either IPv4, IPv6, or a DNS name that resolves to a multicast address). Relevant only when RoutingScheme is Multicast. For IPv4 the valid range is 224.0.0.0 through 239.255.255.255. Default is 224.2.0.1.")]
        public string SuggestedMulticastAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether of not the stream requires authentication.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(
            Name = "AreCredentialsRequired",
            IsRequired = false,
            Description = "Value indicating whether or not the stream requires authentication.")]
        public bool AreCredentialsRequired { get; set; } = false;

        /// <summary>
        /// RTSP settings carry an explicit Uri, so the display form is that Uri itself, with no
        /// wildcard substitution.
        /// </summary>
        public Uri PrettyUri => this.Uri;

        #region Operators and Equality stuff

        /// <summary>
        /// Overloads for RTSP-typed operands, with the same null handling as the base operators.
        /// </summary>
        public static bool operator ==(NetReceiverSettingsRTSP left, NetReceiverSettingsRTSP right)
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

        public static bool operator !=(NetReceiverSettingsRTSP left, NetReceiverSettingsRTSP right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as NetReceiverSettingsRTSP);
        }

        public bool Equals(NetReceiverSettingsRTSP other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // The two Uris are compared through their string forms rather than with Uri equality.
            var equal = base.Equals(other) && this.Uri.ToString() == other.Uri.ToString();
            // SuggestedMulticastAddress only matters when the routing scheme is Multicast.
            // base.Equals has already required equal schemes, so under any other or a null scheme,
            // two settings that differ only in this address are equal.
            if (this.RoutingScheme == SV2.Types.RoutingScheme.Multicast && this.RoutingScheme == other.RoutingScheme)
            {
                equal = equal && this.SuggestedMulticastAddress == other.SuggestedMulticastAddress;
            }

            return equal;
        }

        public override int GetHashCode()
        {
            HashCodeBuilder builder = new HashCodeBuilder(base.GetHashCode());
            // Mirrors Equals: the multicast address enters the hash only for the Multicast scheme,
            // so objects that Equals treats as equal still hash alike.
            builder.Add(this.Uri.ToString());

            if (this.RoutingScheme == SV2.Types.RoutingScheme.Multicast)
            {
                builder.Add(this.SuggestedMulticastAddress);
            }

            return builder;
        }

        public override string ToString()
        {
            return $"{base.ToString()}, Uri = {this.Uri.ToString()}, MulticastAddress = {this.SuggestedMulticastAddress}";
        }

        #endregion Operators and Equality stuff

        public override object DeepClone()
        {
            // Starts the copy chain with a fresh RTSP instance.
            return this.DeepClone(new NetReceiverSettingsRTSP());
        }

        protected NetReceiverSettingsRTSP DeepClone(NetReceiverSettingsRTSP obj)
        {
            if (obj == null)
            {
                return null;
            }

            base.DeepClone(obj);

            // The Uri reference is shared with the clone. System.Uri instances are immutable, so
            // the clone cannot be changed through it.
            obj.Uri = this.Uri;
            obj.SuggestedMulticastAddress = this.SuggestedMulticastAddress;
            obj.AreCredentialsRequired = this.AreCredentialsRequired;
            return obj;
        }
    }
}
