/*
 * Holds recording settings: an enable flag, a file base name and path, an optional delayed start
 * with its time and duration, and a maximum file duration, as a seven-field protobuf-net contract.
 * DelayedStartTime is the only reference member besides the strings, so hashing, ToString and
 * DeepClone each check it for null, and DeepClone asks it for its own copy instead of sharing it.
 * The public DeepClone creates a default instance and fills it through the protected overload.
 */
using System;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types;

[ProtoContract]
public class RecordingData : IEquatable<RecordingData>, IDeepCloneable
{
    /// <summary>
    /// DelayedDuration defaults to 60, while MaxFileDuration stays 0 and DelayedStartTime stays
    /// null.
    /// </summary>
    public RecordingData()
    {
        BaseName = string.Empty;
        Path = string.Empty;
        DelayedDuration = 60;
    }

    [ProtoMember(1)]
    public bool Enable { get; set; }

    [ProtoMember(2)]
    public string BaseName { get; set; }

    [ProtoMember(3)]
    public string Path { get; set; }

    [ProtoMember(4)]
    public bool IsDelayed { get; set; }

    /// <summary>
    /// May be null; the hash, ToString and DeepClone below each check for that before using it.
    /// </summary>
    [ProtoMember(5)]
    public SystemTime DelayedStartTime { get; set; }

    [ProtoMember(6)]
    public int DelayedDuration { get; set; }

    [ProtoMember(7)]
    public int MaxFileDuration { get; set; }

    public static bool operator ==(RecordingData left, RecordingData right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(RecordingData left, RecordingData right) => !(left == right);

    public override bool Equals(object obj)
    {
        return Equals(obj as RecordingData);
    }

    public bool Equals(RecordingData other)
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

        // Strings compare by ordinal value, and DelayedStartTime goes through the == comparison
        // that SystemTime provides; the field order here differs from the tag order but not the
        // outcome.
        return (Enable == other.Enable &&
                BaseName == other.BaseName &&
                MaxFileDuration == other.MaxFileDuration &&
                Path == other.Path &&
                IsDelayed == other.IsDelayed &&
                DelayedStartTime == other.DelayedStartTime &&
                DelayedDuration == other.DelayedDuration);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        unchecked
        {
            var hash = 17;
            hash = hash * 23 + Enable.GetHashCode();

            if (BaseName is not null)
            {
                hash = hash * 23 + BaseName.GetHashCode();
            }

            hash = hash * 23 + MaxFileDuration.GetHashCode();

            if (Path is not null)
            {
                hash = hash * 23 + Path.GetHashCode();
            }

            hash = hash * 23 + IsDelayed.GetHashCode();

            // A null start time is skipped, so it adds no step at all; fields fold in Enable,
            // BaseName, MaxFileDuration, Path, IsDelayed, DelayedStartTime, DelayedDuration order.
            if (DelayedStartTime is not null)
            {
                hash = hash * 23 + DelayedStartTime.GetHashCode();
            }

            hash = hash * 23 + DelayedDuration.GetHashCode();

            return hash;
        }
    }

    ///<inheritdoc/>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        // BaseName and Path are appended directly, so a null value prints as an empty entry, while
        // a missing start time prints None.
        stringBuilder
                .Append("Enable: ").AppendLine(Enable.ToString())
                .Append("BaseName: ").AppendLine(BaseName)
                .Append("MaxFileDuration: ").AppendLine(MaxFileDuration.ToString())
                .Append("Path: ").AppendLine(Path)
                .Append("Delayed: ").AppendLine(IsDelayed.ToString())
                .Append("DelayedStartTime: ").AppendLine(DelayedStartTime is not null ? DelayedStartTime.ToString() : "None")
                .Append("DelayedDuration: ").AppendLine(DelayedDuration.ToString())
                ;
        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    public virtual object DeepClone()
    {
        return DeepClone(new RecordingData());
    }

    protected RecordingData DeepClone(RecordingData obj)
    {
        if (obj == null)
        {
            return null;
        }

        obj.Enable = this.Enable;
        obj.BaseName = this.BaseName;
        obj.MaxFileDuration = this.MaxFileDuration;
        obj.Path = this.Path;
        obj.IsDelayed = this.IsDelayed;
        // The start time is cloned through its own DeepClone, so edits to the copy's time do not
        // reach this instance; the as cast yields null if that clone is not a SystemTime.
        obj.DelayedStartTime = this.DelayedStartTime is null ? null : this.DelayedStartTime.DeepClone() as SystemTime; ;
        obj.DelayedDuration = this.DelayedDuration;

        return obj;
    }
}
