/*
 * Turns monitor events into flat, serializable records and back again. Three factory methods build
 * a Discovery, Removal or Update record, and the implicit conversion rebuilds a
 * MonitoringProgressInfo from any of them. Addresses are stored as strings: the first becomes the
 * UnitUri and the others are added to it. The context is stored as JSON next to its
 * assembly-qualified type name, and playback must be able to resolve that name to restore the
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Text;

namespace SV2Client.Internal
{
	/// <summary>
	/// One line of a monitoring recording (JSON): a unit discovered, removed, or a progress item of
	/// the monitor. The context travels as JSON with its type name, so that playback gets back the
	/// same type. Played back, it is the progress item it records.
	/// </summary>
	internal sealed class MonitoringProgressRecording
	{
		public enum RecordType
		{
			Discovery,
			Removal,
			Update
		}

		public DateTime RecordingTime { get; set; }
		public RecordType RecordingType { get; set; }
		public string Urn { get; set; }
		public string Uuid { get; set; }
		/// <summary>
		/// Nullable because a Removal record sets only the time, the type and the uuid.
		/// </summary>
		public bool? IsPresent { get; set; }
		public List<string> Uris { get; set; }
		public UnitResponsiveness? Responsiveness { get; set; }
		public string ContextType { get; set; }
		public string Context { get; set; }

		public static MonitoringProgressRecording CreateDiscoveryRecord(DateTime recordingTime, string urn, string uuid, bool isPresent, UnitUri uri)
		{
			return new MonitoringProgressRecording { RecordingTime = recordingTime, RecordingType = RecordType.Discovery, Urn = urn, Uuid = uuid, IsPresent = isPresent, Uris = ToStrings(uri) };
		}

		public static MonitoringProgressRecording CreateRemovalRecord(DateTime recordingTime, string uuid)
		{
			return new MonitoringProgressRecording { RecordingTime = recordingTime, RecordingType = RecordType.Removal, Uuid = uuid };
		}

		public static MonitoringProgressRecording CreateRecordFromProgress(DateTime recordingTime, MonitoringProgressInfo progress)
		{
			// The context is serialized with its runtime type rather than as object, so the fields
			// of the actual type are written; that same type is named in ContextType.
			return new MonitoringProgressRecording
			{
				RecordingTime = recordingTime,
				RecordingType = RecordType.Update,
				Uuid = progress.Uuid,
				IsPresent = progress.IsPresentOnNetwork,
				Uris = ToStrings(progress.Uri),
				Responsiveness = progress.Responsiveness,
				ContextType = progress.Context?.GetType().AssemblyQualifiedName,
				Context = progress.Context == null ? null : JsonSerializer.SerializeToString(progress.Context, progress.Context.GetType())
			};
		}

		/// <summary>
		/// The record type, time and Urn are not carried over, so a Discovery or Removal record
		/// converts into progress holding only the fields it set.
		/// </summary>
		public static implicit operator MonitoringProgressInfo(MonitoringProgressRecording recording)
		{
			UnitUri uri = null;
			if (recording.Uris != null && recording.Uris.Count > 0)
			{
				// Example: Uris [a, b] gives a UnitUri built from a with b added; a null or empty
				// list gives a null address.
				uri = new UnitUri(recording.Uris[0]);
				foreach (var other in recording.Uris.Skip(1))
				{
					uri.AddUri(new Uri(other));
				}
			}
			// Type.GetType returns null for a name it cannot resolve, and the context then becomes
			// null instead of failing.
			var contextType = recording.ContextType == null ? null : Type.GetType(recording.ContextType);
			var context = contextType == null || recording.Context == null ? null : JsonSerializer.DeserializeFromString(recording.Context, contextType);
			return new MonitoringProgressInfo(recording.Uuid, recording.IsPresent, uri, recording.Responsiveness, context);
		}

		private static List<string> ToStrings(UnitUri uri)
		{
			// A null address gives a null list, which playback turns back into a null UnitUri.
			return uri?.Uris.Select(u => u.ToString()).ToList();
		}
	}
}
