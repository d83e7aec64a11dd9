namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Encoder parameters: frame size and its origin, preset, GOP, rate control and target bitrate.
  /// Tags 1 to 6 fix the wire layout.
  /// </summary>
  [ProtoContract]
  public class EncodingData : IEquatable<EncodingData>, IDeepCloneable
  {
    /// <summary>
    /// Nested records start as fresh instances, so they are never null on a new object. The enums
    /// and TargetBitrate start at zero.
    /// </summary>
    public EncodingData()
    {
      this.FrameSize = new Size();
      this.Gop = new GroupOfPictures();
      this.RateControl = new RateControl();
    }
    [ProtoMember(1)]
    public FrameSizeOrigin FrameSizeOrigin { get; set; }
    [ProtoMember(2)]
    public Size FrameSize { get; set; }
    [ProtoMember(3)]
    public EncodingPreset Preset { get; set; }
    [ProtoMember(4)]
    public GroupOfPictures Gop { get; set; }
    [ProtoMember(5)]
    public RateControl RateControl { get; set; }
    [ProtoMember(6)]
    public Int32 TargetBitrate { get; set; }


    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==(EncodingData left, EncodingData right)
    {
      if (ReferenceEquals(left, null))
      {
        return ReferenceEquals(right, null);
      }
      return left.Equals(right);
    }

    /// <summary>
    /// Indicates whether the left object is not equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the != operator</param>
    /// <param name="right">The object to the right of the != operator</param>
    /// <returns>true if not equal</returns>
    public static bool operator !=(EncodingData left, EncodingData right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Compares this instance to the passed object to check equivalence
    /// </summary>
    /// <param name="obj">The object to compare to this instance for equivalence</param>
    /// <returns>true if object is equal</returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as EncodingData);
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals(EncodingData other)
    {
      if ((object)other == null) return false;
      if (ReferenceEquals(this, other)) return true;

      if (GetType() != other.GetType()) return false;

      // Nested records compare by value through their == operators. Two nulls are equal, and a
      // null never equals a non-null.
      return (this.FrameSizeOrigin == other.FrameSizeOrigin) &&
        (this.FrameSize == other.FrameSize) &&
        (this.Preset == other.Preset) &&
        (this.TargetBitrate == other.TargetBitrate) &&
        (this.Gop == other.Gop) &&
        (this.RateControl == other.RateControl);
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // The hash folds fields in a different order from Equals. Any fixed order works, as long as
      // the hash uses only fields that Equals compares.
      int hash = 17;
      // needed for use in Generic collections as well as large data comparisons

      hash = (hash*23) + this.FrameSizeOrigin.GetHashCode();
      hash = (hash*23) + this.Preset.GetHashCode();
      hash = (hash*23) + this.TargetBitrate.GetHashCode();
      // A null nested record is skipped rather than folded in.
      if (this.Gop != null)
        hash = (hash*23) + this.Gop.GetHashCode();
      if (this.RateControl != null)
        hash = (hash*23) + this.RateControl.GetHashCode();
      if (this.FrameSize != null)
        hash = (hash*23) + this.FrameSize.GetHashCode();
      return hash;
    }

    #endregion

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      const string nullString = "null";

      builder.Append("FrameSizeOrigin: ").AppendLine(this.FrameSizeOrigin.ToString());
      builder.Append("FrameSize: ").Append(this.FrameSize != null ? this.FrameSize.ToString() : nullString);
      builder.Append("TargetBitrate: ").AppendLine(this.TargetBitrate.ToString());
      builder.Append("Preset: ").AppendLine(this.Preset.ToString());
      // The nested records print under their own heading lines. GroupOfPictures.ToString ends
      // every line with a newline, which keeps the next heading on a line of its own.
      builder.Append("GroupOfPictures: ").AppendLine();
      builder.Append(this.Gop != null ? this.Gop.ToString() : nullString);
      builder.AppendLine("RateControl:");
      builder.Append(this.RateControl != null ? this.RateControl.ToString() : nullString);

      return builder.ToString();
    }

    public virtual Object DeepClone()
    {
      return DeepClone(new EncodingData());
    }

    /// <summary>
    /// Value fields copy directly. FrameSize, Gop and RateControl are cloned, so the copy shares no
    /// mutable object with the source.
    /// </summary>
    protected EncodingData DeepClone(EncodingData obj)
    {
      if (obj == null)
        return null;

      obj.FrameSizeOrigin = this.FrameSizeOrigin;
      obj.FrameSize = this.FrameSize != null ? this.FrameSize.DeepClone() as Size : null;
      obj.Preset = this.Preset;
      obj.TargetBitrate = this.TargetBitrate;
      obj.Gop = this.Gop != null ? this.Gop.DeepClone() as GroupOfPictures : null;
      obj.RateControl = this.RateControl != null ? this.RateControl.DeepClone() as RateControl : null;
      return obj;
    }
  }
}
