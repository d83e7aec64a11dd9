using System.Globalization;
using ProtoBuf;

namespace Garvevik.Types;

/// <summary>
/// Describes a low level result of a mde2-api operation.
/// </summary>
[ProtoContract]
[ProtoInclude(1, typeof(LowLevelStreamResult))]
public class LowLevelResult : DeviceResult
{
    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelResult"/> class.
    /// </summary>
    public LowLevelResult()
    {
        // Only Error is set here; the success or failure value and the details come from whatever
        // the base parameterless constructor leaves. A deserializer uses this constructor and then
        // overwrites the members it reads.
        Error = LowLevelErrorCode.Success;
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    public LowLevelResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source) : base(deviceSerialNumber, errorCode == LowLevelErrorCode.Success ? ResultValue.Success : ResultValue.Failure, source)
    {
        // Value is derived from this code in the base call: Success gives ResultValue.Success, and
        // every other code gives ResultValue.Failure. Keep the two consistent if either is
        // changed.
        Error = errorCode;

        // Default details pair the derived value with the code, formatted invariantly so the text
        // doesn't change with the thread culture. For a successful code this reads as the success
        // value, a colon, then the code name.
        Details = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", Value, Error);
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="innerResult">The result of any nested operations</param>
    public LowLevelResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source,
        Result innerResult) : base(deviceSerialNumber, errorCode == LowLevelErrorCode.Success ? ResultValue.Success : ResultValue.Failure, source, innerResult)
    {
        // Same success or failure mapping as above, applied before the inner result is attached by
        // the base.
        Error = errorCode;

        Details = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", Value, Error);
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="details">The details of the operation's</param>
    public LowLevelResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source, string details) : base(deviceSerialNumber, errorCode == LowLevelErrorCode.Success ? ResultValue.Success : ResultValue.Failure, source, details)
    {
        // Caller-supplied details are kept as given; no default text is built here.
        Error = errorCode;
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="LowLevelResult"/> class to hold the specified result.
    /// </summary>
    /// <param name="deviceSerialNumber">The operation's resulting device serial number</param>
    /// <param name="errorCode">The operation's resulting <see cref="LowLevelErrorCode"/></param>
    /// <param name="source">The source of a low-level failure</param>
    /// <param name="details">Any details describing the failure.</param>
    /// <param name="innerResult">The result of any nested operations</param>
    public LowLevelResult(string deviceSerialNumber, LowLevelErrorCode errorCode, ResultSource source, string details,
        Result innerResult) : base(deviceSerialNumber, errorCode == LowLevelErrorCode.Success ? ResultValue.Success : ResultValue.Failure, source, details, innerResult)
    {
        Error = errorCode;
    }

    /// <summary>
    /// Gets the operation's resulting <see cref="LowLevelErrorCode"/>.
    /// </summary>
    [ProtoMember(2)]
    public LowLevelErrorCode Error { get; set; }

    public override bool Equals(object obj) => base.Equals(obj) && Error == ((LowLevelResult)obj).Error;

    public override int GetHashCode() => HashCode.Combine(base.GetHashCode(), Error);

    /// <inheritdoc />
    public override object DeepClone()
    {
        // A fresh instance of this exact type is filled, so a clone of a plain low level result
        // never becomes a subclass.
        return DeepClone(new LowLevelResult());
    }

    /// <summary>
    /// Overrideable deep clone method called by the base class. Do mot use outside of the <see cref="LowLevelResult"/> type.
    /// </summary>
    /// <param name="obj">Object to deep clone the values into</param>
    protected LowLevelResult DeepClone(LowLevelResult obj)
    {
        // A null target yields null instead of throwing.
        if (obj == null)
            return null;

        // Base members are copied first and Error after, so this type's value is what ends up in
        // the clone.
        base.DeepClone(obj);

        obj.Error = Error;
        return obj;
    }

    /// <inheritdoc />
    protected override void AppendToString(System.Text.StringBuilder builder)
    {
        // Base text comes first and the code is appended after it, so subclasses can append
        // further text at the end.
        base.AppendToString(builder);

        builder.AppendFormat(" (LowLevelErrorCode: {0})", Error);
    }
}
