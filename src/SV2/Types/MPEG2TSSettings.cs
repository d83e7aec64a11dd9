/*
 * Configures MPEG-2 transport stream output on top of StreamingProtocolSettingsBase. The
 * constructor selects the protocol and sets these defaults: multicast routing, IPv4 and IPv6
 * multicast addresses, TTL 16 and latency 40. Equality, hashing and ToString use only the one
 * address chosen by RoutingScheme and by the base member IsNetworkInterfaceIPv6. Encryption and
 * latency count only when SRT is enabled, and the passphrase only when encryption is not Off.
 * DeepClone fills base fields first, then copies these members. No stream URL exists, so
 * GetStreamURL throws.
 */
using ServiceStack;
using System;
using System.Globalization;
using System.Security;

namespace SV2.Types {
	[Serializable]
	[System.Runtime.Serialization.DataContractAttribute]
	public class MPEG2TSSettings : StreamingProtocolSettingsBase, IEquatable< MPEG2TSSettings >, IDeepCloneable {

		/// <summary>
		/// The base constructor runs first, so the Protocol value set here overrides whatever the
		/// base assigns.
		/// </summary>
		public MPEG2TSSettings() : base() {
			Protocol = StreamingProtocol.MPEG2TS;
			RoutingScheme = RoutingScheme.Multicast;
			MulticastAddress = "224.30.20.10";
			IPv6MulticastAddress = "ff05::30:20:10";
			TimeToLive = 16;
			Latency = 40;
		}

