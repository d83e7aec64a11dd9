namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Text;

  /// <summary>
  /// Video output routing, made of the HDMI signal path and the VGA output switch. Tags 1 and 2 fix
  /// the wire layout.
  /// </summary>
  [ProtoContract]
  public class EncoderVideoOutData : IEquatable<EncoderVideoOutData>, IDeepCloneable
  {
    /// <summary>
    /// Leaves both fields at their defaults: the zero value of HdmiSignalPath, and VGA output off.
    /// DeepClone relies on this constructor.
    /// </summary>
    public EncoderVideoOutData()
    {
      
    }
    public EncoderVideoOutData(HdmiSignalPath hdmiSignalPath, bool enableVgaOut)
    {
      this.HdmiSignalPath = hdmiSignalPath;
      this.EnableVgaOut = enableVgaOut;
    }

    [ProtoMember(1)]
    public HdmiSignalPath HdmiSignalPath { get; set; }
    [ProtoMember(2)]
    public Boolean EnableVgaOut { get; set; }



    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==(EncoderVideoOutData left, EncoderVideoOutData right)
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
    public static bool operator !=(EncoderVideoOutData left, EncoderVideoOutData right)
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
      return Equals(obj as EncoderVideoOutData);
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals(EncoderVideoOutData other)
    {
      if ((object)other == null) return false;
      if (ReferenceEquals(this, other)) return true;

      // The runtime types must match exactly, so a subclass instance never equals an instance of
      // this type.
      if (GetType() != other.GetType()) return false;

      bool isEqual = (this.HdmiSignalPath == other.HdmiSignalPath) &&
        (this.EnableVgaOut == other.EnableVgaOut);
      return isEqual;
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // Seed 17, factor 23. When the enum value and the bool both hash to 0 (value 0 and false),
      // the result is 17 * 23 = 391, then 391 * 23 = 8993.
      int hash = 17;
      // needed for use in Generic collections as well as large data comparisons

      hash = (hash*23) + this.HdmiSignalPath.GetHashCode();
      hash = (hash*23) + this.EnableVgaOut.GetHashCode(); 
      return hash;
    }

    #endregion

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      builder.Append("HdmiSignalPath: ").AppendLine(this.HdmiSignalPath.ToString());
      builder.Append("EnableVgaOut: ").AppendLine(this.EnableVgaOut.ToString());

      return builder.ToString();
    }

    /// <summary>
    /// Virtual so that subclasses can return their own type. The protected overload copies the two
    /// value fields onto obj.
    /// </summary>
    public virtual Object DeepClone()
    {
      return DeepClone(new EncoderVideoOutData());
    }

    protected EncoderVideoOutData DeepClone(EncoderVideoOutData obj)
    {
      if (obj == null)
        return null;

      obj.HdmiSignalPath = this.HdmiSignalPath;
      obj.EnableVgaOut = this.EnableVgaOut;
      return obj;
    }
  }
}
