using ProtoBuf;

namespace Garvevik.Types;

/// <summary>
/// Describes a low level result of a mde2-api operation for a specific stream.
/// </summary>
[ProtoContract]
public class LowLevelStreamResult : LowLevelResult
{
    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelStreamResult"/> class.
    /// </summary>
    public LowLevelStreamResult()
    {
        // A default stream is set so an instance built without a stream id, including one built by
        // the deserializer, still names a stream. Field 1 here is separate from the ProtoInclude
        // tag 1 on the parent, because the two are different contracts.
        StreamId = DecodeStreamId.Stream1;
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelStreamResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="streamId">The stream identifier the result is reporting for</param>
    public LowLevelStreamResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source, DecodeStreamId streamId) : base(deviceSerialNumber, errorCode, source)
    {
        // The error code, source and default details are handled by the parent. Only the stream is
        // added here.
        StreamId = streamId;
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelStreamResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="streamId">The stream identifier the result is reporting for</param>
    /// <param name="innerResult">The inner result of any nested operations</param>
    public LowLevelStreamResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source, DecodeStreamId streamId,
        Result innerResult) : base(deviceSerialNumber, errorCode, source, innerResult)
    {
        // The inner result is passed through to the parent unchanged, and only the stream is set
        // here.
        StreamId = streamId;
    }
    
    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelStreamResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="streamId">The stream identifier the result is reporting for</param>
    /// <param name="details">The details of the operation's</param>
    public LowLevelStreamResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source, DecodeStreamId streamId, string details) : base(deviceSerialNumber, errorCode, source, details)
    {
        // Caller details pass through as given, so they don't gain the default value-and-code
        // text.
        StreamId = streamId;
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelStreamResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="streamId">The stream identifier the result is reporting for</param>
    /// <param name="details">Any details describing the failure.</param>
    /// <param name="innerResult">The result of any nested operations</param>
    public LowLevelStreamResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source, DecodeStreamId streamId, string details,
        Result innerResult) : base(deviceSerialNumber, errorCode, source, details, innerResult)
    {
        // The stream is assigned last, after every parent member is set.
        StreamId = streamId;
    }
    
    /// <summary>
    /// Gets the stream identifier of the result.
    /// </summary>
    [ProtoMember(1)]
    public DecodeStreamId StreamId { get; set; }

    public override bool Equals(object obj) => base.Equals(obj) && StreamId == ((LowLevelStreamResult)obj).StreamId;

    public override int GetHashCode() => HashCode.Combine(base.GetHashCode(), StreamId);

    /// <inheritdoc />
    public override object DeepClone()
    {
        // Overrides the parent so the clone keeps this subtype and the stream id as well as the
        // code.
        return DeepClone(new LowLevelStreamResult());
    }

    /// <summary>
    /// Overrideable deep clone method called by the base class. Do mot use outside of the <see cref="LowLevelStreamResult"/> type.
    /// </summary>
    /// <param name="obj">Object to deep clone the values into</param>
    protected LowLevelStreamResult DeepClone(LowLevelStreamResult obj)
    {
        // Null input returns null, matching the parent overload.
        if (obj == null)
            return null;

        // The parent copy runs first and includes Error and the base members. This type then adds
        // only its own field.
        base.DeepClone(obj);

        obj.StreamId = StreamId;

        // Returns the same target object that was passed in, now holding copies of this result's
        // values.
        return obj;
    }

    /// <inheritdoc />
    protected override void AppendToString(System.Text.StringBuilder builder)
    {
        base.AppendToString(builder);
        
        // Appended after the parent text, so the stream follows the code, as in "
        // (LowLevelErrorCode: X) for Stream1".
        builder.AppendFormat(" for {0}", StreamId);
    }
}
