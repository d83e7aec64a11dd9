/*
 * Holds the settings for an RTMP push stream: a push location, a path suffix, an authentication
 * flag and a CDN provider, on top of the shared fields of StreamingProtocolSettingsBase. Equality,
 * hashing, text output and deep cloning each call the base class version first for the shared
 * fields and then handle the four RTMP fields. When a field is added, all four of these methods
 * need to change together.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace SV2.Types;

[Serializable, DataContract]
public class RTMPSettings : StreamingProtocolSettingsBase, IEquatable<RTMPSettings>, IDeepCloneable
{
  /// <summary>
  /// Not required in the data contract, so serialized settings without this member can still be
  /// read. The initializer makes Custom the value for newly constructed instances.
  /// </summary>
  [DataMember( IsRequired = false )]
  public CdnProviders CdnProvider { get; set; } = CdnProviders.Custom;

  public RTMPSettings ()
  {
    // Sets the protocol tag for every instance built here, including the blank target that
    // DeepClone fills. The base copy in DeepClone then overwrites it with the source's value.
    Protocol = StreamingProtocol.RTMP;
  }

  [DataMember]
  public string PathSuffix { get; set; }

  [DataMember]
  public string PushLocation { get; set; }

  [DataMember]
  public bool UseAuthentication { get; set; }

  #region Interface implementations - Equals, GetHashCode, ToString

  public static bool operator== ( RTMPSettings left, RTMPSettings right )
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

  public static bool operator!= ( RTMPSettings left, RTMPSettings right )
  {
    return !(left == right);
  }

  public override bool Equals ( object obj )
  {
    return Equals(obj as RTMPSettings);
  }

  public bool Equals ( RTMPSettings other )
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

    // Base equality has already required the same concrete type and equal shared fields. The
    // strings compare by value, and two null strings count as equal.
    return base.Equals(other)
      && PathSuffix == other.PathSuffix
      && PushLocation == other.PushLocation
      && UseAuthentication == other.UseAuthentication
      && CdnProvider == other.CdnProvider;
  }

  public override int GetHashCode ()
  {
    int hashCode = base.GetHashCode();

    // Each step shifts the running value left by two, ORs in its top bits moved down by 30, and
    // adds the next field's hash. A null string counts as 0. For a running value of 5 and a field
    // hash of 7, the step gives 20 | 0 = 20, then 20 + 7 = 27.
    hashCode = (hashCode << 2 | hashCode >> 30) + (PathSuffix?.GetHashCode() ?? 0);
    hashCode = (hashCode << 2 | hashCode >> 30) + (PushLocation?.GetHashCode() ?? 0);
    hashCode = (hashCode << 2 | hashCode >> 30) + UseAuthentication.GetHashCode();
    hashCode = (hashCode << 2 | hashCode >> 30) + CdnProvider.GetHashCode();

    return hashCode;
  }

  public override string ToString ()
  {
    return base.ToString() + string.Format(CultureInfo.InvariantCulture,
      " Path suffix: {0}, Push location: {1}, Use authentication: {2} Cdn destination {3}",
      string.IsNullOrWhiteSpace(PathSuffix) ? "none" : PathSuffix,
      string.IsNullOrWhiteSpace(PushLocation) ? "none" : PushLocation,
      UseAuthentication.ToString(),
      CdnProvider.ToString());
  }
  #endregion Interface implementations - Equals, GetHashCode, ToString

  #region Interface implementations -- IDeepClone

  public override object DeepClone ()
  {
    return DeepClone(new RTMPSettings());
  }
  #endregion Interface implementations -- IDeepClone

  #region Base class implementation -- StreamingProtocolSettingsBase

  /// <summary>
  /// The unit address is not used. An RTMP stream's URL is the push location exactly as configured,
  /// which may be null.
  /// </summary>
  public override string GetStreamURL ( string unitAddress )
  {
    return PushLocation;
  }
  #endregion Base class implementation -- StreamingProtocolSettingsBase

  protected RTMPSettings DeepClone ( RTMPSettings obj )
  {
    if ( obj == null )
    {
      return null;
    }

    // Copies the shared fields first. The discarded return value is the same obj instance that is
    // returned below.
    _ = base.DeepClone(obj);
    obj.PathSuffix = PathSuffix;
    obj.PushLocation = PushLocation;
    obj.UseAuthentication = UseAuthentication;
    obj.CdnProvider = CdnProvider;

    return obj;
  }
}
