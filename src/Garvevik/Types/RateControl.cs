/*
 * Holds two boolean flags and six integers paired as minimum and maximum for the I, P and B
 * suffixes, as an eight-field protobuf-net contract. Equality and hashing cover all eight fields,
 * ToString lists them one per line, and DeepClone copies them into a new instance through a
 * protected overload that derived classes can reuse.
 */
using System;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types;

[ProtoContract]
public class RateControl : IEquatable<RateControl>, IDeepCloneable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RateControl"/> class.
    /// </summary>
    public RateControl()
    {

    }

    [ProtoMember(1)]
    public bool AllowFrameSkipping { get; set; }

    [ProtoMember(2)]
    public bool AllowFillingBits { get; set; }

    /// <summary>
    /// Tags 3 to 8 alternate minimum and maximum for each suffix; these numbers fix the wire
    /// layout.
    /// </summary>
    [ProtoMember(3)]
    public int QPMinI { get; set; }

    [ProtoMember(4)]
    public int QPMaxI { get; set; }

    [ProtoMember(5)]
    public int QPMinP { get; set; }

    [ProtoMember(6)]
    public int QPMaxP { get; set; }

    [ProtoMember(7)]
    public int QPMinB { get; set; }

    [ProtoMember(8)]
    public int QPMaxB { get; set; }

    public static bool operator ==(RateControl left, RateControl right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(RateControl left, RateControl right) => !(left == right);

    public override bool Equals(object obj)
    {
        return Equals(obj as RateControl);
    }

    public bool Equals(RateControl other)
    {
        var otherNullCheck = other is null;
        if (otherNullCheck)
        {
            return false;
        }

        var referenceCheck = ReferenceEquals(this, other);
        if (referenceCheck)
        {
            return true;
        }

        var typeNullCheck = GetType() != other.GetType();
        if (typeNullCheck)
        {
            return false;
        }

        // Integers are compared before the two flags; the order only affects how soon a mismatch
        // returns false, not the result.
        return (QPMinI == other.QPMinI &&
                QPMaxI == other.QPMaxI &&
                QPMinP == other.QPMinP &&
                QPMaxP == other.QPMaxP &&
                QPMinB == other.QPMinB &&
                QPMaxB == other.QPMaxB &&
                AllowFrameSkipping == other.AllowFrameSkipping &&
                AllowFillingBits == other.AllowFillingBits);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        unchecked
        {
            // Worked example: with both flags false and every limit 0, each of the eight steps
            // multiplies by 23 and adds nothing, so the result is 17 * 23^8 wrapped to 32 bits
            // under unchecked.
            var hash = 17;
            hash = hash * 23 + QPMinI.GetHashCode();
            hash = hash * 23 + QPMaxI.GetHashCode();
            hash = hash * 23 + QPMinP.GetHashCode();
            hash = hash * 23 + QPMaxP.GetHashCode();
            hash = hash * 23 + QPMinB.GetHashCode();
            hash = hash * 23 + QPMaxB.GetHashCode();
            // A true flag adds 1 at its step: for AllowFrameSkipping that 1 is multiplied by 23
            // once more, while for AllowFillingBits it is added last.
            hash = hash * 23 + AllowFrameSkipping.GetHashCode();
            hash = hash * 23 + AllowFillingBits.GetHashCode();

            return hash;
        }
    }

    ///<inheritdoc/>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder
                .Append("QPMinI: ").AppendLine(QPMinI.ToString())
                .Append("QPMaxI: ").AppendLine(QPMaxI.ToString())
                .Append("QPMinP: ").AppendLine(QPMinP.ToString())
                .Append("QPMaxP: ").AppendLine(QPMaxP.ToString())
                .Append("QPMinB: ").AppendLine(QPMinB.ToString())
                .Append("QPMaxB: ").AppendLine(QPMaxB.ToString())
                .Append("AllowFrameSkipping: ").AppendLine(AllowFrameSkipping.ToString())
                .Append("AllowFillingBits: ").AppendLine(AllowFillingBits.ToString());
        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    public virtual object DeepClone()
    {
        return DeepClone(new RateControl());
    }

    /// <summary>
    /// Copies all eight values into obj and returns it, or null when obj is null; all are value
    /// types, so the copy is fully independent.
    /// </summary>
    protected RateControl DeepClone(RateControl obj)
    {
        if (obj == null)
        {
            return null;
        }

        obj.QPMinI = this.QPMinI;
        obj.QPMaxI = this.QPMaxI;
        obj.QPMinP = this.QPMinP;
        obj.QPMaxP = this.QPMaxP;
        obj.QPMinB = this.QPMinB;
        obj.QPMaxB = this.QPMaxB;
        obj.AllowFrameSkipping = this.AllowFrameSkipping;
        obj.AllowFillingBits = this.AllowFillingBits;

        return obj;
    }
}
