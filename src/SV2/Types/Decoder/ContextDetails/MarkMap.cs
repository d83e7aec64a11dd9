using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// The MarkMap is a Dictionary of Marks. It is used to map a key (string) to a Mark value (ulong) representing the device context versioning (Mark).
    /// The key is a device Context sub-system identifier string, and the Mark value is its current version.
    /// When performing a request having a MarkMap field, pass the last client MarkMap (except on the first request pass an empty MarkMap).
    /// The device updated MarkMap is always returned inside the Context Data type (each response returning a Context).
    /// When a device Context sub-system hasn't changed, the MarkMap is useful to optimize the size of responses that are being returned.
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
    [System.Serializable]
    [ApiAttribute(Description = "The MarkMap is a Dictionary of Marks. It is used to map a key (string) to a Mark value (ulong) representing the device context versioning (Mark). " +
        "The key is a device Context sub-system identifier string, and the Mark value is its current version. " +
        "When performing a request having a MarkMap field, pass the last client MarkMap (except on the first request pass an empty MarkMap). " +
        "The device updated MarkMap is always returned inside the Context Data type (each response returning a Context). " +
        "When a device Context sub-system hasn't changed, the MarkMap is useful to optimize the size of responses that are being returned.\n" +
        "\nThese are the returned Sub-System identifier keys: \n" +
        "    General.BootKey: Key for the boot mark representing the device reboot count. If the client boot mark doesn't match the device boot mark, all other marks are ignored, and the full context is returned.\n" +
        "    General.UserAccountKey: Key for the user accout mark. That mark is incremented each time a user account is modified. \n" +
        "    Info.StaticInformationKey: Key for the static information mark, representing the change count to the StaticInformation field, defined in the info field within the Context. \n" +
        "    Info.VersionsInformationKey: Key for the version information mark, representing the change count to the VersionsInformation field, defined in the info field within the Context. \n" +
        "    Info.GenericInformationKey: Key for the generic information mark, representing the change count to the GenericInformation field, defined in the info field within the Context. \n" +
        "    Info.PipelineInformationKey: Key for the pipeline mark, representing the change count to the PipelineInformation field, defined in the info field within the Context. \n" +
        "    Info.StreamInformationKey: Key for the stream mark, representing the change count to the StreamInformation field, defined in the info field within the Context. \n" +
        "    SettingsKey: Key for the settings mark, representing the change count to the Settings field in the Context. \n" +
        "    StatisticsKey: Key for the context statistic mark, representing the change count to the Statistics field in the Context. \n" +
        "    NewLogsKey: Key for the context's new logs mark.\n")]
    public class MarkMap : Dictionary<String, UInt64>, IEquatable<MarkMap>, IDeepCloneable
    {

        #region Constants

        // These key strings are part of the device protocol; changing any of them breaks matching
        // with the marks the device returns.
        public const String GeneralBootKey = "General.BootKey";
        public const String GeneralUserAccountKey = "General.UserAccountKey";
        public const String StaticInformationKey = "Info.StaticInformationKey";
        public const String VersionsInformationKey = "Info.VersionsInformationKey";
        public const String GenericInformationKey = "Info.GenericInformationKey";
        public const String PipelineInformationKey = "Info.PipelineInformationKey";
        public const String StreamInformationKey = "Info.StreamInformationKey";
        public const String SettingsKey = "SettingsKey";
        public const String StatisticsKey = "StatisticsKey";
        public const String NewLogsKey = "NewLogsKey";

        #endregion

        #region Constructors

        public MarkMap() : base()
        {
        }
        // A null dictionary produces an empty map. Entries are copied, so later changes to the
        // source do not affect this map.
        public MarkMap(Dictionary<String, UInt64> dictionary) : base()
        {
            AddDictionary(dictionary);
        }

        #endregion

        #region Operators

        public static bool operator ==(MarkMap left, MarkMap right) => left?.Equals(right) ?? ((object) right == null);
        public static bool operator !=(MarkMap left, MarkMap right) => !(left == right);

        #endregion

        /// <summary>
        /// Deep clone a MarkMap.
        /// </summary>
        /// <returns>A deep cloned object.</returns>
        public static MarkMap DeepClone(Dictionary<String, UInt64> dictionary)
        {
            // Builds a new map from the source entries; keys and values are immutable, so this
            // copy is already deep.
            return new MarkMap(dictionary);
        }

        #region Equality

        public override bool Equals(object obj) => Equals(obj as MarkMap);
        public bool Equals(MarkMap other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // SequenceEqual compares in enumeration order, so two maps with the same entries added
            // in a different order can compare unequal.
            return this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            // The hash depends on enumeration order, which matches the order-sensitive Equals.
            foreach (var markMapsItem in this)
            {
                hashCodeBuilder.Add(markMapsItem.Key.GetHashCode());
                hashCodeBuilder.Add(markMapsItem.Value.GetHashCode());
            }

            return hashCodeBuilder;
        }

        #endregion

        #region IDeepCloneable

        public object DeepClone()     
        {
            return DeepClone(this);
        }

        #endregion

        #region Private methods

        // Uses Add, so a duplicate key would throw; a source Dictionary never holds duplicates, so
        // the copy is safe.
        private void AddDictionary(Dictionary<String, UInt64> dictionary)
        {
            if (dictionary != null)
            {
                foreach (var keyValuePair in dictionary)
                {
                    this.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        #endregion
    }
}
