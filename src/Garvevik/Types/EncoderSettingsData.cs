/*
 * Holds an encoder's settings as a protobuf contract, extending the device settings with capture,
 * EDID, video-out, multicast, encoding, RTSP, recording and RS232 parts. Equality and hashing
 * chain onto the base class first and then fold in this class's fields. ToString and DeepClone
 * follow the same pattern, with the base fields handled before the encoder fields. A subclass can
 * reuse the protected DeepClone overload to fill its own instance.
 */
namespace Garvevik.Types
{
  using ProtoBuf;
  using System;
  using System.Linq;
  using System.Text;

  [ProtoContract]
  public class EncoderSettingsData : DeviceSettingsData, IEquatable<EncoderSettingsData>
  {
    public EncoderSettingsData()
    {
      // Every sub-object starts as an empty instance so callers can set nested values without null
      // checks. HdmiInEdid is the one member left null, and Action keeps its enum default.
      this.CaptureData = new CaptureData();
      this.HdmiInEdid = null;
      this.DefaultBitmapPath = string.Empty;
      this.EncoderVideoOut = new EncoderVideoOutData();
      this.Multicast = new MulticastData();
      this.EncodingData = new EncodingData();
      this.RTSP = new RtspData();
      this.Recording = new RecordingData();
      this.RS232 = new RS232Data();

    }
    [ProtoMember(1)]
    public CaptureData CaptureData { get; set; }
    [ProtoMember(2)]
    public Byte[] HdmiInEdid { get; set; }
    [ProtoMember(3)]
    public String DefaultBitmapPath { get; set; }
    [ProtoMember(4)]
    public EncoderVideoOutData EncoderVideoOut { get; set; }
    [ProtoMember(5)]
    public MulticastData Multicast { get; set; }
    [ProtoMember(6)]
    public EncodingData EncodingData { get; set; }
    [ProtoMember(7)]
    public RtspData RTSP { get; set; }
    [ProtoMember(8)]
    public StreamAction Action { get; set; }
    [ProtoMember(9)]
    public RecordingData Recording { get; set; }
    [ProtoMember(10)]
    public RS232Data RS232 { get; set; }
  

    #region Equality operators, Equals override and GetHashCode override
    /// <summary>
    /// Indicates whether the left object is equal to the right object
    /// </summary>
    /// <param name="left">The object to the left of the == operator</param>
    /// <param name="right">The object to the right of the == operator</param>
    /// <returns>true if equal</returns>
    public static bool operator ==(EncoderSettingsData left, EncoderSettingsData right)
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
    public static bool operator !=(EncoderSettingsData left, EncoderSettingsData right)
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
      return Equals(obj as EncoderSettingsData);
    }

    /// <summary>
    /// Indicates whether the object is equal to another instance's data
    /// </summary>
    public bool Equals(EncoderSettingsData other)
    {
      if ((object)other == null) return false;
      if (ReferenceEquals(this, other)) return true;

      // Exact type match means a subclass instance never equals a plain EncoderSettingsData, even
      // with identical fields.
      if (GetType() != other.GetType()) return false;

      // The base comparison runs first, and the sub-objects are compared with their == operators,
      // which short-circuit on the first mismatch.
      bool isEqual = base.Equals((DeviceSettingsData)other) &&
        (this.CaptureData == other.CaptureData) &&
        (this.EncoderVideoOut == other.EncoderVideoOut) &&
        (this.Multicast == other.Multicast) &&
        (this.EncodingData == other.EncodingData) &&
        (this.RTSP == other.RTSP) &&
        (this.Action == other.Action) &&
        (this.Recording == other.Recording) &&
        (this.RS232 == other.RS232);
      if (isEqual)
      {
        // Null and empty paths count as the same, so a path of null equals a path of "" here.
        if (string.IsNullOrEmpty(this.DefaultBitmapPath))
        {
          isEqual = string.IsNullOrEmpty(other.DefaultBitmapPath);
        }
        else
        {
          isEqual = this.DefaultBitmapPath == other.DefaultBitmapPath;
        }
      }

      if (isEqual)
      {
        // Two null EDIDs leave isEqual true; exactly one null makes the settings unequal.
        if (this.HdmiInEdid == null && other.HdmiInEdid != null)
        {
          isEqual = false;
        }
        else if (this.HdmiInEdid != null && other.HdmiInEdid == null)
        {
          isEqual = false;
        }
        else if (this.HdmiInEdid != null && other.HdmiInEdid != null)
        {
          // The length check avoids walking arrays that cannot match; SequenceEqual then compares
          // byte by byte.
          if (this.HdmiInEdid.Length != other.HdmiInEdid.Length)
          {
            isEqual = false;
          }
          else
          {
            isEqual = System.Linq.Enumerable.SequenceEqual(this.HdmiInEdid, other.HdmiInEdid);
          }
        }
      }
      return isEqual;
    }

    /// <summary>
    /// Gets the hash code for this instance
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
      // Each field folds in as hash*23 + fieldHash, starting from the base hash; int overflow
      // wraps in an unchecked context. A null sub-object is skipped rather than adding a constant.
      int hash = base.GetHashCode();
      // needed for use in Generic collections as well as large data comparisons

