/*
 * Holds the settings for an RTP stream sent to either a multicast group or a unicast destination,
 * with an IPv4 and an IPv6 address for each, plus a time-to-live and optional SDP text. Equals,
 * GetHashCode and ToString each look at only one of the four addresses. RoutingScheme picks
 * multicast or unicast, and the base class flag IsNetworkInterfaceIPv6 picks the address family.
 * No stream URL can be built for this protocol. Deep cloning copies the base fields before the RTP
 * ones.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types;

[Serializable, DataContract]
public class RTPSettings : StreamingProtocolSettingsBase, IEquatable<RTPSettings>, IDeepCloneable
{
  /// <summary>
  /// Defaults to multicast on the given IPv4 and IPv6 group addresses, with a TTL of 16. It
  /// reserves four ports from the base port instead of the base class default of one. Unicast
  /// addresses and SDP start empty rather than null.
  /// </summary>
  public RTPSettings ()
  {
    Protocol = StreamingProtocol.RTP;
    RoutingScheme = RoutingScheme.Multicast;
    MulticastAddress = "224.30.20.10";
    IPv6MulticastAddress = "ff05::30:20:10";
    UnicastAddress = string.Empty;
    IPv6UnicastAddress = string.Empty;
    TimeToLive = 16;
    BasePortRangeToReserve = 4;
    Sdp = string.Empty;
  }

  [DataMember]
  public RoutingScheme RoutingScheme { get; set; }

  [DataMember]
  public string MulticastAddress { get; set; }

  [DataMember( IsRequired = false )]
  public string IPv6MulticastAddress { get; set; }

  [DataMember]
  public string UnicastAddress { get; set; }

  [DataMember( IsRequired = false )]
  public string IPv6UnicastAddress { get; set; }

  [DataMember]
  public int TimeToLive { get; set; }

  [DataMember( IsRequired = false )]
  public string Sdp { get; set; }

  #region Interface implementations - Equals, GetHashCode, ToString
  public static bool operator==( RTPSettings left, RTPSettings right )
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

  public static bool operator!=( RTPSettings left, RTPSettings right )
  {
    return !(left == right);
  }

  public override bool Equals( object obj )
  {
    return Equals(obj as RTPSettings);
  }

  public bool Equals( RTPSettings other )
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

    // Shared fields, routing scheme, SDP and TTL must all match before any address is compared.
    // Base equality already required the same IsNetworkInterfaceIPv6, and this line requires the
    // same RoutingScheme. So the branch below picks the same address property on both sides.
    bool result = base.Equals(other)
      && RoutingScheme == other.RoutingScheme
      && (Sdp == other.Sdp || (Sdp is not null && Sdp.Equals(other.Sdp)))
      && TimeToLive == other.TimeToLive;
    // Only the address selected by scheme and address family counts. For example, two IPv4
    // multicast settings that differ only in UnicastAddress or IPv6MulticastAddress are equal.
    if ( result && RoutingScheme == RoutingScheme.Multicast )
    {
      if ( result && IsNetworkInterfaceIPv6 )
      {
        result = IPv6MulticastAddress == other.IPv6MulticastAddress;
      }
      else
      {
        result = MulticastAddress == other.MulticastAddress;
      }
    }
    else if ( result )
    {
      if ( IsNetworkInterfaceIPv6 )
      {
        result = IPv6UnicastAddress == other.IPv6UnicastAddress;
      }
      else
      {
        result = UnicastAddress == other.UnicastAddress;
      }
    }

    return result;
  }

  public override int GetHashCode()
  {
    int hashCode = base.GetHashCode();

    hashCode = (hashCode << 2 | hashCode >> 30) + RoutingScheme.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + TimeToLive.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + (Sdp?.GetHashCode() ?? 0);
    // Hashes the same single address that Equals compares, so equal objects always get equal hash
    // codes.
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
    }
    else
    {
      if ( IsNetworkInterfaceIPv6 )
      {
        hashCode = (hashCode << 2 | hashCode >> 30) + (IPv6UnicastAddress?.GetHashCode() ?? 0);
      }
      else
      {
        hashCode = (hashCode << 2 | hashCode >> 30) + (UnicastAddress?.GetHashCode() ?? 0);
      }
    }

    return hashCode;
  }

  public override string ToString()
  {
    string s = base.ToString() + string.Format(CultureInfo.InvariantCulture,
      " Routing scheme: {0}",
      RoutingScheme );
    // Shows only the address that Equals and GetHashCode use, with none for a null or blank value.
    if ( RoutingScheme == RoutingScheme.Multicast )
    {
      if ( IsNetworkInterfaceIPv6 )
      {
        s += ", Multicast address = " + (string.IsNullOrWhiteSpace(IPv6MulticastAddress) ? "none" : IPv6MulticastAddress );
      }
      else
      {
        s += ", Multicast address = " + (string.IsNullOrWhiteSpace(MulticastAddress) ? "none" : MulticastAddress );
      }
    }
    else
    {
      if ( IsNetworkInterfaceIPv6 )
      {
        s += ", Unicast address = " + (string.IsNullOrWhiteSpace(IPv6UnicastAddress) ? "none" : IPv6UnicastAddress );
      }
      else
      {
        s += ", Unicast address = " + (string.IsNullOrWhiteSpace(UnicastAddress) ? "none" : UnicastAddress );
      }
    }

    s += ", TTL = " + TimeToLive.ToString();
    // Reports only whether SDP text is present, not its content.
    s += string.IsNullOrEmpty(Sdp) ? ",Sdp not set" : "Sdp file is set";
    return s;
  }
  #endregion Interface implementations - Equals, GetHashCode, ToString

  #region Base class implementation -- StreamingProtocolSettingsBase

  /// <summary>
  /// RTP settings have no stream URL, and every call throws NotSupportedException. Callers must
  /// check the protocol or type before asking for one.
  /// </summary>
  public override string GetStreamURL ( string unitAddress )
  {
    throw new NotSupportedException();
  }
  #endregion Base class implementation -- StreamingProtocolSettingsBase

  #region Interface implementations -- IDeepClone

  public override object DeepClone ()
  {
    return DeepClone(new RTPSettings());
  }
  #endregion Interface implementations -- IDeepClone

  protected RTPSettings DeepClone ( RTPSettings obj )
  {
    if ( obj == null )
    {
      return null;
    }

    // The base copy also overwrites Protocol and BasePortRangeToReserve with the source values.
    // All four addresses are then copied, including those Equals ignores, so the clone keeps them
    // if the scheme or address family changes later.
    _ = base.DeepClone(obj);
    obj.RoutingScheme = RoutingScheme;
    obj.MulticastAddress = MulticastAddress;
    obj.IPv6MulticastAddress = IPv6MulticastAddress;
    obj.UnicastAddress = UnicastAddress;
    obj.IPv6UnicastAddress = IPv6UnicastAddress;
    obj.TimeToLive = TimeToLive;
    obj.Sdp = Sdp;

    return obj;
  }
}
