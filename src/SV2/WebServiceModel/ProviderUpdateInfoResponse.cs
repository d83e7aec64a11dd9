/*
 * Response data contract holding a status, version and ID, with value equality over all three
 * fields and a matching hash code.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.WebServiceModel
{
    [Serializable, DataContract]
    public class ProviderUpdateInfoResponse
    {
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public int ID { get; set; }

        public override bool Equals(object obj) { return Equals(obj as ProviderUpdateInfoResponse); }
        public bool Equals(ProviderUpdateInfoResponse other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Subclass instances never equal base instances, even when their fields match.
            if (GetType() != other.GetType())
                return false;

            return Status == other.Status && Version == other.Version && ID == other.ID;
        }
        public override int GetHashCode()
        {
            var hash = 0;
            // From zero, this step yields Status's hash; later steps shift the running value left
            // two bits, OR in its top bits, then add the next field's hash, with null adding 0.
            hash = (hash << 2 | hash >> 30) + (Status?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (Version?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + ID.GetHashCode();
            return hash;
        }
    }
}