      if (this.CaptureData != null)
        hash = (hash * 23) + this.CaptureData.GetHashCode();
      if (this.EncoderVideoOut != null)
        hash = (hash * 23) + this.EncoderVideoOut.GetHashCode();
      if (this.Multicast != null)
        hash = (hash * 23) + this.Multicast.GetHashCode();
      if (this.EncodingData != null)
        hash = (hash * 23) + this.EncodingData.GetHashCode();
      if (this.RTSP != null)
        hash = (hash * 23) + this.RTSP.GetHashCode();
      // Action is a value type, so it is always mixed in, with no null check.
      hash = (hash * 23) + this.Action.GetHashCode();
      if (this.Recording != null)
        hash = (hash * 23) + this.Recording.GetHashCode();
      if (this.DefaultBitmapPath != null)
        hash = (hash * 23) + this.DefaultBitmapPath.GetHashCode();
      // EDID bytes are hashed only when there are at least 16 of them, so a 2-byte array adds
      // nothing. For bytes b0, b1, ... the inner value starts at 17 and becomes 17*23 +
      // b0.GetHashCode(), then that times 23 plus b1's hash, and so on.
      if ((this.HdmiInEdid != null) && (this.HdmiInEdid.Length >= 16))
      {
        int data = 17;
        foreach (var element in this.HdmiInEdid)
        {
          data = (data * 23) + element.GetHashCode();
        }
        hash = (hash * 23) + data;
      }
      return hash;
    }

    #endregion

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      const string nullString = "null";

      // call base.ToString to dump those fields
      builder.Append(base.ToString());

      builder.AppendLine("CaptureData:");
      // Sub-object text is appended without a newline, so each nested ToString supplies its own
      // line endings.
      builder.Append(this.CaptureData != null ? this.CaptureData.ToString() : nullString);
      builder.Append("HdmiInEdid: ");
      // Bytes print as two-digit uppercase hex, each followed by a space, so {0x0A, 0xFF} gives
      // "0A FF ". A null or zero-length array prints "None".
      if (this.HdmiInEdid != null && this.HdmiInEdid.Length > 0)
      {
        foreach (byte b in this.HdmiInEdid)
        {
          builder.Append(b.ToString("X2")).Append(" ");
        }
      }
      else
      {
        builder.Append("None");
      }
      builder.AppendLine();
      builder.Append("DefaultBitmapPath: ").AppendLine(this.DefaultBitmapPath != null ? this.DefaultBitmapPath : nullString);
      builder.AppendLine("EncoderVideoOut:");
      builder.Append(this.EncoderVideoOut != null ? this.EncoderVideoOut.ToString() : nullString);
      builder.AppendLine("Multicast:");
      builder.Append(this.Multicast != null ? this.Multicast.ToString() : nullString);
      builder.AppendLine("EncodingData:");
      builder.Append(this.EncodingData != null ? this.EncodingData.ToString() : nullString);
      builder.AppendLine("RTSP:");
      builder.Append(this.RTSP != null ? this.RTSP.ToString() : nullString);
      builder.Append("Action: ").AppendLine(this.Action.ToString());
      builder.Append("Recording: ").AppendLine(this.Recording != null ? this.Recording.ToString() : nullString);
      builder.Append("Rs232: ").AppendLine(this.RS232 != null ? this.RS232.ToString() : nullString);

      return builder.ToString();
    }

    public override Object DeepClone()
    {
      // A fresh instance goes to the protected overload, which fills it field by field.
      return DeepClone(new EncoderSettingsData());
    }

    protected EncoderSettingsData DeepClone(EncoderSettingsData obj)
    {
      // A null target yields null instead of throwing.
      if (obj == null)
        return null;

      // Base fields are copied into the same target before the encoder fields, so the clone is
      // complete across both levels.
      base.DeepClone(obj);

      // Each sub-object is cloned through its own DeepClone and cast back; a null source stays
      // null in the copy.
      obj.CaptureData = this.CaptureData != null ? this.CaptureData.DeepClone() as CaptureData : null;
      obj.EncoderVideoOut = this.EncoderVideoOut != null ? this.EncoderVideoOut.DeepClone() as EncoderVideoOutData : null;
      // The path string is shared rather than copied, since strings are immutable.
      obj.DefaultBitmapPath = this.DefaultBitmapPath;
      obj.Multicast = this.Multicast != null ? this.Multicast.DeepClone() as MulticastData : null;
      obj.EncodingData = this.EncodingData != null ? this.EncodingData.DeepClone() as EncodingData : null;
      obj.RTSP = this.RTSP != null ? this.RTSP.DeepClone() as RtspData : null;
      obj.Action = this.Action;
      obj.Recording = this.Recording != null ? this.Recording.DeepClone() as RecordingData : null;
      obj.RS232 = this.RS232 != null ? this.RS232.DeepClone() as RS232Data : null;

      if (this.HdmiInEdid != null)
      {
        // A new array is allocated so that changing the clone's EDID bytes never alters the
        // source.
        obj.HdmiInEdid = new byte[this.HdmiInEdid.Length];
        Array.Copy(this.HdmiInEdid, obj.HdmiInEdid, this.HdmiInEdid.Length);
      }
      else
      {
        obj.HdmiInEdid = null;
      }

      return obj;
    }
  }
}
