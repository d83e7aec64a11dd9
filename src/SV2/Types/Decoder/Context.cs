/*
 * Holds a device context as a serializable data contract with value equality and deep cloning: a
 * versioning mark map, information, settings, new logs and statistics. Equality compares MarkMap
 * and NewLogs element by element and compares the other three members through their own ==
 * operators. GetHashCode uses the same five members, and DeepClone copies each member in turn.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Device Context state.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "Device Context state.")]
    public class Context : IEquatable<Context>, IDeepCloneable
    {
        #region operator ==, !=

        /// <summary>
        /// A null left operand gives true only when right is also null, so null == null is true and
        /// null == context is false. Otherwise the instance Equals decides.
        /// </summary>
        public static bool operator ==(Context left, Context right)
        {
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(Context left, Context right)
        {
            return !(left == right);
        }

        #endregion

        #region IEquatable<Context>

        public bool Equals(Context other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // MarkMap and NewLogs match when both are null, or when both are non-null with the
            // same elements in the same order. One null and one non-null is a mismatch. Info,
            // Settings and Statistics are compared through their types' == operators.
            return (MarkMap == null ? other.MarkMap == null : other.MarkMap != null && MarkMap.SequenceEqual(other.MarkMap)) &&
                this.Info == other.Info &&
                this.Settings == other.Settings &&
                (NewLogs == null ? other.NewLogs == null : other.NewLogs != null && NewLogs.SequenceEqual(other.NewLogs)) &&
                Statistics == other.Statistics;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Context);
        }

        public override int GetHashCode()
        {
            // Adds the five members Equals compares, in a fixed order. The builder is returned
            // through its conversion to int.
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(MarkMap);
            hashCodeBuilder.Add(Info);
            hashCodeBuilder.Add(Settings);
            hashCodeBuilder.Add(NewLogs);
            hashCodeBuilder.Add(Statistics);
            return hashCodeBuilder;
        }

        #endregion

        #region IDeepCloneable

        public object DeepClone()
        {
            // Every member is null-propagated, so a null member stays null in the copy. NewLogs
            // becomes a new array with each item cloned: for example, [log, null] becomes [clone
            // of log, null].
            return new Context()
            {
                MarkMap = MarkMap?.DeepCloneInferred(),
                Info = Info?.DeepCloneInferred(),
                Settings = this.Settings?.DeepCloneInferred(),
                NewLogs = NewLogs?.Select(p => (LogMessage)p?.DeepCloneInferred())?.ToArray(),
                Statistics = Statistics?.DeepCloneInferred()
            };
        }

        #endregion

        /// <summary>
        /// Gets or sets MarkMap representing the current context versioning state.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = nameof(MarkMap), Description = "MarkMap representing the current context versioning state.", IsRequired = true)]
        public ContextDetails.MarkMap MarkMap { get; set; }

        /// <summary>
        /// Gets or sets device Context information.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(Info), Description = "Device Context information.")]
        public ContextDetails.Information Info { get; set; }

        /// <summary>
        /// Gets or sets device Context settings.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(Settings), Description = "Device Context settings.")]
        public ContextDetails.Settings Settings { get; set; }

        /// <summary>
        /// Gets or sets device Context new logs.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(NewLogs), Description = "Device Context new logs.")]
        public LogMessage[] NewLogs { get; set; }
        
        /// <summary>
        /// Gets or sets device Context statistics.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(Statistics), Description = "Device Context statistics.")]
        public ContextDetails.Statistics Statistics { get; set; }
    }
}
