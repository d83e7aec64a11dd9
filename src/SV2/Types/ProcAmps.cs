using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Common;

namespace SV2.Types
{
  /// <summary>
  /// Processing Amplifiers.
  /// </summary>
  [Serializable]
  [DataContract]
  [Api(Description = "Processing Amplifiers parameters.")]
  public class ProcAmps : IEquatable<ProcAmps>, IDeepCloneable
  {
    /// <summary>
    /// The Luminance intensity (black level).
    /// The range is from 0 to 1000, with a default of 500.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Brightness", Description = "The Luminance intensity (black level). The range is from 0 to 1000, with a default of 500.")]
    public int Brightness { get; set; } = 500;

    /// <summary>
    /// The relative difference between higher and lower intensity luminance.
    /// The range is from 0 to 1000, with a default of 500.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Contrast", Description = "The relative difference between higher and lower intensity luminance. The range is from 0 to 1000, with a default of 500.")]
    public int Contrast { get; set; } = 500;

    /// <summary>
    /// The color intensity.
    /// The range is from 0 to 1000, with a default of 500.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Saturation", Description = "The color intensity. The range is from 0 to 1000, with a default of 500.")]
    public int Saturation { get; set; } = 500;

    /// <summary>
    /// The phase relationship of the chrominance components in degrees.
    /// The range is from 0 to 360, with a default of 0 degrees.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Hue", Description = "The phase relationship of the chrominance components in degrees. The range is from 0 to 360, with a default of 0 degrees.")]
    public int Hue { get; set; } = 0;

    /// <summary>
    /// Two nulls are equal and a single null is not; otherwise the comparison defers to
    /// Equals(ProcAmps).
    /// </summary>
    public static bool operator ==(ProcAmps left, ProcAmps right)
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

    public static bool operator !=(ProcAmps left, ProcAmps right)
    {
      return !(left == right);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as ProcAmps);
    }

    public bool Equals(ProcAmps other)
    {
      if (other is null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      // The runtime types must match exactly, so a derived instance never equals a plain ProcAmps
      // with the same values, which keeps equality symmetric.
      if (GetType() != other.GetType())
      {
        return false;
      }

      return ((Hue == other.Hue) &&
              (Brightness == other.Brightness) &&
              (Contrast == other.Contrast) &&
              (Saturation == other.Saturation));
    }

    /// <summary>
    /// Hashes the same four properties that Equals compares, so equal instances hash equally.
    /// Unchecked lets the combined value wrap even in a checked build.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = Hue.GetHashCode();
        hash = hash.Append(Brightness.GetHashCode());
        hash = hash.Append(Contrast.GetHashCode());
        hash = hash.Append(Saturation.GetHashCode());

        return hash;
      }
    }

    public override string ToString()
    {
      // Invariant culture keeps the text the same whatever the current thread culture is.
      return string.Format(CultureInfo.InvariantCulture, "Brightness = {0}, Contrast = {1}, Hue = {2}, Saturation = {3}",
                           Brightness, Contrast, Hue, Saturation);
    }

    /// <summary>
    /// Every property is an int, so a member-wise copy is already deep. The result is always a
    /// plain ProcAmps.
    /// </summary>
    public virtual object DeepClone()
    {
      return new ProcAmps { Brightness = Brightness, Contrast = Contrast, Hue = Hue, Saturation = Saturation };
    }
  }
}
