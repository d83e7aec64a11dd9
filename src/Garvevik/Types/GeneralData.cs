namespace Garvevik.Types
{
  using ProtoBuf;
  using System;

  /// <summary>
  /// Device-wide marks, boot partition and system time. Tags 1 to 8 fix the wire layout.
  /// </summary>
  [ProtoContract]
  public class GeneralData : IEquatable<GeneralData>, IDeepCloneable
  {
    /// <summary>
    /// Time starts at DateTime.MinValue, so it is never null on a new instance.
    /// </summary>
    public GeneralData()
    {
      this.Time = new SystemTime(DateTime.MinValue);
    }
    [ProtoMember(1)]
    public PartitionSelect BootPartition { get; set; }
    [ProtoMember(2)]
    public Int64 InfoMark { get; set; }
    [ProtoMember(3)]
    public Int64 SettingsMark { get; set; }
    [ProtoMember(4)]
    public Int64 StatisticsMark { get; set; }
    [ProtoMember(5)]
    public Int64 BootMark { get; set; }
    [ProtoMember(6)]
    public Int64 GeneralMark { get; set; }
    [ProtoMember(7)]
    public Int64 UserAccountMark { get; set; }
    [ProtoMember(8)]
    public SystemTime Time { get; set; }

    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==(GeneralData left, GeneralData right)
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
    public static bool operator !=(GeneralData left, GeneralData right)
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
      return Equals(obj as GeneralData);
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals(GeneralData other)
    {
      if ((object)other == null) return false;
      if (ReferenceEquals(this, other)) return true;

      if (GetType() != other.GetType()) return false;

      // Equality covers the boot partition and the six marks. Time takes no part, so two records
      // that differ only in Time are equal. The hash also leaves Time out, which keeps the two
      // consistent.
      return (this.BootPartition == other.BootPartition) &&
        (this.InfoMark == other.InfoMark) &&
        (this.SettingsMark == other.SettingsMark) &&
        (this.StatisticsMark == other.StatisticsMark) &&
        (this.BootMark == other.BootMark) &&
        (this.GeneralMark == other.GeneralMark) &&
        (this.UserAccountMark == other.UserAccountMark);
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // With every field at 0, the value goes 17, 391, ..., 2516610113 (which wraps to
      // -1778357183), and after the seventh step it ends at 2047457751.
      int hash = 17;
      // needed for use in Generic collections as well as large data comparisons

      hash = (hash*23) + this.BootPartition.GetHashCode();
      hash = (hash*23) + this.InfoMark.GetHashCode();
      hash = (hash*23) + this.SettingsMark.GetHashCode();
      hash = (hash*23) + this.StatisticsMark.GetHashCode();
      hash = (hash*23) + this.BootMark.GetHashCode();
      hash = (hash*23) + this.GeneralMark.GetHashCode();
      hash = (hash*23) + this.UserAccountMark.GetHashCode();
      return hash;
    }

    #endregion

    public virtual Object DeepClone()
    {
      return DeepClone(new GeneralData());
    }

    protected GeneralData DeepClone(GeneralData obj)
    {
      if (obj == null)
        return null;

      // The marks are values and copy directly. Time is cloned, so the copy does not share it with
      // the source.
      obj.BootPartition = this.BootPartition;
      obj.InfoMark = this.InfoMark;
      obj.SettingsMark = this.SettingsMark;
      obj.StatisticsMark = this.StatisticsMark;
      obj.BootMark = this.BootMark;
      obj.GeneralMark = this.GeneralMark;
      obj.UserAccountMark = this.UserAccountMark;
      obj.Time = this.Time != null ? this.Time.DeepClone() as SystemTime : null;
      return obj;
    }
  }
}
