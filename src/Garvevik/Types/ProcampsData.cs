/*
 * Holds four integer picture adjustments, brightness, contrast, saturation and hue, as a
 * protobuf-net contract, with value equality, a hash over all four, a labelled text dump and a
 * DeepClone that copies them into a new instance.
 */
using System;
using System.Text;

using ProtoBuf;

namespace Garvevik.Types;

[ProtoContract]

public class ProcampsData : IEquatable<ProcampsData>, IDeepCloneable
{
    /// <summary>
    /// All four values stay at 0; DeepClone also starts from this constructor.
    /// </summary>
    public ProcampsData()
    {
    }

    /// <summary>
    /// Arguments come in brightness, contrast, saturation, hue order while Hue holds tag 1, so
    /// callers must follow the parameter order rather than the tag order.
    /// </summary>
    public ProcampsData(int brightness, int contrast, int saturation, int hue)
    {
        Brightness = brightness;
        Contrast = contrast;
        Saturation = saturation;
        Hue = hue;
    }

    [ProtoMember(1)]
    public int Hue { get; set; }

    [ProtoMember(2)]
    public int Brightness { get; set; }

    [ProtoMember(3)]
    public int Contrast { get; set; }

    [ProtoMember(4)]
    public int Saturation { get; set; }

    public static bool operator ==(ProcampsData left, ProcampsData right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(ProcampsData left, ProcampsData right) => !(left == right);

    public override bool Equals(object obj)
    {
        return Equals(obj as ProcampsData);
    }

    public bool Equals(ProcampsData other)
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

        // Returns false on null or a differing runtime type before comparing the four integers.
        return (Brightness == other.Brightness &&
                Contrast == other.Contrast &&
                Saturation == other.Saturation &&
                Hue == other.Hue);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        unchecked
        {
            // Int32 hashes to its own value, so all-zero settings give 17 * 23 = 391, then 8993,
            // 206839 and finally 4757297; fields fold in brightness, contrast, saturation, hue
            // order, so swapping two unequal values changes the result.
            var hash = 17;
            hash = hash * 23 + Brightness.GetHashCode();
            hash = hash * 23 + Contrast.GetHashCode();
            hash = hash * 23 + Saturation.GetHashCode();
            hash = hash * 23 + Hue.GetHashCode();

            return hash;
        }
    }

    ///<inheritdoc/>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder
                .Append("Brightness: ").AppendLine(Brightness.ToString())
                .Append("Contrast: ").AppendLine(Contrast.ToString())
                .Append("Saturation: ").AppendLine(Saturation.ToString())
                .Append("Hue: ").AppendLine(Hue.ToString())
                ;

        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    public virtual object DeepClone()
    {
        return DeepClone(new ProcampsData());
    }

    /// <summary>
    /// Copies all four values into obj and returns it, or null when obj is null; all are value
    /// types, so the copy is independent.
    /// </summary>
    protected ProcampsData DeepClone(ProcampsData obj)
    {
        if (obj == null)
        {
            return null;
        }

        obj.Brightness = this.Brightness;
        obj.Contrast = this.Contrast;
        obj.Saturation = this.Saturation;
        obj.Hue = this.Hue;

        return obj;
    }
}
