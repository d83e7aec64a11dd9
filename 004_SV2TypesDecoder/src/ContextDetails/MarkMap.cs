using System;
using System.Collections.Generic;
using System.Linq;

using ServiceStack;

using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// The MarkMap is a Dictionary of Marks.
    /// It is used to map a key (string) to a Mark value (ulong) representing
    /// the device context versioning (Mark).
    /// The key is a device Context sub-system identifier string,
    /// and the Mark value is its current version.
    /// When performing a request having a MarkMap field, pass the last client MarkMap (except on the first request pass an empty MarkMap).
    /// The device updated MarkMap is always returned inside the Context Data type (each response returning a Context).
    /// When a device Context sub-system hasn't changed, the MarkMap is useful to optimize
    /// the size of responses that are being returned.
    ///
    /// These are the returned Sub-System identifier keys: 
    ///     General.BootKey: Key for the boot mark representing the device reboot count. If the client boot mark doesn't match the device boot mark, all other marks are ignored, and the full context is returned.
    ///     General.UserAccountKey: Key for the user accout mark. That mark is incremented each time a user account is modified. 
    ///     Info.StaticInformationKey: Key for the static information mark, representing the change count to the StaticInformation field, defined in the info field within the Context. 
    ///     Info.VersionsInformationKey: Key for the version information mark, representing the change count to the VersionsInformation field, defined in the info field within the Context. 
    ///     Info.GenericInformationKey: Key for the generic information mark, representing the change count to the GenericInformation field, defined in the info field within the Context. 
    ///     Info.PipelineInformationKey: Key for the pipeline mark, representing the change count to the PipelineInformation field, defined in the info field within the Context. 
    ///     Info.StreamInformationKey: Key for the stream mark, representing the change count to the StreamInformation field, defined in the info field within the Context. 
    ///     SettingsKey: Key for the settings mark, representing the change count to the Settings field in the Context. 
    ///     StatisticsKey: Key for the context statistic mark, representing the change count to the Statistics field in the Context. 
    ///     NewLogsKey: Key for the context's new logs mark.
    /// </summary>
    [Serializable]
    [Api("The MarkMap is a Dictionary of Marks. It is used to map a key (string) to a Mark value (ulong) representing the device context versioning (Mark). The key is a device Context sub-system identifier string, and the Mark value is its current version. When performing a request having a MarkMap field, pass the last client MarkMap (except on the first request pass an empty MarkMap). The device updated MarkMap is always returned inside the Context Data type (each response returning a Context). When a device Context sub-system hasn't changed, the MarkMap is useful to optimize the size of responses that are being returned.\n\nThese are the returned Sub-System identifier keys: \n    General.BootKey: Key for the boot mark representing the device reboot count. If the client boot mark doesn't match the device boot mark, all other marks are ignored, and the full context is returned.\n    General.UserAccountKey: Key for the user accout mark. That mark is incremented each time a user account is modified. \n    Info.StaticInformationKey: Key for the static information mark, representing the change count to the StaticInformation field, defined in the info field within the Context. \n    Info.VersionsInformationKey: Key for the version information mark, representing the change count to the VersionsInformation field, defined in the info field within the Context. \n    Info.GenericInformationKey: Key for the generic information mark, representing the change count to the GenericInformation field, defined in the info field within the Context. \n    Info.PipelineInformationKey: Key for the pipeline mark, representing the change count to the PipelineInformation field, defined in the info field within the Context. \n    Info.StreamInformationKey: Key for the stream mark, representing the change count to the StreamInformation field, defined in the info field within the Context. \n    SettingsKey: Key for the settings mark, representing the change count to the Settings field in the Context. \n    StatisticsKey: Key for the context statistic mark, representing the change count to the Statistics field in the Context. \n    NewLogsKey: Key for the context's new logs mark.\n")]
    public class MarkMap : Dictionary<string, ulong>, IEquatable<MarkMap>, IDeepCloneable
    {
        // These key strings go over the wire and must match the ones the device sends; renaming
        // one turns off change tracking for that part.
        public const string GeneralBootKey = "General.BootKey";
        public const string GeneralUserAccountKey = "General.UserAccountKey";
        public const string StaticInformationKey = "Info.StaticInformationKey";
        public const string VersionsInformationKey = "Info.VersionsInformationKey";
        public const string GenericInformationKey = "Info.GenericInformationKey";
        public const string PipelineInformationKey = "Info.PipelineInformationKey";
        public const string StreamInformationKey = "Info.StreamInformationKey";
        public const string SettingsKey = "SettingsKey";
        public const string StatisticsKey = "StatisticsKey";
        public const string NewLogsKey = "NewLogsKey";

        public MarkMap()
        {

        }

        // Copies the entries of the given dictionary; a null argument yields an empty map.
        public MarkMap(Dictionary<string, ulong> dictionary)
        {
            AddDictionary(dictionary);
        }

        public static bool operator ==(MarkMap left, MarkMap right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(MarkMap left, MarkMap right) => !(left == right);

        // A new map built from the entries is enough for a full copy, since keys are strings and
        // values are ulong.
        public static MarkMap DeepClone(Dictionary<string, ulong> dictionary) => new MarkMap(dictionary);

        public override bool Equals(object obj) => Equals(obj as MarkMap);

        public bool Equals(MarkMap other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Entries are compared in enumeration order, so two maps with the same contents can
            // compare unequal if their insertion order differs.
            return this.SequenceEqual(other);
        }

        // Builds the hash from keys and values in enumeration order, the same order that Equals
        // relies on.
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            foreach (var item in this)
            {
                hashCodeBuilder
                    .Add(item.Key.GetHashCode())
                    .Add(item.Value.GetHashCode());
            }
            return hashCodeBuilder;
        }

        public object DeepClone() => DeepClone(this);

        private void AddDictionary(Dictionary<string, ulong> dictionary)
        {
            if (dictionary != null)
            {
                foreach (var pair in dictionary)
                {
                    // Add throws on a duplicate key; a source Dictionary can hold no duplicates,
                    // so this cannot occur while copying from one.
                    Add(pair.Key, pair.Value);
                }
            }
        }
    }
}
