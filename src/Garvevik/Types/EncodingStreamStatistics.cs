namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Counters for one encoding stream. All six fields take part in equality and hashing, so two
  /// snapshots are equal only when every counter matches.
  /// </summary>
  [ProtoContract]
  public class EncodingStreamStatistics : IEqualityComparer< EncodingStreamStatistics >, IEquatable< EncodingStreamStatistics >, IDeepCloneable
  {
    [ProtoMember(1)]
    public EncoderState CurrentState { get; set; } 
    [ProtoMember(2)]
    public Int64 ElapsedTime { get; set; } 
    [ProtoMember(3)]
    public Int64 BitCountInLastSecond { get; set; } 
    [ProtoMember(4)]
    public Int64 FrameCountInLastSecond { get; set; } 
    [ProtoMember(5)]
    public Int64 TotalBitCount { get; set; } 
    [ProtoMember(6)]
    public Int64 TotalFrameCount { get; set; } 

    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==( EncodingStreamStatistics left, EncodingStreamStatistics right )
    {
      if( ReferenceEquals( left, null ) )
      {
        return ReferenceEquals( right, null );
      }
      return left.Equals( right );
    }

    /// <summary>
    /// Indicates whether the left object is not equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the != operator</param>
    /// <param name="right">The object to the right of the != operator</param>
    /// <returns>true if not equal</returns>
    public static bool operator !=( EncodingStreamStatistics left, EncodingStreamStatistics right )
    {
      return !( left == right );
    }

    /// <summary>
    /// Compares this instance to the passed object to check equivalence
    /// </summary>
    /// <param name="obj">The object to compare to this instance for equivalence</param>
    /// <returns>true if object is equal</returns>
    public override bool Equals( object obj )
    {
      return Equals( obj as EncodingStreamStatistics );
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals( EncodingStreamStatistics other )
    {
      if( (object)other == null ) return false;
      if( ReferenceEquals( this, other ) ) return true;

      if( GetType() != other.GetType() ) return false;

      // Plain value comparisons only. A difference in any single counter makes the snapshots
      // unequal.
      return ( this.CurrentState == other.CurrentState ) && 
        ( this.ElapsedTime == other.ElapsedTime ) && 
        ( this.TotalBitCount == other.TotalBitCount ) && 
        ( this.TotalFrameCount == other.TotalFrameCount ) && 
        ( this.BitCountInLastSecond == other.BitCountInLastSecond ) && 
        ( this.FrameCountInLastSecond == other.FrameCountInLastSecond );
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // Each Int64 hashes by combining its upper and lower 32 bits, so large counters still change
      // the result. With every field at 0, the value goes 17, 391, 8993, 206839, 4757297,
      // 109417831, and the sixth step wraps to -1778357183.
      int hash = 17; // needed for use in Generic collections as well as large data comparisons
      
      hash = ( hash * 23 ) + this.CurrentState.GetHashCode();    
      hash = ( hash * 23 ) + this.ElapsedTime.GetHashCode();    
      hash = ( hash * 23 ) + this.TotalBitCount.GetHashCode();    
      hash = ( hash * 23 ) + this.TotalFrameCount.GetHashCode();    
      hash = ( hash * 23 ) + this.BitCountInLastSecond.GetHashCode();    
      hash = ( hash * 23 ) + this.FrameCountInLastSecond.GetHashCode();    
      return hash;
    }

    #endregion

    /// <summary>
    /// Precondition: the first argument must be non-null, because Equals is called on it directly.
    /// </summary>
    public bool Equals(EncodingStreamStatistics encodingStreamStatistics1, EncodingStreamStatistics encodingStreamStatistics2)
    {
      return encodingStreamStatistics1.Equals(encodingStreamStatistics2);
    }
    
    /// <summary>
    /// Precondition: the argument must be non-null, because its own GetHashCode is called.
    /// </summary>
    public int GetHashCode(EncodingStreamStatistics encodingStreamStatistics)
    {
      return encodingStreamStatistics.GetHashCode();
    }

    public object DeepClone()
    {
      return DeepClone( new EncodingStreamStatistics() );
    }

    /// <summary>
    /// Every field is a value type, so copying each one gives a fully independent copy.
    /// </summary>
    protected EncodingStreamStatistics DeepClone( EncodingStreamStatistics obj )
    {
      if( obj == null )
        return null;

      obj.CurrentState = this.CurrentState;
      obj.ElapsedTime = this.ElapsedTime;
      obj.TotalBitCount = this.TotalBitCount;
      obj.TotalFrameCount = this.TotalFrameCount;
      obj.BitCountInLastSecond = this.BitCountInLastSecond;
      obj.FrameCountInLastSecond = this.FrameCountInLastSecond;

      return obj;
    }
  }
}
