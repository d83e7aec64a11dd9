/*
 * Holds an adapter's link state, speed and duplex mode as a three-field protobuf-net contract,
 * with value equality over all three fields, a 17/23 multiply-add hash, a labelled ToString and a
 * field-by-field DeepClone.
 */
using System;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types;

[ProtoContract]
public class NetworkStatus : IEquatable<NetworkStatus>, IDeepCloneable
{
    public NetworkStatus()
    {
        LinkStatus = false;
        Speed = 0;
        Duplex = NetworkDuplex.Unknown;
    }

    /// <summary>
    /// Parameters come in status, speed, duplex order, the same order as tags 1 to 3.
    /// </summary>
    public NetworkStatus(bool status, int speed, NetworkDuplex duplex)
    {
        LinkStatus = status;
        Speed = speed;
        Duplex = duplex;
    }
    [ProtoMember(1)]
    public bool LinkStatus { get; set; }
    [ProtoMember(2)]
    public int Speed { get; set; }
    [ProtoMember(3)]
    public NetworkDuplex Duplex { get; set; }

    public static bool operator ==(NetworkStatus left, NetworkStatus right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(NetworkStatus left, NetworkStatus right) => !(left == right);

    public override bool Equals(object obj)
    {
        return Equals(obj as NetworkStatus);
    }

    /// <summary>
    /// Returns false on null, true at once for the same reference, false when runtime types differ,
    /// and otherwise compares all three fields.
    /// </summary>
    public bool Equals(NetworkStatus other)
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

        return (LinkStatus == other.LinkStatus &&
                Speed == other.Speed &&
                Duplex == other.Duplex);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        unchecked
        {
            var hash = 17;

            // Worked example: link down and speed 0 give 17 * 23 + 0 = 391, then 391 * 23 + 0 =
            // 8993, before the duplex hash is folded in the same way.
            hash = hash * 23 + LinkStatus.GetHashCode();

            hash = hash * 23 + Speed.GetHashCode();

            hash = hash * 23 + Duplex.GetHashCode();


            return hash;
        }
    }

    ///<inheritdoc/>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder
                .Append("Link Status: ").AppendLine(LinkStatus.ToString())
                .Append("Speed: ").AppendLine(Speed.ToString())
                .Append("Duplex: ").AppendLine(Duplex.ToString())
                ;

        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    public virtual object DeepClone()
    {
        return DeepClone(new NetworkStatus());
    }

    /// <summary>
    /// Fills obj with this instance's three values and returns it, or null when obj is null; a
    /// derived class can pass its own instance to have these fields copied.
    /// </summary>
    protected NetworkStatus DeepClone(NetworkStatus obj)
    {
        if (obj == null)
        {
            return null;
        }

        obj.LinkStatus = this.LinkStatus;
        obj.Speed = this.Speed;
        obj.Duplex = this.Duplex;

        return obj;
    }
}
