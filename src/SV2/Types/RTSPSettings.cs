using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace SV2.Types;

[Serializable, DataContract]
public class RTSPSettings : StreamingProtocolSettingsBase, IEquatable<RTSPSettings>, IDeepCloneable
{
  #region Constants
  /// <summary>
  /// The port the constructor assigns to RTSPPort, and the port used in GetStreamURL until RTSPPort
  /// is changed.
  /// </summary>
  public const int DefaultRTSPPort = 3049;
  #endregion Constants

  /// <summary>
  /// Defaults to multicast with a TTL of 16 and reserves four ports from the base port. PathSuffix
  /// stays null until it is set.
  /// </summary>
  public RTSPSettings()
  {
    Protocol = StreamingProtocol.RTSP;
    RTSPPort = DefaultRTSPPort;
    RoutingScheme = RoutingScheme.Multicast;
    MulticastAddress = "224.30.20.10";
    IPv6MulticastAddress = "ff05::30:20:10";
    MulticastTimeToLive = 16;
    BasePortRangeToReserve = 4;
  }

  [DataMember]
  public int RTSPPort { get; set; }

  [DataMember]
  public string PathSuffix { get; set; }

  [DataMember]
  public RoutingScheme RoutingScheme { get; set; }

  [DataMember]
  public string MulticastAddress { get; set; }

  [DataMember(IsRequired = false)]
  public string IPv6MulticastAddress { get; set; }

  [DataMember]
  public int MulticastTimeToLive { get; set; }

  [DataMember]
  public bool IsMulticastExclusive { get; set; }

  [DataMember( IsRequired = false )]
  public bool UseAuthentication { get; set; }

  #region Interface implementations - Equals, GetHashCode, ToString
  public static bool operator==( RTSPSettings left, RTSPSettings right )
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

  public static bool operator!=( RTSPSettings left, RTSPSettings right )
  {
    return !(left == right);
  }

  public override bool Equals( object obj )
  {
    return Equals(obj as RTSPSettings);
  }

  public bool Equals( RTSPSettings other )
  {
    if ( other is null )
    {
      return false;
    }

    if ( ReferenceEquals(this, other) )
    {
      return true;
    }

    if ( GetType() != other.GetType() )
    {
      return false;
    }

    // Port, authentication, path suffix and scheme always take part in the comparison. The
    // multicast fields below are compared only when both sides use multicast. So unicast settings
    // that differ only in unused multicast values compare equal.
    bool result= base.Equals(other)                                // The StreamingProtocolSettingsBase sub-object.
                                                                   // Members:
      && RoutingScheme == other.RoutingScheme
      && RTSPPort == other.RTSPPort
      && UseAuthentication == other.UseAuthentication
      && PathSuffix == other.PathSuffix;
    if ( result && RoutingScheme == RoutingScheme.Multicast )
    {
      // Unlike RTPSettings, this compares both the IPv4 and the IPv6 group address, whatever the
      // address family.
      result = MulticastAddress == other.MulticastAddress
      && IPv6MulticastAddress == other.IPv6MulticastAddress
      && MulticastTimeToLive == other.MulticastTimeToLive
      && IsMulticastExclusive == other.IsMulticastExclusive;
    }
    return result;
  }

  public override int GetHashCode()
  {
    int hashCode = base.GetHashCode();

    hashCode = (hashCode << 2 | hashCode >> 30) + RTSPPort.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + (PathSuffix?.GetHashCode() ?? 0);
    hashCode = (hashCode << 2 | hashCode >> 30) + RoutingScheme.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + UseAuthentication.GetHashCode();
    // Hashes only a subset of what Equals compares: just the group address that matches
    // IsNetworkInterfaceIPv6. This still guarantees that equal objects have equal hash codes.
    if ( RoutingScheme == RoutingScheme.Multicast )
    {
      if ( IsNetworkInterfaceIPv6 )
      {
        hashCode = (hashCode << 2 | hashCode >> 30) + (IPv6MulticastAddress?.GetHashCode() ?? 0);
      }
      else
      {
        hashCode = (hashCode << 2 | hashCode >> 30) + (MulticastAddress?.GetHashCode() ?? 0);
      }
      hashCode = (hashCode << 2 | hashCode >> 30) + MulticastTimeToLive.GetHashCode();
      hashCode = (hashCode << 2 | hashCode >> 30) + IsMulticastExclusive.GetHashCode();
    }
    else
    {
      // Under unicast no further fields are mixed in. The value is only shifted left by six bits,
      // with its top six bits ORed back in at the bottom.
      hashCode = (hashCode << 6) | (hashCode >> 26);
    }

    return hashCode;
  }

  public override string ToString()
  {
    string s = base.ToString() + string.Format( CultureInfo.InvariantCulture,
      " RTSP Port: {0}, Path suffix = {1}, Routing scheme: {2}, Use authentication: {3}",
      RTSPPort,
      string.IsNullOrWhiteSpace(PathSuffix) ? "none" : PathSuffix,
      RoutingScheme,
      UseAuthentication.ToString());
    // Multicast details are shown only under the multicast scheme, and only the address for the
    // current address family.
    if ( RoutingScheme == RoutingScheme.Multicast )
    {
      if (IsNetworkInterfaceIPv6)
      {
        s += ", Multicast address = " + (string.IsNullOrWhiteSpace(IPv6MulticastAddress) ? "none" : IPv6MulticastAddress);
      }
      else
      {
        s += ", Multicast address = " + (string.IsNullOrWhiteSpace(MulticastAddress) ? "none" : MulticastAddress);
      }
      s += ", Multicast TTL = " + MulticastTimeToLive.ToString();
      s += ", Prevent unicast = " + IsMulticastExclusive.ToString();
    }
    return s;
  }
  #endregion Interface implementations - Equals, GetHashCode, ToString

  #region Interface implementations -- IDeepClone

  public override object DeepClone ()
  {
    return DeepClone(new RTSPSettings());
  }
  #endregion Interface implementations -- IDeepClone

  #region Base class implementation -- StreamingProtocolSettingsBase

  public override string GetStreamURL(string unitAddress)
  {
    if( !string.IsNullOrWhiteSpace(unitAddress) )
    {
      if ( unitAddress.Contains(":") )
      {
        return "rtsp://[" + unitAddress + "]:" + RTSPPort.ToString() + "/" + PathSuffix;
      }
      else
      {
        return "rtsp://" + unitAddress + ":" + RTSPPort.ToString() + "/" + PathSuffix;
      }
    }
    else
    {
      return string.Empty;
    }
  }
  #endregion Base class implementation -- StreamingProtocolSettingsBase

  protected RTSPSettings DeepClone ( RTSPSettings obj )
  {
    if ( obj == null )
    {
      return null;
    }

    // The base copy also overwrites Protocol and BasePortRangeToReserve with the source values.
    // The multicast fields are copied whatever the scheme, so the clone keeps them if it is
    // switched to multicast later.
    _ = base.DeepClone(obj);
    obj.RoutingScheme = RoutingScheme;
    obj.RTSPPort = RTSPPort;
    obj.PathSuffix = PathSuffix;
    obj.MulticastAddress = MulticastAddress;
    obj.IPv6MulticastAddress = IPv6MulticastAddress;
    obj.MulticastTimeToLive = MulticastTimeToLive;
    obj.IsMulticastExclusive = IsMulticastExclusive;
    obj.UseAuthentication = UseAuthentication;

    return obj;
  }
}