		[System.Runtime.Serialization.DataMember]
		public RoutingScheme RoutingScheme { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string MulticastAddress { get; set; }
		
		/// <summary>
		/// IsRequired = false on this and the other optional members lets data without them still
		/// deserialize.
		/// </summary>
		[System.Runtime.Serialization.DataMember(IsRequired=false)]
		public string IPv6MulticastAddress { get; set; }

		/// <summary>
		/// No default is set, so the unicast addresses stay null until assigned.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string UnicastAddress { get; set; }

		[System.Runtime.Serialization.DataMember(IsRequired = false)]
		public string IPv6UnicastAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int TimeToLive { get; set; }


		[System.Runtime.Serialization.DataMember(IsRequired=false)]
		public bool EnableSRT { get; set; }

		[System.Runtime.Serialization.DataMember(IsRequired = false)]
		public AES Encryption { get; set; }

		[System.Runtime.Serialization.DataMember(IsRequired = false)]
		public int Latency { get; set; }

		[System.Runtime.Serialization.DataMember(IsRequired = false)]
		public string Passphrase { get; set; }


		public static bool operator ==(MPEG2TSSettings left, MPEG2TSSettings right) {

			if(ReferenceEquals(left, right)) {
				return true;
			}

			if(left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(MPEG2TSSettings left, MPEG2TSSettings right) => !(left == right);

		public override bool Equals(object obj) => Equals(obj as MPEG2TSSettings);

		public bool Equals(MPEG2TSSettings other) {

			if(other is null) {
				return false;
			}

			if(Object.ReferenceEquals(this, other)) {
				return true;
			}

			if(GetType() != other.GetType()) {
				return false;
			}

			// Base fields, routing, TTL and the SRT flag are always compared. Address and SRT
			// details are checked only after these match.
			var equals = base.Equals(other) &&
				RoutingScheme == other.RoutingScheme	&&
				TimeToLive == other.TimeToLive &&
				EnableSRT == other.EnableSRT ;

			// Only the address in use is compared. Example: two multicast IPv4 settings with the
			// same MulticastAddress but different UnicastAddress compare equal.
			if(equals && RoutingScheme == RoutingScheme.Multicast) {
				if(equals && IsNetworkInterfaceIPv6) {
					equals = IPv6MulticastAddress == other.IPv6MulticastAddress;
				} else {
					equals = MulticastAddress == other.MulticastAddress;
				}
			} else if(equals) {
				if(IsNetworkInterfaceIPv6) {
					equals = IPv6UnicastAddress == other.IPv6UnicastAddress;
				} else {
					equals = UnicastAddress == other.UnicastAddress;
				}
			}

			// With SRT off on both sides, differing Encryption, Latency or Passphrase values are
			// ignored. With encryption Off, the passphrase is ignored too.
			if(equals && EnableSRT) {
				equals = Encryption == other.Encryption &&
					Latency == other.Latency;

				if(equals && Encryption != AES.Off) {
					equals = Passphrase == other.Passphrase;
				}
			}

			return equals;
		}

		public override int GetHashCode() {

			// Mixes in the same gated fields that Equals compares, so ignored addresses or SRT
			// details cannot split equal objects into different hashes.
			var hash = base.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += RoutingScheme.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += TimeToLive.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += EnableSRT.GetHashCode();

			if(RoutingScheme == RoutingScheme.Multicast) {
				if(IsNetworkInterfaceIPv6) {
					hash = (hash << 2) | (hash >> (32 - 2)); hash += IPv6MulticastAddress?.GetHashCode() ?? 0;
				} else {
					hash = (hash << 2) | (hash >> (32 - 2)); hash += MulticastAddress?.GetHashCode() ?? 0;
				}
			} else {
				if(IsNetworkInterfaceIPv6) {
					hash = (hash << 2) | (hash >> (32 - 2)); hash += IPv6UnicastAddress?.GetHashCode() ?? 0;
				} else {
					hash = (hash << 2) | (hash >> (32 - 2)); hash += UnicastAddress?.GetHashCode() ?? 0;
				}
			}

			if(EnableSRT) {
				hash = (hash << 2) | (hash >> (32 - 2)); hash += Encryption.GetHashCode();
				hash = (hash << 2) | (hash >> (32 - 2)); hash += Latency.GetHashCode();

				if(Encryption != AES.Off) {
					hash = (hash << 2) | (hash >> (32 - 2)); hash += Passphrase?.GetHashCode() ?? 0;
				} else {
					// With encryption Off the hash is still shifted, but nothing is added for the
					// ignored passphrase.
					hash = (hash << 2) | (hash >> (32 - 2));
				}
			}

			return hash;
		}

		public override string ToString() {

			string result = base.ToString() + String.Format(CultureInfo.InvariantCulture, " Routing scheme: {0}", RoutingScheme);

			if(RoutingScheme == RoutingScheme.Multicast) {

				// Picks the IPv6 or IPv4 multicast address as the interface dictates. A null,
				// empty or whitespace-only value prints "none".
				result += ", Multicast address = " + (String.IsNullOrWhiteSpace((IsNetworkInterfaceIPv6 ? IPv6MulticastAddress : MulticastAddress)) ? "none" : (IsNetworkInterfaceIPv6 ? IPv6MulticastAddress : MulticastAddress));
			} else {

				result += ", Unicast address = " + (String.IsNullOrWhiteSpace((IsNetworkInterfaceIPv6 ? IPv6UnicastAddress : UnicastAddress)) ? "none" : (IsNetworkInterfaceIPv6 ? IPv6UnicastAddress : UnicastAddress));
			}

			result += ", TTL = " + TimeToLive.ToString();
			result += ", SRT = " + EnableSRT.ToString();
			if(EnableSRT) {
				result += ", AES = " + Encryption.ToString();
				result += ", Latency = " + Latency.ToString();
				if(Encryption != AES.Off) {
					// The passphrase text itself is never printed; only asterisks or "none"
					// appear.
					result += ", Passphrase = " + (String.IsNullOrEmpty(Passphrase) ? "none" : "********");
				}
			}

			return result;
		}

		/// <summary>
		/// Pushed to its destination like RTP, so there is no stream URL to ask for.
		/// </summary>
		public override string GetStreamURL(string unitAddress) => throw new NotSupportedException();

		/// <summary>
		/// Passes a fresh instance to the protected overload so that the base fields and these
		/// members land in one object.
		/// </summary>
		public override object DeepClone() => DeepClone(new MPEG2TSSettings());

		protected MPEG2TSSettings DeepClone(MPEG2TSSettings obj) {

			if(obj == null) {
				return null;
			}

			// The base overload fills inherited fields into the same object, and its return value
			// is not needed. The string members are immutable, so copying their references is
			// enough.
			base.DeepClone(obj);
			obj.RoutingScheme = RoutingScheme;
			obj.MulticastAddress = MulticastAddress;
			obj.IPv6MulticastAddress = IPv6MulticastAddress;
			obj.UnicastAddress = UnicastAddress;
			obj.IPv6UnicastAddress = IPv6UnicastAddress;
			obj.TimeToLive = TimeToLive;
			obj.EnableSRT = EnableSRT;
			obj.Encryption = Encryption;
			obj.Latency = Latency;
			obj.Passphrase = Passphrase;

			return obj;
		}
	}

}
