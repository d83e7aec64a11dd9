/*
 * Holds a device record (Uuid, Urn, Uri and ListOfAddressAndAge) with value equality, hashing,
 * cloning and text output. Equals and GetHashCode both read all four properties, and the hash is
 * built with HashCodeBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace PELVELIN.SSDP
{
    public class Device
    {
        public string Uuid { get; set; }

        public string Urn { get; set; }

        public Uri Uri { get; set; }

        /// <summary>
        /// A null first operand equals only a null second operand, so neither side throws on null.
        /// </summary>
        public static bool operator ==(Device right, Device left) => ReferenceEquals(right, left) ? true : right?.Equals(left) ?? ((object)left == null);

        public static bool operator !=(Device right, Device left) => !(right == left);

        public override bool Equals(object obj) => Equals(obj as Device);

        /// <summary>
        /// The list is a new List, but its tuples are the source's own instances.
        /// </summary>
        public Device DeepClone() => new Device
        {
            Uuid = Uuid,
            Urn = Urn,
            Uri = new UriBuilder(Uri).Uri,
            ListOfAddressAndAge = ListOfAddressAndAge?.Select(p => p).ToList()
        };

        public bool Equals(Device other)
        {
            // Uri is compared by string, and the lists must match pairwise in order.
            return ReferenceEquals(this,other)
                || (!ReferenceEquals(other,null)
                    && Uuid == other.Uuid
                    && Urn == other.Urn
                    && Uri?.ToString() == other.Uri?.ToString()
                    && (ListOfAddressAndAge == null && other.ListOfAddressAndAge == null
                        || (ListOfAddressAndAge != null
                            && other.ListOfAddressAndAge != null
                            && ListOfAddressAndAge.SequenceEqual(other.ListOfAddressAndAge)))
                   );
        }

        public override int GetHashCode()
        {
            var hcb = new HashCodeBuilder();
            hcb.Add(Uuid);
            hcb.Add(Urn);
            hcb.Add(Uri);
            // Binds to the IEnumerable overload, so each pair is hashed in order.
            hcb.Add(ListOfAddressAndAge);

            return hcb;
        }

        public override string ToString() => string.Join(", ", Uuid, Urn, Uri, string.Join(" ", ListOfAddressAndAge ?? Enumerable.Empty<Tuple<IPAddress, int>>()));

        public IEnumerable<Tuple<IPAddress, int>> ListOfAddressAndAge { get; set; }
    }
}
