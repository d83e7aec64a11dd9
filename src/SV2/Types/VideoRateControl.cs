/*
 * Holds video rate-control settings: an encoding mode, QP bounds, a constant/variable bitrate
 * switch, frame skipping and a maximum bitrate. MaxBitrate counts as part of the value only when
 * UseConstantBitrate is false. Equals, GetHashCode and ToString all leave it out under constant
 * bitrate, while DeepClone still copies it.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SV2.Common;

namespace SV2.Types
{
  [Serializable]
  [DataContract]
  public class VideoRateControl : IEquatable<VideoRateControl>, IDeepCloneable
  {
    /// <summary>
    /// New instances start in RateControlHighQuality mode without constant bitrate, with MaxBitrate
    /// 22500 and QP between 15 and 42. AllowFrameSkipping keeps its default of false.
    /// </summary>
    public VideoRateControl()
    {
      Mode = VideoEncodingMode.RateControlHighQuality;

      UseConstantBitrate = false;

      MaxBitrate = 22500;
      QPMin = 15;
      QPMax = 42;
    }

    [DataMember]
    public VideoEncodingMode Mode { get; set; }

    [DataMember]
    public int QPMin { get; set; }

    [DataMember]
    public int QPMax { get; set; }

    [DataMember]
    public bool UseConstantBitrate { get; set; }

    [DataMember]
    public bool AllowFrameSkipping { get; set; }

    [DataMember]
    public int MaxBitrate { get; set; }

    public static bool operator ==(VideoRateControl left, VideoRateControl right)
    {
      if (ReferenceEquals(left, right))
      {
        return true;
      }

      if ((left is null) || (right is null))
      {
        return false;
      }

      return left.Equals(right);
    }

    public static bool operator !=(VideoRateControl left, VideoRateControl right)
    {
      return !(left == right);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as VideoRateControl);
    }

    public bool Equals(VideoRateControl other)
    {
      if (other is null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      if (GetType() != other.GetType())
      {
        return false;
      }

      bool result = ((Mode == other.Mode) &&
                     (QPMin == other.QPMin) &&
                     (QPMax == other.QPMax) &&
                     (UseConstantBitrate == other.UseConstantBitrate) &&
                     (AllowFrameSkipping == other.AllowFrameSkipping));

      // Under constant bitrate MaxBitrate is ignored, so two such settings that differ only there
      // are equal. Both sides already agree on UseConstantBitrate at this point.
      if (result && !UseConstantBitrate)
      {
        result = MaxBitrate == other.MaxBitrate;
      }

      return result;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        int hash = Mode.GetHashCode();
        hash = hash.Append(QPMin.GetHashCode());
        hash = hash.Append(QPMax.GetHashCode());
        hash = hash.Append(AllowFrameSkipping.GetHashCode());
        hash = hash.Append(UseConstantBitrate.GetHashCode());

        // Mirrors Equals, so objects that are equal under constant bitrate cannot hash differently
        // because of MaxBitrate.
        if (!UseConstantBitrate)
        {
          hash = hash.Append(MaxBitrate.GetHashCode());
        }

        return hash;
      }
    }

    public override string ToString()
    {
      // Slot {4} is empty for constant bitrate, so the maximum bitrate is printed only in the VBR
      // case.
      return string.Format(CultureInfo.InvariantCulture,
                           "Rate control mode = {0}, QP min = {1}, QP max = {2}, {3}, {4}Allow frame skip = {5}",
                           Mode, QPMin, QPMax, UseConstantBitrate ? "CBR" : "VBR", UseConstantBitrate ? string.Empty : "Max bitrate = " + MaxBitrate, AllowFrameSkipping);
    }

    public virtual object DeepClone()
    {
      // MaxBitrate is copied even when constant bitrate makes it irrelevant, so switching the copy
      // back to VBR keeps the old limit.
      return new VideoRateControl
      {
        Mode = Mode,
        QPMin = QPMin,
        QPMax = QPMax,
        UseConstantBitrate = UseConstantBitrate,
        AllowFrameSkipping = AllowFrameSkipping,
        MaxBitrate = MaxBitrate,
      };
    }
  }
}
