/*
 * Holds the options for one recording: the path, domain and file name prefix, the file format, an
 * optional cap on file length and an optional start/stop schedule. Equals, GetHashCode and
 * ToString treat some fields as conditional. Fmp4Requested counts only for MP4, MaxFileDuration
 * only when LimitFileDuration is set, and the two times only when IsRecordingScheduled is set.
 * Copies go through the protected DeepClone overload, which fills an instance the caller supplies.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SV2.Common;

namespace SV2.Types
{
  [Serializable]
  [DataContract]
  public class RecorderSettings : IEquatable<RecorderSettings>, IDeepCloneable
  {
    public const int MaxFmp4IFrameInterval = 180;

    /// <summary>
    /// Seeds the schedule with the current local time cut down to the minute, with a stop time one
    /// hour later. For example, at 14:37:52 this gives 14:37:00 to 15:37:00. Domain starts empty
    /// rather than null.
    /// </summary>
    public RecorderSettings()
    {
      var now = DateTime.Now;
      StartRecordingTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
      StopRecordingTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddHours(1);
      Domain = string.Empty;
    }

    [DataMember]
    public string RecordingPath { get; set; }

    [DataMember]
    public string Domain { get; set; }

    [DataMember]
    public string FileNamePrefix { get; set; }

    [DataMember]
    public UserAction UserAction { get; set; }

    [DataMember]
    public bool LimitFileDuration { get; set; } = true;

    [DataMember]
    public TimeSpan MaxFileDuration { get; set; } = TimeSpan.FromMinutes(30);

    [DataMember]
    public bool IsRecordingScheduled { get; set; }

    [DataMember]
    public DateTime StartRecordingTime { get; set; }

    [DataMember]
    public DateTime StopRecordingTime { get; set; }

    [DataMember(IsRequired = false)]
    public ActionButtonID ActionButtonID { get; set; } = ActionButtonID.None;

    [DataMember(IsRequired = false)]
    public RecordingFileFormat FileFormat { get; set; } = RecordingFileFormat.MP4;

    [DataMember(IsRequired = false)]
    public bool Fmp4Requested { get; set; } = false;

    public static bool operator ==(RecorderSettings left, RecorderSettings right)
    {
      if (ReferenceEquals(left, right))
      {
        return true;
      }

      if ((left is null) || (right is null))
      {
        return false;
      }

      return left.Equals(right);
    }

    public static bool operator !=(RecorderSettings left, RecorderSettings right)
    {
      return !(left == right);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as RecorderSettings);
    }

    public bool Equals(RecorderSettings other)
    {
      if (other is null)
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

      // The flags are compared here first. By the time the conditional checks below run, both
      // sides agree on format, duration limit and scheduling, so testing only this instance's
      // flags keeps the comparison symmetric.
      bool result = ((RecordingPath == other.RecordingPath) &&
                     (FileNamePrefix == other.FileNamePrefix) &&
                     (FileFormat == other.FileFormat) &&
                     (Domain == other.Domain) &&
                     (LimitFileDuration == other.LimitFileDuration) &&
                     (UserAction == other.UserAction) &&
                     (ActionButtonID == other.ActionButtonID)&&
                     (IsRecordingScheduled == other.IsRecordingScheduled));

      // Fmp4Requested only matters for MP4. For any other format, two settings that differ just in
      // this flag are equal.
      if (result && FileFormat == RecordingFileFormat.MP4)
      {
        result = Fmp4Requested == other.Fmp4Requested;
      }

      // When LimitFileDuration is off, differing MaxFileDuration values are ignored.
      if (result && LimitFileDuration)
      {
        result = MaxFileDuration == other.MaxFileDuration;
      }

      // Times stored while unscheduled are ignored, so two unscheduled settings with different
      // start or stop times compare equal.
      if (result && IsRecordingScheduled)
      {
        result = (StartRecordingTime == other.StartRecordingTime) &&
                 (StopRecordingTime == other.StopRecordingTime);
      }

      return result;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Null and whitespace-only paths both hash as 0. The hash contract still holds because
        // equal paths always hash alike.
        int hash = string.IsNullOrWhiteSpace(RecordingPath) ? 0 : RecordingPath.GetHashCode();
        hash = hash.Append(string.IsNullOrWhiteSpace(FileNamePrefix) ? 0 : FileNamePrefix.GetHashCode());
        hash = hash.Append(LimitFileDuration.GetHashCode());
        hash = hash.Append(UserAction.GetHashCode());
        hash = hash.Append(ActionButtonID.GetHashCode());
        hash = hash.Append(IsRecordingScheduled.GetHashCode());
        hash = hash.Append(FileFormat.GetHashCode());
        hash = hash.Append(Domain?.GetHashCode());

        // Each conditional field is hashed only under the same condition under which Equals checks
        // it. Values that Equals ignores therefore cannot make equal objects hash differently.
        if (FileFormat == RecordingFileFormat.MP4)
        {
          hash = hash.Append(Fmp4Requested.GetHashCode());
        }
        else
        {
          hash = hash.Append();
        }

        if (LimitFileDuration)
        {
          hash = hash.Append(MaxFileDuration.GetHashCode());
        }
        else
        {
          hash = hash.Append();
        }


        // The start and stop times feed the hash only when scheduled, matching Equals. Otherwise
        // the hash is shifted in their place.
        if (IsRecordingScheduled)
        {
          hash = hash.Append(StartRecordingTime.GetHashCode());
          hash = hash.Append(StopRecordingTime.GetHashCode());
        }
        else
        {
          hash = (hash << 4) | (hash >> 28);
        }

        return hash;
      }
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "User action = {3}, Action button ID = {5}, Path = {0}, Domain= {8}, Filename prefix = {1} File format = {6} FMP4 option = {7}, File duration limit = {2}, Scheduled Recording = {4}",
                           string.IsNullOrWhiteSpace(RecordingPath) ? "None" : RecordingPath,
                           string.IsNullOrWhiteSpace(FileNamePrefix) ? "None" : FileNamePrefix,
                           LimitFileDuration ? MaxFileDuration.ToString() : "None",
                           UserAction,
                           IsRecordingScheduled ? "From " + StartRecordingTime.ToString("G") + " to " + StopRecordingTime.ToString("G") : "None",
                           ActionButtonID,
                           FileFormat,
                           Fmp4Requested,
                           string.IsNullOrWhiteSpace(Domain) ? "None" : Domain);
    }

    public virtual object DeepClone()
    {
      var result = new RecorderSettings();
      return DeepClone(result);
    }

    //This method is called automatically during de-serialization
    //to set the state of the instance.
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context)
    {
      // Runs before the members are read, so a payload that omits the optional FileFormat member
      // ends up as MP4.
      FileFormat = RecordingFileFormat.MP4;
    }

    /// <summary>
    /// Copies every field into obj and returns it, including the fields Equals skips; a null obj
    /// gives null. Because the target is passed in, a subclass can supply its own instance and
    /// reuse this copy.
    /// </summary>
    protected RecorderSettings DeepClone(RecorderSettings obj)
    {
      if (obj == null)
      {
        return null;
      }

      obj.RecordingPath = RecordingPath;
      obj.Domain = Domain;
      obj.FileNamePrefix = FileNamePrefix;
      obj.FileFormat = FileFormat;
      obj.Fmp4Requested = Fmp4Requested;
      obj.LimitFileDuration = LimitFileDuration;
      obj.MaxFileDuration = MaxFileDuration;
      obj.UserAction = UserAction;
      obj.ActionButtonID = ActionButtonID;
      obj.IsRecordingScheduled = IsRecordingScheduled;
      obj.StartRecordingTime = StartRecordingTime;
      obj.StopRecordingTime = StopRecordingTime;

      return obj;
    }
  }
}
