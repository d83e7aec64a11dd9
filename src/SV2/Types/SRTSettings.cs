/*
 * Holds SRT streaming settings on top of the shared protocol base: routing scheme, IPv4 and IPv6
 * unicast addresses, time to live, AES mode, latency, passphrase and connection mode. Equals and
 * GetHashCode agree on which fields count, and the passphrase matters only when Encryption is not
 * AES.Off. ToString masks the passphrase. DeepClone copies every field into a new instance after
 * the base copy.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using System.Globalization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class SRTSettings : StreamingProtocolSettingsBase, IEquatable<SRTSettings>
    {
        /// <summary>
        /// The defaults are unicast routing, empty IPv4 and IPv6 addresses, a TTL of 16, a latency
        /// of 60 and caller connection mode; Encryption and Passphrase keep their type defaults.
        /// </summary>
        public SRTSettings() : base()
        {
            Protocol = StreamingProtocol.SRT;
            RoutingScheme = RoutingScheme.Unicast;
            UnicastAddress = string.Empty;
            IPv6UnicastAddress = string.Empty;
            TimeToLive = 16;
            Latency = 60;
            SrtConnectionMode = SrtConnectionMode.Caller;
        }

        [DataMember]
        public RoutingScheme RoutingScheme { get; set; }

        [DataMember]
        public string UnicastAddress { get; set; }

        [DataMember(IsRequired = false)]
        public string IPv6UnicastAddress { get; set; }

        [DataMember]
        public int TimeToLive { get; set; }

        [DataMember(IsRequired = false)]
        public AES Encryption { get; set; }

        [DataMember(IsRequired = false)]
        public int Latency { get; set; }

        [DataMember(IsRequired = false)]
        [Obsolete("Use the SettingsExtraData.StreamCredentials property instead")]
        public string Passphrase { get; set; }

        [DataMember(IsRequired = false)]
        public SrtConnectionMode SrtConnectionMode { get; set; }

        public static bool operator ==(SRTSettings left, SRTSettings right)
        {

            if ((left is null) && (right is null))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(SRTSettings left, SRTSettings right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as SRTSettings);
        public bool Equals(SRTSettings other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The runtime types must match exactly, so an instance of a subclass never equals a
            // plain SRTSettings.
            if (GetType() != other.GetType())
            {
                return false;
            }
            bool ret = base.Equals(other) &&
                this.RoutingScheme == other.RoutingScheme &&
                this.TimeToLive == other.TimeToLive;
            // Both addresses are compared whichever IP version is active, so a change to the
            // inactive address still makes two objects unequal.
            if (ret)
            {
                // the test is carefull in case the UnicastAddress contains an IP V6
                ret = UnicastAddress == other.UnicastAddress &&
                IPv6UnicastAddress == other.IPv6UnicastAddress;
            }
            if (ret)
            {
                ret = Encryption == other.Encryption && Latency == other.Latency;
                // With encryption off the passphrase is ignored, so two unencrypted settings that
                // differ only in a leftover passphrase are still equal.
                if (ret && this.Encryption != AES.Off)
                {
                    ret = Passphrase == other.Passphrase;
                }
                if (ret)
                {
                    ret = SrtConnectionMode == other.SrtConnectionMode;
                }
            }
            return ret;
        }

        /// <summary>
        /// Each step shifts the running value left two places, ORs in the value shifted right 30
        /// places, and adds the next field's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.RoutingScheme.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.TimeToLive.GetHashCode();
            // Only the address for the active IP version is hashed. Equals requires both addresses
            // to match, so equal objects still produce equal hashes.
            if (IsNetworkInterfaceIPv6)
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (IPv6UnicastAddress?.GetHashCode() ?? 0);
            }
            else
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (UnicastAddress?.GetHashCode() ?? 0);
            }
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.Encryption.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.Latency.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.SrtConnectionMode.GetHashCode();
            if (Encryption != AES.Off)
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (Passphrase?.GetHashCode() ?? 0);
            }
            else
            {
                // With encryption off the value still shifts once with nothing added, so both
                // branches take the same number of mixing steps.
                hashCode = (hashCode << 2) | (hashCode >> 30);
            }
            return hashCode;
        }

        public override string ToString()
        {
            string stringValue = base.ToString() + string.Format(System.Globalization.CultureInfo.InvariantCulture, " Routing scheme: {0}", RoutingScheme);
            if (IsNetworkInterfaceIPv6)
            {
                stringValue += ", Unicast address = " + (string.IsNullOrWhiteSpace(IPv6UnicastAddress) ? "none" : IPv6UnicastAddress);
            }
            else
            {
                stringValue += ", Unicast address = " + (string.IsNullOrWhiteSpace(UnicastAddress) ? "none" : UnicastAddress);
            }
            stringValue += ", TTL = " + TimeToLive.ToString();
            stringValue += ", AES = " + this.Encryption.ToString();
            stringValue += ", Latency = " + this.Latency.ToString();
            if (this.Encryption != AES.Off)
            {
                // The passphrase text is never written out: a set passphrase shows as asterisks,
                // and a null or empty one shows as "none".
                stringValue += ", Passphrase = " + (string.IsNullOrEmpty(Passphrase) ? "none" : "********");
            }
            stringValue += ", ConnectionMode = " + this.SrtConnectionMode.ToString();
            return stringValue;
        }

        /// <summary>
        /// Pushed to its destination like RTP, so there is no stream URL to ask for.
        /// </summary>
        public override string GetStreamURL(string unitAddress) => throw new NotSupportedException();

        public override object DeepClone()
        {
            return DeepClone(new SRTSettings());
        }

        /// <summary>
        /// Fills the given instance after the base copy and copies the passphrase as it is,
        /// whatever the encryption mode; a null target returns null.
        /// </summary>
        protected SRTSettings DeepClone(SRTSettings obj)
        {
            if (obj == null)
            {
                return null;
            }
            base.DeepClone(obj);

            obj.RoutingScheme = this.RoutingScheme;
            obj.UnicastAddress = this.UnicastAddress;
            obj.IPv6UnicastAddress = this.IPv6UnicastAddress;
            obj.TimeToLive = this.TimeToLive;
            obj.Encryption = this.Encryption;
            obj.Latency = this.Latency;
            obj.Passphrase = this.Passphrase;
            obj.SrtConnectionMode = this.SrtConnectionMode;
            return obj;
        }
    }
}
