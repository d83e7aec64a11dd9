namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Encoder statistics built on DeviceStatistics. The class also acts as its own
  /// IEqualityComparer, so an instance can be passed to collections that take a comparer.
  /// </summary>
  [ProtoContract]
  public class EncoderStatistics : DeviceStatistics, IEqualityComparer< EncoderStatistics >, IEquatable< EncoderStatistics >
  {
    [ProtoMember(1)]
    public EncodingStreamStatistics StreamStatistics { get; set; } 

    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==( EncoderStatistics left, EncoderStatistics right )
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
    public static bool operator !=( EncoderStatistics left, EncoderStatistics right )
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
      return Equals( obj as EncoderStatistics );
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals( EncoderStatistics other )
    {
      if( (object)other == null ) return false;
      if( ReferenceEquals( this, other ) ) return true;

      if( GetType() != other.GetType() ) return false;

      // Equal when the base statistics match and both StreamStatistics are null or equal by value.
      return base.Equals((DeviceStatistics)other) &&
        ( this.StreamStatistics == other.StreamStatistics );
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      int hash = base.GetHashCode(); // needed for use in Generic collections as well as large data comparisons
      
      // A null StreamStatistics adds nothing, so the result stays the base hash.
      if( this.StreamStatistics != null )
        hash = ( hash * 23 ) + this.StreamStatistics.GetHashCode();
      return hash;
    }

    #endregion

    /// <summary>
    /// Comparer form: two nulls are equal, and a null never equals a non-null.
    /// </summary>
    public bool Equals(EncoderStatistics encoderStatistics1, EncoderStatistics encoderStatistics2)
    {
      if (encoderStatistics1 != null) return encoderStatistics1.Equals(encoderStatistics2);
      else return encoderStatistics2 == null;
    }
    
    /// <summary>
    /// Null maps to 0, to match the comparer's Equals, which accepts null arguments.
    /// </summary>
    public int GetHashCode(EncoderStatistics encoderStatistics)
    {
      if(encoderStatistics != null) return encoderStatistics.GetHashCode();
      else return 0;
    }

    public override Object DeepClone()
    {
      return DeepClone(new EncoderStatistics());
    }

    protected EncoderStatistics DeepClone(EncoderStatistics obj)
    {
      if (obj == null)
        return null;

      // Base fields are copied first. StreamStatistics is cloned, so the copy shares no nested
      // object with the source.
      base.DeepClone(obj);
      if(this.StreamStatistics != null)
      {
        obj.StreamStatistics = this.StreamStatistics.DeepClone() as EncodingStreamStatistics;
      }
      else
      {
        obj.StreamStatistics = null;
      }    
      return obj;
    }
  }
}
