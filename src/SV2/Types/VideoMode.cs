/*
 * Describes a video mode by frame size, frame rate and interlacing, with ServiceStack attributes
 * that document it for the API. Besides value equality and hashing, it provides an ordering by
 * width, then height, then frame rate. Its deep copy clones the size and rate objects rather than
 * sharing them.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.Model;

namespace SV2.Types;

[ApiAttribute(Description = "Video mode basic characteristics." )]
[Serializable, DataContract]
public class VideoMode : IEquatable<VideoMode>, IDeepCloneable
{
  /// <summary>
  /// Starts with fresh default Size and FrameRate objects, so a new mode has no null parts. A
  /// setter, or cloning a mode with a null part, can still leave one null.
  /// </summary>
  public VideoMode ()
  {
    FrameSize = new Size();
    FrameRate = new FrameRate();
  }

  [DataMember]
  [ApiMember( Name = "FrameSize", Description = "Video frame size, in pixels." )]
  public Size FrameSize { get; set; }

  [DataMember]
  [ApiMember( Name = "FrameRate", Description = "Video frame rate, in frames per second." )]
  public FrameRate FrameRate { get; set; }

  [DataMember]
  [ApiMember( Name = "IsInterlaced", Description = "Boolean value indicating whether or not the video mode is interlaced." )]
  public bool IsInterlaced { get; set; }

  #region Implementing IEquatable<VideoMode>
  public static bool operator==( VideoMode left, VideoMode right )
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

  public static bool operator!=( VideoMode left, VideoMode right )
  {
    return !(left == right);
  }

  /// <summary>
  /// Orders by width, then by height, then by the FrameRate comparison. Interlacing is ignored, so
  /// two modes that differ only in interlacing are neither less nor greater. Both operands and
  /// their FrameSize must be non-null, since they are read directly.
  /// </summary>
  public static bool operator<( VideoMode left, VideoMode right )
  {
    if ( left.FrameSize.Width == right.FrameSize.Width )
    {
      if ( left.FrameSize.Height == right.FrameSize.Height )
      {
        return left.FrameRate < right.FrameRate;
      }

      return left.FrameSize.Height < right.FrameSize.Height;
    }

    return left.FrameSize.Width < right.FrameSize.Width;
  }

  /// <summary>
  /// Mirrors the less-than operator with every comparison reversed, so exactly one of the two holds
  /// for modes whose size or rate differ.
  /// </summary>
  public static bool operator>( VideoMode left, VideoMode right )
  {
    if ( left.FrameSize.Width == right.FrameSize.Width )
    {
      if ( left.FrameSize.Height == right.FrameSize.Height )
      {
        return left.FrameRate > right.FrameRate;
      }

      return left.FrameSize.Height > right.FrameSize.Height;
    }

    return left.FrameSize.Width > right.FrameSize.Width;
  }

  public override bool Equals( object obj )
  {
    return Equals(obj as VideoMode);
  }

  public bool Equals( VideoMode other )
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

    // Size and FrameRate are compared with their own == operators, and interlacing must match as
    // well.
    return FrameSize == other.FrameSize
    && FrameRate == other.FrameRate
    && IsInterlaced == other.IsInterlaced;
  }

  public override int GetHashCode ()
  {
    // A null FrameSize or FrameRate contributes 0 instead of throwing. The same shift, OR and add
    // step as the settings classes combines the three parts.
    int hashCode = FrameSize?.GetHashCode() ?? 0;

    hashCode = (hashCode << 2 | hashCode >> 30) + (FrameRate?.GetHashCode() ?? 0);
    hashCode = (hashCode << 2 | hashCode >> 30) + IsInterlaced.GetHashCode();

    return hashCode;
  }

  public override string ToString()
  {
    return string.Format(CultureInfo.InvariantCulture, "Frame size = {0}, Frame rate = {1} interlaced = {2}",
      FrameSize?.ToString() ?? "missing!",
      FrameRate?.ToString() ?? "missing!",
      IsInterlaced);
  }
  #endregion Implementing IEquatable<VideoMode>

  #region IDeepClone implementation 
  /// <summary>
  /// Clones each part through its own DeepClone, and a null part stays null. The as casts also give
  /// null if a clone comes back as a different type. This version always builds a plain VideoMode,
  /// even when called on a subclass that does not override it.
  /// </summary>
  public virtual object DeepClone()
  {
    VideoMode videoMode = new VideoMode();

    videoMode.FrameSize = FrameSize?.DeepClone() as Size;
    videoMode.FrameRate = FrameRate?.DeepClone() as FrameRate;
    videoMode.IsInterlaced = IsInterlaced;

    return videoMode;
  }
  #endregion IDeepClone implementation 
}
