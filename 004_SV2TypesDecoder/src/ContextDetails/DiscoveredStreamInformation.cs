/*
 * Holds the basic details found for a stream: a display name, its address in raw and readable
 * form, and a size that applies to file sources. Equality and hashing both use these four values.
 * The == operator routes through Equals, which makes ActiveStreamInformation's comparison of its
 * nested instance a value comparison.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

using SV2.Types.Decoder;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Discovered single stream information.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Discovered single stream information.")]
    public class DiscoveredStreamInformation
        : IDeepCloneable, IEquatable<DiscoveredStreamInformation>
    {
        /// <summary>
        /// Stream Friendly Name.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "FriendlyName", Description = "Stream Friendly Name.")]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Stream Uniform Resource Identifier.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "Uri", Description = "Stream Uniform Resource Identifier.")]
        public Uri Uri { get; set; }

        /// <summary>
        /// Stream Uniform Resource Identifier (pretty print version).
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "PrettyUri", Description = "Stream Uniform Resource Identifier (pretty print version).")]
        public Uri PrettyUri { get; set; }

        /// <summary>
        /// File Size (in bytes). Relevant only if the stream is a file.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "FileSize", Description = "File Size (in bytes). Relevant only if the stream is a file.")]
        public long? FileSize { get; set; }

        /// <summary>
        /// With a null left the result is whether right is null; otherwise left.Equals(right)
        /// decides. Two nulls are equal.
        /// </summary>
        public static bool operator ==(DiscoveredStreamInformation left, DiscoveredStreamInformation right)
        {
            return left?.Equals(right) ?? right is null;
        }

        public static bool operator !=(DiscoveredStreamInformation left, DiscoveredStreamInformation right)
        {
            return !(left == right);
        }

        public bool Equals(DiscoveredStreamInformation other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The Uri members use System.Uri's own equality rather than reference identity. A null
            // FileSize matches only another null.
            return FriendlyName == other.FriendlyName &&
                   Uri == other.Uri &&
                   PrettyUri == other.PrettyUri &&
                   FileSize == other.FileSize;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DiscoveredStreamInformation);
        }

        /// <summary>
        /// Hashes the same four members that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return new HashCodeBuilder()
                .Add(FriendlyName)
                .Add(Uri)
                .Add(PrettyUri)
                .Add(FileSize);
        }

        public object DeepClone()
        {
            // All four members are assigned directly. Strings and Uri instances are immutable, so
            // sharing them between the copy and the source cannot let a change to one reach the
            // other.
            return this == null ? null :
                new DiscoveredStreamInformation()
                {
                    FriendlyName = FriendlyName,
                    Uri = Uri,
                    PrettyUri = PrettyUri,
                    FileSize = FileSize
                };
        }
    }
}
