namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Multicast destination, made of the address as a string and the time-to-live. Tags 1 and 2 fix
  /// the wire layout.
  /// </summary>
  [ProtoContract]
  public class MulticastData : IEquatable<MulticastData>, IDeepCloneable
  {
    /// <summary>
    /// The address starts empty rather than null, and the TTL starts at 0, so a new instance fails
    /// IsValid until both are set.
    /// </summary>
    public MulticastData()
    {
      this.MulticastIPAddress = string.Empty;
    }
    [ProtoMember(1)]
    public String MulticastIPAddress { get; set; }
    [ProtoMember(2)]
    public Int32 MulticastTimeToLive { get; set; }



    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==(MulticastData left, MulticastData right)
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
    public static bool operator !=(MulticastData left, MulticastData right)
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
      return Equals(obj as MulticastData);
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals(MulticastData other)
    {
      if ((object)other == null) return false;
      if (ReferenceEquals(this, other)) return true;

      if (GetType() != other.GetType()) return false;

      // Addresses compare with ordinal string ==. Null equals only null, and null does not equal
      // an empty string here.
      bool isEqual = (this.MulticastIPAddress == other.MulticastIPAddress) &&
        (this.MulticastTimeToLive == other.MulticastTimeToLive);
      return isEqual;
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // A null address is skipped, so only the TTL shapes the hash in that case.
      int hash = 17;
      // needed for use in Generic collections as well as large data comparisons

      if (this.MulticastIPAddress != null) 
        hash = (hash*23) + this.MulticastIPAddress.GetHashCode();
      hash = (hash*23) + this.MulticastTimeToLive.GetHashCode(); 
      return hash;
    }

    #endregion

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      builder.Append("MulticastIPAddress: ").AppendLine(this.MulticastIPAddress != null ? this.MulticastIPAddress : "null");
      builder.Append("MulticastTimeToLive: ").AppendLine(this.MulticastTimeToLive.ToString());

      return builder.ToString();
    }
    /// <summary>
    /// The TTL only has to be non-zero, so negative values pass. The address only needs one
    /// non-whitespace character and is not parsed, so "abc" passes.
    /// </summary>
    public bool IsValid()
    {
      return (this.MulticastTimeToLive != 0) &&
        (!string.IsNullOrWhiteSpace(this.MulticastIPAddress));
    }

    public virtual Object DeepClone()
    {
      return DeepClone(new MulticastData());
    }

    protected MulticastData DeepClone(MulticastData obj)
    {
      if (obj == null)
        return null;

      // Strings are immutable, so sharing the address reference still gives an independent copy.
      obj.MulticastIPAddress = this.MulticastIPAddress;
      obj.MulticastTimeToLive = this.MulticastTimeToLive;
      return obj;
    }
  }
}
