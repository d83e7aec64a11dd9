/*
 * Holds the addresses one unit can be reached at (host name, IPv4 and IPv6) and picks among them:
 * Primary takes a host-name entry first, then the preferred IP family, then the other. Entries
 * come in through the constructors, AddUri and deserialization, which folds the primary and
 * secondary fields into the same list. WithScheme, WithPreferredHostNameType and DeepClone build
 * new instances by reparsing each entry, so results share no Uri objects with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using Utilities.Internal.Shared;
using System.Net.NetworkInformation;

namespace SV2Client
{
    [DataContract]
    public class UnitUri 
    {

        #region Constructors

        public UnitUri()
        {
            PreferredHostNameType = UriHostNameType.IPv4;
        }

        /// <summary>
        /// A null string leaves the list empty; a string Uri cannot parse throws
        /// UriFormatException.
        /// </summary>
        public UnitUri(string uri)
        {
            PreferredHostNameType = UriHostNameType.IPv4;
            if (uri != null)
            {
                var uri1 = new Uri(uri);
                uriList.Add(uri1);
            }
        }

        public UnitUri(string uri, int port) 
        {
            PreferredHostNameType = UriHostNameType.IPv4;
            if (uri != null)
            {
                UriBuilder builder = new UriBuilder(uri);
                builder.Port = port;
                Uri uri1 = builder.Uri;
                uriList.Add(uri1);
            }
        }

        public UnitUri(Uri uri): this(uri?.ToString()) 
        {
            PreferredHostNameType = UriHostNameType.IPv4;
        }

        #endregion

        #region Properties


        /// <summary>
        /// primary and secondary are read only in OnDeserialized, where a non-null value is merged
        /// into uriList; nothing else uses them.
        /// </summary>
        [DataMember]
        private readonly Uri primary = null;

        [DataMember]
        private readonly Uri secondary = null;

        /// <summary>
        /// Order matters: Equals compares it as a sequence, and each TryResolve method returns the
        /// first entry of its kind.
        /// </summary>
        [DataMember]
        private List<Uri> uriList = new List<Uri>();


        public Uri Primary
        {
            get
            {
                if (PreferredHostNameType == UriHostNameType.IPv4)
                {
                    return TryResolveDns() ?? TryResolveIPv4() ?? TryResolveIPv6();
                }
                else
                {
                    return TryResolveDns() ?? TryResolveIPv6() ?? TryResolveIPv4();
                }
            }
        }


        /// <summary>
        /// Asks for the IP family opposite to Primary's host type (a Dns primary counts as
        /// non-IPv4, so IPv4 is asked for) and gives null when no entry of that family exists.
        /// </summary>
        public UnitUri AlternativeUri => WithPreferredHostNameType(Primary.HostNameType == UriHostNameType.IPv4 ? UriHostNameType.IPv6 : UriHostNameType.IPv4);

        public UriHostNameType PreferredHostNameType { get; set; }

        /// <summary>
        /// Builds a new list on each call, so callers cannot change uriList through it.
        /// </summary>
        public IEnumerable<Uri> Uris => uriList.Select(p => p).ToList();

        #endregion

        #region Methods


        public static bool operator ==(UnitUri left, UnitUri right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }
        public static bool operator !=(UnitUri left, UnitUri right) 
        {
            return !(left == right);
        }

        public bool Contains(string locateUri) 
        {
            return uriList.Find(x => x.ToString() == locateUri.ToString()) != null;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UnitUri);
        }

        /// <summary>
        /// Equal only when of the same runtime type, with the same preference and the same entries
        /// in the same order.
        /// </summary>
        public bool Equals(UnitUri other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (this.GetType() != other.GetType())
                return false;

            if (!(PreferredHostNameType == other.PreferredHostNameType))
                return false;

          
            if (!uriList.SequenceEqual(other.uriList))
                return false;

          
            return true;

        }

        /// <summary>
        /// Folds in the preference, then each entry in list order, matching the order-sensitive
        /// comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 17;

                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.PreferredHostNameType.GetHashCode();
                foreach(var x in this.uriList)
                {
                    var result = ((hashCode << 2) | (hashCode >> 30)) + x?.GetHashCode();
                    hashCode = result.GetValueOrDefault();
                }
                return hashCode;
            }
        }


        public UnitUri WithScheme(string scheme)
        {
            UnitUri newUnitUri = null;

            foreach (var item in uriList)
            {
                UriBuilder newUriBuilder = new UriBuilder(item);
                newUriBuilder.Scheme = scheme;
                Uri newUri = new Uri(newUriBuilder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host, UriFormat.Unescaped));
                if (newUnitUri == null)
                {
                    newUnitUri = new UnitUri(newUri);
                }
                else
                {
                    newUnitUri.AddUri(newUri);
                }               
            }

            if (newUnitUri == null)
            {
                newUnitUri = new UnitUri();
            }

            newUnitUri.PreferredHostNameType = this.PreferredHostNameType;
            return newUnitUri;
        }

        /// <summary>
        /// Returns null, not this instance, when no entry has the requested host type.
        /// </summary>
        public UnitUri WithPreferredHostNameType(UriHostNameType hostType) 
        {
            UnitUri newUnitUri = null;
            if (uriList.Any(x => x.HostNameType == hostType))
            {
                newUnitUri = this.DeepClone();
                newUnitUri.PreferredHostNameType = hostType;               
            }

            return newUnitUri;
        }

        /// <summary>
        /// Duplicates are detected by string form and skipped; the stored Uri is parsed afresh from
        /// that string.
        /// </summary>
        public void AddUri(Uri newUri) 
        {
            if (newUri != null)
            {
                if (!this.Contains(newUri.ToString()))
                {
                    uriList.Add(new Uri(newUri.ToString()));
                }
            }
        }

        public Uri TryResolveDns() 
        {
            return uriList.Find(x => x.HostNameType == UriHostNameType.Dns);
        }

        public Uri TryResolveIPv4()
        {
            return uriList.Find(x => x.HostNameType == UriHostNameType.IPv4);
        }

        /// <summary>
        /// Prefers the first IPv6 entry the helper does not flag as link-local and falls back to
        /// the first IPv6 entry of any kind.
        /// </summary>
        public Uri TryResolveIPv6()
        {
            var ipv6 = uriList.Find(x => x.HostNameType == UriHostNameType.IPv6 && (!IPAddressStringHelper.IsIPv6LinkLocalAddress(x.Host.ToString())));
            if (String.IsNullOrWhiteSpace(ipv6?.Host.ToString()))
            {
                ipv6 = uriList.Find(x => x.HostNameType == UriHostNameType.IPv6);
            }

            return ipv6;
        }

        /// <summary>
        /// Field initializers do not run during data-contract deserialization, hence the null check
        /// before primary and secondary are merged in.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context) 
        {
            if (uriList == null)
                uriList = new List<Uri>();

            if (primary != null)
                AddUri(primary);

            if (secondary != null)
                AddUri(secondary);
        }

        public virtual UnitUri DeepClone()
        {
            return DeepClone(new UnitUri());
        }

        public override string ToString()
        {
            var base1 = string.Empty;
            if (TryResolveDns() != null)
            {
                base1 += $"   {TryResolveDns()?.Host}";
            }
            if (TryResolveIPv4() != null)
            {
                base1 += $"   {TryResolveIPv4()?.Host?.TrimStart('[').TrimEnd(']')}";
            }
            if (TryResolveIPv6() != null)
            {
                base1 += $"   {TryResolveIPv6()?.Host?.TrimStart('[').TrimEnd(']')}";
            }
            return base1;
        }

        /// <summary>
        /// Appends to obj's existing list rather than replacing it, and copies neither primary nor
        /// secondary.
        /// </summary>
        protected UnitUri DeepClone(UnitUri obj) 
        {
            if (obj == null)
            {
                return null;
            }

            obj.PreferredHostNameType = this.PreferredHostNameType;

            if (uriList != null)
            {
                foreach (var entry in uriList)
                {
                    obj.uriList.Add(new Uri(entry.ToString()));
                }
            }

            return obj;
        }

        #endregion

    }
}
