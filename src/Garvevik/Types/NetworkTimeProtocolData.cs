/*
 * Carries an on/off flag and a server address as a two-field protobuf-net contract, with value
 * equality, hashing, a labelled text dump and DeepClone following the same pattern as the sibling
 * types.
 */
using System;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types;
[ProtoContract]
public class NetworkTimeProtocolData : IEquatable<NetworkTimeProtocolData>, IDeepCloneable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkTimeProtocolData"/> class.
    /// </summary>
    public NetworkTimeProtocolData()
    {
        ServerAddress = string.Empty;
    }

    [ProtoMember(1)]
    public bool Enable { get; set; }

    [ProtoMember(2)]
    public string ServerAddress { get; set; }

    public static bool operator ==(NetworkTimeProtocolData left, NetworkTimeProtocolData right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(NetworkTimeProtocolData left, NetworkTimeProtocolData right) => !(left == right);

    public override bool Equals(object obj)
    {
        return Equals(obj as NetworkTimeProtocolData);
    }

    public bool Equals(NetworkTimeProtocolData other)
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

        // ServerAddress is compared by ordinal value, so a null address and an empty one are
        // unequal here even though they hash alike.
        return (Enable == other.Enable &&
                ServerAddress == other.ServerAddress);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        unchecked
        {
            var hash = 17;
            hash = hash * 23 + Enable.GetHashCode();

            // Null and empty addresses are both skipped, so with Enable false either case leaves
            // the result at 17 * 23 + 0 = 391.
            if (!string.IsNullOrEmpty(ServerAddress))
            {
                hash = hash * 23 + ServerAddress.GetHashCode();
            }


            return hash;
        }
    }

    ///<inheritdoc/>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        // The address line is labelled Server, and a null address prints as an empty value because
        // AppendLine with null writes only the line break.
        stringBuilder
                .Append("Enable: ").AppendLine(Enable.ToString())
                .Append("Server: ").AppendLine(ServerAddress is not null ? ServerAddress : null)
                ;

        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    public virtual object DeepClone()
    {
        return DeepClone(new NetworkTimeProtocolData());
    }

    /// <summary>
    /// Copies both fields into obj and returns it, or null when obj is null; the string reference
    /// is shared, which cannot leak changes because strings are immutable.
    /// </summary>
    protected NetworkTimeProtocolData DeepClone(NetworkTimeProtocolData obj)
    {
        if (obj == null)
        {
            return null;
        }

        obj.Enable = this.Enable;
        obj.ServerAddress = this.ServerAddress;

        return obj;
    }
}
