/*
 * Reports whether one named device sub-system is healthy, along with its status messages. Equality
 * compares the name, the health flag and the message sequence, and the hash code is built from the
 * same three members. DeepClone copies the messages into a new list, so the clone does not share
 * the source's collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using ServiceStack;

using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Health status information.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Health status information.")]
    public class HealthStatus : IDeepCloneable, IEquatable<HealthStatus>
    {
        /// <summary>
        /// Device sub-system name.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = "Name", Description = "Device sub-system name.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not this sub-system is healthy.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsHealthy", Description = "Boolean value indicating whether or not this sub-system is healthy.")]
        public bool IsHealthy { get; set; }

        /// <summary>
        /// List of Health status messages.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Messages", Description = "List of Health status messages.")]
        public IEnumerable<string> Messages { get; set; }

        /// <summary>
        /// With a null left the result is whether right is null; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(HealthStatus left, HealthStatus right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(HealthStatus left, HealthStatus right) => !(left == right);

        public bool Equals(HealthStatus other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Messages match when both refer to the same sequence, which includes both being null,
            // or when both are non-null and hold the same strings in the same order. For example,
            // ["a","b"] and ["b","a"] are unequal, and so are null and an empty sequence.
            return
                Name == other.Name &&
                IsHealthy == other.IsHealthy &&
                (ReferenceEquals(Messages, other.Messages) ||
                 (Messages is not null && other.Messages is not null && Messages.SequenceEqual(other.Messages)));
        }

        public override bool Equals(object obj) => Equals(obj as HealthStatus);

        public override int GetHashCode()
        {
            return new HashCodeBuilder()
                .Add(Name)
                .Add(IsHealthy)
                .Add(Messages);
        }

        public object DeepClone()
        {
            // ToList reads the whole sequence into a new list, so a lazily evaluated Messages is
            // enumerated at this point. A null Messages stays null.
            return this == null ? null : new HealthStatus()
            {
                Name = Name,
                IsHealthy = IsHealthy,
                Messages = Messages?.ToList()
            };
        }
    }
}
