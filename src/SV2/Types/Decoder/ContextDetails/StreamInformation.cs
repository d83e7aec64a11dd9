using System;
using System.Linq;
using System.Text;
using SV2.Types.Extensions;
using SV2.Types.Utilities;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Decoder device's stream information.
    /// </summary>
    [Serializable]
    [DataContract]
    [ServiceStack.Api(Description = "Device Stream information.")]
    public class StreamInformation : IDeepCloneable, IEquatable<StreamInformation>
    {
        /// <summary>
        /// Collection of discovered (detected) stream information.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "DiscoveredStreamInformationList", Description = "Collection of discovered (detected) stream information.", AllowMultiple = true)]
        public DiscoveredStreamInformation[] DiscoveredStreamInformationList { get; set; }

        /// <summary>
        /// Collection of active stream information.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "ActiveStreamInformationList", Description = "Collection of active stream information.", AllowMultiple = true)]
        public ActiveStreamInformation[] ActiveStreamInformationList { get; set; }

        /// <summary>
        /// Returns if the left <see cref="StreamInformation"/> object is equal to the one on right, otherwise it is not.
        /// </summary>
        public static bool operator ==(StreamInformation left, StreamInformation right) { return left?.Equals(right) ?? Equals(right, null); }

        /// <summary>
        /// Returns if the left <see cref="StreamInformation"/> object is not equal to the one on right, otherwise it is.
        /// </summary>
        public static bool operator !=(StreamInformation left, StreamInformation right) { return !(left == right); }

        #region IEquatable Implementation

        /// <summary>
        /// Determines whether the specified <see cref="StreamInformation"/> is equal to the current object.
        /// </summary>
        public bool Equals(StreamInformation other)
        {
            // The null check comes before the identity check, so Equals(null) returns false
            // without comparing the lists.
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Two null lists match, and so do two references to the same array. A null list never
            // matches an empty one. Lists with the same items in a different order do not match,
            // because SequenceEqual compares position by position.
            bool discoveredStreamInformationListMatches = (DiscoveredStreamInformationList == other.DiscoveredStreamInformationList || (DiscoveredStreamInformationList != null && other.DiscoveredStreamInformationList != null && DiscoveredStreamInformationList.SequenceEqual(other.DiscoveredStreamInformationList)));

            // The same rule applies to the active list. Each list is checked on its own, so a
            // match on one list cannot make up for a mismatch on the other.
            bool activeStreamInformationListMatches = (ActiveStreamInformationList == other.ActiveStreamInformationList || (ActiveStreamInformationList != null && other.ActiveStreamInformationList != null && ActiveStreamInformationList.SequenceEqual(other.ActiveStreamInformationList)));
            return discoveredStreamInformationListMatches && activeStreamInformationListMatches;
        }
        #endregion

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object</param>
        /// <returns>
        /// Returns a boolean value indicating whether the specified object equals the current one.
        /// </returns>
        public override bool Equals(object obj) { return Equals(obj as StreamInformation); }

        /// <summary>
        /// Returns the hash code of the current object.
        /// </summary>
        public override int GetHashCode()
        {
            HashCodeBuilder builder = new HashCodeBuilder(0);
            // Equal instances must hash alike. The arrays are handed to HashCodeBuilder as they
            // are, so Equals and GetHashCode stay consistent only if the builder treats them the
            // same way Equals does.
            builder.Add(DiscoveredStreamInformationList);
            builder.Add(ActiveStreamInformationList);
            return (int)builder;
        }

        #region IDeepCloneable implementation

        /// <summary>
        /// Returns an instance of a new object of the current object's type, which is a deep copy of the current object.
        /// </summary>
        public object DeepClone()
        {
            if (this is null) return null;
            StreamInformation streamInformation = new StreamInformation();

            // ToArray builds the element copies now, so the clone holds its own array. A null list
            // stays null in the clone instead of becoming an empty array.
            streamInformation.DiscoveredStreamInformationList = DiscoveredStreamInformationList?
                .Select(p => p.DeepCloneInferred())?.ToArray();

            // The active list is copied the same way. Each entry is cloned, so the copy and the
            // original never share an entry.
            streamInformation.ActiveStreamInformationList = ActiveStreamInformationList?
                .Select(p => p.DeepCloneInferred())?.ToArray();
            return streamInformation;
        }
        #endregion
    }
}
