/*
 * Holds the basic identity of a discovered stream: a name, its URI, a display form of that URI,
 * and a file size when the stream is a file. Equals, the operators and GetHashCode all use these
 * four properties, with value equality and deep cloning on top. ActiveStreamInformation compares
 * its DiscoveredInformation through this type's == operator.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Discovered single stream information.
    /// </summary>
    [DataContract]
    [System.Serializable]
    [ApiAttribute(Description = "Discovered single stream information.")]
    public class DiscoveredStreamInformation : IDeepCloneable, IEquatable<DiscoveredStreamInformation>
    {
        /// <summary>
        /// Stream Friendly Name.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "FriendlyName", Description = "Stream Friendly Name.")]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Stream Uniform Resource Identifier.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "Uri", Description = "Stream Uniform Resource Identifier.")]
        public Uri Uri { get; set; }

        /// <summary>
        /// Stream Uniform Resource Identifier (pretty print version).
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "PrettyUri", Description = "Stream Uniform Resource Identifier (pretty print version).")]
        public Uri PrettyUri { get; set; }
        
        /// <summary>
        /// File Size (in bytes). Relevant only if the stream is a file.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMemberAttribute(Name = "FileSize", Description = "File Size (in bytes). Relevant only if the stream is a file.")]
        public long? FileSize { get; set; }

        /// <summary>
        /// The object cast keeps the null test on reference equality so the operator does not
        /// recurse. Two nulls are equal.
        /// </summary>
        public static bool operator ==(DiscoveredStreamInformation left, DiscoveredStreamInformation right) => left?.Equals(right) ?? ((object) right == null);
        public static bool operator !=(DiscoveredStreamInformation left, DiscoveredStreamInformation right) => !(left == right);

        /// <summary>
        /// String and Uri comparisons use their == operators, which compare contents rather than
        /// references. FileSize is equal when both values are null or both hold the same number.
        /// </summary>
        public bool Equals(DiscoveredStreamInformation other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // String equality here is ordinal and case-sensitive, so names that differ only in
            // case are unequal.
            if (this.FriendlyName != other.FriendlyName)
            {
                return false;
            }

            if (this.Uri != other.Uri)
            {
                return false;
            }

            if (this.PrettyUri != other.PrettyUri)
            {
                return false;
            }

            if (this.FileSize != other.FileSize)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj) => Equals(obj as DiscoveredStreamInformation);
        /// <summary>
        /// Uses the same four properties as Equals, so equal instances feed the builder equal
        /// values.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();
            hashCodeBuilder.Add(this.FriendlyName);
            hashCodeBuilder.Add(this.Uri);
            hashCodeBuilder.Add(this.PrettyUri);
            hashCodeBuilder.Add(this.FileSize);

            return hashCodeBuilder;
        }
        
        /// <summary>
        /// Deep clone a DiscoveredStreamInformation.
        /// </summary>
        /// <returns>A deep cloned object.</returns>
        public object DeepClone()
        {
            if (this is null)
            {
                return null;
            }

            // Uri and string are immutable, so sharing those references gives the copy the same
            // values. Setting a property on either object later replaces the reference only in
            // that object.
            return new DiscoveredStreamInformation()
            {
                FriendlyName = this.FriendlyName,
                Uri = this.Uri,
                PrettyUri = this.PrettyUri,
                FileSize = this.FileSize,
            };
        }
    }
}
