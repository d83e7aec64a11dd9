namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// GOP settings: the I-frame and P-frame intervals. Tags 1 and 2 fix the wire layout. Any Int32
  /// is stored as given, including zero and negative values, because nothing here checks the range.
  /// </summary>
  [ProtoContract]
  public class GroupOfPictures : IEquatable<GroupOfPictures>, IDeepCloneable
  {
    public GroupOfPictures()
    {
      
    }
    public GroupOfPictures(Int32 iframeInterval, Int32 pframeInterval)
    {
      this.IFrameInterval = iframeInterval;
      this.PFrameInterval = pframeInterval;
    }

    [ProtoMember(1)]
    public Int32 IFrameInterval { get; set; }
    [ProtoMember(2)]
    public Int32 PFrameInterval { get; set; }



    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==(GroupOfPictures left, GroupOfPictures right)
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
    public static bool operator !=(GroupOfPictures left, GroupOfPictures right)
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
      return Equals(obj as GroupOfPictures);
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals(GroupOfPictures other)
    {
      if ((object)other == null) return false;
      if (ReferenceEquals(this, other)) return true;

      if (GetType() != other.GetType()) return false;

      // Equal only when both intervals match.
      return (this.IFrameInterval == other.IFrameInterval) &&
        (this.PFrameInterval == other.PFrameInterval);
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // An Int32 hashes to its own value. For intervals 30 and 1: (17 * 23 + 30) = 421, then 421 *
      // 23 + 1 = 9684.
      int hash = 17;
      // needed for use in Generic collections as well as large data comparisons

      hash = (hash*23) + this.IFrameInterval.GetHashCode();
      hash = (hash*23) + this.PFrameInterval.GetHashCode();
      return hash;
    }

    #endregion

    /// <summary>
    /// Every line ends with a newline, and EncodingData.ToString depends on that to start its next
    /// heading on a new line.
    /// </summary>
    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      builder.Append("IFrameInterval: ").AppendLine(this.IFrameInterval.ToString());
      builder.Append("PFrameInterval: ").AppendLine(this.PFrameInterval.ToString());

      return builder.ToString();
    }

    public virtual Object DeepClone()
    {
      return DeepClone(new GroupOfPictures());
    }

    /// <summary>
    /// Both fields are values, so the copy is fully independent.
    /// </summary>
    protected GroupOfPictures DeepClone(GroupOfPictures obj)
    {
      if (obj == null)
        return null;

      obj.IFrameInterval = this.IFrameInterval;
      obj.PFrameInterval = this.PFrameInterval;
      return obj;
    }
  }
}
