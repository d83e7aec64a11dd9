/*
 * Defines protobuf-net serializable data types that describe a decoder device: its reported info
 * with fail-safe status, its settings per decode stream, its statistics, its output canvas, and
 * per-stream settings and reported info. DecoderInfoData, DecoderSettingsData and
 * DecoderStatistics extend device base types and hold dictionaries keyed by DecodeStreamId whose
 * values are the smaller types below. Because of this, equality, hashing, text output and deep
 * cloning cascade from each container into every entry. Each type's == operator handles a null
 * left operand and forwards to Equals, which requires an exact runtime type match before it
 * compares fields. Hashes fold fields as hash*23+fieldHash. DeepClone creates a fresh instance,
 * and in most types a protected overload fills it, chaining to base.DeepClone where a base type
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvevik.Types
{
   /// <summary>
   /// Fail-safe status for a decoder: on/off flag, file name and size, and partition free and total
   /// space, as its ToString labels them. DecoderInfoData holds one and compares it with ==, so
   /// this type's equality decides part of that container's equality.
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecoderFailsafeInfo : IEquatable<DecoderFailsafeInfo>, IDeepCloneable
   {
      /// <summary>
      /// The ProtoMember numbers are the wire tags protobuf-net uses to match fields, so changing
      /// one stops data written with the old number from reading back into that property.
      /// </summary>
      [ProtoBuf.ProtoMember(1)]
      public bool Active { get; set; }

      [ProtoBuf.ProtoMember(2)]
      public string FileName { get; set; }

      [ProtoBuf.ProtoMember(3)]
      public long FileSize { get; set; }

      [ProtoBuf.ProtoMember(4)]
      public long FreeSpaceSize { get; set; }

      [ProtoBuf.ProtoMember(5)]
      public long TotalSize { get; set; }

      public DecoderFailsafeInfo()
      {
         // FileName starts empty rather than null. ToString still prints "null" for it, because
         // its branch tests IsNullOrEmpty.
         FileName = string.Empty;
      }

      /// <summary>
      /// Left is checked with ReferenceEquals rather than ==, since == here would call this same
      /// operator again. Two nulls are equal; null against an instance is not.
      /// </summary>
      public static bool operator ==(DecoderFailsafeInfo left, DecoderFailsafeInfo right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecoderFailsafeInfo left, DecoderFailsafeInfo right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         // The as cast yields null for any object that is not a DecoderFailsafeInfo, and the typed
         // overload reports null as unequal.
         return Equals(obj as DecoderFailsafeInfo);
      }

      public bool Equals(DecoderFailsafeInfo other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         // Requires identical runtime types, so a derived instance never equals a base instance
         // with the same field values, which keeps the comparison symmetric.
         if (GetType() != other.GetType())
         {
            return false;
         }

         // FileName uses string ==, an ordinal value comparison in which two nulls are equal.
         return (Active == other.Active &&
                 FileSize == other.FileSize &&
                 FreeSpaceSize == other.FreeSpaceSize &&
                 TotalSize == other.TotalSize &&
                 FileName == other.FileName);
      }

      public override int GetHashCode()
      {
         // unchecked makes the multiply-and-add wrap on int overflow instead of throwing, whatever
         // the project's overflow-check setting.
         unchecked
         {
            int hash = 17;
            // Worked example: the seed 17 with Active false (bool hash 0) gives 17*23+0 = 391
            // before FileSize is folded in.
            hash = hash * 23 + Active.GetHashCode();
            hash = hash * 23 + FileSize.GetHashCode();
            hash = hash * 23 + FreeSpaceSize.GetHashCode();
            hash = hash * 23 + TotalSize.GetHashCode();

            // A null FileName contributes nothing. Equal objects still get equal hashes, because
            // they take the same branch.
            if (FileName != null)
            {
               hash = hash * 23 + FileName.GetHashCode();
            }

            return hash;
         }
      }

      public override string ToString()
      {
         var str = new System.Text.StringBuilder();
         str.Append("Fail-safe on: ").AppendLine(Active.ToString());
         // Both a null and an empty name print as the literal "null".
         if (!string.IsNullOrEmpty(FileName))
         {
            str.Append("Fail-safe file name: ").AppendLine(FileName.ToString());
         }
         else
         {
            str.AppendLine("Fail-safe file name: null");
         }
         str.Append("Fail-safe file size: ").AppendLine(FileSize.ToString());
         str.Append("Fail-safe partition free space: ").AppendLine(FreeSpaceSize.ToString());
         str.Append("Fail-safe partition total space: ").AppendLine(TotalSize.ToString());

         return str.ToString();
      }

      public object DeepClone()
      {
         // Hands a fresh instance to the protected overload. That overload copies every field, and
         // FileName is copied by reference, which is harmless because strings are immutable.
         return DeepClone(new DecoderFailsafeInfo());
      }

      /// <summary>
      /// Fills the given object rather than creating one, so a caller can supply the instance to
      /// fill. A null target returns null without copying anything.
      /// </summary>
      protected DecoderFailsafeInfo DeepClone(DecoderFailsafeInfo obj)
      {
         if (obj == null)
         {
            return null;
         }

         obj.Active = Active;
         obj.FileName = FileName;
         obj.FileSize = FileSize;
         obj.FreeSpaceSize = FreeSpaceSize;
         obj.TotalSize = TotalSize;
         return obj;
      }
   }

   /// <summary>
   /// Decoder-specific device info built on DeviceInfoData: the overall decoder state, the reported
   /// info and state for each stream id, and the fail-safe status.
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecoderInfoData : DeviceInfoData, IEquatable<DecoderInfoData>
   {
      /// <summary>
      /// Decoder device state.
      /// </summary>
      [ProtoBuf.ProtoMember(1)]
      public DecoderState State { get; set; }

      /// <summary>
      /// List of currently assigned video streams.
      /// </summary>
      [ProtoBuf.ProtoMember(2)]
      public Dictionary<DecodeStreamId, DecodeStreamInfoPair> InfoByStreamId { get; private set; }

      [ProtoBuf.ProtoMember(3)]
      public DecoderFailsafeInfo FailsafeInfo { get; set; }

      #region constructors
      public DecoderInfoData()
      {
         // DeviceType is a base-class member. Setting it here means every new decoder info
         // identifies itself as a decoder without help from the caller.
         DeviceType = DeviceType.Decoder;

         // Both members start non-null. Equals, GetHashCode, ToString and DeepClone still accept
         // null for them, since FailsafeInfo has a public setter and DeepClone can copy a null
         // dictionary.
         InfoByStreamId = new Dictionary<DecodeStreamId, DecodeStreamInfoPair>();
         FailsafeInfo = new DecoderFailsafeInfo();
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecoderInfoData left, DecoderInfoData right)
      {
         // Same null-safe pattern as the other types: a null left operand equals only a null right
         // operand.
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecoderInfoData left, DecoderInfoData right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecoderInfoData);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecoderInfoData"/> is equal to the current <see cref="T:DecoderInfoData"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecoderInfoData"/> to compare with the current <see cref="T:DecoderInfoData"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecoderInfoData"/> is equal to the current
      /// <see cref="T:DecoderInfoData"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecoderInfoData other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         // Base fields are compared first. The dictionary comparison runs only when they match, so
         // no per-entry work is done once a check has already failed.
         bool result = base.Equals(other);

         // SequenceEqual walks both dictionaries in enumeration order and compares each
         // KeyValuePair; a KeyValuePair's default equality compares key and value with their
         // Equals overrides. The result therefore depends on the order in which entries are
         // enumerated, not only on which entries exist.
         if (result)
         {
            // A null dictionary equals only another null one, so an empty dictionary and a null
            // one are unequal.
            if (InfoByStreamId == null)
            {
               result = other.InfoByStreamId == null;
            }
            else if (other.InfoByStreamId == null)
            {
               result = false;
            }
            else
               result = InfoByStreamId.SequenceEqual<KeyValuePair<DecodeStreamId, DecodeStreamInfoPair>>(other.InfoByStreamId);
         }

         // FailsafeInfo goes through DecoderFailsafeInfo's == operator, which treats two nulls as
         // equal and otherwise compares field values.
         return (result &&
                 State == other.State &&
                 FailsafeInfo == other.FailsafeInfo);
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecoderInfoData"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            // Seeds with the base hash so that device-level fields count. It then folds in State,
            // the fail-safe info when present, and each dictionary entry in enumeration order.
            int hash = base.GetHashCode();
            hash = hash * 23 + State.GetHashCode();

            if (FailsafeInfo != null)
            {
               hash = hash * 23 + FailsafeInfo.GetHashCode();
            }

            if (InfoByStreamId != null)
            {
               foreach (var d in InfoByStreamId)
               {
                  // EqualityComparer<T>.Default returns 0 for a null value and otherwise calls
                  // that type's GetHashCode override.
                  hash = hash * 23 + EqualityComparer<DecodeStreamId>.Default.GetHashCode(d.Key);
                  hash = hash * 23 + EqualityComparer<DecodeStreamInfoPair>.Default.GetHashCode(d.Value);
               }
            }

            return hash;
         }
      }
      #endregion

      #region Operations
      /// <summary>
      /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:DecoderInfoData"/>.
      /// </summary>
      /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:DecoderInfoData"/>.</returns>
      public override string ToString()
      {
         var str = new System.Text.StringBuilder();
         // Base text comes first, followed by the global state and then two lines per stream
         // entry.
         str.Append(base.ToString());
         str.Append("Global state: ").AppendLine(State.ToString());

         if (InfoByStreamId != null)
         {
            foreach (var streamInfo in InfoByStreamId)
            {
               str.Append("StreamId: ").AppendLine(streamInfo.Key.ToString());
               // A null stream value prints as "null" rather than throwing.
               str.Append("Stream info: ").AppendLine(streamInfo.Value != null ? streamInfo.Value.ToString() : "null");
            }
         }

         // Appended without a trailing line break, because DecoderFailsafeInfo.ToString already
         // ends each of its lines with one. A null fail-safe prints a bare "null".
         str.Append("Fail-safe: ").Append(FailsafeInfo != null ? FailsafeInfo.ToString() : "null");

         return str.ToString();
      }

      public override object DeepClone()
      {
         // Overrides the base DeepClone so the new object is a DecoderInfoData and the overload
         // below fills both base and decoder fields.
         return DeepClone(new DecoderInfoData());
      }

      protected DecoderInfoData DeepClone(DecoderInfoData obj)
      {
         if (obj == null)
         {
            return null;
         }

         // base.DeepClone copies the DeviceInfoData fields into obj first. The decoder fields are
         // assigned afterwards.
         base.DeepClone(obj);

         obj.State = State;

         // The fail-safe info is cloned rather than shared, so changing the copy's fail-safe data
         // leaves the source unchanged.
         obj.FailsafeInfo = FailsafeInfo != null ? FailsafeInfo.DeepClone() as DecoderFailsafeInfo : null;

         if (InfoByStreamId != null)
         {
            // A new dictionary replaces the one the constructor made. Each value is deep-cloned so
            // no DecodeStreamInfoPair is shared, while the keys are reused as they are.
            obj.InfoByStreamId = new Dictionary<DecodeStreamId, DecodeStreamInfoPair>();
            foreach (var d in InfoByStreamId)
            {
               obj.InfoByStreamId.Add(d.Key, d.Value != null ? d.Value.DeepClone() as DecodeStreamInfoPair : null);
            }
         }
         else
         {
            // Copies a null dictionary as null instead of keeping the constructor's empty one, so
            // under the null rules in Equals the clone still equals its source.
            obj.InfoByStreamId = null;
         }

         return obj;
      }
      #endregion
   }

   /// <summary>
   /// Decoder settings built on DeviceSettingsData: settings and an action for each stream id, the
   /// output canvas, and a fail-safe switch with a delay that ToString reports in milliseconds.
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecoderSettingsData : DeviceSettingsData, IEquatable<DecoderSettingsData>
   {
      #region protectedc variables
      /// <summary>
      /// With private setters, outside code can change entries but cannot replace or null out the
      /// dictionaries. The constructor creates both.
      /// </summary>
      [ProtoBuf.ProtoMember(1)]
      public Dictionary<DecodeStreamId, DecodeStreamData> StreamDataByStreamId { get; private set; }
      [ProtoBuf.ProtoMember(2)]
      public DecoderVideoOutData DecoderVideoOut { get; set; }
      [ProtoBuf.ProtoMember(3)]
      public Dictionary<DecodeStreamId, StreamAction> ActionByStreamId { get; private set; }
      [ProtoBuf.ProtoMember(4)]
      public bool EnableFailsafe { get; set; }
      /// <summary>
      /// Only meaningful while EnableFailsafe is true: Equals and GetHashCode ignore it otherwise.
      /// </summary>
      [ProtoBuf.ProtoMember(5)]
      public int FailsafeDelay { get; set; }
      #endregion

      #region constructors
      public DecoderSettingsData()
      {
         // The dictionaries and the canvas start non-null. EnableFailsafe and FailsafeDelay keep
         // their defaults of false and 0.
         StreamDataByStreamId = new Dictionary<DecodeStreamId, DecodeStreamData>();
         DecoderVideoOut = new DecoderVideoOutData();
         ActionByStreamId = new Dictionary<DecodeStreamId, StreamAction>();
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecoderSettingsData left, DecoderSettingsData right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecoderSettingsData left, DecoderSettingsData right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecoderSettingsData);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecoderSettingsData"/> is equal to the current <see cref="T:DecoderSettingsData"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecoderSettingsData"/> to compare with the current <see cref="T:DecoderSettingsData"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecoderSettingsData"/> is equal to the current
      /// <see cref="T:DecoderSettingsData"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecoderSettingsData other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         // DecoderVideoOut goes through DecoderVideoOutData's == operator, which accepts null on
         // either side.
         bool result = base.Equals(other) &&
            DecoderVideoOut == other.DecoderVideoOut &&
            EnableFailsafe == other.EnableFailsafe;
         if (result)
         {
            // This step relies on both dictionaries being non-null, as the constructor leaves
            // them. Entries are compared pairwise in enumeration order.
            result = StreamDataByStreamId.SequenceEqual<KeyValuePair<DecodeStreamId, DecodeStreamData>>(other.StreamDataByStreamId);
         }

         if (result)
         {
            result = ActionByStreamId.SequenceEqual<KeyValuePair<DecodeStreamId, StreamAction>>(other.ActionByStreamId);
         }

         // EnableFailsafe already matched above, so testing this side alone is enough. Example:
         // two settings with delays 100 and 500 compare equal when fail-safe is off, and unequal
         // when it is on.
         if (result && EnableFailsafe)
         {
            result = FailsafeDelay == other.FailsafeDelay;
         }

         return result;
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecoderSettingsData"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            // Base hash first, then the canvas, the entries of both dictionaries in enumeration
            // order, and the fail-safe flag.
            int hash = base.GetHashCode();
            if (DecoderVideoOut != null)
            {
               hash = hash * 23 + DecoderVideoOut.GetHashCode();
            }
            foreach (var d in StreamDataByStreamId)
            {
               hash = hash * 23 + EqualityComparer<DecodeStreamId>.Default.GetHashCode(d.Key);
               hash = hash * 23 + EqualityComparer<DecodeStreamData>.Default.GetHashCode(d.Value);
            }
            foreach (var d in ActionByStreamId)
            {
               hash = hash * 23 + EqualityComparer<DecodeStreamId>.Default.GetHashCode(d.Key);
               hash = hash * 23 + EqualityComparer<StreamAction>.Default.GetHashCode(d.Value);
            }
            hash = hash * 23 + EnableFailsafe.GetHashCode();
            // Mirrors Equals: the delay enters the hash only when fail-safe is on. The two
            // disabled settings from the Equals example therefore also hash alike, as equal
            // objects must.
            if (EnableFailsafe)
            {
               hash = hash * 23 + FailsafeDelay.GetHashCode();
            }
            return hash;
         }
      }
      #endregion

      #region Operations
      /// <summary>
      /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:DecoderSettingsData"/>.
      /// </summary>
      /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:DecoderSettingsData"/>.</returns>
      public override string ToString()
      {
         var str = new System.Text.StringBuilder();
         str.Append(base.ToString());

         // A missing video output or canvas prints "null". No line break follows the canvas text.
         str.Append("Canvas size: ");
         if (DecoderVideoOut != null && DecoderVideoOut.CanvasSize != null)
         {
            str.Append(DecoderVideoOut.CanvasSize.ToString());
         }
         else
         {
            str.Append("null");
         }

         foreach (KeyValuePair<DecodeStreamId, DecodeStreamData> streamData in StreamDataByStreamId)
         {
            str.Append("Stream id: ").AppendLine(streamData.Key.ToString());
            // A null stream value prints "null " followed by no line break.
            str.Append(streamData.Value != null ? streamData.Value.ToString() : "null ");
         }
         foreach (KeyValuePair<DecodeStreamId, StreamAction> actionByStreamId in ActionByStreamId)
         {
            // Each action prints a "Stream id:" line, then a line of the form key: action.
            str.Append("Stream id: ").
                AppendLine();
            str.Append(actionByStreamId.Key.ToString()).
                Append(": ").
                AppendLine(actionByStreamId.Value.ToString());
         }

         str.Append("Enable Fail-safe: ").AppendLine(EnableFailsafe.ToString());
         // The delay is printed even when fail-safe is off.
         str.Append("Fail-safe delay: ").Append(FailsafeDelay.ToString()).AppendLine(" ms");

         return str.ToString();
      }

      public override object DeepClone()
      {
         return DeepClone(new DecoderSettingsData());
      }

      /// <summary>
      /// The target's constructor-made dictionaries are cleared and refilled in place, so entries
      /// that a passed-in object already held are dropped.
      /// </summary>
      protected DecoderSettingsData DeepClone(DecoderSettingsData obj)
      {
         if (obj == null)
         {
            return null;
         }

         base.DeepClone(obj);

         obj.StreamDataByStreamId.Clear();
         foreach (var d in StreamDataByStreamId)
         {
            // Each stream value is deep-cloned, so the copy shares no DecodeStreamData with the
            // source.
            obj.StreamDataByStreamId.Add(d.Key, d.Value != null ? d.Value.DeepClone() as DecodeStreamData : null);
         }

         obj.ActionByStreamId.Clear();
         foreach (var d in ActionByStreamId)
         {
            // Actions are copied as they are, with no DeepClone call, unlike the stream data
            // above.
            obj.ActionByStreamId.Add(d.Key, d.Value);
         }

         obj.DecoderVideoOut = DecoderVideoOut != null ? DecoderVideoOut.DeepClone() as DecoderVideoOutData : null;
         obj.EnableFailsafe = EnableFailsafe;
         obj.FailsafeDelay = FailsafeDelay;

         return obj;
      }
      #endregion
   }

   /// <summary>
   /// Decoder statistics built on DeviceStatistics, holding decoding statistics for each stream id.
   /// It also serves as its own IEqualityComparer for collections that need one.
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecoderStatistics : DeviceStatistics, IEqualityComparer<DecoderStatistics>, IEquatable<DecoderStatistics>
   {
      #region protected member variables
      [ProtoBuf.ProtoMember(1)]
      public Dictionary<DecodeStreamId, DecodingStreamStatistics> StatisticsByStreamId { get; private set; }
      #endregion

      #region constructors
      public DecoderStatistics()
      {
         StatisticsByStreamId = new Dictionary<DecodeStreamId, DecodingStreamStatistics>();
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecoderStatistics left, DecoderStatistics right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecoderStatistics left, DecoderStatistics right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecoderStatistics);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecoderStatistics"/> is equal to the current <see cref="T:DecoderStatistics"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecoderStatistics"/> to compare with the current <see cref="T:DecoderStatistics"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecoderStatistics"/> is equal to the current
      /// <see cref="T:DecoderStatistics"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecoderStatistics other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         bool result = base.Equals(other);

         if (result)
         {
            // Entries are compared pairwise in enumeration order through KeyValuePair equality,
            // and only after the base fields match.
            result = StatisticsByStreamId.SequenceEqual<KeyValuePair<DecodeStreamId, DecodingStreamStatistics>>(other.StatisticsByStreamId);
         }

         return result;
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecoderStatistics"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            // Base hash first, then each key and value in enumeration order;
            // EqualityComparer.Default gives 0 for a null value.
            int hash = base.GetHashCode();
            foreach (var d in StatisticsByStreamId)
            {
               hash = hash * 23 + EqualityComparer<DecodeStreamId>.Default.GetHashCode(d.Key);
               hash = hash * 23 + EqualityComparer<DecodingStreamStatistics>.Default.GetHashCode(d.Value);
            }
            return hash;
         }
      }

      /// <summary>
      /// Comparer form: two nulls are equal, and a null first argument is unequal to any instance.
      /// The != here uses this class's null-safe operator.
      /// </summary>
      public bool Equals(DecoderStatistics decoderStatistics1, DecoderStatistics decoderStatistics2)
      {
         if (decoderStatistics1 != null)
         {
            return decoderStatistics1.Equals(decoderStatistics2);
         }
         return (decoderStatistics2 == null);
      }

      /// <summary>
      /// Returns 0 for null, so the comparer can hash null elements without throwing.
      /// </summary>
      public int GetHashCode(DecoderStatistics decoderStatistics)
      {
         if (decoderStatistics != null)
         {
            return decoderStatistics.GetHashCode();
         }
         return 0;
      }
      #endregion

      #region Operations
      public override object DeepClone()
      {
         return DeepClone(new DecoderStatistics());
      }

      /// <summary>
      /// Clears the target's dictionary and refills it, cloning each DecodingStreamStatistics so
      /// the copy shares no statistics object with the source.
      /// </summary>
      protected DecoderStatistics DeepClone(DecoderStatistics obj)
      {
         if (obj == null)
         {
            return null;
         }

         base.DeepClone(obj);

         obj.StatisticsByStreamId.Clear();
         foreach (var streamStat in StatisticsByStreamId)
         {
            obj.StatisticsByStreamId.Add(streamStat.Key, streamStat.Value != null ? streamStat.Value.DeepClone() as DecodingStreamStatistics : null);
         }

         return obj;
      }
      #endregion
   }

   /// <summary>
   /// DecoderVideoOutData
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecoderVideoOutData : IEquatable<DecoderVideoOutData>, IDeepCloneable
   {
      #region protectedc variables
      /// <summary>
      /// The output canvas size, the only value this type compares, hashes and clones.
      /// </summary>
      [ProtoBuf.ProtoMember(1)]
      public Size CanvasSize { get; set; }
      #endregion

      #region constructors
      /// <summary>
      /// Chains to the sized constructor with a default Size, so CanvasSize starts non-null.
      /// </summary>
      public DecoderVideoOutData() : this(new Size())
      {

      }
      public DecoderVideoOutData(Size canvasSize)
      {
         CanvasSize = canvasSize;
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecoderVideoOutData left, DecoderVideoOutData right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecoderVideoOutData left, DecoderVideoOutData right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecoderVideoOutData);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecoderVideoOutData"/> is equal to the current <see cref="T:DecoderVideoOutData"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecoderVideoOutData"/> to compare with the current <see cref="T:DecoderVideoOutData"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecoderVideoOutData"/> is equal to the current
      /// <see cref="T:DecoderVideoOutData"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecoderVideoOutData other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         // The comparison is delegated entirely to Size's == operator.
         return (CanvasSize == other.CanvasSize);
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecoderVideoOutData"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            int hash = 17;
            // A null canvas leaves the seed 17 as the whole hash.
            if (CanvasSize != null)
            {
               hash = hash * 23 + CanvasSize.GetHashCode();
            }
            return hash;
         }
      }
      #endregion

      #region DeepClone
      /// <summary>
      /// Creates the clone directly and deep-clones the canvas, so the copy owns its own Size
      /// object. A null canvas stays null.
      /// </summary>
      public object DeepClone()
      {
         DecoderVideoOutData clone = new DecoderVideoOutData();
         clone.CanvasSize = CanvasSize != null ? CanvasSize.DeepClone() as Size : null;
         return clone;
      }
      #endregion
   }

   /// <summary>
   /// Decoder settings for one stream: viewport and display window bounds with their enable flags,
   /// protocol and address, an audio switch, three int timing values and a stacking order.
   /// DecoderSettingsData holds one per stream id.
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecodeStreamData : IEquatable<DecodeStreamData>, IEqualityComparer<DecodeStreamData>, IDeepCloneable
   {
      #region protectedc variables
      [ProtoBuf.ProtoMember(1)]
      public bool EnableViewport { get; set; }
      [ProtoBuf.ProtoMember(2)]
      public Bounds Viewport { get; set; }
      [ProtoBuf.ProtoMember(3)]
      public StreamingProtocol StreamingProtocol { get; set; }
      [ProtoBuf.ProtoMember(4)]
      public string StreamAddress { get; set; }
      [ProtoBuf.ProtoMember(5)]
      public bool UseDisplayWindow { get; set; }
      [ProtoBuf.ProtoMember(6)]
      public Bounds DisplayWindow { get; set; }
      [ProtoBuf.ProtoMember(7)]
      public bool AudioOn { get; set; }
      [ProtoBuf.ProtoMember(8)]
      public int Latency { get; set; }
      [ProtoBuf.ProtoMember(9)]
      public int MaxLateness { get; set; }
      [ProtoBuf.ProtoMember(10)]
      public int RenderDelay { get; set; }
      [ProtoBuf.ProtoMember(11)]
      public int ZOrder { get; set; }
      #endregion

      #region constructors
      public DecodeStreamData()
      {
         // Both Bounds and the address start non-null. All three setters still accept null, which
         // the other members handle.
         Viewport = new Bounds();
         StreamAddress = string.Empty;
         DisplayWindow = new Bounds();
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecodeStreamData left, DecodeStreamData right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecodeStreamData left, DecodeStreamData right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecodeStreamData);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecodeStreamData"/> is equal to the current <see cref="T:DecodeStreamData"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecodeStreamData"/> to compare with the current <see cref="T:DecodeStreamData"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecodeStreamData"/> is equal to the current
      /// <see cref="T:DecodeStreamData"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecodeStreamData other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         // All eleven properties take part. The two Bounds go through their == operator even when
         // their enable flags are off, and the address uses string equality, where two nulls are
         // equal.
         return (Latency == other.Latency &&
              MaxLateness == other.MaxLateness &&
              RenderDelay == other.RenderDelay &&
              EnableViewport == other.EnableViewport &&
              Viewport == other.Viewport &&
              StreamingProtocol == other.StreamingProtocol &&
              StreamAddress == other.StreamAddress &&
              UseDisplayWindow == other.UseDisplayWindow &&
              DisplayWindow == other.DisplayWindow &&
              ZOrder == other.ZOrder &&
              AudioOn == other.AudioOn);
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecodeStreamData"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            // The value fields are folded in first. The address and the two Bounds come last and
            // are each skipped when null.
            int hash = 17;
            hash = hash * 23 + Latency.GetHashCode();
            hash = hash * 23 + MaxLateness.GetHashCode();
            hash = hash * 23 + RenderDelay.GetHashCode();
            hash = hash * 23 + EnableViewport.GetHashCode();
            hash = hash * 23 + StreamingProtocol.GetHashCode();
            hash = hash * 23 + UseDisplayWindow.GetHashCode();
            hash = hash * 23 + ZOrder.GetHashCode();
            hash = hash * 23 + AudioOn.GetHashCode();
            if (StreamAddress != null)
            {
               hash = hash * 23 + StreamAddress.GetHashCode();
            }
            if (Viewport != null)
            {
               hash = hash * 23 + Viewport.GetHashCode();
            }
            if (DisplayWindow != null)
            {
               hash = hash * 23 + DisplayWindow.GetHashCode();
            }
            return hash;
         }
      }

      /// <summary>
      /// Calls Equals on the first argument directly, so the first argument must be non-null; a
      /// null second argument just yields false.
      /// </summary>
      public bool Equals(DecodeStreamData decoderStreamData1, DecodeStreamData decoderStreamData2)
      {
         return decoderStreamData1.Equals(decoderStreamData2);
      }

      public int GetHashCode(DecodeStreamData decoderStreamData)
      {
         // Needs a non-null argument, because it calls the instance GetHashCode.
         return decoderStreamData.GetHashCode();
      }
      #endregion

      #region Operations
      /// <summary>
      /// Returns a <see cref="T:System.String"/> that represents the current.
      /// </summary>
      /// <returns>A <see cref="T:System.String"/> that represents the current.</returns>
      public override string ToString()
      {
         var str = new System.Text.StringBuilder();
         // A missing address or bounds prints "null". Bounds text is appended with no added line
         // break, so a null bound runs directly into the next label.
         string nullStr = "null";

         str.Append("Stream address: ").AppendLine(StreamAddress != null ? StreamAddress : nullStr);
         str.Append("Latency: ").AppendLine(Latency.ToString());
         str.Append("MaxLateness: ").AppendLine(MaxLateness.ToString());
         str.Append("RenderDelay: ").AppendLine(RenderDelay.ToString());
         str.AppendLine("Viewport:");
         str.Append(Viewport != null ? Viewport.ToString() : nullStr);
         str.Append("StreamingProtocol: ").AppendLine(StreamingProtocol.ToString());
         str.Append("UseDisplayWindow: ").AppendLine(UseDisplayWindow.ToString());
         str.AppendLine("DisplayWindow:");
         str.Append(DisplayWindow != null ? DisplayWindow.ToString() : nullStr);
         str.Append("Zorder: ").AppendLine(ZOrder.ToString());
         str.Append("AudioOn: ").AppendLine(AudioOn.ToString());

         return str.ToString();
      }

      /// <summary>
      /// Virtual, so a derived stream type can override it and pass its own instance to the
      /// protected overload.
      /// </summary>
      public virtual object DeepClone()
      {
         return DeepClone(new DecodeStreamData());
      }

      protected DecodeStreamData DeepClone(DecodeStreamData obj)
      {
         if (obj == null)
         {
            return null;
         }

         obj.Latency = Latency;
         obj.MaxLateness = MaxLateness;
         obj.RenderDelay = RenderDelay;
         obj.EnableViewport = EnableViewport;
         // Both Bounds are deep-cloned, so the copy's viewport and display window are separate
         // objects. The address string is copied by reference.
         obj.Viewport = Viewport != null ? Viewport.DeepClone() as Bounds : null;
         obj.StreamingProtocol = StreamingProtocol;
         obj.StreamAddress = StreamAddress;
         obj.UseDisplayWindow = UseDisplayWindow;
         obj.DisplayWindow = DisplayWindow != null ? DisplayWindow.DeepClone() as Bounds : null;
         obj.ZOrder = ZOrder;
         obj.AudioOn = AudioOn;

         return obj;
      }
      #endregion
   }

   /// <summary>
   /// Information reported about one decoded stream: frame size, frame rate, audio flag and source
   /// address. It forms the first half of a DecodeStreamInfoPair.
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecodeStreamInfo : IEquatable<DecodeStreamInfo>, IEqualityComparer<DecodeStreamInfo>, IDeepCloneable
   {
      #region protectedc variables
      /// <summary>
      /// Size of the streaming video.
      /// </summary>
      [ProtoBuf.ProtoMember(1)]
      public Size FrameSize { get; set; }
      [ProtoBuf.ProtoMember(2)]
      public bool AudioOn { get; set; }
      /// <summary>
      /// Address of the stream source.
      /// </summary>
      [ProtoBuf.ProtoMember(3)]
      public string Address { get; set; }
      /// <summary>
      /// Frame rate of the stream.
      /// </summary>
      [ProtoBuf.ProtoMember(5)]
      public double FrameRate { get; set; }
      #endregion

      #region constructors
      public DecodeStreamInfo()
      {
         // FrameSize and Address start non-null. FrameRate and AudioOn keep their defaults of 0
         // and false.
         FrameSize = new Size();
         Address = string.Empty;
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecodeStreamInfo left, DecodeStreamInfo right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecodeStreamInfo left, DecodeStreamInfo right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecodeStreamInfo);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecodeStreamInfo"/> is equal to the current <see cref="T:DecodeStreamInfo"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecodeStreamInfo"/> to compare with the current <see cref="T:DecodeStreamInfo"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecodeStreamInfo"/> is equal to the current
      /// <see cref="T:DecodeStreamInfo"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecodeStreamInfo other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         // FrameRate is a double compared exactly with ==, so a NaN rate never compares equal.
         bool result = (FrameSize == other.FrameSize &&
              FrameRate == other.FrameRate &&
              AudioOn == other.AudioOn &&
              Address == other.Address);

         return result;
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecodeStreamInfo"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            int hash = 17;
            hash = hash * 23 + FrameRate.GetHashCode();
            hash = hash * 23 + AudioOn.GetHashCode();
            if (FrameSize != null)
            {
               hash = hash * 23 + FrameSize.GetHashCode();
            }
            // Address is skipped when null or empty, so those two cases hash alike even though
            // Equals tells them apart. Equal objects still get equal hashes.
            if (!string.IsNullOrEmpty(Address))
            {
               hash = hash * 23 + Address.GetHashCode();
            }
            return hash;
         }
      }

      public bool Equals(DecodeStreamInfo decoderStreamInfo1, DecodeStreamInfo decoderStreamInfo2)
      {
         // Like the other comparer forms here, it requires a non-null first argument.
         return decoderStreamInfo1.Equals(decoderStreamInfo2);
      }

      public int GetHashCode(DecodeStreamInfo decoderStreamInfo)
      {
         return decoderStreamInfo.GetHashCode();
      }
      #endregion

      #region Operations
      /// <summary>
      /// Returns a <see cref="T:System.String"/> that represents the current.
      /// </summary>
      /// <returns>A <see cref="T:System.String"/> that represents the current.</returns>
      public override string ToString()
      {
         var str = new System.Text.StringBuilder();
         string nullStr = "null";

         // FrameSize text gets no line break of its own before the FrameRate label.
         str.Append("FrameSize: ").Append(FrameSize != null ? FrameSize.ToString() : nullStr);
         str.Append("FrameRate: ").AppendLine(FrameRate.ToString());
         str.Append("AudioOn: ").AppendLine(AudioOn.ToString());
         str.Append("Address: ").AppendLine(Address != null ? Address : nullStr);

         return str.ToString();
      }

      public virtual object DeepClone()
      {
         return DeepClone(new DecodeStreamInfo());
      }

      protected DecodeStreamInfo DeepClone(DecodeStreamInfo obj)
      {
         if (obj == null)
         {
            return null;
         }

         // FrameSize is deep-cloned. Address is a string and is copied by reference.
         obj.FrameSize = FrameSize != null ? FrameSize.DeepClone() as Size : null;
         obj.FrameRate = FrameRate;
         obj.AudioOn = AudioOn;
         obj.Address = Address;

         return obj;
      }
      #endregion
   }

   /// <summary>
   /// DecodeStreamInfoPair
   /// </summary>
   [ProtoBuf.ProtoContract]
   public class DecodeStreamInfoPair : IEquatable<DecodeStreamInfoPair>, IEqualityComparer<DecodeStreamInfoPair>, IDeepCloneable
   {
      #region protectedc variables
      /// <summary>
      /// Pairs the reported stream information with its DecodeStreamState. DecoderInfoData stores
      /// one pair per stream id.
      /// </summary>
      [ProtoBuf.ProtoMember(1)]
      public DecodeStreamInfo Information { get; set; }

      [ProtoBuf.ProtoMember(2)]
      public DecodeStreamState State { get; set; }
      #endregion

      #region constructors
      public DecodeStreamInfoPair()
      {
         // Both halves start as new instances. Equals, hashing, ToString and DeepClone still
         // accept null for either.
         Information = new DecodeStreamInfo();
         State = new DecodeStreamState();
      }
      #endregion

      #region IEquitable implementation
      public static bool operator ==(DecodeStreamInfoPair left, DecodeStreamInfoPair right)
      {
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      public static bool operator !=(DecodeStreamInfoPair left, DecodeStreamInfoPair right)
      {
         return !(left == right);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as DecodeStreamInfoPair);
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:DecodeStreamInfoPair"/> is equal to the current <see cref="T:DecodeStreamInfoPair"/>.
      /// </summary>
      /// <param name="other">The <see cref="T:DecodeStreamInfoPair"/> to compare with the current <see cref="T:DecodeStreamInfoPair"/>.</param>
      /// <returns><c>true</c> if the specified <see cref="T:DecodeStreamInfoPair"/> is equal to the current
      /// <see cref="T:DecodeStreamInfoPair"/>; otherwise, <c>false</c>.</returns>
      public bool Equals(DecodeStreamInfoPair other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         if (GetType() != other.GetType())
         {
            return false;
         }

         // Both halves go through their types' == operators; DecodeStreamInfo's accepts null on
         // either side.
         bool result = Information == other.Information &&
             State == other.State;

         return result;
      }

      /// <summary>
      /// Serves as a hash function for a <see cref="T:DecodeStreamInfoPair"/> object.
      /// </summary>
      /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
      public override int GetHashCode()
      {
         unchecked
         {
            int hash = 17;
            // A null half is skipped. For example, a pair whose Information is null hashes to
            // 17*23 + State's hash.
            if (Information != null)
            {
               hash = hash * 23 + Information.GetHashCode();
            }
            if (State != null)
            {
               hash = hash * 23 + State.GetHashCode();
            }
            return hash;
         }
      }

      public bool Equals(DecodeStreamInfoPair decodeStreamInfoPair1, DecodeStreamInfoPair decodeStreamInfoPair2)
      {
         return decodeStreamInfoPair1.Equals(decodeStreamInfoPair2);
      }

      public int GetHashCode(DecodeStreamInfoPair decodeStreamInfoPair)
      {
         return decodeStreamInfoPair.GetHashCode();
      }
      #endregion

      #region Operations
      /// <summary>
      /// Returns a <see cref="T:System.String"/> that represents the current.
      /// </summary>
      /// <returns>A <see cref="T:System.String"/> that represents the current.</returns>
      public override string ToString()
      {
         var str = new System.Text.StringBuilder();
         string nullStr = "null";

         // Neither half adds a line break here, so the layout comes from each part's own ToString.
         str.Append("Information: ").Append(Information != null ? Information.ToString() : nullStr);
         str.Append("State: ").Append(State != null ? State.ToString() : nullStr);

         return str.ToString();
      }

      public virtual object DeepClone()
      {
         return DeepClone(new DecodeStreamInfoPair());
      }

      protected DecodeStreamInfoPair DeepClone(DecodeStreamInfoPair obj)
      {
         if (obj == null)
         {
            return null;
         }

         // Each half is deep-cloned, so the copy shares neither the information object nor the
         // state object with the source.
         obj.Information = Information != null ? Information.DeepClone() as DecodeStreamInfo : null;
         obj.State = State != null ? State.DeepClone() as DecodeStreamState : null;

         return obj;
      }
      #endregion
   }
}
