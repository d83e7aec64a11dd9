/*
 * Reports whether one named device sub-system is healthy, together with its status messages, as a
 * serializable contract. Equality covers the name, the health flag and the messages in order, and
 * it keeps null and empty message lists distinct. DeepClone copies the messages into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Health status information.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Health status information.")]
    public class HealthStatus : IDeepCloneable, IEquatable<HealthStatus>
    {

        /// <summary>
        /// Device sub-system name.
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMemberAttribute(Name = "Name", Description = "Device sub-system name.", IsRequired = true)]
        public System.String Name { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not this sub-system is healthy.
        /// </summary>
        [DataMember]
        [ApiMemberAttribute(Name = "IsHealthy", Description = "Boolean value indicating whether or not this sub-system is healthy.")]
        public bool IsHealthy { get; set; }

        /// <summary>
        /// List of Health status messages.
        /// </summary>
        [DataMember]
        [ApiMemberAttribute(Name = "Messages", Description = "List of Health status messages.")]
        public IEnumerable<String> Messages { get; set; }

        public static bool operator ==(HealthStatus left, HealthStatus right) => left?.Equals(right) ?? ((object) right == null);
        public static bool operator !=(HealthStatus left, HealthStatus right) => !(left == right);

        public bool Equals(HealthStatus other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.Name != other.Name)
            {
                return false;
            }

            if (this.IsHealthy != other.IsHealthy)
            {                
                return false;
            }

            // If either list is null, the two are equal only when both are null, so a null list
            // and an empty list differ.
            if (this.Messages is null || other.Messages is null)
            {
                return this.Messages is null && other.Messages is null;
            }

            // SequenceEqual is order-sensitive: ["a","b"] and ["b","a"] are unequal.
            if (!this.Messages.SequenceEqual(other.Messages))
            {                 
                return false;
            }

            return true;
        }

        public override bool Equals(object obj) => Equals(obj as HealthStatus);
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(this.Name);
            hashCodeBuilder.Add(this.IsHealthy);
            // The sequence overload adds each message in order, so the hash reflects the contents
            // that Equals compares.
            hashCodeBuilder.Add(this.Messages);
            
            return hashCodeBuilder;
        }

        /// <summary>
        /// Deep clone a HealthStatus.
        /// </summary>
        /// <returns>A deep cloned object.</returns>
        public object DeepClone()
        {
            if (this is null)
            {
                return null;
            }

            // ToList copies the messages into a new list, so later changes to the source
            // collection do not reach the clone. A lazily computed sequence is evaluated once at
            // this point, and a null list stays null.
            return new HealthStatus()
            {
                Name = this.Name,
                IsHealthy = IsHealthy,
                Messages = this.Messages?.ToList(),
            };
        }
    }
}
