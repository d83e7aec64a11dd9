/*
 * Defines the fields and behaviour shared by every streaming protocol's settings. These are the
 * protocol tag, user action, action button, base port and how many ports to reserve from it,
 * friendly name, network interface and address family, source address, and an IP type-of-service
 * byte. Subclasses supply GetStreamURL and the public DeepClone. Their Equals, GetHashCode,
 * ToString and protected DeepClone each call this class's version first and then add their own
 * fields. GetStreamBaseSettings pulls the settings object out of a module that is one of six
 * Streamer types.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types;

[Serializable, DataContract]
public abstract class StreamingProtocolSettingsBase : IEquatable<StreamingProtocolSettingsBase>, IDeepCloneable
{
  public abstract string GetStreamURL(string unitAddress);
  public abstract object DeepClone();

  /// <summary>
  /// Defaults are base port 15000 with one reserved port, the Start action, the Lan1 interface,
  /// IPv4, an empty name and source address, and IpTos 0. Subclass constructors run after this and
  /// set Protocol and may raise the port range.
  /// </summary>
  protected StreamingProtocolSettingsBase ()
  {
    BasePort = 15000;
    BasePortRangeToReserve = 1;
    UserAction = UserAction.Start;
    NetworkInterface = NetworkInterfaceId.Lan1;
    FriendlyName = string.Empty;
    StreamSourceAddress = string.Empty;
    IsNetworkInterfaceIPv6 = false;
    IpTos = 0;
  }

  [DataMember]
  public StreamingProtocol Protocol { get; set; }

  [DataMember]
  public UserAction UserAction { get; set; }

  [DataMember( IsRequired = false )]
  public ActionButtonID ActionButtonID { get; set; } = ActionButtonID.None;

  [DataMember]
  public int BasePort { get; set; }

  /// <summary>
  /// Can be set only here and in subclasses, which raise it in their constructors. The protected
  /// DeepClone copies it onto clones.
  /// </summary>
  [DataMember( IsRequired = false )]
  public int BasePortRangeToReserve { get; protected set; }

  [DataMember]
  public string FriendlyName { get; set; }

  [DataMember]
  public NetworkInterfaceId NetworkInterface { get; set; }

  [DataMember( IsRequired = false )]
  public bool IsNetworkInterfaceIPv6 { get; set; } = false;

  [DataMember( IsRequired = false )]
  public string StreamSourceAddress { get; set; }

  [DataMember( IsRequired = false )]
  public byte IpTos { get; set; }

  #region Interface implementations - Equals, GetHashCode, ToString

  /// <summary>
  /// Handles null on either side before calling Equals, so comparing with null returns a result
  /// instead of throwing. Each derived settings type declares its own operators with the same
  /// pattern.
  /// </summary>
  public static bool operator==( StreamingProtocolSettingsBase left, StreamingProtocolSettingsBase right )
  {
    if ( ReferenceEquals(left, right) )
    {
      return true;
    }

    if ( left is null || right is null )
    {
      return false;
    }

    return left.Equals(right);
  }

  public static bool operator!=( StreamingProtocolSettingsBase left, StreamingProtocolSettingsBase right )
  {
    return !(left == right);
  }
  #endregion Interface implementations - Equals, GetHashCode, ToString


  #region Static functions

  /// <summary>
  /// Casts the module to each Streamer type in turn and returns the Settings of the first match.
  /// The order is MPEG2TSSettings, SRTSettings, RTMPSettings, RTPSettings, RTSPSettings,
  /// HLSSettings. A null module, or a module of any other type, gives null.
  /// </summary>
  public static StreamingProtocolSettingsBase GetStreamBaseSettings( IModule module )
  {
    Streamer<MPEG2TSSettings> mpeg2TSStreamer = module as Streamer<MPEG2TSSettings>;
    Streamer<SRTSettings> srtStreamer = module as Streamer<SRTSettings>;
    Streamer<RTMPSettings> rtmpStreamer = module as Streamer<RTMPSettings>;
    Streamer<RTPSettings> rtpStreamer = module as Streamer<RTPSettings>;
    Streamer<RTSPSettings> rtspStreamer = module as Streamer<RTSPSettings>;
    Streamer<HLSSettings> hlsStreamer = module as Streamer<HLSSettings>;

    if (mpeg2TSStreamer != null)
    {
      return mpeg2TSStreamer.Settings;
    }

    if ( srtStreamer != null )
    {
      return srtStreamer.Settings;
    }

    if ( rtmpStreamer != null )
    {
      return rtmpStreamer.Settings;
    }

    if ( rtpStreamer != null )
    {
      return rtpStreamer.Settings;
    }

    if ( rtspStreamer != null )
    {
      return rtspStreamer.Settings;
    }

    if ( hlsStreamer != null )
    {
      return hlsStreamer.Settings;
    }

    return null;
  }
  #endregion Static functions

  #region Interface implementations - Equals, GetHashCode, ToString

  public override bool Equals( object obj )
  {
    return Equals(obj as StreamingProtocolSettingsBase);
  }

  public bool Equals( StreamingProtocolSettingsBase other )
  {
    if ( other is null )
    {
      return false;
    }

    if ( ReferenceEquals(this, other) )
    {
      return true;
    }

    // Requiring the exact same runtime type stops settings of two different protocols from
    // comparing equal just because their shared fields match. It also keeps a.Equals(b) and
    // b.Equals(a) in agreement across subclasses.
    if ( GetType() != other.GetType() )
    {
      return false;
    }

    return Protocol == other.Protocol
    && UserAction == other.UserAction
    && ActionButtonID == other.ActionButtonID
    && BasePort == other.BasePort
    && BasePortRangeToReserve == other.BasePortRangeToReserve
    && FriendlyName == other.FriendlyName
    && NetworkInterface == other.NetworkInterface
    && IsNetworkInterfaceIPv6 == other.IsNetworkInterfaceIPv6
    && StreamSourceAddress == other.StreamSourceAddress
    && IpTos == other.IpTos;
  }

  public override int GetHashCode()
  {
    // Starts from the protocol's hash and folds in each field in the order Equals lists them. Each
    // step is the same shift-left-by-two, OR-in-the-top-bits, add pattern the subclasses repeat.
    // In the default unchecked context, overflowing additions wrap around.
    int hashCode = Protocol.GetHashCode();

    hashCode = (hashCode << 2 | hashCode >> 30) + UserAction.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + ActionButtonID.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + BasePort.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + BasePortRangeToReserve.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + (FriendlyName?.GetHashCode() ?? 0);
    hashCode = (hashCode << 2 | hashCode >> 30) + NetworkInterface.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + IsNetworkInterfaceIPv6.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + (StreamSourceAddress?.GetHashCode() ?? 0);
    hashCode = (hashCode << 2 | hashCode >> 30) + IpTos.GetHashCode();

    return hashCode;
  }

  public override string ToString ()
  {
    // The placeholders are numbered out of argument order: {6} is ActionButtonID, {7} is
    // BasePortRangeToReserve and {8} is IpTos. A new field needs the next index, with its argument
    // appended at the end. Only FriendlyName is replaced with none when blank.
    return string.Format(CultureInfo.InvariantCulture,
      "Protocol = {0}, User action = {1}, Action button ID = {6}, Base port = {2}, reserving {7} port(s), Friendly name = {3}, Network interface = {4}, IP address = {5} IpTos = {8}",
      Protocol,
      UserAction,
      BasePort,
      string.IsNullOrWhiteSpace(FriendlyName) ? "none" : FriendlyName,
      NetworkInterface,
      StreamSourceAddress,
      ActionButtonID,
      BasePortRangeToReserve,
      IpTos);
  }
  #endregion Interface implementations - Equals, GetHashCode, ToString

  /// <summary>
  /// Copies every shared field onto an instance the caller has already created, so the copy keeps
  /// the subclass's concrete type. It returns that same instance, or null for a null argument.
  /// </summary>
  protected StreamingProtocolSettingsBase DeepClone ( StreamingProtocolSettingsBase obj )
  {
    if ( obj == null )
    {
      return null;
    }

    obj.Protocol = Protocol;
    obj.UserAction = UserAction;
    obj.ActionButtonID = ActionButtonID;
    obj.BasePort = BasePort;
    obj.BasePortRangeToReserve = BasePortRangeToReserve;
    obj.FriendlyName = FriendlyName;
    obj.NetworkInterface = NetworkInterface;
    obj.IsNetworkInterfaceIPv6 = IsNetworkInterfaceIPv6;
    obj.StreamSourceAddress = StreamSourceAddress;
    obj.IpTos = IpTos;

    return obj;
  }
}
